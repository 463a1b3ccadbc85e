/*
 * Holds one latitude and longitude pair in public mutable fields.
 */
namespace FreezerReader
{
    public class GpsData
    {
        public double Latitude;
        public double Longitude;
    }
}
