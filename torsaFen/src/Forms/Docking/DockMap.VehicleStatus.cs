/*
 * Keeps the map document in step with the connected vehicle: it wires the altitude, airspeed,
 * loiter radius and loiter yaw input boxes to their change handlers, and subscribes to mission and
 * connection events. It then rebuilds warnings, vehicle markers, the flight track, the loiter
 * target and the weather panel from MainView.MavConnection.CurrentState. The toggle methods hop
 * onto the UI thread with Invoke before touching controls. Shared fields such as flightModeState,
 * armingState, previousLocation and the _criticalMessage pair carry values between calls. The
 * marker enter and leave handlers drive waypoint and rally point selection through pickMarker.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using torsaFen.Forms.CustomControls;
using torsaFen.GDMap.GMapMarkers;
using torsaFen.GDMavlink;
using torsaFen.Maps;
using torsaFen.MissionStorage;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using MavLinkNet;
using Newtonsoft.Json;
using SpeechEngine;
using System;
using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkUI.Docking.DarkDocument
    {
        /// <summary>
        /// Routes each input box's main button, value change, increase and decrease events to the
        /// matching BTN_* click handlers. Some boxes send on a value change, others through
        /// separate increase and decrease handlers.
        /// </summary>
        void HookEventsToITB()
        {
            ITB_ChangeAltitude.OnMainButtonClicked += (sender, e) =>
            {
                // The main button preloads the box with the current guided relative altitude in
                // display units, cast to int. The cast truncates, so 123.9 shows as "123".
                ITB_ChangeAltitude.Value = ((int)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt)).ToString();
            };

            ITB_ChangeAltitude.OnValueChanged += (sender, e) => BTN_ChangeAltitude_Click(sender, e);

            ITB_ChangeAltitude.OnIncreaseClicked += (sender, e) =>
            {
                BTN_IncreaseAltitude_Click(sender, e);
            };
            ITB_ChangeAltitude.OnDecreaseClicked += (sender, e) =>
            {
                BTN_DecreaseAltitude_Click(sender, e);
            };

            ITB_ChangeAirspeed.OnMainButtonClicked += (sender, e) =>
            {
                // The airspeed is formatted with two decimals, and any comma is replaced with a
                // dot so the text uses a dot separator whatever the culture. For example 12,50
                // becomes "12.50".
                ITB_ChangeAirspeed.Value = MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAirSpeed).ToString("0.00").Replace(',', '.');
            };
            ITB_ChangeAirspeed.OnValueChanged += (sender, e) => BTN_ChangeAirspeed_Click(sender, e);
            ITB_ChangeAirspeed.OnIncreaseClicked += (sender, e) =>
            {
                BTN_IncreaseAirspeed_Click(sender, e);
            };
            ITB_ChangeAirspeed.OnDecreaseClicked += (sender, e) =>
            {
                BTN_DecreaseAirspeed_Click(sender, e);
            };

            ITB_ChangeLoiterRadius.OnMainButtonClicked += (sender, e) =>
            {
            };

            ITB_ChangeLoiterRadius.OnValueChanged += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);
            // For the loiter radius, increase and decrease go to the same handler as a typed
            // value, so every step sends the new radius at once.
            ITB_ChangeLoiterRadius.OnIncreaseClicked += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);
            ITB_ChangeLoiterRadius.OnDecreaseClicked += (sender, e) => BTN_ChangeLoiterRadius_Click(sender, e);

            // The main button can be raised off the UI thread, so the box is filled through Invoke
            // when InvokeRequired says so.
            ITB_ChangeLoiterYaw.OnMainButtonClicked += (sender, e) =>
            {
                if (ITB_ChangeLoiterYaw.InvokeRequired)
                    ITB_ChangeLoiterYaw.Invoke(new MethodInvoker(() => { SetLoiterYawValue(); }));
                else SetLoiterYawValue();
            };

            ITB_ChangeLoiterYaw.SuppressDefaultResetBehavior = true;

            // The reset button runs toggleLoiterYaw first. If the box then holds a real yaw rather
            // than "NaN", the radius minimum is enforced before the yaw is sent.
            ITB_ChangeLoiterYaw.BTN_ResetValue.Click += (sender, e) =>
            {
                toggleLoiterYaw();
                if (ITB_ChangeLoiterYaw.Value != "NaN")
                    eightShapeRadius();
                BTN_ChangeLoiterYaw_Click(sender, e);
            };

            ITB_ChangeLoiterYaw.OnValueChanged += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
            ITB_ChangeLoiterYaw.OnIncreaseClicked += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
            ITB_ChangeLoiterYaw.OnDecreaseClicked += (sender, e) => BTN_ChangeLoiterYaw_Click(sender, e);
            // NaN is the reset value, which the string check "NaN" above tests for after a reset.
            ITB_ChangeLoiterYaw.DefaultValue = float.NaN;
            ITB_ChangeLoiterYaw.UseResetFunction = true;
        }

        /// <summary>
        /// Raises the loiter radius to at least 160 on the UI thread and then fires the radius
        /// box's value-changed event. Through the handler hooked above, that sends the radius even
        /// when it was already large enough.
        /// </summary>
        void eightShapeRadius()
        {
            MainView.InvokeIfRequired(this, () =>
            {
                // Worked cases: "120" becomes "160" and "200" stays "200". A non-numeric value
                // makes int.Parse throw here.
                if (int.Parse(ITB_ChangeLoiterRadius.Value) < 160) ITB_ChangeLoiterRadius.Value = "160";
                ITB_ChangeLoiterRadius.TriggerValueChanged();
            });
        }

        /// <summary>
        /// Copies the current guided yaw into the yaw box, then applies the radius minimum.
        /// </summary>
        void SetLoiterYawValue()
        {
            double guidedYaw = MainView.MavConnection.CurrentState.GuidedPositionYaw;
            // A NaN guided yaw shows as "0". Otherwise Math.Round uses banker's rounding: 44.6
            // gives "45", 44.5 gives "44" and 45.5 gives "46".
            ITB_ChangeLoiterYaw.Value = double.IsNaN(guidedYaw) ? "0" : ((int)Math.Round(guidedYaw)).ToString();
            eightShapeRadius();
        }

        void HookEvents()
        {
            MainView.Mission.CollectionChanged += Mission_CollectionChanged;
            MainView.Mission.SelectedGeofenceChanged += Mission_SelectedGeofenceChanged;
            // The thread starts and the active-connection handler is added on connect, then both
            // are undone on disconnect. Connect and disconnect events must pair up, or the handler
            // is added more than once.
            MainView.Connected += (cs, ce) => { RunThread(); MainView.GetInstance().OnActiveConnectionChanged += DockMap_OnActiveConnectionChanged; };
            MainView.Disconnected += (cs, ce) => { StopThread(); MainView.GetInstance().OnActiveConnectionChanged -= DockMap_OnActiveConnectionChanged; };
        }

        /// <summary>
        /// On a switch to another vehicle, the cached flight mode and arming values are reset to ""
        /// and -1, and the map recentres on the new vehicle's position according to the follow
        /// mode.
        /// </summary>
        private void DockMap_OnActiveConnectionChanged(object sender, string e)
        {
            flightModeState = "";
            armingState = -1;
            followUAV(MainView.MavConnection.CurrentState.VehiclePosition);
        }

        /// <summary>
        /// Invoke blocks until the UI thread has refreshed the quick actions and controls for
        /// flightModeState. If it throws, the settings update and the spoken flight mode are
        /// skipped and only a log entry is written.
        /// </summary>
        void toggleFlightModeChanged()
        {
            try
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    ToggleQuickActions(flightModeState);
                    ToggleQuickControls(flightModeState);
                }));
                Settings.IsConnected = MainView.GetInstance().IsConnected;
                SpeechEngine.SpeechEngine.GetInstance().Say(MainView.MavConnection.CurrentState.VehicleFlightMode);
            }
            catch (Exception ex)
            {
                MainView.log.Error("Map toggle controls failed: " + ex.Message);
            }
        }

        void toggleArmingStateChanged()
        {
            // Only a positive armingState counts as armed, so the -1 reset value counts as
            // disarmed.
            bool isArmed = armingState > 0;
            try
            {
                // Map tools stay visible only while the vehicle is disarmed.
                this.Invoke(new MethodInvoker(() =>
                {
                    SetToolsModeVisibility(!isArmed);
                }));
            }
            catch (Exception ex)
            {
                MainView.log.Error("Map context menu failed: " + ex.Message);
            }
            try
            {
                // Arming clears the flown track and its route, so each flight draws a fresh trail.
                if (isArmed)
                {
                    this.GDMap.planetrack.Points.Clear();
                    this.GDMap.planeoverlay.Routes.Clear();
                }
            }
            catch { }
            try
            {
                // These quick controls use the live flight mode from the state rather than the
                // cached flightModeState.
                this.Invoke(new MethodInvoker(() =>
                {
                    ToggleQuickActions(MainView.MavConnection.CurrentState.VehicleFlightMode);
                    ToggleQuickControls(MainView.MavConnection.CurrentState.VehicleFlightMode);
                }));
            }
            catch (Exception ex)
            {
                MainView.log.Error("Map toggle controls failed: " + ex.Message);
            }
            try
            {
                // The right-click menu follows the live armed flag: flight actions while armed,
                // planning tools while disarmed. The inequality checks avoid reassigning the same
                // menu.
                if (MainView.MavConnection.CurrentState.IsVehicleArmed)
                {
                    if (MainMap.ContextMenuStrip != MapActionsMenu)
                        MainMap.ContextMenuStrip = MapActionsMenu;
                }
                else
                {
                    if (MainMap.ContextMenuStrip != MapPlanningToolsMenu)
                        MainMap.ContextMenuStrip = MapPlanningToolsMenu;
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error("Map context menu switch error: " + ex.Message);
            }

            // Each step above has its own try block, so the route is regenerated even when an
            // earlier step failed.
            GenerateFlightRoute();
        }

        /// <summary>
        /// Fetches a forecast for the map centre. It returns without changes when there is no
        /// network, the fetch fails, or there is no cloud description. The panel is shown and
        /// filled only when the description is non-empty.
        /// </summary>
        void UpdateWeather()
        {
            if (!MainView.isNetworkAvailable) return;
            if (!WF.GetForecast(MainMap.Position.Lat, MainMap.Position.Lng)) return;
            if (WF.CloudsType == null) return;
            if (WF.CloudsType.Length > 0)
            {
                WeatherPanel.Visible = true;
                // A cloud description not listed below falls back to the clear-sky icon.
                switch (WF.CloudsType)
                {
                    case "clear sky": WeatherIcon.Image = torsaFen.Properties.Resources.clear_sky; break;
                    case "few clouds": WeatherIcon.Image = torsaFen.Properties.Resources.few_clouds; break;
                    case "scattered clouds": WeatherIcon.Image = torsaFen.Properties.Resources.scattered_clouds; break;
                    case "broken clouds": WeatherIcon.Image = torsaFen.Properties.Resources.broken_clouds; break;
                    case "shower rain": WeatherIcon.Image = torsaFen.Properties.Resources.shower_rain; break;
                    case "rain": WeatherIcon.Image = torsaFen.Properties.Resources.rain; break;
                    case "thunderstorm": WeatherIcon.Image = torsaFen.Properties.Resources.thunderstorm; break;
                    case "snow": WeatherIcon.Image = torsaFen.Properties.Resources.snow; break;
                    case "mist": WeatherIcon.Image = torsaFen.Properties.Resources.mist; break;
                    default: WeatherIcon.Image = torsaFen.Properties.Resources.clear_sky; break;
                }

                // The wind bearing is mapped to a 45-degree compass sector centred on each label.
                // For example 90 gives "E" and 300 gives "NW"; bearings of 337.5 or more, or below
                // 22.5, keep the starting "N".
                string windDirection = "N";
                if ((WF.WindDirection >= 337.5f) && (WF.WindDirection < 22.5f))
                {
                    windDirection = "N";
                }
                else if ((WF.WindDirection >= 22.5f) && (WF.WindDirection < 67.5f))
                {
                    windDirection = "NE";
                }
                else if ((WF.WindDirection >= 67.5f) && (WF.WindDirection < 112.5f))
                {
                    windDirection = "E";
                }
                else if ((WF.WindDirection >= 112.5f) && (WF.WindDirection < 157.5f))
                {
                    windDirection = "SE";
                }
                else if ((WF.WindDirection >= 157.5f) && (WF.WindDirection < 202.5f))
                {
                    windDirection = "S";
                }
                else if ((WF.WindDirection >= 202.5f) && (WF.WindDirection < 247.5f))
                {
                    windDirection = "SW";
                }
                else if ((WF.WindDirection >= 247.5f) && (WF.WindDirection < 292.5f))
                {
                    windDirection = "W";
                }
                else if ((WF.WindDirection >= 292.5f) && (WF.WindDirection < 337.5f))
                {
                    windDirection = "NW";
                }

                // Temperature and wind speed are converted to display units and shown with one
                // decimal, with the unit names appended.
                WeatherInfoString1.Text = "Temp: " + MainView.UnitsConverter.TemperatureToDisplayUnits(WF.Temperature).ToString("0.0") + " " + MainView.UnitsConverter.GetTemperatureUnits;
                WeatherInfoString1.Text += "   ";
                WeatherInfoString1.Text += "Wind: " + windDirection + " " + MainView.UnitsConverter.SpeedToDisplayUnits(WF.WindSpeed).ToString("0.0") + " " + MainView.UnitsConverter.GetSpeedUnits;
            }
        }

        void resizeBottomInfoPanel()
        {
            // The labels of the top row follow one another as their texts grow.
            int x = 3;
            foreach (Control label in new Control[] { LBL_mission_distance, LBL_MissionDistance, LBL_amsl, LBL_AMSL, LBL_zoom, LBL_ZOOM })
            {
                // Each label starts at the previous label's right edge, starting 3 pixels from the
                // left.
                label.Left = x;
                x = label.Right;
            }
            // The panel only ever widens. If the last label ends at 250, the width becomes at
            // least 253, and a wider panel is left as it is.
            MapInfoPanel.Width = Math.Max(MapInfoPanel.Width, x + 3);
        }

        /// <summary>
        /// Reads the critical battery threshold as a percentage. The parameter is a fraction from 0
        /// to 1, so 0.15 becomes 15. A missing parameter or any exception keeps the value 10.
        /// </summary>
        ushort batCriticalTreshold { get
            {
                ushort treshold = 10;
                try { if (MainView.MavConnection.ParamList["BAT_CRIT_THR"] != null) treshold = (ushort)Math.Round(MainView.MavConnection.ParamList["BAT_CRIT_THR"].GetValue() * 100); } catch { } //Float value 0 - 1
                return treshold;
            }
        }
        /// <summary>
        /// Restarts the display timer only when the text differs from the current critical message.
        /// Repeating the same message does not extend its five seconds on screen.
        /// </summary>
        public void MessageCritical(string message)
        {
            if(message != _criticalMessage)
            {
                _criticalMessage = message;
                _criticalMessageTime = DateTime.Now;
            }
        }
        /// <summary>
        /// Rebuilds the warning list from scratch on each call. Checks run in a fixed order and
        /// each one pushes its own message. If telemetry is lost, all vehicle checks are skipped
        /// and only the telemetry message is shown. The overlay is hidden at the end if no message
        /// was pushed.
        /// </summary>
        void updateWarning()
        {
            MainMap.CleanWarningMessages();

            // connected overlay
            if (!MainView.GetInstance().IsConnected)
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("Not connected");
            }

            // TlogMode
            if (MainView.GetInstance().IsConnected && MainView.MavConnection.ConnectionName.ToUpper().Equals("TLOG_LOCAL"))
            {
                MainMap.ShowWarningOverlay = true;
                MainMap.PushWarningMessage("LOG REPLAY", Color.Green);
            }

            // Telemetry counts as lost when the seconds since the last packet exceed
            // MainView.TelemetryWarningTimeout, or when the value is NaN because nothing has
            // arrived yet.
            if (MainView.GetInstance().IsConnected && (MainView.MavConnection.CurrentState.telemetryLostSeconds > MainView.TelemetryWarningTimeout || Double.IsNaN(MainView.MavConnection.CurrentState.telemetryLostSeconds)))
            {
                MainMap.ShowWarningOverlay = true;
                if (Double.IsNaN(MainView.MavConnection.CurrentState.telemetryLostSeconds))
                {
                    // With no packet yet, the message waits until 5 seconds after connecting, so a
                    // fresh link is not flagged at once.
                    if ((DateTime.Now - MainView.MavConnection.CurrentState.connectedTime).TotalSeconds > 5)
                    {
                        MainMap.PushWarningMessage("No telemetry! Check connection. " + MainView.MavConnection.ConnectionStatus(), Color.Red);
                    }
                }
                else
                    MainMap.PushWarningMessage(string.Format("Telemetry lost:{0}s {1}", (int)MainView.MavConnection.CurrentState.telemetryLostSeconds, MainView.MavConnection.ConnectionStatus()), Color.Red);
            }
            else
            {
                // This return also skips the overlay-hiding step at the end of the method.
                if (MainView.MavConnection == null) return;
                // General user errors come first. Then critical for flight.

                if (!MainView.MavConnection.CurrentState.IsVehicleArmed && MainView.MavConnection.CurrentState.NextWaypoint != 1 && !MainView.Mission.SyncInProgress)
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage("Next waypoint is not equal 1", Color.Red);
                }

                // Manual FlightMode
                if (MainView.MavConnection.CurrentState.IsVehicleArmed && !(
                    MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION") ||
                    MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("LOITER") ||
                    MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("LAND") ||
                    MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN")))
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage("WARNING: MANUAL " + MainView.MavConnection.CurrentState.VehicleFlightMode + " MODE!", Color.Red);
                    SpeechEngine.SpeechEngine.GetInstance().Say("WARNING: MANUAL " + MainView.MavConnection.CurrentState.VehicleFlightMode + " MODE!");
                }

                // must be connected
                if (MainView.GetInstance().IsConnected)
                {
                    // A throttle of 98 or more raises the warning.
                    if (MainView.MavConnection.CurrentState.VehicleThrottle >= 98)
                    {
                        MainMap.ShowWarningOverlay = true;
                        MainMap.PushWarningMessage("Throttle overload!");
                    }
                }

                // GPS is flagged when there are 3 or fewer satellites, the fix is below 3D, or the
                // raw GPS data is invalid. The branches below then pick the message.
                if (MainView.GetInstance().IsConnected && ((MainView.MavConnection.CurrentState.VehicleGPS_Count <= 3 || MainView.MavConnection.CurrentState.GpsRawInt.FixType < GpsFixType.Fix3D) || !MainView.MavConnection.CurrentState.GpsRawInt.IsValid))
                {
                    MainMap.ShowWarningOverlay = true;
                    // Once set, isGpsOffForced stays true here, so later calls keep reporting "GPS
                    // OFF" while the GPS condition above still holds.
                    if (MAVConnection.isGpsOffForced || MainView.MavConnection.CurrentState.GpsRawInt.FixType == GpsFixType.NO_FIX)
                    {
                        MainMap.PushWarningMessage("GPS OFF!");
                        MAVConnection.GPSstatus = "GPS OFF";
                        MAVConnection.isGpsOffForced = true;
                    }
                    else if (MainView.MavConnection.CurrentState.GpsRawInt.FixType == GpsFixType.NO_GPS)
                    {
                        MainMap.PushWarningMessage("NO GPS DATA!");
                        MAVConnection.GPSstatus = "NO GPS";
                    }
                    else if (MainView.MavConnection.CurrentState.GpsRawInt.IsValid)
                    {
                        MainMap.PushWarningMessage("No GPS lock!");
                        MAVConnection.GPSstatus = "No GPS lock";
                    }
                    else
                    {
                        MainMap.PushWarningMessage("No GPS Data!");
                        MAVConnection.GPSstatus = "No GPS Data";
                    }
                }

                // check for battery remaining issues
                if (MainView.MavConnection.CurrentState.VehicleBatteryRemaining > 0 && MainView.MavConnection.CurrentState.VehicleBatteryRemaining < batCriticalTreshold)
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage("Battery power is critical low!", Color.Red);
                    SpeechEngine.SpeechEngine.GetInstance().Say("Battery power is critical low!");
                }

                // extreme terrain following
                if (MainView.MavConnection.CurrentState.VehicleAltitudeAGLExpected < 30 && MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.FW) //30m
                {
                    double agl = MainView.MavConnection.CurrentState.VehicleAltitudeAGLExpected;
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage(string.Format("WARNING! Low over terrain:{0}m", (int)agl));
                    SpeechEngine.SpeechEngine.GetInstance().Say(string.Format("Terrain! Pull up! {0} meter.", Math.Floor(agl)));
                }

                //  check temperature 
                if (MainView.MavConnection.CurrentState.PDBTemperature > 75 &&
                    MainView.MavConnection.CurrentState.VehicleVTOL_Status != MavVtolState.FW) //ignore airplanes
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage("PDB Temperature too high!", Color.Red);
                }


                // A critical message stays for 5 seconds after MessageCritical set it. After that
                // it is blanked, so the same text sent again counts as new and restarts the timer.
                if (DateTime.Now < _criticalMessageTime.AddSeconds(5))
                {
                    MainMap.ShowWarningOverlay = true;
                    MainMap.PushWarningMessage(_criticalMessage, Color.Red);
                }
                else
                {
                    _criticalMessage = "";
                }
            }

            // When no check pushed a message, the overlay is hidden.
            if (MainMap.GetWarningMessagesCount == 0 && MainMap.ShowWarningOverlay)  // no message
            {
                MainMap.ShowWarningOverlay = false;
            }
        }

        /// <summary>
        /// Keeps the vehicle in view according to FollowUAV. A position with a zero latitude or
        /// longitude is ignored.
        /// </summary>
        public void followUAV(PointLatLng current, int border = 50)
        {
            if (current.Lng == 0 || current.Lat == 0)
                return;
            switch (this.FollowUAV)
            {
                case Follow_UAV.NotFollow:
                    break;
                // The map is recentred only when the aircraft is more than 0.00005 degrees off the
                // map centre in either axis, so small jitter does not make it redraw.
                case Follow_UAV.UavInCenter:
                    // The map is recentred only when the aircraft is more than 0.00005 degrees
                    // off the map centre in either axis, so small jitter does not make it redraw.
                    if ((Math.Abs(current.Lat - MainMap.Position.Lat) > 0.00005) ||
                        (Math.Abs(current.Lng - MainMap.Position.Lng) > 0.00005))
                    {
                        MainMap.Position = current;
                    }
                    break;
                case Follow_UAV.FollowUav:
                    // Recentres only when the vehicle's screen point comes within border pixels of
                    // an edge. On an 800x600 map with border 50, x = 760 is past 750 and
                    // recentres, while x = 400, y = 300 does not.
                    var localPosition = MainMap.FromLatLngToLocal(current);
                    if (!(localPosition.X >= border && localPosition.X <= MainMap.Width - border &&
                        localPosition.Y >= border &&
                        localPosition.Y <= MainMap.Height - border))
                    {
                        MainMap.Position = current;
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the vehicle markers and rebuilds them on every call. It draws the home marker
        /// while armed, extends the track, places one marker per vehicle, applies follow mode and
        /// passes the telemetry wind to the map.
        /// </summary>
        void updatePlaneMarker()
        {
            this.GDMap.planeoverlay.Markers.Clear();

            if (MainView.MavConnection == null) return;
            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                try
                {
                    bool setFenceReturn = false;
                    // In RETURN mode, the home marker's last flag is set when the waypoint two
                    // before the next one is not DO_LAND_START. For example, next waypoint 5
                    // checks waypoint 3. At index 2 or below the flag stays false.
                    if (MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("RETURN"))
                    {
                        var index = MainView.MavConnection.CurrentState.NextWaypoint;
                        if (index > 2)
                        {
                            if (MainView.Mission.GetWaypoint(index - 2).Waypoint.id == (ushort)MAVLink.MAV_CMD.DO_LAND_START)
                                setFenceReturn = false;
                            else
                                setFenceReturn = true;

                        }
                    }
                    this.GDMap.planeoverlay.Markers.Add(new GMapMarkerWP(MainView.MavConnection.CurrentState.VehicleHomeLatLon, -1, "H", null, setFenceReturn));
                }
                catch (Exception ex)
                {
                    MainView.log.Error("DockMap: Update plane marker failed.", ex);
                }
            }

            currentLocation = MainView.MavConnection.CurrentState.VehiclePositionAlt;
            // A NaN previous position starts the track from the current position and clears the
            // route.
            if (Double.IsNaN(previousLocation.Lat) || Double.IsNaN(previousLocation.Lng))
            {
                previousLocation = currentLocation;
                this.GDMap.planeoverlay.Routes.Clear();
            }

            // A track point is added only after the vehicle has moved more than 25 from the last
            // recorded point. The track is capped at MAX_TRACK_POINTS by dropping the oldest
            // point.
            if (previousLocation.GetDistance(currentLocation) > 25)
            {
                this.GDMap.planeoverlay.Routes.Clear();
                lock (this.GDMap.planeoverlay.Routes)
                {
                    if (this.GDMap.planetrack.Points.Count >= MAX_TRACK_POINTS)
                        this.GDMap.planetrack.Points.RemoveAt(0);

                    // A zero latitude or longitude is not added to the track, but previousLocation
                    // still moves to it.
                    if (currentLocation.Lat != 0 && currentLocation.Lng != 0)
                        this.GDMap.planetrack.Points.Add(currentLocation);
                    this.GDMap.planeoverlay.Routes.Add(this.GDMap.planetrack);
                }
                previousLocation = currentLocation;
            }

            // When several connections are managed, one marker is drawn per vehicle. It is an
            // arrow when the connection is unknown or its VTOL state is undefined, and a plane
            // otherwise. The active connection's marker is flagged.
            if (MainView.MavManagerCapacity > 0)
            {
                foreach (var p in MainView.GetPlanesPositions())
                {
                    var con = MainView.GetConnectionByName(p.Item3);
                    var vtol = MavVtolState.UNDEFINED;
                    if (con != null)
                        vtol = con.CurrentState.VehicleVTOL_Status;
                    if (vtol == MavVtolState.UNDEFINED)
                        this.GDMap.planeoverlay.Markers.Add(new GMapMarkerArrow(p.Item1, p.Item2, 0, p.Item3.Equals(MainView.GetInstance().ActiveConnection), p.Item3, MainView.MavConnection.CurrentState.EstimatorPosAccuracy_Horiz));
                    else
                        this.GDMap.planeoverlay.Markers.Add(new GMapMarkerPlane(p.Item1, p.Item2, 0, p.Item3.Equals(MainView.GetInstance().ActiveConnection), p.Item3, MainView.MavConnection.CurrentState.EstimatorPosAccuracy_Horiz));
                }
            }
            else if(currentLocation.isValid())
            {
                if (MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.UNDEFINED)
                    this.GDMap.planeoverlay.Markers.Add(new GMapMarkerArrow(currentLocation, MainView.MavConnection.CurrentState.VehicleYaw, 0, true, ""));
                else
                    this.GDMap.planeoverlay.Markers.Add(new GMapMarkerPlane(currentLocation, MainView.MavConnection.CurrentState.VehicleYaw, 0, true, ""));
            }


            if (this.FollowUAV != Follow_UAV.NotFollow)
                followUAV(currentLocation);

            try
            {
                // A failure here is only logged, so the marker and track work above still stands.
                MainMap.WindDirection = MainView.MavConnection.CurrentState.WindDirection;
                MainMap.WindSpeedTelemetry = (float)MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.WindSpeed);
            }
            catch (Exception ex)
            {
                MainView.log.Error("DockMap: Wind direction update failed", ex);
            }
        }

        /// <summary>
        /// In LOITER mode, the guided-target marker is redrawn only when a new target arrived or
        /// forceRedraw is set. In any other mode the overlay is emptied.
        /// </summary>
        void updateLoiterMarker(bool forceRedraw = false)
        {
            if (MainView.MavConnection.CurrentState.VehicleFlightMode == "LOITER")
            {
                if (MainView.MavConnection.CurrentState.TargetGlobalIntUpdated || forceRedraw)
                {
                    this.GDMap.guidedoverlay.Markers.Clear();
                    // AGL is the guided altitude minus the SRTM terrain height at the target,
                    // floored. For example, 150.0 over 97.4 terrain gives 52.
                    int agl = (int)Math.Floor(MainView.MavConnection.CurrentState.GuidedPositionAlt - srtm.getAltitude(MainView.MavConnection.CurrentState.GuidedPositionLat, MainView.MavConnection.CurrentState.GuidedPositionLon, 16.0).alt);
                    // The loiter circle is drawn only in fixed-wing flight; otherwise the radius
                    // passed is 0.
                    this.GDMap.addGotoHereMarker(-1,
                                    MainView.MavConnection.CurrentState.GuidedPositionLon,
                                    MainView.MavConnection.CurrentState.GuidedPositionLat,
                                    MainView.MavConnection.CurrentState.VehicleVTOL_Status == MavVtolState.FW ? MainView.MavConnection.CurrentState.GuidedPositionRadius : 0,
                                    MainView.MavConnection.CurrentState.GuidedPositionYaw,
                                    string.Format("Altitude({0}): {1} \nAGL({2}): {3} \nRadius({4}): {5}",
                                    MainView.UnitsConverter.GetDistanceUnits, (int)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRelativeAlt),
                                    MainView.UnitsConverter.GetDistanceUnits, (int)MainView.UnitsConverter.AltitudeToDisplayUnits(agl),
                                    MainView.UnitsConverter.GetDistanceUnits, (int)MainView.UnitsConverter.DistanceToDisplayUnits(MainView.MavConnection.CurrentState.GuidedPositionRadius)));
                }
            }
            else
            {
                if (this.GDMap.guidedoverlay.Markers.Count > 0)
                    this.GDMap.guidedoverlay.Markers.Clear();
            }
        }

        /// <summary>
        /// Resolves the hovered marker to a selection index and returns it. It returns -1 while
        /// dragging, for temporary grid markers, for fence markers while armed, and for marker
        /// types it does not handle.
        /// </summary>
        int pickMarker(GMapMarker item)
        {
            if (this.GDMap.isMouseDraging)
                return -1;

            else if (item is GMapMarkerRect)
            {
                if (item.Tag != null && item.Tag.ToString().Contains("temp_grid"))
                    return -1;

                GMapMarkerRect rc = item as GMapMarkerRect;
                if (MainView.MavConnection != null)
                    if (MainView.MavConnection.CurrentState.IsVehicleArmed && (rc.InnerMarker is GMapMarkerFenceCircle || rc.InnerMarker is GMapMarkerFence))
                        return -1;

                int selected = -1;

                if (item.Tag != null)
                {
                    // find command in waypoint
                    if(rc.InnerMarker != null)
                        if (int.TryParse(rc.InnerMarker.Tag.ToString(), out selected))
                        {
                            if (rc.InnerMarker is GMapMarkerRallyPoint)
                            {
                                this.GDMap.SelectedRallyPoint = selected;
                                MainView.Mission.SelectedRallyWaypoint = this.GDMap.SelectedRallyPoint;
                            }
                            else
                            {
                                this.GDMap.SelectedPoint = selected;
                                MainView.Mission.SelectedWaypoint = MainView.Mission.GetWaypointIndexByTag(this.GDMap.SelectedPoint);
                            }
                        }

                }
                // The rectangle is kept as current even when no index was parsed.
                this.GDMap.CurrentRectMarker = rc;

                return selected;
            }
            else if (item is GMapMarkerCommand)
            {
                int selected;
                if (int.TryParse(item.Tag.ToString(), out selected))
                    this.GDMap.SelectedPoint = selected;
                return selected;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Hovering selects only while no mouse button is down, so a drag keeps the marker it
        /// started on.
        /// </summary>
        void onMarkerEnter(GMapMarker item)
        {
            if (!this.GDMap.isMouseDown)
            {
                pickMarker(item);
            }
        }

        /// <summary>
        /// Leaving a marker clears the rectangle and point selection, but not while a button is
        /// held.
        /// </summary>
        void onMarkerLeave(GMapMarker item)
        {
            if (!this.GDMap.isMouseDown)
            {
                if (item is GMapMarkerRect)
                {
                    this.GDMap.CurrentRectMarker = null;
                }
                this.GDMap.SelectedPoint = -1;
                this.GDMap.SelectedPointReset();
            }
        }
    }
}
