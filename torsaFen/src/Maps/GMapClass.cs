/*
 * Owns the map layers of the main window and builds the markers and route lines for mission items
 * on them. InitializeMap attaches the overlays to a GMapControl. The add methods then place
 * markers on the objects overlay, most of them paired with a GMapMarkerRect square that carries
 * the item's tag and tooltip and takes the mouse hits. RegeneratePolygon draws the route through
 * the mission points with the nested MissionRoute, and MapCleanup empties the objects overlay
 * before a redraw. The public selection and mouse fields hold state that other handlers read and
 * write between events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using torsaFen.GDMap.GMapMarkers;
using torsaFen.MissionStorage;
using Utilities;

namespace torsaFen.Maps
{
    /// <summary>
    /// The map of the main window: its overlays (mission objects, vehicles, ground station,
    /// guided target), the vehicle track, the mission route, the markers of mission items, and
    /// the selection and mouse state that DockMap's handlers share.
    /// </summary>
    public class GMapClass
    {
        public GMapControl MapControl;

        public GMapOverlay objectsoverlay = new GMapOverlay("objects");
        public GMapOverlay planeoverlay = new GMapOverlay("plane");
        public GMapOverlay groundoverlay = new GMapOverlay("ground");
        public GMapOverlay guidedoverlay = new GMapOverlay("guided");
        public GMapRoute planetrack = new GMapRoute("track") { Stroke = new Pen(Color.Red, 2) };

        // Selection: tag of the picked mission item / index of the picked rally point.
        public int SelectedPoint = -1;
        /// <summary>
        /// A value of -1 in either field means nothing is picked; SelectedPointReset and MapCleanup
        /// restore that value.
        /// </summary>
        public int SelectedRallyPoint = -1;

        // Markers being dragged or picked.
        public GMapMarkerRect CurrentRectMarker;
        public GMapMarkerFence CurrentFenceMarker;
        public GMapMarkerFenceCircle CurrentFenceMarkerCircle;
        public GMapMarkerLoiter CurrentLoiterMarker;
        public GMapMarkerSurvey CurrentSurveyMarker;
        public GMapMarkerCoridor CurrentCoridorMarker;
        /// <summary>Follows the mouse; new items are added at its position.</summary>
        public GMapMarker CurrentMarker = new GMarkerGoogle(PointLatLng.Empty, GMarkerGoogleType.none);

        // Mouse state.
        public PointLatLng MouseDownStart;
        public PointLatLng MouseDownEnd;
        public bool isMouseDown;
        public bool isMouseDraging;
        public bool isMouseClickOffMenu;

        /// <summary>
        /// Only the route drawn most recently; RegeneratePolygon uses it to remove the previous
        /// one.
        /// </summary>
        private MissionRoute route;

        public void InitializeMap(GMapControl control)
        {
            MapControl = control;
            // GMap.NET draws overlays in collection order, so the ground station is at the bottom
            // and the vehicle overlay, added last, is drawn over mission objects and the guided
            // target.
            control.Overlays.Add(groundoverlay);
            control.Overlays.Add(objectsoverlay);
            control.Overlays.Add(guidedoverlay);
            control.Overlays.Add(planeoverlay);
        }

        public void SelectedPointReset()
        {
            SelectedPoint = -1;
            SelectedRallyPoint = -1;
        }

        /// <summary>Removes every mission object from the map and drops the picks.</summary>
        public void MapCleanup()
        {
            // Only the objects overlay is emptied; the vehicle, ground and guided overlays and the
            // track stay.
            objectsoverlay.Markers.Clear();
            objectsoverlay.Routes.Clear();
            // Set to null because the Routes list was just cleared, so the next RegeneratePolygon
            // has nothing to remove.
            route = null;
            CurrentRectMarker = null;
            CurrentFenceMarker = null;
            CurrentFenceMarkerCircle = null;
            CurrentLoiterMarker = null;
            CurrentSurveyMarker = null;
            CurrentCoridorMarker = null;
            SelectedPointReset();
        }

        // The item's marker plus the square that the map hit-tests for hover, pick and drag.
        private void AddWithRect(GMapMarker inner, object tag, string tooltip)
        {
            // Only the square receives mouse events, so hover, pick and drag always go through the
            // GMapMarkerRect and its Tag.
            inner.IsHitTestVisible = false;
            objectsoverlay.Markers.Add(inner);
            // Added after its marker, so it comes later in the overlay. Tag is an int for
            // waypoint, take-off, land and loiter items and a string for the others, so code that
            // reads it must handle both types.
            objectsoverlay.Markers.Add(new GMapMarkerRect(inner.Position) { InnerMarker = inner, Tag = tag, ToolTipText = tooltip });
        }

        private static string WaypointNumber(int tag)
        {
            // Turns the item's zero-based position in the mission into the one-based label shown
            // on the marker; for example, index 0 gives 1.
            return (MainView.Mission.GetWaypointIndexByTag(tag) + 1).ToString();
        }

        public void addWaypointMarker(int tag, string tooltip, double lng, double lat, Color? color, bool selectable, bool showAltButtons)
        {
            var wp = new GMapMarkerWP(new PointLatLng(lat, lng), tag, WaypointNumber(tag), color, false) { ShowAltButtons = showAltButtons };
            // A waypoint that is not selectable gets no square, so it still shows its tooltip but
            // cannot be picked or dragged through a square.
            if (selectable)
                AddWithRect(wp, tag, tooltip);
            else
            {
                wp.ToolTipText = tooltip;
                objectsoverlay.Markers.Add(wp);
            }
        }

        public void addTakeoffMarker(int tag, string tooltip, double lng, double lat)
        {
            AddWithRect(new GMapMarkerWP(new PointLatLng(lat, lng), tag, "T", Color.LimeGreen, false), tag, tooltip);
        }

        public void addLandMarker(int tag, string tooltip, double lng, double lat)
        {
            AddWithRect(new GMapMarkerWP(new PointLatLng(lat, lng), tag, "L", Color.OrangeRed, false), tag, tooltip);
        }

        public void addLoiterMarker(int tag, string tooltip, double lng, double lat, Color? color, int radius, float yaw)
        {
            AddWithRect(new GMapMarkerLoiter(new PointLatLng(lat, lng), tag, radius, yaw, color) { Label = WaypointNumber(tag) }, tag, tooltip);
        }

        /// <summary>The guided (loiter here) target, on the guided overlay.</summary>
        public void addGotoHereMarker(int tag, double lng, double lat, double radius, double yaw, string tooltip)
        {
            // This marker is not on the objects overlay, so MapCleanup leaves the guided target in
            // place.
            guidedoverlay.Markers.Add(new GMapMarkerLoiter(new PointLatLng(lat, lng), tag, (int)radius, (float)yaw, Color.Magenta) { ToolTipText = tooltip });
        }

        public void addCommandMarker(string tag, string label, string tooltip, double lng, double lat, int stackOffset)
        {
            objectsoverlay.Markers.Add(new GMapMarkerCommand(new PointLatLng(lat, lng), tag, label, stackOffset) { ToolTipText = tooltip });
        }

        public void addROIMarker(string tag, WPType type, string title, double lng, double lat)
        {
            var label = type == WPType.CAMERAPOI ? "C" : "R";
            var color = type == WPType.CAMERAPOI ? Color.Cyan : Color.Violet;
            // The tag must be numeric for int.Parse, which throws FormatException otherwise; the
            // same holds for survey and corridor tags.
            AddWithRect(new GMapMarkerWP(new PointLatLng(lat, lng), int.Parse(tag), label, color, false), tag, title);
        }

        public void addSurveyGridMarker(string tag, List<PointLatLngAlt> bounds, List<PointLatLngAlt> calibrationLocations, PointLatLngAlt position, string info, bool isnotmavlink)
        {
            // The grid outline is a separate marker with no square; only the S waypoint at its
            // position can be picked.
            objectsoverlay.Markers.Add(new GMapMarkerSurvey(position, bounds, calibrationLocations, isnotmavlink) { Tag = tag });
            AddWithRect(new GMapMarkerWP(position, int.Parse(tag), "S", Color.LimeGreen, false), tag, info);
        }

        public void addCoridorGridMarker(string tag, List<PointLatLngAlt> bounds, List<PointLatLngAlt> calibrationLocations, PointLatLngAlt position, bool isnotmavlink)
        {
            objectsoverlay.Markers.Add(new GMapMarkerCoridor(position, bounds, calibrationLocations, isnotmavlink) { Tag = tag });
            // The corridor's square carries no tooltip.
            AddWithRect(new GMapMarkerWP(position, int.Parse(tag), "C", Color.Cyan, false), tag, null);
        }

        public void addGeoFenceMarker(string tag, List<PointLatLngAlt> bounds, int type, bool isCurrent)
        {
            objectsoverlay.Markers.Add(new GMapMarkerFence(bounds, type, isCurrent) { Tag = tag });
        }

        public void addGeoFenceCircleMarker(string tag, double lng, double lat, float radius, int type, bool isCurrent)
        {
            var circle = new GMapMarkerFenceCircle(new PointLatLng(lat, lng), radius, type, isCurrent) { Tag = tag };
            objectsoverlay.Markers.Add(circle);
            // Built by hand rather than with AddWithRect, so the circle itself stays hit-test
            // visible and the square has no tooltip.
            objectsoverlay.Markers.Add(new GMapMarkerRect(circle.Position) { InnerMarker = circle, Tag = tag });
        }

        public void addRallyPointMarker(string tag, string name, double lng, double lat)
        {
            AddWithRect(new GMapMarkerRallyPoint(new PointLatLng(lat, lng), name) { Tag = tag }, tag, name);
        }

        /// <summary>
        /// Draws the mission route. After the first unlimited loiter (layTakeoffExit, -1 = none)
        /// the line is dashed; with displayDistances each leg is labelled with its length.
        /// With replace set, the previous route is removed first.
        /// </summary>
        public void RegeneratePolygon(List<PointLatLngAlt> points, bool displayDistances, int layTakeoffExit, bool replace)
        {
            if (replace && route != null)
                objectsoverlay.Routes.Remove(route);
            // Null points are dropped before the route is built, so layTakeoffExit counts only the
            // points that are not null. Without replace, the old route stays on the overlay until
            // MapCleanup clears it.
            route = new MissionRoute(points.Where(p => p != null).Select(p => p.ToPointLatLng()), displayDistances, layTakeoffExit);
            objectsoverlay.Routes.Add(route);
        }

        /// <summary>Length of the route in metres.</summary>
        public double getMissionDistance(List<PointLatLngAlt> points)
        {
            double distance = 0;
            // Sums the distance between each pair of consecutive points; with fewer than two
            // points the loop does not run and the result is 0.
            for (int i = 1; i < points.Count; i++)
                distance += points[i - 1].GetDistance(points[i]);
            return distance;
        }

        private class MissionRoute : GMapRoute
        {
            private static readonly Font DistanceFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
            private static readonly Brush LabelFill = new SolidBrush(Color.FromArgb(170, Color.Black));
            private readonly bool displayDistances;
            /// <summary>
            /// Point index after which legs are dashed; a negative value keeps the whole route
            /// solid.
            /// </summary>
            private readonly int dashedFrom;

            public MissionRoute(IEnumerable<PointLatLng> points, bool displayDistances, int dashedFrom) : base(points, "route")
            {
                this.displayDistances = displayDistances;
                this.dashedFrom = dashedFrom;
                Stroke = new Pen(Color.Yellow, 2);
            }

            public override void OnRender(Graphics g, GMapControl control)
            {
                var pts = LocalPoints(control);
                // Leg i runs from point i-1 to point i and is dashed once i > dashedFrom. With
                // dashedFrom 2, the legs to points 1 and 2 stay solid, and the leg from point 2 to
                // point 3 is the first dashed one.
                using (var dashed = new Pen(Color.Yellow, 2) { DashStyle = DashStyle.Dash })
                    for (int i = 1; i < pts.Length; i++)
                        g.DrawLine(dashedFrom >= 0 && i > dashedFrom ? dashed : Stroke, pts[i - 1], pts[i]);

                if (!displayDistances) return;
                for (int i = 1; i < pts.Length; i++)
                {
                    // The length comes from the geographic points, not the screen points, so the
                    // labels do not change with zoom.
                    var d = new PointLatLngAlt(Points[i - 1].Lat, Points[i - 1].Lng).GetDistance(Points[i]);
                    // Legs shorter than 1 metre get no label.
                    if (d < 1) continue;
                    // The format {0:0} rounds to whole display units, so a leg of 1234.6 m shown
                    // in metres reads 1235.
                    var text = string.Format("{0:0} {1}", MainView.UnitsConverter.DistanceToDisplayUnits(d), MainView.UnitsConverter.GetDistanceUnits);
                    var mid = new PointF((pts[i - 1].X + pts[i].X) / 2f, (pts[i - 1].Y + pts[i].Y) / 2f);
                    var size = g.MeasureString(text, DistanceFont);
                    // A translucent black box with alpha 170 is centred on the leg's screen
                    // midpoint behind the white text, so the text stays readable over the map.
                    g.FillRectangle(LabelFill, mid.X - size.Width / 2, mid.Y - size.Height / 2, size.Width, size.Height);
                    g.DrawString(text, DistanceFont, Brushes.White, mid.X - size.Width / 2, mid.Y - size.Height / 2);
                }
            }
        }
    }
}
