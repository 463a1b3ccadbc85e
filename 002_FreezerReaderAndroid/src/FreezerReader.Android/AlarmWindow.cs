/*
 * Android implementation of IAlarmWindow whose SetAlarmWindow does nothing.
 */
using Android.Content;
using Rg.Plugins.Popup.Pages;

namespace FreezerReader.Droid
{
    public class AlarmWindow : IAlarmWindow
    {
        public void SetAlarmWindow()
        {
        }
    }
}
