// Stands in for the vehicle (a device): the flight model of the simulated VTOL fixed-wing aircraft
// that VehicleSim flies. Flat earth around home, the ground at the home altitude, a steady wind.
// As a multicopter (MC) it climbs, hovers and lands; as an aeroplane (FW) it flies at its airspeed,
// banking into turns. The PX4 flight mode decides where it goes.
using System;
using System.Collections.Generic;

namespace VehicleSim
{
    public class Aircraft
    {
        // PX4 custom modes: main mode << 16 | sub mode << 24 (auto modes have main mode 4)
        public static uint Auto(uint sub) => 4u << 16 | sub << 24;
        public static readonly uint TAKEOFF = Auto(2), LOITER = Auto(3), MISSION = Auto(4), RETURN = Auto(5),
            LAND = Auto(6), PRECLAND = Auto(9), VTOL_TAKEOFF = Auto(10);
        // MAV_VTOL_STATE
        public const byte TO_FW = 1, TO_MC = 2, MC = 3, FW = 4;
        const double D2R = Math.PI / 180, MetresPerDegree = 111320;

        public Func<string, double> Param;
        public Action<int> Reached;
        public Action<byte, string> Say;
        public Action Landed;

        public readonly double StartLat, StartLon, StartAlt;
        public double HomeLat, HomeLon, HomeAlt, Lat, Lon, Alt;
        /// <summary>Course over ground and nose direction in degrees; yaw rate, roll and pitch in radians.</summary>
        public double Course, Yaw, YawRate, Roll, Pitch;
        public double GroundSpeed, AirSpeed, Climb, Throttle, TargetAirspeed;
        /// <summary>What the navigator aims at (NAV_CONTROLLER_OUTPUT) and the control surface commands (-1..1).</summary>
        public double NavAlt, NavBearing, WpDistance, RollCmd, PitchCmd;
        public bool Armed, InAir, GpsOff;
        public uint CustomMode;
        public byte Vtol;
        public double HoldLat, HoldLon, HoldAlt, HoldRadius;
        public List<MAVLink.mavlink_mission_item_int_t> Mission = new List<MAVLink.mavlink_mission_item_int_t>();
        public int Current;
        public double Amps, ConsumedMah, PosAccuracy, AirTime;
        /// <summary>Wind from 250° at 4 m/s, as the velocity it blows with (north, east).</summary>
        public readonly double WindN = 4 * Math.Cos(70 * D2R), WindE = 4 * Math.Sin(70 * D2R);

        double transition, loiterTime;

        public Aircraft(double lat, double lon, double alt)
        {
            StartLat = lat;
            StartLon = lon;
            StartAlt = alt;
        }

        /// <summary>Power-on state: disarmed on the ground at the start point, holding.</summary>
        public void Reset()
        {
            HomeLat = Lat = StartLat;
            HomeLon = Lon = StartLon;
            HomeAlt = Alt = StartAlt;
            Course = Yaw = YawRate = Roll = Pitch = GroundSpeed = AirSpeed = Climb = Throttle = 0;
            Armed = InAir = GpsOff = false;
            Vtol = MC;
            transition = 0;
            ConsumedMah = 0;
            Current = 0;
            TargetAirspeed = Param("FW_AIRSPD_TRIM");
            SetMode(LOITER);
        }

        public void SetMode(uint mode)
        {
            CustomMode = mode;
            loiterTime = 0;
            Hold(Lat, Lon, Alt, 0);
        }

        public void Hold(double lat, double lon, double alt, double radius)
        {
            HoldLat = lat;
            HoldLon = lon;
            HoldAlt = alt;
            HoldRadius = radius;
        }

        /// <summary>Arms on the ground (home becomes the current position); disarms on the ground or when forced.</summary>
        public bool Arm(bool arm, bool force)
        {
            // Being on the ground is the only condition for arming, so it arms even with GpsOff
            // set. PX4 runs preflight checks and refuses to arm when they fail.
            if (arm == Armed)
                return true;
            if (arm)
            {
                if (InAir)
                    return false;
                HomeLat = Lat;
                HomeLon = Lon;
                HomeAlt = Alt;
                Armed = true;
                Say(6, "Armed by external command");
                return true;
            }
            if (InAir && !force)
                return false;
            Armed = false;
            Say(InAir ? (byte)2 : (byte)6, InAir ? "Disarmed in flight" : "Disarmed by external command");
            return true;
        }

        public void StartTransition(byte to)
        {
            if (to == FW ? Vtol == FW || Vtol == TO_FW : Vtol == MC || Vtol == TO_MC)
                return;
            Vtol = to == FW ? TO_FW : TO_MC;
            // Transitions end after a fixed 5 s to fixed-wing or 4 s back, whatever the airspeed.
            // PX4 ends a forward transition only once the airspeed reaches its transition
            // airspeed.
            transition = to == FW ? 5 : 4;
            Say(6, to == FW ? "Transition to fixed-wing" : "Transition to multicopter");
        }

