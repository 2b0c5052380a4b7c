// Stands in for the vehicle (a device): a simulated VTOL fixed-wing aircraft with a PX4-style
// autopilot that speaks MAVLink 2 (system 1, component 1) through the MAVLink stand-in.
//   mono VehicleSim.exe --udp PORT [--key BASE64] [--home LAT,LNG,ALT]
//   mono VehicleSim.exe --serial PATH [--home LAT,LNG,ALT]
// UDP: listens on PORT and answers the address of the last datagram from the ground station; with a
// key (base64 of 32 bytes) each datagram is AES-256-CBC (PKCS7) with its random 16-byte IV in front.
// Serial: 57600 baud. It streams telemetry, answers parameters, commands, the mission protocol
// (mission, fence, rally) and log download. Pausing the process (SIGSTOP) pauses the vehicle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

namespace VehicleSim
{
    class Program
    {
        const byte SysId = 1, CompId = 1;
        const double D2R = Math.PI / 180;
        const double BaseFlightSeconds = 12345; // flight time before this simulation

        class Param
        {
            public readonly string Name;
            public readonly bool IsInt; // INT32, sent byte for byte in the float field; else REAL32
            public double Value;

            public Param(string name, double value, bool isInt = false) { Name = name; Value = value; IsInt = isInt; }
        }

        static readonly List<Param> Params = new List<Param>
        {
            new Param("BAT_LOW_THR", 0.15), new Param("BAT_CRIT_THR", 0.07), new Param("BAT_EMERGEN_THR", 0.05),
            new Param("BAT_N_CELLS", 6, true), new Param("BAT1_N_CELLS", 6, true), new Param("BAT_CAPACITY", 16000),
            new Param("COM_LOW_BAT_ACT", 3, true), new Param("NAV_DLL_ACT", 2, true), new Param("NAV_RCL_ACT", 2, true),
            new Param("COM_DL_LOSS_T", 10, true), new Param("GF_ACTION", 2, true), new Param("GF_MAX_HOR_DIST", 0),
            new Param("GF_MAX_VER_DIST", 0), new Param("NAV_LOITER_RAD", 80), new Param("NAV_ACC_RAD", 50),
            new Param("MIS_TAKEOFF_ALT", 40), new Param("RTL_RETURN_ALT", 60), new Param("RTL_DESCEND_ALT", 30),
            new Param("FW_AIRSPD_MIN", 14), new Param("FW_AIRSPD_MAX", 28), new Param("FW_AIRSPD_TRIM", 18),
            new Param("FW_AIRSPD_STALL", 12), new Param("ASPD_PRIMARY", 1, true), new Param("CBRK_AIRSPD_CHK", 0, true),
            new Param("VT_TYPE", 2, true), new Param("VT_ARSP_TRANS", 15), new Param("SDLOG_CRYPTO", 0, true),
            new Param("SDLOG_MODE", 0, true), new Param("SDLOG_PROFILE", 1, true), new Param("MNT_POWER_ON", 0, true),
            // set up for flying with the GPS switched off
            new Param("CBRK_VELPOSERR", 201607, true), new Param("MAV_USEHILGPS", 1, true), new Param("NAV_GPSF_LT", 0),
            new Param("EKF2_NOAID_TOUT", 20000000, true), new Param("SYS_FAILURE_EN", 1, true),
            new Param("LND_FLIGHT_T_HI", 0, true), new Param("LND_FLIGHT_T_LO", 0, true), new Param("LND_FLIGHT_COUNT", 57, true),
            new Param("PWM_AUX_TRIM1", 0), new Param("PWM_AUX_TRIM2", 0), new Param("PWM_AUX_TRIM3", 0), new Param("PWM_AUX_TRIM4", 0),
            new Param("MAV_SYS_ID", SysId, true), new Param("MAV_TYPE", 22, true)
        };

        // Log files: id i has LogSizes[i] bytes, byte n being (i*31 + n*7) & 0xFF.
        static readonly uint[] LogSizes = { 3017, 4517, 6017 };
        const uint LogTime = 1700000000;

        static UdpClient udp;
        static IPEndPoint remote;
        static byte[] key = new byte[0];
        static Stream serial;
        static readonly ConcurrentQueue<byte[]> serialIn = new ConcurrentQueue<byte[]>();
        static readonly MAVLink.MAVLinkParser parser = new MAVLink.MAVLinkParser();
        static byte sequence;
        static Stopwatch boot = Stopwatch.StartNew();
        static DateTime offlineUntil = DateTime.MinValue;
        static Aircraft ac;

