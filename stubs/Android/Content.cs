// Stands in for Xamarin.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.OS and
// Android.Runtime bindings: Context and its system services, Intent with its Bundle extras, permissions.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string ActivityService = "activity";
        public const string PowerService = "power";
        public const string LocationService = "location";

        // One instance of each system service per process, as the phone has.
        private static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            [NotificationService] = new Android.App.NotificationManager(),
            [AlarmService] = new Android.App.AlarmManager(),
            [ActivityService] = new Android.App.ActivityManager(),
            [PowerService] = new Android.OS.PowerManager(),
            [LocationService] = new Android.Locations.LocationManager(),
        };

        // The device grants what is asked.
        internal static readonly HashSet<string> Granted = new HashSet<string>();

        public string PackageName => "com.galnerel.FreezerReader";

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        public Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            lock (Granted) return Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }

        // No service runs here (the app only schedules broadcasts), so there is nothing to stop.
        public bool StopService(Intent service) => false;
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTop = 0x4000000,
        NoUserAction = 0x40000,
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        // The activity or receiver class the intent names.
        public Type ComponentType { get; }
        private Android.OS.Bundle extras;

        // The flags only say how a phone starts the activity: the device always starts it anew.
        public Intent SetFlags(ActivityFlags flags) => this;

        /// <summary>
        /// Replaces any earlier extras here. Android's putExtras merges the bundle into the extras
        /// already set.
        /// </summary>
        public Intent PutExtras(Android.OS.Bundle extras)
        {
            this.extras = extras;
            return this;
        }

        public string GetStringExtra(string name) => extras?.GetString(name);
    }

    public abstract class BroadcastReceiver
    {
        // Broadcasts handed on by GoAsync and not finished yet: the device waits for them before it shows the screen.
        private static int unfinished;
        public static int Unfinished => Volatile.Read(ref unfinished);

        public abstract void OnReceive(Context context, Intent intent);

        public PendingResult GoAsync()
        {
            Interlocked.Increment(ref unfinished);
            return new PendingResult();
        }

        public sealed class PendingResult
        {
            private int finished;

            /// <summary>
            /// A second call is ignored in this stub. Android's PendingResult.finish() throws
            /// IllegalStateException when the broadcast is already finished.
            /// </summary>
            public void Finish()
            {
                if (Interlocked.Exchange(ref finished, 1) == 0) Interlocked.Decrement(ref unfinished);
            }
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        // A 1080x1920 phone at 3x: 360x640 density-independent pixels.
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f };

        // Nothing draws here: the drawable only stands for the resource id.
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable();

        public class Theme
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public static class Build
    {
        public static class VERSION
        {
            // Android 10 (Q).
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    [Flags]
    public enum WakeLockFlags
    {
        ScreenDim = 6,
        AcquireCausesWakeup = 0x10000000,
    }

    // The screen and its wake locks: the console screen is always on.
    public class PowerManager
    {
        public bool IsInteractive => true;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock
        {
            public void Acquire(long timeout)
            {
            }
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
