// Stands in for Xamarin.Forms.Core: Element, VisualElement, View, behaviors, styles, resources, name scopes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    // A list that tells its owner when items come and go (children, toolbar items, behaviors...).
    internal sealed class OwnedList<T> : Collection<T>
    {
        private readonly Action<T> added;
        private readonly Action<T> removed;
        public OwnedList(Action<T> added, Action<T> removed = null) { this.added = added; this.removed = removed; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added?.Invoke(item); }
        protected override void SetItem(int index, T item) { removed?.Invoke(this[index]); base.SetItem(index, item); added?.Invoke(item); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); removed?.Invoke(item); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); old.ForEach(i => removed?.Invoke(i)); }
    }

    public class Element : BindableObject
    {
        private Element parent;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedBindingContext(value.BindingContext);
                OnParentSet();
                if (value != null) ApplyImplicitStyles(this);
                OnPropertyChanged(nameof(Parent));
            }
        }

        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal override IEnumerable<BindableObject> InheritingChildren() => LogicalChildren;

        protected virtual void OnParentSet() { }

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            throw new InvalidOperationException("this element is not in a namescope");
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var resources = e is VisualElement ve ? ve.ResourcesOrNull : (e as Application)?.ResourcesOrNull;
                if (resources != null && resources.TryGetValue(key, out value)) return true;
            }
            value = null;
            var app = Application.Current?.ResourcesOrNull;
            return app != null && app.TryGetValue(key, out value);
        }

        // Implicit styles (a Style without x:Key) apply to the elements of exactly their TargetType below them.
        internal static void ApplyImplicitStyles(BindableObject root)
        {
            if (root is VisualElement ve && ve.Style == null && ve.TryFindResource(ve.GetType().FullName, out var style) && style is Style s
                && s.TargetType == ve.GetType() && ve.implicitStyle != s)
            {
                ve.implicitStyle = s;
                s.ApplyTo(ve);
            }
            foreach (var child in root.InheritingChildren())
                if (child != null) ApplyImplicitStyles(child);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((Style)n)?.ApplyTo(b));

        private ResourceDictionary resources;
        internal Style implicitStyle;
        private OwnedList<Behavior> behaviors;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        // No layout pass runs here: the size is the requested one.
        public double Width => WidthRequest;
        public double Height => HeightRequest;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; ApplyImplicitStyles(this); }
        }
        internal ResourceDictionary ResourcesOrNull => resources;

        public IList<Behavior> Behaviors => behaviors ?? (behaviors = new OwnedList<Behavior>(b => b.AttachTo(this), b => b.DetachFrom(this)));

        internal override IEnumerable<BindableObject> InheritingChildren()
            => behaviors == null ? base.InheritingChildren() : base.InheritingChildren().Concat(behaviors);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        private OwnedList<IGestureRecognizer> gestures;

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers => gestures ?? (gestures = new OwnedList<IGestureRecognizer>(
            g => { if (g is Element e) e.Parent = this; }, g => { if (g is Element e) e.Parent = null; }));

        internal override IEnumerable<BindableObject> InheritingChildren()
            => gestures == null ? base.InheritingChildren() : base.InheritingChildren().Concat(gestures.OfType<BindableObject>());
    }

    public abstract class Behavior : BindableObject
    {
        protected Behavior() : this(typeof(BindableObject)) { }
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }

        protected Type AssociatedType { get; }

        internal void AttachTo(BindableObject bindable)
        {
            SetInheritedBindingContext(bindable.BindingContext);
            OnAttachedTo(bindable);
        }

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        // An implicit style: keyed by its target type.
        public void Add(Style style) => this[style.TargetType.FullName] = style;
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }

        internal void ApplyTo(BindableObject target)
        {
            BasedOn?.ApplyTo(target);
            foreach (var setter in Setters)
                target.SetValueCore(setter.Property, setter.Value, BindableObject.ValueSource.Style);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope));
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => names.TryGetValue(name, out var value) ? value : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
