using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>How a mission item is used besides its command. WAYPOINT must stay 0.</summary>
    public enum WPType
    {
        WAYPOINT = 0,
        POI,
        CAMERAPOI
    }

    /// <summary>Planner items that are not MAVLink commands; they become waypoints on upload.</summary>
    public enum MAV_MISSION_CUSTOM : ushort
    {
        SURVEY_GRID = 50000,
        CORRIDOR_GRID = 50001
    }

    /// <summary>One mission, fence or rally item in MAVLink terms (command id, frame, params 1-4, position).</summary>
    public struct Locationwp
    {
        public ushort id;
        public byte frame;
        public float p1;
        public float p2;
        public float p3;
        public float p4;
        public double lat;
        public double lng;
        public float alt;
        public string name;
        public WPType wpType;
        public string Tag;

        public PointLatLngAlt toLatLonAlt()
        {
            return new PointLatLngAlt(lat, lng, alt);
        }
    }
}
