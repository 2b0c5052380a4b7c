using System;
using System.Linq;
using torsaFen.Communication;
using torsaFen.Forms.Dialogs;
using torsaFen.GDCommon;
using torsaFen.GDMavlink;
using MavLinkNet;
using Translate;

namespace torsaFen
{
    /// <summary> Vehicle state, parameters and commands of a connection; the protocol work is MAVLinkInterface's. </summary>
    public partial class MAVConnection
    {
        private const ushort MAV_CMD_DO_SET_MODE = 176;
        private const ushort MAV_CMD_COMPONENT_ARM_DISARM = 400;
        private const ushort MAV_CMD_INJECT_FAILURE = 420;
        private const float FAILURE_UNIT_SENSOR_GPS = 7;

        /// <summary> "GPS STATUS", "GPS OFF" or "NO GPS": shown by the AHRS window. </summary>
        public static string GPSstatus { get; set; } = "GPS STATUS";
        /// <summary> True while the onboard GPS is switched off from here. </summary>
        public static bool isGpsOffForced { get; set; }

        /// <summary> MainView ignores parameter messages until then (set by GetParam). </summary>
        public DateTime stopMessageTime = DateTime.MinValue;

        /// <summary> A vehicle over several UDP endpoints at once. </summary>
        public MAVConnection(ConnectionProgressReporterDialog reporter, ConnectionEndpoint[] endpoints, string connectionName)
            : this(reporter, endpoints.Select(e => "udp://" + e.Address + ":" + e.Port + ":" + e.ListeningPort + ":" + e.Key).ToArray(), connectionName)
        {
        }

        /// <summary> A vehicle over several links given as connection strings ("udp://ADDR:PORT:LISTENPORT:KEY", "serial://PORT:BAUD"). </summary>
        public MAVConnection(ConnectionProgressReporterDialog reporter, string[] channels, string connectionName)
        {
            this.connectionType = CONNECTION_TYPE.UDP;
            var streams = channels.Select(CreateStream).ToList();
            reporter?.UpdateStatusList("Opening " + string.Join(", ", streams.Select(s => s.ToString())), ConnectionProgressReporterDialog.ProgressStatus.OK);
            this.connectionInterface = new MAVLinkInterface() { BaseStream = new CommMulti(streams) };
            connectionInterface.MAV.cs.ResetInternals();
            connectionInterface.Open(reporter, connectionName, false);
            this.connectionName = connectionName;
        }

        private static ICommsSerial CreateStream(string channel)
        {
            string[] details = channel.Substring(channel.IndexOf("://") + 3).Split(':');
            if (channel.StartsWith("serial://"))
                return new CommSerial() { PortName = details[0], BaudRate = int.Parse(details[1]) };
            return new CommUdp(Convert.FromBase64String(details.Length > 3 ? details[3] : ""))
            {
                DestIP = details[0],
                DestPort = details[1],
                ListenPort = details.Length > 2 ? details[2] : ""
            };
        }

        /// <summary> Replays a telemetry log as if it were the vehicle. </summary>
        private void OpenTlog(ConnectionProgressReporterDialog reporter, string fileName, int system_id, string connectionName)
        {
            reporter?.UpdateStatusList("Opening telemetry log " + System.IO.Path.GetFileName(fileName), ConnectionProgressReporterDialog.ProgressStatus.OK);
            this.connectionInterface = new MAVLinkInterface() { BaseStream = new CommTlog() { PortName = fileName }, sysidcurrent = system_id };
            connectionInterface.MAV.cs.ResetInternals();
            connectionInterface.Open(reporter, connectionName, false);
            this.connectionName = connectionName;
        }

        public MAVCurrentState CurrentState => connectionInterface.MAV.cs;

        /// <summary> Vehicle heartbeats per second. </summary>
        public double RXHeartBeatRate => connectionInterface.HeartbeatRate;
        public double RxBps => connectionInterface.RxBps;
        public double TxBps => connectionInterface.TxBps;
        /// <summary> Percentage of received frames with a bad checksum. </summary>
        public double RxInvalid => connectionInterface.RxInvalid;
        public int RSSI_percent => RXQuality;

        /// <summary> Each link with the age of its last data. </summary>
        public string ConnectionStatus() => connectionInterface.LinkStatus();

        public event EventHandler<bool> OnArmingStateChanged
        {
            add { connectionInterface.MAV.cs.OnArmingStateChanged += value; }
            remove { connectionInterface.MAV.cs.OnArmingStateChanged -= value; }
        }

        public event EventHandler<MavVtolState> OnVtolStatusChanged
        {
            add { connectionInterface.MAV.cs.OnVtolStatusChanged += value; }
            remove { connectionInterface.MAV.cs.OnVtolStatusChanged -= value; }
        }

        #region Parameters
        public MAVLinkParamList ParamList => connectionInterface.Params;

        public event EventHandler<MAVLinkParam> OnParameterReceived
        {
            add { connectionInterface.OnParameterReceived += value; }
            remove { connectionInterface.OnParameterReceived -= value; }
        }

        public event EventHandler<MAVLinkParam> OnParameterSet
        {
            add { connectionInterface.OnParameterSet += value; }
            remove { connectionInterface.OnParameterSet -= value; }
        }

