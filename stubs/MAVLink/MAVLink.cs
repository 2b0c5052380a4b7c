// Stand-in for the MAVLink protocol library (global class MAVLink): enums, MAVLinkMessage and
// MAVLink 2 framing with CRC-16/MCRF4XX and each message's CRC extra. Only the messages in
// MAVLink.Messages.cs are known; frames of other messages are skipped.
//
// API:
//   byte[] MAVLink.GeneratePacket(uint msgid, object payload, byte sysid, byte compid, byte seq)
//       -> one MAVLink 2 frame; `payload` is the matching mavlink_*_t struct. Trailing zero bytes
//          of the payload are cut off (at least one byte stays), as MAVLink 2 does.
//   MAVLink.MAVLinkParser: feed received bytes, get the messages whose frames have a good CRC:
//       List<MAVLinkMessage> Parse(byte[] data, int offset, int count)   or
//       MAVLinkMessage Add(byte b)   (null until a frame completes)
//       counters BadCrc, PacketsReceived, PacketsLost (sequence gaps per sysid/compid)
//   MAVLinkMessage: msgid, sysid, compid, seq, payload (zero-filled to the full length),
//       buffer (the raw frame), ismavlink2, ToStructure<T>(), Data (payload as its struct, or null), rxtime
//   MAVLink.Serialize(object payload) / MAVLink.Deserialize(Type, byte[]) -> struct <-> wire bytes
//   MAVLink.GetMessageInfo(uint msgid) -> MessageInfo (name, crc extra, lengths, struct type) or null
//   MAVLink.GetString(byte[]) / MAVLink.GetBytes(string, int length) for char[] fields
//       (param_id, text): NUL-terminated/padded ASCII.
// MAVLink 1 frames (0xFE) are also accepted on receive; sending is always MAVLink 2, unsigned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

public partial class MAVLink
{
    public const byte MAVLINK_STX = 0xFD;
    public const byte MAVLINK_STX_MAVLINK1 = 0xFE;
    public const int MAVLINK_NUM_HEADER_BYTES = 10;
    public const int MAVLINK_NUM_CHECKSUM_BYTES = 2;
    public const int MAVLINK_SIGNATURE_BLOCK_LEN = 13;
    public const byte MAVLINK_IFLAG_SIGNED = 0x01;

    public enum MAV_CMD : ushort
    {
        WAYPOINT = 16, LOITER_UNLIM = 17, LOITER_TURNS = 18, LOITER_TIME = 19, RETURN_TO_LAUNCH = 20,
        LAND = 21, TAKEOFF = 22, LOITER_TO_ALT = 31, VTOL_TAKEOFF = 84, VTOL_LAND = 85, DELAY = 93,
        CONDITION_DELAY = 112, CONDITION_DISTANCE = 114, CONDITION_YAW = 115,
        DO_SET_MODE = 176, DO_JUMP = 177, DO_CHANGE_SPEED = 178, DO_SET_HOME = 179, DO_SET_PARAMETER = 180,
        DO_SET_RELAY = 181, DO_SET_SERVO = 183, DO_LAND_START = 189, DO_REPOSITION = 192,
        DO_PAUSE_CONTINUE = 193, DO_SET_ROI_LOCATION = 195, DO_SET_ROI_NONE = 197, DO_DIGICAM_CONTROL = 203,
        DO_MOUNT_CONTROL = 205, DO_SET_CAM_TRIGG_DIST = 206, DO_FENCE_ENABLE = 207,
        DO_SET_CAM_TRIGG_INTERVAL = 214, PREFLIGHT_CALIBRATION = 241, PREFLIGHT_STORAGE = 245,
        PREFLIGHT_REBOOT_SHUTDOWN = 246, MISSION_START = 300, COMPONENT_ARM_DISARM = 400,
        GET_HOME_POSITION = 410, SET_MESSAGE_INTERVAL = 511, REQUEST_MESSAGE = 512,
        IMAGE_START_CAPTURE = 2000, DO_VTOL_TRANSITION = 3000, FENCE_RETURN_POINT = 5000,
        FENCE_POLYGON_VERTEX_INCLUSION = 5001, FENCE_POLYGON_VERTEX_EXCLUSION = 5002,
        FENCE_CIRCLE_INCLUSION = 5003, FENCE_CIRCLE_EXCLUSION = 5004, RALLY_POINT = 5100
    }

