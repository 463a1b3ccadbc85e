// Stands in for Xamarin.Android's notification bindings (Android.App.NotificationManager, Notification,
// NotificationChannel, Android.Service.Notification) and AndroidX.Core.App.NotificationCompat.Builder.
// Nothing is shown: the manager keeps what is posted and the device lists it.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.App
{
    [System.Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    public enum NotificationImportance
    {
        High = 4,
    }

    public class Notification
    {
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }
    }

    public class NotificationChannel
    {
        /// <summary>
        /// This stub drops the id, name and importance, where Android keeps them on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class NotificationManager
    {
        private static readonly List<(int Id, Notification Notification)> posted = new List<(int Id, Notification Notification)>();

        // What is on the status bar now, oldest first.
        public static IReadOnlyList<(int Id, Notification Notification)> Posted
        {
            get
            {
                lock (posted) return posted.ToList();
            }
        }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                posted.RemoveAll(p => p.Id == id);
                posted.Add((id, notification));
            }
        }

        public void Cancel(int id)
        {
            lock (posted) posted.RemoveAll(p => p.Id == id);
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications() =>
            Posted.Select(p => new Android.Service.Notification.StatusBarNotification(p.Id)).ToArray();

        // Channels only group notifications on a phone; nothing to keep here.
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification
    {
        public StatusBarNotification(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public const int VisibilityPublic = 1;
        public const int PriorityHigh = 1;

        public class BigTextStyle
        {
            /// <summary>
            /// This stub drops the text, unlike AndroidX, which keeps it for the expanded view.
            /// </summary>
            public BigTextStyle BigText(string text) => this;
        }

        public class Builder
        {
            private readonly Android.App.Notification notification = new Android.App.Notification();

            /// <summary>
            /// This stub ignores the context and channel id, so a built notification carries no
            /// channel, unlike AndroidX.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            // Icon, style, vibration, visibility and priority do not show on the console.
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(BigTextStyle style) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetVisibility(int visibility) => this;
            public Builder SetPriority(int priority) => this;

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetContentIntent(Android.App.PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Each call here hands back the same Notification, which later setters keep changing,
            /// where AndroidX builds a new one on every call.
            /// </summary>
            public Android.App.Notification Build() => notification;
        }
    }
}
