using GMap.NET;
using torsaFen.Forms.Docking;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>Builds template missions through the map, as if the user placed the items.</summary>
    public class MissionWizard
    {
        private readonly DockMap map;
        private readonly Mission mission;

        public MissionWizard(DockMap map, Mission mission)
        {
            this.map = map;
            this.mission = mission;
        }

        /// <summary>
        /// Simple loiter: VTOL takeoff at home, out along the bearing to a timed loiter at the given
        /// height (turning clockwise or not), back over the approach point and VTOL landing at home.
        /// </summary>
        public void DoMissionWizardLoiterTemplate1(PointLatLng home, double bearingDeg, double heightM, bool clockwise)
        {
            var start = new PointLatLngAlt(home.Lat, home.Lng, 0);
            var exit = start.newpos(bearingDeg, 400);
            var loiter = start.newpos(bearingDeg, 1200);
            var approach = start.newpos(bearingDeg + 180, 400);
            int alt = (int)heightM;

            mission.HomePosition = new Locationwp { lat = home.Lat, lng = home.Lng, alt = (float)srtm.getAltitude(home.Lat, home.Lng).alt };
            map.AddWPToMap(home.Lat, home.Lng, alt, DockMap.GdPlannerTools.TAKEOFF);
            map.AddWPToMap(exit.Lat, exit.Lng, alt, DockMap.GdPlannerTools.WAYPOINT);
            map.AddWPToMap(loiter.Lat, loiter.Lng, alt, DockMap.GdPlannerTools.LOITER, param3: clockwise ? 150 : -150);
            map.AddWPToMap(approach.Lat, approach.Lng, alt, DockMap.GdPlannerTools.WAYPOINT);
            map.AddWPToMap(home.Lat, home.Lng, alt, DockMap.GdPlannerTools.LAND);
        }
    }
}
