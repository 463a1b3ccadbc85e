/*
 * Wraps a button, image and error image declared in XAML inside a Grid, and exposes them through
 * four bindable properties. Each property's change callback copies the new value onto the matching
 * child, so bindings drive the children rather than the grid itself. Pressing the button shows an
 * enlarged, bordered highlight for one second and then restores its resting look.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Controls
{
    [XamlFilePath("Controls\\ImgButtonEn.xaml")]
    public partial class ImgButtonEn : Grid
    {
        /// <summary>
        /// Resting margin read from the XAML after InitializeComponent, so the press effect can
        /// restore it without drift, however many presses overlap.
        /// </summary>
        private readonly Thickness margin;

        public ImgButtonEn()
        {
            InitializeComponent();
            margin = button.Margin;
            // Hidden here because change callbacks run only when a value changes, and ShowError
            // defaults to false, so its callback never hides the error image at start.
            errorImg.IsVisible = false;
            button.BorderColor = Color.Gray;
            button.BorderWidth = 0;
        }

        /// <summary>
        /// ShowError and IsEnable bind two-way, while Command and Source bind one-time.
        /// </summary>
        public static readonly BindableProperty ShowErrorProperty = BindableProperty.Create(nameof(ShowError), typeof(bool), typeof(ImgButtonEn), false, BindingMode.TwoWay, null, ShowErrorChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(ImgButtonEn), null, BindingMode.OneTime, null, CommandChanged);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(ImgButtonEn), "", BindingMode.OneTime, null, SourceChanged);
        public static readonly BindableProperty IsEnableProperty = BindableProperty.Create(nameof(IsEnable), typeof(bool), typeof(ImgButtonEn), true, BindingMode.TwoWay, null, IsEnableChanged);

        public bool ShowError
        {
            get { return (bool)GetValue(ShowErrorProperty); }
            set
            {
                SetValue(ShowErrorProperty, value);
            }
        }

        public bool IsEnable
        {
            get { return (bool)GetValue(IsEnableProperty); }
            set
            {
                SetValue(IsEnableProperty, value);
            }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        private static void ShowErrorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImgButtonEn).errorImg.IsVisible = (bool)newValue;
        }

        private static void CommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImgButtonEn).button.Command = (ICommand)newValue;
        }
        private static void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ImgButtonEn).image.Source = (string)newValue;
        }
        private static void IsEnableChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var me = (bindable as ImgButtonEn);
            me.button.IsEnabled = (bool)newValue;
            // Half opacity marks the disabled state on the image, since the button's own look is
            // not changed here.
            me.image.Opacity = me.button.IsEnabled ? 1 : 0.5;
        }

        private async void Button_Pressed(object sender, EventArgs e)
        {
            // A negative margin grows the button past its cell: -10 on every side when it is wider
            // than 40 units, otherwise -5.
            button.Margin = -5 * (button.Width > 40 ? 2 : 1);
            button.CornerRadius = 20;
            button.BorderWidth = 3;
            button.BackgroundColor = Color.LightGray;
            button.Opacity = 0.5;
            // Nothing cancels this delay, so a second press within the second reapplies the
            // highlight, and the earlier delay still resets it when it ends.
            await Task.Delay(1000);
            button.Margin = margin;
            // Opacity goes to 0 rather than to any earlier value, which leaves the button fully
            // transparent at rest.
            button.Opacity = 0;
            button.BackgroundColor = Color.Transparent;
            button.BorderWidth = 0;
        }
    }
}
