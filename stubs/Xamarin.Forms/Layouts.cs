// Stands in for Xamarin.Forms.Core: layouts (Grid, StackLayout, Frame). No measuring: they hold children.
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
        public bool IsClippedToBounds { get; set; }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        private readonly OwnedList<T> children;

        protected Layout() { children = new OwnedList<T>(c => c.Parent = this); }

        public IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children;
    }

    public sealed class RowDefinition
    {
        /// <summary>
        /// Height, like ColumnDefinition.Width, starts at default(GridLength), a zero-size absolute
        /// length, while Xamarin.Forms makes a new row or column one star.
        /// </summary>
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        /// <summary>
        /// Both spacings start at 0 here, unlike Xamarin.Forms, where RowSpacing and ColumnSpacing
        /// default to 6.
        /// </summary>
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }
        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        /// <summary>
        /// Starts at 0, unlike the Xamarin.Forms default of 6.
        /// </summary>
        public double Spacing { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class Frame : Layout
    {
        private View content;

        public View Content { get => content; set => content = Adopt(this, content, value); }
        public override IEnumerable<Element> LogicalChildren => One(content);

        public Color BorderColor { get; set; }
        public float CornerRadius { get; set; }
        public bool HasShadow { get; set; }
    }
}
