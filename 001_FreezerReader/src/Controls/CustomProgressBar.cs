/*
 * Subclasses the Xamarin.Forms ProgressBar without adding members, giving a separately named type.
 */
using Xamarin.Forms;

namespace FreezerReader.Controls
{
    public class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar()
        {
        }
    }
}