        // mission, fence and rally lists (index = mission_type); an upload in progress
        static readonly List<MAVLink.mavlink_mission_item_int_t>[] lists = { null, new List<MAVLink.mavlink_mission_item_int_t>(), new List<MAVLink.mavlink_mission_item_int_t>() };
        static int uploadType = -1, uploadCount;
        static List<MAVLink.mavlink_mission_item_int_t> upload;

        // log streaming: log id, next offset, requested end
        static int logId = -1;
        static long logOfs, logEnd;

        static void Main(string[] args)
        {
            int port = -1;
            string serialPath = null;
            double[] home = { 50.45, 30.52, 180 };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--udp": port = int.Parse(args[i + 1]); break;
                    case "--key": key = Convert.FromBase64String(args[i + 1]); break;
                    case "--serial": serialPath = args[i + 1]; break;
                    case "--home": home = args[i + 1].Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray(); break;
                }
            }
            if (port < 0 && serialPath == null)
            {
                Console.Error.WriteLine("Usage: VehicleSim.exe --udp PORT [--key BASE64] | --serial PATH  [--home LAT,LNG,ALT]");
                Environment.Exit(2);
            }
            if (port >= 0)
            {
                // Mono shares a port between sockets unless told not to: a second simulator on the port fails instead
                udp = new UdpClient(AddressFamily.InterNetwork) { ExclusiveAddressUse = true };
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            else
            {
                Stream input;
                try
                {
                    var serialPort = new SerialPort(serialPath, 57600);
                    serialPort.Open();
                    serial = input = serialPort.BaseStream;
                }
                catch (IOException)
                {
                    // a pseudo-terminal refuses the modem-line settings under Mono: use it as a plain file
                    serial = new FileStream(serialPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                    input = new FileStream(serialPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                }
                new Thread(() =>
                {
                    byte[] buffer = new byte[4096];
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                        serialIn.Enqueue(buffer.Take(n).ToArray());
                }) { IsBackground = true }.Start();
            }

            ac = new Aircraft(home[0], home[1], home[2])
            {
                Param = name => Find(name).Value,
                Say = Text,
                Reached = seq => Send(MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_REACHED, new MAVLink.mavlink_mission_item_reached_t { seq = (ushort)seq }),
                Landed = () => { Find("LND_FLIGHT_COUNT").Value++; SetFlightTime(); }
            };
            lists[0] = ac.Mission;
            ac.Reset();
            SetFlightTime();
            Console.WriteLine("VehicleSim: " + (udp != null ? "UDP port " + port + (key.Length > 0 ? ", encrypted" : "") : "serial " + serialPath)
                + string.Format(CultureInfo.InvariantCulture, ", home {0},{1},{2}", home[0], home[1], home[2]));

            long nextTick = 0;
            int tick = 0;
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Receive();
                if (clock.ElapsedMilliseconds >= nextTick)
                {
                    nextTick += 100;
                    ac.Step(0.1);
                    if (DateTime.Now >= offlineUntil)
                        SendTelemetry(tick++);
                }
                StreamLog(serial != null ? 1 : 10);
                Thread.Sleep(5);
            }
        }

        #region Link
        static void Receive()
        {
            while (true)
            {
                byte[] data;
                if (udp != null)
                {
                    if (udp.Available == 0)
                        return;
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    try { data = udp.Receive(ref from); }
                    catch (SocketException) { return; }
                    if (key.Length > 0)
                    {
                        try { data = Decrypt(data); }
                        catch (Exception) { continue; } // wrong key or not encrypted
                    }
                    if (remote == null || !remote.Equals(from))
                        Console.WriteLine("Ground station at " + from);
                    remote = from;
                }
                else
                {
                    if (!serialIn.TryDequeue(out data))
                        return;
                }
                if (DateTime.Now < offlineUntil)
                    continue; // rebooting: deaf
                foreach (var message in parser.Parse(data, 0, data.Length))
                    Handle(message);
            }
        }

        static void Send(MAVLink.MAVLINK_MSG_ID id, object payload)
        {
            if (DateTime.Now < offlineUntil)
                return;
            byte[] frame = MAVLink.GeneratePacket((uint)id, payload, SysId, CompId, sequence++);
            if (serial != null)
                serial.Write(frame, 0, frame.Length);
            else if (remote != null)
            {
                byte[] datagram = key.Length > 0 ? Encrypt(frame) : frame;
                udp.Send(datagram, datagram.Length, remote);
            }
        }

        static Aes NewAes()
        {
            Aes aes = Aes.Create();
            aes.Key = key;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = NewAes())
            {
                aes.GenerateIV();
                using (ICryptoTransform enc = aes.CreateEncryptor())
                    return aes.IV.Concat(enc.TransformFinalBlock(data, 0, data.Length)).ToArray();
            }
        }

