/*
 * Point type used across mission and map code, with implicit conversions to and from the map's
 * PointLatLng. Converting to PointLatLng drops Alt and Tag, and converting back sets Alt to 0. The
 * spherical helpers use a mean Earth radius of 6371 km.
 */
using System;
using GMap.NET;

namespace Utilities
{
    /// <summary> A geographic point in degrees with an altitude in metres and an optional tag. </summary>
    public class PointLatLngAlt
    {
        private const double EarthRadius = 6371000.0; // metres

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }
        public string Tag { get; set; } = "";

        public PointLatLngAlt(double lat, double lng, double alt = 0, string tag = "")
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
            Tag = tag;
        }

        public static implicit operator PointLatLng(PointLatLngAlt p)
        {
            return p.ToPointLatLng();
        }

        public static implicit operator PointLatLngAlt(PointLatLng p)
        {
            return new PointLatLngAlt(p.Lat, p.Lng);
        }

        public PointLatLng ToPointLatLng()
        {
            return new PointLatLng(Lat, Lng);
        }

        public bool isValid()
        {
            // Rejects NaN and coordinates outside ±90 latitude or ±180 longitude.
            return !double.IsNaN(Lat) && !double.IsNaN(Lng) && Math.Abs(Lat) <= 90 && Math.Abs(Lng) <= 180;
        }

        /// <summary> Great-circle distance in metres. </summary>
        public double GetDistance(PointLatLngAlt p)
        {
            double lat1 = ToRad(Lat), lat2 = ToRad(p.Lat);
            double dLat = lat2 - lat1, dLng = ToRad(p.Lng - Lng);
            // Haversine term: half the squared chord length between the points on a unit sphere.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary> Initial bearing towards p in degrees, 0..360 clockwise from north. </summary>
        public double GetBearing(PointLatLngAlt p)
        {
            double lat1 = ToRad(Lat), lat2 = ToRad(p.Lat), dLng = ToRad(p.Lng - Lng);
            double y = Math.Sin(dLng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
            // Atan2 returns -180..180; adding 360 and taking the remainder maps this into 0..360.
            // Example: -90 becomes 270, which is west.
            return (ToDeg(Math.Atan2(y, x)) + 360.0) % 360.0;
        }

        /// <summary> The point reached from here along bearing (degrees) after distance (metres); keeps Alt and Tag. </summary>
        public PointLatLngAlt newpos(double bearing, double distance)
        {
            // The distance becomes an angle at the Earth's centre, in radians.
            double lat1 = ToRad(Lat), lng1 = ToRad(Lng), brg = ToRad(bearing), d = distance / EarthRadius;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(brg));
            // The result longitude is not wrapped back into ±180.
            double lng2 = lng1 + Math.Atan2(Math.Sin(brg) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new PointLatLngAlt(ToDeg(lat2), ToDeg(lng2), Alt, Tag);
        }

        private static double ToRad(double deg) { return deg * Math.PI / 180.0; }
        private static double ToDeg(double rad) { return rad * 180.0 / Math.PI; }
    }
}
