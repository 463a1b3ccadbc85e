/*
 * Holds one app-wide culture: setting the culture id builds a CultureInfo from it and hands it to
 * AppResources for later lookups.
 */
using System.Globalization;
using FreezerReader.Resx;

namespace FreezerReader
{
    internal static class GlobalCulture
    {
        public static CultureInfo CurrentCulture { get; private set; }

        private static string currentCultureId;

        public static string CurrentCultureId
        {
            get
            {
                return currentCultureId;
            }
            set
            {
                currentCultureId = value;
                // An unknown or null id throws here, after the stored id already changed.
                CurrentCulture = new CultureInfo(value);
                AppResources.Culture = CurrentCulture;
            }
        }


    }
}
