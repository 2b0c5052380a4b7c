/*
 * Sorts mission command ids into navigation items and map-drawable items. isWaypointDrawable first
 * checks its own list of non-navigation commands, then falls back to isNavigationCommand, so every
 * navigation id is also drawable. The Locationwp overload only forwards the item's id.
 * GetAvailableModes builds a fresh list of mode names on each call.
 */
using System.Collections.Generic;
using torsaFen.MissionStorage;

namespace Utilities
{
    /// <summary>Mission-command classes and the flight modes offered to the operator.</summary>
    public static class Common
    {
        /// <summary>Items that move the vehicle to a position of their own.</summary>
        public static bool isNavigationCommand(ushort id)
        {
            switch (id)
            {
                case (ushort)MAVLink.MAV_CMD.WAYPOINT:
                case (ushort)MAVLink.MAV_CMD.LOITER_UNLIM:
                case (ushort)MAVLink.MAV_CMD.LOITER_TURNS:
                case (ushort)MAVLink.MAV_CMD.LOITER_TIME:
                case (ushort)MAVLink.MAV_CMD.LAND:
                case (ushort)MAVLink.MAV_CMD.TAKEOFF:
                case (ushort)MAVLink.MAV_CMD.LOITER_TO_ALT:
                case (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF:
                case (ushort)MAVLink.MAV_CMD.VTOL_LAND:
                // The planner's survey and corridor ids share this ushort switch with MAVLink
                // command ids, so these non-MAVLink items count as navigation items too.
                case (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID:
                case (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID:
                    return true;
                default:
                    return false;
            }
        }

        public static bool isNavigationCommand(Locationwp wp)
        {
            return isNavigationCommand(wp.id);
        }

        /// <summary>Items the map shows: navigation items and the commands it draws under them.</summary>
        public static bool isWaypointDrawable(ushort id)
        {
            switch (id)
            {
                case (ushort)MAVLink.MAV_CMD.RETURN_TO_LAUNCH:
                case (ushort)MAVLink.MAV_CMD.CONDITION_DELAY:
                case (ushort)MAVLink.MAV_CMD.DO_JUMP:
                case (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED:
                case (ushort)MAVLink.MAV_CMD.DO_LAND_START:
                case (ushort)MAVLink.MAV_CMD.DO_SET_ROI_LOCATION:
                case (ushort)MAVLink.MAV_CMD.DO_DIGICAM_CONTROL:
                case (ushort)MAVLink.MAV_CMD.DO_SET_CAM_TRIGG_DIST:
                case (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION:
                    return true;
                default:
                    // Any id not listed above is drawable only when it is a navigation command.
                    // For example, WAYPOINT falls through to here and returns true, while an
                    // unlisted DO_ command returns false.
                    return isNavigationCommand(id);
            }
        }

        /// <summary>
        /// Flight-mode names (PX4 modes) in the vocabulary of MAVCurrentState.VehicleFlightMode and
        /// MAVConnection.setFlightModeAndValidate.
        /// </summary>
        public static List<string> GetAvailableModes()
        {
            // Each call returns a new list, so a caller may change it without affecting other
            // callers.
            return new List<string> { "MANUAL", "STABILIZED", "ALTCTL", "POSCTL", "TAKEOFF", "LOITER", "MISSION", "RETURN", "LAND" };
        }
    }
}