    public enum MAV_FRAME : byte
    {
        GLOBAL = 0, LOCAL_NED = 1, MISSION = 2, GLOBAL_RELATIVE_ALT = 3, LOCAL_ENU = 4, GLOBAL_INT = 5,
        GLOBAL_RELATIVE_ALT_INT = 6, GLOBAL_TERRAIN_ALT = 10, GLOBAL_TERRAIN_ALT_INT = 11
    }

    public enum MAV_VTOL_STATE : byte { UNDEFINED = 0, TRANSITION_TO_FW = 1, TRANSITION_TO_MC = 2, MC = 3, FW = 4 }

    public enum MAV_LANDED_STATE : byte { UNDEFINED = 0, ON_GROUND = 1, IN_AIR = 2, TAKEOFF = 3, LANDING = 4 }

    public enum MAV_MISSION_TYPE : byte { MISSION = 0, FENCE = 1, RALLY = 2, ALL = 255 }

    public enum MAV_MISSION_RESULT : byte
    {
        ACCEPTED = 0, ERROR = 1, UNSUPPORTED_FRAME = 2,
        UNSUPPORTED = 3, NO_SPACE = 4, INVALID = 5,
        INVALID_PARAM1 = 6, INVALID_PARAM2 = 7, INVALID_PARAM3 = 8,
        INVALID_PARAM4 = 9, INVALID_PARAM5_X = 10, INVALID_PARAM6_Y = 11,
        INVALID_PARAM7 = 12, INVALID_SEQUENCE = 13, DENIED = 14,
        OPERATION_CANCELLED = 15
    }

    public enum MAV_RESULT : byte
    {
        ACCEPTED = 0, TEMPORARILY_REJECTED = 1, DENIED = 2, UNSUPPORTED = 3, FAILED = 4, IN_PROGRESS = 5,
        CANCELLED = 6
    }

    public enum MAV_TYPE : byte
    {
        GENERIC = 0, FIXED_WING = 1, QUADROTOR = 2, GCS = 6, VTOL_TAILSITTER_DUOROTOR = 19,
        VTOL_TAILSITTER_QUADROTOR = 20, VTOL_TILTROTOR = 21, VTOL_FIXEDROTOR = 22, VTOL_TAILSITTER = 23
    }

    public enum MAV_AUTOPILOT : byte { GENERIC = 0, ARDUPILOTMEGA = 3, INVALID = 8, PX4 = 12 }

    [Flags]
    public enum MAV_MODE_FLAG : byte
    {
        CUSTOM_MODE_ENABLED = 1, TEST_ENABLED = 2, AUTO_ENABLED = 4, GUIDED_ENABLED = 8, STABILIZE_ENABLED = 16,
        HIL_ENABLED = 32, MANUAL_INPUT_ENABLED = 64, SAFETY_ARMED = 128
    }

    public enum MAV_STATE : byte
    {
        UNINIT = 0, BOOT = 1, CALIBRATING = 2, STANDBY = 3, ACTIVE = 4, CRITICAL = 5, EMERGENCY = 6,
        POWEROFF = 7, FLIGHT_TERMINATION = 8
    }

    public enum MAV_SEVERITY : byte
    {
        EMERGENCY = 0, ALERT = 1, CRITICAL = 2, ERROR = 3, WARNING = 4, NOTICE = 5, INFO = 6, DEBUG = 7
    }

    public enum MAV_PARAM_TYPE : byte
    {
        UINT8 = 1, INT8 = 2, UINT16 = 3, INT16 = 4, UINT32 = 5, INT32 = 6, UINT64 = 7, INT64 = 8, REAL32 = 9,
        REAL64 = 10
    }

