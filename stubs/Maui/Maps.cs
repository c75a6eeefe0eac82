// Stands in for .NET MAUI Maps and the Location type: a map that only remembers the region it shows.
using System.Text.Json.Serialization;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Devices.Sensors
{
    public class Location(double latitude, double longitude)
    {
        public double Latitude { get; } = latitude;
        public double Longitude { get; } = longitude;
    }
}

namespace Microsoft.Maui.Maps
{
    public readonly struct Distance
    {
        [JsonConstructor]
        public Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new(meters);
        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);
    }

    public class MapSpan(Location center, Distance radius)
    {
        public Location Center { get; } = center;
        public Distance Radius { get; } = radius;

        public static MapSpan FromCenterAndRadius(Location center, Distance radius) => new(center, radius);
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public class Map : View
    {
        public MapSpan? VisibleRegion { get; internal set; }

        /// <summary>
        /// VisibleRegion takes the span at once here, while MAUI's map reports the region it
        /// actually draws.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}
