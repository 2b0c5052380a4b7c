using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>Pixel helpers for markers that draw shapes in metres or pick by pixel offsets.</summary>
    internal static class MarkerPixels
    {
        public static Point Local(GMapMarker m, PointLatLng p)
        {
            var c = m.Overlay?.Control;
            if (c == null) return Point.Empty;
            var l = c.FromLatLngToLocal(p);
            return new Point((int)l.X, (int)l.Y);
        }

        /// <summary>Offset of p from the centre of the map, as the pickers receive mouse positions.</summary>
        public static PointF FromCenter(GMapMarker m, PointLatLng p)
        {
            var c = m.Overlay?.Control;
            if (c == null) return PointF.Empty;
            var l = c.FromLatLngToLocal(p);
            return new PointF((float)(l.X - c.Width * 0.5), (float)(l.Y - c.Height * 0.5));
        }

        public static float MetersToPixels(GMapMarker m, PointLatLng at, double meters)
        {
            var a = Local(m, at);
            var b = Local(m, new PointLatLngAlt(at.Lat, at.Lng).newpos(90, Math.Abs(meters)));
            return (float)Math.Sqrt((b.X - a.X) * (double)(b.X - a.X) + (b.Y - a.Y) * (double)(b.Y - a.Y));
        }

        public static double Distance(PointF a, float x, float y)
        {
            return Math.Sqrt((a.X - x) * (a.X - x) + (a.Y - y) * (a.Y - y));
        }
    }
}
