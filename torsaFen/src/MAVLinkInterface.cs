using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using torsaFen.Communication;
using torsaFen.Forms.Dialogs;
using torsaFen.GDMavlink;
using Translate;
using Utilities;

namespace torsaFen
{
    /// <summary>
    /// One MAVLink link to a vehicle: opens the stream, waits for the vehicle's heartbeat, reads and
    /// dispatches packets (vehicle state, parameters, status texts, waiting callers, OnPacketReceived),
    /// sends packets as the ground station (system 255, component 190) and records received packets
    /// to a .tlog file. Reading happens on the connection thread that calls ReadPacket.
    /// </summary>
    public class MAVLinkInterface
    {
        /// <summary> The vehicle on the other side: its state and ids (0 until its first heartbeat). </summary>
        public class MAVState
        {
            public MAVCurrentState cs { get; } = new MAVCurrentState();
            public byte sysid;
            public byte compid;

            /// <summary> Every received packet, raised on the reader thread: handlers must be quick. </summary>
            public event EventHandler<MAVLink.MAVLinkMessage> OnPacketReceived;

            internal void RaisePacketReceived(object sender, MAVLink.MAVLinkMessage message) => OnPacketReceived?.Invoke(sender, message);
        }

        private class Waiter
        {
            public Func<MAVLink.MAVLinkMessage, bool> Match;
            public MAVLink.MAVLinkMessage Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
        }

        public const byte GcsSysid = 255;
        public const byte GcsCompid = 190;
        private const int HeartbeatWaitMilliseconds = 6000;
        private const int MinimalSetAttempts = 5;

        public ICommsSerial BaseStream { get; set; }
        /// <summary> System id of the vehicle to talk to; 0 takes the first vehicle heard. </summary>
        public int sysidcurrent { get; set; }
        public MAVState MAV { get; } = new MAVState();
        public MAVLinkParamList Params { get; } = new MAVLinkParamList();

        /// <summary> Raised (off the reader thread, in order) for every PARAM_VALUE. </summary>
        public event EventHandler<MAVLinkParam> OnParameterReceived
        {
            add { parameterReceived += value; minimalSetEnabled = true; }
            remove { parameterReceived -= value; }
        }
        /// <summary> Raised after SetParam got the vehicle's answer. </summary>
        public event EventHandler<MAVLinkParam> OnParameterSet;

        public double HeartbeatRate { get; private set; }
        public double RxBps { get; private set; }
        public double TxBps { get; private set; }
        /// <summary> Percentage of frames with a bad checksum. </summary>
        public double RxInvalid { get; private set; }

        private event EventHandler<MAVLinkParam> parameterReceived;
        private readonly EventChain events = new EventChain();
        private readonly Dictionary<ICommsSerial, MAVLink.MAVLinkParser> parsers = new Dictionary<ICommsSerial, MAVLink.MAVLinkParser>();
        private readonly Dictionary<ICommsSerial, DateTime> lastReceived = new Dictionary<ICommsSerial, DateTime>();
        private readonly List<Waiter> waiters = new List<Waiter>();
        private readonly object sendLock = new object();
        private byte sequence;
        private BinaryWriter tlog;

        private readonly List<string> minimalSet = new List<string> { "BAT_LOW_THR", "BAT_CRIT_THR", "BAT_N_CELLS", "BAT1_N_CELLS",
            "BAT_CAPACITY", "NAV_LOITER_RAD", "FW_AIRSPD_MIN", "FW_AIRSPD_MAX", "FW_AIRSPD_TRIM", "RTL_RETURN_ALT", "SDLOG_CRYPTO", "MNT_POWER_ON" };
        private readonly Dictionary<string, int> minimalSetRequests = new Dictionary<string, int>();
        private volatile bool minimalSetEnabled;
        private DateTime openedTime;

        private DateTime statisticsTime = DateTime.Now;
        private int heartbeats, rxBytes, txBytes, lastGood, lastBad;

