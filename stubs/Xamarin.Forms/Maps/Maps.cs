// Stands in for Xamarin.Forms.Maps: a map that keeps its pins and the region it was moved to.
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street }
    public enum PinType { Place }

    public struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    // The radius is not shown: the device prints the region's center.
    public struct Distance
    {
        public static Distance FromMiles(double miles) => default(Distance);
    }

    public sealed class MapSpan
    {
        private MapSpan(Position center) { Center = center; }

        public Position Center { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center);
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; } = new List<Pin>();

        // The region given to the last MoveToRegion.
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}
