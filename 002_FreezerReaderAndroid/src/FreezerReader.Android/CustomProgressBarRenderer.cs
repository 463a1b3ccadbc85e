/*
 * Exported renderer that gives every Xamarin.Forms ProgressBar on Android the
 * android_styled_progressbar drawable in place of the default progress drawable.
 */
using Android.Content;
using Android.Widget;
using FreezerReader.Droid;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ProgressBar), typeof(CustomProgressBarRenderer))]
namespace FreezerReader.Droid
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        public CustomProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The null theme argument loads the drawable without applying a theme.
                Control.ProgressDrawable = Resources.GetDrawable(Resource.Drawable.android_styled_progressbar, null);
            }
        }
    }
}
