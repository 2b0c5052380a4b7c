/*
 * Holds the mission items, geofences, rally points and planned home behind one lock object, and
 * sends every edit through Changed, which marks the mission dirty, snapshots for undo and raises
 * CollectionChanged. Items carry a WaypointTag drawn from nextTag so other code can find an item
 * after indexes shift (ForceMissionUpdate). Undo and Redo walk a linear history of deep copies
 * capped at HistoryLength. Restore installs fresh copies so later edits cannot alter stored
 * states. The constructor snapshots the empty mission so Undo can always return to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// The planned mission with its geofences and rally points. Every change raises
    /// CollectionChanged (the map redraws from it), marks the mission dirty and is kept for
    /// Undo/Redo.
    /// </summary>
    public partial class Mission
    {
        public enum Action
        {
            /// <summary>
            /// Index -1 goes with Reset: every list may have changed.
            /// </summary>
            Reset,
            Add,
            Remove,
            Modify,
            BoundChanged
        }

        public class CollectionChangedEventArguments : EventArgs
        {
            public Action Action { get; }
            public int Index { get; }

            public CollectionChangedEventArguments(Action action, int index)
            {
                Action = action;
                Index = index;
            }
        }

        /// <summary>
        /// Index refers to whichever list the change touched (item, fence or rally); the event does
        /// not say which list that is.
        /// </summary>
        public event EventHandler<CollectionChangedEventArguments> CollectionChanged;
        public event EventHandler<int> SelectedGeofenceChanged;

        /// <summary>
        /// Guards the list references and home. Load, download, clear and undo replace whole lists,
        /// so readers copy or hold a local reference.
        /// </summary>
        private readonly object sync = new object();
        private List<GenericMissionItem> items = new List<GenericMissionItem>();
        private List<GeoFence> fences = new List<GeoFence>();
        private List<RallyPoint> rallies = new List<RallyPoint>();
        /// <summary>
        /// Starts at 1 and is never reset, so tags stay unique for the life of the Mission.
        /// </summary>
        private int nextTag = 1;
        /// <summary>
        /// Reset paths write this field directly, which skips SelectedGeofenceChanged.
        /// </summary>
        private int selectedGeofence = -1;

        public Mission()
        {
            // This first snapshot is history[0], the floor Undo stops at.
            Snapshot();
        }

        /// <summary>Planned home; alt is above sea level, mission altitudes are relative to it.</summary>
        public Locationwp HomePosition { get; set; }

        public bool IsDirty { get; set; }
        public bool SyncInProgress { get; set; }
        public string MissionFilename { get; private set; } = "";
        public float ReturnAltitude { get; set; }

        public int SelectedWaypoint { get; set; } = -1;
        public int SelectedRallyWaypoint { get; set; } = -1;

        public int SelectedGeofence
        {
            get => selectedGeofence;
            set
            {
                selectedGeofence = value;
                // Raised on every set, even when the value is unchanged.
                SelectedGeofenceChanged?.Invoke(this, value);
            }
        }

        public int WaypointCount => items.Count;
        public int GeofenceCount => fences.Count;

        public GenericMissionItem GetWaypoint(int index) => items[index];

        /// <summary>The selected item; with none selected, an empty item (no waypoint id).</summary>
        public GenericMissionItem GetCurrentWaypoint()
        {
            // A local reference keeps the bounds check and the indexing on the same list if items
            // is swapped in between.
            var list = items;
            // The fallback item is not in the list, so edits to it are lost.
            return SelectedWaypoint >= 0 && SelectedWaypoint < list.Count ? list[SelectedWaypoint] : new GenericMissionItem(new Locationwp());
        }

        public GenericMissionItem GetLastWaypoint()
        {
            var list = items;
            return list.Count > 0 ? list[list.Count - 1] : null;
        }

        /// <summary>
        /// Returns -1 when no item has the tag.
        /// </summary>
        public int GetWaypointIndexByTag(int tag) => items.FindIndex(i => i.WaypointTag == tag);

        public IEnumerable<GeoFence> GetGeoFences()
        {
            // Returns a copy so callers can enumerate while the mission changes; the fence objects
            // themselves are shared.
            lock (sync) return fences.ToList();
        }

        public IEnumerable<RallyPoint> GetRallyPoints()
        {
            lock (sync) return rallies.ToList();
        }

        /// <summary>Appends an item. markDirty is false for camera points, which need no upload.</summary>
        public void AddWP(Locationwp wp, bool markDirty)
        {
            InsertWP(items.Count, wp, markDirty);
        }

        public void InsertWP(int index, Locationwp wp, bool markDirty = true)
        {
            var item = NewItem(wp);
            lock (sync)
            {
                items.Insert(index, item);
                // Home counts as unset at (0,0); the first inserted item then sets it, with
                // altitude from srtm.getAltitude.
                if (HomePosition.lat == 0 && HomePosition.lng == 0)
                    HomePosition = new Locationwp { lat = wp.lat, lng = wp.lng, alt = (float)srtm.getAltitude(wp.lat, wp.lng).alt };
            }
            Changed(Action.Add, index, markDirty);
        }

        private GenericMissionItem NewItem(Locationwp wp)
        {
            GenericMissionItem item;
            // A new survey starts as a 400 m square (half side 200) around the point, and a new
            // corridor as a one-point polyline.
            if (wp.id == (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID)
                item = new SurveyMissionItem(wp) { Bounds = LocalFrame.Square(wp.lat, wp.lng, 200, wp.alt) };
            else if (wp.id == (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID)
                item = new CorridorMissionItem(wp) { Bounds = new List<PointLatLngAlt> { new PointLatLngAlt(wp.lat, wp.lng, wp.alt) } };
            else
                item = new GenericMissionItem(wp);
            // Update runs after bounds and tag are set, so the derived data such as Grid is ready
            // before the item is shown.
            item.WaypointTag = nextTag++;
            item.Update();
            return item;
        }

        /// <summary>A circle keeps its centre and radius (p1); a polygon starts as a square around the point.</summary>
        public void AddFence(Locationwp wp, bool active)
        {
            var fence = new GeoFence(wp, active);
            if (!fence.IsCircle)
                fence.Bounds = LocalFrame.Square(wp.lat, wp.lng, 100, wp.alt);
            lock (sync) fences.Add(fence);
            Changed(Action.Add, fences.Count - 1);
        }

        public void AddRally(Locationwp wp)
        {
            // The default name counts existing points, so adding to two points gives "Rally 3".
            lock (sync) rallies.Add(new RallyPoint(wp, string.IsNullOrEmpty(wp.name) ? "Rally " + (rallies.Count + 1) : wp.name));
            Changed(Action.Add, rallies.Count - 1);
        }

        public void ModifyWaypoint(int index, Locationwp wp)
        {
            if (index < 0 || index >= items.Count) return;
            var item = items[index];
            // The item takes the new waypoint, and Update recomputes from it.
            item.Waypoint = wp;
            item.Update();
            Changed(Action.Modify, index);
        }

        /// <summary>Moves an item (a survey or corridor with its bounds); the altitude only with setAltitude.</summary>
        public void ModifyPosition(int index, PointLatLngAlt position, bool redraw, bool setAltitude)
        {
            if (index < 0 || index >= items.Count) return;
            var item = items[index];
            // Bounds move by the same degree offset as the item, so a survey keeps its shape;
            // moving 0.001° north shifts every vertex 0.001°.
            Shift(item.Bounds, position.Lat - item.Waypoint.lat, position.Lng - item.Waypoint.lng);
            item.Waypoint.lat = position.Lat;
            item.Waypoint.lng = position.Lng;
            // A NaN altitude leaves the current one.
            if (setAltitude && !double.IsNaN(position.Alt))
                item.Waypoint.alt = (float)position.Alt;
            item.Update();
            // With redraw false the change is still marked dirty and snapshotted, but no event is
            // raised.
            Changed(Action.Modify, index, true, redraw);
        }

        public void ModifyRallyPosition(int index, PointLatLngAlt position)
        {
            if (index < 0 || index >= rallies.Count) return;
            rallies[index].Waypoint.lat = position.Lat;
            rallies[index].Waypoint.lng = position.Lng;
            Changed(Action.Modify, index);
        }

        public void ModifyFencePosition(int index, PointLatLngAlt position)
        {
            if (index < 0 || index >= fences.Count) return;
            var fence = fences[index];
            Shift(fence.Bounds, position.Lat - fence.Waypoint.lat, position.Lng - fence.Waypoint.lng);
            fence.Waypoint.lat = position.Lat;
            fence.Waypoint.lng = position.Lng;
            Changed(Action.Modify, index);
        }

        public void ModifyFenceRadius(int index, double radius)
        {
            if (index < 0 || index >= fences.Count) return;
            fences[index].Waypoint.p1 = (float)radius;
            Changed(Action.Modify, index);
        }

        /// <summary>Sets a loiter radius (p2 for LOITER_TO_ALT, else p3), keeping its sign (turn direction).</summary>
        public void ModifyLoiterRadius(int index, double radius)
        {
            if (index < 0 || index >= items.Count) return;
            var item = items[index];
            if (item.Waypoint.id == (ushort)MAVLink.MAV_CMD.LOITER_TO_ALT)
                item.Waypoint.p2 = (item.Waypoint.p2 < 0 ? -1 : 1) * (float)Math.Abs(radius);
            else
                item.Waypoint.p3 = (item.Waypoint.p3 < 0 ? -1 : 1) * (float)Math.Abs(radius);
            Changed(Action.Modify, index);
        }

        /// <summary>Takes in an item whose bounds the map has edited (by tag).</summary>
        public void ForceMissionUpdate(int tag, Action action)
        {
            // An unknown tag skips Update but still raises the event, with index -1.
            var index = GetWaypointIndexByTag(tag);
            if (index >= 0)
                items[index].Update();
            Changed(action, index);
        }

        public void RemoveWP(int index)
        {
            if (index < 0 || index >= items.Count) return;
            lock (sync) items.RemoveAt(index);
            // Selection is cleared because the indexes after the removed item shift down.
            SelectedWaypoint = -1;
            Changed(Action.Remove, index);
        }

        /// <summary>
        /// Flies the route backwards. Each navigation item keeps the commands that follow it; a
        /// leading takeoff and a trailing landing stay where they are.
        /// </summary>
        public void ReverseMission()
        {
            lock (sync)
            {
                var groups = new List<List<GenericMissionItem>>();
                foreach (var item in items)
                {
                    // A new group starts at each navigation command. Leading non-navigation items
                    // form the first group. Example: TAKEOFF, WP A, DO_X, WP B, LAND gives [T] [A,
                    // DO_X] [B] [LAND].
                    if (groups.Count == 0 || Common.isNavigationCommand(item.Waypoint.id))
                        groups.Add(new List<GenericMissionItem>());
                    groups[groups.Count - 1].Add(item);
                }
                // The first group stays in place only when it starts with a takeoff.
                int first = groups.Count > 0 && IsTakeoff(groups[0][0].Waypoint.id) ? 1 : 0;
                // The last group stays in place when it starts with a landing and is not the
                // takeoff group. The example then becomes T, B, A, DO_X, LAND.
                int last = groups.Count > first && IsLand(groups[groups.Count - 1][0].Waypoint.id) ? groups.Count - 1 : groups.Count;
                groups.Reverse(first, last - first);
                // Only the order changes; items and their tags are kept.
                items = groups.SelectMany(g => g).ToList();
            }
            SelectedWaypoint = -1;
            Changed(Action.Reset, -1);
        }

        private static bool IsTakeoff(ushort id) => id == (ushort)MAVLink.MAV_CMD.TAKEOFF || id == (ushort)MAVLink.MAV_CMD.VTOL_TAKEOFF;
        private static bool IsLand(ushort id) => id == (ushort)MAVLink.MAV_CMD.LAND || id == (ushort)MAVLink.MAV_CMD.VTOL_LAND;

        /// <summary>Empties the mission (and its fences and rally points unless kept) and forgets the file and home.</summary>
        public void ClearMission(bool keepFencesAndRally)
        {
            lock (sync)
            {
                items = new List<GenericMissionItem>();
                if (!keepFencesAndRally)
                {
                    fences = new List<GeoFence>();
                    rallies = new List<RallyPoint>();
                }
                // Home goes back to (0,0), so the next inserted item sets it again.
                HomePosition = new Locationwp();
            }
            MissionFilename = "";
            SelectedWaypoint = -1;
            SelectedRallyWaypoint = -1;
            // Writes the field, so no SelectedGeofenceChanged event is raised.
            selectedGeofence = -1;
            Changed(Action.Reset, -1);
        }

        /// <summary>Route length in metres from item 'from' to item 'to' (-1: the last item).</summary>
        public int GetMissionDistance(int from, int to)
        {
            List<GenericMissionItem> list;
            lock (sync) list = items.ToList();
            // A negative or out-of-range 'to' means the last item, and a negative 'from' means 0.
            // An empty mission gives 0.
            if (to < 0 || to >= list.Count) to = list.Count - 1;
            var route = new List<PointLatLngAlt>();
            for (int i = Math.Max(0, from); i <= to; i++)
            {
                var item = list[i];
                // Surveys add their whole grid. Non-navigation items and points at (0,0) add
                // nothing.
                if (item is SurveyMissionItem)
                    route.AddRange(item.Grid);
                else if (Common.isNavigationCommand(item.Waypoint.id) && !(item.Waypoint.lat == 0 && item.Waypoint.lng == 0))
                    route.Add(item.Waypoint.toLatLonAlt());
            }
            double distance = 0;
            for (int i = 1; i < route.Count; i++)
                distance += route[i - 1].GetDistance(route[i]);
            return (int)distance;
        }

        private static void Shift(List<PointLatLngAlt> points, double dLat, double dLng)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = new PointLatLngAlt(points[i].Lat + dLat, points[i].Lng + dLng, points[i].Alt);
        }

        private void Changed(Action action, int index, bool markDirty = true, bool notify = true)
        {
            // Sets IsDirty only; nothing here clears it.
            if (markDirty)
                IsDirty = true;
            // Snapshots even when notify is false, so every change can be undone.
            Snapshot();
            if (notify)
                CollectionChanged?.Invoke(this, new CollectionChangedEventArguments(action, index));
        }

        #region Undo / Redo
        private class State
        {
            public List<GenericMissionItem> Items;
            public List<GeoFence> Fences;
            public List<RallyPoint> Rallies;
            public Locationwp Home;
        }

        private const int HistoryLength = 100;
        private readonly List<State> history = new List<State>();
        private int historyIndex = -1;

        /// <summary>Keeps a copy of the state after each change; Undo and Redo step through them.</summary>
        private void Snapshot()
        {
            lock (sync)
            {
                // A new change discards the redo states after the current position.
                history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
                history.Add(Copy(items, fences, rallies, HomePosition));
                // Past 100 states the oldest is dropped; historyIndex always ends on the newest.
                if (history.Count > HistoryLength)
                    history.RemoveAt(0);
                historyIndex = history.Count - 1;
            }
        }

        private static State Copy(List<GenericMissionItem> items, List<GeoFence> fences, List<RallyPoint> rallies, Locationwp home)
        {
            return new State
            {
                Items = items.Select(i => i.Clone()).ToList(),
                Fences = fences.Select(f => f.Clone()).ToList(),
                Rallies = rallies.Select(r => new RallyPoint(r.Waypoint, r.Name)).ToList(),
                Home = home
            };
        }

        public void Undo()
        {
            // Index 0 is the oldest stored state; Undo cannot go past it.
            if (historyIndex <= 0) return;
            Restore(history[--historyIndex]);
        }

        public void Redo()
        {
            if (historyIndex >= history.Count - 1) return;
            Restore(history[++historyIndex]);
        }

        private void Restore(State state)
        {
            lock (sync)
            {
                // Copies again so the restored lists are separate from the history entry, which
                // can then be restored once more.
                var copy = Copy(state.Items, state.Fences, state.Rallies, state.Home);
                items = copy.Items;
                fences = copy.Fences;
                rallies = copy.Rallies;
                HomePosition = copy.Home;
            }
            SelectedWaypoint = -1;
            SelectedRallyWaypoint = -1;
            selectedGeofence = -1;
            // Calls CollectionChanged directly rather than Changed, so no snapshot is added and
            // Redo stays available. The restored state still counts as unsaved.
            IsDirty = true;
            CollectionChanged?.Invoke(this, new CollectionChangedEventArguments(Action.Reset, -1));
        }
        #endregion
    }
}
