/*
 * Shows a portrait alarm screen from the alarm_counter_layout resource that can appear over the
 * lock screen and switch the display on. It closes itself when any view that uses it as its click
 * listener is clicked.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace FreezerReader.Droid
{
    [Activity(Label = "AlarmActivity", MainLauncher = false, Theme = "@style/splashscreen", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,ScreenOrientation = ScreenOrientation.Portrait)]
    public class AlarmActivity : Activity, View.IOnClickListener
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.alarm_counter_layout);

        }

        public override void OnAttachedToWindow()
        {
            // These flags are added once the window exists, so the alarm can show above the
            // keyguard, dismiss it and wake the screen.
            Window.AddFlags(WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn);
        }

        public void OnClick(View v)
        {
            Finish();
        }
    }
}
