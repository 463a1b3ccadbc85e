// Stands in for Xamarin.Forms.Core: controls, cells, templates, menu items, gestures and Command. No drawing:
// each holds its properties and raises its events; the device drives them (SendClicked, TapItem...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Carries no OldTextValue or NewTextValue, unlike the Xamarin.Forms TextChangedEventArgs, so
    /// handlers must read Text from the sender.
    /// </summary>
    public class TextChangedEventArgs : EventArgs { }

    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public sealed class Command : ICommand
    {
        private readonly Action execute;

        public Command(Action execute) { this.execute = execute; }

        /// <summary>
        /// In this stub, subscriptions are dropped and CanExecute is always true. The Xamarin.Forms
        /// Command takes an optional canExecute predicate and raises CanExecuteChanged from
        /// ChangeCanExecute.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => execute();

        // A button asks its command's CanExecute when the command is set and whenever it raises CanExecuteChanged.
        internal static void Watch(ICommand command, Func<object> parameter)
        {
            if (command == null) return;
            command.CanExecuteChanged += (s, e) => command.CanExecute(parameter());
            // The answer is discarded here. A Xamarin.Forms Button sets its IsEnabled from its
            // command's CanExecute, so a command that cannot run leaves the button enabled in this
            // stub.
            command.CanExecute(parameter());
        }

        internal static void Run(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty XAlignProperty = HorizontalTextAlignmentProperty;
        public static readonly BindableProperty YAlignProperty = VerticalTextAlignmentProperty;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get; set; }
        public Thickness Padding { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button),
            propertyChanged: (b, o, n) => Xamarin.Forms.Command.Watch(n as ICommand, () => ((Button)b).CommandParameter));

        /// <summary>
        /// Text, FontSize, FontAttributes and the other plain auto-properties have no
        /// BindableProperty here, so a binding or style setter cannot reach them. In Xamarin.Forms
        /// they are bindable.
        /// </summary>
        public string Text { get; set; }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public Thickness Padding { get; set; }

        public event EventHandler Clicked;
        public event EventHandler Pressed;

        // A tap: Pressed, Clicked, then the command.
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            Xamarin.Forms.Command.Run(Command, CommandParameter);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton),
            propertyChanged: (b, o, n) => Xamarin.Forms.Command.Watch(n as ICommand, () => ((ImageButton)b).CommandParameter));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ImageButton), Color.Default);

        public ImageSource Source { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get; set; }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public Thickness Padding { get; set; }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            Xamarin.Forms.Command.Run(Command, CommandParameter);
        }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs()));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get; set; }
        public Color PlaceholderColor { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Keyboard Keyboard { get; set; }
        public bool IsReadOnly { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    public class Editor : InputView { }

    public class Picker : View
    {
        private IList itemsSource;
        private int selectedIndex = -1;

        public string Title { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public IList<string> Items { get; } = new List<string>();

        public IList ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
                ResetItems();
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // Any int is stored as given, with no clamping. Xamarin.Forms coerces
                // SelectedIndex into the range from -1 to the last item index; here, SelectedItem
                // just gives null when the index is out of range.
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedItem => selectedIndex < 0 || selectedIndex >= Items.Count ? null : itemsSource != null ? itemsSource[selectedIndex] : Items[selectedIndex];

        public event EventHandler SelectedIndexChanged;

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ResetItems();

        private void ResetItems()
        {
            if (itemsSource == null) return;
            Items.Clear();
            foreach (var item in itemsSource) Items.Add(item?.ToString());
        }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d);
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get; set; }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get; set; }
    }

    public class DataTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }

        internal Func<object> LoadTemplate { get; set; }
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Element
    {
        private readonly OwnedList<MenuItem> contextActions;
        private View view;

        public ViewCell() { contextActions = new OwnedList<MenuItem>(m => m.Parent = this); }

        public View View { get => view; set => view = Adopt(this, view, value); }
        public IList<MenuItem> ContextActions => contextActions;
        public override IEnumerable<Element> LogicalChildren => One(view);

        internal override IEnumerable<BindableObject> InheritingChildren() => base.InheritingChildren().Concat(contextActions);
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay);

        private DataTemplate itemTemplate;
        private List<ViewCell> cells = new List<ViewCell>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; BuildCells(); } }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int RowHeight { get; set; }
        public Color SeparatorColor { get; set; }

        // One cell per item of ItemsSource, made from ItemTemplate, its BindingContext the item.
        public IReadOnlyList<ViewCell> Cells => cells;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void TapItem(int index)
        {
            var item = cells[index].BindingContext;
            // Only SelectedItem changes here: no ItemSelected event is raised, unlike the
            // Xamarin.Forms ListView.
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        internal override IEnumerable<BindableObject> InheritingChildren() => base.InheritingChildren().Concat(cells);

        private void ItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            BuildCells();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildCells();

        private void BuildCells()
        {
            foreach (var old in cells) old.Parent = null;
            var built = new List<ViewCell>();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                {
                    // With no template, each item becomes a Label showing ToString inside a
                    // ViewCell; Xamarin.Forms uses a TextCell here.
                    var content = itemTemplate != null ? itemTemplate.LoadTemplate() : new Label { Text = item?.ToString() };
                    var cell = content as ViewCell ?? new ViewCell { View = (View)content };
                    cell.BindingContext = item;
                    cell.Parent = this;
                    built.Add(cell);
                }
            cells = built;
        }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem));

        /// <summary>
        /// Text is a plain property in this stub, so it cannot be bound or styled, unlike the
        /// bindable MenuItem.Text in Xamarin.Forms.
        /// </summary>
        public string Text { get; set; }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

        public event EventHandler Clicked;

        public void Activate()
        {
            Xamarin.Forms.Command.Run(Command, CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        // The XAML's Icon="...".
        public static readonly BindableProperty IconProperty = IconImageSourceProperty;
    }

    public sealed class TapGestureRecognizer : Element
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public int NumberOfTapsRequired { get; set; }

        // The device taps the view NumberOfTapsRequired times in a row.
        public void SendTapped(View sender) => Xamarin.Forms.Command.Run(Command, null);
    }
}
