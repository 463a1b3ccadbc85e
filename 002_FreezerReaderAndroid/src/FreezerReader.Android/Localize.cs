/*
 * Reports the Java default locale as a culture name, turning en_US into en-US.
 */
using Xamarin.Forms;

using FreezerReader.Droid;
using Java.Util;

[assembly: Dependency(typeof(Localize))]
namespace FreezerReader.Droid
{
    public class Localize : ILocalize
    {
        public string GetCurrentCulture()
        {
            return Locale.Default.ToString().Replace('_', '-');
        }
    }
}