    [Flags]
    public enum MAV_SYS_STATUS_SENSOR : uint
    {
        _3D_GYRO = 1, _3D_ACCEL = 2, _3D_MAG = 4, ABSOLUTE_PRESSURE = 8, DIFFERENTIAL_PRESSURE = 16, GPS = 32,
        OPTICAL_FLOW = 64, VISION_POSITION = 128, LASER_POSITION = 256, EXTERNAL_GROUND_TRUTH = 512,
        ANGULAR_RATE_CONTROL = 1024, ATTITUDE_STABILIZATION = 2048, YAW_POSITION = 4096,
        Z_ALTITUDE_CONTROL = 8192, XY_POSITION_CONTROL = 16384, MOTOR_OUTPUTS = 32768, RC_RECEIVER = 65536,
        _3D_GYRO2 = 131072, _3D_ACCEL2 = 262144, _3D_MAG2 = 524288, GEOFENCE = 1048576, AHRS = 2097152,
        TERRAIN = 4194304, REVERSE_MOTOR = 8388608, LOGGING = 16777216, BATTERY = 33554432,
        PROXIMITY = 67108864, SATCOM = 134217728, PREARM_CHECK = 268435456, OBSTACLE_AVOIDANCE = 536870912,
        PROPULSION = 1073741824
    }

    public class MessageInfo
    {
        public readonly uint msgid;
        public readonly string name;
        public readonly byte crc;
        public readonly int minlength;
        public readonly int length;
        public readonly Type type;

        public MessageInfo(uint msgid, string name, byte crc, int minlength, int length, Type type)
        {
            this.msgid = msgid; this.name = name; this.crc = crc;
            this.minlength = minlength; this.length = length; this.type = type;
        }
    }

    static Dictionary<uint, MessageInfo> infoById;

    public static MessageInfo GetMessageInfo(uint msgid)
    {
        // Built on first use: the table lives in another file of this partial class.
        if (infoById == null)
            infoById = MESSAGE_INFOS.ToDictionary(i => i.msgid);
        MessageInfo info;
        return infoById.TryGetValue(msgid, out info) ? info : null;
    }

    public class MAVLinkMessage
    {
        public uint msgid;
        public byte sysid;
        public byte compid;
        public byte seq;
        public bool ismavlink2;
        /// <summary>The payload, zero-filled to the message's full length.</summary>
        public byte[] payload;
        /// <summary>The whole frame as received.</summary>
        public byte[] buffer;
        public DateTime rxtime = DateTime.Now;

        object data;

        /// <summary>The payload as its mavlink_*_t struct (boxed).</summary>
        public object Data
        {
            get
            {
                if (data == null)
                {
                    MessageInfo info = GetMessageInfo(msgid);
                    if (info != null)
                        data = Deserialize(info.type, payload);
                }
                return data;
            }
        }

        public T ToStructure<T>() where T : struct
        {
            return (T)Deserialize(typeof(T), payload);
        }

        public override string ToString()
        {
            MessageInfo info = GetMessageInfo(msgid);
            return string.Format("{0} sys {1} comp {2} seq {3}", info != null ? info.name : msgid.ToString(), sysid, compid, seq);
        }
    }

    // ---- CRC-16/MCRF4XX (X.25), as MAVLink uses it ----

    public static ushort CrcAccumulate(byte b, ushort crc)
    {
        byte tmp = (byte)(b ^ (byte)(crc & 0xff));
        tmp ^= (byte)(tmp << 4);
        return (ushort)((crc >> 8) ^ (tmp << 8) ^ (tmp << 3) ^ (tmp >> 4));
    }

    public static ushort CrcCalculate(byte[] buffer, int offset, int count)
    {
        ushort crc = 0xffff;
        for (int i = offset; i < offset + count; i++)
            crc = CrcAccumulate(buffer[i], crc);
        return crc;
    }

    // ---- payload struct <-> bytes (fields in declaration = wire order, little endian) ----

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

    static FieldInfo[] GetFields(Type type)
    {
        lock (fieldCache)
        {
            FieldInfo[] fields;
            if (!fieldCache.TryGetValue(type, out fields))
            {
                fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
                fieldCache[type] = fields;
            }
            return fields;
        }
    }

    static int ArrayLength(FieldInfo field)
    {
        var attr = (MarshalAsAttribute)field.GetCustomAttributes(typeof(MarshalAsAttribute), false).FirstOrDefault();
        return attr != null ? attr.SizeConst : 0;
    }

