// Replacement for System.Device.Location.GeoCoordinate (System.Device.dll of the .NET Framework,
// which Mono does not ship and NuGet does not serve), holding only the members this program calls:
// the (latitude, longitude) constructor and GetDistanceTo, the great-circle distance in metres
// computed as the .NET Framework computes it (haversine formula, earth radius 6376500 m).
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        private const double EarthRadiusInMeters = 6376500.0;

        public GeoCoordinate(double latitude, double longitude)
        {
            if (latitude > 90.0 || latitude < -90.0)
            {
                throw new ArgumentOutOfRangeException(nameof(latitude), "Argument must be in range of -90 to 90");
            }
            if (longitude > 180.0 || longitude < -180.0)
            {
                throw new ArgumentOutOfRangeException(nameof(longitude), "Argument must be in range of -180 to 180");
            }
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>Distance in metres between this coordinate and <paramref name="other"/>.</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            if (double.IsNaN(Latitude) || double.IsNaN(Longitude) || double.IsNaN(other.Latitude) || double.IsNaN(other.Longitude))
            {
                throw new ArgumentException("Latitude or longitude is not a number.");
            }

            double lat1 = Latitude * (Math.PI / 180.0);
            double lon1 = Longitude * (Math.PI / 180.0);
            double lat2 = other.Latitude * (Math.PI / 180.0);
            double lon2 = other.Longitude * (Math.PI / 180.0);
            double dLat = lat2 - lat1;
            double dLon = lon2 - lon1;

            double a = Math.Pow(Math.Sin(dLat / 2.0), 2.0) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2.0), 2.0);
            double c = 2.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1.0 - a));
            return EarthRadiusInMeters * c;
        }
    }
}
