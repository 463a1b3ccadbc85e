// Stands in for Xamarin.Android's Android.App bindings: Application, Activity with its lifecycle (driven by the
// device through the Device* methods), the manifest attributes, AlarmManager, PendingIntent, ActivityManager.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public class Application : ContextWrapper
    {
        private static Application current;

        public Application()
        {
            current = this;
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
        {
        }

        // The process's application context.
        public static Context Context => current;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        // Activities resumed now: the process is in the foreground while one is.
        public static int ResumedCount;
        private bool resumed, finishing;

        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        // Driver methods: the device runs the activity's lifecycle through them.
        public void DeviceCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void DeviceResume()
        {
            if (!resumed)
            {
                resumed = true;
                ResumedCount++;
                OnResume();
            }
        }

        public void DevicePause()
        {
            if (resumed)
            {
                resumed = false;
                ResumedCount--;
                OnPause();
            }
        }

        public void DeviceBackPressed() => OnBackPressed();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed() => Finish();

        /// <summary>
        /// No driver method in this stub calls this. Android calls it once the activity's window is
        /// attached.
        /// </summary>
        public virtual void OnAttachedToWindow()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // The device grants every permission asked; the grant and its answer come later on the UI thread, as on a phone.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = Array.ConvertAll(permissions, p => Permission.Granted);
            Stubs.DeviceHost.Post(() =>
            {
                lock (Granted) Granted.UnionWith(permissions);
                OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        // Layouts are not inflated: nothing draws here.
        public void SetContentView(int layoutResID)
        {
        }

        /// <summary>
        /// Pause and destroy run at once here. Android's finish() only asks the system, which calls
        /// them later.
        /// </summary>
        public void Finish()
        {
            if (!finishing)
            {
                finishing = true;
                DevicePause();
                OnDestroy();
            }
        }

        public void MoveTaskToBack(bool nonRoot) => DevicePause();
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
    }

    public class PendingIntent
    {
        private PendingIntent(Intent intent) => Intent = intent;

        // The intent it wraps.
        public Intent Intent { get; }

        /// <summary>
        /// Flags and request code are ignored here. On Android, UpdateCurrent replaces the extras
        /// of a matching pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    // Keeps the broadcasts scheduled; the device's `alarm` fires them (FireAll) instead of a clock.
    public class AlarmManager
    {
        private static readonly List<PendingIntent> kept = new List<PendingIntent>();

        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            lock (kept)
            {
                // A new alarm for the same component replaces the old one, as on a phone.
                kept.RemoveAll(p => p.Intent.ComponentType == operation.Intent.ComponentType);
                kept.Add(operation);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (kept) kept.RemoveAll(p => p.Intent.ComponentType == operation.Intent.ComponentType);
        }

        // Sends every kept broadcast to a new instance of its receiver.
        public static void FireAll()
        {
            List<PendingIntent> due;
            lock (kept) due = new List<PendingIntent>(kept);
            foreach (var operation in due)
            {
                ((BroadcastReceiver)Activator.CreateInstance(operation.Intent.ComponentType)).OnReceive(Application.Context, operation.Intent);
            }
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Background = 400,
    }

    public class ActivityManager
    {
        // This app's process only: foreground while one of its activities is resumed.
        public IList<RunningAppProcessInfo> RunningAppProcesses => new List<RunningAppProcessInfo>
        {
            new RunningAppProcessInfo
            {
                ProcessName = Application.Context.PackageName,
                Importance = Activity.ResumedCount > 0 ? Importance.Foreground : Importance.Background
            }
        };

        public class RunningAppProcessInfo
        {
            public string ProcessName { get; set; }
            public Importance Importance { get; set; }
        }
    }
}
