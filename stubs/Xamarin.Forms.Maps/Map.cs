// Stands in for Xamarin.Forms.Maps: a map view that draws nothing but keeps its settings, pins,
// map elements and the region it was moved to (VisibleRegion, raised as a property change).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Only Street, while Xamarin.Forms.Maps also has Satellite and Hybrid.
    /// </summary>
    public enum MapType
    {
        Street
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }
    }

    public class MapElement : Element
    {
    }

    public class Polyline : MapElement
    {
        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public IList<Position> Geopath { get; } = new ObservableCollection<Position>();
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }

        public bool HasScrollEnabled { get; set; }

        public bool HasZoomEnabled { get; set; }

        public MapType MapType { get; set; }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once, even to null. Xamarin.Forms.Maps throws on null and updates
        /// VisibleRegion only once the native map reports its move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