        public void SetCurrent(int seq)
        {
            Current = seq;
            loiterTime = 0;
        }

        public void Step(double dt)
        {
            if (transition > 0 && (transition -= dt) <= 0)
                Vtol = Vtol == TO_FW ? FW : MC;
            RollCmd = PitchCmd = 0;
            if (!Armed)
            {
                Throttle = 0;
                if (InAir)
                {
                    // motors off in the air: it falls
                    Climb = -8;
                    GroundSpeed = AirSpeed = Math.Max(0, GroundSpeed - 2 * dt);
                    Roll *= 0.9;
                }
                else
                    GroundSpeed = AirSpeed = Climb = Roll = Pitch = YawRate = 0;
            }
            else if (!InAir && CustomMode != TAKEOFF && CustomMode != VTOL_TAKEOFF && CustomMode != MISSION)
                GroundSpeed = AirSpeed = Climb = Throttle = 0; // armed, waiting on the ground
            else if (Vtol == TO_FW || Vtol == TO_MC)
            {
                // straight ahead, speeding up or slowing down
                GroundSpeed = AirSpeed = Clamp(GroundSpeed + (Vtol == TO_FW ? 3 : -4) * dt, 0, TargetAirspeed);
                ClimbTo(Alt, dt);
                Roll *= 0.9;
                YawRate = 0;
                Throttle = 60;
            }
            else
                Guide(dt);

            Lat += GroundSpeed * Math.Cos(Course * D2R) * dt / MetresPerDegree;
            Lon += GroundSpeed * Math.Sin(Course * D2R) * dt / (MetresPerDegree * Math.Cos(Lat * D2R));
            Alt += Climb * dt;
            if (InAir)
                AirTime += dt;
            if (!InAir && Alt > HomeAlt + 0.5)
                InAir = true;
            else if (InAir && Alt <= HomeAlt)
                Touchdown();

            Amps = !Armed ? 0.8 : !InAir ? 2 : Vtol == FW ? 14 + Math.Max(0, Climb) * 2 : 45;
            ConsumedMah += Amps * dt / 3.6;
            PosAccuracy = GpsOff ? Math.Min(PosAccuracy + 0.5 * dt, 999) : 0.8;
        }

        void Guide(double dt)
        {
            uint m = CustomMode;
            if (m == TAKEOFF || m == VTOL_TAKEOFF)
            {
                double top = HomeAlt + Param("MIS_TAKEOFF_ALT");
                if (Vtol == MC && Alt < top - 1)
                {
                    McSteer(Lat, Lon, top, dt);
                    return;
                }
                SetMode(LOITER);
                Say(6, "Takeoff complete");
                if (m == VTOL_TAKEOFF)
                    StartTransition(FW);
            }
            else if (m == MISSION)
                FlyMission(dt);
            else if (m == RETURN)
            {
                // home at the return altitude as an aeroplane, then land there as a multicopter
                if (Vtol == FW && Distance(HomeLat, HomeLon) > 150)
                    FwSteer(Bearing(HomeLat, HomeLon), Math.Max(Alt, HomeAlt + Param("RTL_RETURN_ALT")), dt);
                else if (Vtol == FW)
                    StartTransition(MC);
                else
                    McLand(HomeLat, HomeLon, dt);
            }
            else if (m == LAND || m == PRECLAND)
            {
                if (Vtol == FW)
                    StartTransition(MC);
                else
                    McLand(Lat, Lon, dt);
            }
            else if (m == LOITER)
                Loiter(HoldLat, HoldLon, HoldAlt, HoldRadius, dt);
            else if (Vtol == FW)
                FwSteer(Course, Alt, dt); // modes flown by sticks: with no sticks, straight and level
            else
                McSteer(Lat, Lon, Alt, dt);
        }

