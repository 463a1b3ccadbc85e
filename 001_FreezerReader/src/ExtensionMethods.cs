using System.Collections.Generic;
using Xamarin.Forms;

namespace FreezerReader.ExtensionMethods
{
    public static class Extensions
    {
        // "NavigationPage/NewInstall", "/Alarms" -> the page name
        public static string NamePart(this string page)
        {
            // Null stays null. Without a '/', LastIndexOf gives -1, so the whole string comes
            // back.
            return page?.Substring(page.LastIndexOf('/') + 1);
        }

        // Sets a cached value and the application property of the same key (saved by SavePropertiesAsync)
        public static void SetValue(this Dictionary<string, string> dictionary, string key, string value)
        {
            // The indexer adds or overwrites, so a repeated key is not an error.
            dictionary[key] = value;
            Application.Current.Properties[key] = value;
        }

        // The location id as shown to the user
        public static string DecryptLocation(this long locationId)
        {
            return locationId.ToString();
        }
    }
}
