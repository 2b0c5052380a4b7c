using DarkUI.Docking;
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.MissionStorage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using Translate;
using Utilities;

namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// Quick-action buttons and the planning menu handlers.
    /// </summary>
    public partial class DockMap : DarkDocument
    {
        #region Quick actions

        private void StartAutoMissionQuick(object sender, EventArgs e)
        {
            SetFlightModeQuick("MISSION");
        }

        private void HoldQuick(object sender, EventArgs e)
        {
            SetFlightModeQuick("LOITER");
        }

        private void ResumeMissionQuick(object sender, EventArgs e)
        {
            SetFlightModeQuick("MISSION");
        }

        private void ReturnQuick(object sender, EventArgs e)
        {
            SetFlightModeQuick("RETURN");
        }

        private void LandQuick(object sender, EventArgs e)
        {
            SetFlightModeQuick("LAND");
        }

        private void SetFlightModeQuick(string flightMode)
        {
            if (MainView.MavConnection == null || !MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    // Holding moves the hold point to the vehicle before the mode is sent, as the
                    // telemetry window's mode menu does.
                    if (flightMode == "LOITER")
                        holdLocationModify(MainView.MavConnection.CurrentState.VehiclePosition.Lat, MainView.MavConnection.CurrentState.VehiclePosition.Lng);
                    MainView.MavConnection.setFlightModeAndValidate(flightMode);
                }
                catch (Exception ex)
                {
                    MessageColorManager.AddMessage("Switch flight mode command failed", "GCS");
                    MainView.log.Warning("DockMap: Switch flightmode failed", ex);
                }
            });
        }

        /// <summary>
        /// Shows the quick actions that fit the flight mode while a vehicle is connected and armed:
        /// in MISSION Hold, Land and Return; in LOITER, RETURN or LAND Resume and the other two of
        /// Hold/Land/Return; in any other mode Start Mission (in the place of Resume and Land),
        /// Hold and Return.
        /// </summary>
        private void ToggleQuickActions(string flightMode)
        {
            if (!IsHandleCreated) return;
            this.BeginInvoke((MethodInvoker)(() =>
            {
                bool active = MainView.MavConnection != null
                    && MainView.GetInstance().IsConnected
                    && MainView.MavConnection.CurrentState.IsVehicleArmed;
                bool inMission = flightMode == "MISSION";
                bool interrupted = flightMode == "LOITER" || flightMode == "RETURN" || flightMode == "LAND";

                BTN_StartAutoMission.Visible = active && !inMission && !interrupted;
                BTN_Resume.Visible = active && interrupted;
                BTN_Hold.Visible = active && flightMode != "LOITER";
                BTN_Land.Visible = active && (inMission || interrupted) && flightMode != "LAND";
                BTN_Return.Visible = active && flightMode != "RETURN";
            }));
        }

        #endregion

        // The mission outlives the map window.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UI_UpdateThreadRun = false;
                MainView.Mission.CollectionChanged -= Mission_CollectionChanged;
                MainView.Mission.SelectedGeofenceChanged -= Mission_SelectedGeofenceChanged;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Layout

        // Mono lays out only visible children: an anchored control that is hidden while the map
        // is resized lands off its place when shown. Hidden ones are placed here by their anchors,
        // from the margins they had when last visible.
        private readonly Dictionary<Control, Rectangle> anchorMargins = new Dictionary<Control, Rectangle>();

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Size size = ClientSize;
            foreach (Control c in Controls)
            {
                if (c.Dock != DockStyle.None) continue;
                Rectangle m;
                if (c.Visible || !anchorMargins.TryGetValue(c, out m))
                    anchorMargins[c] = new Rectangle(c.Left - size.Width / 2, c.Top - size.Height / 2, size.Width - c.Right, size.Height - c.Bottom);
                else
                    c.Location = new Point(Place(c.Anchor, AnchorStyles.Left, AnchorStyles.Right, c.Left, m.X + size.Width / 2, size.Width - m.Width - c.Width),
                                           Place(c.Anchor, AnchorStyles.Top, AnchorStyles.Bottom, c.Top, m.Y + size.Height / 2, size.Height - m.Height - c.Height));
            }
        }

        private static int Place(AnchorStyles anchor, AnchorStyles near, AnchorStyles far, int keep, int centred, int fromFar)
        {
            return (anchor & near) != 0 ? keep : (anchor & far) != 0 ? fromFar : centred;
        }

        #endregion

        #region Planning menu

        // Mission index of the waypoint picked on the map, -1 when none.
        private int SelectedMissionIndex()
        {
            return MainView.Mission.GetWaypointIndexByTag(GDMap.SelectedPoint);
        }

        private void reverseMissionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MainView.Mission.ReverseMission();
        }

        private void deleteSelectedWaypointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            GDMap.SelectedPointReset();
            MainView.Mission.RemoveWP(index);
        }

        /// <summary>
        /// Asks for a height above the ground and sets the waypoint's altitude so that it flies
        /// that high over the terrain under it (SRTM).
        /// </summary>
        private void setAltitudeOverTerrainToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            if (index < 0) return;
            Locationwp wp = MainView.Mission.GetWaypoint(index).Waypoint;

            srtm.altresponce ground = srtm.getAltitude(wp.lat, wp.lng);
            if (ground == srtm.altresponce.Invalid)
            {
                MessageColorManager.AddMessage("Terrain altitude is not known at this waypoint.", "GCS", "", "DockMessages");
                return;
            }

            using (ValueInputDialog inputDialog = new ValueInputDialog(L.GetResourceValue("Altitude over terrain") + " (" + MainView.UnitsConverter.GetAltitudeUnits + ")",
                                                                        "100", 0, 10000, true, false, "Confirm", "Cancel"))
            {
                if (inputDialog.Result != DialogResult.OK) return;
                double height = MainView.UnitsConverter.AltitudeToApUnits(int.Parse(inputDialog.Value));

                // Relative frames are above home; GLOBAL is above sea level.
                double alt = ground.alt + height;
                if (wp.frame != (byte)MAVLink.MAV_FRAME.GLOBAL)
                    alt -= MainView.Mission.HomePosition.alt;
                wp.alt = (float)Math.Round(alt);
                MainView.Mission.ModifyWaypoint(index, wp);
            }
        }

        private void insertWaypointBeforeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            if (index < 0) return;
            InsertWaypoint(index, NeighbourNavigationIndex(index, -1), index, MAVLink.MAV_CMD.WAYPOINT);
        }

        private void insertWaypointAfterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            if (index < 0) return;
            InsertWaypoint(index + 1, index, NeighbourNavigationIndex(index, 1), MAVLink.MAV_CMD.WAYPOINT);
        }

        /// <summary>
        /// Inserts a point to climb (a loiter to altitude) after the picked waypoint: the vehicle
        /// circles there until it has the altitude of the next navigation item.
        /// </summary>
        private void insertPTCAfterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            if (index < 0) return;
            InsertWaypoint(index + 1, index, NeighbourNavigationIndex(index, 1), MAVLink.MAV_CMD.LOITER_TO_ALT);
        }

        /// <summary>
        /// Inserts an item at 'at', half-way between the items 'from' and 'to' (or on the one that
        /// exists): a waypoint at the height a double-click gives, or a loiter to the altitude of 'to'.
        /// </summary>
        private void InsertWaypoint(int at, int from, int to, MAVLink.MAV_CMD command)
        {
            Locationwp a = MainView.Mission.GetWaypoint(from >= 0 ? from : to).Waypoint;
            Locationwp b = MainView.Mission.GetWaypoint(to >= 0 ? to : from).Waypoint;
            var wp = new Locationwp()
            {
                id = (ushort)command,
                frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT,
                lat = (a.lat + b.lat) / 2,
                lng = (a.lng + b.lng) / 2,
                alt = 60,
                name = ""
            };
            if (command == MAVLink.MAV_CMD.LOITER_TO_ALT)
            {
                wp.alt = b.alt;
                wp.p2 = 100; // radius, as the loiter tool
            }
            MainView.Mission.InsertWP(at, wp);
        }

        // The nearest navigation item before (direction -1) or after (+1) the index, -1 if none.
        private int NeighbourNavigationIndex(int index, int direction)
        {
            for (int i = index + direction; i >= 0 && i < MainView.Mission.WaypointCount; i += direction)
                if (Common.isNavigationCommand(MainView.Mission.GetWaypoint(i).Waypoint.id))
                    return i;
            return -1;
        }

        private void setAsCurrentWaypointToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null || !MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            int index = SelectedMissionIndex();
            if (index < 0) return;
            Task.Run(() =>
            {
                try
                {
                    MainView.MavConnection.setWPCurrent(index);
                }
                catch (Exception ex)
                {
                    MessageColorManager.AddMessage("Switch waypoint command failed", "GCS");
                    MainView.log.Warning("DockMap:Switch waypoint command failed", ex);
                }
            });
        }

        /// <summary>
        /// "Add action here": inserts the chosen command right after the picked waypoint. Speed,
        /// jump target and delay are asked for.
        /// </summary>
        private void addSpecialCommand_Click(object sender, EventArgs e)
        {
            int index = SelectedMissionIndex();
            if (index < 0) return;

            var wp = new Locationwp()
            {
                frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT,
                name = ""
            };
            switch ((sender as ToolStripMenuItem).Name)
            {
                case "do_TransitionToPlane":
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION;
                    wp.p1 = (float)MAVLink.MAV_VTOL_STATE.FW;
                    break;
                case "do_TransitionToCopter":
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION;
                    wp.p1 = (float)MAVLink.MAV_VTOL_STATE.MC;
                    break;
                case "do_ChangeSpeed":
                    string speed = AskValue(L.GetResourceValue("Change airspeed to") + " (" + MainView.UnitsConverter.GetSpeedUnits + ")", "18", 1, 100, true);
                    if (speed == null) return;
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED;
                    wp.p1 = 0; // airspeed
                    wp.p2 = (float)MainView.UnitsConverter.SpeedToApUnits(double.Parse(speed.Replace(",", "."), CultureInfo.InvariantCulture));
                    wp.p3 = -1; // throttle unchanged
                    break;
                case "do_LandStart":
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_LAND_START;
                    break;
                case "do_Trigger":
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_DIGICAM_CONTROL;
                    wp.lat = 1; // param 5: take one shot
                    break;
                case "do_JumpToWp":
                    string target = AskValue(String.Format("{0}(1-{1})", L.GetResourceValue("Jump to waypoint:"), MainView.Mission.WaypointCount), "1", 1, MainView.Mission.WaypointCount, false);
                    if (target == null) return;
                    string repeat = AskValue(L.GetResourceValue("Repeat") + " (" + L.GetResourceValue("times") + ")", "1", 0, 1000, false);
                    if (repeat == null) return;
                    wp.id = (ushort)MAVLink.MAV_CMD.DO_JUMP;
                    wp.p1 = int.Parse(target) - 1;
                    wp.p2 = int.Parse(repeat);
                    break;
                case "do_Delay":
                    string seconds = AskValue(L.GetResourceValue("Wait for") + " (" + L.GetResourceValue("seconds") + ")", "10", 0, 86400, false);
                    if (seconds == null) return;
                    wp.id = (ushort)MAVLink.MAV_CMD.CONDITION_DELAY;
                    wp.p1 = int.Parse(seconds);
                    break;
                default:
                    return;
            }
            MainView.Mission.InsertWP(index + 1, wp);
        }

        // The entered text, or null when the dialog is cancelled.
        private string AskValue(string prompt, string defaultValue, float min, float max, bool allowDecimals)
        {
            using (ValueInputDialog inputDialog = new ValueInputDialog(prompt, defaultValue, min, max, true, allowDecimals, "Confirm", "Cancel"))
                return inputDialog.Result == DialogResult.OK ? inputDialog.Value : null;
        }

        private const ushort MAV_CMD_EXTERNAL_POSITION_ESTIMATE = 43003;

        /// <summary>
        /// Refine UAV GPS Position: while the onboard GPS is off (MainView's GPS on/off) the vehicle
        /// dead-reckons; the user shows where it really is and the vehicle takes that point as an
        /// external position estimate. The map menus give the right-clicked point; the toolbar
        /// button asks for a click on the map.
        /// </summary>
        public void refineUavGPSPosition(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null || !MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
                return;
            }
            if (!MAVConnection.isGpsOffForced)
            {
                MessageColorManager.AddMessage("Refine UAV GPS position works while the onboard GPS is off.", "GCS", "", "DockMessages");
                return;
            }
            if (sender is ToolStripMenuItem)
            {
                SendPositionEstimate(GDMap.MouseDownStart);
                return;
            }
            MessageCritical("choose the UAV location on the map");
            MainMap.Cursor = Cursors.Cross;
            MainMap.MouseDown += RefinePosition_MouseDown;
        }

        private void RefinePosition_MouseDown(object sender, MouseEventArgs e)
        {
            MainMap.MouseDown -= RefinePosition_MouseDown;
            MainMap.Cursor = Cursors.Arrow;
            if (e.Button == MouseButtons.Left)
                SendPositionEstimate(GDMap.MapControl.FromLocalToLatLng(e.X, e.Y));
        }

        private void SendPositionEstimate(GMap.NET.PointLatLng position)
        {
            MAVConnection connection = MainView.MavConnection;
            Task.Run(() =>
            {
                // Accuracy unknown, altitude unchanged.
                bool accepted = connection.DoCommand((MavLinkNet.MavCmd)MAV_CMD_EXTERNAL_POSITION_ESTIMATE, 0, 0, float.NaN, 0,
                    (float)position.Lat, (float)position.Lng, float.NaN);
                MessageColorManager.AddMessage(accepted ? "UAV position refined." : "Refine UAV GPS position failed.", "GCS", "", "DockMessages");
            });
        }

        #endregion
    }
}
