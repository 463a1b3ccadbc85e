/*
 * Hosts the Xamarin.Forms app. OnCreate initializes Forms, maps, popups and background work,
 * records the screen size in device-independent units, asks for location permission and picks the
 * start page from the launching intent. The activity also listens for location fixes and copies
 * each one into GetGpsData. Back presses go to the shared app's command unless the app is at its
 * root page. OnDestroy stops location updates and cancels the alarm notification that
 * NotificationRequest posts.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Prism;
using Prism.Ioc;
using Rg.Plugins.Popup;
using Matcha.BackgroundService.Droid;
using static Android.Manifest;
using ZXing.Net.Mobile.Android;
using Android.Util;
using static Android.Icu.Text.Transliterator;
using ZXing.Net.Mobile.Forms.Android;
using Android.Views;
using AndroidX.Core.Content;
using Android.Runtime;
using Android.Graphics.Drawables;

namespace FreezerReader.Droid
{
    [Activity(Label = "FreezerReader", Icon = "@mipmap/freezer_launcher", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ILocationListener
    {

        /// <summary>
        /// Application context shared by all instances, used by ClearNotifications to reach the
        /// notification manager.
        /// </summary>
        private static readonly Context context = Application.Context;


        private const string CoarseLocationPermission = "android.permission.ACCESS_COARSE_LOCATION";
        private const string FineLocationPermission = "android.permission.ACCESS_FINE_LOCATION";
        private const string LocationExtraCommandsPermission = "android.permission.ACCESS_LOCATION_EXTRA_COMMANDS";

        /// <summary>
        /// GetPermissions requests all three together with request code 1, although only the coarse
        /// permission is checked before asking.
        /// </summary>
        internal static readonly string[] locationPermissions = new string[]
        {
            CoarseLocationPermission,
            FineLocationPermission,
            LocationExtraCommandsPermission
        };


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Pixels divided by density gives device-independent units; for example, 1920 px at
            // density 3.0 gives 640.
            App.ScreenHeight = (int)((Resources.DisplayMetrics.HeightPixels) / Resources.DisplayMetrics.Density);
            App.ScreenWidth = (int)((Resources.DisplayMetrics.WidthPixels) / Resources.DisplayMetrics.Density);

            // The permission request comes before GpsInit below. On first launch the dialog is
            // still open, so GpsInit finds no granted permission and does nothing until
            // OnRequestPermissionsResult calls it again.
            GetPermissions();

            Xamarin.FormsMaps.Init(this, savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Platform.Init();
            Popup.Init(this, savedInstanceState);

            GpsInit();

            BackgroundAggregator.Init(this);

            // A tap on a notification sets Page to Alarms; a launch without that extra falls back
            // to NewInstall.
            App.CurrentPage = Intent.GetStringExtra("Page") ?? "NewInstall";
            Android.Util.Log.Info("FREEZER", "Main Activity Page : " + App.CurrentPage);

            LoadApplication(new App(new AndroidInitializer()));
        }

        /// <summary>
        /// Registers no platform-specific types with the Prism container.
        /// </summary>
        public class AndroidInitializer : IPlatformInitializer
        {
            public void RegisterTypes(IContainerRegistry containerRegistry)
            {
            }
        }

        /// <summary>
        /// On inner pages, back navigation is handed to the shared app's command; only at the root
        /// page does the activity's default back behavior run.
        /// </summary>
        public override void OnBackPressed() 
        {
            if (!App.IsRoot)
            {
                App.BackButtonCommand.Execute(true);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Each permission plugin receives the result before the base handler runs.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                 
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // the location updates start once the permission is granted
            GpsInit();
        }

        public void OnLocationChanged(Location location)
        {
    
            // A null fix is ignored, so the last stored coordinates stay in place.
            if (location != null)
            {
                GetGpsData.SetCoordinates(location);
            }

        }
        public void OnProviderDisabled(string provider)
        {
          
        }

        public void OnProviderEnabled(string provider)
        {
       
        }

        public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras)
        {
         
        }

        private void GetPermissions()
        {
            if (CheckSelfPermission(CoarseLocationPermission) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(locationPermissions,1);
            }
        }

        public void GpsInit()
        {
            var locationManager = (LocationManager)GetSystemService(LocationService);

            var locationCriteria = new Criteria()
            {
                Accuracy = Accuracy.NoRequirement
            };

            // With no accuracy requirement and enabledOnly set to true, the best enabled provider
            // is chosen. The result is null when no provider is enabled, and then the setup below
            // is skipped.
            var locationProvider = locationManager.GetBestProvider(locationCriteria, true);

            if (locationProvider != null && CheckSelfPermission(CoarseLocationPermission) == Android.Content.PM.Permission.Granted)
            {
                // The cached last fix is stored first, so coordinates exist before the first
                // update arrives.
                var lastLocation = locationManager.GetLastKnownLocation(locationProvider);

                if (lastLocation != null)
                {
                    // Get the GPS values
                    GetGpsData.SetCoordinates(lastLocation);
                }
                // Updates arrive no more often than about every 200 ms and only after a move of 2
                // meters, and they are delivered to this activity's OnLocationChanged.
                locationManager.RequestLocationUpdates(locationProvider, 200, 2, this);         
            }
        }

        /// <summary>
        /// Cancels the notification posted under NotificationRequest.NOTIFICATION_ID and logs the
        /// reason given with that ID.
        /// </summary>
        private void ClearNotifications(string message)
        {
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Cancel(NotificationRequest.NOTIFICATION_ID);
            Android.Util.Log.Info("FREEZER", "Clear Notification : " + NotificationRequest.NOTIFICATION_ID + " : " + message);
        }

        protected override void OnResume()
        {
            base.OnResume();

        }


        protected override void OnDestroy()
        {
            // After the base call, location updates are removed so the destroyed activity stops
            // receiving fixes, and then the pending alarm notification is cleared.
            base.OnDestroy();
            ((LocationManager)GetSystemService(LocationService)).RemoveUpdates(this);
            ClearNotifications("Detroy");

        }
    }
}