        void FlyMission(double dt)
        {
            // items that are not places: take over what the model knows, then go on
            while (Current < Mission.Count && !IsNav(Mission[Current].command))
            {
                // Of the items that are not places, only two have an effect. DO_CHANGE_SPEED
                // always sets the target airspeed from param2, whatever speed type param1 names,
                // and DO_VTOL_TRANSITION starts a transition. Every other command, such as a
                // servo, relay or camera item, is passed over without action, where PX4 would
                // carry it out.
                var item = Mission[Current];
                if (item.command == (ushort)MAVLink.MAV_CMD.DO_CHANGE_SPEED && item.param2 > 0)
                    TargetAirspeed = item.param2;
                if (item.command == (ushort)MAVLink.MAV_CMD.DO_VTOL_TRANSITION)
                    StartTransition((byte)item.param1);
                Next(false);
            }
            if (Current >= Mission.Count)
            {
                Loiter(HoldLat, HoldLon, HoldAlt, 0, dt); // mission done: hold at its end
                return;
            }

            var wp = Mission[Current];
            double lat = wp.x / 1e7, lon = wp.y / 1e7;
            double alt = wp.frame == (byte)MAVLink.MAV_FRAME.GLOBAL || wp.frame == (byte)MAVLink.MAV_FRAME.GLOBAL_INT ? wp.z : HomeAlt + wp.z;
            if (wp.x == 0 && wp.y == 0)
            {
                lat = Lat;
                lon = Lon;
            }
            double dist = Distance(lat, lon);
            switch ((MAVLink.MAV_CMD)wp.command)
            {
                case MAVLink.MAV_CMD.TAKEOFF:
                case MAVLink.MAV_CMD.VTOL_TAKEOFF:
                    // straight up as a multicopter, then on as an aeroplane
                    if (Vtol == FW)
                    {
                        FwSteer(Bearing(lat, lon), alt, dt);
                        if (Math.Abs(Alt - alt) < 3)
                            Next(true);
                    }
                    else if (Alt < alt - 1)
                        McSteer(Lat, Lon, alt, dt);
                    else
                    {
                        Next(true);
                        StartTransition(FW);
                    }
                    break;
                case MAVLink.MAV_CMD.LAND:
                case MAVLink.MAV_CMD.VTOL_LAND:
                    if (Vtol == FW && dist > 150)
                        FwSteer(Bearing(lat, lon), Alt, dt);
                    else if (Vtol == FW)
                        StartTransition(MC);
                    else
                        McLand(lat, lon, dt); // Touchdown finishes the item
                    break;
                case MAVLink.MAV_CMD.RETURN_TO_LAUNCH:
                    Next(true);
                    SetMode(RETURN);
                    break;
                case MAVLink.MAV_CMD.LOITER_UNLIM:
                    Loiter(lat, lon, alt, wp.param3, dt);
                    break;
                case MAVLink.MAV_CMD.LOITER_TIME:
                case MAVLink.MAV_CMD.LOITER_TURNS:
                case MAVLink.MAV_CMD.LOITER_TO_ALT:
                    {
                        Loiter(lat, lon, alt, wp.param3, dt);
                        double r = Math.Abs(wp.param3) > 1 ? Math.Abs(wp.param3) : Param("NAV_LOITER_RAD");
                        if (dist < r + 30)
                            loiterTime += dt;
                        double need = wp.command == (ushort)MAVLink.MAV_CMD.LOITER_TIME ? wp.param1
                            : wp.command == (ushort)MAVLink.MAV_CMD.LOITER_TURNS ? wp.param1 * 2 * Math.PI * r / Math.Max(AirSpeed, 1) : 0;
                        if (loiterTime > 0 && loiterTime >= need && (wp.command != (ushort)MAVLink.MAV_CMD.LOITER_TO_ALT || Math.Abs(Alt - alt) < 3))
                            Next(true);
                        break;
                    }
                default: // waypoint
                    if (Vtol == FW)
                    {
                        FwSteer(Bearing(lat, lon), alt, dt);
                        if (dist < Math.Max(wp.param2, Param("NAV_ACC_RAD")))
                            Next(true);
                    }
                    else
                    {
                        McSteer(lat, lon, alt, dt);
                        if (dist < 3 && Math.Abs(Alt - alt) < 3)
                            Next(true);
                    }
                    break;
            }
            WpDistance = dist;
        }

