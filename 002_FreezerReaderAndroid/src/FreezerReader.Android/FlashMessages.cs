/*
 * Android implementation of IFlashMessages, registered with DependencyService. It shows the
 * message as a toast on the application context, long or short.
 */
using Android.Widget;
using FreezerReader.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(FlashMessages))]
namespace FreezerReader.Droid
{
    public class FlashMessages : IFlashMessages
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
