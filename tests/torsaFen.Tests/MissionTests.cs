/*
 * Drives the mission planner from end to end. Tests open the main view, press its menu items and
 * keys, and answer its modal dialogs from a timer, then check the shared mission through the
 * static MainView.Mission. The Jobs region works through the user interface, some of it against a
 * simulated Vehicle. The Rules region calls Mission and its items directly: plan files, undo,
 * survey grids, geofence checks, and the mission protocol over a lossy UDP relay. Each UI test
 * closes its view in finally, disconnecting first, because the mission and map are static and
 * shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GMap.NET;
using torsaFen.Forms.Docking;
using torsaFen.GDCommon;
using torsaFen.MissionStorage;
using Utilities;
using Xunit;

namespace torsaFen.Tests
{
    /// <summary>
    /// All these tests act on the one static mission and map, so each UI test must leave the view
    /// disconnected and closed for the next.
    /// </summary>
    public class MissionTests
    {
        /// <summary>
        /// A plan with one exclusion circle, one inclusion polygon, four mission items (one of them
        /// a survey complex item), a planned home and two rally points. The first test expects it
        /// to load as 4 waypoints, 2 fences and 2 rally points, and finds the second item's params
        /// 60,0,-150 again in the exported CSV.
        /// </summary>
        const string StationPlan = @"{ ""fileType"": ""Plan"",
  ""geoFence"": { ""circles"": [ { ""circle"": { ""center"": [50.452, 30.53], ""radius"": 150 }, ""inclusion"": false } ],
    ""polygons"": [ { ""inclusion"": true, ""polygon"": [[50.44,30.50],[50.44,30.56],[50.47,30.56],[50.47,30.50]] } ] },
  ""mission"": { ""items"": [
      { ""type"": ""SimpleItem"", ""command"": 84, ""frame"": 3, ""params"": [0,0,0,null,50.45,30.52,35] },
      { ""type"": ""SimpleItem"", ""command"": 19, ""frame"": 3, ""params"": [60,0,-150,null,50.46,30.53,80] },
      { ""type"": ""ComplexItem"", ""complexItemType"": ""survey"", ""Altitude"": 100, ""polygon"": [[50.461,30.531],[50.461,30.541],[50.466,30.541],[50.466,30.531]] },
      { ""type"": ""SimpleItem"", ""command"": 85, ""frame"": 3, ""params"": [0,1,0,null,50.45,30.52,0] } ],
    ""plannedHomePosition"": [50.45, 30.52, 180] },
  ""rallyPoints"": { ""points"": [[50.451,30.522,60],[50.449,30.518,60]] } }";

        /// <summary>
        /// UI tests read the mission through this static, so they see whatever the open view last
        /// put in it.
        /// </summary>
        static Mission M => MainView.Mission;

        /// <summary>
        /// Files go under the test environment's user-data folder, and tests overwrite or delete
        /// them first so an earlier run's files can't satisfy a check.
        /// </summary>
        static string TempFile(string name) => Path.Combine(TestEnvironment.UserData, name);

        /// <summary>
        /// Yields every descendant control depth first, each before its own children, so First
        /// picks the earliest match in that order.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// Throws when no button has exactly this text, which fails the test at once rather than
        /// leaving a dialog open.
        /// </summary>
        static void Click(Form f, string text) => All(f).OfType<Button>().First(b => b.Text == text).PerformClick();

        // Answers each modal window whose title holds a key, once, while `act` runs; returns the titles seen.
        static List<string> WithAnswers(Action act, params (string title, Action<Form> answer)[] answers)
        {
            // Titles of the windows answered, in the order they were answered; callers count these
            // to prove a question was or wasn't asked.
            var seen = new List<string>();
            // done.Add is false for a form already looked at, so each form is considered once
            // only: a dialog still open on a later tick, or a form whose title matched no key, is
            // never answered again.
            var done = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread through the message loop, and a modal
            // dialog runs its own loop, so ticks keep coming while act is blocked inside
            // ShowDialog.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The open forms are copied first because an answer can close a form and
                    // change Application.OpenForms mid-loop.
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && done.Add(f)).ToList())
                        foreach (var a in answers.Where(a => f.Text.Contains(a.title)).Take(1))
                        {
                            seen.Add(f.Text);
                            a.answer(f);
                        }
                };
                timer.Start();
                // act runs on this thread; any modal dialog it opens blocks here until the timer's
                // answer closes it.
                act();
                // Keeps pumping briefly so windows that appear just after act returns still get
                // their answer before the timer is disposed.
                TestEnvironment.Pump(300);
            }
            return seen;
        }

        // Mono's file dialog: the path in the file-name box, then the button.
        static (string, Action<Form>) FileDialog(string title, string path, string button) => (title, f =>
        {
            // A combo box in DropDownList style can't take typed text, so the first editable combo
            // box is taken as the file-name box.
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
            Click(f, button);
        });

        /// <summary>
        /// Answers a one-field prompt: the first text box gets the value, then Confirm closes it.
        /// </summary>
        static (string, Action<Form>) Value(string title, string value) => (title, f =>
        {
            All(f).OfType<TextBox>().First().Text = value;
            Click(f, "Confirm");
        });

        /// <summary>
        /// Raises a protected On… handler by reflection, as if real input had arrived. The method
        /// is looked up on Control, but Invoke dispatches virtually, so overrides in the view or
        /// map run.
        /// </summary>
        static void Invoke(Control c, string on, EventArgs e) => typeof(Control).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

        /// <summary>
        /// Returns the item's PerformClick without calling it, so it can go to WithAnswers or be
        /// called at once with ().
        /// </summary>
        static Action Menu(MainView view, string item) => TestEnvironment.FindItem(view, item).PerformClick;

        /// <summary>
        /// Adds through the dock map's planner tool at altitude 60, the same path as placing a
        /// waypoint on the map; the Ctrl+Z test undoes these one at a time.
        /// </summary>
        static void AddWP(double lat, double lng) => MainView._dockMap.AddWPToMap(lat, lng, 60, DockMap.GdPlannerTools.WAYPOINT);

        /// <summary>
        /// Goes through the main view's OnKeyDown, so registered hotkey handlers and the undo and
        /// redo shortcuts see the key.
        /// </summary>
        static void Key(MainView view, Keys keys) => Invoke(view, "OnKeyDown", new KeyEventArgs(keys));

        /// <summary>
        /// Reads the raw item of each waypoint in index order, for item-by-item comparison with
        /// SameItems.
        /// </summary>
        static List<Locationwp> Items(Mission m) => Enumerable.Range(0, m.WaypointCount).Select(i => m.GetWaypoint(i).Waypoint).ToList();

        /// <summary>
        /// Id, frame, the four params and altitude must match exactly; only latitude and longitude
        /// get a tolerance. Assert.Equal on float arrays treats NaN as equal to NaN, so a NaN param
        /// passes when both sides hold it.
        /// </summary>
        static void SameItems(IList<Locationwp> a, IList<Locationwp> b)
        {
            Assert.Equal(a.Count, b.Count);
            for (int i = 0; i < a.Count; i++)
            {
                Assert.Equal((a[i].id, a[i].frame), (b[i].id, b[i].frame));
                Assert.Equal(new[] { a[i].p1, a[i].p2, a[i].p3, a[i].p4, a[i].alt }, new[] { b[i].p1, b[i].p2, b[i].p3, b[i].p4, b[i].alt });
                Assert.InRange(b[i].lat - a[i].lat, -1e-7, 1e-7);   // the link carries 1e-7 degrees
                Assert.InRange(b[i].lng - a[i].lng, -1e-7, 1e-7);
            }
        }

        // A connect with an empty mission downloads the vehicle's: wait until that is over.
        static void Connected(MainView view)
        {
            Assert.True(view.IsConnected);
            // Gives the download time to start before waiting for it to end; otherwise WaitFor
            // could see SyncInProgress false before the sync began.
            TestEnvironment.Pump(500);
            Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress));
        }

        /// <summary>
        /// The connect button toggles, so pressing it while connected disconnects; waiting for that
        /// means the next test starts with no link.
        /// </summary>
        static void Close(MainView view)
        {
            if (view.IsConnected)
            {
                Menu(view, "BTN_Connect")();
                TestEnvironment.WaitFor(() => !view.IsConnected);
            }
            TestEnvironment.Close(view);
        }

        #region Jobs
        [Fact]
        public void FlightMenuOpensAPlanAtStartSavesOpensExportsImportsAndPlansNew()
        {
            // saved and csv are deleted so the later checks pass only if this run wrote them.
            string plan = TempFile("station.plan"), saved = TempFile("saved.plan"), csv = TempFile("export.csv");
            File.WriteAllText(plan, StationPlan);
            File.Delete(saved);
            File.Delete(csv);
            // The plan path is passed at start, as if the program had been opened with the file.
            var view = TestEnvironment.OpenMainView(plan);
            try
            {
                Assert.Contains("station.plan", view.Text);
                // The survey complex item counts as one waypoint here; the two fences are the
                // circle and the polygon.
                Assert.Equal((4, 2, 2), (M.WaypointCount, M.GeofenceCount, M.GetRallyPoints().Count()));
                Assert.True(MainView._dockMap.GDMap.objectsoverlay.Markers.Count >= 4);
                var loaded = Items(M);

                // Saving through the dialog also renames the window title to the new file.
                WithAnswers(Menu(view, "saveMissionToFileToolStripMenuItem"), FileDialog("Save", saved, "Save"));
                Assert.Contains("saved.plan", view.Text);
                // Empties the mission first, so only the load can bring the items back.
                M.ClearMission(false);
                WithAnswers(Menu(view, "loadMissionFromFileToolStripMenuItem"), FileDialog("Open", saved, "Open"));
                SameItems(loaded, Items(M));
                Assert.Equal((2, 2), (M.GeofenceCount, M.GetRallyPoints().Count()));

                // Export writes one CSV line per row; the five rows for four items mean one row
                // comes before the first item.
                WithAnswers(Menu(view, "exportMissionToolStripMenuItem"), FileDialog("Save", csv, "Save"));
                var rows = File.ReadAllLines(csv);
                Assert.Equal(5, rows.Length);
                // Row 2 holds the second plan item: index 2, then its command, frame and first
                // params.
                Assert.StartsWith("2,19,3,60,0,-150,", rows[2]);

                var planNew = Menu(view, "planNewMissionToolStripMenuItem");
                // Answering No keeps the mission, so all four waypoints are still there.
                Assert.Single(WithAnswers(planNew, ("Create new mission", f => Click(f, "No"))));
                Assert.Equal(4, M.WaypointCount);
                // Yes clears both waypoints and fences.
                WithAnswers(planNew, ("Create new mission", f => Click(f, "Yes")));
                Assert.Equal((0, 0), (M.WaypointCount, M.GeofenceCount));
                Assert.Empty(WithAnswers(planNew, ("Create new mission", f => Click(f, "Yes"))));   // nothing to ask about

                // Import takes only the fences from the plan: the one waypoint stays and no rally
                // points come in, though the file has two.
                AddWP(50.45, 30.52);
                WithAnswers(Menu(view, "importGeofenceFromFileToolStripMenuItem"), FileDialog("Open", plan, "Open"));
                Assert.Equal((1, 2, 0), (M.WaypointCount, M.GeofenceCount, M.GetRallyPoints().Count()));
            }
            finally { Close(view); }
        }

        [Fact]
        public void SimpleLoiterWizardFromAMapClickAndEscCancels()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                var map = MainView._dockMap.MainMap;
                // The loiter tool asks bearing, then turn direction (the last radio button is
                // picked), then altitude; Value finds its prompt by a word in the title.
                var dialogs = new[] { Value("bearing", "90"), ("Turn direction", f => { All(f).OfType<RadioButton>().Last().Checked = true; Click(f, "Confirm"); }), Value("altitude", "80") };
                // A left press at pixel (200,150) on the map, raised through OnMouseDown, the same
                // as a user clicking there.
                Action click = () => Invoke(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 150, 0));
                Menu(view, "simpleLoiterToolStripMenuItem")();
                // Esc cancels the tool after it is chosen, so the later click opens no dialog and
                // adds nothing.
                Key(view, Keys.Escape);
                Assert.Empty(WithAnswers(click, dialogs));
                Assert.Equal(0, M.WaypointCount);

                Menu(view, "simpleLoiterToolStripMenuItem")();
                // The loiter's home is the map position under the clicked pixel.
                var home = map.FromLocalToLatLng(200, 150);
                Assert.Equal(3, WithAnswers(click, dialogs).Count);
                var items = Items(M);
                // Five items: the first carries the home latitude and the last the home longitude,
                // with the loiter item in the middle at index 2.
                Assert.Equal(new ushort[] { 84, 16, 19, 16, 85 }, items.Select(w => w.id));
                Assert.Equal((home.Lat, home.Lng), (items[0].lat, items[4].lng));
                Assert.True(items[2].lng > home.Lng + 0.01 && Math.Abs(items[2].lat - home.Lat) < 1e-4);   // east of home
                // The last radio button in the turn dialog gives this sign.
                Assert.True(items[2].p3 < 0);   // counter-clockwise
                // The altitude answer, 80, lands on the loiter item itself.
                Assert.Equal(80, items[2].alt);
            }
            finally { Close(view); }
        }

        // A plug-in's hotkey handler that takes Ctrl+Z.
        class Hotkey : IHotkeyHandler
        {
            /// <summary>
            /// KeyData includes the modifiers, so only Ctrl+Z exactly is taken; Ctrl+Shift+Z, for
            /// one, falls through.
            /// </summary>
            public bool HandleKeyEvent(KeyEventArgs e) => e.KeyData == (Keys.Control | Keys.Z);
        }

        [Fact]
        public void CtrlZAndCtrlYUndoAndRedoAnEdit()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                AddWP(50.45, 30.52);
                AddWP(50.46, 30.53);
                var plugin = new Hotkey();
                view.RegisterHotkeyHandler(plugin);
                Key(view, Keys.Control | Keys.Z);   // a registered handler takes it: no undo
                Assert.Equal(2, M.WaypointCount);
                // Once unregistered, Ctrl+Z reaches undo, which removes the last waypoint added.
                view.UnregisterHotkeyHandler(plugin);
                Key(view, Keys.Control | Keys.Z);
                Assert.Equal(1, M.WaypointCount);
                // Redo puts back the same waypoint, at its former latitude of 50.46.
                Key(view, Keys.Control | Keys.Y);
                Assert.Equal(2, M.WaypointCount);
                Assert.Equal(50.46, M.GetWaypoint(1).Waypoint.lat);
            }
            finally { Close(view); }
        }

        [Fact]
        public void SyncIsRefusedWithoutALinkThenUploadsAndAConnectWithAnEmptyMissionDownloads()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    var upload = TestEnvironment.FindItem(view, "BTN_Upload");
                    var warning = TestEnvironment.FindItem(view, "MissionWarning");
                    var refused = new List<string>();
                    // Without a link, upload shows a "Communication error" window; its first
                    // label's text is collected so its wording can be checked.
                    WithAnswers(upload.PerformClick, ("Communication error", f => { refused.Add(All(f).OfType<Label>().First().Text); Click(f, "Ok"); }));
                    Assert.Equal(new[] { "Please check your connection" }, refused);

                    // The vehicle connects to this view; Connected waits out the download that
                    // connecting with an empty mission starts.
                    vehicle.Connect(view);
                    Connected(view);
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.GpsRawInt.IsValid));
                    // Simple Loiter takes its home from the vehicle's GPS.
                    WithAnswers(Menu(view, "simpleLoiterToolStripMenuItem"),
                        Value("bearing", "0"), ("Turn direction", f => Click(f, "Confirm")), Value("altitude", "100"));
                    Assert.Equal(5, M.WaypointCount);
                    // Without a map click, the tool uses the vehicle's position for home, checked
                    // to three decimals.
                    Assert.Equal(50.45, M.GetWaypoint(0).Waypoint.lat, 3);
                    // The mission warning shows while the local mission differs from the vehicle's
                    // and hides once the upload matches them.
                    Assert.True(TestEnvironment.WaitFor(() => warning.Available, 3000));
                    var planned = Items(M);

                    upload.PerformClick();
                    // The upload counts as done when no sync is running and the mission is no
                    // longer dirty.
                    Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress && !M.IsDirty));
                    Assert.True(TestEnvironment.WaitFor(() => !warning.Available, 3000));

                    Menu(view, "BTN_Connect")();
                    Assert.True(TestEnvironment.WaitFor(() => !view.IsConnected));
                    // After disconnecting, the local mission is emptied, so reconnecting downloads
                    // the vehicle's mission and it must equal what was uploaded.
                    M.ClearMission(false);
                    vehicle.Connect(view);
                    Assert.True(TestEnvironment.WaitFor(() => M.WaypointCount == 5));
                    SameItems(planned, Items(M));
                }
                finally { Close(view); }
            }
        }

        [Fact]
        public void CancelStopsATransferAndAnArmedVehicleOutsideLoiterKeepsTheMission()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    Connected(view);
                    AddWP(50.45, 30.52);
                    // The paused vehicle stops answering, so the download hangs in retries until
                    // it is cancelled.
                    vehicle.Pause();
                    Menu(view, "BTN_Download")();
                    // Waits until the download has started, so the cancel below cuts a transfer in
                    // progress.
                    Assert.True(TestEnvironment.WaitFor(() => M.SyncInProgress, 2000));
                    TestEnvironment.Pump(500);
                    Menu(view, "BTN_Cancel")();
                    Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress, 1800));   // rather than after 5 s of retries
                    vehicle.Resume();
                    // The cancelled download changed nothing locally: the waypoint added before it
                    // is still there.
                    Assert.Equal(1, M.WaypointCount);
                    TestEnvironment.Pump(500);
                    Assert.True(M.IsDirty);   // still not what the vehicle has

                    var mav = MainView.MavConnection.GetInterface();
                    // Arms the vehicle and starts its mission, so it is armed and flying in
                    // MISSION mode when the edits below are tried.
                    Assert.True(mav.DoCommand((ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 1, 0, 0, 0, 0, 0, 0));
                    Assert.True(mav.DoCommand((ushort)MAVLink.MAV_CMD.MISSION_START, 0, 0, 0, 0, 0, 0, 0));
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehicleFlightMode == "MISSION"));
                    // Planning a new mission is refused with one "Warning" window.
                    Assert.Single(WithAnswers(Menu(view, "planNewMissionToolStripMenuItem"), ("Warning", f => Click(f, "Ok"))));
                    // Undo is refused too: the one waypoint stays.
                    Key(view, Keys.Control | Keys.Z);
                    Assert.Equal(1, M.WaypointCount);
                    // The upload is refused as well; the direct download afterwards finds no items
                    // on the vehicle.
                    Menu(view, "BTN_Upload")();
                    TestEnvironment.Pump(1500);
                    // The download runs off the UI thread through Task.Run, and its result must be
                    // true.
                    Assert.True(Task.Run(() => M.DownloadWPS(new ProgressBar())).Result);
                    Assert.Equal(0, M.WaypointCount);   // the vehicle never got it
                    mav.DoCommand((ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 0, 21196, 0, 0, 0, 0, 0);
                    // Waits until the vehicle reports it is disarmed before closing.
                    Assert.True(TestEnvironment.WaitFor(() => !MainView.MavConnection.CurrentState.IsVehicleArmed));
                }
                finally { vehicle.Resume(); Close(view); }
            }
        }
        #endregion

        #region Rules
        /// <summary>
        /// Every item uses frame 3, with p1 and alt defaulting to zero; the circle fences in these
        /// tests carry their radius in p1.
        /// </summary>
        static Locationwp W(ushort id, double lat, double lng, float alt = 0, float p1 = 0) => new Locationwp { id = id, frame = 3, lat = lat, lng = lng, alt = alt, p1 = p1 };

        /// <summary>
        /// Drops altitude so bounds are compared by position alone.
        /// </summary>
        static IEnumerable<(double, double)> LL(IEnumerable<PointLatLngAlt> points) => points.Select(b => (b.Lat, b.Lng));

        [Fact]
        public void PlanRoundTripKeepsItemsFencesRalliesAndGridBounds()
        {
            string path = TempFile("roundtrip.plan");
            var m = new Mission();
            var takeoff = W(84, 50.45, 30.52, 35);
            // A NaN param must survive the save and load; SameItems accepts NaN against NaN.
            takeoff.p4 = float.NaN;
            m.AddWP(takeoff, true);
            // An item with no position, lat and lng left at zero, must also round-trip.
            m.AddWP(new Locationwp { id = 178, frame = 3, p1 = 1, p2 = 22, p3 = -1 }, true);
            m.AddWP(W((ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, 50.46, 30.53, 120), true);
            m.AddWP(W((ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID, 50.47, 30.54, 90), true);
            // Gives the corridor item one more bound and reports the change with BoundChanged
            // before saving, so the saved bounds and grid include it.
            m.GetWaypoint(3).Bounds.Add(new PointLatLngAlt(50.48, 30.56, 90));
            m.ForceMissionUpdate(m.GetWaypoint(3).WaypointTag, Mission.Action.BoundChanged);
            m.AddFence(W(5002, 50.44, 30.5), true);
            m.AddFence(W(5003, 50.43, 30.49, 0, 250), true);
            m.AddRally(W(5100, 50.451, 30.522, 60));
            m.SaveToFile(path);

            var back = new Mission();
            back.LoadFromFile(path);
            SameItems(Items(m), Items(back));
            // Items 2 and 3 are the survey and corridor grid items: each must load as the same
            // item type, with the same bounds and grid size.
            for (int i = 2; i < 4; i++)
            {
                Assert.IsType(m.GetWaypoint(i).GetType(), back.GetWaypoint(i));
                Assert.Equal(LL(m.GetWaypoint(i).Bounds), LL(back.GetWaypoint(i).Bounds));
                Assert.Equal(m.GetWaypoint(i).Grid.Count, back.GetWaypoint(i).Grid.Count);
            }
            var fences = back.GetGeoFences().ToList();
            Assert.Equal(new ushort[] { 5002, 5003 }, fences.Select(f => f.Waypoint.id));
            Assert.Equal(LL(m.GetGeoFences().First().Bounds), LL(fences[0].Bounds));
            Assert.Equal((50.43, 30.49, 250f), (fences[1].Waypoint.lat, fences[1].Waypoint.lng, fences[1].Waypoint.p1));
            Assert.Equal(60, back.GetRallyPoints().Single().Waypoint.alt);
            // Loading records the path it came from.
            Assert.Equal(path, back.MissionFilename);
        }

        [Fact]
        public void UndoRedoStepsThroughEditsAndANewEditDropsTheRedo()
        {
            var m = new Mission();
            // Undo with no history is a no-op rather than an error.
            m.Undo();   // nothing to undo
            m.AddWP(W(16, 50.45, 30.52, 60), true);
            m.AddWP(W(16, 50.46, 30.53, 60), true);
            // Moves the second waypoint and raises its altitude in one step, so one Undo restores
            // both lat 50.46 and alt 60.
            m.ModifyPosition(1, new PointLatLngAlt(50.47, 30.54, 80), true, true);
            m.Undo();
            Assert.Equal((50.46, 60f), (m.GetWaypoint(1).Waypoint.lat, m.GetWaypoint(1).Waypoint.alt));
            // The second Undo removes the second waypoint added.
            m.Undo();
            Assert.Equal(1, m.WaypointCount);
            m.Redo();
            m.Redo();
            // Only two steps were undone, so the third Redo finds nothing.
            m.Redo();   // nothing more to redo
            Assert.Equal((50.47, 80f), (m.GetWaypoint(1).Waypoint.lat, m.GetWaypoint(1).Waypoint.alt));

            m.Undo();
            m.Undo();
            // A new edit after two undos drops the redo history: the Redo below does nothing,
            // leaving 1 waypoint and 1 fence.
            m.AddFence(W(5004, 50.4, 30.5, 0, 100), true);
            m.Redo();
            Assert.Equal((1, 1), (m.WaypointCount, m.GeofenceCount));
            // Undo takes back only the fence, the latest step.
            m.Undo();
            Assert.Equal((1, 0), (m.WaypointCount, m.GeofenceCount));
        }

        [Fact]
        public void SurveyGridLanesFollowTheLongEdgeSpacedBySidelapAndStayInside()
        {
            // 600 m (east-west) by 300 m rectangle, flown at 100 m.
            var m = new Mission();
            m.AddWP(W((ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, 50.45, 30.52, 100), true);
            var survey = (SurveyMissionItem)m.GetWaypoint(0);
            // Half-widths in degrees on a sphere of radius 6378137 m. dLat = 150 m ÷ 6378137 ×
            // 180/π ≈ 0.001347°. A degree of longitude shrinks by cos 50.45° ≈ 0.6369, so dLng =
            // 300 m ÷ (6378137 × 0.6369) × 180/π ≈ 0.004231°.
            double dLng = 300 / (6378137.0 * Math.Cos(50.45 * Math.PI / 180)) * 180 / Math.PI, dLat = 150 / 6378137.0 * 180 / Math.PI;
            survey.Bounds.Clear();
            // The corners go north-west, north-east, south-east, south-west, making a rectangle
            // 600 m east-west by 300 m north-south.
            survey.Bounds.AddRange(new[] { (-1, 1), (1, 1), (1, -1), (-1, -1) }.Select(c => new PointLatLngAlt(50.45 + c.Item2 * dLat, 30.52 + c.Item1 * dLng, 100)));
            survey.Update();

            var g = survey.Grid;
            double spacing = survey.Camera.LaneSpacing(100);
            // Each lane is two points, and lanes are packed across the 300 m side. Example: with a
            // spacing of 50 m, (300 − 25) ÷ 50 = 5.5, which rounds up to 6 lanes, so 12 points.
            Assert.Equal((int)Math.Ceiling((300 - spacing / 2) / spacing) * 2, g.Count);
            for (int i = 0; i + 1 < g.Count; i += 2)
            {
                Assert.Equal(g[i].Lat, g[i + 1].Lat, 9);   // lanes run east-west, across the rectangle
                // Each lane spans the full 600 m long edge, within a metre.
                Assert.InRange(g[i].GetDistance(g[i + 1]), 599, 601);
                if (i > 0)   // the turn is one lane over, and the next lane comes back
                {
                    Assert.InRange(g[i].GetDistance(g[i - 1]), spacing - 0.5, spacing + 0.5);
                    // A lane's end and the next lane's start share a longitude, so the turn runs
                    // north-south across the lanes.
                    Assert.Equal(g[i - 1].Lng, g[i].Lng, 9);
                }
            }
            // Every grid point stays inside the rectangle; the 1e-9 slack on longitude allows for
            // rounding at the east and west edges.
            Assert.All(g, p => Assert.True(Math.Abs(p.Lat - 50.45) <= dLat && Math.Abs(p.Lng - 30.52) <= dLng + 1e-9));
            // Coverage is 600 × 300 = 180000 m², within 100 m².
            Assert.InRange(survey.AreaCoverage, 179900, 180100);
            Assert.Equal(survey.FootPrintPoints.Count, survey.ImagesCount);
            // There is at least one image per trigger distance along each lane: lanes × floor(600
            // ÷ trigger distance).
            Assert.True(survey.ImagesCount >= g.Count / 2 * (int)(600 / survey.Camera.TriggerDistance(100)));

            // More sidelap narrows the lane spacing, so the same rectangle needs more lanes.
            survey.Camera.Sidelap = 80;
            survey.Update();
            Assert.True(survey.Grid.Count > g.Count);
        }

        [Fact]
        public void GeofenceViolationWhenTheLegCrossesOrEndsOnTheWrongSide()
        {
            var m = new Mission();
            m.AddFence(W(5002, 50.45, 30.52), true);   // exclusion and inclusion squares, 200 m wide
            m.AddFence(W(5001, 50.45, 30.52), true);
            m.AddFence(W(5004, 50.46, 30.52, 0, 100), true);
            m.AddFence(W(5003, 50.46, 30.52, 0, 100), true);
            // The fences come back in the order they were added: exclusion square, inclusion
            // square, then the two circles.
            var f = m.GetGeoFences().ToList();
            var west = new PointLatLng(50.45, 30.50);
            var east = new PointLatLngAlt(50.45, 30.54, 100);
            var north = new PointLatLngAlt(50.47, 30.50, 100);
            var inside = new PointLatLngAlt(50.4501, 30.5201, 100);

            // A start just inside both squares, near their shared centre.
            var from = new PointLatLng(50.4499, 30.5199);
            Assert.True(f[0].CheckGeofenceViolationVector(west, east));     // through the exclusion
            Assert.False(f[0].CheckGeofenceViolationVector(west, north));   // past it
            Assert.True(f[0].CheckGeofenceViolationVector(west, inside));   // ending in it
            Assert.False(f[1].CheckGeofenceViolationVector(from, inside));
            Assert.True(f[1].CheckGeofenceViolationVector(from, east));     // leaving the inclusion
            // This leg runs along the circle's latitude straight through its centre, so it crosses
            // the 100 m circle.
            Assert.True(f[2].CheckGeofenceViolationVector(new PointLatLng(50.46, 30.51), new PointLatLngAlt(50.46, 30.53, 0)));
            Assert.False(f[2].CheckGeofenceViolationVector(west, north));
            // The leg starts far outside the inclusion circle and ends inside it, and that is not
            // a violation.
            Assert.False(f[3].CheckGeofenceViolationVector(west, new PointLatLngAlt(50.4605, 30.5205, 0)));
            Assert.True(f[3].CheckGeofenceViolationVector(west, north));    // ending outside the inclusion circle
        }

        // UDP between the program and the vehicle that loses the next packet of a message id, as a radio does.
        sealed class LossyLink : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port; Port reads back the one chosen,
            /// for the connection config.
            /// </summary>
            readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            readonly IPEndPoint vehicle;
            IPEndPoint station;
            /// <summary>
            /// Each Lose value is a message id to drop once in that direction, with −1 meaning
            /// none; it is reset after one drop. Lost counts the drops. The test thread sets these
            /// fields and the relay thread reads them.
            /// </summary>
            public volatile int LoseUp = -1, LoseDown = -1, Lost;
            /// <summary>
            /// Packets sent by the program, counted per message id; dropped packets are counted
            /// too, since counting happens before the drop check.
            /// </summary>
            readonly Dictionary<int, int> sentUp = new Dictionary<int, int>();
            public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

            public LossyLink(int vehiclePort)
            {
                vehicle = new IPEndPoint(IPAddress.Loopback, vehiclePort);
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var data = socket.Receive(ref from);
                            // The direction is judged by source port: anything not from the
                            // vehicle's port is treated as coming from the program.
                            bool up = from.Port != vehicle.Port;
                            // A MAVLink 2 frame starts with 0xFD and carries a 24-bit
                            // little-endian message id in bytes 7 to 9; bytes 0x2C, 0x01, 0x00
                            // give 300. Other packets get −1 and are never dropped.
                            int id = data.Length > 9 && data[0] == 0xFD ? data[7] | data[8] << 8 | data[9] << 16 : -1;
                            if (up)
                                lock (sentUp) { station = from; sentUp[id] = Count(id) + 1; }
                            if (id == (up ? LoseUp : LoseDown))
                            {
                                if (up) LoseUp = -1; else LoseDown = -1;
                                Lost++;
                            }
                            else if (station != null)
                                socket.Send(data, data.Length, up ? vehicle : station);
                        }
                    }
                    catch (ObjectDisposedException) { }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Locked because the relay thread writes the counts while the test thread reads them.
            /// </summary>
            public int Count(int id) { lock (sentUp) return sentUp.TryGetValue(id, out int n) ? n : 0; }

            public void Dispose() => socket.Close();
        }

        [Fact]
        public void MissionProtocolWithTheVehicleAsksAgainForALostItemAndFliesTheSurveyGrid()
        {
            using (var vehicle = new Vehicle())
            using (var link = new LossyLink(vehicle.Port))
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    // A connection profile aimed at the relay's port, so all traffic between the
                    // program and the vehicle passes through LossyLink.
                    var config = new ConnectionConfig { Name = "lossy", Address = "127.0.0.1", Port = link.Port.ToString(), ListeningPort = "", Key = "", SystemID = "1", Uavs = new List<UavSystem>() };
                    ConnectionConfigs.GetInstance().WritetoFile("lossy.uav", config);
                    ConnectionConfigs.GetInstance().Configs.Add(config);
                    // The profile is picked by its name in the connection drop-down before Connect
                    // is pressed.
                    TestEnvironment.FindItem(view, "CMB_ConnectionDropDown").Text = "lossy";
                    Menu(view, "BTN_Connect")();
                    Assert.True(TestEnvironment.WaitFor(() => view.IsConnected, 20000));
                    Connected(view);

                    M.AddWP(W(84, 50.45, 30.52, 35), true);
                    M.AddWP(W((ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, 50.455, 30.525, 100), true);
                    M.AddWP(W(85, 50.45, 30.52), true);
                    M.AddFence(W(5002, 50.44, 30.5, 35), true);
                    M.AddFence(W(5004, 50.43, 30.49, 0, 120), true);
                    M.AddRally(W(5100, 50.451, 30.522, 60));
                    var expected = Items(M);
                    // The survey goes up as plain waypoints, one for each grid point, with the
                    // same position and altitude as that point.
                    expected.RemoveAt(1);   // the survey goes up as the waypoints of its grid
                    expected.InsertRange(1, M.GetWaypoint(1).Grid.Select(p => W(16, p.Lat, p.Lng, (float)p.Alt)));
                    var fences = M.GetGeoFences().ToList();
                    var bar = new ProgressBar();
                    const int item = (int)MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT;

                    // The first mission item the program sends is dropped; the upload must still
                    // succeed.
                    link.LoseUp = item;
                    Assert.True(Task.Run(() => M.UploadWPS(bar)).Result);
                    // The final 1 in this count is the lost item sent again.
                    Assert.Equal(expected.Count + 4 + 1 + 1 + 1, link.Count(item));   // the lost one went again
                    Assert.Equal(100, bar.Value);

                    M.ClearMission(false);
                    // Now the first mission item the vehicle sends back is dropped, so the program
                    // must ask for it again.
                    link.LoseDown = item;
                    Assert.True(Task.Run(() => M.DownloadWPS(bar)).Result);
                    // One packet was lost in each direction.
                    Assert.Equal(2, link.Lost);
                    Assert.Equal(expected.Count + 5 + 1 + 1, link.Count((int)MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST_INT));   // asked again
                    SameItems(expected, Items(M));
                    var back = M.GetGeoFences().ToList();
                    Assert.Equal(fences.Select(f => f.Waypoint.id), back.Select(f => f.Waypoint.id));
                    // Fence vertices come back within 5 cm of where they were sent.
                    Assert.All(fences[0].Bounds.Zip(back[0].Bounds, (a, b) => a.GetDistance(b)), d => Assert.True(d < 0.05));
                    // The circle fence's radius, held in p1, survives the round trip.
                    Assert.Equal(120, back[1].Waypoint.p1);
                    Assert.Equal(50.451, M.GetRallyPoints().Single().Waypoint.lat, 6);
                }
                finally { Close(view); }
            }
        }
        #endregion
    }
}
