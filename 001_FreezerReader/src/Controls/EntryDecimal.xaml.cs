/*
 * Shows a fixed-point number as a label holding up to nine integer digits beside an editable entry
 * holding the DecimalPlaces fractional digits, while Text holds all the digits with no separator.
 * Typing in the entry shifts digits between the two parts, and Entry_TextChanged writes the joined
 * digits back to Text. TextPropertyChanged splits Text again and rewrites the entry, so the two
 * handlers feed each other, and the shared entryState counter stops that cycle. Placeholder,
 * ReadingDate and the font properties only copy their values onto child views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryDecimal : Grid
    {
        private const double fontScale = 0.8;

        /// <summary>
        /// Property FontAttributes
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(EntryDecimal), default(FontAttributes), BindingMode.OneWay, propertyChanged: FontAttributesPropertyChanged);

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        /// <summary>
        /// The same attributes go to both the integer label and the decimal entry, so the two
        /// halves of the number stay styled alike.
        /// </summary>
        static void FontAttributesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryDecimal element = (EntryDecimal)bindable;
            element.entryDec.FontAttributes = (FontAttributes)newValue;
            element.labelInt.FontAttributes = (FontAttributes)newValue;
        }

        /// <summary>
        /// Property FontSize
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(string), typeof(EntryDecimal), defaultValue: "12", defaultBindingMode: BindingMode.OneWay, propertyChanged: FontSizePropertyChanged);

        public string FontSize
        {
            get { return (string)this.GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Holds the last converted size in points, starting at 12 to match the FontSize default of
        /// "12".
        /// </summary>
        private double fontValue = 12;

        private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EntryDecimal element = (EntryDecimal)bindable;
            // FontSizeConverter turns the bound string into a double, so a numeric string such as
            // "12" gives 12.0.
            element.fontValue = (double)new FontSizeConverter().ConvertFromInvariantString((string)newValue);

            element.labelInt.FontSize = element.fontValue;
            element.entryDec.FontSize = element.fontValue;
        }


        /// <summary>
        /// Property Placeholder
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryDecimal), "", BindingMode.TwoWay, propertyChanged: PlaceholderPropertyChanged);

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        private static void PlaceholderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as EntryDecimal).entryTitle.Text = (string)newValue;
        }


        /// <summary>
        /// Property ReadingDate
        /// </summary>
        public static readonly BindableProperty ReadingDateProperty =
            BindableProperty.Create(nameof(ReadingDate), typeof(string), typeof(EntryDecimal), "", BindingMode.TwoWay, propertyChanged: ReadingDateChanged);

        public string ReadingDate
        {
            get { return (string)GetValue(ReadingDateProperty); }
            set { SetValue(ReadingDateProperty, value); }
        }

        private static void ReadingDateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as EntryDecimal).entryDate.Text = (string)newValue;
        }


        /// <summary>
        /// Property Text
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryDecimal), "", BindingMode.TwoWay, propertyChanged: TextPropertyChanged);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Splits the digit string into the integer label and the decimal entry, using the last
        /// DecimalPlaces digits as the fraction.
        /// </summary>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entryDecimal = (EntryDecimal)bindable;

            string completeValue = (string)newValue;

            if (completeValue.Length > 0)
            {
                // With "0" the padding below leaves no integer digits, so the label is set here
                // instead.
                if (completeValue == "0")
                    entryDecimal.labelInt.Text = "0";

                // Padding ensures at least DecimalPlaces digits, so after it complete is never
                // negative. For example, "5" with two places becomes "05".
                completeValue = completeValue.PadLeft(entryDecimal.DecimalPlaces, '0');

                int complete = completeValue.Length - entryDecimal.DecimalPlaces;

                if (complete != 0)
                {
                    var integerDigits = completeValue.Substring(0, complete);
                    var startIndex = integerDigits.Length - 9;

                    // Only the last nine integer digits are shown. For example, with two places
                    // "12345678901234" gives integer digits "123456789012", startIndex 3 and the
                    // label "456789012".
                    entryDecimal.labelInt.Text = integerDigits.Substring(startIndex > 0 ? startIndex : 0, startIndex > 0 ? 9 : integerDigits.Length);

                    completeValue = completeValue.Substring(complete);
                }

                // Each guarded write raises entryState. Once it has passed 1, this call resets it
                // to 0 instead of writing, which ends a loop where writing the entry text leads
                // back into Entry_TextChanged.
                if (entryDecimal.entryState++ <= 1)
                {
                    entryDecimal.entryDec.Text = completeValue;
                }
                else
                {
                    entryDecimal.entryState = 0;
                }
            }
        }


        /// <summary>
        /// Property DecimalPlaces
        /// </summary>
        public static readonly BindableProperty DecimalPlacesProperty =
            BindableProperty.Create(nameof(DecimalPlaces), typeof(int), typeof(EntryDecimal), 1, BindingMode.TwoWay, propertyChanged: DecimalPlacesPropertyChanged);

        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        /// <summary>
        /// Re-cuts the entry text to the new width from the current Text. For example, Text "1234"
        /// with three places shows "234".
        /// </summary>
        private static void DecimalPlacesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entryDecimal = (EntryDecimal)bindable;

            entryDecimal.DecimalPlaces = (int)newValue;

            if (!string.IsNullOrEmpty(entryDecimal.Text))
            {
                var stringCompleteValue = entryDecimal.Text.PadLeft((int)newValue, '0');

                entryDecimal.entryDec.Text = stringCompleteValue.Substring(stringCompleteValue.Length - (int)newValue, (int)newValue);
            }
            else
            {
                // With no Text, a non-null entry is filled with zeros of the new width.
                if (entryDecimal.entryDec.Text != null)
                    entryDecimal.entryDec.Text = "".PadLeft((int)newValue, '0');
            }
        }


        /// <summary>
        /// Counts consecutive writes made by the two text handlers. It is reset to 0 when a cycle
        /// ends or when the entry text has exactly DecimalPlaces characters.
        /// </summary>
        private double entryState = 0;

        public EntryDecimal()
        {
            InitializeComponent();

            // Setting this first ensures the padding in the next lines uses two places.
            DecimalPlaces = 2;

            labelInt.Text = "0";
            entryDec.Text = "0".PadRight(DecimalPlaces, '0');
            // Setting Text to "000" goes through TextPropertyChanged, which puts "0" in the label
            // and "00" in the entry.
            Text = "0".PadRight(DecimalPlaces + 1, '0');

            entryTitle.IsVisible = true;
            entryDate.IsVisible = true;
        }


        /// <summary>
        /// complete is how many characters the entry text is longer (positive) or shorter
        /// (negative) than DecimalPlaces.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = sender as Entry;

            string integerPart = labelInt.Text;

            string decimalPart = "0".PadLeft(DecimalPlaces, '0');

            var newValue = entry.Text;

            int complete = newValue.Length - DecimalPlaces;

            if (newValue.Length == 0 || char.IsDigit(newValue[newValue.Length - 1]))
            {
                if (complete != 0)
                {
                    // An extra digit shifts the number left. For example, with label "12", two
                    // places and entry "345", the integer part becomes "123" and the decimals
                    // "45".
                    if (complete > 0)
                    {
                        // A lone "0" is dropped so it does not stay as a leading zero, and text
                        // longer by more than one character replaces the integer part entirely.
                        if (integerPart == "0" || complete > 1)
                        {
                            integerPart = "";
                        }

                        // Once the integer part has nine or more characters, the newest character
                        // is dropped and the decimals keep their previous digits.
                        if (integerPart.Length - 9 < 0)
                        {
                            decimalPart = newValue.Substring(complete);

                            integerPart += newValue.Substring(0, complete);
                        }
                        else
                        {
                            decimalPart = newValue.Remove(newValue.Length - 1).PadLeft(DecimalPlaces, '0');
                        }
                    }
                    else
                    {
                        // A deletion shifts the number right. For example, with label "12" and
                        // entry "4", the decimals become "24" and the label becomes "1".
                        decimalPart = integerPart[integerPart.Length - 1] + entry.Text;

                        // When the last integer digit moves into the decimals, the label falls
                        // back to "0" rather than becoming empty.
                        integerPart = integerPart.Length == 1 ? "0" : integerPart.Substring(0, integerPart.Length - 1);
                    }

                    labelInt.Text = integerPart;
                }
            }
            else
            {
                // A trailing non-digit is removed and the rest is padded back to DecimalPlaces.
                // For example, "34." becomes "34".
                decimalPart = newValue.Remove(newValue.Length - 1).PadLeft(DecimalPlaces, '0');
            }

            // When the entry already has exactly DecimalPlaces characters, nothing is written back
            // and the cycle counter is reset.
            if (complete != 0)
            {
                if (entryState++ <= 1)
                {
                    // If Text already holds this value, only the entry is trimmed back. Otherwise,
                    // setting Text sends the value through TextPropertyChanged, which rewrites the
                    // entry.
                    if (Text == integerPart + decimalPart)
                    {
                        entry.Text = decimalPart;
                    }
                    else
                    {
                        Text = (integerPart + decimalPart);
                    }
                }
                else
                    entryState = 0;
            }
            else
                entryState = 0;
        }
    }
}