        private IEnumerable<ICommsSerial> Streams => BaseStream is CommMulti multi ? multi.Streams : new List<ICommsSerial> { BaseStream };

        /// <summary>
        /// Opens the stream and waits for a vehicle heartbeat. Without one the stream is closed again,
        /// so BaseStream.IsOpen tells whether the vehicle answered.
        /// </summary>
        public void Open(IProgressReporterDialog reporter, string connectionName, bool getParams)
        {
            var dialog = reporter as ConnectionProgressReporterDialog;
            const string waiting = "Waiting for vehicle heartbeat";
            BaseStream.Open();
            MAV.sysid = 0;
            MAV.compid = 0;
            openedTime = DateTime.Now;
            if (!(BaseStream is CommTlog))
                StartTlog();

            dialog?.UpdateStatusList(waiting, ConnectionProgressReporterDialog.ProgressStatus.PENDING);
            var clock = Stopwatch.StartNew();
            long lastHeartbeat = -1000;
            while (MAV.sysid == 0 && clock.ElapsedMilliseconds < HeartbeatWaitMilliseconds)
            {
                if (clock.ElapsedMilliseconds - lastHeartbeat >= 1000)
                {
                    sendHeartBeat();
                    lastHeartbeat = clock.ElapsedMilliseconds;
                }
                ReadPacket();
                Thread.Sleep(10);
            }

            if (MAV.sysid == 0)
            {
                dialog?.UpdateStatusList(waiting, ConnectionProgressReporterDialog.ProgressStatus.FAIL);
                Close();
                return;
            }
            dialog?.UpdateStatusList(waiting, ConnectionProgressReporterDialog.ProgressStatus.OK);
            reporter?.UpdateStatus(string.Format("{0}: vehicle {1} answered.", connectionName, MAV.sysid));
            if (getParams)
                generatePacket((uint)MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_LIST, new MAVLink.mavlink_param_request_list_t { target_system = MAV.sysid, target_component = MAV.compid });
        }

        public void Close()
        {
            BaseStream?.Close();
            lock (sendLock)
            {
                tlog?.Close();
                tlog = null;
            }
        }

        /// <summary> Reads what the link holds and dispatches the packets in it; returns the last one (or null). </summary>
        public MAVLink.MAVLinkMessage ReadPacket()
        {
            MAVLink.MAVLinkMessage last = null;
            foreach (var stream in Streams)
            {
                if (stream == null || !stream.IsOpen)
                    continue;
                int available = stream.BytesToRead;
                if (available <= 0)
                    continue;
                byte[] buffer = new byte[Math.Min(available, 4096)];
                int read = stream.Read(buffer, 0, buffer.Length);
                rxBytes += read;
                lastReceived[stream] = DateTime.Now;
                MAVLink.MAVLinkParser parser;
                if (!parsers.TryGetValue(stream, out parser))
                    parsers[stream] = parser = new MAVLink.MAVLinkParser();
                foreach (var message in parser.Parse(buffer, 0, read))
                {
                    Dispatch(message, stream);
                    last = message;
                }
            }
            return last;
        }

