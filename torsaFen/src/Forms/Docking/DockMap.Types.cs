/*
 * Declares two types nested in DockMap: event arguments that carry a route as a list of
 * PointLatLngAlt points, and an enum with three follow settings named for the UAV.
 */
using DarkUI.Docking;
using torsaFen.GDCommon;
using torsaFen.GDMavlink;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.WindowsForms.ToolTips;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Utilities;
using Localization;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        public class FlightRouteEventArgs : EventArgs
        {
            public List<PointLatLngAlt> Route { get; set; }
        }

        public enum Follow_UAV
        {
            NotFollow,
            FollowUav,
            UavInCenter
        }
    }
}
