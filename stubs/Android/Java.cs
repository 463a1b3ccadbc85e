// Stands in for Xamarin.Android's Java.Lang/Java.Util bindings (JavaSystem, SecurityException, Locale) and for the types that only
// `using` lines of the head name: Android.Manifest, Android.Icu.Text.Transliterator, AndroidX.Core.Content.
using System;
using System.Globalization;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    public class Locale
    {
        private readonly string name;

        private Locale(string name)
        {
            this.name = name;
        }

        // The process's culture, written as Java does ("pt_PT"); a phone always has one, so invariant is en_US.
        public static Locale Default => new Locale(string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? "en_US" : CultureInfo.CurrentCulture.Name.Replace('-', '_'));

        public override string ToString() => name;
    }
}

namespace Android
{
    public class Manifest
    {
    }
}

namespace Android.Icu.Text
{
    public class Transliterator
    {
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
    }
}
