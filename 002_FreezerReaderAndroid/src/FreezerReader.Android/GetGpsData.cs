/*
 * Keeps the latest device location in static fields that MainActivity writes, and hands it to
 * shared code through the IGpsCoordinates dependency.
 */
using Android.Locations;

[assembly: Xamarin.Forms.Dependency(typeof(FreezerReader.Droid.GetGpsData))]
namespace FreezerReader.Droid
{
    public  class GetGpsData : IGpsCoordinates
    {
        private static  double latitude;
        private static  double longitude;

        public static void SetCoordinates(Location values)
        {
            latitude = values.Latitude;
            longitude = values.Longitude;
        }

        public GpsData GetCoordinates()
        {
             // Until SetCoordinates runs, both values are 0, the default value of a static double.
             return new GpsData()
             {
                 Latitude = latitude,
                 Longitude = longitude
             };
        }
    }
}
