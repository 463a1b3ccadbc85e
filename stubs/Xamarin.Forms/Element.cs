// Stands in for Xamarin.Forms.Core: Element, VisualElement, View, behaviors, styles, resources, name scopes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    // A list that tells its owner when items are added (children, toolbar items, behaviors...).
    internal sealed class OwnedList<T> : Collection<T>
    {
        private readonly Action<T> added;
        public OwnedList(Action<T> added) { this.added = added; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added(item); }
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
                if (value == null) return;
                SetInheritedBindingContext(value.BindingContext);
                ApplyImplicitStyles(this);
            }
        }

        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal override IEnumerable<BindableObject> InheritingChildren() => LogicalChildren;

        // Makes owner the parent of a new child (content, detail, main page...) and returns it.
        internal static T Adopt<T>(Element owner, T oldChild, T newChild) where T : Element
        {
            if (oldChild != null && oldChild.Parent == owner) oldChild.Parent = null;
            if (newChild != null) newChild.Parent = owner;
            return newChild;
        }

        internal static IEnumerable<Element> One(Element child) => child == null ? Enumerable.Empty<Element>() : new[] { child };

        // Implicit styles (a Style without x:Key) apply to the elements of exactly their TargetType below them.
        internal static void ApplyImplicitStyles(BindableObject root)
        {
            if (root is VisualElement ve && ve.FindImplicitStyle() is Style s && ve.implicitStyle != s)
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
        // Looks the name up in the nearest name scope at or above element.
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return (T)scope.FindByName(name);
            }
            throw new InvalidOperationException("this element is not in a namescope");
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);

        private ResourceDictionary resources;
        internal Style implicitStyle;
        private OwnedList<Behavior> behaviors;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double Scale { get; set; }
        public double ScaleY { get; set; }

        // No layout pass runs here: the width is the requested one.
        public double Width => WidthRequest;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; ApplyImplicitStyles(this); }
        }

        internal Style FindImplicitStyle()
        {
            for (Element e = this; e != null; e = e.Parent)
                if ((e as VisualElement)?.resources is ResourceDictionary r && r.TryGetValue(GetType().FullName, out var style)) return style as Style;
            return null;
        }

        public IList<Behavior> Behaviors => behaviors ?? (behaviors = new OwnedList<Behavior>(b => b.AttachTo(this)));

        internal override IEnumerable<BindableObject> InheritingChildren()
            => behaviors == null ? base.InheritingChildren() : base.InheritingChildren().Concat(behaviors);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        private OwnedList<TapGestureRecognizer> gestures;

        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<TapGestureRecognizer> GestureRecognizers => gestures ?? (gestures = new OwnedList<TapGestureRecognizer>(g => g.Parent = this));

        internal override IEnumerable<BindableObject> InheritingChildren()
            => gestures == null ? base.InheritingChildren() : base.InheritingChildren().Concat(gestures);
    }

    public abstract class Behavior : BindableObject
    {
        internal void AttachTo(BindableObject bindable)
        {
            SetInheritedBindingContext(bindable.BindingContext);
            OnAttachedTo(bindable);
        }

        protected virtual void OnAttachedTo(BindableObject bindable) { }
        // Nothing removes a behavior here; kept for the behaviors that override it.
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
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

        internal void ApplyTo(BindableObject target)
        {
            // Setter values are written once, when the style is applied, and nothing removes them
            // later. There is no BasedOn and there are no triggers, unlike the Xamarin.Forms
            // Style.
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

        public void RegisterName(string name, object scopedElement) => names.Add(name, scopedElement);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}