        private void Dispatch(MAVLink.MAVLinkMessage message, ICommsSerial stream)
        {
            lock (sendLock)
                WriteTlog(message);

            var id = (MAVLink.MAVLINK_MSG_ID)message.msgid;
            if (id == MAVLink.MAVLINK_MSG_ID.HEARTBEAT)
            {
                var hb = message.ToStructure<MAVLink.mavlink_heartbeat_t>();
                bool isVehicle = hb.type != (byte)MAVLink.MAV_TYPE.GCS && hb.autopilot != (byte)MAVLink.MAV_AUTOPILOT.INVALID;
                if (isVehicle && MAV.sysid == 0 && (sysidcurrent <= 0 || message.sysid == sysidcurrent))
                {
                    MAV.sysid = message.sysid;
                    MAV.compid = message.compid;
                }
                if (isVehicle && message.sysid == MAV.sysid && message.compid == MAV.compid)
                    heartbeats++;
            }

            if (id == MAVLink.MAVLINK_MSG_ID.RADIO_STATUS)
            {
                // The radio reports with its own ids. Over UDP the link is the LTE modem.
                var r = message.ToStructure<MAVLink.mavlink_radio_status_t>();
                if (stream is CommUdp)
                {
                    MAV.cs.LTE_RSSI = r.rssi;
                    MAV.cs.LTE_RemRSSI = r.remrssi;
                }
                else
                {
                    MAV.cs.Radio_RSSI = r.rssi;
                    MAV.cs.Radio_RemRSSI = r.remrssi;
                }
            }

            // Other components of the vehicle (camera, gimbal) send heartbeats too: only the autopilot's count.
            if (MAV.sysid != 0 && message.sysid == MAV.sysid && (id != MAVLink.MAVLINK_MSG_ID.HEARTBEAT || message.compid == MAV.compid))
            {
                MAV.cs.UpdateFromMessage(message);
                if (id == MAVLink.MAVLINK_MSG_ID.PARAM_VALUE)
                {
                    var p = message.ToStructure<MAVLink.mavlink_param_value_t>();
                    var param = MAVLinkParam.FromWire(MAVLink.GetString(p.param_id), p.param_value, (MAVLink.MAV_PARAM_TYPE)p.param_type);
                    Params[param.Name] = param;
                    events.Post(() => parameterReceived?.Invoke(this, param));
                }
                else if (id == MAVLink.MAVLINK_MSG_ID.STATUSTEXT)
                {
                    var t = message.ToStructure<MAVLink.mavlink_statustext_t>();
                    string text = MAVLink.GetString(t.text);
                    string level = t.severity <= (byte)MAVLink.MAV_SEVERITY.CRITICAL ? "Critical" : t.severity <= (byte)MAVLink.MAV_SEVERITY.WARNING ? "Warning" : "";
                    events.Post(() => MessageColorManager.AddMessage(text, "UAV", level, "DockMessages", false));
                }
            }

            lock (waiters)
            {
                foreach (var waiter in waiters.Where(w => w.Result == null && w.Match(message)))
                {
                    waiter.Result = message;
                    waiter.Done.Set();
                }
            }

            MAV.RaisePacketReceived(this, message);
        }

        #region Sending
        /// <summary>
        /// Sends payload (the mavlink_*_t struct of msgid) as the ground station. sysid/compid name the
        /// vehicle it is meant for; the payload's target fields do the addressing.
        /// </summary>
        public void generatePacket(uint msgid, object payload, byte sysid = 0, byte compid = 0)
        {
            lock (sendLock)
            {
                if (BaseStream == null || !BaseStream.IsOpen)
                    return;
                byte[] packet = MAVLink.GeneratePacket(msgid, payload, GcsSysid, GcsCompid, sequence++);
                BaseStream.Write(packet, 0, packet.Length);
                txBytes += packet.Length;
            }
        }

        public void sendHeartBeat()
        {
            generatePacket((uint)MAVLink.MAVLINK_MSG_ID.HEARTBEAT, new MAVLink.mavlink_heartbeat_t
            {
                type = (byte)MAVLink.MAV_TYPE.GCS,
                autopilot = (byte)MAVLink.MAV_AUTOPILOT.INVALID,
                system_status = (byte)MAVLink.MAV_STATE.ACTIVE,
                mavlink_version = 3
            });
        }

        /// <summary> Waits up to timeoutMs for a received packet that matches; null on timeout. </summary>
        public MAVLink.MAVLinkMessage WaitForMessage(Func<MAVLink.MAVLinkMessage, bool> match, int timeoutMs)
        {
            return SendAndWait(0, null, match, timeoutMs, 1);
        }

