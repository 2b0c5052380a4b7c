/*
 * Builds the docked map's picture of the mission, adds items from map clicks, and runs the loop
 * that keeps the vehicle display current. Mission-change and geofence-selection handlers call
 * DrawMarkers. DrawMarkers first calls GenerateFlightRoute, then clears the objects overlay and
 * re-adds markers for drawable items, fences, rally points and survey footprints. A double-click
 * goes through AddWPToMap, which fills a Locationwp according to the selected tool and hands it to
 * the mission store. Marker tags carry waypoint tags or fence indices, which is how onMouseUp maps
 * a dragged marker back to its entry. RunThread and StopThread share the UI_UpdateThreadRun flag
 * that keeps mainloop polling.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Controls;
using GMap.NET;
using GMap.NET.WindowsForms;
using torsaFen.GDMap.GMapMarkers;
using torsaFen.Maps;
using torsaFen.MissionStorage;
using Utilities;
using static torsaFen.Forms.Docking.DockWaypointManager;
using Control = System.Windows.Forms.Control;

namespace torsaFen.Forms.Docking;

public partial class DockMap
{
    /// <summary>
    /// Raised by GenerateFlightRoute with the full route list, but only after the route polygon has
    /// been regenerated without an exception.
    /// </summary>
    public event EventHandler<FlightRouteEventArgs> OnFlightRouteGenerated;

    protected virtual void onFlightRouteGenerated(FlightRouteEventArgs e)
    {
        // The delegate is copied to a local first, so the null check and the call use the same
        // subscriber list even if another thread unsubscribes in between.
        var handler = OnFlightRouteGenerated;
        handler?.Invoke(this, e);
    }

    /// <summary>
    /// Ends a marker drag: the release point is written back to whichever store owns the dragged
    /// marker (rally, fence circle or waypoint), and then the drag and selection state is reset.
    /// </summary>
    private void onMouseUp(object sender, MouseEventArgs e)
    {
        // The release position is recorded for every mouse-up, whatever the button, and the
        // branches below read it as the new location.
        GDMap.MouseDownEnd = MainMap.FromLocalToLatLng(e.X, e.Y);
        // Only a left-button release clears the pressed flag; a right-button release leaves it
        // set.
        if (GDMap.isMouseDown)
            if (e.Button == MouseButtons.Left)
                GDMap.isMouseDown = false;

        if (GDMap.isMouseDraging && e.Button == MouseButtons.Left)
        {
            // The marker tag is expected to hold an integer; when it does not, pointno becomes -1
            // and is passed on to GetWaypointIndexByTag unchanged.
            if (!int.TryParse(GDMap.CurrentRectMarker.Tag.ToString(), out var pointno)) pointno = -1;

            // A rally marker is moved through the mission's currently selected rally point rather
            // than through the tag, and at zero altitude.
            if (GDMap.CurrentRectMarker.InnerMarker is GMapMarkerRallyPoint)
            {
                MainView.Mission.ModifyRallyPosition(MainView.Mission.SelectedRallyWaypoint,
                    new PointLatLngAlt(GDMap.MouseDownEnd.Lat, GDMap.MouseDownEnd.Lng, 0));
            }
            else if (GDMap.CurrentRectMarker.InnerMarker is GMapMarkerFenceCircle)
            {
                // DrawMarkers tags fence markers with their position in GetGeoFences, so the tag
                // parsed here is that fence index. A non-numeric tag makes TryParse leave 0, which
                // selects the first fence.
                var fenceIndex = 0;

                try
                {
                    int.TryParse(GDMap.CurrentRectMarker.Tag.ToString(), out fenceIndex);
                }
                catch
                {
                }

                try
                {
                    MainView.Mission.ModifyFencePosition(fenceIndex,
                        new PointLatLngAlt(GDMap.MouseDownEnd.Lat, GDMap.MouseDownEnd.Lng, 0));
                }
                catch
                {
                }
            }
            else if (GDMap.CurrentRectMarker != null)
            {
                // Only the horizontal position comes from the drop point; the altitude is handed
                // over as NaN instead of a height.
                MainView.Mission.ModifyPosition(MainView.Mission.GetWaypointIndexByTag(pointno),
                    new PointLatLngAlt(GDMap.MouseDownEnd.Lat, GDMap.MouseDownEnd.Lng, double.NaN),
                    true, false);
            }

            // Clearing the dragged marker and the selection here means the next mouse-down starts
            // without a selection left over from this drag.
            GDMap.CurrentRectMarker = null;
            GDMap.SelectedPointReset();
        }

        // The tuple is cleared only when both its flag is true and its index is non-negative;
        // otherwise it stays pending for a later mouse-up.
        if (pickedPolygonToRedraw != null)
        {
            if (pickedPolygonToRedraw.Item1 && pickedPolygonToRedraw.Item2 >= 0)
            {
                // The bound-change update is sent only in mission tools mode. In any other mode
                // the pending polygon is still dropped without an update.
                if (_toolsMode == ToolsMode.MISSION)
                    MainView.Mission.ForceMissionUpdate(pickedPolygonToRedraw.Item2, MissionStorage.Mission.Action.BoundChanged);
                pickedPolygonToRedraw = null;
            }
        }

        // These resets run on every mouse-up, including ones that did not end a drag, so a stale
        // drag can never carry over.
        GDMap.isMouseDraging = false;
        GDMap.CurrentRectMarker = null;
    }

    /// <summary>
    /// Places a new item at the current marker position using the selected tool.
    /// </summary>
    private void MainMap_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        // Circle fences skip the lock, button and sync checks below. The 0 altitude passed here is
        // replaced in AddWPToMap by 35 m, or kept at 0 when the mission is locked.
        if (SelectedTool == GdPlannerTools.GEOFENCE_CIRCLE)
        {
            AddWPToMap(GDMap.CurrentMarker.Position.Lat, GDMap.CurrentMarker.Position.Lng, 0,
                SelectedTool);
            return;
        }

        // Mission items are only added on a left double-click while the mission is unlocked and no
        // sync is running.
        if (MainView.MissionLocked || e.Button != MouseButtons.Left || MainView.Mission.SyncInProgress) return;

        // This is the default height for a plain waypoint. LAND, TAKEOFF, SURVEY, CORRIDOR, POI,
        // RALLY and fences replace it in AddWPToMap, and so does the first-item takeoff rule.
        var alt = 60;

        AddWPToMap(GDMap.CurrentMarker.Position.Lat, GDMap.CurrentMarker.Position.Lng, alt, SelectedTool);
    }

    /// <summary>
    /// Works in two passes. The first pass turns the tool into a MAVLink or custom command with its
    /// default parameters, and the first-item rule may then override it. The second pass sends the
    /// result to the fence, rally or waypoint list of the mission store. Optional param1 and param3
    /// matter only for LOITER; param2 and param4 are not read here.
    /// </summary>
    public void AddWPToMap(double lat, double lng, int alt, GdPlannerTools tool, double? param1 = null, double? param2 = null,
        double? param3 = null, double? param4 = null, string name = "")
    {
        var currenttype = WPType.WAYPOINT;
        // The prefix is 11 characters long and is stripped from the name, which marks the point as
        // a camera POI. For example, "InflightPOI Tower" becomes " Tower" with type CAMERAPOI.
        if (name.StartsWith("InflightPOI"))
        {
            name = name.Substring(11);
            currenttype = WPType.CAMERAPOI;
        }

        var wp = new Locationwp()
        {
            lat = lat,
            lng = lng,
            alt = alt,
            name = name
        };

        wp.wpType = currenttype;
        // Every item starts in the relative-altitude frame. DrawMarkers computes AGL for this
        // frame as home altitude plus item altitude minus terrain.
        wp.frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
        switch (tool)
        {
            case GdPlannerTools.LAND:
                wp.id = (ushort)MAVLink.MAV_CMD.VTOL_LAND;
                // Landing altitude is forced to 0. p2 = 1 makes DrawMarkers add the "Land at
                // Takeoff" line to the land marker's text.
                wp.alt = 0;
                wp.p4 = float.NaN;
                wp.p2 = 1;
                break;
            case GdPlannerTools.TAKEOFF:
                wp.id = (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF;
                wp.alt = 35;
                wp.p4 = float.NaN; // yaw
                break;
            case GdPlannerTools.LOITER:
                wp.id = (ushort)MAVLink.MAV_CMD.LOITER_TIME;
                wp.alt = alt;
                // DrawMarkers shows p1 as the hold time in seconds and p3 as the loiter radius.
                // Without caller values this gives 60 s and 100. Because yaw is NaN, the yaw line
                // is left out of the marker text.
                if (param1 != null)
                    wp.p1 = (float)param1;
                else
                    wp.p1 = 60;
                if (param3 != null)
                    wp.p3 = (float)param3;
                else
                    wp.p3 = 100;
                wp.p4 = float.NaN; // yaw
                break;
            case GdPlannerTools.SURVEY_GRID_PATTERN:
                wp.id = (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID;
                wp.alt = 100;
                break;
            case GdPlannerTools.CORRIDOR_PATTERN:
                // When the mission's last item is already a corridor, the click extends that
                // corridor with one more bound vertex instead of creating a new item. The route is
                // then rebuilt and the method returns before anything is added, so repeated clicks
                // grow a single corridor.
                if (MainView.Mission.WaypointCount > 0
                    && MainView.Mission.GetLastWaypoint().Waypoint.id == (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID)
                {
                    var currentItem = MainView.Mission.GetLastWaypoint();
                    currentItem.Bounds.Add(new PointLatLngAlt(lat, lng, alt));
                    currentItem.Update();
                    GenerateFlightRoute();
                    return;
                }
                wp.id = (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID;
                wp.alt = 100;
                break;
            case GdPlannerTools.GEOFENCE:
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION;
                wp.alt = 35;
                break;
            case GdPlannerTools.GEOFENCE_CIRCLE:
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
                wp.alt = 35;
                // The circle radius lives in p1, and DrawMarkers passes p1 to
                // addGeoFenceCircleMarker.
                wp.p1 = 100; // in meters
                // On a locked mission the circle is still created, but tagged "Inactive" at 0 m.
                // The second pass then adds it with the active flag false.
                if (MainView.MissionLocked)
                {
                    wp.Tag = "Inactive";
                    wp.alt = 0;
                }
                break;
            case GdPlannerTools.POI:
                wp.id = (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION;
                // The POI altitude is taken from the terrain height at the clicked point, not from
                // the alt argument.
                wp.alt = (float)srtm.getAltitude(wp.lat, wp.lng, 16).alt;
                // A POI that was already marked CAMERAPOI by the name prefix keeps that type. Only
                // a plain point becomes POI, and it gets a default name when it has none.
                if (wp.wpType == WPType.WAYPOINT) wp.wpType = WPType.POI;
                if (string.IsNullOrEmpty(wp.name)) wp.name = "Camera ROI";
                break;
            case GdPlannerTools.RALLY:
                wp.id = (ushort)MAVLink.MAV_CMD.RALLY_POINT;
                // Like POI, a rally point takes its altitude from the terrain height at the point.
                wp.alt = (float)srtm.getAltitude(wp.lat, wp.lng, 16).alt;
                break;
            case GdPlannerTools.WAYPOINT:
            default:
                wp.id = (ushort)MAVLink.MAV_CMD.WAYPOINT;
                break;
        }
        // The first item of an empty mission is always forced into a VTOL takeoff at 35 m,
        // whatever mission tool was picked; fences and rally points are not mission items. A
        // takeoff placed into a mission that already has items becomes a plain waypoint.
        if (tool != GdPlannerTools.TAKEOFF && tool != GdPlannerTools.RALLY && tool != GdPlannerTools.GEOFENCE
            && tool != GdPlannerTools.GEOFENCE_CIRCLE && MainView.Mission.WaypointCount == 0)
        {
            wp.id = (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF;
            wp.alt = 35;
        }
        else if (tool == GdPlannerTools.TAKEOFF && MainView.Mission.WaypointCount > 0)
        {
            wp.id = (ushort)MAVLink.MAV_CMD.WAYPOINT;
            // The NaN yaw set by the TAKEOFF case is replaced with 0 once the item becomes a plain
            // waypoint.
            wp.p4 = 0;
        }

        // Fences are stored as active only while the mission is unlocked. POI items are added with
        // false and all other mission items with true. A POI that the first-item rule turned into
        // a takeoff still takes the false path.
        switch (tool)
        {
            case GdPlannerTools.GEOFENCE:
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION;
                MainView.Mission.AddFence(wp, !MainView.MissionLocked);
                break;
            case GdPlannerTools.GEOFENCE_CIRCLE:
                wp.id = (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION;
                MainView.Mission.AddFence(wp, !MainView.MissionLocked);
                break;
            case GdPlannerTools.RALLY:
                MainView.Mission.AddRally(wp);
                break;
            case GdPlannerTools.POI:
                MainView.Mission.AddWP(wp, false);
                break;
            default:
                MainView.Mission.AddWP(wp, true);
                break;
        }
    }

    /// <summary>
    /// Every collection change triggers a full redraw. A Reset also runs MapCleanup first, so that
    /// markers not held by the objects overlay are removed as well.
    /// </summary>
    private void Mission_CollectionChanged(object sender, MissionStorage.Mission.CollectionChangedEventArguments e)
    {
        if (e.Action == MissionStorage.Mission.Action.Reset)
            GDMap.MapCleanup();

        DrawMarkers(ref MainView.Mission);
    }

    /// <summary>
    /// The redraw highlights the geofence at index e. No waypoint is selected, and -1 is passed for
    /// it.
    /// </summary>
    private void Mission_SelectedGeofenceChanged(object sender, int e)
    {
        DrawMarkers(ref MainView.Mission, -1, e);
    }

    /// <summary>
    /// Rebuilds the overlay completely rather than updating it: the route comes first, then markers
    /// for mission items, fences and rally points in that order, and footprints last. The markers
    /// are placed after the clear, so nothing from a previous draw remains.
    /// </summary>
    private void DrawMarkers(ref MissionStorage.Mission mission, int selectedWaypoint = -1, int selectedGeofence = -1, int selectedRally = -1)
    {
        GenerateFlightRoute();
        // mainloop sets HoldInvalidation on MainMap during each tick; this line clears it on the
        // map control before the markers are rebuilt.
        MainView._dockMap.GDMap.MapControl.HoldInvalidation = false;

        if (GDMap.objectsoverlay != null)
        {
            // Footprint markers live on the same overlay, so they are cleared here and added again
            // by GenerateFootprints at the end.
            GDMap.objectsoverlay.Markers.Clear();
        }

        // Command markers have no position of their own and are anchored to the last navigation
        // point. A command before any navigation item is therefore anchored at 0,0.
        var lastpnt = new PointLatLngAlt(0, 0, 0);
        // Counts the command markers stacked at the current anchor so that they are drawn offset
        // from each other. Navigation items reset it, and DO_LAND_START can drive it negative.
        var stackOffset = 0; // command marker stacking counter

        var homealt = mission.HomePosition.alt;

        for (var a = 0; a < mission.WaypointCount; a++)
        {
            // Each item is drawn inside its own try, so an item that throws is logged and skipped,
            // and the remaining items are still drawn.
            try
            {
                // This value is never changed in the loop, so survey and corridor markers always
                // receive true.
                var isnotmavlink = true;
                var item = mission.GetWaypoint(a);

                var id = item.Waypoint.id;
                var tag = item.WaypointTag;

                if (Common.isWaypointDrawable(id))
                {
                    double alt = item.Waypoint.alt;
                    var lat = item.Waypoint.lat;
                    var lng = item.Waypoint.lng;

                    float p1 = item.Waypoint.p1;
                    float p2 = item.Waypoint.p2;
                    float p3 = item.Waypoint.p3;
                    float p4 = item.Waypoint.p4;

                    // AGL is the height above the terrain under the point, floored. In the
                    // relative frame, home 120, alt 60 and terrain 150 give 120 + 60 - 150 = 30.
                    // In the GLOBAL frame the home altitude is left out: alt 200 over terrain 150
                    // gives 50.
                    var agl = (int)Math.Floor(homealt + alt - srtm.getAltitude(lat, lng, 16).alt);

                    if (item.Waypoint.frame == (int)MAVLink.MAV_FRAME.GLOBAL)
                        agl = (int)Math.Floor(alt - srtm.getAltitude(lat, lng, 16).alt);

                    alt = Math.Floor(alt);


                    // A navigation item becomes the new anchor and restarts the stack, so the
                    // commands after it are stacked from offset 1 at its position.
                    if (Common.isNavigationCommand(id))
                    {
                        lastpnt = new PointLatLngAlt(lat, lng, alt);
                        stackOffset = 0;
                    }


                    switch (id)
                    {
                        case (ushort)MAVLink.MAV_CMD.DO_DIGICAM_CONTROL:
                            var cameraText = L.GetResourceValue("Trigger onboard camera once.");
                            // p1 picks the camera action: 2 is recording, 3 is the day/IR mode and
                            // 26 is pilot/stow. p2 picks the state within it, and any other p1
                            // keeps the single-trigger text.
                            if( p1 == 2)
                                cameraText = p2 > 0 ? L.GetResourceValue("Record ON") : L.GetResourceValue("Record OFF");
                            else if (p1 == 3)
                                cameraText = p2 > 0 ? L.GetResourceValue("Camera mode: IR") : L.GetResourceValue("Camera mode: DAY");
                            else if (p1 == 26)
                                cameraText =  p2 < 0 ? L.GetResourceValue("Camera mode: PILOT") : L.GetResourceValue("Camera mode: STOW");
                            stackOffset++;
                            // Offset 0 is skipped. After a found land start has set the stack to
                            // -1, the next command would reach 0 and is moved to 1.
                            if (stackOffset == 0) stackOffset++;
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), cameraText, lastpnt.Lng, lastpnt.Lat, stackOffset);
                            break;
                        case (ushort)MAVLink.MAV_CMD.DO_JUMP:
                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            // p1 is shown plus one, so p1 = 4 displays 5; p2 is the repeat count.
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), $"{L.GetResourceValue("Jump to waypoint:")}: {p1+1} " +
                                $"\n{L.GetResourceValue("Repeat")} {p2} {L.GetResourceValue("times")}.", lastpnt.Lng, lastpnt.Lat, stackOffset);

                            break;
                        case (ushort)MAVLink.MAV_CMD.CONDITION_DELAY:

                            string delayText = "";
                            // When p2, p3 and p4 are all zero, the delay is p1 seconds. Otherwise
                            // it is shown as H:M:S from p2, p3 and p4; for example 0, 5 and 30
                            // display "0:5:30".
                            if (p2 + p3 + p4 == 0)
                                delayText = $"{L.GetResourceValue("Wait for")} {p1} {L.GetResourceValue("seconds")}";
                            else
                                delayText = $"{L.GetResourceValue("Wait for (H:M:S)")} {p2}:{p3}:{p4}";

                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), delayText, lastpnt.Lng, lastpnt.Lat, stackOffset);

                            break;
                        case (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION:
                            var transitionText = L.GetResourceValue("Do transition to");
                            // Any p1 other than the MC state is shown as a transition to airplane.
                            transitionText += p1 == (int)MAVLink.MAV_VTOL_STATE.MC ? L.GetResourceValue("Copter") : L.GetResourceValue("Airplane");

                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), transitionText, lastpnt.Lng, lastpnt.Lat, stackOffset);
                            break;

                        case (ushort)MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST:
                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            // A non-zero p1 is the trigger distance, converted to display units
                            // with two decimals; p1 = 0 means the trigger is disabled.
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(),
                                p1 != 0 ? $"{L.GetResourceValue("Enable camera trigger")}\n{L.GetResourceValue("Distance")}: {MainView.UnitsConverter.DistanceToDisplayUnits(p1).ToString("0.00")} ({MainView.UnitsConverter.GetDistanceUnits})." 
                                : L.GetResourceValue("Disable camera trigger"), lastpnt.Lng, lastpnt.Lat, stackOffset);
                            break;
                        case (ushort)MAVLink.MAV_CMD.RETURN_TO_LAUNCH:
                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), L.GetResourceValue("Return to launch and land."), lastpnt.Lng, lastpnt.Lat, stackOffset);
                            break;
                        case (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED:
                            stackOffset++;
                            if (stackOffset == 0) stackOffset++;
                            // The new speed is read from p2 and converted to display units.
                            GDMap.addCommandMarker(tag.ToString(), tag.ToString(), $"{L.GetResourceValue("Change airspeed to")} {MainView.UnitsConverter.SpeedToDisplayUnits(p2).ToString("0.00")} ({MainView.UnitsConverter.GetSpeedUnits})", lastpnt.Lng, lastpnt.Lat, stackOffset);
                            break;
                        case (ushort)MAVLink.MAV_CMD.DO_LAND_START:

                            var found = false;
                            // Searches forward from this item for the first navigation command
                            // that has a valid position. The land-start marker is placed there
                            // with a decreasing offset, so it stacks in the opposite direction
                            // from ordinary command markers.
                            for (int nextIndex = a; nextIndex < mission.WaypointCount; nextIndex++)
                            {
                                var nextId = mission.GetWaypoint(nextIndex).Waypoint.id;
                                if (Common.isNavigationCommand(nextId)
                                    && mission.GetWaypoint(nextIndex).Waypoint.toLatLonAlt().isValid())
                                {
                                    var landStartLat = mission.GetWaypoint(nextIndex).Waypoint.lat;
                                    var landStartLng = mission.GetWaypoint(nextIndex).Waypoint.lng;

                                    stackOffset--;
                                    if (stackOffset == 0) stackOffset--;
                                    GDMap.addCommandMarker(tag.ToString(), "LS", L.GetResourceValue("Land start"), landStartLng, landStartLat, stackOffset);
                                    found = true;
                                    break;
                                }
                            }
                            // When no later navigation point exists, the marker falls back to the
                            // current anchor and is stacked like any other command.
                            if (!found)
                            {
                                stackOffset++;
                                if (stackOffset == 0) stackOffset++;
                                GDMap.addCommandMarker(tag.ToString(), "LS", L.GetResourceValue("Land start"), lastpnt.Lng, lastpnt.Lat, stackOffset);
                            }
                            break;

                        case (ushort)MAVLink.MAV_CMD.TAKEOFF:
                        case (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF:
                            // Altitude and AGL are converted to display units and truncated to
                            // whole numbers. The marker sits at the item's own position, not at
                            // the anchor.
                            GDMap.addTakeoffMarker(tag, $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} "
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))}", 
                                lng, lat);
                            break;

                        case (ushort)MAVLink.MAV_CMD.LAND:
                        case (ushort)MAVLink.MAV_CMD.VTOL_LAND:
                            // This line appears when p2 is greater than 0, which AddWPToMap sets
                            // for the LAND tool.
                            string returnTakeoff = p2 > 0 ? "\nLand at Takeoff" : "";
                            GDMap.addLandMarker(tag, $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))} {returnTakeoff}",
                                lng, lat);
                            break;

                        case (ushort)MAVLink.MAV_CMD.LOITER_TO_ALT:
                            // For this command the radius comes from p2. The yaw handed to the
                            // marker is always NaN.
                            GDMap.addLoiterMarker(tag, $"{L.GetResourceValue("Target altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))} "
                            + $"\n{L.GetResourceValue("Radius")} ({MainView.UnitsConverter.GetDistanceUnits}): {((int)MainView.UnitsConverter.DistanceToDisplayUnits(p2))}",
                                lng, lat, null, (int)p2, float.NaN);
                            break;

                        case (ushort)MAVLink.MAV_CMD.LOITER_TIME:
                            // The yaw line is added only when p4 is a number. LOITER items made by
                            // AddWPToMap have a NaN p4, so it is left out for them.
                            string loiterTimeYaw = float.IsNaN(p4) ? "" : $"\nYaw: {(int)p4}";
                            GDMap.addLoiterMarker(tag, $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))} "
                            + $"\n{L.GetResourceValue("Hold time (sec)")}: {p1} " 
                            +$"\n{L.GetResourceValue("Radius")} ({MainView.UnitsConverter.GetDistanceUnits}): {((int)MainView.UnitsConverter.DistanceToDisplayUnits(p3))} "
                                +loiterTimeYaw,
                                lng, lat, null, (int)p3, p4);
                            break;

                        case (ushort)MAVLink.MAV_CMD.LOITER_TURNS:
                            string loiterTurnsYaw = float.IsNaN(p4) ? "" : $"\nYaw: {(int)p4}";
                            GDMap.addLoiterMarker(tag, $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))} "
                            + $"\n{L.GetResourceValue("Turns")} {p1} "
                           + $"\n{L.GetResourceValue("Radius")} ({MainView.UnitsConverter.GetDistanceUnits}): {((int)MainView.UnitsConverter.DistanceToDisplayUnits(p3))} "
                                + loiterTurnsYaw,
                                lng, lat, null, (int)p3, p4);
                            break;

                        case (ushort)MAVLink.MAV_CMD.LOITER_UNLIM:
                            string loiterUnlimYaw = float.IsNaN(p4) ? "" : $"\nYaw: {(int)p4}";
                            GDMap.addLoiterMarker(tag, $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            + $"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))} "
                           + $"\n{L.GetResourceValue("Radius")} ({MainView.UnitsConverter.GetDistanceUnits}): {((int)MainView.UnitsConverter.DistanceToDisplayUnits(p3))} "
                                + loiterUnlimYaw,
                                lng, lat, null, (int)p3, p4);
                            break;

                        case (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID:
                            // Update is called on the item before its Bounds, CalibrationLocations
                            // and Position are read for the marker.
                            var currentItem = MainView.Mission.GetWaypoint(a);
                            currentItem.Update();

                            var areaString = "";
                            if (currentItem is SurveyMissionItem)
                            {
                                var survey = currentItem as SurveyMissionItem;
                                // The area is rounded to whole square meters and shown in km² with
                                // three decimals; 1,234,567.8 m² becomes 1234568 and displays
                                // 1.235 km².
                                var areaSquareMeters = (int)Math.Round(survey.AreaCoverage);
                                areaString = $"{L.GetResourceValue("Area")}: {areaSquareMeters/1000000.0:0.000} km²";
                                // The photo count is shown only when it is greater than zero,
                                // while overlap and sidelap are always shown.
                                if (survey.ImagesCount > 0)
                                    areaString += $"\n{L.GetResourceValue("Photos count")}:{survey.ImagesCount}";
                                areaString += $"\n{L.GetResourceValue("Overlap")}:{survey.Camera.Overlap}";
                                areaString += $"\n{L.GetResourceValue("Sidelap")}:{survey.Camera.Sidelap}";
                            }

                            GDMap.addSurveyGridMarker(tag.ToString(), currentItem.Bounds, 
                                currentItem.CalibrationLocations, 
                                currentItem.Position, areaString, isnotmavlink);
                            
                            break;
                        case (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID:
                            // Corridors are refreshed the same way as surveys but get no summary
                            // text.
                            var corridorItem = MainView.Mission.GetWaypoint(a);
                            corridorItem.Update();
                            GDMap.addCoridorGridMarker(tag.ToString(), corridorItem.Bounds, corridorItem.CalibrationLocations, 
                                corridorItem.Position, isnotmavlink);
                            break;
                        case (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION:
                        {
                            var ROITitle = "Camera ROI";
                            // The stored name takes priority, and "Camera ROI" is used only when
                            // the name is empty.
                            if (!string.IsNullOrEmpty(item.Waypoint.name)) ROITitle = item.Waypoint.name;
                            GDMap.addROIMarker(tag.ToString(), item.Waypoint.wpType, ROITitle, lng, lat);
                        }
                            break;
                        default:
                            // Altitude buttons appear on the marker only when they are turned on
                            // and the mission is unlocked.
                            GDMap.addWaypointMarker(tag,
                                $"{L.GetResourceValue("Altitude")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(alt))} " 
                            +$"\n{L.GetResourceValue("AGL")} ({MainView.UnitsConverter.GetAltitudeUnits}): {((int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl))}",
                                lng, lat, null, true, MainView.drawAltitudeButtons && !MainView.MissionLocked);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainView.log.Warning("DockMap: DrawMarkers method failed.", ex);
            }
        }

        // The index counts fences in GetGeoFences order and becomes the marker tag. onMouseUp
        // parses that tag back to decide which fence ModifyFencePosition moves.
        var fenceIndex = 0;
        foreach (var fitem in mission.GetGeoFences())
        {
            var isCurrent = fenceIndex == selectedGeofence;
            if (fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION || fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION)
            {
                // Bit 0 marks exclusion and bit 1 marks active. An active exclusion fence gives 1
                // | 2 = 3, and an inactive inclusion fence gives 0.
                var type = fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION ? 0 : 1;
                if (fitem.active)
                    type |= 0x2;
                GDMap.addGeoFenceMarker(fenceIndex.ToString(), fitem.Bounds, type, isCurrent);
            }
            else if (fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION || fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION)
            {
                var type = fitem.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION ? 0 : 1;
                if (fitem.active)
                    type |= 0x2;
                // The circle marker takes its radius from p1, the value AddWPToMap sets to 100.
                GDMap.addGeoFenceCircleMarker(fenceIndex.ToString(), fitem.Waypoint.lng, fitem.Waypoint.lat, fitem.Waypoint.p1, type, isCurrent);
            }

            // The index advances for every fence, including ids that neither branch draws, so tags
            // stay aligned with GetGeoFences positions.
            fenceIndex++;
        }

        var rallyIndex = 0;
        // Rally markers are tagged by their list position, and the marker text is the rally
        // point's Name.
        foreach (RallyPoint rallyItem in mission.GetRallyPoints())
        {
            GDMap.addRallyPointMarker(rallyIndex.ToString(), rallyItem.Name, rallyItem.Waypoint.lng, rallyItem.Waypoint.lat);
            rallyIndex++;
        }

        // Footprints are added after the clear, so they are drawn again on every redraw.
        GenerateFootprints();
    }

    /// <summary>
    /// Collects the footprint points of every survey item in mission order and adds one footprint
    /// marker per point to the objects overlay.
    /// </summary>
    public void GenerateFootprints()
    {
        var footprints = new List<PointLatLngAlt>();
        for (var a = 0; a < MainView.Mission.WaypointCount; a++)
        {
            var id = MainView.Mission.GetWaypoint(a).Waypoint.id;
            if (id == (int)MAV_MISSION_CUSTOM.SURVEY_GRID)
            {
                footprints.AddRange((MainView.Mission.GetWaypoint(a) as SurveyMissionItem).FootPrintPoints);
            }
        }
        // The adding loop is wrapped, so a failure stops it without passing an exception back to
        // DrawMarkers.
        try
        {
            foreach (var point in footprints)
                GDMap.objectsoverlay.Markers.Add(new GMapMarkerFootprint(point.ToPointLatLng()));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds the route point list in mission order. Navigation and other non-command items add
    /// their own position. Commands repeat the last navigation point, and surveys and corridors
    /// splice in their whole grid. The list drives the polygon, the route event and the distance
    /// label.
    /// </summary>
    public void GenerateFlightRoute()
    {
        var Route = new List<PointLatLngAlt>();
        // Starts at 0,0, so a command that comes before any navigation item adds a 0,0 point to
        // the route.
        var lastpnt = new PointLatLngAlt(0, 0, 0); // last valid point

        var layTakeoffExit = -1;
        for (var a = 0; a < MainView.Mission.WaypointCount; a++)
        {
            var id = MainView.Mission.GetWaypoint(a).Waypoint.id;
            if (Common.isWaypointDrawable(id))
            {
                if (Common.isNavigationCommand(id))
                {
                    lastpnt = new PointLatLngAlt(MainView.Mission.GetWaypoint(a).Waypoint.lat, 
                        MainView.Mission.GetWaypoint(a).Waypoint.lng, MainView.Mission.GetWaypoint(a).Waypoint.alt);
                }

                switch (id)
                {
                    case (ushort)MAVLink.MAV_CMD.CONDITION_DELAY:
                    case (ushort)MAVLink.MAV_CMD.DO_JUMP:
                    case (ushort)MAVLink.MAV_CMD.RETURN_TO_LAUNCH:
                    case (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED:
                    case (ushort)MAVLink.MAV_CMD.DO_LAND_START:
                    case (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION:
                    case (ushort)MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST:
                    case (ushort)MAVLink.MAV_CMD.DO_DIGICAM_CONTROL:
                    case (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION:
                        // Commands add the anchor again, so route points stay one per item.
                        // Takeoff, waypoint, DO_CHANGE_SPEED and waypoint produce [T, W1, W1, W3].
                        Route.Add(lastpnt);
                        break;
                    case (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID:
                    case (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID:
                        var currentItem = MainView.Mission.GetWaypoint(a);
                        Route.AddRange(currentItem.Grid);
                        // The last grid point becomes the anchor, so commands after a grid attach
                        // to where the grid ends. An empty grid adds nothing and keeps the earlier
                        // anchor.
                        if (currentItem.Grid.Count > 0)
                            lastpnt = currentItem.Grid[currentItem.Grid.Count - 1];
                        break;
                    default:
                        Route.Add(new PointLatLngAlt(MainView.Mission.GetWaypoint(a).Waypoint.lat, 
                            MainView.Mission.GetWaypoint(a).Waypoint.lng, MainView.Mission.GetWaypoint(a).Waypoint.alt));
                        break;
                }

            }
            // Records the mission index, not the route position, of the first LOITER_UNLIM item.
            // This check runs for every item, drawable or not, and the value stays -1 when there
            // is none.
            if (id == (ushort)MAVLink.MAV_CMD.LOITER_UNLIM && layTakeoffExit < 0)
                layTakeoffExit = a;
        }

        try
        {
            // An exception while regenerating the polygon also skips the route event.
            GDMap.RegeneratePolygon(Route, DisplayDistances, layTakeoffExit, true);

            onFlightRouteGenerated(new FlightRouteEventArgs() { Route = Route });
        }
        catch { }

        // The label update is posted to the UI thread and runs after this method returns, so
        // callers on other threads do not touch the label directly. The distance is floored in
        // display units.
        BeginInvoke((MethodInvoker)delegate
        {
            try
            {
                var distance = Math.Floor(MainView.UnitsConverter.DistanceToDisplayUnits(GDMap.getMissionDistance(Route))).ToString();
                MainView._dockMap.LBL_MissionDistance.Text = distance + " " + MainView.UnitsConverter.GetDistanceUnits;
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockMap: GenerateFlight route failed.", ex);
            }
        });
    }

    /// <summary>
    /// The flag guard keeps a second loop from starting. The flag is set before Start, so the new
    /// thread sees the loop condition as true.
    /// </summary>
    private void RunThread()
    {
        if (UI_UpdateThreadRun) return;
        UI_UpdateThread = new Thread(mainloop)
        {
            IsBackground = true,
            Priority = ThreadPriority.BelowNormal,
            Name = "MAP Thread",
        };
        UI_UpdateThreadRun = true;
        UI_UpdateThread.Start();
    }

    private void StopThread()
    {
        // This only clears the flag. The loop notices it after its current sleep, up to 250 ms
        // when docked or 1 s when not, and the thread is not joined.
        UI_UpdateThreadRun = false;
        SetToolsModeVisibility(true);
    }

    /// <summary>
    /// Polls the vehicle state about every 250 ms while docked and every second while undocked. The
    /// change handlers run only when the flight mode or arming state differs from the cached value,
    /// while quick controls are updated on every tick.
    /// </summary>
    private void mainloop()
    {
        while (UI_UpdateThreadRun)
        {
            if (!IsOnDock)
            {
                Thread.Sleep(1000);
                continue;
            }

            if (flightModeState != MainView.MavConnection.CurrentState.VehicleFlightMode)
            {
                flightModeState = MainView.MavConnection.CurrentState.VehicleFlightMode;
                toggleFlightModeChanged();
            }
            ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);

            // Arming is cached as 1 or 0 so that it can be compared with the previous tick.
            if (armingState != (MainView.MavConnection.CurrentState.IsVehicleArmed ? 1 : 0))
            {
                armingState = MainView.MavConnection.CurrentState.IsVehicleArmed ? 1 : 0;
                toggleArmingStateChanged();
            }

            try
            {
                // Invoke blocks this thread until the UI thread has run the update, so ticks never
                // overlap. Invalidation is held while the markers change, and one Refresh then
                // repaints the map.
                Invoke((MethodInvoker)delegate
                {
                    if (Visible)
                    {
                        MainMap.HoldInvalidation = true;

                        updatePlaneMarker();

                        updateLoiterMarker(false);

                        updateWarning();

                        MainMap.Refresh();
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors, including those from Invoke, are logged and the loop goes on to its next
                // tick.
                MainView.log.Error("Map update plane marker failed: " + ex.Message);
            }

            Thread.Sleep(250);
        }
    }

    private int getDistance(PointLatLngAlt vehiclePosition, PointLatLngAlt targetPosition)
    {
        // The distance from GetDistance is truncated toward zero when cast to int.
        return (int)vehiclePosition.GetDistance(targetPosition);
    }
    
    /// <summary>
    /// Find a new coord offset to the north and west by the distances in meters provided
    /// </summary>
    public static PointLatLngAlt RelativePointFromMetersNW(PointLatLngAlt currentLocation, double northMeters, double westMeters)
    {
        // Convert latitude from degrees to radians
        var startLatRad = currentLocation.Lat * (Math.PI / 180.0);

        // Calculate the change in latitude in radians
        var deltaLatRad = northMeters / 6371000.0; // Earth's radius in meters

        // Calculate the end latitude in radians
        var endLatRad = startLatRad + deltaLatRad;

        // Calculate the change in longitude in radians
        var deltaLngRad = westMeters / (6371000.0 * Math.Cos(startLatRad));

        // Calculate the end longitude in radians
        var endLngRad = (currentLocation.Lng * (Math.PI / 180.0)) - deltaLngRad;

        // Convert latitude back to degrees
        return new PointLatLngAlt((endLatRad * (180.0 / Math.PI)), (endLngRad * (180.0 / Math.PI)), 0, "");
    }

    /// <summary>
    /// Find a new coord at the bearing and distance in meters provided
    /// </summary>
    /// <param name="currentBearing">Current heading</param>
    public static PointLatLngAlt RelativePointFromMetersGD(PointLatLngAlt currentLocation, double currentBearing, double relativeBearingDegrees, double distance)
    {
        // Convert latitude from degrees to radians
        var startLatRad = currentLocation.Lat * (Math.PI / 180.0);

        // Convert longitude from degrees to radians
        var startLngRad = currentLocation.Lng * (Math.PI / 180.0);

        // Calculate the total bearing (current + relative)
        var totalBearing = (currentBearing + relativeBearingDegrees);

        // Convert bearing from degrees to radians
        var bearingRad = totalBearing * (Math.PI / 180.0);

        // Calculate the end latitude in radians
        var endLatRad = Math.Asin(Math.Sin(startLatRad) * Math.Cos(distance / 6371000.0) +
                                  Math.Cos(startLatRad) * Math.Sin(distance / 6371000.0) * Math.Cos(bearingRad));

        // Calculate the end longitude in radians
        var endLngRad = startLngRad + Math.Atan2(Math.Sin(bearingRad) * Math.Sin(distance / 6371000.0) * Math.Cos(startLatRad),
            Math.Cos(distance / 6371000.0) - Math.Sin(startLatRad) * Math.Sin(endLatRad));

        // Convert latitude back to degrees
        return new PointLatLngAlt((endLatRad * (180.0 / Math.PI)), (endLngRad * (180.0 / Math.PI)), 0, "");
    }
}
