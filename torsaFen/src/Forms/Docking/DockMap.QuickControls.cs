/*
 * Quick flight controls for the map dock: the code sends a connected vehicle to a map point,
 * changes its loiter altitude, radius, yaw and mission airspeed, and aims its camera. User input
 * is checked first, and each command then goes out on a background task through
 * MainView.MavConnection. Most of these commands are a MAVLink DO_REPOSITION followed by
 * SetTargetGlobalInt, so the locally stored guided target (GuidedPositionLat/Lon/Alt/Radius/Yaw)
 * matches what was sent. The yaw, radius and altitude actions read that stored target back, so a
 * loiter point with non-zero latitude and longitude must already exist. Terrain heights from
 * Utilities.srtm are sampled along the path and around the loiter circle, and a confirmation
 * dialog can stop a risky command. ToggleQuickControls shows or hides the input boxes according to
 * arm state and flight mode.
 */
using DarkUI.Docking;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.MissionStorage;
using torsaFen.Properties;
using MavLinkNet;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Localization;
using System.Drawing.Drawing2D;
using Translate;
using System.Collections.Generic;
using Utilities;
using torsaFen.Maps;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        /// <summary>
        /// Samples terrain on the straight line from the vehicle to the target, one sample per 50
        /// units of GetDistance. It returns true as soon as any sample comes within minHeight of
        /// the vehicle's current altitude. That altitude is held flat over the whole path, so no
        /// climb or descent on the way is modelled. Example: a distance of 230 gives numPoints 4,
        /// with samples at 0, 1/4, 1/2 and 3/4 of the way, so the last sample is one step short of
        /// the target.
        /// </summary>
        private bool checkTerrainCollision(PointLatLngAlt vehiclePosition, PointLatLngAlt targetPosition, int minHeight = 50)
        {
            // Calculate intermediate points
            int numPoints = (int)(vehiclePosition.GetDistance(targetPosition) / 50f);
            // A distance under 50 truncates to zero samples and counts as clear. This check also
            // keeps the delta divisions below from dividing by zero.
            if (numPoints == 0) return false;
            // Per-step offsets in degrees, so the samples follow a straight line on the plain
            // latitude/longitude grid.
            float latDelta = (float)(targetPosition.Lat - vehiclePosition.Lat) / numPoints;
            float lonDelta = (float)(targetPosition.Lng - vehiclePosition.Lng) / numPoints;

            // Calculate height profile
            float currentVehicleAlt = (float)vehiclePosition.Alt;
            // i starts at 0, so the first sample is the ground directly under the vehicle.
            for (int i = 0; i < numPoints; i++)
            {
                // Get terrain altitude of the point
                float pointAlt = (float)Utilities.srtm.getAltitude(vehiclePosition.Lat + i * latDelta, vehiclePosition.Lng + i * lonDelta).alt;

                // Return TRUE if part of the terrain is as tall or taller than the vehicle altitude
                // A sample of zero or below (no data, or sea level) is skipped; the later samples
                // are still checked.
                if (pointAlt <= 0) continue; // Invalid terrain altitude
                // There is a collision when ground plus clearance reaches the vehicle altitude.
                // Example: ground 420 plus minHeight 50 gives 470, which is at least a vehicle
                // altitude of 460, so the result is true. The two altitudes are compared as given,
                // so they must share one reference.
                if (pointAlt + minHeight >= currentVehicleAlt)
                {
                    // The first hit ends the scan and later samples are not read.
                    return true;
                }
            }
            // Reached only when every sample was either clear or had no data.
            return false;
        }

        /// <summary>
        /// Walks a circle of the given radius around the target in 10-degree steps, which gives 36
        /// samples at bearings 0 to 350. It returns true if any sample's ground plus minHeight
        /// reaches the target's altitude. Only the ring is sampled, not the centre point.
        /// </summary>
        private bool checkTerrainRadiusCollision(PointLatLngAlt targetPosition, int radius, int minHeight = 50)
        {
            // Calculate height profile
            float targetAlt = (float)targetPosition.Alt;
            for (int angle = 0; angle < 360; angle += 10)
            {
                // newpos moves the target by radius along bearing angle. The target's own
                // altitude, not the sample's, is the reference for every comparison.
                PointLatLngAlt radiusPosition = targetPosition.newpos(angle, radius);
                // Get terrain altitude of the point
                float pointAlt = (float)Utilities.srtm.getAltitude(radiusPosition.Lat, radiusPosition.Lng).alt;

                // Return TRUE if part of the terrain is as tall or taller than the vehicle altitude
                if (pointAlt <= 0) continue; // Invalid terrain altitude, the other samples still count
                // Example: a target at 300 with minHeight 50 flags any ring sample whose ground is
                // at 250 or higher.
                if (pointAlt + minHeight >= targetAlt)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Event handler that flies to the map point where the mouse button last went down.
        /// askRadius false skips the radius dialog, so the radius comes from the stored guided
        /// radius with its 80 floor.
        /// </summary>
        private void goToLocation(object sender, EventArgs e)
        {
            GoToLocationAction(new PointLatLng(GDMap.MouseDownStart.Lat, GDMap.MouseDownStart.Lng), false);
        }

        /// <summary>
        /// Flips the loiter-yaw box between "NaN" (yaw off) and a number, and returns the new value
        /// parsed as a float. Switching yaw on uses the vehicle's current guided yaw, or "0" when
        /// that yaw is NaN.
        /// </summary>
        private float toggleLoiterYaw()
        {
            // Get target yaw - check if it exists
            string guidedYaw = "0";
            // Both double.ToString here and float.Parse at the end use the current culture, so the
            // text written and the text parsed agree.
            if (!double.IsNaN(MainView.MavConnection.CurrentState.GuidedPositionYaw)) guidedYaw = MainView.MavConnection.CurrentState.GuidedPositionYaw.ToString();
            
            // Enable/disable the Loiter Yaw Change option according to the current value
            if (ITB_ChangeLoiterYaw.InvokeRequired) 
                ITB_ChangeLoiterYaw.Invoke((MethodInvoker)(() => 
                { 
                    string value = ITB_ChangeLoiterYaw.Value;
                    ITB_ChangeLoiterYaw.Value = (value == "NaN" ? guidedYaw : "NaN");
                }));
            else
            {
                string value = ITB_ChangeLoiterYaw.Value;
                ITB_ChangeLoiterYaw.Value = (value == "NaN" ? guidedYaw : "NaN");
            }
            // Returns NaN when yaw was just switched off, otherwise the yaw that was written.
            return float.Parse(ITB_ChangeLoiterYaw.Value);
        }

        /// <summary>
        /// Aims the camera at a point by sending DO_SET_ROI_LOCATION, using the terrain height at
        /// the target as the altitude. It runs on a background task, so the caller returns at once.
        /// With forceAltitudeOverride the point's own Alt is added on top of the ground, e.g.
        /// ground 400 plus Alt 20 aims at 420; without it, Alt is ignored.
        /// </summary>
        public void PointCameraAction(PointLatLngAlt targetPoint, bool forceAltitudeOverride = false)
        {
            Task.Run(() =>
            {
                // Get altitude
                try
                {
                    // A failure in either the terrain lookup or the send lands in the catch and
                    // only posts a message; the caller gets no result.
                    double groundAltitude = Utilities.srtm.getAltitude(targetPoint.Lat, targetPoint.Lng).alt;
                    if (forceAltitudeOverride) groundAltitude += targetPoint.Alt;

                    MainView.MavConnection.DoCommandFast(MavCmd.MAV_CMD_DO_SET_ROI_LOCATION, 0, 0, 0, 0, (float)targetPoint.Lat, (float)targetPoint.Lng, (float)groundAltitude);
                }
                catch
                {
                    MessageColorManager.AddMessage("Camera Do-Set-Roi failed", "GCS", "", "DockMessages");
                }
            });
        }

        /// <summary>
        /// Stores a hold target at the given point and sends no command. The altitude is the
        /// vehicle's current AMSL altitude. The radius is NAV_LOITER_RAD when that parameter is
        /// present, and 80 otherwise.
        /// </summary>
        public void holdLocationModify(double lat, double lng)
        {    
            double loiterRadius = 80;

            // Get loiter location and set it
            if (MainView.MavConnection.ParamList["NAV_LOITER_RAD"] != null) loiterRadius = MainView.MavConnection.ParamList["NAV_LOITER_RAD"].GetValue();

            // The hold point is the given position at the vehicle's altitude, with no yaw.
            MainView.MavConnection.CurrentState.SetTargetGlobalInt(lat, lng, MainView.MavConnection.CurrentState.VehicleAltitudeAMSL, loiterRadius, double.NaN);
        }

        /// <summary>
        /// Sends the vehicle to a map point with DO_REPOSITION after a chain of checks, any of
        /// which can stop it: connection, known altitude, non-zero target, distance confirmation,
        /// loiter radius, terrain on the path and the loiter circle, and geofences. A given
        /// newAltitude is height above home and is turned into AMSL here; NaN keeps the current
        /// AMSL altitude. A platformYaw of NaN means no yaw. Checks and dialogs run on the calling
        /// thread; only the send and the box refresh run on a background task.
        /// </summary>
        public void GoToLocationAction(PointLatLng targetPosition, bool askRadius = true, float newAltitude = float.NaN, float platformYaw = float.NaN, float newRadius = 0f)
        {
            // Input Checks
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            } 
            // Zero or below is taken to mean the altitude is not yet known, since the target
            // altitude is derived from it.
            if (MainView.MavConnection.CurrentState.VehicleAltitudeAMSL <= 0)
            {
                MessageColorManager.AddMessage("Unable to go to location, vehicle position not known.", "GCS", "", "DockMessages");
                return;
            }

            double newLocationLat = targetPosition.Lat;
            double newLocationLng = targetPosition.Lng;
            // Example: newAltitude 100 with home at 250 gives 350 AMSL. With NaN the current AMSL
            // altitude is used, so the target starts level with the vehicle.
            double newLocationAlt = (float.IsNaN(newAltitude) ? MainView.MavConnection.CurrentState.VehicleAltitudeAMSL : newAltitude + (float)MainView.MavConnection.CurrentState.VehicleHomeAltitude);
            double newLocationYaw = platformYaw;

            // A zero latitude or longitude is treated as no position, so a target exactly on the
            // equator or the prime meridian is refused too.
            if (newLocationLat == 0 || newLocationLng == 0)
            {
                MessageColorManager.AddMessage("Unable to go to location, vehicle loiter location is unknown.", "GCS", "Warning", "DockMessages");
                return;
            }

            // Check for "Goto" too far away
            if (getDistance(MainView.MavConnection.CurrentState.VehiclePosition, new PointLatLngAlt(newLocationLat, newLocationLng)) > maxGotoHereDistance)
            {
                // This is only a confirmation: any result other than Abort lets the action
                // continue.
                ConfirmationDialog ConfirmGotoHere = new ConfirmationDialog(L.GetResourceValue("GO TO LOCATION"), L.GetResourceValue("Target location is too far. Proceed?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                if (ConfirmGotoHere.Result == DialogResult.Abort) return;
            }

            // Ask for new position's loiter radius
            if (askRadius && MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
            {
                // The dialog offers the current guided radius in display units and accepts -999 to
                // 999 display units. Its Result is read right after construction.
                ValueInputDialog loiterRadiusDialog = new ValueInputDialog(L.GetResourceValue("Enter loiter radius")  + " (" + MainView.UnitsConverter.GetDistanceUnits + "):", MainView.UnitsConverter.DistanceToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRadius).ToString("0.00"), (float)MainView.UnitsConverter.DistanceToDisplayUnits(-999), (float)MainView.UnitsConverter.DistanceToDisplayUnits(999), true, true, "Confirm", "Cancel");
                if (loiterRadiusDialog.Result == DialogResult.OK)
                {
                    if (loiterRadiusDialog.Value.Contains(",")) loiterRadiusDialog.Value = loiterRadiusDialog.Value.Replace(",", ".");
                    // Commas become dots and parsing uses the invariant culture, so "120,5" and
                    // "120.5" both read as 120.5.
                    newRadius = float.Parse(loiterRadiusDialog.Value, CultureInfo.InvariantCulture);
                    // The 80 floor applies to the magnitude in display units, before conversion.
                    // The sign is kept, so -100 passes and is sent as its converted value.
                    if (Math.Abs(newRadius) < 80f)
                    {
                        MessageColorManager.AddMessage("Loiter radius is invalid.", "GCS", "", "DockMessages");
                        return;
                    }
                    // Convert to Ardupilot scale
                    newRadius = (float)MainView.UnitsConverter.DistanceToApUnits(newRadius);
                }
                else return;
            }
            else
            {
                // In multirotor yaw+radius mode, we don't want to set a loiter radius (even if 0 is included in mavlink cmd, it ignores it), so we create a non-zero value.
                // GuidedPositionRadius is already in autopilot units.
                if (newRadius == 0)
                {
                    // A stored radius under 80, including zero and negative values, becomes 80;
                    // e.g. 50 becomes 80, while 120 stays 120. A non-zero radius from the caller
                    // skips this branch and is sent as given, with no floor.
                    newRadius = MainView.MavConnection.CurrentState.GuidedPositionRadius < 80d ? 80 : (float)MainView.MavConnection.CurrentState.GuidedPositionRadius;
                    if (Math.Abs(newRadius) <= 0.1) newRadius = 100;
                }      
            }

            // This flag, or an altitude given by the caller, sends an explicit altitude with the
            // command. Otherwise NaN is sent and the vehicle keeps its altitude.
            bool groundCollisionRiskDetected = false;

            // Check terrain collision for vehicle's current position to the new position AND radius of the new position
            if (checkTerrainCollision(MainView.MavConnection.CurrentState.VehiclePositionAlt, new PointLatLngAlt(newLocationLat, newLocationLng), 50) ||
                checkTerrainRadiusCollision(new PointLatLngAlt(newLocationLat, newLocationLng, MainView.MavConnection.CurrentState.VehicleAltitudeAbs), (int)newRadius, 50))
            {
                // The flag is set before any dialog. A vehicle that is not in fixed-wing flight
                // gets no dialog here, so for it the flag alone makes the command carry
                // newLocationAlt explicitly.
                groundCollisionRiskDetected = true;

                // Only fixed-wing flight asks for confirmation, and Abort ends the whole action.
                if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
                {
                    // Inform user about profile collision
                    ConfirmationDialog ConfirmLowAltitudeTarget = new ConfirmationDialog(L.GetResourceValue("WARNING!"), L.GetResourceValue("Dangerous altitude! Proceed anyway?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                    if (ConfirmLowAltitudeTarget.Result == DialogResult.Abort) return;
                }

                // Terrain heights here are taken relative to the home terrain, so targetGroundAboveHome is
                // the target's ground height above home.
                float HomeAlt = (float)Utilities.srtm.getAltitude(MainView.Mission.HomePosition.lat, MainView.Mission.HomePosition.lng).alt;
                float targetGroundAlt = (float)Utilities.srtm.getAltitude(newLocationLat, newLocationLng).alt;
                // Example: home ground 200 and target ground 260 give 60.
                float targetGroundAboveHome = targetGroundAlt - HomeAlt;
                // The code treats VehicleAltitude as height above home, the same reference as
                // targetGroundAboveHome.
                float CurHeight = MainView.MavConnection.CurrentState.VehicleAltitude;
                // A new altitude is offered only in fixed-wing flight, when the target ground is
                // above home and the vehicle would clear it by less than 35. Example: ground 60
                // above home with the vehicle at 80 leaves 20. The dialog then opens with a
                // minimum of floor(60 + 35) = 95. It proposes 95 here, or the current height when
                // that is already higher.
                if (targetGroundAboveHome > 0 && (CurHeight - targetGroundAboveHome) < 35 && MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
                {
                    int newAltCalc = (int)Math.Floor(targetGroundAboveHome + 35);
                    ValueInputDialog newAltitudeDialog = new ValueInputDialog(L.GetResourceValue("Enter new loiter altitude (meters):"), (CurHeight < newAltCalc) ? newAltCalc.ToString() : ((int)CurHeight).ToString(), newAltCalc, float.MaxValue, true, false, "Confirm", "Cancel");
                    // Cancelling this dialog ends the whole go-to action.
                    if (newAltitudeDialog.Result == DialogResult.OK)
                    {
                        if (newAltitudeDialog.Value.Contains(",")) newAltitudeDialog.Value = newAltitudeDialog.Value.Replace(",", ".");
                        newLocationAlt = float.Parse(newAltitudeDialog.Value, CultureInfo.InvariantCulture);

                        // General altitude logic: Assume user selects a +XXm relative altitude, we want this altitude to remain constant at termination (aka to not change how he wants to do potential alt adjustments and not change current altitude unless user asks)
                        float homeAltitudeAMSL = MainView.MavConnection.CurrentState.VehicleAltitudeAMSL - CurHeight;
                        // Converts the typed height above home into AMSL. Example: vehicle AMSL
                        // 280 at height 80 puts home at 200, so a typed 120 becomes 320. This
                        // replaces any altitude the caller passed in.
                        newLocationAlt = newLocationAlt + homeAltitudeAMSL;
                    } 
                    else return;
                }
            }

            // Check for geofence violations
            if (MainView.Mission.GeofenceCount > 0)
            {
                // Each fence is tested on the segment from the vehicle to the target at
                // newLocationAlt. The first violation stops the action before anything is sent.
                // The altitude tested is newLocationAlt, whether or not that value ends up in the
                // command.
                foreach (GeoFence geofence in MainView.Mission.GetGeoFences())
                {
                    bool geofenceViolation = geofence.CheckGeofenceViolationVector(MainView.MavConnection.CurrentState.VehiclePosition, new PointLatLngAlt(newLocationLat, newLocationLng, newLocationAlt));
                    if (geofenceViolation)
                    {
                        MessageColorManager.AddMessage("Geofence violation. Unable to go to location.", "GCS", "Warning", "DockMessages");
                        return;
                    }
                }
            }

            // Send commands
            Task.Run(() =>
            {
                // Everything from here runs off the UI thread. None of the captured locals change
                // after this point, so the task sees their final values.
                try
                {  
                    // Prepare guided altitude if terrain collision is detected
                    float guidedAlt = float.NaN;
                    // Passes the altitude when a terrain risk was found or the caller gave one.
                    // Otherwise NaN leaves altitude to the autopilot.
                    if (groundCollisionRiskDetected || !float.IsNaN(newAltitude)) guidedAlt = (float)newLocationAlt;

                    // Send "Loiter" command
                    bool result = MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_REPOSITION, -1, 1, newRadius, (float)newLocationYaw, (float)newLocationLat, (float)newLocationLng, guidedAlt);
                    // DO_REPOSITION's arguments are speed (-1 for default), flags (1 asks for a
                    // switch to guided mode), loiter radius, yaw, latitude, longitude and
                    // altitude. A NaN yaw or altitude leaves that value to the vehicle. The stored
                    // target and the guided-mode flags are updated only when DoCommand returns
                    // true.
                    if (result)
                    {
                        // Set internally targetGlobalInt
                        MainView.MavConnection.CurrentState.SetTargetGlobalInt(newLocationLat, newLocationLng, guidedAlt, newRadius, newLocationYaw);

                        // Set special mode flags
                        MainView.isGuidedModeSet = true;
                        // isGuidedModeSet and isGuidedModeSetTime are set together, here and in
                        // ChangeAltitude.
                        MainView.isGuidedModeSetTime = DateTime.Now;
                    }
                }
                catch
                {
                    // An exception skips the stored-target update but not the box refresh below.
                    MessageColorManager.AddMessage("Go to location command failed", "GCS", "Warning", "DockMessages");
                }
                
                // ChangeLoiterYaw and ChangeLoiterRadius invoke requests due to the use of DarkUI's DarkDocument
                try
                {
                    // Runs whether or not the command succeeded. The boxes then show the requested
                    // yaw and the stored guided radius cut to whole display units, e.g. 152.7
                    // shows as 152. BeginInvoke queues the update without waiting, and any error
                    // while queuing it is ignored.
                    this.BeginInvoke((MethodInvoker)(() =>
                    {
                        if (double.IsNaN(newLocationYaw)) ITB_ChangeLoiterYaw.Value = "NaN";
                        else ITB_ChangeLoiterYaw.Value = ((int)newLocationYaw).ToString();
                        ITB_ChangeLoiterRadius.Value = ((int)MainView.UnitsConverter.DistanceToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRadius)).ToString();
                    }));
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Sends the yaw typed in the yaw box for the stored loiter point, which must exist
        /// (non-zero latitude and longitude). "NaN" parses as NaN under the invariant culture and
        /// switches yaw off. Other text that is not a number makes float.Parse throw before
        /// anything is sent.
        /// </summary>
        private void BTN_ChangeLoiterYaw_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return; 
            }

            if (MainView.MavConnection.CurrentState.GuidedPositionLat == 0 || MainView.MavConnection.CurrentState.GuidedPositionLon == 0)
            {
                MessageColorManager.AddMessage("Unable to change loiter yaw, loiter location is not set.", "GCS", "", "DockMessages");
                return;
            }

            string loiterYawString = ITB_ChangeLoiterYaw.Value;
            loiterYawString = loiterYawString.Replace(",", ".");
            float newLoiterYaw = float.Parse(loiterYawString, CultureInfo.InvariantCulture);

            // Set internally the new yaw
            MainView.MavConnection.CurrentState.PositionTargetGlobalInt.Yaw = newLoiterYaw;
            // The stored yaw is set here before ChangeLoiterYaw normalises it. ChangeLoiterYaw
            // then overwrites it with the normalised value through SetTargetGlobalInt.
            ChangeLoiterYaw(newLoiterYaw);
        }

        /// <summary>
        /// Re-sends the stored loiter point with a new yaw, keeping position and altitude (altitude
        /// NaN). It then updates the stored target, posts a message and swaps the yaw button icon.
        /// All of this runs on a background task, and errors only produce a message.
        /// </summary>
        private void ChangeLoiterYaw(float newLoiterYaw)
        {
            // Configure Run Event
            Task.Run(() =>
            {
                try
                {
                    // Normalize the yaw to match the autopilot's behavior
                    newLoiterYaw = newLoiterYaw % 360;
                    if (newLoiterYaw < 0)
                        newLoiterYaw += 360;

                    // Get radius, shown in display units
                    double loiterRadius = MainView.UnitsConverter.DistanceToApUnits(double.Parse(ITB_ChangeLoiterRadius.Value));
                    loiterRadius = (loiterRadius < 80 ? 80 : loiterRadius);

                    MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_REPOSITION, -1, 1, (float)loiterRadius, newLoiterYaw, (float)MainView.MavConnection.CurrentState.GuidedPositionLat, (float)MainView.MavConnection.CurrentState.GuidedPositionLon, float.NaN);
                    // The stored target is updated after the send whatever DoCommand returns; only
                    // an exception skips it.
                    MainView.MavConnection.CurrentState.SetTargetGlobalInt(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, MainView.MavConnection.CurrentState.GuidedPositionAlt, loiterRadius, newLoiterYaw);

                    // Give user feedback msg and change icons
                    if (float.IsNaN(newLoiterYaw))
                    {
                        // The infinity icon marks yaw off and the loiter icon marks a fixed yaw.
                        // The images are only assigned here; SwitchIcons below applies them.
                        MessageColorManager.AddMessage("Loiter yaw disabled", "GCS", "", "DockMessages");

                        ITB_ChangeLoiterYaw.resetImageBlack = Resources.infinity_black_23;
                        ITB_ChangeLoiterYaw.resetImageWhite = Resources.infinity_white_23;
                    }
                    else
                    {
                        MessageColorManager.AddMessage(string.Format("Loiter yaw: {0}", (int)newLoiterYaw), "GCS", "", "DockMessages");

                        ITB_ChangeLoiterYaw.resetImageBlack = Resources.loiter_b_23;
                        ITB_ChangeLoiterYaw.resetImageWhite = Resources.loiter_23;
                    }
                    // The button image is a control property, so it is set on the UI thread.
                    MainView.InvokeIfRequired(this, () => ITB_ChangeLoiterYaw.SwitchIcons(!MainView.isDayMode));
                }
                catch
                {
                    // Also reached when the radius box text cannot be parsed, before anything is
                    // sent.
                    MessageColorManager.AddMessage("Change loiter yaw command failed", "GCS", "", "DockMessages");
                }
            });
        }

        /// <summary>
        /// Sends the altitude typed in the altitude box, read as height above home in display
        /// units, through ChangeAltitude with the terrain check on.
        /// </summary>
        private void BTN_ChangeAltitude_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }
            // Only a negative AMSL altitude is refused here, whereas GoToLocationAction also
            // refuses zero.
            if (MainView.MavConnection.CurrentState.VehicleAltitudeAMSL < 0)
            {
                MessageColorManager.AddMessage("Unable to change altitude, home position altitude unknown.", "GCS", "", "DockMessages");
                return;
            }

            // Change altitude 
            string altitudeString = ITB_ChangeAltitude.Value;
            altitudeString = altitudeString.Replace(",", ".");
            // Commas become dots so either decimal mark parses under the invariant culture; other
            // text throws here.
            float newAlt = float.Parse(altitudeString, CultureInfo.InvariantCulture);

            ChangeAltitude(newAlt);
        }

        /// <summary>
        /// Raises the loiter altitude by one step from the vehicle's current height. In fixed-wing
        /// flight the step is the box's Increment, and a positive whole number typed while input is
        /// active replaces the stepped value. Other vehicles step by 1 display unit and ignore
        /// typed text. The terrain check is skipped in both cases.
        /// </summary>
        private void BTN_IncreaseAltitude_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            // Change altitude
            if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
            {
                // Example: a height of 100.4 display units with Increment 10 gives round(110.4) =
                // 110.
                int newVehicleAltitude = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAltitude) + ITB_ChangeAltitude.Increment);
                // Text that fails int parsing, or parses to 0 or less, leaves the stepped value in
                // place.
                if ((sender as InteractiveTextBox).IsInputActive)
                {
                    int tempNewAlt;
                    int.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tempNewAlt);
                    if (tempNewAlt > 0) newVehicleAltitude = tempNewAlt;
                }
                ChangeAltitude(newVehicleAltitude, false);
                // The box is set after the command is queued, so it shows the value just
                // requested.
                ITB_ChangeAltitude.Value = newVehicleAltitude.ToString();
            }
            else
            {
                int newVehicleAltitude = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAltitude) + 1f);
                ChangeAltitude(newVehicleAltitude, false);
                ITB_ChangeAltitude.Value = newVehicleAltitude.ToString();
            }
        }

        /// <summary>
        /// Lowers the loiter altitude by one step, mirroring the increase handler. In fixed-wing
        /// flight ChangeAltitude runs its terrain ring check (doCheckAltitude true), so a descent
        /// can raise the warning dialog. Other vehicles step down by 1 with no check.
        /// </summary>
        private void BTN_DecreaseAltitude_Click(object sender, EventArgs e)
        { 
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
            {
                int newVehicleAltitude = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAltitude) - ITB_ChangeAltitude.Increment);
                // A typed positive value is taken as the target itself, not subtracted, so with
                // input active both buttons send the same typed altitude.
                if ((sender as InteractiveTextBox).IsInputActive)
                {
                    int tempNewAlt;
                    int.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tempNewAlt);
                    if (tempNewAlt > 0) newVehicleAltitude = tempNewAlt;
                }
                ChangeAltitude(newVehicleAltitude, true);
                ITB_ChangeAltitude.Value = newVehicleAltitude.ToString();
            }
            else
            {
                int newVehicleAltitude = (int)Math.Round(MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAltitude) - 1f);
                ChangeAltitude(newVehicleAltitude, false);
                ITB_ChangeAltitude.Value = newVehicleAltitude.ToString();
            }
        }

        /// <summary>
        /// Changes only the loiter altitude. newAlt, a height above home in display units, is
        /// converted to autopilot units and then to AMSL. In fixed-wing flight the terrain ring
        /// check can optionally run. DO_REPOSITION is sent with NaN latitude and longitude, so the
        /// horizontal position is kept. The message and box label update at once, before the
        /// background send finishes.
        /// </summary>
        public void ChangeAltitude(float newAlt, bool doCheckAltitude = true)
        {
            // Convert to ardupilot unit
            newAlt = (float)MainView.UnitsConverter.AltitudeToApUnits(newAlt);
            // Keeps the height above home for the feedback message, since newAlt is shifted to
            // AMSL next.
            float newAltLog = newAlt;

            // Because the autopilot works with ABS altitude, correct the human input
            float vehicleAltitude = MainView.MavConnection.CurrentState.VehicleAltitude;
            float vehicleAltitudeAMSL = MainView.MavConnection.CurrentState.VehicleAltitudeAMSL;
            // Example: AMSL 280 at height 80 puts home at 200, so a requested 120 is sent as 320.
            float homeAltitudeAMSL = vehicleAltitudeAMSL - vehicleAltitude;
            newAlt += homeAltitudeAMSL;

            if (doCheckAltitude && MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.MAV_VTOL_STATE_FW)
            {
                // Tests the stored loiter circle (guided point and radius) at the new AMSL
                // altitude. Abort cancels before anything is sent.
                if (checkTerrainRadiusCollision(new PointLatLngAlt(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, newAlt), (int)MainView.MavConnection.CurrentState.GuidedPositionRadius, 50))
                {
                    ConfirmationDialog ConfirmLowAltitudeTarget = new ConfirmationDialog(L.GetResourceValue("WARNING!"), L.GetResourceValue("Dangerous altitude! Proceed anyway?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                    if (ConfirmLowAltitudeTarget.Result == DialogResult.Abort) return;
                }
            }

            // Change altitude and reset text fields
            Task.Run(() =>
            {
                try
                {
                    // A radius magnitude under 80 is sent as 80; a radius of 80 or more keeps its
                    // sign. Yaw is the stored guided yaw, so a NaN there leaves yaw to the
                    // vehicle.
                    MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_REPOSITION, -1, 1, (Math.Abs(MainView.MavConnection.CurrentState.GuidedPositionRadius) < 80d ? 80f : (float)MainView.MavConnection.CurrentState.GuidedPositionRadius), (float)MainView.MavConnection.CurrentState.GuidedPositionYaw, float.NaN, float.NaN, newAlt);
                    // The stored target takes the new altitude.
                    MainView.MavConnection.CurrentState.SetTargetGlobalInt(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, newAlt, (Math.Abs(MainView.MavConnection.CurrentState.GuidedPositionRadius) < 80d ? 80f : (float)MainView.MavConnection.CurrentState.GuidedPositionRadius), MainView.MavConnection.CurrentState.GuidedPositionYaw);

                    // Set special mode flags
                    MainView.isGuidedModeSet = true;
                    MainView.isGuidedModeSetTime = DateTime.Now;
                }
                catch
                {
                    MessageColorManager.AddMessage("Change altitude command failed", "GCS", "", "DockMessages");
                }
            });

            // Provide user response
            string newAltDisplay = ((int)MainView.UnitsConverter.AltitudeToDisplayUnits(newAltLog)).ToString("0.00") + "(" + MainView.UnitsConverter.GetAltitudeUnits + ")";
            // The value is cut to an int before "0.00" formatting, so it always ends in .00; e.g.
            // 120.7 shows as 120.00.
            MessageColorManager.AddMessage("Loiter altitude: " + newAltDisplay, "GCS", "", "DockMessages");
            // Resets the box label, and a null resource lookup becomes an empty string.
            ITB_ChangeAltitude.ActionText = L.GetResourceValue("Altitude") ?? "";
        }

        /// <summary>
        /// Reads the radius box (display units, comma or dot) and passes the value to
        /// ChangeLoiterRadius, which repeats the loiter-point check and does the rest.
        /// </summary>
        private void BTN_ChangeLoiterRadius_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            if (MainView.MavConnection.CurrentState.GuidedPositionLat == 0 || MainView.MavConnection.CurrentState.GuidedPositionLon == 0)
            {
                MessageColorManager.AddMessage("Unable to change loiter radius, loiter location is not set.", "GCS", "", "DockMessages");
                return;
            }

            string loiterRadiusString = ITB_ChangeLoiterRadius.Value;
            loiterRadiusString = loiterRadiusString.Replace(",", ".");
            float newLoiterRadius = float.Parse(loiterRadiusString, CultureInfo.InvariantCulture);

            ChangeLoiterRadius(newLoiterRadius);
        }

        /// <summary>
        /// Re-sends the stored loiter point with a new radius, keeping the altitude (NaN) and the
        /// stored yaw. The 80 floor is tested on the magnitude after conversion to autopilot units,
        /// so a negative radius of 80 or more passes with its sign. A terrain ring check at
        /// VehicleAltitudeAbs can stop the change through a confirmation dialog.
        /// </summary>
        private void ChangeLoiterRadius(float newRadius)
        {
            // Convert to ardupilot units
            newRadius = (float)MainView.UnitsConverter.DistanceToApUnits(newRadius);

            // Check inputs
            if (MainView.MavConnection.CurrentState.GuidedPositionLat == 0 || MainView.MavConnection.CurrentState.GuidedPositionLon == 0)
            {
                MessageColorManager.AddMessage("Unable to change loiter radius, loiter location is not set.", "GCS", "", "DockMessages");
                return;
            }

            if (Math.Abs(newRadius) < 80f)
            {
                MessageColorManager.AddMessage("Loiter radius is invalid.", "GCS", "", "DockMessages");
                return;
            }

            // Check terrain collision for vehicle's current position to the new position
            if (checkTerrainRadiusCollision(new PointLatLngAlt(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, MainView.MavConnection.CurrentState.VehicleAltitudeAbs), (int)newRadius, 50))
            {
                ConfirmationDialog ConfirmLowAltitudeTarget = new ConfirmationDialog(L.GetResourceValue("WARNING!"), L.GetResourceValue("Dangerous altitude on the new radius!\nProceed anyway?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                if (ConfirmLowAltitudeTarget.Result == DialogResult.Abort) return;
            }
            
            Task.Run(() =>
            {
                // Change loiter radius
                try
                {
                    // Only the radius changes. The stored target is updated after the send
                    // whatever DoCommand returns.
                    MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_REPOSITION, -1, 1, newRadius, (float)MainView.MavConnection.CurrentState.GuidedPositionYaw, (float)MainView.MavConnection.CurrentState.GuidedPositionLat, (float)MainView.MavConnection.CurrentState.GuidedPositionLon, float.NaN);
                    MainView.MavConnection.CurrentState.SetTargetGlobalInt(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, MainView.MavConnection.CurrentState.GuidedPositionAlt, newRadius, MainView.MavConnection.CurrentState.GuidedPositionYaw);

                    string newLoiterRadiusDisplay = MainView.UnitsConverter.DistanceToDisplayUnits(newRadius).ToString("0.00") + "(" + MainView.UnitsConverter.GetDistanceUnits + ")";
                    MessageColorManager.AddMessage("Loiter radius: " + newLoiterRadiusDisplay, "GCS", "", "DockMessages");
                    // The label change goes through InvokeIfRequired because this lambda runs on a
                    // worker thread.
                    MainView.InvokeIfRequired(this, () =>
                    {
                        ITB_ChangeLoiterRadius.ActionText = L.GetResourceValue("Radius") ?? "";
                    });
                }
                catch (Exception ex)
                {
                    MessageColorManager.AddMessage("Change loiter radius command failed", "GCS", "", "DockMessages");
                    // Unlike the other handlers here, this one also writes the exception text to
                    // the console.
                    Console.WriteLine("Change loiter radius exception: " + ex.ToString());
                }
            });
        }

        // ITB = InteractiveTextBox
        private void BTN_ChangeAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            // The typed speed is in display units; ChangeAirspeed converts it and checks its
            // range.
            string velocityString = ITB_ChangeAirspeed.Value;
            velocityString = velocityString.Replace(",", ".");
            float newVelocity = float.Parse(velocityString, CultureInfo.InvariantCulture);

            ChangeAirspeed(newVelocity);
        }
        /// <summary>
        /// Steps the mission airspeed up by the box's Increment from the vehicle's current
        /// airspeed. A positive number typed while input is active replaces the stepped value. The
        /// box then shows the value as "00.0" with a dot, e.g. 18.26 becomes "18.3" and 7 becomes
        /// "07.0".
        /// </summary>
        private void BTN_IncreaseAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            // Change airspeed
            float newSpeed = MainView.MavConnection.CurrentState.VehicleAirSpeed + ITB_ChangeAirspeed.Increment;
            if ((sender as InteractiveTextBox).IsInputActive)
            {
                float tempNewSpeed;
                float.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tempNewSpeed);
                if (tempNewSpeed > 0) newSpeed = tempNewSpeed;
            }

            ChangeAirspeed(newSpeed);
            // ToString uses the current culture, so a comma decimal mark is swapped for a dot to
            // match the parsers above.
            ITB_ChangeAirspeed.Value = newSpeed.ToString("00.0").Replace(',', '.');
        }
        /// <summary>
        /// Same as the increase handler, with the Increment subtracted. A typed positive value is
        /// taken as the speed itself.
        /// </summary>
        private void BTN_DecreaseAirspeed_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                MessageColorManager.AddMessage("Please connect first", "GCS", "", "DockMessages");
                return;
            }

            // Change airspeed
            float newSpeed = MainView.MavConnection.CurrentState.VehicleAirSpeed - ITB_ChangeAirspeed.Increment;
            if ((sender as InteractiveTextBox).IsInputActive)
            {
                float tempNewSpeed;
                float.TryParse((sender as InteractiveTextBox).Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tempNewSpeed);
                if (tempNewSpeed > 0) newSpeed = tempNewSpeed;
            }

            ChangeAirspeed(newSpeed);
            ITB_ChangeAirspeed.Value = newSpeed.ToString("00.0").Replace(',', '.');
        }

        /// <summary>
        /// Converts the speed to autopilot units, checks it against FW_AIRSPD_MIN and
        /// FW_AIRSPD_MAX, and sends DO_CHANGE_SPEED on a background task. The box's allowed range
        /// is set from the same two parameters, so the box and the check share one set of limits.
        /// </summary>
        private void ChangeAirspeed(float newAirspeed)
        {
            // Convert to ardupilot displayUnits
            newAirspeed = (float)MainView.UnitsConverter.SpeedToApUnits(newAirspeed);

            // Ensure new airspeed is a valid value 
            try
            {
                // If reading or casting either parameter throws, control passes to the catch and
                // its 10 to 40 window. A return inside the try ends the method without entering
                // the catch.
                InteractiveTextBox.Range newRange = new InteractiveTextBox.Range()
                {
                    minValue = (float)MainView.MavConnection.ParamList["FW_AIRSPD_MIN"],
                    maxValue = (float)MainView.MavConnection.ParamList["FW_AIRSPD_MAX"]
                };
                ITB_ChangeAirspeed.SetAllowedRange(new List<InteractiveTextBox.Range>() { newRange });
                if (newAirspeed < (float)MainView.MavConnection.ParamList["FW_AIRSPD_MIN"] || newAirspeed > (float)MainView.MavConnection.ParamList["FW_AIRSPD_MAX"])
                {
                    MessageColorManager.AddMessage("Mission airspeed is invalid.", "GCS", "", "DockMessages");
                    return;
                }
            }
            catch
            {
                if (newAirspeed < 10 || newAirspeed > 40) // General safe airspeed borders when limits are unknown
                {
                    MessageColorManager.AddMessage("Mission airspeed is invalid.", "GCS", "", "DockMessages");
                    return;
                }
            }
            
            Task.Run(() =>
            {
                // Change mission speed
                try
                {
                    // DO_CHANGE_SPEED's values are speed type 0 (airspeed), the speed itself, and
                    // throttle -1 (no change). The remaining four are unused.
                    MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_CHANGE_SPEED, 0, newAirspeed, -1, 0, 0, 0, 0);
                }
                catch
                {
                    MessageColorManager.AddMessage("Change mission airspeed command failed", "GCS", "", "DockMessages");
                }
            });

            // Feedback appears right away, converted back to display units, before the send
            // completes and even if it fails.
            string displayUnitsSpeed = MainView.UnitsConverter.SpeedToDisplayUnits(newAirspeed).ToString("0.00");
            MessageColorManager.AddMessage("Mission airspeed: " + displayUnitsSpeed + "(" + MainView.UnitsConverter.GetSpeedUnits + ")", "GCS", "", "DockMessages");
            ITB_ChangeAirspeed.ActionText = L.GetResourceValue("Speed") ?? "";
        }

        /// <summary>
        /// Each click changes the map by one zoom level.
        /// </summary>
        private void BTN_ZoomIn_Click(object sender, EventArgs e)
        {
            MainMap.Zoom++;
        }

        private void BTN_ZoomOut_Click(object sender, EventArgs e)
        {
            MainMap.Zoom--;
        }

        /// <summary>
        /// Shows or hides the quick-control boxes for the current arm state and flight mode. The
        /// work is marshalled to the UI thread with BeginInvoke, so any thread can call this.
        /// Airspeed is shown whenever the vehicle is armed and connected; altitude, radius and yaw
        /// appear only in "LOITER". _flightModeQuickControls holds the last mode applied.
        /// </summary>
        private void ToggleQuickControls(string flightMode)
        {
            this.BeginInvoke((MethodInvoker)(() =>
            {
                if (MainView.MavConnection.CurrentState.IsVehicleArmed
                    && MainView.GetInstance().IsConnected)
                {
                    // Visibility changes only on a mode change, which saves redrawing on every
                    // call. Disarming hides all controls and forgets the mode, so re-arming in the
                    // same mode shows them again.
                    if (_flightModeQuickControls != flightMode)
                    {
                        ITB_ChangeAirspeed.Visible = true;
                        ITB_ChangeAirspeed.ActionText = L.GetResourceValue("Speed") ?? "";

                        // Any mode other than exactly "LOITER" (the comparison is case-sensitive)
                        // hides the loiter boxes.
                        if (flightMode != "LOITER")  
                        {
                            ITB_ChangeAltitude.Visible = false;
                            ITB_ChangeLoiterRadius.Visible = false;
                            ITB_ChangeLoiterYaw.Visible = false;
                        }
                        else      
                        {
                            ITB_ChangeAltitude.Visible = true;
                            ITB_ChangeLoiterRadius.Visible = true;
                            ITB_ChangeLoiterYaw.Visible = true;
                        }
                        _flightModeQuickControls = flightMode;
                    }
                }
                else
                {
                    // Whenever the vehicle is disarmed or disconnected, every box is hidden
                    // regardless of mode.
                    ITB_ChangeAirspeed.Visible = false;
                    ITB_ChangeAltitude.Visible = false;
                    ITB_ChangeLoiterRadius.Visible = false;
                    ITB_ChangeLoiterYaw.Visible = false;
                    _flightModeQuickControls = "";
                }
            }));
        }
    }
}