        /// <summary>
        /// Sends a packet and waits up to timeoutMs for a received packet that matches, sending again up
        /// to `attempts` times in all. Returns the matching packet, or null. With a null payload nothing is sent.
        /// </summary>
        public MAVLink.MAVLinkMessage SendAndWait(uint msgid, object payload, Func<MAVLink.MAVLinkMessage, bool> match, int timeoutMs = 1000, int attempts = 3)
        {
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                var waiter = new Waiter { Match = match };
                lock (waiters)
                    waiters.Add(waiter);
                if (payload != null)
                    generatePacket(msgid, payload);
                waiter.Done.Wait(timeoutMs);
                lock (waiters)
                    waiters.Remove(waiter);
                if (waiter.Result != null)
                    return waiter.Result;
            }
            return null;
        }
        #endregion

        #region Parameters and commands
        private static bool IsParamValue(MAVLink.MAVLinkMessage m, string name)
        {
            return m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.PARAM_VALUE
                && MAVLink.GetString(m.ToStructure<MAVLink.mavlink_param_value_t>().param_id) == name;
        }

        private MAVLink.mavlink_param_request_read_t ParamRequest(string name)
        {
            return new MAVLink.mavlink_param_request_read_t
            {
                param_index = -1,
                target_system = MAV.sysid,
                target_component = MAV.compid,
                param_id = MAVLink.GetBytes(name, 16)
            };
        }

        /// <summary> Asks for one parameter without waiting; the answer arrives through OnParameterReceived. </summary>
        public void RequestParam(string name)
        {
            generatePacket((uint)MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_READ, ParamRequest(name));
        }

