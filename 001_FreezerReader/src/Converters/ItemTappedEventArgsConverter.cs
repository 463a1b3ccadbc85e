/*
 * Turns the event args of an item tap into the tapped item itself for a binding, and acts as its
 * own XAML markup extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Converters
{
    public class ItemTappedEventArgsConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type throws instead of being passed through.
            if (!(value is ItemTappedEventArgs tappedEvt))
                throw new ArgumentException(
                    $"Expected value to be of type {nameof(ItemTappedEventArgs)}", nameof(value));

            return tappedEvt.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
            => throw new NotImplementedException();

        /// <summary>
        /// Returning this lets XAML use the converter inline without declaring it as a resource.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
