/*
 * Turns a polygon, or for corridors a polyline, held in Bounds into a flight grid and a list of
 * photo positions. Update projects Bounds into a local metric frame, asks the overridable Lanes
 * for straight segments in flying order, and converts each segment back to lat/lng at the waypoint
 * altitude. A photo point is placed every trigger distance along each segment. Camera settings set
 * both the lane spacing and the trigger distance. CorridorMissionItem reuses the same Update and
 * only changes the lane layout, the area rule and the minimum number of points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>Camera used to space survey lanes (sidelap) and photos along a lane (overlap).</summary>
    public class SurveyCamera
    {
        public double FocalLength = 16;     // mm
        public double SensorWidth = 23.5;   // mm, across the track
        public double SensorHeight = 15.6;  // mm, along the track
        public int Overlap = 70;            // % between photos along a lane
        public int Sidelap = 60;            // % between neighbouring lanes

        /// <summary>
        /// Ground footprint width times the share not overlapped by the next lane, floored at 1 m.
        /// Example at alt 100: 100 * 23.5 / 16 = 146.875 m across, times 0.4 gives 58.75 m.
        /// </summary>
        public double LaneSpacing(double alt) => Math.Max(1, alt * SensorWidth / FocalLength * (1 - Sidelap / 100.0));
        /// <summary>
        /// Same rule along the track. At alt 100: 100 * 15.6 / 16 = 97.5 m, times 0.3 gives 29.25 m
        /// between photos.
        /// </summary>
        public double TriggerDistance(double alt) => Math.Max(1, alt * SensorHeight / FocalLength * (1 - Overlap / 100.0));

        internal SurveyCamera Clone() => (SurveyCamera)MemberwiseClone();
    }

    /// <summary>
    /// Survey of the polygon in Bounds: parallel lanes along its longest edge (lawn-mower), flown
    /// at the item's altitude, with a photo every trigger distance.
    /// </summary>
    public class SurveyMissionItem : GenericMissionItem
    {
        /// <summary>
        /// Clone replaces this object, so a copied item never shares its camera with the source.
        /// </summary>
        public SurveyCamera Camera { get; internal set; } = new SurveyCamera();

        /// <summary>Area covered in square metres.</summary>
        public double AreaCoverage { get; protected set; }
        public int ImagesCount { get; protected set; }
        public List<PointLatLngAlt> FootPrintPoints { get; protected set; } = new List<PointLatLngAlt>();

        /// <summary>
        /// Fewer points than this leave Grid, photos and area empty or zero.
        /// </summary>
        protected virtual int MinBounds => 3;

        public SurveyMissionItem(Locationwp wp) : base(wp)
        {
        }

        public override void Update()
        {
            // Runs before the grid is rebuilt; Grid, FootPrintPoints and CalibrationLocations are
            // then replaced wholesale, never patched.
            base.Update();
            var grid = new List<PointLatLngAlt>();
            var photos = new List<PointLatLngAlt>();
            AreaCoverage = 0;
            if (Bounds.Count >= MinBounds)
            {
                // Lane geometry works in metres in this frame; every output point goes back
                // through the same frame.
                var frame = LocalFrame.Around(Bounds);
                var pts = Bounds.Select(b => frame.ToXY(b.Lat, b.Lng)).ToList();
                double trigger = Camera.TriggerDistance(Waypoint.alt);
                foreach (var lane in Lanes(pts, Camera.LaneSpacing(Waypoint.alt)))
                {
                    double dx = lane[1][0] - lane[0][0], dy = lane[1][1] - lane[0][1];
                    double len = Math.Sqrt(dx * dx + dy * dy);
                    var start = frame.ToLatLng(lane[0][0], lane[0][1], Waypoint.alt);
                    // A corridor pass is a chain of segments: its joins are added once.
                    if (grid.Count == 0 || grid[grid.Count - 1].Lat != start.Lat || grid[grid.Count - 1].Lng != start.Lng)
                        grid.Add(start);
                    grid.Add(frame.ToLatLng(lane[1][0], lane[1][1], Waypoint.alt));
                    // Photos start at the lane start and step by trigger while t stays within the
                    // lane. Example: a 100 m lane with a 29.25 m trigger gets photos at 0, 29.25,
                    // 58.5 and 87.75 m, so the end point is not always shot.
                    for (double t = 0; t <= len; t += trigger)
                        photos.Add(frame.ToLatLng(lane[0][0] + dx * t / len, lane[0][1] + dy * t / len, Waypoint.alt));
                }
                AreaCoverage = Area(pts);
            }
            Grid = grid;
            FootPrintPoints = photos;
            ImagesCount = photos.Count;
            // The first and last grid points, that is the entry and exit of the pattern; empty
            // when no lane was produced.
            CalibrationLocations = grid.Count > 0 ? new List<PointLatLngAlt> { grid[0], grid[grid.Count - 1] } : new List<PointLatLngAlt>();
        }

        protected virtual double Area(List<double[]> pts) => LocalFrame.Area(pts);

        /// <summary>Lanes (start, end) in flying order, alternating direction.</summary>
        protected virtual IEnumerable<double[][]> Lanes(List<double[]> poly, double spacing)
        {
            // Lanes run along the longest edge: rotate so that edge lies on the x axis.
            double angle = 0, longest = -1;
            // Squared lengths are enough to pick the longest edge; the wrap-around index also
            // checks the closing edge from the last point back to the first.
            for (int i = 0; i < poly.Count; i++)
            {
                var a = poly[i];
                var b = poly[(i + 1) % poly.Count];
                double l = Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2);
                if (l > longest)
                {
                    longest = l;
                    angle = Math.Atan2(b[1] - a[1], b[0] - a[0]);
                }
            }
            double c = Math.Cos(angle), s = Math.Sin(angle);
            // Rotates every point by -angle, so the longest edge becomes horizontal and lanes are
            // lines of constant y.
            var r = poly.Select(p => new[] { p[0] * c + p[1] * s, -p[0] * s + p[1] * c }).ToList();
            double minY = r.Min(p => p[1]), maxY = r.Max(p => p[1]);
            bool forward = true;
            // The first lane sits half a spacing inside the lowest point. Example: y from 0 to 100
            // with 58.75 m spacing gives lanes at 29.375 and 88.125.
            for (double y = minY + spacing / 2; y < maxY; y += spacing)
            {
                var xs = new List<double>();
                for (int i = 0; i < r.Count; i++)
                {
                    var a = r[i];
                    var b = r[(i + 1) % r.Count];
                    // The half-open test counts a vertex lying exactly on the lane only once. When
                    // it passes, the two y values differ, so the division below never divides by
                    // zero.
                    if ((a[1] > y) != (b[1] > y))
                        xs.Add(a[0] + (y - a[1]) * (b[0] - a[0]) / (b[1] - a[1]));
                }
                // Only lanes that are actually emitted flip the direction.
                if (xs.Count < 2) continue;
                // A lane spans from the smallest to the largest crossing. Forward lanes fly toward
                // +x and the next lane flies back.
                double x0 = forward ? xs.Min() : xs.Max(), x1 = forward ? xs.Max() : xs.Min();
                forward = !forward;
                // Applies the inverse rotation to return to the local frame.
                yield return new[] { new[] { x0 * c - y * s, x0 * s + y * c }, new[] { x1 * c - y * s, x1 * s + y * c } };
            }
        }

        internal override GenericMissionItem Clone()
        {
            var copy = (SurveyMissionItem)base.Clone();
            // Gives the copy its own Camera and footprint list.
            copy.Camera = Camera.Clone();
            copy.FootPrintPoints = FootPrintPoints.ToList();
            return copy;
        }
    }

    /// <summary>
    /// Corridor along the polyline in Bounds: passes parallel to the line across CorridorWidth,
    /// spaced like survey lanes, alternating direction.
    /// </summary>
    public class CorridorMissionItem : SurveyMissionItem
    {
        /// <summary>
        /// Total width covered across the line, centred on it.
        /// </summary>
        public double CorridorWidth = 200; // m

        protected override int MinBounds => 2;

        public CorridorMissionItem(Locationwp wp) : base(wp)
        {
        }

        public override void Update()
        {
            base.Update();
            // One point yields no lanes, so the grid becomes that single point at mission
            // altitude.
            if (Bounds.Count == 1)
                Grid = new List<PointLatLngAlt> { new PointLatLngAlt(Bounds[0].Lat, Bounds[0].Lng, Waypoint.alt) };
        }

        /// <summary>
        /// Coverage is the polyline length times CorridorWidth; the polygon area rule is not used.
        /// </summary>
        protected override double Area(List<double[]> pts)
        {
            double length = 0;
            for (int i = 1; i < pts.Count; i++)
                length += Math.Sqrt(Math.Pow(pts[i][0] - pts[i - 1][0], 2) + Math.Pow(pts[i][1] - pts[i - 1][1], 2));
            return length * CorridorWidth;
        }

        protected override IEnumerable<double[][]> Lanes(List<double[]> line, double spacing)
        {
            // Enough passes to span the width, at least one. Example: 200 / 58.75 = 3.4, so 4
            // passes.
            int passes = Math.Max(1, (int)Math.Ceiling(CorridorWidth / spacing));
            for (int k = 0; k < passes; k++)
            {
                // Offsets are centred on the line. For 4 passes at 58.75 m they are -88.125,
                // -29.375, 29.375 and 88.125.
                double offset = (k - (passes - 1) / 2.0) * spacing;
                var pass = Offset(line, offset);
                // Odd passes run backwards, so each pass starts near where the previous one ended.
                if (k % 2 == 1) pass.Reverse();
                for (int i = 1; i < pass.Count; i++)
                    yield return new[] { pass[i - 1], pass[i] };
            }
        }

        /// <summary>The polyline shifted sideways (to the left of its direction) by offset metres.</summary>
        private static List<double[]> Offset(List<double[]> line, double offset)
        {
            var result = new List<double[]>();
            for (int i = 0; i < line.Count; i++)
            {
                double[] n = new double[2];
                // Adds the unit left normals of the segments before and after vertex i. End points
                // only have one segment.
                foreach (var j in new[] { i - 1, i })
                {
                    if (j < 0 || j + 1 >= line.Count) continue;
                    double dx = line[j + 1][0] - line[j][0], dy = line[j + 1][1] - line[j][1];
                    double l = Math.Sqrt(dx * dx + dy * dy);
                    // Zero-length segments add no direction. If no direction remains, the vertex
                    // is not shifted.
                    if (l == 0) continue;
                    n[0] += -dy / l;
                    n[1] += dx / l;
                }
                double nl = Math.Sqrt(n[0] * n[0] + n[1] * n[1]);
                // At a bend the summed normal is rescaled to unit length, so the vertex moves the
                // full offset along the bisector.
                if (nl > 0) { n[0] /= nl; n[1] /= nl; }
                result.Add(new[] { line[i][0] + n[0] * offset, line[i][1] + n[1] * offset });
            }
            return result;
        }
    }
}
