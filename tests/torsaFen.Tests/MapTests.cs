/*
 * Exercises the mission map of the main window by driving its GMap control the way a mouse and
 * menus would. Helpers turn latitude/longitude points into pixel positions and call the control's
 * protected mouse handlers by reflection. They open right-click menus and click items by name, and
 * they answer modal dialogs from a timer queued before the click that opens them. Tests build
 * missions with AddWPToMap or the planning tools and read the result back from MainView.Mission as
 * command ids and parameters. Terrain tests write synthetic SRTM tiles into the user data folder.
 * Flight tests connect a Vehicle and wait on the connection's CurrentState for modes and
 * positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using torsaFen.Forms.Docking;
using torsaFen.GDCommon;
using torsaFen.MissionStorage;
using Utilities;
using Xunit;
using Tool = torsaFen.Forms.Docking.DockMap.GdPlannerTools;

namespace torsaFen.Tests
{
    public class MapTests
    {
        /// <summary>
        /// All maps are centred here, and At() offsets from it in degrees. At zoom 15 a few
        /// thousandths of a degree put items well apart on screen.
        /// </summary>
        static readonly PointLatLng Centre = new PointLatLng(50.45, 30.52);

        static DockMap OpenMap(out MainView view)
        {
            // The mission is static on MainView and outlives each window, so it is cleared before
            // every test builds its own.
            MainView.Mission.ClearMission(false);
            view = TestEnvironment.OpenMainView();
            var map = MainView._dockMap;
            map.MainMap.Zoom = 15;
            map.MainMap.Position = Centre;
            TestEnvironment.Pump();
            return map;
        }

        /// <summary>
        /// Offsets are in degrees: At(0.002, -0.004) is 0.002° north and 0.004° west of the centre.
        /// </summary>
        static PointLatLng At(double north, double east) => new PointLatLng(Centre.Lat + north, Centre.Lng + east);

        // The mouse on the map as the user moves and clicks it.
        static void Mouse(DockMap map, string what, PointLatLng p, MouseButtons button = MouseButtons.None, int clicks = 0)
        {
            // The point is turned into pixels of the map control, so a move, press or click lands
            // on the item drawn at that position.
            var l = map.MainMap.FromLatLngToLocal(p);
            typeof(Control).GetMethod("On" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(map.MainMap, new object[] { new MouseEventArgs(button, clicks, (int)l.X, (int)l.Y, 0) });
        }

        /// <summary>
        /// The move comes first so the map knows which item, if any, is under the pointer when the
        /// double click arrives.
        /// </summary>
        static void DoubleClick(DockMap map, PointLatLng p)
        {
            Mouse(map, "MouseMove", p);
            Mouse(map, "MouseDoubleClick", p, MouseButtons.Left, 2);
        }

        static void Drag(DockMap map, PointLatLng from, PointLatLng to)
        {
            Mouse(map, "MouseMove", from);
            Mouse(map, "MouseDown", from, MouseButtons.Left, 1);
            // Five intermediate moves with the left button held give the map a real drag rather
            // than a jump. For a drag from A to B the third step is at A + 3/5 of (B - A).
            for (int i = 1; i <= 5; i++)
                Mouse(map, "MouseMove", new PointLatLng(from.Lat + (to.Lat - from.Lat) * i / 5, from.Lng + (to.Lng - from.Lng) * i / 5), MouseButtons.Left);
            Mouse(map, "MouseUp", to, MouseButtons.Left, 1);
            // A final move with no button ends the drag, as real input would.
            Mouse(map, "MouseMove", to);
        }

        // Hovers the item, presses the right button and returns the menu the map offers then.
        static ContextMenuStrip RightClick(DockMap map, PointLatLng p)
        {
            Mouse(map, "MouseMove", p);
            Mouse(map, "MouseDown", p, MouseButtons.Right, 1);
            Mouse(map, "MouseUp", p, MouseButtons.Right, 1);
            // The menu is read from the control after the release, because the map picks and fills
            // its context menu on the right click.
            return map.MainMap.ContextMenuStrip;
        }

        static void Click(ContextMenuStrip menu, string name)
        {
            // Items are searched at the top level and one submenu level deep, so a name like
            // do_Delay inside a submenu is found. A missing or repeated name makes Single throw.
            var items = menu.Items.Cast<ToolStripItem>().ToList();
            items.AddRange(items.OfType<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()).ToList());
            items.Single(i => i.Name == name).PerformClick();
        }

        // Answers the next modal forms of the type, one text each (null: none typed), pressing the button.
        static void Answer(string formType, string button, params string[] texts)
        {
            // With no texts given, one null is queued, so a single dialog is answered by the
            // button alone. Passing null, null answers two dialogs that way.
            var queue = new Queue<string>(texts.Length == 0 ? new string[] { null } : texts);
            // The last form answered is remembered, so a dialog still closing is not answered
            // twice by the next tick.
            Form last = null;
            // A Windows Forms timer ticks on the UI thread and keeps ticking inside a modal
            // dialog's message loop. That is why Answer must be called before the click that opens
            // the dialog: the click does not return until the dialog is closed.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formType && f.Visible && f != last);
                if (form == null) return;
                last = form;
                string text = queue.Dequeue();
                // The timer is disposed once the last queued text is used, so it does not answer
                // later dialogs of the same type.
                if (queue.Count == 0) timer.Dispose();
                var controls = All(form).ToList();
                // Only the first visible text box is filled, which suits dialogs that ask for one
                // value.
                if (text != null) controls.OfType<TextBox>().First(t => t.Visible).Text = text;
                controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Walks the whole control tree depth first, so buttons and boxes inside panels are found
        /// too.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// The command ids of the mission items, in mission order, are what most assertions
        /// compare.
        /// </summary>
        static List<ushort> Ids() => Enumerable.Range(0, MainView.Mission.WaypointCount).Select(i => MainView.Mission.GetWaypoint(i).Waypoint.id).ToList();
        static Locationwp Item(int i) => MainView.Mission.GetWaypoint(i).Waypoint;

        /// <summary>
        /// The map's warning list lives in a non-public field. It is read by reflection, and only
        /// the texts are kept; the colours are dropped.
        /// </summary>
        static List<string> Warnings(DockMap map) =>
            ((IEnumerable<Tuple<string, System.Drawing.Color>>)typeof(GMapControl).GetField("warnings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map.MainMap))
            .Select(w => w.Item1).ToList();

        static bool Shown(DockMap map, string name) => map.Controls[name].Visible;

        // A mission of takeoff, two waypoints and a loiter around the centre.
        static void PlanFour(DockMap map)
        {
            // After these four calls the ids are 84, 16, 16, 19: takeoff, two waypoints and a
            // loiter, at 60, 60, 80 and 100 m.
            map.AddWPToMap(At(-0.004, -0.006).Lat, At(-0.004, -0.006).Lng, 60, Tool.TAKEOFF);
            map.AddWPToMap(At(0.002, -0.004).Lat, At(0.002, -0.004).Lng, 60, Tool.WAYPOINT);
            map.AddWPToMap(At(0.003, 0.002).Lat, At(0.003, 0.002).Lng, 80, Tool.WAYPOINT);
            map.AddWPToMap(At(0.001, 0.006).Lat, At(0.001, 0.006).Lng, 100, Tool.LOITER);
            TestEnvironment.Pump(300);
        }

        static PointLatLng Pos(int i) => new PointLatLng(Item(i).lat, Item(i).lng);

        [Fact]
        public void PlanningToolsAddTheirItemsDragsEditThemAndTheRouteFollows()
        {
            var map = OpenMap(out var view);
            try
            {
                int routes = 0;
                // The event reports each route the map builds, and the handler keeps the length of
                // the latest one.
                map.OnFlightRouteGenerated += (s, e) => routes = e.Route.Count;
                // The tools are used in this order, and the ids asserted below follow it. Takeoff
                // gives 84, waypoint 16, loiter 19, survey 50000, corridor 50001, POI 195 and land
                // 85.
                var tools = new[] { map.BTN_wp_Takeoff, map.BTN_wp_Waypoint, map.BTN_wp_Loiter, map.BTN_wp_Survey, map.BTN_wp_Coridor, map.BTN_wp_POI, map.BTN_wp_Land };
                for (int i = 0; i < tools.Length; i++)
                {
                    tools[i].PerformClick();
                    // Points go round an ellipse by the sine and cosine of i, so each new item
                    // lands at its own place near the centre.
                    DoubleClick(map, At(0.004 * Math.Sin(i), 0.006 * Math.Cos(i)));
                }
                Assert.Equal(new ushort[] { 84, 16, 19, 50000, 50001, 195, 85 }, Ids());
                Assert.True(routes > 7);
                string distance = map.LBL_MissionDistance.Text;

                // Dragging waypoint 1 must move it to the drop point, checked to four decimals.
                // After pumping, the mission distance label must change, which shows the route was
                // rebuilt.
                Drag(map, Pos(1), At(0.006, 0.006));
                Assert.Equal(At(0.006, 0.006).Lat, Item(1).lat, 4);
                TestEnvironment.Pump();
                Assert.NotEqual(distance, map.LBL_MissionDistance.Text);

                // the loiter ring: 100 m, dragged out to about 200 m
                var ring = new PointLatLngAlt(Item(2).lat, Item(2).lng).newpos(90, 100);
                Drag(map, ring.ToPointLatLng(), new PointLatLngAlt(Item(2).lat, Item(2).lng).newpos(90, 200).ToPointLatLng());
                Assert.InRange(Item(2).p3, 180, 220);

                // reversing leaves no item selected; a survey corner still drags
                Click(RightClick(map, Pos(0)), "reverseMissionToolStripMenuItem");
                // The survey is found by its id, because reversing the mission moved it.
                int survey = Ids().IndexOf(50000);
                var corner = MainView.Mission.GetWaypoint(survey).Bounds[0];
                // The survey's first corner is dragged 150 m north at bearing 0, and the stored
                // corner must follow.
                Drag(map, corner.ToPointLatLng(), corner.newpos(0, 150).ToPointLatLng());
                Assert.Equal(corner.newpos(0, 150).Lat, MainView.Mission.GetWaypoint(survey).Bounds[0].Lat, 4);

                TestEnvironment.FindItem(view, "BTN_ShowDistances").PerformClick();
                Assert.True(map.DisplayDistances);

                var manager = All(view).OfType<DockWaypointManager>().Single();
                All(manager).OfType<Button>().Single(b => b.Text == "Geofence").PerformClick();
                // The Geofence button of the waypoint manager puts the map in fence mode. Only
                // then do the no-fly tools add fences rather than mission items.
                Assert.Equal(DockWaypointManager.ToolsMode.FENCE, map.GetToolsMode());
                map.BTN_wp_NoFlyRect.PerformClick();
                DoubleClick(map, At(-0.006, 0.008));
                map.BTN_wp_NoFlyCircle.PerformClick();
                DoubleClick(map, At(-0.006, -0.008));
                All(manager).OfType<Button>().Single(b => b.Text == "Rally").PerformClick();
                map.BTN_wp_RallyPoint.PerformClick();
                DoubleClick(map, At(0.006, 0));
                Assert.Equal(2, MainView.Mission.GeofenceCount);
                Assert.Single(MainView.Mission.GetRallyPoints());
                // Fences and rally points are kept apart from the mission, so the seven mission
                // items are unchanged.
                Assert.Equal(7, MainView.Mission.WaypointCount);
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void EveryPlanningMenuItemEditsTheMission()
        {
            var map = OpenMap(out var view);
            try
            {
                PlanFour(map);
                // Insert after index 1 and insert before index 1 each add a waypoint, giving 84,
                // 16, 16, 16, 16, 19. Index 4 is then the last plain waypoint, and the item
                // inserted after it is the 31 that stands before the loiter.
                Click(RightClick(map, Pos(1)), "insertWaypointAfterToolStripMenuItem");
                Click(RightClick(map, Pos(1)), "insertWaypointBeforeToolStripMenuItem");
                Click(RightClick(map, Pos(4)), "insertPTCAfterToolStripMenuItem");
                Assert.Equal(new ushort[] { 84, 16, 16, 16, 16, 31, 19 }, Ids());

                // Each of these menu commands is inserted straight after the right-clicked
                // takeoff. Later ones push earlier ones down.
                foreach (var name in new[] { "do_TransitionToPlane", "do_TransitionToCopter", "do_LandStart", "do_Trigger" })
                    Click(RightClick(map, Pos(0)), name);
                // Each answer is queued before its click because the click opens a modal dialog.
                // Change speed gets 20, delay gets 15, and the jump gets 3 as target and 2 as
                // repeat count.
                Answer("ValueInputDialog", "Confirm", "20");
                Click(RightClick(map, Pos(0)), "do_ChangeSpeed");
                Answer("ValueInputDialog", "Confirm", "15");
                Click(RightClick(map, Pos(0)), "do_Delay");
                Answer("ValueInputDialog", "Confirm", "3", "2");
                Click(RightClick(map, Pos(0)), "do_JumpToWp");
                // newest first, after the takeoff
                Assert.Equal(new ushort[] { 84, 177, 112, 178, 203, 189, 3000, 3000 }, Ids().Take(8));
                Assert.Equal(2, Item(1).p1);     // waypoint 3 is index 2
                Assert.Equal(2, Item(1).p2);
                Assert.Equal(15, Item(2).p1);
                Assert.Equal(20, Item(3).p2);
                Assert.Equal(1, Item(4).lat);    // one shot
                Assert.Equal(3, Item(6).p1);     // copter
                Assert.Equal(4, Item(7).p1);     // plane

                // a command marker offers only Delete
                TestEnvironment.Pump();
                // The centre of a command marker's drawn box is turned back into a map point so
                // the right click hits that marker.
                var box = map.GDMap.objectsoverlay.Markers.First(m => m.GetType().Name == "GMapMarkerCommand").LocalArea;
                var command = map.MainMap.FromLocalToLatLng(box.X + box.Width / 2, box.Y + box.Height / 2);
                // A second right click on the same marker must free the first menu, so menus are
                // not left behind.
                var first = RightClick(map, command);
                var menu = RightClick(map, command);
                Assert.True(first.IsDisposed);   // the menu of the first right click is freed
                Assert.Single(menu.Items);
                menu.Items[0].PerformClick();
                // Once the marker's one-item menu is used, the planning menu must still hold its
                // two separators, so it was not left in the reduced form.
                Assert.Equal(2, map.MapPlanningToolsMenu.Items.OfType<ToolStripSeparator>().Count());
                // Seven items before the commands, plus seven commands, minus the one marker
                // deleted.
                Assert.Equal(7 + 7 - 1, MainView.Mission.WaypointCount);

                int count = MainView.Mission.WaypointCount;
                // Deleting the last item lowers the count by one. The id now at the end is kept to
                // show the reverse changes the order.
                Click(RightClick(map, Pos(count - 1)), "deleteSelectedWaypointToolStripMenuItem");
                Assert.Equal(count - 1, MainView.Mission.WaypointCount);
                var last = Item(count - 2).id;
                Click(RightClick(map, Pos(0)), "reverseMissionToolStripMenuItem");
                // Reverse keeps the takeoff first and changes the order behind it.
                Assert.Equal(84, Item(0).id);
                Assert.NotEqual(last, Item(MainView.Mission.WaypointCount - 1).id);
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void SetAltitudeOverTerrainUsesTheGroundUnderTheWaypoint()
        {
            string folder = Path.Combine(TestEnvironment.UserData, "srtm");
            // Every sample of this tile is 100 plus its column, so the ground rises eastward
            // across the tile.
            WriteTile(folder, "N50E030.hgt", (row, col) => (short)(100 + col));
            // The terrain runner is stopped before and after, so tiles are read afresh from the
            // folder this test writes and deletes.
            srtm.StopRunner();
            var map = OpenMap(out var view);
            try
            {
                PlanFour(map);
                // The ground is read from the same source the map uses, so the test does not
                // depend on how a lat/lng maps to a sample.
                double ground = srtm.getAltitude(Item(1).lat, Item(1).lng).alt;
                Answer("ValueInputDialog", "Confirm", "50");
                Click(RightClick(map, Pos(1)), "setAltitudeOverTerrainToolStripMenuItem");
                // The new altitude is ground plus 50 m, made relative to home and rounded. With
                // ground 450 and home 400 it would be 100.
                Assert.Equal(Math.Round(ground + 50 - MainView.Mission.HomePosition.alt), Item(1).alt);
            }
            finally { TestEnvironment.Close(view); Directory.Delete(folder, true); srtm.StopRunner(); }
        }

        static void WriteTile(string folder, string name, Func<int, int, short> height)
        {
            Directory.CreateDirectory(folder);
            // A tile is 1201 by 1201 samples of two bytes each, rows from north to south as in
            // SRTM height files.
            var data = new byte[1201 * 1201 * 2];
            for (int r = 0; r < 1201; r++)
                for (int c = 0; c < 1201; c++)
                {
                    short h = height(r, c);
                    // Each sample is written high byte first, as SRTM files store them.
                    data[(r * 1201 + c) * 2] = (byte)(h >> 8);
                    data[(r * 1201 + c) * 2 + 1] = (byte)h;
                }
            File.WriteAllBytes(Path.Combine(folder, name), data);
        }

        [Fact]
        public void TerrainIsReadFromTheTileAndInterpolatedBetweenSamples()
        {
            string folder = Path.Combine(TestEnvironment.UserData, "srtm");
            // height = 10 * column + row, with a void sample at row 600, column 600
            WriteTile(folder, "N45E007.hgt", (r, c) => r == 600 && c == 600 ? short.MinValue : (short)(10 * c + r));
            srtm.StopRunner();
            try
            {
                double step = 1.0 / 1200;
                // Row 0, column 0 is the north-west corner at 46°N 7°E, where the formula gives 0.
                Assert.Equal(0, srtm.getAltitude(46, 7).alt, 6);      // north-west corner
                Assert.Equal(1200, srtm.getAltitude(45, 7).alt, 6);   // south-west: row 1200
                // 100 rows south and 300 columns east is row 100, column 300, whose sample is
                // 3100.
                Assert.Equal(10 * 300 + 100, srtm.getAltitude(46 - 100 * step, 7 + 300 * step).alt, 3);
                // Between samples the height is interpolated. At row 100.25 and column 300.5 a
                // plane through the samples gives 3105.25, exactly what a linear formula predicts.
                Assert.Equal(10 * 300.5 + 100.25, srtm.getAltitude(46 - 100.25 * step, 7 + 300.5 * step).alt, 3);
                // A void sample (short.MinValue) near the point makes the whole answer Invalid,
                // not a blend with the void.
                Assert.Same(srtm.altresponce.Invalid, srtm.getAltitude(46 - 600 * step, 7 + 600 * step));
                // No tile was written for this position, so there is no height. A NaN latitude
                // must also give Invalid and not throw.
                Assert.Same(srtm.altresponce.Invalid, srtm.getAltitude(44.5, 7.5)); // no tile
                Assert.Same(srtm.altresponce.Invalid, srtm.getAltitude(double.NaN, 7.5));
            }
            finally { Directory.Delete(folder, true); srtm.StopRunner(); }
        }

        [Fact]
        public void InsertsAtTheEndsOfTheMissionAndReverseKeepCommandsWithTheirWaypoint()
        {
            var map = OpenMap(out var view);
            try
            {
                PlanFour(map);
                map.AddWPToMap(At(-0.004, 0.006).Lat, At(-0.004, 0.006).Lng, 60, Tool.LAND);
                // Inserting after the last waypoint has no next point to aim at, so the new one is
                // placed on the clicked one.
                Click(RightClick(map, Pos(4)), "insertWaypointAfterToolStripMenuItem");   // after the last: on it
                Assert.Equal(Item(4).lat, Item(5).lat, 9);
                Click(RightClick(map, Pos(0)), "insertWaypointBeforeToolStripMenuItem");  // before the first: on it
                Assert.Equal(Item(1).lng, Item(0).lng, 9);
                // A PTC inserted after index 2 goes halfway to the next item and takes its
                // altitude.
                Click(RightClick(map, Pos(2)), "insertPTCAfterToolStripMenuItem");  // climbs to the next one's altitude
                Assert.Equal(31, Item(3).id);
                Assert.Equal(Item(4).alt, Item(3).alt);
                Assert.Equal((Item(2).lat + Item(4).lat) / 2, Item(3).lat, 9);

                MainView.Mission.ClearMission(false);
                PlanFour(map);
                map.AddWPToMap(At(-0.004, 0.006).Lat, At(-0.004, 0.006).Lng, 60, Tool.LAND);
                // The land start goes after the right-clicked index 1, giving 84, 16, 189, 16, 19,
                // 85 before the reverse.
                Click(RightClick(map, Pos(1)), "do_LandStart");
                Click(RightClick(map, Pos(0)), "reverseMissionToolStripMenuItem");
                // takeoff stays first, landing last; the land start still follows its waypoint
                Assert.Equal(new ushort[] { 84, 19, 16, 16, 189, 85 }, Ids());
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void HoveringPicksTheItemUnderTheMouseAndLeavingDropsIt()
        {
            var map = OpenMap(out var view);
            try
            {
                // A rally point added before any mission item gets id 5100 and is kept outside the
                // mission list.
                map.AddWPToMap(At(-0.005, 0).Lat, At(-0.005, 0).Lng, 0, Tool.RALLY);   // before any mission item
                Assert.Equal(5100, MainView.Mission.GetRallyPoints().Single().Waypoint.id);
                PlanFour(map);
                TestEnvironment.Pump();
                Mouse(map, "MouseMove", Pos(2));
                // Hovering a waypoint selects it both in the mission and on the map, by its tag.
                Assert.Equal(2, MainView.Mission.SelectedWaypoint);
                Assert.Equal(MainView.Mission.GetWaypoint(2).WaypointTag, map.GDMap.SelectedPoint);
                Mouse(map, "MouseMove", At(-0.002, 0.003));
                // Moving to an empty spot clears the map selection (-1).
                Assert.Equal(-1, map.GDMap.SelectedPoint);
                Mouse(map, "MouseMove", At(-0.005, 0));
                // Hovering the rally point selects it among the rally points while the map's
                // mission selection stays at -1.
                Assert.Equal(0, MainView.Mission.SelectedRallyWaypoint);
                Assert.Equal(-1, map.GDMap.SelectedPoint);
                // with nothing picked the planning items are off
                var menu = RightClick(map, At(-0.002, 0.003));
                // With nothing under the pointer, mission edits such as insert-after are disabled
                // in the menu.
                Assert.False(menu.Items.Find("insertWaypointAfterToolStripMenuItem", false).Single().Enabled);
            }
            finally { TestEnvironment.Close(view); }
        }

        [Fact]
        public void FlyingWithTheMapMenusBoxesQuickActionsAndFollow()
        {
            using (var v = new Vehicle())
            {
                var map = OpenMap(out var view);
                try
                {
                    PlanFour(map);
                    v.Connect(view);
                    var cs = MainView.MavConnection.CurrentState;
                    // Position validity is waited on before upload, so the vehicle's state is
                    // known. The upload is done when the mission is no longer dirty, with up to 20
                    // s allowed.
                    Assert.True(TestEnvironment.WaitFor(() => cs.VehiclePositionAlt.isValid()));
                    TestEnvironment.FindItem(view, "BTN_Upload").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !MainView.Mission.IsDirty, 20000));
                    // The mission is uploaded first. Once this command is sent, the Resume button
                    // must appear.
                    MainView.MavConnection.GetInterface().DoCommand(400, 1, 0, 0, 0, 0, 0, 0);
                    Assert.True(TestEnvironment.WaitFor(() => Shown(map, "BTN_Resume")));

                    ((Button)map.Controls["BTN_Resume"]).PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => cs.VehicleFlightMode == "MISSION"));
                    Assert.True(TestEnvironment.WaitFor(() => cs.VehicleAltitude > 20, 30000));

                    // Loiter here, then the boxes
                    var target = new PointLatLngAlt(cs.VehiclePosition.Lat, cs.VehiclePosition.Lng).newpos(0, 500).ToPointLatLng();
                    Click(RightClick(map, target), "flyHereAndLoiterToolStripMenuItem1");
                    Assert.True(TestEnvironment.WaitFor(() => cs.VehicleFlightMode == "LOITER" && map.GDMap.guidedoverlay.Markers.Count > 0));
                    Assert.True(TestEnvironment.WaitFor(() => map.ITB_ChangeAltitude.Visible));
                    // The airspeed box's + button must report the change in the message log.
                    All(map.ITB_ChangeAirspeed).OfType<Button>().Single(b => b.Text == "+").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => MainView._dockMessages.MessagesBox.Text.Contains("Mission airspeed")));

                    // an in-flight camera point is added at the end of the mission and selected
                    Answer("CoordinateInputDialog", "OK", "cam");
                    Click(RightClick(map, target), "setCameraPointToolStripMenuItem");
                    // After the camera point the mission holds five items and the new one, index
                    // 4, is selected.
                    Assert.True(TestEnvironment.WaitFor(() => MainView.Mission.WaypointCount == 5));
                    Assert.Equal(4, MainView.Mission.SelectedWaypoint);

                    // A ridge 230 m to 400 m south of the aeroplane, no terrain data elsewhere (the hold point is
                    // north of it): a flight beyond the ridge and a circle reaching it are warned of (answered No).
                    Assert.True(MainView.MavConnection.GetInterface().DoCommand(3000, 4, 0, 0, 0, 0, 0, 0));
                    Assert.True(TestEnvironment.WaitFor(() => (int)cs.VehicleVTOL_Status == 4, 15000));
                    var hold = new PointLatLngAlt(cs.GuidedPositionLat, cs.GuidedPositionLon);
                    var plane = new PointLatLngAlt(cs.VehiclePosition.Lat, cs.VehiclePosition.Lng);
                    string folder = Path.Combine(TestEnvironment.UserData, "srtm");
                    // A sample at row r lies at latitude 51 - r/1200. Samples between 230 m and
                    // 400 m south of the aeroplane are 3000 high, all others 0.
                    WriteTile(folder, "N50E030.hgt", (row, col) => 51 - row / 1200.0 < plane.newpos(180, 230).Lat && 51 - row / 1200.0 > plane.newpos(180, 400).Lat ? (short)3000 : (short)0);
                    srtm.StopRunner();
                    try
                    {
                        // Two dialogs are answered No: one for the flight beyond the ridge and one
                        // for the circle reaching it. Both changes must be refused.
                        Answer("ConfirmationDialog", "No", null, null);
                        Click(RightClick(map, plane.newpos(180, 700).ToPointLatLng()), "flyHereAndLoiterToolStripMenuItem1");
                        TestEnvironment.Pump(3000);
                        // The hold point is unchanged, so the refused Fly here sent nothing.
                        Assert.Equal(hold.Lat, cs.GuidedPositionLat, 5);
                        // The radius asked for is the distance from the hold point to 315 m south
                        // of the plane, inside the ridge. After the refusal the radius must still
                        // be 80.
                        map.ITB_ChangeLoiterRadius.Value = ((int)hold.GetDistance(new PointLatLngAlt(plane.newpos(180, 315).Lat, hold.Lng))).ToString();
                        map.ITB_ChangeLoiterRadius.TriggerValueChanged();
                        TestEnvironment.Pump(1500);
                        Assert.Equal(80, cs.GuidedPositionRadius);
                    }
                    finally { Directory.Delete(folder, true); srtm.StopRunner(); }

                    // clicking waypoint 3 makes it the next one and goes on with the mission
                    Answer("ConfirmationDialog", "Yes", null, null);
                    // Down, up and click on index 2 select that waypoint. After Yes, the vehicle
                    // must be in MISSION with next waypoint 3, one more than the list index.
                    Mouse(map, "MouseMove", Pos(2));
                    Mouse(map, "MouseDown", Pos(2), MouseButtons.Left, 1);
                    Mouse(map, "MouseUp", Pos(2), MouseButtons.Left, 1);
                    Mouse(map, "MouseClick", Pos(2), MouseButtons.Left, 1);
                    Assert.True(TestEnvironment.WaitFor(() => cs.VehicleFlightMode == "MISSION" && cs.NextWaypoint == 3, 15000));

                    // Each quick-action button, once shown, must put the vehicle in the mode after
                    // the colon, in this order.
                    foreach (var step in new[] { "BTN_Hold:LOITER", "BTN_Return:RETURN", "BTN_Land:LAND" })
                    {
                        var parts = step.Split(':');
                        Assert.True(TestEnvironment.WaitFor(() => Shown(map, parts[0])));
                        ((Button)map.Controls[parts[0]]).PerformClick();
                        Assert.True(TestEnvironment.WaitFor(() => cs.VehicleFlightMode == parts[1]));
                    }

                    TestEnvironment.FindItem(view, "BTN_UavInCenter").PerformClick();
                    // The map is moved away on purpose. Following with the vehicle in the centre
                    // must bring it back within 1e-4 degrees.
                    map.MainMap.Position = Centre;
                    Assert.True(TestEnvironment.WaitFor(() => Math.Abs(map.MainMap.Position.Lat - cs.VehiclePosition.Lat) < 1e-4 && Math.Abs(map.MainMap.Position.Lng - cs.VehiclePosition.Lng) < 1e-4));
                    // dragging the map stops the following, and the menu shows it
                    Drag(map, map.MainMap.FromLocalToLatLng(40, 40), map.MainMap.FromLocalToLatLng(90, 60));
                    Assert.Equal(DockMap.Follow_UAV.NotFollow, map.FollowUAV);
                    Assert.StartsWith("✅", TestEnvironment.FindItem(view, "BTN_NotFollow").Text);
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void QuickActionsFollowTheFlightModeAndTheWarningsWhatIsWrong()
        {
            using (var v = new Vehicle())
            {
                var map = OpenMap(out var view);
                try
                {
                    TestEnvironment.Pump(600);
                    // Before any connection the map warns it is not connected.
                    Assert.Contains("Not connected", Warnings(map));
                    v.Connect(view);
                    var conn = MainView.MavConnection;
                    Assert.True(TestEnvironment.WaitFor(() => conn.CurrentState.VehiclePositionAlt.isValid()));
                    var buttons = new[] { "BTN_StartAutoMission", "BTN_Hold", "BTN_Resume", "BTN_Land", "BTN_Return" };
                    // With no flight mode reported yet, none of the quick-action buttons are
                    // shown.
                    Assert.DoesNotContain(buttons, b => Shown(map, b));
                    conn.GetInterface().DoCommand(400, 1, 0, 0, 0, 0, 0, 0);
                    // For each mode, the visible buttons are joined in the order of the buttons
                    // array, so the expected text must list them in that same order.
                    var expected = new[] { "MISSION:BTN_Hold BTN_Land BTN_Return", "LOITER:BTN_Resume BTN_Land BTN_Return", "RETURN:BTN_Hold BTN_Resume BTN_Land",
                        "LAND:BTN_Hold BTN_Resume BTN_Return", "POSCTL:BTN_StartAutoMission BTN_Hold BTN_Return" }.Select(x => x.Split(':'));
                    foreach (var mode in expected)
                    {
                        // The mode is set and confirmed by the connection before the buttons are
                        // checked, with the mode name as the failure message.
                        Assert.True(conn.setFlightModeAndValidate(mode[0]));
                        Assert.True(TestEnvironment.WaitFor(() => string.Join(" ", buttons.Where(b => Shown(map, b))) == mode[1]), mode[0]);
                    }
                    // The last mode, POSCTL, must also raise its manual-mode warning.
                    Assert.True(TestEnvironment.WaitFor(() => Warnings(map).Contains("WARNING: MANUAL POSCTL MODE!")));
                    // the speed box goes with the disarm and comes back with the arm in the same mode
                    Assert.True(TestEnvironment.WaitFor(() => map.ITB_ChangeAirspeed.Visible));
                    conn.GetInterface().DoCommand(400, 0, 0, 0, 0, 0, 0, 0);
                    Assert.True(TestEnvironment.WaitFor(() => !map.ITB_ChangeAirspeed.Visible));
                    conn.GetInterface().DoCommand(400, 1, 0, 0, 0, 0, 0, 0);
                    Assert.True(TestEnvironment.WaitFor(() => map.ITB_ChangeAirspeed.Visible));

                    // While the vehicle is paused the map must warn that telemetry is lost, and
                    // the warning must go once the vehicle resumes.
                    v.Pause();
                    Assert.True(TestEnvironment.WaitFor(() => Warnings(map).Any(w => w.StartsWith("Telemetry lost"))));
                    v.Resume();
                    Assert.True(TestEnvironment.WaitFor(() => !Warnings(map).Any(w => w.StartsWith("Telemetry lost"))));

                    // The threshold is written and then read back so the connection holds the new
                    // value that triggers the critical battery warning.
                    conn.SetParam("BAT_CRIT_THR", 1.0);
                    conn.GetParam("BAT_CRIT_THR");
                    Assert.True(TestEnvironment.WaitFor(() => Warnings(map).Contains("Battery power is critical low!")));

                    // GPS off, then the user shows where the vehicle is
                    foreach (var name in new[] { "CBRK_VELPOSERR", "MAV_USEHILGPS", "NAV_GPSF_LT", "EKF2_NOAID_TOUT" })
                        conn.GetParam(name);
                    Answer("RedConfirmationDialog", "Yes");
                    // The switch opens a red confirmation, answered Yes above, and sets the static
                    // GPS-off flag.
                    view.TurnGPS_On_Off();
                    Assert.True(MAVConnection.isGpsOffForced);
                    Assert.True(TestEnvironment.WaitFor(() => Warnings(map).Contains("GPS OFF!")));
                    // With GPS off, the right-click menu at the vehicle's position offers refining
                    // its position, and the log must confirm it.
                    Click(RightClick(map, conn.CurrentState.VehiclePosition), "refineUavGpsPositionToolStripMenuItem");
                    Assert.True(TestEnvironment.WaitFor(() => MainView._dockMessages.MessagesBox.Text.Contains("UAV position refined.")));
                }
                finally { MAVConnection.isGpsOffForced = false; TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void TwoVehiclesShowTwoPlanesAndAClickMakesOneActive()
        {
            using (var a = new Vehicle())
            using (var b = new Vehicle(home: "50.455,30.53,180"))
            {
                var map = OpenMap(out var view);
                try
                {
                    // One connection config holds both vehicles, each as a system named after its
                    // port with one local endpoint.
                    var config = new ConnectionConfig { Name = "pair", Address = "", Port = "", ListeningPort = "", Key = "", SystemID = "1", Uavs = new List<UavSystem>() };
                    foreach (var v in new[] { a, b })
                        config.Uavs.Add(new UavSystem { UavSystemName = "S" + v.Port, Endpoints = { new ConnectionEndpoint { Address = "127.0.0.1", Port = v.Port.ToString() } } });
                    // The config is written to file and added to the loaded list, so the
                    // connection drop-down can select it by name.
                    ConnectionConfigs.GetInstance().WritetoFile("pair.uav", config);
                    ConnectionConfigs.GetInstance().Configs.Add(config);
                    TestEnvironment.FindItem(view, "CMB_ConnectionDropDown").Text = "pair";
                    TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                    // Markers with latitude above 1 are the planes that have reported a real
                    // position, which leaves out any still at 0,0.
                    Assert.True(TestEnvironment.WaitFor(() => map.GDMap.planeoverlay.Markers.Count(m => m.Position.Lat > 1) == 2, 30000));
                    string first = MainView.MavConnection.ConnectionName;
                    // The active connection's name tells which vehicle is active. The other plane
                    // is the one at the other home latitude: 50.455 for b, or the centre's 50.45
                    // for a.
                    var other = map.GDMap.planeoverlay.Markers.First(m => Math.Abs(m.Position.Lat - (first.Contains(a.Port.ToString()) ? 50.455 : 50.45)) < 0.001);
                    Mouse(map, "MouseMove", other.Position);
                    Mouse(map, "MouseDown", other.Position, MouseButtons.Left, 1);
                    Mouse(map, "MouseUp", other.Position, MouseButtons.Left, 1);
                    // Clicking the other plane must make its connection the active one.
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.ConnectionName != first));
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void MapToolsZoomGroundStationAndNoWeatherService()
        {
            string cache = Settings.GetMapCacheDirectory();
            Directory.CreateDirectory(cache);
            // A file placed in the map cache must be gone after Clean map cache.
            File.WriteAllText(Path.Combine(cache, "tile"), "x");
            // The weather URL points to an address that does not answer, so the weather request
            // can only time out.
            Settings.Instance["WeatherServiceUrl"] = "http://10.255.255.1:81/weather";
            var map = OpenMap(out var view);
            try
            {
                TestEnvironment.FindItem(view, "cleanMapCacheToolStripMenuItem").PerformClick();
                Assert.False(File.Exists(Path.Combine(cache, "tile")));

                // The place name is answered in the dialog, and the map must move to the centre's
                // latitude.
                Answer("ValueInputDialog", "OK", "Kyiv");
                TestEnvironment.FindItem(view, "navigateToToolStripMenuItem").PerformClick();
                Assert.Equal(Centre.Lat, map.MainMap.Position.Lat, 6);

                ((Button)map.Controls["BTN_ZoomIn"]).PerformClick();
                TestEnvironment.Pump();
                // Zoom in goes from 15 to 16, shown in the zoom label. Zoom out returns to 15 for
                // the rest of the test.
                Assert.Equal("16", map.LBL_ZOOM.Text);
                ((Button)map.Controls["BTN_ZoomOut"]).PerformClick();

                // the 5 s timer asks the unreachable service without holding the window
                var start = DateTime.Now;
                var slowest = TimeSpan.Zero;
                // For 12 s the window is pumped in 50 ms slices and the longest slice is kept. Any
                // slice reaching 1 s would mean the weather request held the UI thread.
                while (DateTime.Now - start < TimeSpan.FromSeconds(12))
                {
                    var t = DateTime.Now;
                    TestEnvironment.Pump(50);
                    if (DateTime.Now - t > slowest) slowest = DateTime.Now - t;
                }
                Assert.True(slowest < TimeSpan.FromSeconds(1), slowest.ToString());
                // With no answer from the service, the weather panel stays hidden.
                Assert.False(map.Controls["WeatherPanel"].Visible);

                // The ground station marker is checked only when GCS_LOCATION is set in the
                // environment.
                if (Environment.GetEnvironmentVariable("GCS_LOCATION") != null)
                    Assert.Single(map.GDMap.groundoverlay.Markers);
            }
            finally { Settings.Instance["WeatherServiceUrl"] = ""; TestEnvironment.Close(view); }
        }
    }
}