        static byte[] Decrypt(byte[] datagram)
        {
            using (Aes aes = NewAes())
            {
                aes.IV = datagram.Take(16).ToArray();
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return dec.TransformFinalBlock(datagram, 16, datagram.Length - 16);
            }
        }

        static void Text(byte severity, string text)
        {
            Console.WriteLine("  says: " + text);
            Send(MAVLink.MAVLINK_MSG_ID.STATUSTEXT, new MAVLink.mavlink_statustext_t { severity = severity, text = MAVLink.GetBytes(text, 50) });
        }
        #endregion

        /// <summary>
        /// Messages are handled whatever their target_system and target_component, so commands
        /// meant for another vehicle are acted on too. COMMAND_INT has no case, so it is dropped
        /// without a COMMAND_ACK. A PX4 autopilot checks the target and also answers COMMAND_INT.
        /// </summary>
        static void Handle(MAVLink.MAVLinkMessage m)
        {
            switch ((MAVLink.MAVLINK_MSG_ID)m.msgid)
            {
                case MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_LIST:
                    foreach (Param p in Params)
                        SendParam(p);
                    break;
                case MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_READ:
                    {
                        var r = m.ToStructure<MAVLink.mavlink_param_request_read_t>();
                        Param p = r.param_index >= 0 ? Params.ElementAtOrDefault(r.param_index) : Find(MAVLink.GetString(r.param_id));
                        if (p != null)
                            SendParam(p);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.PARAM_SET:
                    {
                        var s = m.ToStructure<MAVLink.mavlink_param_set_t>();
                        Param p = Find(MAVLink.GetString(s.param_id));
                        if (p == null)
                            break;
                        p.Value = s.param_type == (byte)MAVLink.MAV_PARAM_TYPE.REAL32 ? s.param_value : BitConverter.ToInt32(BitConverter.GetBytes(s.param_value), 0);
                        Console.WriteLine("  " + p.Name + " = " + p.Value.ToString(CultureInfo.InvariantCulture));
                        SendParam(p);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.COMMAND_LONG:
                    {
                        var c = m.ToStructure<MAVLink.mavlink_command_long_t>();
                        var result = Command(c);
                        Console.WriteLine("  command " + c.command + " -> " + result);
                        Send(MAVLink.MAVLINK_MSG_ID.COMMAND_ACK, new MAVLink.mavlink_command_ack_t { command = c.command, result = (byte)result, target_system = m.sysid, target_component = m.compid });
                        if (c.command == (ushort)MAVLink.MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN && result == MAVLink.MAV_RESULT.ACCEPTED)
                        {
                            Console.WriteLine("  rebooting");
                            offlineUntil = DateTime.Now.AddSeconds(3);
                            boot = Stopwatch.StartNew();
                            ac.Reset();
                        }
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_COUNT:
                    {
                        var c = m.ToStructure<MAVLink.mavlink_mission_count_t>();
                        if (c.mission_type > 2)
                            break;
                        uploadType = c.mission_type;
                        uploadCount = c.count;
                        upload = new List<MAVLink.mavlink_mission_item_int_t>();
                        // Items are stored exactly as received, with no check of their command or
                        // frame. The upload always ends with ACCEPTED and never times out. A PX4
                        // autopilot can reject items it cannot use, and it retries or abandons a
                        // stalled upload.
                        NextUploadStep(m);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT:
                    {
                        var item = m.ToStructure<MAVLink.mavlink_mission_item_int_t>();
                        if (uploadType < 0 || item.mission_type != uploadType)
                            break;
                        if (item.seq == upload.Count)
                            upload.Add(item);
                        NextUploadStep(m);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST_LIST:
                    {
                        var r = m.ToStructure<MAVLink.mavlink_mission_request_list_t>();
                        if (r.mission_type <= 2)
                            Send(MAVLink.MAVLINK_MSG_ID.MISSION_COUNT, new MAVLink.mavlink_mission_count_t
                            {
                                count = (ushort)lists[r.mission_type].Count, mission_type = r.mission_type, target_system = m.sysid, target_component = m.compid
                            });
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST_INT:
                case MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST: // same fields; answered with MISSION_ITEM_INT either way
                    {
                        var r = m.ToStructure<MAVLink.mavlink_mission_request_int_t>();
                        SendItem(r.mission_type, r.seq, m);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_CLEAR_ALL:
                    {
                        var c = m.ToStructure<MAVLink.mavlink_mission_clear_all_t>();
                        for (int type = 0; type < 3; type++)
                            if (c.mission_type == type || c.mission_type == (byte)MAVLink.MAV_MISSION_TYPE.ALL)
                                Store(type, new List<MAVLink.mavlink_mission_item_int_t>());
                        MissionAck(m, c.mission_type, MAVLink.MAV_MISSION_RESULT.ACCEPTED);
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.MISSION_SET_CURRENT:
                    {
                        var s = m.ToStructure<MAVLink.mavlink_mission_set_current_t>();
                        if (s.seq < ac.Mission.Count)
                            ac.SetCurrent(s.seq);
                        SendMissionCurrent();
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_LIST:
                    {
                        var r = m.ToStructure<MAVLink.mavlink_log_request_list_t>();
                        for (int id = r.start; id <= Math.Min((int)r.end, LogSizes.Length - 1); id++)
                            Send(MAVLink.MAVLINK_MSG_ID.LOG_ENTRY, new MAVLink.mavlink_log_entry_t
                            {
                                id = (ushort)id, num_logs = (ushort)LogSizes.Length, last_log_num = (ushort)(LogSizes.Length - 1),
                                size = LogSizes[id], time_utc = LogTime + (uint)id * 86400
                            });
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_DATA:
                    {
                        var r = m.ToStructure<MAVLink.mavlink_log_request_data_t>();
                        if (r.id >= LogSizes.Length)
                            break;
                        logId = r.id;
                        logOfs = r.ofs;
                        logEnd = (long)r.ofs + r.count;
                        break;
                    }
                case MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_END:
                    logId = -1;
                    break;
            }
        }

        #region Parameters
        static Param Find(string name) => Params.FirstOrDefault(p => p.Name == name);

        static void SendParam(Param p)
        {
            Send(MAVLink.MAVLINK_MSG_ID.PARAM_VALUE, new MAVLink.mavlink_param_value_t
            {
                param_id = MAVLink.GetBytes(p.Name, 16),
                param_value = p.IsInt ? BitConverter.ToSingle(BitConverter.GetBytes((int)p.Value), 0) : (float)p.Value,
                param_type = (byte)(p.IsInt ? MAVLink.MAV_PARAM_TYPE.INT32 : MAVLink.MAV_PARAM_TYPE.REAL32),
                param_count = (ushort)Params.Count,
                param_index = (ushort)Params.IndexOf(p)
            });
        }

        /// <summary>Total flight time in microseconds, split in two INT32 parameters.</summary>
        static void SetFlightTime()
        {
            ulong micros = (ulong)((BaseFlightSeconds + ac.AirTime) * 1e6);
            Find("LND_FLIGHT_T_HI").Value = (int)(micros >> 32);
            Find("LND_FLIGHT_T_LO").Value = (int)(uint)micros;
        }
        #endregion

        static MAVLink.MAV_RESULT Command(MAVLink.mavlink_command_long_t c)
        {
            switch (c.command)
            {
                case (ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM:
                    if (!ac.Arm(c.param1 == 1, c.param2 == 21196))
                        return MAVLink.MAV_RESULT.DENIED;
                    if (ac.Armed)
                        SendHome();
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case (ushort)MAVLink.MAV_CMD.DO_SET_MODE:
                    {
                        // param1, the MAVLink base mode, is ignored. param2 and param3 are always
                        // read as a PX4 main and sub mode, whereas PX4 itself looks at the base
                        // mode's custom-mode flag first.
                        uint main = (uint)c.param2, sub = (uint)c.param3;
                        uint mode = main == 4 ? Aircraft.Auto(sub) : main << 16;
                        bool known = main >= 1 && main <= 8 && main != 4 || main == 4 && sub >= 1 && sub <= 10 && sub != 7;
                        if (!known)
                            return MAVLink.MAV_RESULT.DENIED;
                        if (mode != ac.CustomMode)
                            ac.SetMode(mode);
                        return MAVLink.MAV_RESULT.ACCEPTED;
                    }
                case (ushort)MAVLink.MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN:
                    if (c.param1 != 1)
                        return MAVLink.MAV_RESULT.UNSUPPORTED;
                    return ac.Armed ? MAVLink.MAV_RESULT.DENIED : MAVLink.MAV_RESULT.ACCEPTED; // the caller reboots
                case (ushort)MAVLink.MAV_CMD.DO_REPOSITION:
                    {
                        // p1 ground speed, p2 flags (1: switch to hold), p3 loiter radius, p4 yaw, p5/p6 position, p7 altitude AMSL; NaN keeps
                        if (c.param1 > 0)
                            ac.TargetAirspeed = c.param1;
                        if (((int)c.param2 & 1) != 0 && ac.CustomMode != Aircraft.LOITER)
                            ac.SetMode(Aircraft.LOITER);
                        double lat = float.IsNaN(c.param5) ? ac.HoldLat : c.param5, lon = float.IsNaN(c.param6) ? ac.HoldLon : c.param6;
                        double alt = float.IsNaN(c.param7) ? ac.HoldAlt : c.param7, radius = float.IsNaN(c.param3) || c.param3 == 0 ? ac.HoldRadius : c.param3;
                        ac.Hold(lat, lon, alt, radius);
                        SendTarget();
                        return MAVLink.MAV_RESULT.ACCEPTED;
                    }
                case (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED:
                    // param1, the speed type, is ignored: param2 always becomes the target
                    // airspeed, even when the sender meant ground speed. A PX4 autopilot tells the
                    // two types apart.
                    if (c.param2 > 0)
                        ac.TargetAirspeed = Aircraft.Clamp(c.param2, Find("FW_AIRSPD_MIN").Value, Find("FW_AIRSPD_MAX").Value);
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION:
                    if (c.param1 != Aircraft.MC && c.param1 != Aircraft.FW)
                        return MAVLink.MAV_RESULT.UNSUPPORTED;
                    if (!ac.InAir)
                        return MAVLink.MAV_RESULT.DENIED;
                    ac.StartTransition((byte)c.param1);
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case (ushort)MAVLink.MAV_CMD.DO_DIGICAM_CONTROL:
                    if (c.param5 == 1)
                        Text(6, "Camera triggered");
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION:
                    return MAVLink.MAV_RESULT.ACCEPTED; // no gimbal in the model
                case 420: // INJECT_FAILURE: p1 unit (7 = GPS), p2 type (0 = ok, 1 = off)
                    if (c.param1 != 7 || c.param2 > 1)
                        return MAVLink.MAV_RESULT.UNSUPPORTED;
                    ac.GpsOff = c.param2 == 1;
                    Text(4, ac.GpsOff ? "Failure injection: GPS off" : "Failure injection: GPS ok");
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case 43003: // EXTERNAL_POSITION_ESTIMATE: p3 accuracy (m), p5/p6 position; taken while dead-reckoning
                    if (!ac.GpsOff)
                        return MAVLink.MAV_RESULT.DENIED;
                    // Only the accuracy is kept. param5 and param6 are not applied to the
                    // simulated position, while a PX4 autopilot uses the estimate to correct its
                    // position.
                    ac.PosAccuracy = float.IsNaN(c.param3) ? 10 : c.param3;
                    Text(6, "External position estimate accepted");
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case (ushort)MAVLink.MAV_CMD.MISSION_START:
                    if (c.param1 > 0 && c.param1 < ac.Mission.Count)
                        ac.SetCurrent((int)c.param1);
                    if (ac.CustomMode != Aircraft.MISSION)
                        ac.SetMode(Aircraft.MISSION);
                    return MAVLink.MAV_RESULT.ACCEPTED;
                case 224: // DO_SET_MISSION_CURRENT
                    if (c.param1 < 0 || c.param1 >= ac.Mission.Count)
                        return MAVLink.MAV_RESULT.DENIED;
                    ac.SetCurrent((int)c.param1);
                    SendMissionCurrent();
                    return MAVLink.MAV_RESULT.ACCEPTED;
                default:
                    return MAVLink.MAV_RESULT.UNSUPPORTED;
            }
        }

        #region Missions
        /// <summary>Asks for the next item of the upload, or ends it with MISSION_ACK once all are in.</summary>
        static void NextUploadStep(MAVLink.MAVLinkMessage m)
        {
            if (upload.Count < uploadCount)
            {
                Send(MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST_INT, new MAVLink.mavlink_mission_request_int_t
                {
                    seq = (ushort)upload.Count, mission_type = (byte)uploadType, target_system = m.sysid, target_component = m.compid
                });
                return;
            }
            Store(uploadType, upload);
            Console.WriteLine("  received " + upload.Count + " items of type " + uploadType);
            MissionAck(m, (byte)uploadType, MAVLink.MAV_MISSION_RESULT.ACCEPTED);
            uploadType = -1;
        }

        static void Store(int type, List<MAVLink.mavlink_mission_item_int_t> items)
        {
            lists[type] = items;
            if (type == 0)
            {
                ac.Mission = items;
                ac.SetCurrent(0);
            }
        }

        static void SendItem(byte type, ushort seq, MAVLink.MAVLinkMessage m)
        {
            if (type > 2 || seq >= lists[type].Count)
            {
                MissionAck(m, type, MAVLink.MAV_MISSION_RESULT.INVALID_SEQUENCE);
                return;
            }
            var item = lists[type][seq];
            item.target_system = m.sysid;
            item.target_component = m.compid;
            item.mission_type = type;
            item.current = (byte)(type == 0 && seq == ac.Current ? 1 : 0);
            Send(MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT, item);
        }

        static void MissionAck(MAVLink.MAVLinkMessage m, byte type, MAVLink.MAV_MISSION_RESULT result)
        {
            Send(MAVLink.MAVLINK_MSG_ID.MISSION_ACK, new MAVLink.mavlink_mission_ack_t { type = (byte)result, mission_type = type, target_system = m.sysid, target_component = m.compid });
        }

        static void SendMissionCurrent()
        {
            int count = ac.Mission.Count;
            bool inMission = ac.CustomMode == Aircraft.MISSION;
            Send(MAVLink.MAVLINK_MSG_ID.MISSION_CURRENT, new MAVLink.mavlink_mission_current_t
            {
                seq = (ushort)Math.Min(ac.Current, Math.Max(count - 1, 0)),
                total = (ushort)count,
                // MISSION_STATE: 1 none, 2 not started, 3 active, 4 paused, 5 complete
                mission_state = (byte)(count == 0 ? 1 : ac.Current >= count ? 5 : inMission ? 3 : ac.Current == 0 ? 2 : 4),
                mission_mode = (byte)(inMission ? 1 : 2)
            });
        }
        #endregion

        /// <summary>Sends the next chunks of the requested log; a chunk shorter than 90 bytes (maybe empty) ends it.</summary>
        static void StreamLog(int chunks)
        {
            for (int i = 0; i < chunks && logId >= 0; i++)
            {
                long size = LogSizes[logId];
                if (logOfs >= logEnd || logOfs > size)
                {
                    logId = -1;
                    break;
                }
                int count = (int)Math.Min(90, Math.Min(size - logOfs, logEnd - logOfs));
                var data = new byte[90];
                for (int n = 0; n < count; n++)
                    data[n] = (byte)((logId * 31 + (logOfs + n) * 7) & 0xFF);
                Send(MAVLink.MAVLINK_MSG_ID.LOG_DATA, new MAVLink.mavlink_log_data_t { id = (ushort)logId, ofs = (uint)logOfs, count = (byte)count, data = data });
                logOfs += count;
                if (count < 90)
                    logId = -1;
            }
        }

        #region Telemetry
        static void SendTelemetry(int tick)
        {
            uint ms = (uint)boot.ElapsedMilliseconds;
            ulong us = (ulong)ms * 1000;
            double agl = ac.Alt - ac.HomeAlt, yaw = Aircraft.Wrap(ac.Yaw);
            double vn = ac.GroundSpeed * Math.Cos(ac.Course * D2R), ve = ac.GroundSpeed * Math.Sin(ac.Course * D2R);
            Send(MAVLink.MAVLINK_MSG_ID.ATTITUDE, new MAVLink.mavlink_attitude_t
            {
                time_boot_ms = ms, roll = (float)ac.Roll, pitch = (float)ac.Pitch, yaw = (float)(yaw * D2R), yawspeed = (float)ac.YawRate
            });
            Send(MAVLink.MAVLINK_MSG_ID.GLOBAL_POSITION_INT, new MAVLink.mavlink_global_position_int_t
            {
                time_boot_ms = ms, lat = (int)(ac.Lat * 1e7), lon = (int)(ac.Lon * 1e7), alt = (int)(ac.Alt * 1000), relative_alt = (int)(agl * 1000),
                vx = (short)(vn * 100), vy = (short)(ve * 100), vz = (short)(-ac.Climb * 100), hdg = (ushort)((yaw + 360) % 360 * 100)
            });
            if (tick % 2 == 0)
            {
                Send(MAVLink.MAVLINK_MSG_ID.VFR_HUD, new MAVLink.mavlink_vfr_hud_t
                {
                    airspeed = (float)ac.AirSpeed, groundspeed = (float)ac.GroundSpeed, alt = (float)ac.Alt, climb = (float)ac.Climb,
                    heading = (short)((yaw + 360) % 360), throttle = (ushort)ac.Throttle
                });
                Send(MAVLink.MAVLINK_MSG_ID.NAV_CONTROLLER_OUTPUT, new MAVLink.mavlink_nav_controller_output_t
                {
                    nav_roll = (float)(ac.Roll / D2R), nav_pitch = (float)(ac.Pitch / D2R), alt_error = ac.Armed ? (float)(ac.NavAlt - ac.Alt) : 0,
                    aspd_error = ac.Vtol == Aircraft.FW ? (float)(ac.TargetAirspeed - ac.AirSpeed) : 0,
                    nav_bearing = (short)ac.NavBearing, target_bearing = (short)ac.NavBearing, wp_dist = (ushort)Math.Min(ac.WpDistance, 65535)
                });
                Send(MAVLink.MAVLINK_MSG_ID.ACTUATOR_CONTROL_TARGET, new MAVLink.mavlink_actuator_control_target_t
                {
                    time_usec = us, group_mlx = 0, controls = new[] { (float)ac.RollCmd, (float)ac.PitchCmd, 0, (float)(ac.Throttle / 100), 0, 0, 0, 0 }
                });
            }
            if (tick % 5 == 0)
            {
                // eph, epv and the satellite count are fixed values. They do not change with time
                // or geometry as a real receiver's figures do.
                Send(MAVLink.MAVLINK_MSG_ID.GPS_RAW_INT, new MAVLink.mavlink_gps_raw_int_t
                {
                    time_usec = us, lat = ac.GpsOff ? 0 : (int)(ac.Lat * 1e7), lon = ac.GpsOff ? 0 : (int)(ac.Lon * 1e7), alt = (int)(ac.Alt * 1000),
                    eph = 70, epv = 110, vel = (ushort)(ac.GroundSpeed * 100), cog = (ushort)(ac.Course * 100),
                    fix_type = (byte)(ac.GpsOff ? 0 : 3), satellites_visible = (byte)(ac.GpsOff ? 0 : 16)
                });
                const uint sensors = 1 | 2 | 4 | 8 | 16 | 32 | 1024 | 2048 | 4096 | 8192 | 16384 | 32768 | 65536 | 2097152 | 16777216 | 33554432 | 268435456;
                // load is fixed at 250, which is 25% in MAVLink's tenths of a percent. A real
                // autopilot reports its measured processor load.
                Send(MAVLink.MAVLINK_MSG_ID.SYS_STATUS, new MAVLink.mavlink_sys_status_t
                {
                    onboard_control_sensors_present = sensors, onboard_control_sensors_enabled = sensors,
                    onboard_control_sensors_health = ac.GpsOff ? sensors & ~32u : sensors, load = 250,
                    voltage_battery = (ushort)(Voltage() * 1000), current_battery = (short)(ac.Amps * 100), battery_remaining = (sbyte)(Remaining() * 100)
                });
                byte landed = (byte)(!ac.InAir ? MAVLink.MAV_LANDED_STATE.ON_GROUND
                    : ac.CustomMode == Aircraft.TAKEOFF || ac.CustomMode == Aircraft.VTOL_TAKEOFF ? MAVLink.MAV_LANDED_STATE.TAKEOFF
                    : ac.Climb < -0.3 && ac.Vtol == Aircraft.MC ? MAVLink.MAV_LANDED_STATE.LANDING : MAVLink.MAV_LANDED_STATE.IN_AIR);
                Send(MAVLink.MAVLINK_MSG_ID.EXTENDED_SYS_STATE, new MAVLink.mavlink_extended_sys_state_t { vtol_state = ac.Vtol, landed_state = landed });
                Send(MAVLink.MAVLINK_MSG_ID.DISTANCE_SENSOR, new MAVLink.mavlink_distance_sensor_t
                {
                    time_boot_ms = ms, min_distance = 10, max_distance = 4000, current_distance = (ushort)Aircraft.Clamp(agl * 100 + 10, 10, 4000), orientation = 25
                });
            }
            if (tick % 10 == 0)
            {
                bool auto = (ac.CustomMode >> 16 & 0xFF) == 4;
                Send(MAVLink.MAVLINK_MSG_ID.HEARTBEAT, new MAVLink.mavlink_heartbeat_t
                {
                    custom_mode = ac.CustomMode, type = (byte)MAVLink.MAV_TYPE.VTOL_FIXEDROTOR, autopilot = (byte)MAVLink.MAV_AUTOPILOT.PX4,
                    base_mode = (byte)(MAVLink.MAV_MODE_FLAG.CUSTOM_MODE_ENABLED | MAVLink.MAV_MODE_FLAG.STABILIZE_ENABLED
                        | (auto ? MAVLink.MAV_MODE_FLAG.AUTO_ENABLED | MAVLink.MAV_MODE_FLAG.GUIDED_ENABLED : MAVLink.MAV_MODE_FLAG.MANUAL_INPUT_ENABLED)
                        | (ac.Armed ? MAVLink.MAV_MODE_FLAG.SAFETY_ARMED : 0)),
                    system_status = (byte)(ac.Armed ? MAVLink.MAV_STATE.ACTIVE : MAVLink.MAV_STATE.STANDBY), mavlink_version = 3
                });
                double capacity = Find("BAT_CAPACITY").Value, remaining = Remaining();
                var voltages = Enumerable.Repeat(ushort.MaxValue, 10).ToArray();
                voltages[0] = (ushort)(Voltage() * 1000);
                Send(MAVLink.MAVLINK_MSG_ID.BATTERY_STATUS, new MAVLink.mavlink_battery_status_t
                {
                    current_consumed = (int)ac.ConsumedMah, energy_consumed = -1, temperature = (short)((30 + ac.Amps * 0.3) * 100), voltages = voltages,
                    current_battery = (short)(ac.Amps * 100), type = 1, battery_remaining = (sbyte)(remaining * 100),
                    time_remaining = (int)(remaining * capacity / 1000 / ac.Amps * 3600),
                    charge_state = (byte)(remaining > Find("BAT_LOW_THR").Value ? 1 : remaining > Find("BAT_CRIT_THR").Value ? 2 : 3)
                });
                Send(MAVLink.MAVLINK_MSG_ID.GPS2_RAW, new MAVLink.mavlink_gps2_raw_t
                {
                    time_usec = us, lat = ac.GpsOff ? 0 : (int)(ac.Lat * 1e7), lon = ac.GpsOff ? 0 : (int)(ac.Lon * 1e7), alt = (int)(ac.Alt * 1000),
                    eph = 90, epv = 130, vel = (ushort)(ac.GroundSpeed * 100), cog = (ushort)(ac.Course * 100),
                    fix_type = (byte)(ac.GpsOff ? 0 : 3), satellites_visible = (byte)(ac.GpsOff ? 0 : 14)
                });
                // signal fades with the distance from home
                byte rssi = (byte)Aircraft.Clamp(220 - ac.Distance(ac.HomeLat, ac.HomeLon) / 100, 30, 220);
                Send(MAVLink.MAVLINK_MSG_ID.RADIO_STATUS, new MAVLink.mavlink_radio_status_t { rssi = rssi, remrssi = (byte)Math.Max(rssi - 5, 0), txbuf = 100, noise = 40, remnoise = 42 });
                // ESTIMATOR_STATUS flags: attitude, velocity h/v, position h rel/abs, v abs, AGL, predicted h rel/abs
                Send(MAVLink.MAVLINK_MSG_ID.ESTIMATOR_STATUS, new MAVLink.mavlink_estimator_status_t
                {
                    time_usec = us, flags = (ushort)(ac.GpsOff ? 1 | 4 | 32 | 64 : 1 | 2 | 4 | 8 | 16 | 32 | 64 | 256 | 512),
                    vel_ratio = 0.1f, pos_horiz_ratio = ac.GpsOff ? 0 : 0.1f, pos_vert_ratio = 0.1f, mag_ratio = 0.05f,
                    pos_horiz_accuracy = (float)ac.PosAccuracy, pos_vert_accuracy = 1.5f
                });
                Send(MAVLink.MAVLINK_MSG_ID.WIND_COV, new MAVLink.mavlink_wind_cov_t
                {
                    time_usec = us, wind_x = (float)ac.WindN, wind_y = (float)ac.WindE, var_horiz = 0.5f, var_vert = 0.5f, wind_alt = (float)ac.Alt
                });
                SendMissionCurrent();
                SendHome();
                if (ac.CustomMode == Aircraft.LOITER)
                    SendTarget();
            }
        }

        static double Remaining() => Aircraft.Clamp(1 - ac.ConsumedMah / Find("BAT_CAPACITY").Value, 0, 1);

        static double Voltage() => Find("BAT_N_CELLS").Value * (3.5 + 0.7 * Remaining()) - ac.Amps * 0.01;

        static void SendHome()
        {
            Send(MAVLink.MAVLINK_MSG_ID.HOME_POSITION, new MAVLink.mavlink_home_position_t
            {
                latitude = (int)(ac.HomeLat * 1e7), longitude = (int)(ac.HomeLon * 1e7), altitude = (int)(ac.HomeAlt * 1000),
                q = new float[] { 1, 0, 0, 0 }, time_usec = (ulong)boot.ElapsedMilliseconds * 1000
            });
        }

        /// <summary>The hold point the aircraft loiters around.</summary>
        static void SendTarget()
        {
            Send(MAVLink.MAVLINK_MSG_ID.POSITION_TARGET_GLOBAL_INT, new MAVLink.mavlink_position_target_global_int_t
            {
                time_boot_ms = (uint)boot.ElapsedMilliseconds, lat_int = (int)(ac.HoldLat * 1e7), lon_int = (int)(ac.HoldLon * 1e7), alt = (float)ac.HoldAlt,
                type_mask = 0x0FF8, coordinate_frame = (byte)MAVLink.MAV_FRAME.GLOBAL_INT
            });
        }
        #endregion
    }
}
