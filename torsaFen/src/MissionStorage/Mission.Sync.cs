/*
 * Exchanges the mission, fence and rally lists with the vehicle over the MAVLink mission protocol,
 * one list at a time in type order 0, 1, 2, stopping at the first failure. Every request goes
 * through Exchange, which resends until a matching reply arrives or SyncAttempts run out.
 * BeginTransfer hands out a transfer id, and DoCancel or a newer transfer makes Cancelled true for
 * the running one. Uploads send lists built under the lock by UploadLists. Downloads collect all
 * three lists first and only then replace the mission through Apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Utilities;
using Item = MAVLink.mavlink_mission_item_int_t;
using MsgId = MAVLink.MAVLINK_MSG_ID;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// Mission exchange with the vehicle through MAVLink's mission protocol, for the mission, fence
    /// and rally lists in turn (mission_type 0, 1, 2). A message that gets no answer (a lost request
    /// or item) is sent again. Survey and corridor items go up as the waypoints of their grid;
    /// in-flight camera points stay on the ground station.
    /// </summary>
    public partial class Mission
    {
        /// <summary>
        /// Worst case per message: SyncAttempts × SyncTimeoutMs = 5 × 1000 ms = 5 s before the list
        /// fails.
        /// </summary>
        private const int SyncTimeoutMs = 1000;
        private const int SyncAttempts = 5;
        /// <summary>
        /// volatile so the loop in Exchange sees a DoCancel made on another thread without taking a
        /// lock.
        /// </summary>
        private volatile bool cancelRequested;
        /// <summary>
        /// Changed with Interlocked.Increment; a transfer compares its own id with this to learn
        /// whether a newer one has started.
        /// </summary>
        private int transferId;

        /// <summary>Asks a running upload or download to stop.</summary>
        public void DoCancel()
        {
            cancelRequested = true;
        }

        public bool UploadWPS(ProgressBar progressBar)
        {
            var mav = MainView.MavConnection?.GetInterface();
            // Without a connection the call returns false and never touches SyncInProgress.
            if (mav == null) return false;
            int id = BeginTransfer();
            Progress(progressBar, 0, 0, 1);
            try
            {
                // Lists are built once up front, so edits made during the upload do not change
                // what is sent.
                var lists = UploadLists();
                // The first failing list stops the upload; lists already sent stay on the vehicle.
                for (byte type = 0; type < 3; type++)
                    if (!UploadList(mav, id, type, lists[type], progressBar))
                        return false;
                return true;
            }
            finally { EndTransfer(id); }
        }

        public bool DownloadWPS(ProgressBar progressBar)
        {
            var mav = MainView.MavConnection?.GetInterface();
            if (mav == null) return false;
            int id = BeginTransfer();
            Progress(progressBar, 0, 0, 1);
            try
            {
                // All three lists must download before anything is applied, so a failure leaves
                // the mission unchanged.
                var lists = new List<Item>[3];
                for (byte type = 0; type < 3; type++)
                    if ((lists[type] = DownloadList(mav, id, type, progressBar)) == null)
                        return false;
                // Apply raises CollectionChanged, so it runs on the progress bar's thread when
                // that control has a handle, and directly otherwise.
                MethodInvoker apply = () => Apply(lists);
                if (progressBar.IsHandleCreated)
                    progressBar.Invoke(apply);
                else
                    apply();
                return true;
            }
            finally { EndTransfer(id); }
        }

        private int BeginTransfer()
        {
            // Clears a cancel left over from an earlier transfer.
            cancelRequested = false;
            SyncInProgress = true;
            return Interlocked.Increment(ref transferId);
        }

        private void EndTransfer(int id)
        {
            // An older transfer finishing late does not clear the flag of a newer transfer that is
            // still running.
            if (id == transferId)
                SyncInProgress = false;
        }

        // A newer transfer also stops this one.
        private bool Cancelled(int id) => cancelRequested || id != transferId;

        /// <summary>
        /// Upload handshake: MISSION_COUNT goes out, the vehicle asks for each item by seq, and a
        /// MISSION_ACK ends the list. Each request also confirms the previous item, and when none
        /// arrives Exchange resends the last message.
        /// </summary>
        private bool UploadList(MAVLinkInterface mav, int id, byte type, List<Item> list, ProgressBar progressBar)
        {
            uint msgid = (uint)MsgId.MISSION_COUNT;
            object payload = new MAVLink.mavlink_mission_count_t
            {
                count = (ushort)list.Count, mission_type = type, target_system = mav.MAV.sysid, target_component = mav.MAV.compid
            };
            while (true)
            {
                // Both MISSION_REQUEST_INT and the older MISSION_REQUEST are answered, and only
                // messages for this mission_type count.
                var m = Exchange(mav, id, msgid, payload, x =>
                    (x.msgid == (uint)MsgId.MISSION_REQUEST_INT && x.ToStructure<MAVLink.mavlink_mission_request_int_t>().mission_type == type)
                    || (x.msgid == (uint)MsgId.MISSION_REQUEST && x.ToStructure<MAVLink.mavlink_mission_request_t>().mission_type == type)
                    || (x.msgid == (uint)MsgId.MISSION_ACK && x.ToStructure<MAVLink.mavlink_mission_ack_t>().mission_type == type));
                // No reply after all attempts, or a cancel: EndList tells the vehicle if
                // cancelled, and the list fails.
                if (m == null)
                    return EndList(mav, id, type);
                // An ACK ends the exchange at any point; only ACCEPTED counts as success.
                if (m.msgid == (uint)MsgId.MISSION_ACK)
                    return m.ToStructure<MAVLink.mavlink_mission_ack_t>().type == (byte)MAVLink.MAV_MISSION_RESULT.ACCEPTED;
                int seq = m.msgid == (uint)MsgId.MISSION_REQUEST ? m.ToStructure<MAVLink.mavlink_mission_request_t>().seq
                    : m.ToStructure<MAVLink.mavlink_mission_request_int_t>().seq;
                // A request beyond the list aborts. With an empty list, any request lands here, so
                // only an ACK can succeed.
                if (seq >= list.Count)
                    return false;
                var item = list[seq];
                // seq and the target ids are filled in at send time, because UploadLists leaves
                // them unset.
                item.seq = (ushort)seq;
                item.target_system = mav.MAV.sysid;
                item.target_component = mav.MAV.compid;
                msgid = (uint)MsgId.MISSION_ITEM_INT;
                payload = item;
                // Progress for seq 4 of 10 fence items (type 1): (100 + 100·5/10) / 3 = 50.
                Progress(progressBar, type, seq + 1, list.Count);
            }
        }

        private List<Item> DownloadList(MAVLinkInterface mav, int id, byte type, ProgressBar progressBar)
        {
            // Download handshake: MISSION_REQUEST_LIST, then MISSION_COUNT, then one
            // MISSION_REQUEST_INT per seq, each answered by MISSION_ITEM_INT, and finally our ACK.
            var count = Exchange(mav, id, (uint)MsgId.MISSION_REQUEST_LIST,
                new MAVLink.mavlink_mission_request_list_t { mission_type = type, target_system = mav.MAV.sysid, target_component = mav.MAV.compid },
                x => x.msgid == (uint)MsgId.MISSION_COUNT && x.ToStructure<MAVLink.mavlink_mission_count_t>().mission_type == type);
            if (count == null)
            {
                EndList(mav, id, type);
                return null;
            }
            // A count of 0 skips the loop and goes straight to the ACK with an empty list.
            int n = count.ToStructure<MAVLink.mavlink_mission_count_t>().count;
            var list = new List<Item>();
            for (ushort seq = 0; seq < n; seq++)
            {
                var m = Exchange(mav, id, (uint)MsgId.MISSION_REQUEST_INT,
                    new MAVLink.mavlink_mission_request_int_t { seq = seq, mission_type = type, target_system = mav.MAV.sysid, target_component = mav.MAV.compid },
                    x => x.msgid == (uint)MsgId.MISSION_ITEM_INT && x.ToStructure<Item>().mission_type == type && x.ToStructure<Item>().seq == seq);
                if (m == null)
                {
                    EndList(mav, id, type);
                    return null;
                }
                list.Add(m.ToStructure<Item>());
                Progress(progressBar, type, seq + 1, n);
            }
            // The closing ACK is sent once, with no wait for a reply.
            mav.generatePacket((uint)MsgId.MISSION_ACK, new MAVLink.mavlink_mission_ack_t
            {
                type = (byte)MAVLink.MAV_MISSION_RESULT.ACCEPTED, mission_type = type, target_system = mav.MAV.sysid, target_component = mav.MAV.compid
            });
            // Sets the bar to the end of this list's third, including when the list was empty.
            Progress(progressBar, type, 1, 1);
            return list;
        }

        /// <summary>Sends a message and waits for the vehicle's answer, sending again while none comes.</summary>
        private MAVLink.MAVLinkMessage Exchange(MAVLinkInterface mav, int id, uint msgid, object payload, Func<MAVLink.MAVLinkMessage, bool> match)
        {
            for (int attempt = 0; attempt < SyncAttempts && !Cancelled(id); attempt++)
            {
                // Only messages from the connected vehicle's system id count. Cancellation is
                // checked before each attempt, so a cancel takes effect within about one timeout.
                var m = mav.SendAndWait(msgid, payload, x => x.sysid == mav.MAV.sysid && match(x), SyncTimeoutMs, 1);
                if (m != null)
                    return m;
            }
            return null;
        }

        /// <summary>After a failed exchange: tells the vehicle a cancelled transfer is over. False either way.</summary>
        private bool EndList(MAVLinkInterface mav, int id, byte type)
        {
            // Only a cancelled transfer sends OPERATION_CANCELLED; after a plain timeout nothing
            // is sent.
            if (Cancelled(id))
                mav.generatePacket((uint)MsgId.MISSION_ACK, new MAVLink.mavlink_mission_ack_t
                {
                    type = (byte)MAVLink.MAV_MISSION_RESULT.OPERATION_CANCELLED, mission_type = type, target_system = mav.MAV.sysid, target_component = mav.MAV.compid
                });
            return false;
        }

        // Each list is a third of the bar.
        private static void Progress(ProgressBar progressBar, int type, int done, int count)
        {
            // Integer arithmetic. Max(count, 1) avoids dividing by zero, and type 2 with done ==
            // count reaches 100.
            ControlPropertyHelper.SetControlPropertyThreadSafe(progressBar, nameof(ProgressBar.Value), (type * 100 + 100 * done / Math.Max(count, 1)) / 3);
        }

        private List<Item>[] UploadLists()
        {
            var lists = new[] { new List<Item>(), new List<Item>(), new List<Item>() };
            lock (sync)
            {
                // Camera points are left out; they exist only on the ground station.
                foreach (var item in items.Where(i => i.Waypoint.wpType != WPType.CAMERAPOI))
                {
                    // A survey or corridor goes up as one plain WAYPOINT per grid point, using the
                    // item's frame, with params 0.
                    if (item is SurveyMissionItem)
                        lists[0].AddRange(item.Grid.Select(g => ToItem(new Locationwp
                        {
                            id = (ushort)MAVLink.MAV_CMD.WAYPOINT, frame = item.Waypoint.frame, lat = g.Lat, lng = g.Lng, alt = (float)g.Alt
                        }, 0)));
                    else
                        lists[0].Add(ToItem(item.Waypoint, 0));
                }
                // Inactive fences are not uploaded.
                foreach (var fence in fences.Where(f => f.active))
                {
                    if (fence.IsCircle)
                        lists[1].Add(ToItem(fence.Waypoint, 1));
                    else
                        lists[1].AddRange(fence.Bounds.Select(b => ToItem(new Locationwp
                        {
                            id = fence.Waypoint.id, frame = fence.Waypoint.frame, p1 = fence.Bounds.Count, lat = b.Lat, lng = b.Lng, alt = fence.Waypoint.alt
                        }, 1)));
                }
                lists[2].AddRange(rallies.Select(r => ToItem(r.Waypoint, 2)));
            }
            return lists;
        }

        private static Item ToItem(Locationwp w, byte type)
        {
            return new Item
            {
                param1 = w.p1, param2 = w.p2, param3 = w.p3, param4 = w.p4,
                x = (int)Math.Round(w.lat * 1e7), y = (int)Math.Round(w.lng * 1e7), z = w.alt,
                command = w.id, frame = w.frame, autocontinue = 1, mission_type = type
            };
        }

        private static Locationwp FromItem(Item i)
        {
            // Inverse of ToItem. Name and wpType are not carried, so downloaded items come back
            // with their defaults.
            return new Locationwp { id = i.command, frame = i.frame, p1 = i.param1, p2 = i.param2, p3 = i.param3, p4 = i.param4, lat = i.x / 1e7, lng = i.y / 1e7, alt = i.z };
        }

        /// <summary>Takes the downloaded lists in place of the mission's (its in-flight camera points stay).</summary>
        private void Apply(List<Item>[] lists)
        {
            var newFences = new List<GeoFence>();
            // Fence items are read in order. Each polygon consumes its run of vertex items; each
            // circle consumes one item.
            for (int i = 0; i < lists[1].Count; i++)
            {
                var wp = FromItem(lists[1][i]);
                var fence = new GeoFence(wp, true);
                if (!fence.IsCircle)
                {
                    // The vertices of one polygon follow each other; param1 is their number.
                    int n = Math.Max(1, Math.Min((int)wp.p1, lists[1].Count - i));
                    fence.Bounds = lists[1].Skip(i).Take(n).Select(v => new PointLatLngAlt(v.x / 1e7, v.y / 1e7, 0)).ToList();
                    // Centre is the vertex average, the same rule ReadFences uses, and p1 goes
                    // back to 0 because the count only matters on the wire.
                    fence.Waypoint.lat = fence.Bounds.Average(b => b.Lat);
                    fence.Waypoint.lng = fence.Bounds.Average(b => b.Lng);
                    fence.Waypoint.p1 = 0;
                    i += n - 1;
                }
                newFences.Add(fence);
            }
            lock (sync)
            {
                // Existing camera points are kept and placed after all downloaded items.
                var cameraPoints = items.Where(i => i.Waypoint.wpType == WPType.CAMERAPOI).ToList();
                // Every downloaded item becomes a plain GenericMissionItem with a fresh tag, so
                // uploaded grids come back as separate waypoints.
                items = lists[0].Select(i => new GenericMissionItem(FromItem(i)) { WaypointTag = nextTag++ }).Concat(cameraPoints).ToList();
                fences = newFences;
                // Rally points are renamed by position, "Rally 1" onward.
                rallies = lists[2].Select((r, i) => new RallyPoint(FromItem(r), "Rally " + (i + 1))).ToList();
                // Home is filled only when unset (0,0), from the first item with a non-zero
                // position, with altitude from srtm.getAltitude.
                var first = items.FirstOrDefault(i => !(i.Waypoint.lat == 0 && i.Waypoint.lng == 0));
                if (HomePosition.lat == 0 && HomePosition.lng == 0 && first != null)
                    HomePosition = new Locationwp { lat = first.Waypoint.lat, lng = first.Waypoint.lng, alt = (float)srtm.getAltitude(first.Waypoint.lat, first.Waypoint.lng).alt };
            }
            SelectedWaypoint = -1;
            SelectedRallyWaypoint = -1;
            selectedGeofence = -1;
            // Changed marks the mission dirty, snapshots for Undo and tells listeners to redraw
            // everything.
            Changed(Action.Reset, -1);
        }
    }
}