        /// <summary> Reads a parameter into ParamList, blocking up to count × param_timeout_ms; null when the vehicle did not answer. </summary>
        public MAVLinkParam GetParam(string name, int count = 3, int param_timeout_ms = 1000)
        {
            stopMessageTime = DateTime.Now.AddMilliseconds(count * param_timeout_ms + 1000);
            MAVLinkParam param = connectionInterface.GetParam(name, count, param_timeout_ms);
            stopMessageTime = DateTime.Now.AddSeconds(1);
            return param;
        }

        public bool SetParam(string name, double value) => connectionInterface.SetParam(name, value);

        /// <summary> Keeps the parameter fetched from the vehicle into ParamList. </summary>
        public void ParamsAddMinimalSet(string name) => connectionInterface.ParamsAddMinimalSet(name);
        #endregion

        #region Commands
        /// <summary> COMMAND_LONG with acknowledgement; true when the vehicle accepted it. </summary>
        public bool DoCommand(MavCmd cmd, float p1, float p2, float p3, float p4, float p5, float p6, float p7, int retries = 3)
        {
            return connectionInterface.DoCommand((ushort)cmd, p1, p2, p3, p4, p5, p6, p7, retries);
        }

        /// <summary> COMMAND_LONG without waiting for the answer. </summary>
        public void DoCommandFast(MavCmd cmd, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
        {
            connectionInterface.DoCommandFast((ushort)cmd, p1, p2, p3, p4, p5, p6, p7);
        }

        /// <summary> Makes mission item `index` (0-based) the current one; true when the vehicle reports it. </summary>
        public bool setWPCurrent(int index)
        {
            var msg = new MAVLink.mavlink_mission_set_current_t
            {
                seq = (ushort)index,
                target_system = connectionInterface.MAV.sysid,
                target_component = connectionInterface.MAV.compid
            };
            return connectionInterface.SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.MISSION_SET_CURRENT, msg,
                m => m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.MISSION_CURRENT && m.ToStructure<MAVLink.mavlink_mission_current_t>().seq == index) != null;
        }

        /// <summary> Switches to a PX4 mode by name (MAVCurrentState.FlightModes) and waits up to 3 s until the heartbeat shows it. </summary>
        public bool setFlightModeAndValidate(string mode)
        {
            uint customMode;
            if (!MAVCurrentState.FlightModes.TryGetValue(mode, out customMode))
                return false;
            if (!connectionInterface.DoCommand(MAV_CMD_DO_SET_MODE, (float)MAVLink.MAV_MODE_FLAG.CUSTOM_MODE_ENABLED, (customMode >> 16) & 0xFF, customMode >> 24, 0, 0, 0, 0))
                return false;
            if (CurrentState.VehicleFlightMode == mode)
                return true;
            return connectionInterface.WaitForMessage(m => m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.HEARTBEAT && m.sysid == connectionInterface.MAV.sysid
                && MAVCurrentState.ModeName(m.ToStructure<MAVLink.mavlink_heartbeat_t>().custom_mode) == mode, 3000) != null;
        }

        /// <summary> Switches the onboard GPS back on (PX4 failure injection: GPS ok). </summary>
        public void doGPS_on()
        {
            if (connectionInterface.DoCommand(MAV_CMD_INJECT_FAILURE, FAILURE_UNIT_SENSOR_GPS, 0, 0, 0, 0, 0, 0))
                isGpsOffForced = false;
        }

        /// <summary> Switches the onboard GPS off (PX4 failure injection: GPS off). </summary>
        public void doGPS_off()
        {
            if (connectionInterface.DoCommand(MAV_CMD_INJECT_FAILURE, FAILURE_UNIT_SENSOR_GPS, 1, 0, 0, 0, 0, 0))
                isGpsOffForced = true;
        }

        /// <summary> Disarms even in flight (force code 21196). </summary>
        public void doEmergencyDisarm()
        {
            connectionInterface.DoCommand(MAV_CMD_COMPONENT_ARM_DISARM, 0, 21196, 0, 0, 0, 0, 0);
        }

        /// <summary> Fan on (1) or off (0) through MNT_POWER_ON; the new value comes back through OnParameterReceived. </summary>
        public void switchFan(float on)
        {
            connectionInterface.SetParam("MNT_POWER_ON", on);
        }

        /// <summary> Posts the vehicle's total flight time (LND_FLIGHT_T_HI/LO, µs) and asks for LND_FLIGHT_COUNT. </summary>
        public void GetAPTotalFlightTime()
        {
            MAVLinkParam high = connectionInterface.GetParam("LND_FLIGHT_T_HI", 3, 1000);
            MAVLinkParam low = connectionInterface.GetParam("LND_FLIGHT_T_LO", 3, 1000);
            connectionInterface.RequestParam("LND_FLIGHT_COUNT");
            if (high == null || low == null)
                return;
            ulong micros = ((ulong)(uint)(int)high.Value << 32) | (uint)(int)low.Value;
            TimeSpan time = TimeSpan.FromTicks((long)micros * 10);
            MessageColorManager.AddMessage(string.Format("UAV Total flight time: {0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds), "GCS", "", "DockMessages", false);
        }
        #endregion
    }
}
