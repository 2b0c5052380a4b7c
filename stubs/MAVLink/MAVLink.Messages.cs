// Stand-in for the MAVLink protocol library: the message ids, the payload structs and their
// CRC extras and lengths, from the message definitions of MAVLink common.xml (CRC extra = CRC of
// "NAME " and each base field's "type name " + array length). Each struct lists its fields in wire
// order: base fields by size, extensions last.
using System;
using System.Runtime.InteropServices;

public partial class MAVLink
{
    /// <summary>
    /// Only these ids and the matching entries of MESSAGE_INFOS exist in this stub. The library's
    /// enum and table cover every message of its dialects, so any other id that arrives has no
    /// name, CRC extra or struct here. Code that names one of those other messages will not compile
    /// against this stub.
    /// </summary>
    public enum MAVLINK_MSG_ID : uint
    {
        HEARTBEAT = 0,
        SYS_STATUS = 1,
        SET_MODE = 11,
        PARAM_REQUEST_READ = 20,
        PARAM_REQUEST_LIST = 21,
        PARAM_VALUE = 22,
        PARAM_SET = 23,
        GPS_RAW_INT = 24,
        ATTITUDE = 30,
        GLOBAL_POSITION_INT = 33,
        SERVO_OUTPUT_RAW = 36,
        MISSION_REQUEST = 40,
        MISSION_SET_CURRENT = 41,
        MISSION_CURRENT = 42,
        MISSION_REQUEST_LIST = 43,
        MISSION_COUNT = 44,
        MISSION_CLEAR_ALL = 45,
        MISSION_ITEM_REACHED = 46,
        MISSION_ACK = 47,
        MISSION_REQUEST_INT = 51,
        NAV_CONTROLLER_OUTPUT = 62,
        MISSION_ITEM_INT = 73,
        VFR_HUD = 74,
        COMMAND_LONG = 76,
        COMMAND_ACK = 77,
        POSITION_TARGET_GLOBAL_INT = 87,
        RADIO_STATUS = 109,
        LOG_REQUEST_LIST = 117,
        LOG_ENTRY = 118,
        LOG_REQUEST_DATA = 119,
        LOG_DATA = 120,
        LOG_REQUEST_END = 122,
        GPS2_RAW = 124,
        DISTANCE_SENSOR = 132,
        ACTUATOR_CONTROL_TARGET = 140,
        BATTERY_STATUS = 147,
        ESTIMATOR_STATUS = 230,
        WIND_COV = 231,
        HOME_POSITION = 242,
        EXTENDED_SYS_STATE = 245,
        STATUSTEXT = 253
    }

