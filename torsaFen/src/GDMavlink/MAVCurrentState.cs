/*
 * Holds the last known vehicle state decoded from MAVLink and raises link and state events.
 * UpdateFromMessage converts each message's raw fields to SI units, stores them and marks the link
 * alive. UpdateCurrentState runs on every pass of the connection loop and watches how long the
 * link has been silent. Arming, VTOL changes and telemetry loss or recovery are handed to an
 * EventChain as closures instead of being invoked inline. ResetInternals clears link timing;
 * ResetState restores every settable property from a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using MavLinkNet;
using Utilities;

namespace torsaFen.GDMavlink
{
    /// <summary>
    /// The vehicle's state as last reported over MAVLink (SI units: m, m/s, degrees, °C). Filled by
    /// UpdateFromMessage on the link's reader thread; every getter works on a fresh object. The
    /// properties with a DisplayText attribute are the ones the telemetry modules can show.
    /// </summary>
    public class MAVCurrentState
    {
        /// <summary>
        /// Carries how long the link was silent, in whole seconds, when telemetry came back.
        /// </summary>
        public class TelemetryRecoverEventArgs : EventArgs
        {
            public int TelemetryLostSeconds { get; }

            public TelemetryRecoverEventArgs(int telemetryLostSeconds)
            {
                TelemetryLostSeconds = telemetryLostSeconds;
            }
        }

        public class GpsInfo
        {
            /// <summary> True once the vehicle has reported this receiver. </summary>
            public bool IsValid { get; set; }
            public GpsFixType FixType { get; set; } = GpsFixType.NoGps;
        }

        public class SysStatusInfo
        {
            /// <summary> True until the first SYS_STATUS. </summary>
            public bool IsEmpty { get; set; } = true;
        }

        public class EstimatorInfo
        {
            /// <summary>
            /// Set once an ESTIMATOR_STATUS has arrived; Flags carries no meaning while it is
            /// false.
            /// </summary>
            public bool IsValid { get; set; }
            /// <summary> ESTIMATOR_STATUS flags (bit 1 horizontal velocity, ... bit 10 GPS glitch). </summary>
            public ushort Flags { get; set; }
        }

        public class ActuatorControls
        {
            /// <summary> Normalised control outputs of the fixed-wing group (-1..1). </summary>
            public float[] Controls { get; set; } = new float[8];
        }

        /// <summary> The guided (loiter) target: position AMSL, loiter radius and yaw (NaN = none). </summary>
        public class TargetGlobalInt
        {
            public double Lat { get; set; }
            public double Lon { get; set; }
            public double Alt { get; set; }
            public double Radius { get; set; }
            public float Yaw { get; set; } = float.NaN;
        }

        /// <summary> PX4 flight modes by name: custom_mode = main mode &lt;&lt; 16 | sub mode &lt;&lt; 24. </summary>
        public static readonly Dictionary<string, uint> FlightModes = new Dictionary<string, uint>
        {
            { "MANUAL", 1u << 16 }, { "ALTCTL", 2u << 16 }, { "POSCTL", 3u << 16 }, { "ACRO", 5u << 16 },
            { "OFFBOARD", 6u << 16 }, { "STABILIZED", 7u << 16 }, { "RATTITUDE", 8u << 16 },
            { "READY", 4u << 16 | 1u << 24 }, { "TAKEOFF", 4u << 16 | 2u << 24 }, { "LOITER", 4u << 16 | 3u << 24 },
            { "MISSION", 4u << 16 | 4u << 24 }, { "RETURN", 4u << 16 | 5u << 24 }, { "LAND", 4u << 16 | 6u << 24 },
            { "FOLLOWME", 4u << 16 | 8u << 24 }, { "PRECLAND", 4u << 16 | 9u << 24 },
            { "VTOL_TAKEOFF", 4u << 16 | 10u << 24 }
        };

        /// <summary>
        /// OnTelemetryLost is raised once per silence. OnTelemetryRecover is raised with
        /// TelemetryRecoverEventArgs on the first message after that silence.
        /// </summary>
        public event EventHandler OnTelemetryLost;
        public event EventHandler OnTelemetryRecover;
        /// <summary>
        /// Both events are raised only on a change, carrying the new armed flag or the new VTOL
        /// state.
        /// </summary>
        public event EventHandler<bool> OnArmingStateChanged;
        public event EventHandler<MavVtolState> OnVtolStatusChanged;

        /// <summary>
        /// Every event is posted here as a closure after the state it reports has been stored,
        /// rather than being invoked directly by the update methods.
        /// </summary>
        private readonly EventChain events = new EventChain();
        /// <summary>
        /// MinValue marks "no packet yet", which makes telemetryLostSeconds NaN.
        /// </summary>
        private DateTime lastPacketTime = DateTime.MinValue;
        /// <summary>
        /// Limits OnTelemetryLost to one raise per silence; UpdateFromMessage clears it.
        /// </summary>
        private bool telemetryLost;
        /// <summary>
        /// Set at the arming transition. flightTime holds the last armed span once the vehicle
        /// disarms.
        /// </summary>
        private DateTime armedTime;
        private TimeSpan flightTime;
        /// <summary>
        /// False until the first GLOBAL_POSITION_INT. It guards VehiclePositionAlt and the terrain
        /// lookup.
        /// </summary>
        private bool hasPosition;
        /// <summary>
        /// Set by SetTargetGlobalInt and cleared by reading TargetGlobalIntUpdated.
        /// </summary>
        private bool targetUpdated;

        #region Link
        /// <summary>
        /// Restarted by ResetInternals, and by ResetState through its reflection copy.
        /// </summary>
        public DateTime connectedTime { get; private set; } = DateTime.Now;

        /// <summary> Seconds since the last packet; NaN before the first one. </summary>
        public double telemetryLostSeconds => lastPacketTime == DateTime.MinValue ? double.NaN : (DateTime.Now - lastPacketTime).TotalSeconds;

        [DisplayText("Radio RSSI", Decimals = 0)]
        public int Radio_RSSI { get; set; }
        [DisplayText("Radio RSSI (remote)", Decimals = 0)]
        public int Radio_RemRSSI { get; set; }
        [DisplayText("LTE RSSI", Decimals = 0)]
        public int LTE_RSSI { get; set; }
        [DisplayText("LTE RSSI (remote)", Decimals = 0)]
        public int LTE_RemRSSI { get; set; }
        #endregion

        #region Status
        /// <summary>
        /// Changed only by HEARTBEAT, when the SAFETY_ARMED flag differs from the stored value.
        /// </summary>
        public bool IsVehicleArmed { get; private set; }

        [DisplayText("Flight mode")]
        public string VehicleFlightMode { get; private set; } = "";

        public MavVtolState VehicleVTOL_Status { get; private set; } = MavVtolState.UNDEFINED;

        [DisplayText("Flight time")]
        public string timeInAirHMS
        {
            get
            {
                // While armed the clock runs from armedTime; after disarming it freezes at the
                // last flight's length. Hours are not wrapped: 3725 s shows 01:02:05 and 26 h
                // shows 26:00:00.
                TimeSpan t = IsVehicleArmed ? DateTime.Now - armedTime : flightTime;
                return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
            }
        }

        /// <summary>
        /// Replaced by each SYS_STATUS. sensors_enabled and sensors_health are rebuilt from the
        /// bitmasks of the same message.
        /// </summary>
        public SysStatusInfo SysStatus { get; private set; } = new SysStatusInfo();
        public MAVLinkSensors sensors_enabled { get; private set; } = new MAVLinkSensors();
        public MAVLinkSensors sensors_health { get; private set; } = new MAVLinkSensors();
        public EstimatorInfo EstimatorStatus { get; private set; } = new EstimatorInfo();

        /// <summary>
        /// NaN until the first ESTIMATOR_STATUS arrives.
        /// </summary>
        [DisplayText("Position accuracy", MeasurementType = MeasurementType.Distance, TresholdMax = 10)]
        public float EstimatorPosAccuracy_Horiz { get; private set; } = float.NaN;

        /// <summary>
        /// Updated only from control group 0 of ACTUATOR_CONTROL_TARGET.
        /// </summary>
        public ActuatorControls ActuatorControlTargetFW { get; private set; } = new ActuatorControls();
        #endregion

        #region Attitude and speed
        [DisplayText("Roll (deg)", Decimals = 1)]
        public float VehicleRoll { get; private set; }
        [DisplayText("Pitch (deg)", Decimals = 1)]
        public float VehiclePitch { get; private set; }
        /// <summary>
        /// Wrapped to 0..360 by the ATTITUDE handler.
        /// </summary>
        [DisplayText("Heading (deg)", Decimals = 0)]
        public float VehicleYaw { get; private set; }

        [DisplayText("Airspeed", MeasurementType = MeasurementType.Speed, Decimals = 1)]
        public float VehicleAirSpeed { get; private set; }
        [DisplayText("Ground speed", MeasurementType = MeasurementType.Speed, Decimals = 1)]
        public float VehicleGroundSpeed { get; private set; }
        [DisplayText("Climb rate", MeasurementType = MeasurementType.Speed, Decimals = 1)]
        public float climbrate { get; private set; }
        [DisplayText("Throttle (%)", Decimals = 0, TresholdMax = 98)]
        public float VehicleThrottle { get; private set; }
        /// <summary>
        /// Current airspeed plus the speed error from NAV_CONTROLLER_OUTPUT.
        /// </summary>
        [DisplayText("Target airspeed", MeasurementType = MeasurementType.Speed, Decimals = 1)]
        public float NavTargetAirspeed { get; private set; }
        #endregion

        #region Position and altitude
        [DisplayText("Latitude", Decimals = 7)]
        public double VehicleLatitude { get; private set; }
        [DisplayText("Longitude", Decimals = 7)]
        public double VehicleLongitude { get; private set; }

        /// <summary>
        /// Built on each read. It gives (0, 0) before the first position, unlike
        /// VehiclePositionAlt, which gives NaN.
        /// </summary>
        public PointLatLng VehiclePosition => new PointLatLng(VehicleLatitude, VehicleLongitude);

        /// <summary> Position with altitude AMSL; not valid (NaN) before the first position. </summary>
        public PointLatLngAlt VehiclePositionAlt => hasPosition
            ? new PointLatLngAlt(VehicleLatitude, VehicleLongitude, VehicleAltitudeAMSL)
            : new PointLatLngAlt(double.NaN, double.NaN);

        /// <summary> Altitude above home. </summary>
        [DisplayText("Altitude", MeasurementType = MeasurementType.Altitude, Decimals = 1)]
        public float VehicleAltitude { get; private set; }
        /// <summary>
        /// Comes from GLOBAL_POSITION_INT in metres. VehicleAltitudeAbs below comes from VFR_HUD
        /// instead.
        /// </summary>
        [DisplayText("Altitude AMSL", MeasurementType = MeasurementType.Altitude, Decimals = 1)]
        public float VehicleAltitudeAMSL { get; private set; }
        /// <summary> Altitude AMSL as the HUD reports it. </summary>
        public float VehicleAltitudeAbs { get; private set; }
        /// <summary>
        /// Altitude above home plus the altitude error from NAV_CONTROLLER_OUTPUT.
        /// </summary>
        [DisplayText("Target altitude", MeasurementType = MeasurementType.Altitude, Decimals = 1)]
        public float NavTargetAltitude { get; private set; }
        /// <summary>
        /// DISTANCE_SENSOR current_distance, converted from centimetres to metres.
        /// </summary>
        [DisplayText("Distance sensor", MeasurementType = MeasurementType.Altitude, Decimals = 1)]
        public float dist_sensor { get; private set; }

        /// <summary> Height above the terrain under the vehicle (terrain from srtm; above home when unknown). </summary>
        public double VehicleAltitudeAGLExpected
        {
            get
            {
                // Without a position there is no point to look up terrain for, so altitude above
                // home is returned.
                if (!hasPosition)
                    return VehicleAltitude;
                // Any exception from the lookup, and an Invalid answer, both fall back to altitude
                // above home. Example: 450 m AMSL over terrain at 380 m gives 70 m.
                try
                {
                    var terrain = srtm.getAltitude(VehicleLatitude, VehicleLongitude);
                    if (terrain != srtm.altresponce.Invalid)
                        return VehicleAltitudeAMSL - terrain.alt;
                }
                catch (Exception) { }
                return VehicleAltitude;
            }
        }

        /// <summary>
        /// Set from HOME_POSITION. VehicleHomeAltitude is AMSL in metres and is used to convert
        /// relative guided altitudes.
        /// </summary>
        public PointLatLng VehicleHomeLatLon { get; private set; }
        public double VehicleHomeAltitude { get; private set; }

        /// <summary>
        /// Summed only while armed, one GLOBAL_POSITION_INT step at a time; cleared by ResetState.
        /// </summary>
        [DisplayText("Distance traveled", MeasurementType = MeasurementType.Distance, Decimals = 0)]
        public float distTraveled { get; set; }
        #endregion

        #region GPS
        /// <summary>
        /// Each GPS message replaces the object with IsValid true and the reported fix type.
        /// </summary>
        public GpsInfo GpsRawInt { get; private set; } = new GpsInfo();
        public GpsInfo Gps2Raw { get; private set; } = new GpsInfo();
        [DisplayText("GPS satellites", Decimals = 0, TresholdMin = 6)]
        public int VehicleGPS_Count { get; private set; }
        [DisplayText("GPS2 satellites", Decimals = 0)]
        public int VehicleGPS2_Count { get; private set; }
        #endregion

        #region Battery
        [DisplayText("Battery Voltage (V)", Decimals = 2)]
        public float VehicleBateryVoltage { get; private set; }
        [DisplayText("Battery Current (A)", Decimals = 1)]
        public float VehicleBatteryCurrent { get; private set; }
        /// <summary> Percent; -1 when the vehicle does not know. </summary>
        [DisplayText("Battery Remaining (%)", Decimals = 0, TresholdMin = 20)]
        public int VehicleBatteryRemaining { get; private set; }
        [DisplayText("Battery Used (mAh)", Decimals = 0)]
        public int VehicleBatteryConsumed { get; private set; }
        /// <summary> "H:MM", empty when unknown. </summary>
        [DisplayText("Battery Remaining (H:M)")]
        public string VehicleBatteryTimeRemaining { get; private set; } = "";
        /// <summary>
        /// NaN until a BATTERY_STATUS reports a temperature other than short.MaxValue.
        /// </summary>
        [DisplayText("PDB Temperature", MeasurementType = MeasurementType.Temperature, Decimals = 1, TresholdMax = 75)]
        public float PDBTemperature { get; private set; } = float.NaN;
        #endregion

        #region Mission and guided target
        /// <summary> Number (1-based) of the mission item the vehicle heads for. </summary>
        [DisplayText("Next Waypoint", Decimals = 0)]
        public int NextWaypoint { get; private set; }
        [DisplayText("Mission time left (s)", Decimals = 0)]
        public int missionTimeLeft { get; set; }

        /// <summary>
        /// Replaced whole by SetTargetGlobalInt; the Guided getters below read through it.
        /// </summary>
        public TargetGlobalInt PositionTargetGlobalInt { get; private set; } = new TargetGlobalInt();
        public double GuidedPositionLat => PositionTargetGlobalInt.Lat;
        public double GuidedPositionLon => PositionTargetGlobalInt.Lon;
        public double GuidedPositionAlt => PositionTargetGlobalInt.Alt;
        /// <summary>
        /// Converts the AMSL target to height above home: a 520 m target with home at 480 m gives
        /// 40 m.
        /// </summary>
        public double GuidedPositionRelativeAlt => PositionTargetGlobalInt.Alt - VehicleHomeAltitude;
        public double GuidedPositionRadius => PositionTargetGlobalInt.Radius;
        public double GuidedPositionYaw => PositionTargetGlobalInt.Yaw;

        /// <summary> True once after the guided target changed (reading clears it). </summary>
        public bool TargetGlobalIntUpdated
        {
            get
            {
                bool updated = targetUpdated;
                targetUpdated = false;
                return updated;
            }
        }

        /// <summary> Guided target as commanded; a NaN altitude keeps the one known. </summary>
        public void SetTargetGlobalInt(double lat, double lon, double alt, double radius, double yaw)
        {
            // With a NaN altitude, the previous target altitude is kept. If that is 0 (never set),
            // the vehicle's AMSL altitude is used instead. Example: previous 0 and vehicle at 455
            // m give a 455 m target.
            PositionTargetGlobalInt = new TargetGlobalInt
            {
                Lat = lat,
                Lon = lon,
                Alt = double.IsNaN(alt) ? (PositionTargetGlobalInt.Alt != 0 ? PositionTargetGlobalInt.Alt : VehicleAltitudeAMSL) : alt,
                Radius = radius,
                Yaw = (float)yaw
            };
            // Raised both for commanded targets and for changed ones reported by
            // POSITION_TARGET_GLOBAL_INT.
            targetUpdated = true;
        }
        #endregion

        #region Wind
        /// <summary> Direction the wind blows from, degrees. </summary>
        [DisplayText("Wind direction (deg)", Decimals = 0)]
        public float WindDirection { get; private set; }
        [DisplayText("Wind speed", MeasurementType = MeasurementType.Speed, Decimals = 1)]
        public float WindSpeed { get; private set; }
        #endregion

        /// <summary> Forgets the link timing (before opening and after closing a link). </summary>
        public void ResetInternals()
        {
            // MinValue makes telemetryLostSeconds NaN again, so no loss is flagged until the new
            // link has delivered a packet.
            lastPacketTime = DateTime.MinValue;
            telemetryLost = false;
            connectedTime = DateTime.Now;
        }

        /// <summary> Puts every vehicle value back to its start value. </summary>
        public void ResetState()
        {
            // Copies the start value of every property that has a setter, private ones included,
            // from a new instance. Getter-only properties are skipped, the private fields are
            // reset by hand below, and link timing is left to ResetInternals.
            var fresh = new MAVCurrentState();
            foreach (var p in typeof(MAVCurrentState).GetProperties().Where(p => p.GetSetMethod(true) != null))
                p.SetValue(this, p.GetValue(fresh, null), null);
            armedTime = DateTime.MinValue;
            flightTime = TimeSpan.Zero;
            hasPosition = false;
            targetUpdated = false;
        }

        /// <summary>
        /// Called by the connection loop on every pass: raises OnTelemetryLost once the link has been
        /// silent for MainView.TelemetryWarningTimeout seconds and keeps the link counters. The short
        /// pause keeps the loop from spinning while no data waits.
        /// </summary>
        public void UpdateCurrentState(bool updateLinkStatistics, MAVLinkInterface mavInterface, MAVLinkInterface.MAVState mav)
        {
            System.Threading.Thread.Sleep(5);
            if (updateLinkStatistics)
                mavInterface?.UpdateStatistics();
            // NaN before the first packet compares false, so a link that never delivered data
            // raises no loss event. Example: with a timeout of 5 and 6.2 s of silence the event
            // fires once. Later passes skip it until a message clears telemetryLost.
            if (!telemetryLost && telemetryLostSeconds > MainView.TelemetryWarningTimeout)
            {
                telemetryLost = true;
                events.Post(() => OnTelemetryLost?.Invoke(this, EventArgs.Empty));
            }
        }

        /// <summary> Takes over the values of one message from the vehicle. </summary>
        public void UpdateFromMessage(MAVLink.MAVLinkMessage message)
        {
            // Recovery is detected on the first message after a loss. The gap is measured before
            // lastPacketTime is refreshed, so 12.7 s of silence reports 12. The args are built
            // outside the closure so they hold that value.
            if (telemetryLost)
            {
                telemetryLost = false;
                var args = new TelemetryRecoverEventArgs((int)telemetryLostSeconds);
                events.Post(() => OnTelemetryRecover?.Invoke(this, args));
            }
            lastPacketTime = DateTime.Now;

            // Message ids not listed change no values but still count as link activity.
            switch ((MAVLink.MAVLINK_MSG_ID)message.msgid)
            {
                case MAVLink.MAVLINK_MSG_ID.HEARTBEAT:
                    {
                        var hb = message.ToStructure<MAVLink.mavlink_heartbeat_t>();
                        // The mode name is refreshed on every heartbeat; ModeName does the
                        // decoding.
                        VehicleFlightMode = ModeName(hb.custom_mode);
                        bool armed = (hb.base_mode & (byte)MAVLink.MAV_MODE_FLAG.SAFETY_ARMED) != 0;
                        // Only transitions matter. Arming starts the flight clock, disarming
                        // freezes flightTime at the armed span, and one OnArmingStateChanged is
                        // posted either way.
                        if (armed != IsVehicleArmed)
                        {
                            IsVehicleArmed = armed;
                            if (armed)
                                armedTime = DateTime.Now;
                            else
                                flightTime = DateTime.Now - armedTime;
                            events.Post(() => OnArmingStateChanged?.Invoke(this, armed));
                        }
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.SYS_STATUS:
                    {
                        var s = message.ToStructure<MAVLink.mavlink_sys_status_t>();
                        // A new object is created rather than the old one changed, so readers
                        // holding the previous SysStatusInfo are unaffected.
                        SysStatus = new SysStatusInfo { IsEmpty = false };
                        sensors_enabled = new MAVLinkSensors(s.onboard_control_sensors_enabled);
                        sensors_health = new MAVLinkSensors(s.onboard_control_sensors_health);
                        // ushort.MaxValue and -1 mean "not known" and leave the last value.
                        // Otherwise millivolts and 10 mA units are scaled: 12600 gives 12.6 V and
                        // 1530 gives 15.3 A.
                        if (s.voltage_battery != ushort.MaxValue)
                            VehicleBateryVoltage = s.voltage_battery / 1000f;
                        if (s.current_battery != -1)
                            VehicleBatteryCurrent = s.current_battery / 100f;
                        // Copied as is, including -1 for unknown.
                        VehicleBatteryRemaining = s.battery_remaining;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.BATTERY_STATUS:
                    {
                        var b = message.ToStructure<MAVLink.mavlink_battery_status_t>();
                        // A negative consumption means unknown and keeps the previous value.
                        if (b.current_consumed >= 0)
                            VehicleBatteryConsumed = b.current_consumed;
                        // Centidegrees: 4250 gives 42.5 °C.
                        if (b.temperature != short.MaxValue)
                            PDBTemperature = b.temperature / 100f;
                        // Seconds are shown as hours and minutes, dropping the seconds: 5400 gives
                        // "1:30" and 59 gives "0:00". Zero or negative clears the text.
                        VehicleBatteryTimeRemaining = b.time_remaining > 0
                            ? string.Format("{0}:{1:00}", b.time_remaining / 3600, b.time_remaining / 60 % 60) : "";
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.ATTITUDE:
                    {
                        var a = message.ToStructure<MAVLink.mavlink_attitude_t>();
                        // Radians to degrees. Yaw is shifted by 360 and wrapped, so -π/2 becomes
                        // 270.
                        VehicleRoll = (float)(a.roll * 180 / Math.PI);
                        VehiclePitch = (float)(a.pitch * 180 / Math.PI);
                        VehicleYaw = (float)((a.yaw * 180 / Math.PI + 360) % 360);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.VFR_HUD:
                    {
                        var h = message.ToStructure<MAVLink.mavlink_vfr_hud_t>();
                        VehicleAirSpeed = h.airspeed;
                        VehicleGroundSpeed = h.groundspeed;
                        // The VFR_HUD altitude is stored apart from the GLOBAL_POSITION_INT
                        // altitudes.
                        VehicleAltitudeAbs = h.alt;
                        climbrate = h.climb;
                        VehicleThrottle = h.throttle;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.GLOBAL_POSITION_INT:
                    {
                        var g = message.ToStructure<MAVLink.mavlink_global_position_int_t>();
                        // The previous fix is read before the fields change. Until the first fix
                        // after a reset it is the NaN point.
                        var previous = VehiclePositionAlt;
                        // Degrees × 1e7 and millimetres: 473977418 gives 47.3977418° and 488500
                        // gives 488.5 m.
                        VehicleLatitude = g.lat / 1e7;
                        VehicleLongitude = g.lon / 1e7;
                        VehicleAltitudeAMSL = g.alt / 1000f;
                        VehicleAltitude = g.relative_alt / 1000f;
                        hasPosition = true;
                        // Distance grows only while armed and only when the previous fix is valid.
                        if (IsVehicleArmed && previous.isValid())
                            distTraveled += (float)previous.GetDistance(VehiclePositionAlt);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.GPS_RAW_INT:
                    {
                        var g = message.ToStructure<MAVLink.mavlink_gps_raw_int_t>();
                        GpsRawInt = new GpsInfo { IsValid = true, FixType = (GpsFixType)g.fix_type };
                        // 255 satellites means unknown and is shown as 0.
                        VehicleGPS_Count = g.satellites_visible == byte.MaxValue ? 0 : g.satellites_visible;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.GPS2_RAW:
                    {
                        var g = message.ToStructure<MAVLink.mavlink_gps2_raw_t>();
                        Gps2Raw = new GpsInfo { IsValid = true, FixType = (GpsFixType)g.fix_type };
                        VehicleGPS2_Count = g.satellites_visible == byte.MaxValue ? 0 : g.satellites_visible;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.NAV_CONTROLLER_OUTPUT:
                    {
                        var n = message.ToStructure<MAVLink.mavlink_nav_controller_output_t>();
                        // Targets are rebuilt from errors against the latest stored values: 100 m
                        // above home with alt_error 20 gives 120 m. A stale altitude or airspeed
                        // shifts the target by the same amount.
                        NavTargetAltitude = VehicleAltitude + n.alt_error;
                        NavTargetAirspeed = VehicleAirSpeed + n.aspd_error;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.EXTENDED_SYS_STATE:
                    {
                        var x = message.ToStructure<MAVLink.mavlink_extended_sys_state_t>();
                        var vtol = (MavVtolState)x.vtol_state;
                        // Posted only when the VTOL state actually changes.
                        if (vtol != VehicleVTOL_Status)
                        {
                            VehicleVTOL_Status = vtol;
                            events.Post(() => OnVtolStatusChanged?.Invoke(this, vtol));
                        }
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_CURRENT:
                    // seq counts from 0 and NextWaypoint from 1, so seq 0 shows as 1.
                    NextWaypoint = message.ToStructure<MAVLink.mavlink_mission_current_t>().seq + 1;
                    break;
                case MAVLink.MAVLINK_MSG_ID.HOME_POSITION:
                    {
                        var h = message.ToStructure<MAVLink.mavlink_home_position_t>();
                        VehicleHomeLatLon = new PointLatLng(h.latitude / 1e7, h.longitude / 1e7);
                        VehicleHomeAltitude = h.altitude / 1000.0;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.POSITION_TARGET_GLOBAL_INT:
                    {
                        var t = message.ToStructure<MAVLink.mavlink_position_target_global_int_t>();
                        // Relative-frame altitudes are made AMSL with the home altitude: 40 m
                        // relative over a 480 m home gives 520 m. Other frames are taken as they
                        // come.
                        double alt = t.coordinate_frame == (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT_INT ? t.alt + VehicleHomeAltitude : t.alt;
                        var old = PositionTargetGlobalInt;
                        // Only a changed position or altitude replaces the target and sets the
                        // updated flag. Radius and yaw are carried over from the old target.
                        if (old.Lat != t.lat_int / 1e7 || old.Lon != t.lon_int / 1e7 || old.Alt != alt)
                            SetTargetGlobalInt(t.lat_int / 1e7, t.lon_int / 1e7, alt, old.Radius, old.Yaw);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.DISTANCE_SENSOR:
                    dist_sensor = message.ToStructure<MAVLink.mavlink_distance_sensor_t>().current_distance / 100f;
                    break;
                case MAVLink.MAVLINK_MSG_ID.ACTUATOR_CONTROL_TARGET:
                    {
                        var c = message.ToStructure<MAVLink.mavlink_actuator_control_target_t>();
                        // Only group 0 is kept; other groups are ignored.
                        if (c.group_mlx == 0)
                            ActuatorControlTargetFW = new ActuatorControls { Controls = c.controls };
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.ESTIMATOR_STATUS:
                    {
                        var e = message.ToStructure<MAVLink.mavlink_estimator_status_t>();
                        EstimatorStatus = new EstimatorInfo { IsValid = true, Flags = e.flags };
                        EstimatorPosAccuracy_Horiz = e.pos_horiz_accuracy;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.WIND_COV:
                    {
                        var w = message.ToStructure<MAVLink.mavlink_wind_cov_t>();
                        // WIND_COV x and y are the north and east components of the direction the
                        // wind blows toward. Negating both gives the direction it comes from.
                        // Example: x = -5, y = 0 (blowing south) gives 5 m/s from 0°.
                        WindSpeed = (float)Math.Sqrt(w.wind_x * w.wind_x + w.wind_y * w.wind_y);
                        WindDirection = (float)((Math.Atan2(-w.wind_y, -w.wind_x) * 180 / Math.PI + 360) % 360);
                        break;
                    }
            }
        }

        /// <summary> Name of a PX4 custom mode, "UNKNOWN" for others. </summary>
        public static string ModeName(uint customMode)
        {
            // The main mode sits in bits 16-23 and the sub mode in bits 24-31. Only main mode 4
            // keeps its sub mode in the lookup key; for any other main mode the sub mode is
            // dropped.
            uint main = (customMode >> 16) & 0xFF;
            // Example: 0x04040000 has main 4 and key 0x04040000, giving MISSION. 0x00030000 gives
            // POSCTL. Main 4 with sub mode 0 or 7 matches no entry and gives UNKNOWN.
            uint key = main == 4 ? customMode & 0xFFFF0000 : main << 16;
            foreach (var mode in FlightModes)
                if (mode.Value == key)
                    return mode.Key;
            return "UNKNOWN";
        }
    }
}
