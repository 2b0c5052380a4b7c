using DarkUI.Docking;
using DarkUI.Icons;
using torsaFen.GDCommon;
using torsaFen.GDMapTools;
using torsaFen.GDMavlink;
using torsaFen.Resources;
using GMap.NET;
using GMap.NET.Internals;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.WindowsForms.ToolTips;
using torsaFen.Forms.Main;
using Mavlink;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Utilities;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;
using Localization;
using static OpenTK.Graphics.OpenGL.GL;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Event payload that carries a flight route as a list of points with altitude.
        /// </summary>
        public class FlightRouteEventArgs : EventArgs
        {
            public List<PointLatLngAlt> Route { get; set; }
        }

        /// <summary>
        /// Map camera behaviour relative to the aircraft: not tracking it, tracking it, or keeping
        /// it centred.
        /// </summary>
        public enum Follow_UAV
        {
            NotFollow,
            FollowUav,
            UavInCenter
        }

        /// <summary>
        /// Mission planning tools that can be active on the map, covering route items, area
        /// patterns, geofence shapes and rally points.
        /// </summary>
        public enum GdPlannerTools
        {
            WAYPOINT,
            TAKEOFF,
            LOITER,
            SURVEY_GRID_PATTERN,
            LAND,
            CORRIDOR_PATTERN,
            POI,
            GEOFENCE,
            GEOFENCE_CIRCLE,
            RALLY
        }
    }
}
