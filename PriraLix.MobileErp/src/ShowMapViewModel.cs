using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Maps;

namespace PriraLix.MobileErp
{
    /// <summary>
    /// The map screen for a ShowMap: a pin per record with a position, the decoded navigation
    /// route, the direction lines, and a radius that takes them all in.
    /// </summary>
    public class ShowMapViewModel : BaseViewModel
    {
        const double earthRadiusKm = 6371;
        const double minRadiusKm = 1;

        public Position DestinationPosition { get; private set; }
        public IEnumerable<Pin> PinPositions { get; private set; } = new List<Pin>();
        public IEnumerable<Position> NavigationPositions { get; private set; }
        public IEnumerable<PriraLix.MobileErp.Models.Position> DirectionLines { get; private set; }
        public bool IsNavigation { get; private set; }
        public double RadiusDistance { get; private set; } = minRadiusKm;
        public string CopyrightText { get; private set; }
        public string WarningText { get; private set; }

        public override void Init(object args = null)
        {
            base.Init(args);
            if (!(args is ShowMap map))
                return;
            Title = map.Title;
            CopyrightText = map.CopyrightText;
            WarningText = map.WarningText;
            DirectionLines = map.DirectionLines;
            PinPositions = map.Records?.Where(r => r?.GeoPosition != null)
                .Select(r => new Pin { Label = r.Description, Position = r.GeoPosition.Value }).ToList() ?? new List<Pin>();
            IsNavigation = map.EncodedNavigationPositions != null;
            if (IsNavigation)
            {
                NavigationPositions = DecodePolyline(map.EncodedNavigationPositions);
                // The route ends at the last stop, which the view marks as the destination.
                DestinationPosition = NavigationPositions.LastOrDefault();
            }
            // The view centres on the device in navigation mode and on the first pin otherwise.
            var current = App.INSTANCE?.LastKnownPosition;
            Position? center = IsNavigation ? (current == null ? (Position?)null : new Position(current.Latitude, current.Longitude))
                : PinPositions.Select(p => (Position?)p.Position).FirstOrDefault();
            if (center == null)
                return;
            var points = PinPositions.Select(p => p.Position).Concat(NavigationPositions ?? Enumerable.Empty<Position>()).ToList();
            if (map.AddCurrentPosition && current != null)
                points.Add(new Position(current.Latitude, current.Longitude));
            RadiusDistance = Math.Max(minRadiusKm, points.Select(p => CalculateGeoDistance(center.Value.Latitude, center.Value.Longitude, p.Latitude, p.Longitude, false))
                .DefaultIfEmpty(0).Max());
        }

        /// <summary>
        /// Great-circle distance in kilometres. With selectedFirst the result is moved below any
        /// real distance, so a sort by distance puts selected records first, nearest first.
        /// </summary>
        public static double CalculateGeoDistance(double lat1, double lon1, double lat2, double lon2, bool selectedFirst)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            var km = 2 * earthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return selectedFirst ? km - Math.PI * earthRadiusKm : km;
        }

        /// <summary>
        /// Decodes a route in the encoded polyline format (coordinates times 1e5, as deltas, in
        /// 5-bit chunks offset by 63).
        /// </summary>
        internal static List<Position> DecodePolyline(string encoded)
        {
            var result = new List<Position>();
            int index = 0, lat = 0, lon = 0;
            int next()
            {
                int shift = 0, value = 0, b;
                do
                {
                    b = encoded[index++] - 63;
                    value |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20 && index < encoded.Length);
                return (value & 1) != 0 ? ~(value >> 1) : value >> 1;
            }
            while (index < encoded.Length)
            {
                lat += next();
                if (index >= encoded.Length)
                    break;
                lon += next();
                result.Add(new Position(lat / 1e5, lon / 1e5));
            }
            return result;
        }
    }
}