    /// <summary>Full payload bytes of a mavlink_*_t struct (null arrays are sent as zeros).</summary>
    public static byte[] Serialize(object payload)
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter w = new BinaryWriter(ms);
        foreach (FieldInfo f in GetFields(payload.GetType()))
        {
            object value = f.GetValue(payload);
            if (f.FieldType.IsArray)
            {
                Array arr = (Array)value;
                Type et = f.FieldType.GetElementType();
                for (int i = 0; i < ArrayLength(f); i++)
                    WriteValue(w, et, arr != null && i < arr.Length ? arr.GetValue(i) : Activator.CreateInstance(et));
            }
            else
                WriteValue(w, f.FieldType, value);
        }
        return ms.ToArray();
    }

    static void WriteValue(BinaryWriter w, Type t, object v)
    {
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Byte: w.Write((byte)v); break;
            case TypeCode.SByte: w.Write((sbyte)v); break;
            case TypeCode.UInt16: w.Write((ushort)v); break;
            case TypeCode.Int16: w.Write((short)v); break;
            case TypeCode.UInt32: w.Write((uint)v); break;
            case TypeCode.Int32: w.Write((int)v); break;
            case TypeCode.UInt64: w.Write((ulong)v); break;
            case TypeCode.Int64: w.Write((long)v); break;
            case TypeCode.Single: w.Write((float)v); break;
            case TypeCode.Double: w.Write((double)v); break;
            default: throw new NotSupportedException(t.Name);
        }
    }

    static object ReadValue(BinaryReader r, Type t)
    {
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Byte: return r.ReadByte();
            case TypeCode.SByte: return r.ReadSByte();
            case TypeCode.UInt16: return r.ReadUInt16();
            case TypeCode.Int16: return r.ReadInt16();
            case TypeCode.UInt32: return r.ReadUInt32();
            case TypeCode.Int32: return r.ReadInt32();
            case TypeCode.UInt64: return r.ReadUInt64();
            case TypeCode.Int64: return r.ReadInt64();
            case TypeCode.Single: return r.ReadSingle();
            case TypeCode.Double: return r.ReadDouble();
            default: throw new NotSupportedException(t.Name);
        }
    }

    /// <summary>Reads a struct from payload bytes; bytes missing at the end count as zero.</summary>
    public static object Deserialize(Type type, byte[] payload)
    {
        FieldInfo[] fields = GetFields(type);
        int size = 0;
        foreach (FieldInfo f in fields)
            size += f.FieldType.IsArray ? ArrayLength(f) * Marshal.SizeOf(f.FieldType.GetElementType()) : Marshal.SizeOf(f.FieldType);
        byte[] full = new byte[Math.Max(size, payload.Length)];
        Array.Copy(payload, full, payload.Length);

        BinaryReader r = new BinaryReader(new MemoryStream(full));
        object result = Activator.CreateInstance(type);
        foreach (FieldInfo f in fields)
        {
            if (f.FieldType.IsArray)
            {
                Type et = f.FieldType.GetElementType();
                Array arr = Array.CreateInstance(et, ArrayLength(f));
                for (int i = 0; i < arr.Length; i++)
                    arr.SetValue(ReadValue(r, et), i);
                f.SetValue(result, arr);
            }
            else
                f.SetValue(result, ReadValue(r, f.FieldType));
        }
        return result;
    }

    // ---- char[] fields ----

    public static string GetString(byte[] chars)
    {
        if (chars == null) return "";
        int len = Array.IndexOf(chars, (byte)0);
        return Encoding.ASCII.GetString(chars, 0, len < 0 ? chars.Length : len);
    }

    public static byte[] GetBytes(string text, int length)
    {
        byte[] result = new byte[length];
        byte[] src = Encoding.ASCII.GetBytes(text ?? "");
        Array.Copy(src, result, Math.Min(src.Length, length));
        return result;
    }

    // ---- framing ----

    /// <summary>Packs one MAVLink 2 frame around the payload struct of message msgid.</summary>
    public static byte[] GeneratePacket(uint msgid, object payload, byte sysid, byte compid, byte seq)
    {
        MessageInfo info = GetMessageInfo(msgid);
        if (info == null)
            throw new ArgumentException("Unknown MAVLink message " + msgid);
        byte[] data = Serialize(payload);

        // MAVLink 2 drops trailing zero bytes of the payload, keeping at least one.
        int len = data.Length;
        while (len > 1 && data[len - 1] == 0)
            len--;

        byte[] packet = new byte[MAVLINK_NUM_HEADER_BYTES + len + MAVLINK_NUM_CHECKSUM_BYTES];
        packet[0] = MAVLINK_STX;
        packet[1] = (byte)len;
        packet[2] = 0; // incompat flags
        packet[3] = 0; // compat flags
        packet[4] = seq;
        packet[5] = sysid;
        packet[6] = compid;
        packet[7] = (byte)(msgid & 0xff);
        packet[8] = (byte)((msgid >> 8) & 0xff);
        packet[9] = (byte)((msgid >> 16) & 0xff);
        Array.Copy(data, 0, packet, MAVLINK_NUM_HEADER_BYTES, len);

        ushort crc = CrcCalculate(packet, 1, MAVLINK_NUM_HEADER_BYTES - 1 + len);
        crc = CrcAccumulate(info.crc, crc);
        packet[MAVLINK_NUM_HEADER_BYTES + len] = (byte)(crc & 0xff);
        packet[MAVLINK_NUM_HEADER_BYTES + len + 1] = (byte)(crc >> 8);
        return packet;
    }

    /// <summary>Frame parser for a MAVLink 2 (and 1) byte stream.</summary>
    public class MAVLinkParser
    {
        readonly List<byte> frame = new List<byte>(300);
        int needed;
        readonly Queue<MAVLinkMessage> ready = new Queue<MAVLinkMessage>();
        readonly Dictionary<int, byte> lastSeq = new Dictionary<int, byte>();

        public int BadCrc;
        public int PacketsReceived;
        public int PacketsLost;

        /// <summary>Adds received bytes; returns every message whose frame completed with a good CRC.</summary>
        public List<MAVLinkMessage> Parse(byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                Process(data[i]);
            List<MAVLinkMessage> result = ready.ToList();
            ready.Clear();
            return result;
        }

        /// <summary>Adds one byte; returns a completed message or null. (Should one byte complete
        /// two messages, the second one is returned by the next call.)</summary>
        public MAVLinkMessage Add(byte b)
        {
            Process(b);
            return ready.Count > 0 ? ready.Dequeue() : null;
        }

        void Process(byte b)
        {
            if (frame.Count == 0)
            {
                if (b == MAVLINK_STX || b == MAVLINK_STX_MAVLINK1)
                {
                    frame.Add(b);
                    needed = 0;
                }
                return;
            }

            frame.Add(b);
            bool v2 = frame[0] == MAVLINK_STX;
            int headerLen = v2 ? MAVLINK_NUM_HEADER_BYTES : 6;

            if (frame.Count == 2)
                needed = headerLen + b + MAVLINK_NUM_CHECKSUM_BYTES;
            if (v2 && frame.Count == 3 && (b & MAVLINK_IFLAG_SIGNED) != 0)
                needed += MAVLINK_SIGNATURE_BLOCK_LEN;
            if (needed == 0 || frame.Count < needed)
                return;

            byte[] buf = frame.ToArray();
            frame.Clear();

            int len = buf[1];
            uint msgid = v2 ? (uint)(buf[7] | (buf[8] << 8) | (buf[9] << 16)) : buf[5];
            MessageInfo info = GetMessageInfo(msgid);
            bool good = false;
            if (info != null)
            {
                ushort crc = CrcAccumulate(info.crc, CrcCalculate(buf, 1, headerLen - 1 + len));
                good = buf[headerLen + len] == (byte)(crc & 0xff) && buf[headerLen + len + 1] == (byte)(crc >> 8);
                if (!good)
                    BadCrc++;
            }
            if (!good)
            {
                // A bad frame, or one of a message this library does not know (it cannot be
                // checked): parse again from the byte after its start byte.
                for (int i = 1; i < buf.Length; i++)
                    Process(buf[i]);
                return;
            }

            MAVLinkMessage msg = new MAVLinkMessage
            {
                msgid = msgid,
                ismavlink2 = v2,
                seq = buf[v2 ? 4 : 2],
                sysid = buf[v2 ? 5 : 3],
                compid = buf[v2 ? 6 : 4],
                buffer = buf,
                payload = new byte[Math.Max(info.length, len)]
            };
            Array.Copy(buf, headerLen, msg.payload, 0, len);

            PacketsReceived++;
            int key = (msg.sysid << 8) | msg.compid;
            byte last;
            if (lastSeq.TryGetValue(key, out last))
                PacketsLost += (byte)(msg.seq - last - 1);
            lastSeq[key] = msg.seq;
            ready.Enqueue(msg);
        }
    }
}
