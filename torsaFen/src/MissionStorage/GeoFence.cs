using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// A fence: a polygon (Bounds) for FENCE_POLYGON_VERTEX_*, or a circle (Waypoint position,
    /// radius p1) for FENCE_CIRCLE_*; inclusion or exclusion by the command id. An inactive fence
    /// (added while the mission is locked) is kept on the ground station only.
    /// </summary>
    public class GeoFence
    {
        public Locationwp Waypoint;
        public bool active;
        public List<PointLatLngAlt> Bounds { get; internal set; } = new List<PointLatLngAlt>();

        public GeoFence(Locationwp wp, bool active)
        {
            Waypoint = wp;
            this.active = active;
        }

        internal bool IsCircle => Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION
                                  || Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;

        internal bool IsInclusion => Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION
                                     || Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION;

        /// <summary>True when flying straight from one point to the other breaks this fence.</summary>
        public bool CheckGeofenceViolationVector(PointLatLng from, PointLatLngAlt to)
        {
            var frame = new LocalFrame(from.Lat, from.Lng);
            var a = new[] { 0.0, 0.0 };
            var b = frame.ToXY(to.Lat, to.Lng);
            if (IsCircle)
            {
                var c = frame.ToXY(Waypoint.lat, Waypoint.lng);
                if (IsInclusion)
                    return LocalFrame.SegmentDistance(b, b, c) > Waypoint.p1;
                return LocalFrame.SegmentDistance(a, b, c) < Waypoint.p1;
            }
            if (Bounds.Count < 3) return false;
            var poly = Bounds.Select(p => frame.ToXY(p.Lat, p.Lng)).ToList();
            for (int i = 0; i < poly.Count; i++)
                if (LocalFrame.SegmentsCross(a, b, poly[i], poly[(i + 1) % poly.Count]))
                    return true;
            return LocalFrame.Inside(poly, b[0], b[1]) != IsInclusion;
        }

        internal GeoFence Clone()
        {
            var copy = (GeoFence)MemberwiseClone();
            copy.Bounds = Bounds.Select(p => new PointLatLngAlt(p.Lat, p.Lng, p.Alt)).ToList();
            return copy;
        }
    }

    public class RallyPoint
    {
        public Locationwp Waypoint;
        public string Name;

        public RallyPoint(Locationwp wp, string name)
        {
            Waypoint = wp;
            Name = name;
        }
    }
}