        static bool IsNav(ushort command)
        {
            return command >= (ushort)MAVLink.MAV_CMD.WAYPOINT && command <= (ushort)MAVLink.MAV_CMD.LOITER_TO_ALT
                || command == (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF || command == (ushort)MAVLink.MAV_CMD.VTOL_LAND;
        }

        void Next(bool reached)
        {
            if (reached)
                Reached(Current);
            Current++;
            loiterTime = 0;
            if (Current >= Mission.Count)
                Hold(Lat, Lon, Alt, 0);
        }

        void Touchdown()
        {
            Alt = HomeAlt;
            InAir = false;
            Vtol = MC;
            transition = 0;
            GroundSpeed = AirSpeed = Climb = Roll = Pitch = YawRate = 0;
            if (CustomMode == MISSION && Current < Mission.Count
                && (Mission[Current].command == (ushort)MAVLink.MAV_CMD.LAND || Mission[Current].command == (ushort)MAVLink.MAV_CMD.VTOL_LAND))
                Next(true);
            // The aircraft disarms at the moment of touchdown. PX4 waits COM_DISARM_LAND seconds
            // (2 by default) after it detects the landing.
            if (Armed)
                Say(6, "Landing detected, disarmed");
            Armed = false;
            Landed();
        }

        void Loiter(double lat, double lon, double alt, double radius, double dt)
        {
            if (Vtol == FW)
                FwLoiter(lat, lon, alt, radius, dt);
            else
                McSteer(lat, lon, alt, dt);
        }

        /// <summary>Circles the point, clockwise for a positive radius (0: NAV_LOITER_RAD).</summary>
        void FwLoiter(double lat, double lon, double alt, double radius, double dt)
        {
            double r = Math.Abs(radius) > 1 ? Math.Abs(radius) : Param("NAV_LOITER_RAD"), dir = radius < 0 ? -1 : 1;
            double d = Distance(lat, lon), fromCentre = Bearing(lat, lon) + 180;
            FwSteer(fromCentre + dir * (90 + Clamp((d - r) / r * 90, -90, 90)), alt, dt);
            WpDistance = d;
        }

        /// <summary>Aeroplane: banks toward the course, climbs toward the altitude, flies at the target airspeed in the wind.</summary>
        void FwSteer(double course, double alt, double dt)
        {
            double rollWant = Clamp(Wrap(course - Course) * 1.5, -35, 35) * D2R;
            RollCmd = Clamp((rollWant - Roll) * 2, -1, 1);
            Roll += Clamp(rollWant - Roll, -0.6 * dt, 0.6 * dt);
            AirSpeed += Clamp(TargetAirspeed - AirSpeed, -2 * dt, 2 * dt);
            double climb = Climb;
            ClimbTo(alt, dt);
            PitchCmd = Clamp((Climb - climb) / dt * 0.2, -1, 1);
            YawRate = 9.81 * Math.Tan(Roll) / Math.Max(AirSpeed, 5);
            Course = (Course + YawRate / D2R * dt + 360) % 360;
            Pitch = Math.Atan2(Climb, AirSpeed) + 0.04;
            double c = Course * D2R;
            double along = WindN * Math.Cos(c) + WindE * Math.Sin(c), across = WindE * Math.Cos(c) - WindN * Math.Sin(c);
            GroundSpeed = along + Math.Sqrt(Math.Max(0, AirSpeed * AirSpeed - across * across));
            Yaw = Math.Atan2(GroundSpeed * Math.Sin(c) - WindE, GroundSpeed * Math.Cos(c) - WindN) / D2R;
            Throttle = Clamp(50 + Climb * 8 + (TargetAirspeed - AirSpeed) * 5, 10, 100);
            NavBearing = course;
        }

        /// <summary>Multicopter: flies to the point (up first when near the ground) and to the altitude.</summary>
        void McSteer(double lat, double lon, double alt, double dt)
        {
            double dist = Distance(lat, lon);
            double speed = Alt - HomeAlt < 5 && alt > Alt ? 0 : Math.Min(10, dist * 0.4);
            GroundSpeed = Math.Max(0, GroundSpeed + Clamp(speed - GroundSpeed, -3 * dt, 3 * dt));
            if (dist > 2)
                Course = Bearing(lat, lon);
            AirSpeed = GroundSpeed;
            Yaw = Course;
            YawRate = 0;
            Roll = 0;
            Pitch = -GroundSpeed * 0.015;
            ClimbTo(alt, dt, 3, Alt - HomeAlt < 15 ? 1 : 3);
            Throttle = 60;
            NavBearing = Course;
            WpDistance = dist;
        }

        /// <summary>Multicopter landing: over the point first, then down.</summary>
        void McLand(double lat, double lon, double dt)
        {
            McSteer(lat, lon, Distance(lat, lon) > 5 ? Alt : HomeAlt - 1, dt);
        }

        void ClimbTo(double alt, double dt, double up = 5, double down = 4)
        {
            NavAlt = alt;
            double want = Clamp((alt - Alt) * 0.4, -down, up);
            Climb += Clamp(want - Climb, -2 * dt, 2 * dt);
        }

        double North(double lat) => (lat - Lat) * MetresPerDegree;

        double East(double lon) => (lon - Lon) * MetresPerDegree * Math.Cos(Lat * D2R);

        public double Distance(double lat, double lon) => Math.Sqrt(North(lat) * North(lat) + East(lon) * East(lon));

        double Bearing(double lat, double lon) => (Math.Atan2(East(lon), North(lat)) / D2R + 360) % 360;

        public static double Wrap(double deg) => deg - 360 * Math.Floor((deg + 180) / 360);

        public static double Clamp(double v, double min, double max) => v < min ? min : v > max ? max : v;
    }
}