        /// <summary> Reads one parameter from the vehicle (count attempts of timeoutMs each); null when it did not answer. </summary>
        public MAVLinkParam GetParam(string name, int count, int timeoutMs)
        {
            var answer = SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_READ, ParamRequest(name), m => IsParamValue(m, name), timeoutMs, count);
            return answer == null ? null : Params[name];
        }

        /// <summary> Writes one parameter; true when the vehicle answers with the new value. </summary>
        public bool SetParam(string name, double value)
        {
            if (Params[name] == null)
                GetParam(name, 2, 1000);
            var type = Params[name]?.Type ?? MAVLink.MAV_PARAM_TYPE.REAL32;
            var set = new MAVLink.mavlink_param_set_t
            {
                param_value = MAVLinkParam.ToWire(value, type),
                target_system = MAV.sysid,
                target_component = MAV.compid,
                param_id = MAVLink.GetBytes(name, 16),
                param_type = (byte)type
            };
            // the echo carries the new value; a reply to an earlier read of the same name does not count
            if (SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.PARAM_SET, set, m => IsParamValue(m, name) && m.ToStructure<MAVLink.mavlink_param_value_t>().param_value == set.param_value, 1000, 3) == null)
                return false;
            var param = Params[name];
            events.Post(() => OnParameterSet?.Invoke(this, param));
            return (float)param.Value == (float)value;
        }

        /// <summary> Adds a parameter to the set kept fetched from the vehicle. </summary>
        public void ParamsAddMinimalSet(string name)
        {
            lock (minimalSet)
                if (!minimalSet.Contains(name))
                    minimalSet.Add(name);
        }

        /// <summary>
        /// Sends COMMAND_LONG and waits for its COMMAND_ACK (1.5 s per attempt, `attempts` attempts).
        /// True when the vehicle accepted the command.
        /// </summary>
        public bool DoCommand(ushort command, float p1, float p2, float p3, float p4, float p5, float p6, float p7, int attempts = 3)
        {
            var cmd = new MAVLink.mavlink_command_long_t
            {
                command = command, param1 = p1, param2 = p2, param3 = p3, param4 = p4, param5 = p5, param6 = p6, param7 = p7,
                target_system = MAV.sysid, target_component = MAV.compid
            };
            Func<MAVLink.MAVLinkMessage, bool> isAck = m => m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.COMMAND_ACK
                && m.ToStructure<MAVLink.mavlink_command_ack_t>().command == command;
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                cmd.confirmation = (byte)attempt;
                var ack = SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, cmd, isAck, 1500, 1);
                if (ack == null)
                    continue;
                var result = (MAVLink.MAV_RESULT)ack.ToStructure<MAVLink.mavlink_command_ack_t>().result;
                if (result == MAVLink.MAV_RESULT.IN_PROGRESS)
                {
                    ack = WaitForMessage(m => isAck(m) && m.ToStructure<MAVLink.mavlink_command_ack_t>().result != (byte)MAVLink.MAV_RESULT.IN_PROGRESS, 10000);
                    result = ack == null ? MAVLink.MAV_RESULT.FAILED : (MAVLink.MAV_RESULT)ack.ToStructure<MAVLink.mavlink_command_ack_t>().result;
                }
                return result == MAVLink.MAV_RESULT.ACCEPTED;
            }
            return false;
        }

        /// <summary> Sends COMMAND_LONG without waiting for the answer. </summary>
        public void DoCommandFast(ushort command, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
        {
            generatePacket((uint)MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, new MAVLink.mavlink_command_long_t
            {
                command = command, param1 = p1, param2 = p2, param3 = p3, param4 = p4, param5 = p5, param6 = p6, param7 = p7,
                target_system = MAV.sysid, target_component = MAV.compid
            });
        }
        #endregion

        #region Statistics, minimal parameter set, tlog
        /// <summary> Once a second: link rates, and a request for each missing parameter of the minimal set. </summary>
        public void UpdateStatistics()
        {
            double seconds = (DateTime.Now - statisticsTime).TotalSeconds;
            if (seconds < 1)
                return;
            int good = parsers.Values.Sum(p => p.PacketsReceived);
            int bad = parsers.Values.Sum(p => p.BadCrc);
            HeartbeatRate = heartbeats / seconds;
            RxBps = rxBytes / seconds;
            TxBps = txBytes / seconds;
            RxInvalid = good + bad - lastGood - lastBad == 0 ? 0 : Math.Round(100.0 * (bad - lastBad) / (good + bad - lastGood - lastBad), 1);
            heartbeats = rxBytes = txBytes = 0;
            lastGood = good;
            lastBad = bad;
            statisticsTime = DateTime.Now;

            // The minimal set is fetched once someone listens for parameters (or 10 s after opening).
            if (MAV.sysid == 0 || !(minimalSetEnabled || (DateTime.Now - openedTime).TotalSeconds > 10))
                return;
            lock (minimalSet)
            {
                foreach (string name in minimalSet.Where(n => !Params.ContainsKey(n)))
                {
                    int requests;
                    minimalSetRequests.TryGetValue(name, out requests);
                    if (requests >= MinimalSetAttempts)
                        continue;
                    minimalSetRequests[name] = requests + 1;
                    RequestParam(name);
                }
            }
        }

        /// <summary> Each link with the age of its last data, e.g. "udp 10.0.0.2:14550: 3 s". </summary>
        public string LinkStatus()
        {
            return string.Join(", ", Streams.Where(s => s != null).Select(s =>
            {
                DateTime last;
                string age = !s.IsOpen ? "closed" : lastReceived.TryGetValue(s, out last) ? string.Format("{0:0} s", (DateTime.Now - last).TotalSeconds) : "no data";
                return s + ": " + age;
            }));
        }

        private void StartTlog()
        {
            try
            {
                string file = Path.Combine(Settings.Instance.LogDir, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".tlog");
                lock (sendLock)
                    tlog = new BinaryWriter(File.Open(file, FileMode.Create, FileAccess.Write, FileShare.Read));
            }
            catch (Exception e)
            {
                MainView.log?.Warning("No telemetry log: " + e.Message, e);
            }
        }

        /// <summary> A .tlog record: time in microseconds since 1970 (big-endian), then the frame. </summary>
        private void WriteTlog(MAVLink.MAVLinkMessage message)
        {
            if (tlog == null)
                return;
            ulong micros = (ulong)((message.rxtime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10);
            byte[] stamp = BitConverter.GetBytes(micros);
            Array.Reverse(stamp);
            tlog.Write(stamp);
            tlog.Write(message.buffer);
        }
        #endregion
    }
}
