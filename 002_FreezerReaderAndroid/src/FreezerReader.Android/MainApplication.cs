/*
 * Custom Android Application that initializes Xamarin.Forms and the CurrentActivity plugin when
 * the process starts, before any activity is created.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;
using Prism;
using Prism.Ioc;

namespace FreezerReader.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application
    {
        /// <summary>
        /// The runtime needs this handle constructor to create the class from Java.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Xamarin.Forms.Forms.Init(this, null);
            CrossCurrentActivity.Current.Init(this);
        }
    }
}
