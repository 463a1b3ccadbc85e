// Stands in for Xamarin.Android's Android.Util (Log, DisplayMetrics), Android.Widget (Toast, ProgressBar, EditText),
// Android.Views, Android.Graphics, Android.Net and Android.Media bindings. Nothing draws or sounds: views take what
// is set and show nothing; toasts and log lines go to the device's console.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Util
{
    public static class Log
    {
        private static readonly List<string> lines = new List<string>();

        // Every line logged in this process, oldest first (the device prints them on `log`).
        public static IReadOnlyList<string> Lines
        {
            get
            {
                lock (lines) return lines.ToArray();
            }
        }

        public static void Info(string tag, string msg)
        {
            lock (lines) lines.Add("I/" + tag + ": " + msg);
        }
    }

    public class DisplayMetrics
    {
        public int HeightPixels { get; set; }
        public int WidthPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored, unlike Android, where it sets how long the toast stays.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Stubs.DeviceHost.Say("toast: " + text);
    }

    public class ProgressBar : Android.Views.View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }
    }

    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }
    }
}

namespace Android.Views
{
    // Nothing draws: a view keeps nothing of what is set on it.
    public class View
    {
        public View(Context context)
        {
        }

        public void SetBackground(Android.Graphics.Drawables.Drawable background)
        {
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000,
    }

    public class Window
    {
        public void AddFlags(WindowManagerFlags flags)
        {
        }
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static explicit operator int(Color color) => color.argb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri();
    }

    // The console has no speaker: playing does nothing and ends at once.
    public class MediaPlayer
    {
        /// <summary>
        /// Never null here, unlike Android, where Create gives null when the player cannot be made.
        /// </summary>
        public static MediaPlayer Create(Context context, Android.Net.Uri uri) => new MediaPlayer();

        public event EventHandler Completion;

        public void Start()
        {
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }
    }
}
