// Stands in for Xamarin.Forms.Core: Binding and the binding engine behind SetBinding.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Has no Converter or ConverterParameter, unlike the Xamarin.Forms Binding, so a bound value
    /// goes to the target only after TargetNullValue and StringFormat are applied.
    /// </summary>
    public sealed class Binding
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
        public object Source { get; set; }

        internal object GetSourceValue(object value, Type targetType)
        {
            if (value == null && TargetNullValue != null) return TargetNullValue;
            if (StringFormat != null && (targetType == typeof(string) || targetType == typeof(object)))
                return string.Format(CultureInfo.CurrentCulture, StringFormat, value);
            return value;
        }
    }

    // One binding applied to one property of one target: follows the path, listens to INotifyPropertyChanged.
    internal sealed class BindingExpression
    {
        private static readonly Dictionary<(Type, string), PropertyInfo> properties = new Dictionary<(Type, string), PropertyInfo>();
        private readonly Binding binding;
        private readonly BindableObject target;
        private readonly BindableProperty property;
        private readonly string[] parts;
        private readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> listeners = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private bool applying;

        public BindingExpression(Binding binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            var path = (binding.Path ?? ".").Trim();
            // The path is split on dots only, so an indexer step such as Items[0] becomes one
            // property name that is never found; Xamarin.Forms binding paths accept indexers.
            parts = path == "." || path == "" ? new string[0] : path.Split('.');
        }

        private BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public void Apply()
        {
            if (Mode == BindingMode.OneWayToSource) TargetChanged();
            else Update();
        }

        public void ContextChanged()
        {
            if (binding.Source == null) Apply();
        }

        public void Detach()
        {
            foreach (var (source, handler) in listeners) source.PropertyChanged -= handler;
            listeners.Clear();
        }

        private void Update()
        {
            Detach();
            bool listen = Mode == BindingMode.OneWay || Mode == BindingMode.TwoWay;
            var value = Resolve(parts.Length, listen, out bool found);
            var result = found ? binding.GetSourceValue(value, property.ReturnType) : binding.FallbackValue ?? property.DefaultValue;
            applying = true;
            try { target.SetValueCore(property, result, BindableObject.ValueSource.Binding); }
            finally { applying = false; }
        }

        // Walks the first `count` parts of the path from the source.
        private object Resolve(int count, bool listen, out bool found)
        {
            object current = binding.Source ?? target.BindingContext;
            found = current != null;
            for (int i = 0; i < count && found; i++)
            {
                if (listen && current is INotifyPropertyChanged npc)
                {
                    var name = parts[i];
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Update();
                    };
                    npc.PropertyChanged += handler;
                    listeners.Add((npc, handler));
                }
                var info = FindProperty(current.GetType(), parts[i]);
                found = info != null;
                current = found ? info.GetValue(current) : null;
                found &= i == count - 1 || current != null;
            }
            return current;
        }

        // The target changed: TwoWay and OneWayToSource bindings write it back to the source.
        public void TargetChanged()
        {
            if (applying || parts.Length == 0 || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)) return;
            var owner = Resolve(parts.Length - 1, false, out bool found);
            if (!found || owner == null) return;
            var info = FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (info == null || !info.CanWrite) return;
            if (XFConvert.TryConvert(target.GetValue(property), info.PropertyType, out var converted))
                info.SetValue(owner, converted);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            lock (properties)
            {
                if (properties.TryGetValue((type, name), out var info)) return info;
                for (var t = type; t != null && info == null; t = t.BaseType)
                    info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                return properties[(type, name)] = info;
            }
        }
    }
}
