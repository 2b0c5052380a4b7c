using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// One entry of the mission list. Plain commands use only Waypoint; survey and corridor items
    /// also keep their Bounds (edited in place by the map) and the Grid they fly.
    /// </summary>
    public class GenericMissionItem
    {
        public Locationwp Waypoint;

        /// <summary>Stable id of the item; map markers carry it as their tag.</summary>
        public int WaypointTag { get; internal set; }

        public List<PointLatLngAlt> Bounds { get; internal set; } = new List<PointLatLngAlt>();
        public List<PointLatLngAlt> CalibrationLocations { get; internal set; } = new List<PointLatLngAlt>();
        public List<PointLatLngAlt> Grid { get; internal set; } = new List<PointLatLngAlt>();

        /// <summary>Where the item is shown: its waypoint, or the centre of its bounds.</summary>
        public PointLatLngAlt Position { get; protected set; } = new PointLatLngAlt(0, 0, 0);

        public GenericMissionItem(Locationwp wp)
        {
            Waypoint = wp;
            Position = wp.toLatLonAlt();
        }

        /// <summary>Recomputes what depends on the waypoint and the bounds.</summary>
        public virtual void Update()
        {
            if (Bounds.Count > 0)
            {
                Position = new PointLatLngAlt(Bounds.Average(b => b.Lat), Bounds.Average(b => b.Lng), Waypoint.alt);
                Waypoint.lat = Position.Lat;
                Waypoint.lng = Position.Lng;
            }
            else
                Position = Waypoint.toLatLonAlt();
        }

        internal virtual GenericMissionItem Clone()
        {
            var copy = (GenericMissionItem)MemberwiseClone();
            copy.Bounds = Bounds.Select(b => new PointLatLngAlt(b.Lat, b.Lng, b.Alt)).ToList();
            copy.CalibrationLocations = CalibrationLocations.ToList();
            copy.Grid = Grid.ToList();
            return copy;
        }
    }
}
