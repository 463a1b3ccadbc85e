/*
 * Posts the single alarm notification for shared code through INotificationAlarms. SetNotification
 * returns null and does nothing when a notification with NOTIFICATION_ID is already showing or
 * when the app's process is in the foreground. Otherwise it plays the alarm or notification sound,
 * and for critical alerts it first wakes a dark screen. It then makes sure the high-importance
 * channel exists on Android 8 and later and posts a notification whose tap reopens MainActivity on
 * the Alarms page. MainActivity cancels the same ID when it is destroyed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Service.Notification;
using AndroidX.Core.App;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(FreezerReader.Droid.NotificationRequest))]
namespace FreezerReader.Droid
{
    public class NotificationRequest : INotificationAlarms
    {
        /// <summary>
        /// One ID is used for posting, for the duplicate check and for MainActivity's cancel.
        /// Because the field is static and not readonly, changing it at runtime affects all three.
        /// </summary>
        public static int NOTIFICATION_ID = 9999;

        public Notification SetNotification(Context context,string title,string text,bool isCritical)
        {

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            StatusBarNotification[] notifications = notificationManager.GetActiveNotifications();
            foreach (StatusBarNotification n in notifications)
                {
                Android.Util.Log.Info("FREEZER", "Notifications : " + n.Id);
                // Only one alarm notification is shown at a time, so a new request is dropped
                // while that one is visible.
                if (n.Id == NOTIFICATION_ID)
                {
                    Android.Util.Log.Info("FREEZER", "Notification Already Active");
                    return null;
                }          
            }
 
            var actManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            foreach (var info in actManager.RunningAppProcesses)
            {
                Android.Util.Log.Info("FREEZER", "Applications : " + info.ProcessName +" : " + info.Importance);
                // While the user is in the app, neither a notification nor a sound is raised.
                if (info.ProcessName.Equals(context.PackageName) && info.Importance == Importance.Foreground)
                {
                    Android.Util.Log.Info("FREEZER", "Application Active");
                    return null;
                }
            }




            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            var screenOn =  powerManager.IsInteractive;
            if (isCritical)
            {
                if (!screenOn)
                {
                    Android.Util.Log.Info("FREEZER", "Screen WakeUp");
                    // The wake lock is held for 5000 ms, long enough to turn the screen on, and
                    // the timeout releases it.
                    PowerManager.WakeLock wake = powerManager.NewWakeLock(WakeLockFlags.ScreenDim | WakeLockFlags.AcquireCausesWakeup, "NotificationRequest");
                    wake.Acquire(5 * 1000);
                }
               
                var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Alarm);
                var sound = MediaPlayer.Create(context, soundUri);
                sound.Start();
                Android.Util.Log.Info("FREEZER", "Play Alarm Start");
                // The player is stopped and released 8 seconds later; returning false makes the
                // timer run only once.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(8), () =>
                {
                    sound.Stop();
                    sound.Release();
                    return false;
                });
                Android.Util.Log.Info("FREEZER", "Play Alarm Stop");
  
            }
            else
            {
                var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                var sound = MediaPlayer.Create(context, soundUri);
                // The short notification sound releases its player when playback completes.
                sound.Completion += (sender, e) => sound.Release();
                sound.Start();
                Android.Util.Log.Info("FREEZER", "Play Notification");
            }

            string channelId = "CHANNEL_NOTIFY";

            // Notification channels exist only from API 26 (O), and creating a channel that
            // already exists again leaves it unchanged.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && notificationManager != null)
            {
                NotificationChannel channel = new NotificationChannel(channelId, "Permanent Notification", NotificationImportance.High);
                notificationManager.CreateNotificationChannel(channel);
            }

            Intent resultIntent = new Intent(context, typeof(MainActivity));
            // SingleTop together with ClearTop reuses a running MainActivity instead of stacking a
            // new one.
            resultIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.NoUserAction);
            
            var bundle = new Bundle();
            // MainActivity reads this extra in OnCreate to start on the Alarms page.
            bundle.PutString("Page","Alarms");

            resultIntent.PutExtras(bundle);

            // UpdateCurrent replaces the extras of any existing pending intent that has request
            // code 0.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);
            Android.App.Notification notification = new AndroidX.Core.App.NotificationCompat.Builder(context, channelId)
                                                     .SetSmallIcon(Resource.Drawable.alarm_bell)
                                                     .SetContentTitle(title)
                                                     .SetContentText(text)
                                                     .SetStyle(new NotificationCompat.BigTextStyle().BigText(text))
                                                     .SetVibrate(new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 })
                                                     .SetVisibility(NotificationCompat.VisibilityPublic)
                                                     .SetPriority(NotificationCompat.PriorityHigh)
                                                     .SetContentIntent(resultPendingIntent)
                                                     .Build();

            // Assigning replaces all flags and leaves only AutoCancel, so tapping the notification
            // dismisses it.
            notification.Flags = NotificationFlags.AutoCancel;

            notificationManager.Notify(NOTIFICATION_ID, notification);
            return notification;
        }
    }
}
