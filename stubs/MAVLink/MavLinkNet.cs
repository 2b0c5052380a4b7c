// Stand-in for the MAVLink library's MavLinkNet enums, with MAVLink's numbers. Where the program
// spells a member two ways, both names are members with the same value.
namespace MavLinkNet
{
    /// <summary>
    /// Only the commands that the program uses are listed here. The MAVLink library's enum lists
    /// every command that MAVLink defines.
    /// </summary>
    public enum MavCmd : ushort
    {
        MAV_CMD_NAV_WAYPOINT = 16,
        MAV_CMD_NAV_LOITER_UNLIM = 17,
        MAV_CMD_NAV_RETURN_TO_LAUNCH = 20,
        MAV_CMD_NAV_LAND = 21,
        MAV_CMD_NAV_TAKEOFF = 22,
        MAV_CMD_DO_SET_MODE = 176,
        MAV_CMD_DO_CHANGE_SPEED = 178,
        MAV_CMD_DO_SET_HOME = 179,
        MAV_CMD_DO_SET_RELAY = 181,
        MAV_CMD_DO_SET_SERVO = 183,
        MAV_CMD_DO_REPOSITION = 192,
        MAV_CMD_DO_SET_ROI_LOCATION = 195,
        MAV_CMD_DO_DIGICAM_CONTROL = 203,
        DoDigicamControl = 203,
        MAV_CMD_PREFLIGHT_REBOOT_SHUTDOWN = 246,
        PREFLIGHT_REBOOT_SHUTDOWN = 246,
        MAV_CMD_MISSION_START = 300,
        MAV_CMD_COMPONENT_ARM_DISARM = 400,
        MAV_CMD_GET_HOME_POSITION = 410,
        MAV_CMD_SET_MESSAGE_INTERVAL = 511,
        MAV_CMD_REQUEST_MESSAGE = 512,
        MAV_CMD_DO_VTOL_TRANSITION = 3000
    }

    public enum MavVtolState : byte
    {
        MAV_VTOL_STATE_UNDEFINED = 0,
        MAV_VTOL_STATE_TRANSITION_TO_FW = 1,
        MAV_VTOL_STATE_TRANSITION_TO_MC = 2,
        MAV_VTOL_STATE_MC = 3,
        MAV_VTOL_STATE_FW = 4,
        UNDEFINED = 0,
        TRANSITION_TO_FW = 1,
        TRANSITION_TO_MC = 2,
        MC = 3,
        FW = 4
    }

    public enum GpsFixType : byte
    {
        NoGps = 0,
        NoFix = 1,
        Fix2D = 2,
        Fix3D = 3,
        Dgps = 4,
        RtkFloat = 5,
        RtkFixed = 6,
        Static = 7,
        Ppp = 8,
        NO_GPS = 0,
        NO_FIX = 1
    }
}
