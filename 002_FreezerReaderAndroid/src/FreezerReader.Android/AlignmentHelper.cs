/*
 * Extension method that turns a Xamarin.Forms TextAlignment into Android horizontal gravity flags
 * for native views.
 */
using Android.Views;
using Xamarin.Forms;

namespace FreezerReader.Droid
{
    public static class AlignmentHelper
    {
        public static GravityFlags ToHorizontalGravityFlags(this TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Start:
                    return GravityFlags.Left;
                case TextAlignment.Center:
                    return GravityFlags.CenterHorizontal;
                case TextAlignment.End:
                    return GravityFlags.Right;
                // Any value other than Start, Center or End falls back to left gravity, the same
                // as Start.
                default:
                    return GravityFlags.Left;
            }
        }
    }
}
