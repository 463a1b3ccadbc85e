// Stands in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity, renderers, ExportRenderer)
// and Xamarin.Forms.Maps.Android (Xamarin.FormsMaps.Init). Renderers are base classes only: nothing creates or draws them.
using System;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms.Maps, which sets up native maps for the
        /// activity.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms, which sets up the platform for the activity.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The activity that hosts the Forms application: it sends it to sleep and back.
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool paused;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => this.application = application;

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        // The current page may handle the back key; if not, the app goes to the background.
        public override void OnBackPressed()
        {
            if (Application.Current?.MainPage?.SendBackButtonPressed() != true)
            {
                MoveTaskToBack(true);
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs { }

    public abstract class ViewRenderer<TElement, TNativeView> where TNativeView : global::Android.Views.View
    {
        private readonly global::Android.Content.Context context;

        protected ViewRenderer(global::Android.Content.Context context) { this.context = context; }

        public global::Android.Content.Res.Resources Resources => context.Resources;
        /// <summary>
        /// Never assigned in this stub, so it is always null, while a real renderer sets it to its
        /// native control.
        /// </summary>
        public TNativeView Control { get; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        public ProgressBarRenderer(global::Android.Content.Context context) : base(context) { }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(global::Android.Content.Context context) : base(context) { }
    }
}
