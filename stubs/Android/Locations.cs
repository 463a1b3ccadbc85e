// Stands in for Xamarin.Android's Android.Locations bindings: the device's `gps LAT LON` gives the fix
// (LocationManager.SetFix), which the manager keeps and sends to its listeners on the UI thread. As on a phone, reading
// the location without a location permission granted throws a SecurityException.
using System.Collections.Generic;

namespace Android.Locations
{
    public enum Accuracy
    {
        NoRequirement = 0,
    }

    public enum Availability
    {
    }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
    }

    public class LocationManager
    {
        private const string Gps = "gps";
        private static readonly List<ILocationListener> listeners = new List<ILocationListener>();
        private static Location lastFix;

        // The device's gps command.
        public static void SetFix(double latitude, double longitude)
        {
            var fix = new Location { Latitude = latitude, Longitude = longitude };
            List<ILocationListener> targets;
            lock (listeners)
            {
                lastFix = fix;
                targets = new List<ILocationListener>(listeners);
            }
            foreach (var listener in targets)
            {
                Stubs.DeviceHost.Post(() => listener.OnLocationChanged(fix));
            }
        }

        /// <summary>
        /// This stub always answers "gps", whatever the criteria or enabledOnly ask, unlike
        /// Android, which chooses among its providers by the criteria.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => Gps;

        private static void CheckPermission()
        {
            lock (Android.Content.Context.Granted)
            {
                if (!Android.Content.Context.Granted.Contains("android.permission.ACCESS_COARSE_LOCATION") && !Android.Content.Context.Granted.Contains("android.permission.ACCESS_FINE_LOCATION"))
                {
                    throw new Java.Lang.SecurityException("\"" + Gps + "\" location provider requires ACCESS_COARSE_LOCATION or ACCESS_FINE_LOCATION permission.");
                }
            }
        }

        public Location GetLastKnownLocation(string provider)
        {
            CheckPermission();
            lock (listeners) return lastFix;
        }

        /// <summary>
        /// This stub ignores minTime and minDistance, so every fix reaches each listener, where
        /// Android spaces updates out by them.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            CheckPermission();
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners) listeners.Remove(listener);
        }
    }
}
