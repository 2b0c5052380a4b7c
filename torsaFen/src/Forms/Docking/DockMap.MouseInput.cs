/*
 * Handles mouse input on the flight map of the docking form. Clicking a waypoint marker while the
 * vehicle is armed can make it the vehicle's current waypoint. Menu dialogs pick the next waypoint
 * or add an in-flight camera point. Right presses choose the context menu. Presses and moves pick,
 * drag and commit fence, loiter, survey, corridor, waypoint and rally markers, or pan the map.
 * Mouse down stores picks in shared GDMap fields (MouseDownStart, isMouseDown and the
 * Current*Marker fields), a left-button move drags them, and the first move with no button writes
 * the edits to the mission and clears them. Vehicle commands run through Task.Run, and failures go
 * to MessageColorManager and the log.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using torsaFen.MissionStorage;
using Translate;
using DarkUI.Docking;
using DarkUI.Forms;
using Utilities;
using Localization;
using torsaFen.GDMap.GMapMarkers;
using GMap.NET;
using GMap.NET.WindowsForms;
using DarkUI.Controls;
using torsaFen.Forms.Dialogs;
using GMap.NET.WindowsForms.Markers;

namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// docking form fot main GMapControl FPV and HUD
    /// </summary>
    /// 
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Handles a click on a map marker. If a waypoint is selected, the vehicle is connected and
        /// it is armed, the user confirms a jump to that waypoint and may then be asked to switch
        /// to MISSION mode.
        /// </summary>
        private void onMarkerClick(GMapMarker item, MouseEventArgs e)
        {
            try
            {
                // Markers without a Tag are ignored before anything is selected.
                if (item.Tag == null) return;

                // Selection happens first because the checks below read GDMap.SelectedPoint.
                pickMarker(item);

                //* Waypoint *//
                if (GDMap.SelectedPoint >= 0)
                {
                    // GDMap.SelectedPoint holds a marker tag, so it is turned into a mission index
                    // before it is stored.
                    MainView.Mission.SelectedWaypoint = MainView.Mission.GetWaypointIndexByTag(GDMap.SelectedPoint);

                    //If UAV Connected
                    if (MainView.MavConnection != null)
                    {
                        //Check if Armed
                        if (MainView.MavConnection.CurrentState.IsVehicleArmed)
                        {
                            // Read after SelectedWaypoint has been updated above, so the landing
                            // check looks at the mission's current waypoint from that point on.
                            GenericMissionItem gotoWP = MainView.Mission.GetCurrentWaypoint();

                            // A LAND or VTOL_LAND target gets an extra prompt only while the VTOL
                            // is in fixed-wing flight or in either transition.
                            if (gotoWP.Waypoint.id == (ushort)MAVLink.MAV_CMD.LAND || gotoWP.Waypoint.id == (ushort)MAVLink.MAV_CMD.VTOL_LAND)
                            {
                                if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavLinkNet.MavVtolState.MAV_VTOL_STATE_FW ||
                                    MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavLinkNet.MavVtolState.MAV_VTOL_STATE_TRANSITION_TO_FW ||
                                    MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavLinkNet.MavVtolState.MAV_VTOL_STATE_TRANSITION_TO_MC)
                                {
                                    ConfirmationDialog landDialog = new ConfirmationDialog(L.GetResourceValue("NEXT WAYPOINT"), L.GetResourceValue("Set next waypoint to LAND?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                                    // Only an Abort result ends the click here; any other answer
                                    // goes on to the waypoint confirmation below.
                                    if (landDialog.Result == System.Windows.Forms.DialogResult.Abort) return;
                                }
                            }

                            // The mode is read before the dialog and the task start, so the
                            // background branch uses the mode as it was at click time.
                            bool modeIsReturn = MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN");
                            // The user sees a one-based number and the vehicle gets the zero-based
                            // index. Example: index 3 shows "#4".
                            int index = MainView.Mission.SelectedWaypoint;
                            ConfirmationDialog dialog = new ConfirmationDialog(L.GetResourceValue("NEXT WAYPOINT"), L.GetResourceValue("Set next mission waypoint to #") + (index + 1).ToString(), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                            // Any answer other than Yes returns without sending a command.
                            if (dialog.Result == DialogResult.Yes)
                            {
                                // Commands run off the UI thread; exceptions inside the task are
                                // caught there, because the outer catch cannot see them.
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        // In RETURN mode the order is: set the waypoint, switch to
                                        // MISSION and check the switch, then set the same waypoint
                                        // again. The method returns without the plain single send
                                        // below.
                                        if (modeIsReturn)
                                        {
                                            MainView.MavConnection.setWPCurrent(index);
                                            MainView.MavConnection.setFlightModeAndValidate("MISSION");
                                            MainView.MavConnection.setWPCurrent(index);
                                            return;
                                        }

                                        MainView.MavConnection.setWPCurrent(index);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageColorManager.AddMessage("Switch waypoint command failed", "GCS");
                                        MainView.log.Warning("DockMap:Switch waypoint command failed", ex);
                                    }
                                });
                            }
                            else
                            {
                                return;
                            }

                            //Flight Mode is RETURN
                            if (modeIsReturn) return;

                            // This runs on the UI thread right after the task starts, so it reads
                            // the current mode, which may be from before the background command
                            // has finished.
                            if (!MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION"))
                            {
                                ConfirmationDialog missionModeDialog = new ConfirmationDialog(L.GetResourceValue("CONTINUE MISSION"), L.GetResourceValue("Switch flight mode to mission?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                                if (missionModeDialog.Result == DialogResult.Yes)
                                {
                                    Task.Run(() =>
                                    {
                                        try
                                        {
                                            MainView.MavConnection.setFlightModeAndValidate("MISSION");
                                        }
                                        catch(Exception ex)
                                        {
                                            MessageColorManager.AddMessage("Switch flight mode command failed", "GCS");
                                            MainView.log.Warning("DockMap: Switch flightmode failed", ex);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception on the click path, including one from building a dialog, is only
                // logged as a warning.
                MainView.log.Warning("DockMap:Onmapclick method failed", ex);
            }
        }

        /// <summary>
        /// Menu handler that asks for a one-based waypoint number and sends it as the vehicle's
        /// current waypoint. Both the connection object and the instance's IsConnected flag must
        /// pass.
        /// </summary>
        private void goNextWaypointDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            // The prompt text names the range 1 to WaypointCount. The dialog is built with the
            // limits 1 and 65000, and its default is the vehicle's reported NextWaypoint.
            using (ValueInputDialog inputDialog = new ValueInputDialog(String.Format("{0}(1-{1})", L.GetResourceValue("Enter waypoint ID to continue"), MainView.Mission.WaypointCount),
                                                                        String.Format("{0}", MainView.MavConnection.CurrentState.NextWaypoint),
                                                                        1, 65000, true, false, "Confirm", "Cancel"))
            {
                if (inputDialog.Result == DialogResult.OK)
                {
                    // User entries are one-based and the vehicle index is zero-based, e.g. entry 5
                    // becomes index 4. The same index is also stored as the mission selection
                    // before the command is sent.
                    int dialogValue = int.Parse(inputDialog.Value) - 1;
                    MainView.Mission.SelectedWaypoint = dialogValue;
                    Task.Run(() =>
                    {
                        try
                        {
                            MainView.MavConnection.setWPCurrent(dialogValue);
                        }
                        catch (Exception ex)
                        {
                            MessageColorManager.AddMessage("Switch waypoint command failed", "GCS");
                            MainView.log.Warning("DockMap:Switch waypoint command failed", ex);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Menu handler that adds a camera point of interest to the mission after a coordinate
        /// dialog. It needs the same two connection checks as the waypoint dialog.
        /// </summary>
        private void SetCameraPointDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            // The coordinates are prefilled with MouseDownStart, which is the map position of the
            // last press, such as the right click that opened the menu.
            using (CoordinateInputDialog inputDialog = 
                new CoordinateInputDialog("Enter Camera Point coordinates", "InFlight Camera Point", GDMap.MouseDownStart.Lat, GDMap.MouseDownStart.Lng))
            {
                if (inputDialog.ShowDialog() == DialogResult.OK)
                {
                    // Every point added here gets the "InflightPOI" prefix before the name typed
                    // by the user.
                    string name = "InflightPOI" + inputDialog.PointName;
                    double lat = inputDialog.Latitude;
                    double lon = inputDialog.Longitude;

                    // The new point is appended, so it becomes the selected one.
                    MainView.Mission.SelectedWaypoint = MainView.Mission.WaypointCount;
                    Task.Run(() =>
                    {
                        try
                        {
                            // The point is added with the POI planner tool on a background task; a
                            // failure is reported both as a GCS message and in the log.
                            AddWPToMap(lat, lon, 0, GdPlannerTools.POI, name: name);
                        }
                        catch (Exception ex)
                        {
                            MessageColorManager.AddMessage("Set CameraPointOnMission command failed", "GCS");
                            MainView.log.Warning("DockMap:Set CameraPointOnMission command failed", ex);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Shows the mission's camera POI list as a modal dialog owned by this form, only while
        /// connected, and disposes it after it closes.
        /// </summary>
        private void ShowCameraPOIListDialog(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }

            using (CameraPOIList cameraPOIs = new CameraPOIList("CameraPOI list", MainView.Mission))
            {
                cameraPOIs.ShowDialog(this);
            }
        }

        /// <summary>
        /// Chooses the map's right-click menu from the current state. Armed vehicle gets the
        /// actions menu. MISSION tools with waypoints get the planning menu, or a delete-only menu
        /// when the selected item is not a navigation command. Any other state gets no menu.
        /// </summary>
        private void toggleContextMenu()
        {
            // The one-item Delete menu made by the last call is replaced below, so it is freed here.
            if (MainMap.ContextMenuStrip != null && MainMap.ContextMenuStrip != MapActionsMenu && MainMap.ContextMenuStrip != MapPlanningToolsMenu)
                MainMap.ContextMenuStrip.Dispose();
            // Being armed takes priority over tools mode and selection, and the method returns
            // before any planning item is touched.
            if (MainView.MavConnection != null)
            {
                if (MainView.MavConnection.CurrentState.IsVehicleArmed)
                {
                    MainMap.ContextMenuStrip = MapActionsMenu;
                    return;
                }
            }
            // Both a non-empty mission and MISSION tools mode are needed; otherwise the menu is
            // removed.
            if (MainView.Mission.WaypointCount > 0 && _toolsMode == DockWaypointManager.ToolsMode.MISSION)
            {
                int selectedIndex = MainView.Mission.GetWaypointIndexByTag(GDMap.SelectedPoint);
                bool isSelectedPointIsNavigation = false;
                // The planning menu is set first and is only replaced when the selected item turns
                // out to be a non-navigation command.
                MainMap.ContextMenuStrip = MapPlanningToolsMenu;
                if (selectedIndex >= 0)
                {
                    // A negative index means no mission item matches the selected tag, and the
                    // else branch below handles that case.
                    isSelectedPointIsNavigation = Common.isNavigationCommand(MainView.Mission.GetWaypoint(selectedIndex).Waypoint);
                    if (!isSelectedPointIsNavigation)
                    {
                        // A new one-item menu is built on each call, and it is disposed at the top
                        // of the next call.
                        DarkContextMenu deleteOnlyMenu = new DarkContextMenu();
                        ToolStripMenuItem menuitem = new ToolStripMenuItem
                        {
                            Text = L.GetResourceValue("Delete waypoint")
                        };
                        menuitem.Click += deleteSelectedWaypointToolStripMenuItem_Click;
                        deleteOnlyMenu.Items.AddRange(new ToolStripItem[] { menuitem });
                        MainMap.ContextMenuStrip = deleteOnlyMenu;
                    }
                    // Items are looked up by name and First() throws if a name is missing. They
                    // are enabled even when the delete-only menu is shown, so the planning menu is
                    // ready for a later selection.
                    MapPlanningToolsMenu.Items.Find("deleteSelectedWaypointToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertSpecialActionWaypoint", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("setAltitudeOverTerrainToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertWaypointBeforeToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertWaypointAfterToolStripMenuItem", false).First().Enabled = true;
                    MapPlanningToolsMenu.Items.Find("insertPTCAfterToolStripMenuItem", false).First().Enabled = true;
                }
                else
                {
                    // With nothing selected, every item that acts on a selected waypoint is
                    // disabled.
                    MapPlanningToolsMenu.Items.Find("deleteSelectedWaypointToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertSpecialActionWaypoint", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("setAltitudeOverTerrainToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertWaypointBeforeToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertWaypointAfterToolStripMenuItem", false).First().Enabled = false;
                    MapPlanningToolsMenu.Items.Find("insertPTCAfterToolStripMenuItem", false).First().Enabled = false;
                }
            }
            else
            {
                MainMap.ContextMenuStrip = null;
            }
        }
        /// <summary>
        /// Removes the right-click menu, for example when a right click lands on a survey or
        /// corridor bound point.
        /// </summary>
        private void disableContextMenu()
        {
            MainMap.ContextMenuStrip = null;
        }

        /// <summary>
        /// Records where the press happened, chooses the context menu on a right press, then lets
        /// each geometry marker and plane marker try to pick the point. A left press arms dragging
        /// for onMouseMove.
        /// </summary>
        private void onMouseDown(object sender, MouseEventArgs e)
        {

            // Clicks flagged as landing off a menu are ignored entirely, so no position or pick
            // state changes.
            if (GDMap.isMouseClickOffMenu)
                return;

            // Used by onMouseMove as the pan anchor and by SetCameraPointDialog as the default
            // coordinates.
            GDMap.MouseDownStart = GDMap.MapControl.FromLocalToLatLng(e.X, e.Y);

            // The menu is chosen before the pickers run, so a survey or corridor bound hit below
            // can still remove it.
            if (e.Button == MouseButtons.Right)
                toggleContextMenu();



            try
            {
                // Each picker gets the click as a pixel offset from the map centre with a 15-pixel
                // tolerance. For example, on an 800x600 map a click at (500,200) becomes
                // (100,-100).
                foreach (GMapMarker marker in GDMap.objectsoverlay.Markers)
                {
                    if (marker is GMapMarkerFence)
                    {
                        GMapMarkerFence fenceMarker = marker as GMapMarkerFence;
                        // The last argument is true only for a right press while the mission is
                        // unlocked.
                        fenceMarker.BoundsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), 15, (e.Button == MouseButtons.Right && !MainView.MissionLocked));

                        if (!MainView.MissionLocked)
                        {
                            fenceMarker.MidpointsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), e.X, e.Y, 15);

                            // A non-negative m_selectedIndex after the midpoint pick marks this
                            // fence as the one to drag.
                            if (fenceMarker.m_selectedIndex >= 0)
                                GDMap.CurrentFenceMarker = fenceMarker;
                        }
                    }
                    if (marker is GMapMarkerFenceCircle)
                    {
                        GMapMarkerFenceCircle fenceCircleMarker = marker as GMapMarkerFenceCircle;

                        // A circle fence can be picked while the mission is locked only if it is
                        // inactive.
                        bool isInactive = !fenceCircleMarker.isActive;
                        if (!MainView.MissionLocked || isInactive)
                        {
                            bool isSelectedFenceCircle = fenceCircleMarker.RadiusPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), 15);

                            if (isSelectedFenceCircle)
                            {
                                GDMap.CurrentFenceMarkerCircle = fenceCircleMarker;
                            }
                        }
                    }
                    if (marker is GMapMarkerLoiter)
                    {
                        GMapMarkerLoiter loiterPoint = marker as GMapMarkerLoiter;
                        // Loiter radii can be picked only when the mission is unlocked and MISSION
                        // tools are active.
                        if (!MainView.MissionLocked && _toolsMode == DockWaypointManager.ToolsMode.MISSION)
                        {
                            bool isSelectedLoiterRadius = loiterPoint.RadiusPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), 15);
                            if (isSelectedLoiterRadius)
                                GDMap.CurrentLoiterMarker = loiterPoint;
                        }

                    }

                    if (marker is GMapMarkerSurvey)
                    {
                        GMapMarkerSurvey surveyMarker = marker as GMapMarkerSurvey;

                        // If the Tag is not numeric, id stays 0. The catch covers a null Tag,
                        // because ToString on null throws.
                        int id = 0;
                        try
                        {
                            int.TryParse(surveyMarker.Tag.ToString(), out id);
                        }
                        catch { }

                        bool bound = surveyMarker.BoundsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), 15, (e.Button == MouseButtons.Right && !MainView.MissionLocked));
                        if (bound && e.Button == MouseButtons.Right)
                            disableContextMenu();

                        if (!MainView.MissionLocked && _toolsMode == DockWaypointManager.ToolsMode.MISSION)
                        {

                            surveyMarker.MidpointsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), e.X, e.Y, 15);

                            if (surveyMarker.m_selectedIndex >= 0)
                                GDMap.CurrentSurveyMarker = surveyMarker;
                        }

                        // This is set for every survey or corridor visited, so the last one
                        // visited wins unless a bound hit breaks out of the loop first.
                        pickedPolygonToRedraw = new Tuple<bool, int>(true, id);
                        if (bound)
                            break;

                    }
                    if (marker is GMapMarkerCoridor)
                    {
                        GMapMarkerCoridor corridorMarker = marker as GMapMarkerCoridor;


                        int id = 0;
                        try
                        {
                            int.TryParse(corridorMarker.Tag.ToString(), out id);
                        }
                        catch { }

                        bool bound = corridorMarker.BoundsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), 15, (e.Button == MouseButtons.Right && !MainView.MissionLocked));
                        if (bound && e.Button == MouseButtons.Right)
                            disableContextMenu();

                        if (!MainView.MissionLocked && _toolsMode == DockWaypointManager.ToolsMode.MISSION)
                        {

                            corridorMarker.MidpointsPicker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), e.X, e.Y, 15);

                        }
                        // Unlike the survey branch, this check sits outside the lock and
                        // tools-mode block.
                        if (corridorMarker.m_selectedIndex >= 0)
                            GDMap.CurrentCoridorMarker = corridorMarker;

                        pickedPolygonToRedraw = new Tuple<bool, int>(true, id);
                        if (bound)
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockMap: OnMouseDown method failed.", ex);
            }
            try
            {
                // A second pass over plane markers: a hit that reports a non-empty connection name
                // makes that connection active, under a lock on the main view instance.
                foreach (GMapMarker marker in GDMap.planeoverlay.Markers)
                {
                    if (marker is GMapMarkerPlane)
                    {
                        GMapMarkerPlane planeMarker = marker as GMapMarkerPlane;

                        string selectedConnection = "";
                        if (planeMarker.PickMarker((int)(e.X - MainMap.Width * 0.5), (int)(e.Y - MainMap.Height * 0.5), ref selectedConnection))
                        {
                            if (!string.IsNullOrEmpty(selectedConnection))
                            {
                                lock (MainView.GetInstance())
                                {
                                    MainView.GetInstance().ActiveConnection = selectedConnection;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockMap: OnMouseDown pick plane method failed.", ex);
            }
            // A left press starts a possible drag and clears any old dragging flag.
            if (e.Button == MouseButtons.Left)
            {
                GDMap.isMouseDown = true;
                GDMap.isMouseDraging = false;
            }
        }

        /// <summary>
        /// Shows terrain altitude and coordinates under the cursor. With the left button held it
        /// drags the picked item or pans the map. With no button it commits any pending edits and
        /// ends the press.
        /// </summary>
        private void onMouseMove(object sender, MouseEventArgs e)
        {
            PointLatLng p = GDMap.MapControl.FromLocalToLatLng(e.X, e.Y);
            // The SRTM lookup runs twice for a valid point. The coordinate label is only refreshed
            // when terrain data is valid, so otherwise it keeps its old text.
            if (Utilities.srtm.getAltitude(p.Lat, p.Lng) != Utilities.srtm.altresponce.Invalid)
            {
                // Altitude is shown in display units and floored, e.g. 123.7 shows as 123.
                double AMSLtemp = MainView.UnitsConverter.AltitudeToDisplayUnits(Utilities.srtm.getAltitude(p.Lat, p.Lng).alt);
                LBL_AMSL.Text = String.Format("{0} {1}", (int)Math.Floor(AMSLtemp), MainView.UnitsConverter.GetAltitudeUnits);
                LBL_coordinates.Text = String.Format("{0}    {1}", p.Lat, p.Lng);
            }
            else
                LBL_AMSL.Text = "N/A";

            // An exact match with the press point means no movement, so nothing below runs.
            if (GDMap.MouseDownStart == p) return;

            //Update mouse coordinate Icon
            GDMap.CurrentMarker.Position = p;

            try
            {
                // Only one drag target is handled per move, in this order: loiter, fence circle,
                // fence, survey, corridor, waypoint rectangle, rally rectangle, then map panning.
                // Redraws are held until the single Invalidate at the end.
                if (e.Button == MouseButtons.Left && GDMap.isMouseDown)
                {
                    MainMap.HoldInvalidation = true;

                    if (GDMap.CurrentLoiterMarker != null)
                    {
                        // If the mission got locked or the tools mode changed during the drag, the
                        // drag is dropped.
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.MISSION)
                        {
                            GDMap.CurrentLoiterMarker = null;
                            return;
                        }
                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);
                        GDMap.CurrentLoiterMarker.DragRadius(point);
                    }
                    else if (GDMap.CurrentFenceMarkerCircle != null)
                    {
                        // Only an active fence circle is frozen by the lock, which matches the
                        // pick rule in onMouseDown.
                        if (MainView.MissionLocked && GDMap.CurrentFenceMarkerCircle.isActive)
                        {
                            GDMap.CurrentFenceMarkerCircle = null;
                            return;
                        }

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);
                        GDMap.CurrentFenceMarkerCircle.DragRadius(point);
                    }
                    else if (GDMap.CurrentFenceMarker != null)
                    {
                        if (MainView.MissionLocked)
                        {
                            GDMap.CurrentFenceMarker = null;
                            return;
                        }

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);
                        GDMap.CurrentFenceMarker.MoveSelectedBound(point);
                    }
                    else if (GDMap.CurrentSurveyMarker != null)
                    {
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.MISSION)
                        {
                            GDMap.CurrentSurveyMarker = null;
                            return;
                        }

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);
                        GDMap.CurrentSurveyMarker.MoveSelectedBound(point);

                    }
                    else if (GDMap.CurrentCoridorMarker != null)
                    {
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.MISSION)
                        {
                            GDMap.CurrentCoridorMarker = null;
                            return;
                        }

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);
                        GDMap.CurrentCoridorMarker.MoveSelectedBound(point);
                    }
                    else if (GDMap.CurrentRectMarker != null && GDMap.SelectedPoint >= 0)
                    {
                        if (MainView.MissionLocked)
                        {
                            GDMap.CurrentRectMarker = null;
                            return;
                        }
                        GDMap.isMouseDraging = true;

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);

                        if (GDMap.CurrentRectMarker.InnerMarker is GMapMarkerFenceCircle)
                        {

                            if (_toolsMode != DockWaypointManager.ToolsMode.FENCE)
                            {
                                GDMap.CurrentRectMarker = null;
                                GDMap.isMouseDraging = false;
                                return;
                            }

                            // Both the inner marker and its rectangle move to the cursor, so they
                            // stay together.
                            GDMap.CurrentRectMarker.InnerMarker.Position = point;
                            GDMap.CurrentRectMarker.Position = point;
                        }
                        else
                        {
                            if (_toolsMode != DockWaypointManager.ToolsMode.MISSION)
                            {
                                GDMap.CurrentRectMarker = null;
                                GDMap.isMouseDraging = false;
                                return;
                            }

                            GDMap.CurrentRectMarker.Position = point;
                            if (GDMap.CurrentRectMarker.InnerMarker != null)
                                GDMap.CurrentRectMarker.InnerMarker.Position = point;
                        }
                    }
                    else if (GDMap.CurrentRectMarker != null && GDMap.SelectedRallyPoint >= 0)
                    {
                        // Rally rectangles move only while unlocked and in RALLY tools mode, and
                        // only when their inner marker is a rally point.
                        if (MainView.MissionLocked || _toolsMode != DockWaypointManager.ToolsMode.RALLY)
                        {
                            GDMap.CurrentRectMarker = null;
                            return;
                        }
                        GDMap.isMouseDraging = true;

                        PointLatLng point = MainMap.FromLocalToLatLng(e.X, e.Y);

                        if (GDMap.CurrentRectMarker.InnerMarker is GMapMarkerRallyPoint)
                        {
                            GDMap.CurrentRectMarker.Position = point;
                            if (GDMap.CurrentRectMarker.InnerMarker != null)
                                GDMap.CurrentRectMarker.InnerMarker.Position = point;
                        }
                    }
                    else
                    {

                        //If followUAV
                        if (FollowUAV != Follow_UAV.NotFollow)
                            onFollowUAV_StatusChanged(EventArgs.Empty);

                        // The pan uses the press point minus the current point, added to the
                        // centre, which keeps the pressed spot under the cursor. For example,
                        // pressed at lat 10.000 and now at 9.999, the centre moves by +0.001.
                        double latdif = GDMap.MouseDownStart.Lat - p.Lat;
                        double lngdif = GDMap.MouseDownStart.Lng - p.Lng;

                        // After a zoom, the centre is first reset to the position under the pixel
                        // centre so the delta applies to an up-to-date centre. The flag is then
                        // cleared.
                        if (GDMap.MapControl.IsZoomChanged)
                        {
                            PointF beforCenter = new PointF(GDMap.MapControl.Width / 2, GDMap.MapControl.Height / 2);
                            GDMap.MapControl.Position = GDMap.MapControl.FromLocalToLatLng((int)beforCenter.X, (int)beforCenter.Y);
                            GDMap.MapControl.IsZoomChanged = false;
                        }

                        GDMap.MapControl.Position = new PointLatLng(GDMap.MapControl.Position.Lat + latdif, GDMap.MapControl.Position.Lng + lngdif);
                    }
                    MainMap.Invalidate();
                }
                else if (e.Button == MouseButtons.None)
                {
                    // A move with no button means the press has ended, so each pending edit is
                    // written to the mission and its marker reference is cleared.
                    if (GDMap.CurrentLoiterMarker != null)
                    {
                        int loiterTag = 0;
                        int.TryParse(GDMap.CurrentLoiterMarker.Tag.ToString(), out loiterTag);
                        // The loiter tag is turned into a mission index, while the fence circle
                        // below passes its tag straight to ModifyFenceRadius.
                        int loiterIndex = MainView.Mission.GetWaypointIndexByTag(loiterTag);
                        MainView.Mission.ModifyLoiterRadius(loiterIndex, GDMap.CurrentLoiterMarker.m_loiterRadius);
                        GDMap.CurrentLoiterMarker = null;
                    }
                    if (GDMap.CurrentFenceMarker != null)
                    {
                        GDMap.CurrentFenceMarker = null;
                    }
                    if (GDMap.CurrentFenceMarkerCircle != null)
                    {
                        int fenceTag = 0;
                        try
                        {
                            int.TryParse(GDMap.CurrentFenceMarkerCircle.Tag.ToString(), out fenceTag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error("DockMap:OnMouseMove CurrentFenceMarker failed", ex);
                        }

                        MainView.Mission.ModifyFenceRadius(fenceTag, GDMap.CurrentFenceMarkerCircle.m_fenceRadius);
                        GDMap.CurrentFenceMarkerCircle = null;
                    }
                    if (GDMap.CurrentSurveyMarker != null)
                    {
                        int surveyTag = 0;
                        try
                        {
                            int.TryParse(GDMap.CurrentSurveyMarker.Tag.ToString(), out surveyTag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error("DockMap:OnMouseMove CurrentSurveyMarker failed", ex);
                        }

                        // Survey and corridor items are rebuilt from their moved bounds by calling
                        // Update on the mission item that matches the tag.
                        MainView.Mission.GetWaypoint(MainView.Mission.GetWaypointIndexByTag(surveyTag)).Update();
                        GDMap.CurrentSurveyMarker = null;
                    }
                    if (GDMap.CurrentCoridorMarker != null)
                    {
                        int coridorTag = 0;
                        try
                        {
                            int.TryParse(GDMap.CurrentCoridorMarker.Tag.ToString(), out coridorTag);
                        }
                        catch (Exception ex)
                        {
                            MainView.log.Error("DockMap:OnMouseMove CurrentCorridorMarker failed", ex);
                        }

                        MainView.Mission.GetWaypoint(MainView.Mission.GetWaypointIndexByTag(coridorTag)).Update();
                        GDMap.CurrentCoridorMarker = null;
                    }

                    // Cleared on every move with no button, so a new drag always needs a new left
                    // press.
                    GDMap.isMouseDown = false;
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockMap: onMouseMove method failed.", ex);
            }
        }
    }
}
