/*
 * Registered as the Xamarin.Forms dependency for IAndroidService. It starts and stops a repeating
 * AlarmManager alarm that broadcasts to FreezerBroadcastAlarmReceiver.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Java.Lang;
using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(FreezerReader.Droid.AndroidServiceHelper))]
namespace FreezerReader.Droid
{
     class AndroidServiceHelper : IAndroidService
    {
        private static readonly Context context = Application.Context;


        public void StartService(string text)
        {
            var intent = new Intent(Application.Context, typeof(FreezerBroadcastAlarmReceiver));
            var pendingIntent = PendingIntent.GetBroadcast(context,0,intent,0);
            var am = (AlarmManager)context.GetSystemService(Context.AlarmService);          
            // RtcWakeup wakes the device when the alarm is due. The first broadcast is due now and
            // then repeats about every 3000 ms, and the system may batch or shift it because the
            // repeat is inexact.
            am.SetInexactRepeating(AlarmType.RtcWakeup,JavaSystem.CurrentTimeMillis(), 3000, pendingIntent);
            // The text argument is only written to the log under the FREEZER tag.
            Log.Info("FREEZER",text);

        }


        public void StopService()
        {
         
            var intent = new Intent(context, typeof(FreezerBroadcastAlarmReceiver));
            context.StopService(intent);          
            // the repeating alarm of StartService: the same broadcast cancels it
            var pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, 0);
            var am = (AlarmManager)context.GetSystemService(Context.AlarmService);
            am.Cancel(pendingIntent);
        }

    }

}
