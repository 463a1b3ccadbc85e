/*
 * Wraps a Picker in a Grid and adds four extras: a caption that appears once an item is chosen, a
 * read-only label that replaces the picker, and an error icon and button that toggle a message.
 * Each bindable property has a change callback that pushes the new value into the matching child
 * view. The child views themselves are declared in the XAML half of the class. A user's choice
 * flows back from the picker's SelectedIndexChanged handler into the two-way SelectedIndex
 * property. That property's callback then fixes caption visibility and the picker's font size. The
 * picker font is full size with a selection and scaled down without one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerPlus : Grid
    {
        bool isReadOnly;
        /// <summary>
        /// Holds the parsed numeric font size. It starts at 12 to match the "12" default of
        /// FontSizeProperty, because a default value does not raise the change callback.
        /// </summary>
        double fontValue = 12d;
        /// <summary>
        /// Multiplier applied to the picker font while nothing is selected. For example, a size of
        /// 12 becomes 9.6.
        /// </summary>
        const double fontScale = 0.8;


        /// <summary>
        /// Default property values never reach the callbacks, so the error parts and the read-only
        /// label are hidden here to match the defaults of false for IsErrVisible and IsReadOnly.
        /// </summary>
        public PickerPlus()
        {
            InitializeComponent();
            
            errorIcon.IsVisible = false;
            errorButton.IsVisible = false;
            errorButton.IsEnabled = true;
            errMsg.IsVisible = false;

            roLabel.IsVisible = false;
        }

      

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public string RoValue
        {
            get { return (string)GetValue(RoValueProperty); }
            set { SetValue(RoValueProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool IsErrVisible
        {
            get { return (bool)GetValue(IsErrVisibleProperty); }
            set { SetValue(IsErrVisibleProperty, value); }
        }
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

   

        /// <summary>
        /// Kept as a string so it can hold either a number or a named size, which
        /// FontSizePropertyChanged parses with FontSizeConverter.
        /// </summary>
        public string FontSize
        {
            get { return (string)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }


        /// <summary>
        /// The callback skips the update when IsReadOnly is already true, so the order in which the
        /// two properties are set decides whether the placeholder is applied.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty =
                BindableProperty.Create("Placeholder", typeof(string), typeof(PickerPlus), "", BindingMode.OneTime, propertyChanged: PlaceholderPropertyChanged);

        public static readonly BindableProperty IsReadOnlyProperty =
                BindableProperty.Create("IsReadOnly", typeof(bool), typeof(PickerPlus), false, BindingMode.OneWay, null, IsReadOnlyPropertyChanged);

        public static readonly BindableProperty RoValueProperty =
                BindableProperty.Create("RoValue", typeof(string), typeof(PickerPlus), string.Empty, BindingMode.OneWay, null, RoValuePropertyChanged);

        public static readonly BindableProperty TextColorProperty =
                BindableProperty.Create("TextColor", typeof(Color), typeof(PickerPlus), Color.DarkGray, BindingMode.OneWay, null, TextColorPropertyChanged);
        
        public static readonly BindableProperty FontAttributesProperty =
                BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(PickerPlus), FontAttributes.None, BindingMode.OneWay, null, FontAttributesPropertyChanged);
       
        public static readonly BindableProperty FontSizeProperty =
                BindableProperty.Create("FontSize", typeof(string), typeof(PickerPlus), "12", BindingMode.OneWay, null, FontSizePropertyChanged);

        public static readonly BindableProperty TitleProperty =
                BindableProperty.Create("Title", typeof(string), typeof(PickerPlus), string.Empty, BindingMode.OneWay, null, TitlePropertyChanged);
        public static readonly BindableProperty ErrorMessageProperty =
                BindableProperty.Create("ErrorMessage", typeof(string), typeof(PickerPlus), string.Empty, BindingMode.OneWay, null, ErrorMessagePropertyChanged);

        /// <summary>
        /// Two-way, so a bound view model can both show and clear the error indicator.
        /// </summary>
        public static readonly BindableProperty IsErrVisibleProperty =
                BindableProperty.Create("IsErrVisible", typeof(bool), typeof(PickerPlus), false, BindingMode.TwoWay, null, IsErrVisiblePropertyChanged);

        /// <summary>
        /// -1 means no selection and is the starting state, matching the picker's own convention.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
                BindableProperty.Create("SelectedIndex", typeof(int), typeof(PickerPlus), -1, BindingMode.TwoWay, null, SelectedIndexPropertyChanged);

        public static readonly BindableProperty ItemsSourceProperty =
                BindableProperty.Create("ItemsSource", typeof(IList), typeof(PickerPlus), null, BindingMode.OneWay, null, ItemsSourcePropertyChanged);

        /// <summary>
        /// Writes the same text to the picker's title and to the caption. The caption therefore
        /// names the field once a value is chosen and the picker's title is no longer shown.
        /// </summary>
        static void PlaceholderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            if (control.IsReadOnly) return;
            control.picker.Title = (string)newValue;
            control.entryTitle.Text = (string)newValue;
        }

        /// <summary>
        /// Switches between two layouts: the read-only label plus caption, or the live picker with
        /// its error parts.
        /// </summary>
        static void IsReadOnlyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.isReadOnly = (bool)newValue;
            if ((bool)newValue)
            {
                control.errorIcon.IsVisible = false;
                control.picker.IsVisible = false;
                control.errorButton.IsVisible = false;
                control.errMsg.IsVisible = false;
                control.roLabel.IsVisible = true;
                control.entryTitle.IsVisible = true; 
            }
            else
            {
                control.roLabel.IsVisible = false;
                control.picker.IsVisible = true;
                // Leaving read-only mode shows the caption only if the picker already holds a
                // selection.
                control.entryTitle.IsVisible = control.picker.SelectedIndex != -1;
                // The error icon and button come back according to IsErrVisible. The message
                // itself stays hidden until the button is pressed again.
                control.errorIcon.IsVisible = control.errorButton.IsVisible = control.IsErrVisible;
            }
        }

        static void RoValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.roLabel.Text = (string)newValue;
        }

        static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.picker.TextColor = (Color)newValue;
        }

        static void FontAttributesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.picker.FontAttributes = (FontAttributes)newValue;
        }

        static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            // FontSizeConverter accepts numeric strings and named sizes. The result is stored so
            // that SelectedIndexPropertyChanged can reapply it later.
            control.fontValue = Convert.ToDouble(new FontSizeConverter().ConvertFromInvariantString(newValue as string));
            // Uses the same rule as the selection callback: full size when the caption is visible,
            // otherwise scaled by fontScale.
            control.picker.FontSize = (control.entryTitle.IsVisible) ? control.fontValue : control.fontValue * fontScale;
        }
        /// <summary>
        /// Also writes picker.Title, as PlaceholderPropertyChanged does, so whichever of the two is
        /// set last wins.
        /// </summary>
        static void TitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.picker.Title = (string)newValue;
        }
        static void ErrorMessagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.errMsg.Text = (string)newValue;
        }
        /// <summary>
        /// Showing the error reveals only the icon and button; the message is opened by
        /// Err_Clicked.
        /// </summary>
        static void IsErrVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.errorIcon.IsVisible = (bool)newValue;
            control.errorButton.IsVisible =(bool)newValue;
            // Hiding the error also collapses an open message, so it cannot stay on screen without
            // its icon.
            if (!(bool)newValue) 
                control.errMsg.IsVisible = false;
        }

        /// <summary>
        /// Runs both when the view model sets the index and when Picker_SelectedIndexChanged copies
        /// the user's choice back.
        /// </summary>
        static void SelectedIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            // In the round trip from the picker, this writes back the value the picker already
            // holds.
            control.picker.SelectedIndex = (int)newValue;
            if (control.picker.SelectedIndex != -1)
            {
                control.entryTitle.IsVisible = true;
            }
            else
            {
                control.entryTitle.IsVisible = false;
            }
            // Example: with fontValue 12, choosing an item gives 12, and resetting to -1 gives
            // 9.6.
            control.picker.FontSize = (control.entryTitle.IsVisible) ? control.fontValue : control.fontValue * fontScale;
        }

        static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PickerPlus control = (PickerPlus)bindable;
            control.picker.ItemsSource = (IList)newValue;
        }

        /// <summary>
        /// Each press flips the error message between shown and hidden.
        /// </summary>
        void Err_Clicked(object sender, EventArgs e)
        {
          errMsg.IsVisible = !errMsg.IsVisible;
        }

        /// <summary>
        /// Pushes the picker's choice into the two-way property so that bindings receive it and the
        /// caption and font update.
        /// </summary>
        void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedIndex = picker.SelectedIndex;
        }
    }
}
