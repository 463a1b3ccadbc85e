using Android.Content;
using Rg.Plugins.Popup.Pages;

[assembly: Xamarin.Forms.Dependency(typeof(FreezerReader.Droid.AlarmWindow))]
namespace FreezerReader.Droid
{
    public class AlarmWindow : IAlarmWindow
    {
        public void SetAlarmWindow()
        {
        }
    }
}
