// Stands in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity, renderers, ExportRenderer)
// and Xamarin.Forms.Maps.Android (Xamarin.FormsMaps.Init). Renderers are base classes only: nothing draws.
using System;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle) => IsInitialized = true;
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The activity that hosts the Forms application: it starts it, and sends it to sleep and back.
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool paused;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            application.SendStart();
        }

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

    public class ElementChangedEventArgs<TElement> : EventArgs
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TElement, TNativeView> where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context)
        {
            Context = context;
        }

        public global::Android.Content.Context Context { get; }
        public global::Android.Content.Res.Resources Resources => Context.Resources;
        public TElement Element { get; private set; }
        public TNativeView Control { get; private set; }

        protected abstract TNativeView CreateNativeControl();

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            Element = e.NewElement;
            if (Control == null && e.NewElement != null)
            {
                Control = CreateNativeControl();
            }
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        public ProgressBarRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override global::Android.Widget.ProgressBar CreateNativeControl() => new global::Android.Widget.ProgressBar(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }
}
