/*
 * Subclasses the Xamarin.Forms Editor without adding members, giving a separately named type.
 */
using Xamarin.Forms;

namespace FreezerReader.Controls
{
    public class CustomEditor: Editor
    {
        public CustomEditor()
        {
        }
    }
}
