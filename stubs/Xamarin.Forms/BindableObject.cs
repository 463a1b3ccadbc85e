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

        public string PropertyName { get; private set; }
        internal Type ReturnType;
        internal object DefaultValue;
        internal BindingMode DefaultBindingMode;
        internal BindingPropertyChangedDelegate PropertyChanged;

        // validateValue: the app passes none.
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
        {
            // validateValue is never called in this stub, unlike Xamarin.Forms, which throws an
            // ArgumentException when it returns false.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                PropertyChanged = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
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

        /// <summary>
        /// There is no PropertyChanging event in this stub, unlike Xamarin.Forms, which raises one
        /// before each property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property) => slots.TryGetValue(property, out var slot) ? slot.Value : property.DefaultValue;

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Local);

        internal enum ValueSource { Local, Style, Inherited, Binding }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            if (!XFConvert.TryConvert(value, property.ReturnType, out var converted))
            {
                if (source == ValueSource.Binding) return;
                throw new ArgumentException($"Value '{value}' cannot be converted to {property.ReturnType.Name} for {property.PropertyName}.");
            }
            var slot = SlotOf(property);
            if (slot.Local && (source == ValueSource.Style || source == ValueSource.Inherited)) return;
            var old = slot.Value;
            slot.Local = source == ValueSource.Local || source == ValueSource.Binding;
            slot.Value = converted;
            if (property == BindingContextProperty ? ReferenceEquals(old, converted) : Equals(old, converted)) return;
            property.PropertyChanged?.Invoke(this, old, converted);
            OnPropertyChanged(property.PropertyName);
            if (source != ValueSource.Binding) slot.Binding?.TargetChanged();
        }

        private Slot SlotOf(BindableProperty property)
        {
            if (!slots.TryGetValue(property, out var slot)) slots[property] = slot = new Slot { Value = property.DefaultValue };
            return slot;
        }

        public void SetBinding(BindableProperty targetProperty, Binding binding)
        {
            var slot = SlotOf(targetProperty);
            slot.Binding?.Detach();
            slot.Binding = new BindingExpression(binding, this, targetProperty);
            slot.Binding.Apply();
        }

        // Sets the BindingContext coming from the parent unless it was set on this object.
        internal void SetInheritedBindingContext(object context) => SetValueCore(BindingContextProperty, context, ValueSource.Inherited);

        /// <summary>
        /// This neither raises a BindingContextChanged event nor calls a virtual
        /// OnBindingContextChanged, unlike Xamarin.Forms, which does both when the context changes.
        /// </summary>
        private void BindingContextChanges()
        {
            foreach (var slot in new List<Slot>(slots.Values))
                slot.Binding?.ContextChanged();
            foreach (var child in InheritingChildren())
                child?.SetInheritedBindingContext(BindingContext);
        }

        // The objects that take this object's BindingContext (and its implicit styles).
        internal virtual IEnumerable<BindableObject> InheritingChildren() { yield break; }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        /// <summary>
        /// This takes no converter, unlike the Xamarin.Forms overload, which has an IValueConverter
        /// converter parameter before stringFormat.
        /// </summary>
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, stringFormat));
    }
}