    /// <summary>Known messages: id, name, CRC extra, payload length without and with extensions, struct type.</summary>
    public static readonly MessageInfo[] MESSAGE_INFOS =
    {
        new MessageInfo(0, "HEARTBEAT", 50, 9, 9, typeof(mavlink_heartbeat_t)),
        new MessageInfo(1, "SYS_STATUS", 124, 31, 31, typeof(mavlink_sys_status_t)),
        new MessageInfo(11, "SET_MODE", 89, 6, 6, typeof(mavlink_set_mode_t)),
        new MessageInfo(20, "PARAM_REQUEST_READ", 214, 20, 20, typeof(mavlink_param_request_read_t)),
        new MessageInfo(21, "PARAM_REQUEST_LIST", 159, 2, 2, typeof(mavlink_param_request_list_t)),
        new MessageInfo(22, "PARAM_VALUE", 220, 25, 25, typeof(mavlink_param_value_t)),
        new MessageInfo(23, "PARAM_SET", 168, 23, 23, typeof(mavlink_param_set_t)),
        new MessageInfo(24, "GPS_RAW_INT", 24, 30, 52, typeof(mavlink_gps_raw_int_t)),
        new MessageInfo(30, "ATTITUDE", 39, 28, 28, typeof(mavlink_attitude_t)),
        new MessageInfo(33, "GLOBAL_POSITION_INT", 104, 28, 28, typeof(mavlink_global_position_int_t)),
        new MessageInfo(36, "SERVO_OUTPUT_RAW", 222, 21, 21, typeof(mavlink_servo_output_raw_t)),
        new MessageInfo(40, "MISSION_REQUEST", 230, 4, 5, typeof(mavlink_mission_request_t)),
        new MessageInfo(41, "MISSION_SET_CURRENT", 28, 4, 4, typeof(mavlink_mission_set_current_t)),
        new MessageInfo(42, "MISSION_CURRENT", 28, 2, 6, typeof(mavlink_mission_current_t)),
        new MessageInfo(43, "MISSION_REQUEST_LIST", 132, 2, 3, typeof(mavlink_mission_request_list_t)),
        new MessageInfo(44, "MISSION_COUNT", 221, 4, 5, typeof(mavlink_mission_count_t)),
        new MessageInfo(45, "MISSION_CLEAR_ALL", 232, 2, 3, typeof(mavlink_mission_clear_all_t)),
        new MessageInfo(46, "MISSION_ITEM_REACHED", 11, 2, 2, typeof(mavlink_mission_item_reached_t)),
        new MessageInfo(47, "MISSION_ACK", 153, 3, 4, typeof(mavlink_mission_ack_t)),
        new MessageInfo(51, "MISSION_REQUEST_INT", 196, 4, 5, typeof(mavlink_mission_request_int_t)),
        new MessageInfo(62, "NAV_CONTROLLER_OUTPUT", 183, 26, 26, typeof(mavlink_nav_controller_output_t)),
        new MessageInfo(73, "MISSION_ITEM_INT", 38, 37, 38, typeof(mavlink_mission_item_int_t)),
        new MessageInfo(74, "VFR_HUD", 20, 20, 20, typeof(mavlink_vfr_hud_t)),
        new MessageInfo(76, "COMMAND_LONG", 152, 33, 33, typeof(mavlink_command_long_t)),
        new MessageInfo(77, "COMMAND_ACK", 143, 3, 10, typeof(mavlink_command_ack_t)),
        new MessageInfo(87, "POSITION_TARGET_GLOBAL_INT", 150, 51, 51, typeof(mavlink_position_target_global_int_t)),
        new MessageInfo(109, "RADIO_STATUS", 185, 9, 9, typeof(mavlink_radio_status_t)),
        new MessageInfo(117, "LOG_REQUEST_LIST", 128, 6, 6, typeof(mavlink_log_request_list_t)),
        new MessageInfo(118, "LOG_ENTRY", 56, 14, 14, typeof(mavlink_log_entry_t)),
        new MessageInfo(119, "LOG_REQUEST_DATA", 116, 12, 12, typeof(mavlink_log_request_data_t)),
        new MessageInfo(120, "LOG_DATA", 134, 97, 97, typeof(mavlink_log_data_t)),
        new MessageInfo(122, "LOG_REQUEST_END", 203, 2, 2, typeof(mavlink_log_request_end_t)),
        new MessageInfo(124, "GPS2_RAW", 87, 35, 35, typeof(mavlink_gps2_raw_t)),
        new MessageInfo(132, "DISTANCE_SENSOR", 85, 14, 14, typeof(mavlink_distance_sensor_t)),
        new MessageInfo(140, "ACTUATOR_CONTROL_TARGET", 181, 41, 41, typeof(mavlink_actuator_control_target_t)),
        new MessageInfo(147, "BATTERY_STATUS", 154, 36, 41, typeof(mavlink_battery_status_t)),
        new MessageInfo(230, "ESTIMATOR_STATUS", 163, 42, 42, typeof(mavlink_estimator_status_t)),
        new MessageInfo(231, "WIND_COV", 105, 40, 40, typeof(mavlink_wind_cov_t)),
        new MessageInfo(242, "HOME_POSITION", 104, 52, 60, typeof(mavlink_home_position_t)),
        new MessageInfo(245, "EXTENDED_SYS_STATE", 130, 2, 2, typeof(mavlink_extended_sys_state_t)),
        new MessageInfo(253, "STATUSTEXT", 83, 51, 54, typeof(mavlink_statustext_t))
    };

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_heartbeat_t
    {
        public uint custom_mode; public byte type; public byte autopilot; public byte base_mode;
        public byte system_status; public byte mavlink_version;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_sys_status_t
    {
        public uint onboard_control_sensors_present; public uint onboard_control_sensors_enabled;
        public uint onboard_control_sensors_health; public ushort load; public ushort voltage_battery;
        public short current_battery; public ushort drop_rate_comm; public ushort errors_comm;
        public ushort errors_count1; public ushort errors_count2; public ushort errors_count3;
        public ushort errors_count4; public sbyte battery_remaining;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_set_mode_t
    {
        public uint custom_mode; public byte target_system; public byte base_mode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_request_read_t
    {
        public short param_index; public byte target_system; public byte target_component;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] param_id;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_request_list_t
    {
        public byte target_system; public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_value_t
    {
        public float param_value; public ushort param_count; public ushort param_index;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] param_id;
        public byte param_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_param_set_t
    {
        public float param_value; public byte target_system; public byte target_component;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] param_id;
        public byte param_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_gps_raw_int_t
    {
        public ulong time_usec; public int lat; public int lon; public int alt; public ushort eph;
        public ushort epv; public ushort vel; public ushort cog; public byte fix_type;
        public byte satellites_visible;
        // extensions
        public int alt_ellipsoid; public uint h_acc; public uint v_acc; public uint vel_acc;
        public uint hdg_acc; public ushort yaw;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_attitude_t
    {
        public uint time_boot_ms; public float roll; public float pitch; public float yaw;
        public float rollspeed; public float pitchspeed; public float yawspeed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_global_position_int_t
    {
        public uint time_boot_ms; public int lat; public int lon; public int alt; public int relative_alt;
        public short vx; public short vy; public short vz; public ushort hdg;
    }

    /// <summary>
    /// The library's SERVO_OUTPUT_RAW also carries the extension fields servo9_raw to servo16_raw
    /// after port. This struct and its table entry, with 21 for both lengths, stop at port, so
    /// those channels are never read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_servo_output_raw_t
    {
        public uint time_usec; public ushort servo1_raw; public ushort servo2_raw;
        public ushort servo3_raw; public ushort servo4_raw; public ushort servo5_raw;
        public ushort servo6_raw; public ushort servo7_raw; public ushort servo8_raw; public byte port;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_request_t
    {
        public ushort seq; public byte target_system; public byte target_component;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_set_current_t
    {
        public ushort seq; public byte target_system; public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_current_t
    {
        public ushort seq;
        // extensions
        public ushort total; public byte mission_state; public byte mission_mode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_request_list_t
    {
        public byte target_system; public byte target_component;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_count_t
    {
        public ushort count; public byte target_system; public byte target_component;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_clear_all_t
    {
        public byte target_system; public byte target_component;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_item_reached_t
    {
        public ushort seq;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_ack_t
    {
        public byte target_system; public byte target_component; public byte type;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_request_int_t
    {
        public ushort seq; public byte target_system; public byte target_component;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_nav_controller_output_t
    {
        public float nav_roll; public float nav_pitch; public float alt_error; public float aspd_error;
        public float xtrack_error; public short nav_bearing; public short target_bearing;
        public ushort wp_dist;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_mission_item_int_t
    {
        public float param1; public float param2; public float param3; public float param4; public int x;
        public int y; public float z; public ushort seq; public ushort command; public byte target_system;
        public byte target_component; public byte frame; public byte current; public byte autocontinue;
        // extensions
        public byte mission_type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_vfr_hud_t
    {
        public float airspeed; public float groundspeed; public float alt; public float climb;
        public short heading; public ushort throttle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_command_long_t
    {
        public float param1; public float param2; public float param3; public float param4;
        public float param5; public float param6; public float param7; public ushort command;
        public byte target_system; public byte target_component; public byte confirmation;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_command_ack_t
    {
        public ushort command; public byte result;
        // extensions
        public byte progress; public int result_param2; public byte target_system;
        public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_position_target_global_int_t
    {
        public uint time_boot_ms; public int lat_int; public int lon_int; public float alt;
        public float vx; public float vy; public float vz; public float afx; public float afy;
        public float afz; public float yaw; public float yaw_rate; public ushort type_mask;
        public byte coordinate_frame;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_radio_status_t
    {
        public ushort rxerrors; public ushort @fixed; public byte rssi; public byte remrssi;
        public byte txbuf; public byte noise; public byte remnoise;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_log_request_list_t
    {
        public ushort start; public ushort end; public byte target_system; public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_log_entry_t
    {
        public uint time_utc; public uint size; public ushort id; public ushort num_logs;
        public ushort last_log_num;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_log_request_data_t
    {
        public uint ofs; public uint count; public ushort id; public byte target_system;
        public byte target_component;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_log_data_t
    {
        public uint ofs; public ushort id; public byte count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 90)] public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_log_request_end_t
    {
        public byte target_system; public byte target_component;
    }

    /// <summary>
    /// The library's GPS2_RAW has extension fields after dgps_numch. This struct and its table
    /// entry, with 35 for both lengths, end at dgps_numch, so those fields are not read here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_gps2_raw_t
    {
        public ulong time_usec; public int lat; public int lon; public int alt; public uint dgps_age;
        public ushort eph; public ushort epv; public ushort vel; public ushort cog; public byte fix_type;
        public byte satellites_visible; public byte dgps_numch;
    }

    /// <summary>
    /// The library's DISTANCE_SENSOR has extension fields after covariance, including the fields of
    /// view, an orientation quaternion and the signal quality. This struct and its entry of 14 for
    /// both lengths stop at covariance.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_distance_sensor_t
    {
        public uint time_boot_ms; public ushort min_distance; public ushort max_distance;
        public ushort current_distance; public byte type; public byte id; public byte orientation;
        public byte covariance;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_actuator_control_target_t
    {
        public ulong time_usec;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public float[] controls;
        public byte group_mlx;
    }

    /// <summary>
    /// In the library, BATTERY_STATUS has further extensions after charge_state, such as extra cell
    /// voltages and a fault bitmask. This struct ends at charge_state, and its table entry caps the
    /// payload at 41 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_battery_status_t
    {
        public int current_consumed; public int energy_consumed; public short temperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)] public ushort[] voltages;
        public short current_battery; public byte id; public byte battery_function; public byte type;
        public sbyte battery_remaining;
        // extensions
        public int time_remaining; public byte charge_state;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_estimator_status_t
    {
        public ulong time_usec; public float vel_ratio; public float pos_horiz_ratio;
        public float pos_vert_ratio; public float mag_ratio; public float hagl_ratio;
        public float tas_ratio; public float pos_horiz_accuracy; public float pos_vert_accuracy;
        public ushort flags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_wind_cov_t
    {
        public ulong time_usec; public float wind_x; public float wind_y; public float wind_z;
        public float var_horiz; public float var_vert; public float wind_alt; public float horiz_accuracy;
        public float vert_accuracy;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_home_position_t
    {
        public int latitude; public int longitude; public int altitude; public float x; public float y;
        public float z;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] q;
        public float approach_x; public float approach_y; public float approach_z;
        // extensions
        public ulong time_usec;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_extended_sys_state_t
    {
        public byte vtol_state; public byte landed_state;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct mavlink_statustext_t
    {
        public byte severity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public byte[] text;
        // extensions
        public ushort id; public byte chunk_seq;
    }
}
