/*
 * Exported renderer that draws every Xamarin.Forms Editor on Android with a transparent background
 * in place of the native EditText background.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using FreezerReader.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRenderer))]
namespace FreezerReader.Droid
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base (context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // Control is null until the native view exists, so the background is only replaced
            // after it has been created.
            if (Control != null)
            {
                var gradientDrawable = new GradientDrawable();
                gradientDrawable.SetColor((int)Android.Graphics.Color.Transparent);
                Control.SetBackground(gradientDrawable);
            }
        }
    }
}
