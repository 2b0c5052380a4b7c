/*
 * Converts between latitude/longitude degrees and a flat east/north metre frame centred on an
 * origin, and supplies planar helpers (area, point-in-polygon, segment crossing, point-to-segment
 * distance) that work on the [x, y] arrays this frame produces. Callers build a frame with Around
 * or the constructor, project points with ToXY, work in metres and map results back with ToLatLng.
 * Square uses that round trip to lay out starting shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>Flat (east, north) metres around an origin; good enough for areas of a few km.</summary>
    internal class LocalFrame
    {
        /// <summary>
        /// Equatorial Earth radius in metres, used here as the radius of a sphere.
        /// </summary>
        private const double R = 6378137.0;
        private readonly double lat0, lng0, cos0;

        public LocalFrame(double lat, double lng)
        {
            lat0 = lat;
            lng0 = lng;
            // Longitude degrees shrink with latitude, so x is scaled by the cosine of the origin
            // latitude: 0.001° of longitude is about 111.3 m at the equator but 55.7 m at 60°.
            cos0 = Math.Cos(lat * Math.PI / 180.0);
        }

        public double[] ToXY(double lat, double lng)
        {
            // Returns [east, north]. Every point uses the origin's cosine, so the east error grows
            // with distance north or south of the origin.
            return new[] { (lng - lng0) * Math.PI / 180.0 * R * cos0, (lat - lat0) * Math.PI / 180.0 * R };
        }

        public PointLatLngAlt ToLatLng(double x, double y, double alt)
        {
            // Exact inverse of ToXY with the same cos0, so ToLatLng(ToXY(p)) returns p's position.
            return new PointLatLngAlt(lat0 + y / R * 180.0 / Math.PI, lng0 + x / (R * cos0) * 180.0 / Math.PI, alt);
        }

        public static LocalFrame Around(IList<PointLatLngAlt> points)
        {
            // Origin is the plain average of the vertices; LINQ Average throws on an empty list.
            return new LocalFrame(points.Average(p => p.Lat), points.Average(p => p.Lng));
        }

        /// <summary>Square of the given half side around a point, corners clockwise from north-west.</summary>
        public static List<PointLatLngAlt> Square(double lat, double lng, double half, double alt)
        {
            var f = new LocalFrame(lat, lng);
            // ToLatLng takes (x, y), so the order is NW, NE, SE, SW; half 100 gives a 200 m
            // square.
            return new List<PointLatLngAlt>
            {
                f.ToLatLng(-half, half, alt), f.ToLatLng(half, half, alt),
                f.ToLatLng(half, -half, alt), f.ToLatLng(-half, -half, alt)
            };
        }

        /// <summary>Shoelace area of a polygon in square metres.</summary>
        public static double Area(IList<double[]> poly)
        {
            double s = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                var a = poly[i];
                // The modulo closes the ring by pairing the last vertex with the first. Unit
                // square (0,0),(1,0),(1,1),(0,1) gives terms 0, 1, 1, 0, so s is 2 and the area is
                // 1.
                var b = poly[(i + 1) % poly.Count];
                s += a[0] * b[1] - b[0] * a[1];
            }
            // Abs makes the result independent of winding direction. Empty, one-point and
            // two-point inputs give 0.
            return Math.Abs(s) / 2;
        }

        public static bool Inside(IList<double[]> poly, double x, double y)
        {
            bool inside = false;
            // Even-odd ray cast toward +x. j trails i, so each pass tests edge (j, i), including
            // the closing edge.
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                // The first test skips horizontal edges, so the division below never divides by
                // zero.
                if ((poly[i][1] > y) != (poly[j][1] > y)
                    && x < (poly[j][0] - poly[i][0]) * (y - poly[i][1]) / (poly[j][1] - poly[i][1]) + poly[i][0])
                    inside = !inside;
            }
            return inside;
        }

        public static bool SegmentsCross(double[] a, double[] b, double[] c, double[] d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            // Crossing needs each segment's endpoints on opposite sides of the other's line. A
            // zero cross product counts as the non-positive side.
            return ((d1 > 0) != (d2 > 0)) && ((d3 > 0) != (d4 > 0));
        }

        private static double Cross(double[] o, double[] p, double[] q)
        {
            // Z component of (p - o) × (q - o): positive when q lies counter-clockwise (left) of
            // the ray o→p.
            return (p[0] - o[0]) * (q[1] - o[1]) - (p[1] - o[1]) * (q[0] - o[0]);
        }

        /// <summary>Distance from point p to the segment a-b.</summary>
        public static double SegmentDistance(double[] a, double[] b, double[] p)
        {
            double dx = b[0] - a[0], dy = b[1] - a[1];
            double len2 = dx * dx + dy * dy;
            // t projects p onto the line and is clamped to [0, 1] so the nearest point stays on
            // the segment. A zero-length segment uses a. For a=(0,0), b=(10,0), p=(15,3), t is
            // 1.5, clamped to 1, which gives a distance of √34 ≈ 5.83.
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p[0] - a[0]) * dx + (p[1] - a[1]) * dy) / len2));
            double ex = a[0] + t * dx - p[0], ey = a[1] + t * dy - p[1];
            return Math.Sqrt(ex * ex + ey * ey);
        }
    }
}
