/*
 * Reads and writes the mission, geofences, rally points and planned home as a JSON plan document,
 * and exports the items as CSV. Loading parses the items before taking the sync lock, swaps all
 * lists in under it, then clears selection and raises a Reset change, which through Changed also
 * marks the mission dirty and adds an undo snapshot. Saving copies the lists under the lock and
 * builds the JSON outside it. ReadItem and WriteItem map one list entry to one JSON item; Num and
 * Json carry missing or null values as NaN and back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// Mission files: the JSON ".plan" layout of PX4 ground stations (mission items, planned home,
    /// geofence polygons and circles, rally points). Survey and corridor items are written as
    /// complex items that keep their bounds; NaN parameters are written as null.
    /// </summary>
    public partial class Mission
    {
        public void LoadFromFile(string path)
        {
            // Items are parsed and tagged outside the lock. Only the swap and the fence and rally
            // parsing run while holding it.
            var root = JObject.Parse(File.ReadAllText(path));
            var newItems = new List<GenericMissionItem>();
            var home = new Locationwp();
            // A file without a "mission" object loads with no items and a zero (unset) home.
            if (root["mission"] is JObject mission)
            {
                foreach (JObject o in mission["items"] ?? new JArray())
                    newItems.Add(ReadItem(o));
                // plannedHomePosition is [lat, lng, alt]. A missing altitude becomes 0, and fewer
                // than two entries leave the home unset.
                if (mission["plannedHomePosition"] is JArray h && h.Count >= 2)
                    home = new Locationwp { lat = Num(h[0]), lng = Num(h[1]), alt = h.Count > 2 ? (float)Num(h[2]) : 0 };
            }
            lock (sync)
            {
                items = newItems;
                fences = ReadFences(root);
                rallies = new List<RallyPoint>();
                // Each rally point is an array [lat, lng, alt?]. Names come from position, so the
                // third point becomes "Rally 3".
                foreach (JArray p in root["rallyPoints"]?["points"] ?? new JArray())
                {
                    var wp = new Locationwp
                    {
                        id = (ushort)MAVLink.MAV_CMD.RALLY_POINT,
                        frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT,
                        lat = Num(p[0]),
                        lng = Num(p[1]),
                        alt = p.Count > 2 ? (float)Num(p[2]) : 0
                    };
                    rallies.Add(new RallyPoint(wp, "Rally " + (rallies.Count + 1)));
                }
                // Home is replaced under the same lock as the lists, so readers holding the lock
                // never see a new mission with the old home.
                HomePosition = home;
            }
            MissionFilename = path;
            SelectedWaypoint = -1;
            SelectedRallyWaypoint = -1;
            selectedGeofence = -1;
            // Index -1 with Reset means every list changed. Changed also sets IsDirty, so a
            // freshly loaded mission counts as modified.
            Changed(Action.Reset, -1);
        }

        /// <summary>Adds the geofences of a plan file to the current ones.</summary>
        public void ImportGeofenceFromFile(string path)
        {
            var imported = ReadFences(JObject.Parse(File.ReadAllText(path)));
            // Imported fences are appended; existing fences stay, and loading the same file twice
            // duplicates them.
            lock (sync) fences.AddRange(imported);
            Changed(Action.Reset, -1);
        }

        public void SaveToFile(string path)
        {
            List<GenericMissionItem> list;
            List<GeoFence> fenceList;
            List<RallyPoint> rallyList;
            lock (sync)
            {
                // Copies let the JSON be built without holding the lock while other threads edit
                // the mission.
                list = items.ToList();
                fenceList = fences.ToList();
                rallyList = rallies.ToList();
            }

            var jsonItems = new JArray();
            for (int i = 0; i < list.Count; i++)
                jsonItems.Add(WriteItem(list[i], i + 1));

            var polygons = new JArray();
            var circles = new JArray();
            foreach (var f in fenceList)
            {
                // A circle's radius is kept in the fence waypoint's p1; its centre is the waypoint
                // position.
                if (f.IsCircle)
                    circles.Add(new JObject
                    {
                        ["circle"] = new JObject { ["center"] = new JArray(f.Waypoint.lat, f.Waypoint.lng), ["radius"] = f.Waypoint.p1 },
                        ["inclusion"] = f.IsInclusion,
                        ["version"] = 1
                    });
                else
                    polygons.Add(new JObject
                    {
                        ["inclusion"] = f.IsInclusion,
                        ["polygon"] = LatLngArray(f.Bounds),
                        ["version"] = 1
                    });
            }

            // The header values cruise speed, hover speed, firmware and vehicle type are fixed
            // constants, not taken from the mission.
            var root = new JObject
            {
                ["fileType"] = "Plan",
                ["version"] = 1,
                ["groundStation"] = "torsaFen",
                ["mission"] = new JObject
                {
                    ["items"] = jsonItems,
                    ["plannedHomePosition"] = new JArray(HomePosition.lat, HomePosition.lng, HomePosition.alt),
                    ["cruiseSpeed"] = 15,
                    ["hoverSpeed"] = 5,
                    ["firmwareType"] = (int)MAVLink.MAV_AUTOPILOT.PX4,
                    ["vehicleType"] = (int)MAVLink.MAV_TYPE.VTOL_FIXEDROTOR,
                    ["version"] = 2
                },
                ["geoFence"] = new JObject { ["polygons"] = polygons, ["circles"] = circles, ["version"] = 2 },
                ["rallyPoints"] = new JObject
                {
                    ["points"] = new JArray(rallyList.Select(r => new JArray(r.Waypoint.lat, r.Waypoint.lng, r.Waypoint.alt))),
                    ["version"] = 2
                }
            };
            // MissionFilename changes only after the write returns. IsDirty is not cleared here.
            File.WriteAllText(path, root.ToString(Formatting.Indented));
            MissionFilename = path;
        }

        /// <summary>One row per mission item: command, frame, params 1-4, position and name.</summary>
        public void SaveToFile_CSV(string path)
        {
            List<GenericMissionItem> list;
            lock (sync) list = items.ToList();
            // Invariant culture keeps '.' as the decimal separator, so numbers never contain the
            // comma used as the field separator.
            var c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder("index,command,frame,p1,p2,p3,p4,lat,lng,alt,name\n");
            for (int i = 0; i < list.Count; i++)
            {
                var w = list[i].Waypoint;
                sb.AppendLine(string.Join(",", (i + 1).ToString(c), w.id.ToString(c), w.frame.ToString(c),
                    w.p1.ToString(c), w.p2.ToString(c), w.p3.ToString(c), w.p4.ToString(c),
                    w.lat.ToString("0.0000000", c), w.lng.ToString("0.0000000", c), w.alt.ToString(c), w.name ?? ""));
            }
            File.WriteAllText(path, sb.ToString());
        }

        private JObject WriteItem(GenericMissionItem item, int jumpId)
        {
            var w = item.Waypoint;
            // CorridorMissionItem is a kind of SurveyMissionItem, so corridors enter this branch
            // and are told apart by the 'as' test.
            if (item is SurveyMissionItem survey)
            {
                var corridor = item as CorridorMissionItem;
                var o = new JObject
                {
                    ["type"] = "ComplexItem",
                    ["complexItemType"] = corridor != null ? "CorridorScan" : "survey",
                    ["command"] = w.id,
                    ["frame"] = w.frame,
                    ["Altitude"] = w.alt,
                    ["doJumpId"] = jumpId,
                    [corridor != null ? "polyline" : "polygon"] = LatLngArray(item.Bounds),
                    ["Overlap"] = survey.Camera.Overlap,
                    ["Sidelap"] = survey.Camera.Sidelap,
                    ["version"] = 1
                };
                if (corridor != null)
                    o["CorridorWidth"] = corridor.CorridorWidth;
                return o;
            }
            var s = new JObject
            {
                ["type"] = "SimpleItem",
                ["command"] = w.id,
                ["frame"] = w.frame,
                ["params"] = new JArray(Json(w.p1), Json(w.p2), Json(w.p3), Json(w.p4), w.lat, w.lng, Json(w.alt)),
                ["doJumpId"] = jumpId,
                ["autoContinue"] = true,
                ["AMSLAltAboveTerrain"] = null,
                ["Altitude"] = Json(w.alt),
                ["AltitudeMode"] = w.frame == (byte)MAVLink.MAV_FRAME.GLOBAL ? 2 : 1
            };
            if (!string.IsNullOrEmpty(w.name))
                s["name"] = w.name;
            // Only non-default types are written; ReadItem parses the name back with Enum.Parse,
            // so the enum names must stay stable.
            if (w.wpType != WPType.WAYPOINT)
                s["wpType"] = w.wpType.ToString();
            return s;
        }

        private GenericMissionItem ReadItem(JObject o)
        {
            // Items without a frame default to GLOBAL_RELATIVE_ALT.
            var w = new Locationwp { frame = (byte)(o["frame"]?.Value<int>() ?? (int)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT) };
            if ((string)o["type"] == "ComplexItem")
            {
                var kind = (string)o["complexItemType"];
                // Without a "command", the custom grid command is chosen from complexItemType:
                // "CorridorScan" gives a corridor, and any other value gives a survey.
                w.id = o["command"] != null ? o["command"].Value<ushort>()
                    : (ushort)(kind == "CorridorScan" ? MAV_MISSION_CUSTOM.CORRIDOR_GRID : MAV_MISSION_CUSTOM.SURVEY_GRID);
                // Missing Altitude defaults to 100, and every boundary vertex below takes this
                // altitude.
                w.alt = o["Altitude"] != null ? (float)Num(o["Altitude"]) : 100;
                // "polygon" wins over "polyline"; with neither, the bounds are empty.
                var bounds = ((o["polygon"] ?? o["polyline"]) as JArray ?? new JArray())
                    .Select(p => new PointLatLngAlt(Num(p[0]), Num(p[1]), w.alt)).ToList();
                // The subtype follows the command id, not the complexItemType string. A corridor
                // without CorridorWidth gets 200.
                SurveyMissionItem survey = w.id == (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID
                    ? new CorridorMissionItem(w) { CorridorWidth = o["CorridorWidth"]?.Value<double>() ?? 200 }
                    : new SurveyMissionItem(w);
                survey.Bounds = bounds;
                if (o["Overlap"] != null) survey.Camera.Overlap = o["Overlap"].Value<int>();
                if (o["Sidelap"] != null) survey.Camera.Sidelap = o["Sidelap"].Value<int>();
                // nextTag is shared with NewItem and Apply, so tags stay unique across loads and
                // edits. Update runs after the bounds and camera values are set, so whatever it
                // derives uses them.
                survey.WaypointTag = nextTag++;
                survey.Update();
                return survey;
            }
            // Simple items read p1-p4, lat, lng and alt from the params array by position; null
            // entries become NaN through Num.
            var p = (JArray)o["params"];
            w.id = o["command"].Value<ushort>();
            w.p1 = (float)Num(p[0]);
            w.p2 = (float)Num(p[1]);
            w.p3 = (float)Num(p[2]);
            w.p4 = (float)Num(p[3]);
            w.lat = Num(p[4]);
            w.lng = Num(p[5]);
            w.alt = (float)Num(p[6]);
            // A missing name is stored as an empty string, never null.
            w.name = (string)o["name"] ?? "";
            if (o["wpType"] != null)
                w.wpType = (WPType)Enum.Parse(typeof(WPType), (string)o["wpType"]);
            var item = new GenericMissionItem(w) { WaypointTag = nextTag++ };
            item.Update();
            return item;
        }

        private static List<GeoFence> ReadFences(JObject root)
        {
            var list = new List<GeoFence>();
            var fence = root["geoFence"];
            if (fence == null) return list;
            foreach (JObject p in fence["polygons"] ?? new JArray())
            {
                // Polygon vertices get altitude 0. The fence waypoint sits at the vertex average,
                // or at 0,0 for an empty polygon.
                var bounds = ((JArray)p["polygon"]).Select(v => new PointLatLngAlt(Num(v[0]), Num(v[1]), 0)).ToList();
                // Fences without "inclusion" count as inclusion fences.
                var inclusion = p["inclusion"]?.Value<bool>() ?? true;
                var wp = new Locationwp
                {
                    id = (ushort)(inclusion ? MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION : MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION),
                    frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT,
                    lat = bounds.Count > 0 ? bounds.Average(b => b.Lat) : 0,
                    lng = bounds.Count > 0 ? bounds.Average(b => b.Lng) : 0
                };
                list.Add(new GeoFence(wp, true) { Bounds = bounds });
            }
            foreach (JObject c in fence["circles"] ?? new JArray())
            {
                var inclusion = c["inclusion"]?.Value<bool>() ?? true;
                var center = (JArray)c["circle"]["center"];
                // A circle fence keeps its centre in lat/lng and its radius in p1, and gets no
                // bounds.
                var wp = new Locationwp
                {
                    id = (ushort)(inclusion ? MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION : MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION),
                    frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT,
                    lat = Num(center[0]),
                    lng = Num(center[1]),
                    p1 = (float)Num(c["circle"]["radius"])
                };
                list.Add(new GeoFence(wp, true));
            }
            return list;
        }

        private static JArray LatLngArray(IEnumerable<PointLatLngAlt> points)
        {
            // Writes [lat, lng] pairs only; altitude is dropped.
            return new JArray(points.Select(p => new JArray(p.Lat, p.Lng)));
        }

        /// <summary>
        /// JSON has no NaN, so NaN is written as null, and Num turns null back into NaN.
        /// </summary>
        private static JToken Json(double v) => double.IsNaN(v) ? JValue.CreateNull() : new JValue(v);

        /// <summary>
        /// A missing token and an explicit null both read as NaN.
        /// </summary>
        private static double Num(JToken t) => t == null || t.Type == JTokenType.Null ? double.NaN : t.Value<double>();
    }
}
