/*
 * A Grid with an Entry on row 0 and a hidden red error label on row 1. Each bindable property
 * forwards its new value to the inner controls through a propertyChanged callback. Text is
 * two-way: setting it writes the entry, and typing flows back through Entry_TextChanged, which
 * rejects input by restoring the last accepted Text.
 */
using System.Linq;
using Xamarin.Forms;

namespace FreezerReader.Controls
{
    /// <summary>
    /// Entry with an error message, kept in the way of PickerPlus
    /// </summary>
    public class EntryPlus : Grid
    {
        private readonly Entry entry = new Entry();
        private readonly Label errMsg = new Label { FontSize = 10, TextColor = Color.Red, FontAttributes = FontAttributes.Italic, IsVisible = false };

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryPlus), string.Empty,
            propertyChanged: (b, o, n) => ((EntryPlus)b).entry.Placeholder = (string)n);
        /// <summary>
        /// A string so that XAML can give either a number or a named size, both parsed by
        /// FontSizeConverter. The callback runs only when the value changes, so the default "12" is
        /// not pushed to the entry until FontSize is set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(string), typeof(EntryPlus), "12",
            propertyChanged: (b, o, n) => ((EntryPlus)b).entry.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString((string)n));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryPlus), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((EntryPlus)b).entry.Text = (string)n);
        public static readonly BindableProperty IsErrVisibleProperty = BindableProperty.Create(nameof(IsErrVisible), typeof(bool), typeof(EntryPlus), false,
            propertyChanged: (b, o, n) => ((EntryPlus)b).errMsg.IsVisible = (bool)n);
        public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(nameof(ErrorMessage), typeof(string), typeof(EntryPlus), string.Empty,
            propertyChanged: (b, o, n) => ((EntryPlus)b).errMsg.Text = (string)n);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryPlus), null,
            propertyChanged: (b, o, n) => ((EntryPlus)b).entry.Keyboard = (Keyboard)n);
        /// <summary>
        /// Only true sets the keyboard. Setting Keyboard after IsNumeric replaces the numeric
        /// keyboard, and setting IsNumeric back to false does not restore the previous keyboard.
        /// </summary>
        public static readonly BindableProperty IsNumericProperty = BindableProperty.Create(nameof(IsNumeric), typeof(bool), typeof(EntryPlus), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((EntryPlus)b).entry.Keyboard = Keyboard.Numeric; });
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(EntryPlus), false,
            propertyChanged: (b, o, n) => ((EntryPlus)b).entry.IsReadOnly = (bool)n);
        /// <summary>
        /// Has no callback; it is only read in Entry_TextChanged to reject longer text.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(EntryPlus), int.MaxValue);

        public EntryPlus()
        {
            // The error label goes to row 1 and the entry stays in row 0; the Grid creates both
            // rows from the children's row numbers.
            SetRow(errMsg, 1);
            Children.Add(entry);
            Children.Add(errMsg);
            entry.TextChanged += Entry_TextChanged;
        }

        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public string FontSize { get => (string)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsErrVisible { get => (bool)GetValue(IsErrVisibleProperty); set => SetValue(IsErrVisibleProperty, value); }
        public string ErrorMessage { get => (string)GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public bool IsNumeric { get => (bool)GetValue(IsNumericProperty); set => SetValue(IsNumericProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }

        /// <summary>
        /// With MaxLength 3 and Text "123", typing "1234" resets the entry to "123". That reset
        /// raises this event again, but the text now equals Text, so nothing more happens.
        /// Comparing against Text ?? "" stops a null Text from causing a write on every event.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = entry.Text ?? string.Empty;
            // An empty string passes the digit test, so clearing a numeric field is accepted.
            if ((IsNumeric && !text.All(char.IsDigit)) || text.Length > MaxLength)
                entry.Text = Text ?? string.Empty;
            else if (text != (Text ?? string.Empty))
                Text = text;
        }
    }
}
