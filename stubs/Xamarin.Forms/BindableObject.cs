// Stands in for Xamarin.Forms.Core: BindableProperty, BindableObject (values, bindings, inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue, PropertyChanged = propertyChanged, PropertyChanging = propertyChanging,
                CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        private sealed class Slot
        {
            public object Value;
            public bool Local;
            public BindingExpression Binding;
        }

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChanges());

        private readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (slots.TryGetValue(property, out var slot)) return slot.Value;
            return DefaultOf(property);
        }

        private object DefaultOf(BindableProperty property)
        {
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            var value = property.DefaultValueCreator(this);
            slots[property] = new Slot { Value = value };
            return value;
        }

        public bool IsSet(BindableProperty property) => slots.TryGetValue(property, out var slot) && slot.Local;

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Local);

        public void ClearValue(BindableProperty property)
        {
            if (!slots.TryGetValue(property, out var slot)) return;
            var old = slot.Value;
            slot.Value = property.DefaultValue;
            slot.Local = false;
            if (!Equals(old, slot.Value)) Changed(property, old, slot.Value);
        }

        internal enum ValueSource { Local, Style, Inherited, Binding }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            if (!XFConvert.TryConvert(value, property.ReturnType, out var converted))
            {
                if (source == ValueSource.Binding) return;
                throw new ArgumentException($"Value '{value}' cannot be converted to {property.ReturnType.Name} for {property}.");
            }
            value = converted;
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                if (source == ValueSource.Binding) return;
                throw new ArgumentException($"Value '{value}' is not valid for {property}.");
            }
            slots.TryGetValue(property, out var slot);
            if (slot != null && slot.Local && (source == ValueSource.Style || source == ValueSource.Inherited)) return;
            var old = slot != null ? slot.Value : DefaultOf(property);
            if (slot == null && !slots.TryGetValue(property, out slot)) slots[property] = slot = new Slot();
            slot.Local = source == ValueSource.Local || source == ValueSource.Binding;
            bool same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
            if (!same) property.PropertyChanging?.Invoke(this, old, value);
            slot.Value = value;
            if (same) return;
            Changed(property, old, value);
            if (source != ValueSource.Binding) slot.Binding?.TargetChanged();
        }

        private void Changed(BindableProperty property, object old, object value)
        {
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            if (!slots.TryGetValue(targetProperty, out var slot))
                slots[targetProperty] = slot = new Slot { Value = DefaultOf(targetProperty) };
            slot.Binding = new BindingExpression(binding, this, targetProperty);
            slot.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (slots.TryGetValue(property, out var slot) && slot.Binding != null)
            {
                slot.Binding.Detach();
                slot.Binding = null;
            }
        }

        // Sets the BindingContext coming from the parent unless it was set on this object.
        internal void SetInheritedBindingContext(object context) => SetValueCore(BindingContextProperty, context, ValueSource.Inherited);

        private void BindingContextChanges()
        {
            foreach (var slot in new List<Slot>(slots.Values))
                slot.Binding?.ContextChanged();
            foreach (var child in InheritingChildren())
                child?.SetInheritedBindingContext(BindingContext);
            OnBindingContextChanged();
        }

        // The objects that take this object's BindingContext (and its implicit styles).
        internal virtual IEnumerable<BindableObject> InheritingChildren() { yield break; }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
