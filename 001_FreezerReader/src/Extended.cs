/*
 * A Button with a bindable HorizontalTextAlignment that defaults to Center. Nothing in this class
 * applies the value to the text; it is only stored for code that reads the property.
 */
using Xamarin.Forms;

namespace FreezerReader
{
    /// <summary>
    /// Button whose text can be aligned (menu entries)
    /// </summary>
    public class Extended : Button
    {
        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Extended), TextAlignment.Center);

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }
    }
}
