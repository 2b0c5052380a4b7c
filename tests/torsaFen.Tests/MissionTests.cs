using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    public class MissionTests
    {
        const string StationPlan = @"{ ""fileType"": ""Plan"", ""version"": 1,
  ""geoFence"": { ""circles"": [ { ""circle"": { ""center"": [50.452, 30.53], ""radius"": 150 }, ""inclusion"": false, ""version"": 1 } ],
    ""polygons"": [ { ""inclusion"": true, ""polygon"": [[50.44,30.50],[50.44,30.56],[50.47,30.56],[50.47,30.50]], ""version"": 1 } ], ""version"": 2 },
  ""mission"": { ""items"": [
      { ""type"": ""SimpleItem"", ""command"": 84, ""frame"": 3, ""params"": [0,0,0,null,50.45,30.52,35], ""autoContinue"": true },
      { ""type"": ""SimpleItem"", ""command"": 19, ""frame"": 3, ""params"": [60,0,-150,null,50.46,30.53,80], ""autoContinue"": true },
      { ""type"": ""ComplexItem"", ""complexItemType"": ""survey"", ""Altitude"": 100, ""polygon"": [[50.461,30.531],[50.461,30.541],[50.466,30.541],[50.466,30.531]] },
      { ""type"": ""SimpleItem"", ""command"": 85, ""frame"": 3, ""params"": [0,1,0,null,50.45,30.52,0], ""autoContinue"": true } ],
    ""plannedHomePosition"": [50.45, 30.52, 180], ""version"": 2 },
  ""rallyPoints"": { ""points"": [[50.451,30.522,60],[50.449,30.518,60]], ""version"": 2 } }";

        static Mission M => MainView.Mission;

        static string TempFile(string name) => Path.Combine(TestEnvironment.UserData, name);

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        static void Click(Form f, string text) => All(f).OfType<Button>().First(b => b.Text == text).PerformClick();

        // Answers the modal windows the program opens while `act` runs: each window whose title holds a key
        // is handed once to its answer. Returns the titles seen.
        static List<string> WithAnswers(Action act, params (string title, Action<Form> answer)[] answers)
        {
            var seen = new List<string>();
            var done = new HashSet<Form>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !done.Contains(f)).ToList())
                        foreach (var a in answers.Where(a => f.Text.Contains(a.title)))
                        {
                            done.Add(f);
                            seen.Add(f.Text);
                            a.answer(f);
                            break;
                        }
                };
                timer.Start();
                act();
                TestEnvironment.Pump(300);
            }
            return seen;
        }

        // Mono's file dialog: types the path into the file-name box and presses the button.
        static (string, Action<Form>) FileDialog(string title, string path, string button) => (title, f =>
        {
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
            Click(f, button);
        });

        static (string, Action<Form>) Value(string title, string value) => (title, f =>
        {
            All(f).OfType<TextBox>().First().Text = value;
            Click(f, "Confirm");
        });

        static void Invoke(Control c, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

        static void Key(MainView view, Keys keys) => Invoke(view, "OnKeyDown", new KeyEventArgs(keys));

        static List<Locationwp> Items(Mission m) => Enumerable.Range(0, m.WaypointCount).Select(i => m.GetWaypoint(i).Waypoint).ToList();

        static void SameItems(IList<Locationwp> a, IList<Locationwp> b)
        {
            Assert.Equal(a.Count, b.Count);
            for (int i = 0; i < a.Count; i++)
            {
                Assert.Equal(a[i].id, b[i].id);
                Assert.Equal(a[i].frame, b[i].frame);
                Assert.Equal(new[] { a[i].p1, a[i].p2, a[i].p3, a[i].p4, a[i].alt }, new[] { b[i].p1, b[i].p2, b[i].p3, b[i].p4, b[i].alt });
                Assert.InRange(b[i].lat - a[i].lat, -1e-7, 1e-7);   // the link carries 1e-7 degrees
                Assert.InRange(b[i].lng - a[i].lng, -1e-7, 1e-7);
            }
        }

        // A fresh mission and link events as at a program start: the windows of earlier tests still listen to them.
        static MainView Open(params string[] args)
        {
            MainView.Mission = new Mission();
            foreach (var name in new[] { "Connected", "Disconnected" })
                typeof(MainView).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return TestEnvironment.OpenMainView(args);
        }

        // A connect with an empty mission downloads the vehicle's: wait until that is over.
        static void Connected(MainView view)
        {
            Assert.True(view.IsConnected);
            TestEnvironment.Pump(500);
            Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress));
        }

        static void Close(MainView view)
        {
            if (view.IsConnected)
            {
                TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                TestEnvironment.WaitFor(() => !view.IsConnected);
            }
            TestEnvironment.Close(view);
        }

        #region Jobs
        [Fact]
        public void APlanGivenAtStartOpensAndSaveWritesAPlanThatOpensTheSame()
        {
            string plan = TempFile("station.plan"), saved = TempFile("saved.plan");
            File.WriteAllText(plan, StationPlan);
            File.Delete(saved);
            var view = Open(plan);
            try
            {
                Assert.Contains("station.plan", view.Text);
                Assert.Equal(4, M.WaypointCount);
                Assert.Equal(2, M.GeofenceCount);
                Assert.Equal(2, M.GetRallyPoints().Count());
                Assert.True(MainView._dockMap.GDMap.objectsoverlay.Markers.Count >= 4);
                var loaded = Items(M);

                WithAnswers(() => TestEnvironment.FindItem(view, "saveMissionToFileToolStripMenuItem").PerformClick(), FileDialog("Save", saved, "Save"));
                Assert.Contains("saved.plan", view.Text);
                M.ClearMission(false);
                WithAnswers(() => TestEnvironment.FindItem(view, "loadMissionFromFileToolStripMenuItem").PerformClick(), FileDialog("Open", saved, "Open"));
                SameItems(loaded, Items(M));
                Assert.Equal(2, M.GeofenceCount);
                Assert.Equal(2, M.GetRallyPoints().Count());
                Assert.Equal(new[] { 4, 0 }, M.GetGeoFences().Select(f => f.Bounds.Count));
                Assert.True(M.IsDirty);
            }
            finally { Close(view); }
        }

        [Fact]
        public void ExportCsvAndImportGeofenceThroughTheFlightMenu()
        {
            string plan = TempFile("station.plan"), csv = TempFile("export.csv");
            File.WriteAllText(plan, StationPlan);
            var view = Open();
            try
            {
                MainView._dockMap.AddWPToMap(50.45, 30.52, 60, DockMap.GdPlannerTools.WAYPOINT);
                MainView._dockMap.AddWPToMap(50.46, 30.53, 60, DockMap.GdPlannerTools.WAYPOINT);
                WithAnswers(() => TestEnvironment.FindItem(view, "exportMissionToolStripMenuItem").PerformClick(), FileDialog("Save", csv, "Save"));
                var rows = File.ReadAllLines(csv);
                Assert.Equal(3, rows.Length);
                Assert.StartsWith("2,16,3,", rows[2]);

                WithAnswers(() => TestEnvironment.FindItem(view, "importGeofenceFromFileToolStripMenuItem").PerformClick(), FileDialog("Open", plan, "Open"));
                Assert.Equal(2, M.WaypointCount);
                Assert.Equal(2, M.GeofenceCount);
                Assert.Empty(M.GetRallyPoints());
            }
            finally { Close(view); }
        }

        [Fact]
        public void PlanNewMissionAsksWhenItemsExist()
        {
            var view = Open();
            try
            {
                MainView._dockMap.AddWPToMap(50.45, 30.52, 60, DockMap.GdPlannerTools.WAYPOINT);
                var item = TestEnvironment.FindItem(view, "planNewMissionToolStripMenuItem");
                Assert.Single(WithAnswers(item.PerformClick, ("Create new mission", f => Click(f, "No"))));
                Assert.Equal(1, M.WaypointCount);
                WithAnswers(item.PerformClick, ("Create new mission", f => Click(f, "Yes")));
                Assert.Equal(0, M.WaypointCount);
                Assert.Empty(WithAnswers(item.PerformClick, ("Create new mission", f => Click(f, "Yes"))));
            }
            finally { Close(view); }
        }

        [Fact]
        public void SimpleLoiterWizardFromAMapClickAndEscCancels()
        {
            var view = Open();
            try
            {
                var map = MainView._dockMap.MainMap;
                var wizard = TestEnvironment.FindItem(view, "simpleLoiterToolStripMenuItem");
                var dialogs = (Value("bearing", "90"), ("Turn direction", (Action<Form>)(f => { All(f).OfType<RadioButton>().Last().Checked = true; Click(f, "Confirm"); })), Value("altitude", "80"));
                wizard.PerformClick();
                Key(view, Keys.Escape);
                Assert.Empty(WithAnswers(() => Invoke(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 150, 0)), dialogs.Item1, dialogs.Item2, dialogs.Item3));
                Assert.Equal(0, M.WaypointCount);

                wizard.PerformClick();
                var home = map.FromLocalToLatLng(200, 150);
                Assert.Equal(3, WithAnswers(() => Invoke(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 150, 0)), dialogs.Item1, dialogs.Item2, dialogs.Item3).Count);
                var items = Items(M);
                Assert.Equal(new ushort[] { 84, 16, 19, 16, 85 }, items.Select(w => w.id));
                Assert.Equal(home.Lat, items[0].lat, 6);
                Assert.Equal(home.Lng, items[4].lng, 6);
                Assert.True(items[2].lng > home.Lng + 0.01 && Math.Abs(items[2].lat - home.Lat) < 1e-4); // east of home
                Assert.True(items[2].p3 < 0);   // counter-clockwise
                Assert.Equal(80, items[2].alt);
            }
            finally { Close(view); }
        }

        [Fact]
        public void CtrlZAndCtrlYUndoAndRedoAnEdit()
        {
            var view = Open();
            try
            {
                MainView._dockMap.AddWPToMap(50.45, 30.52, 60, DockMap.GdPlannerTools.WAYPOINT);
                MainView._dockMap.AddWPToMap(50.46, 30.53, 60, DockMap.GdPlannerTools.WAYPOINT);
                Key(view, Keys.Control | Keys.Z);
                Assert.Equal(1, M.WaypointCount);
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
                var view = Open();
                try
                {
                    var upload = TestEnvironment.FindItem(view, "BTN_Upload");
                    var warning = TestEnvironment.FindItem(view, "MissionWarning");
                    var refused = new List<string>();
                    WithAnswers(upload.PerformClick, ("Communication error", f => { refused.Add(All(f).OfType<Label>().First().Text); Click(f, "Ok"); }));
                    Assert.Equal(new[] { "Please check your connection" }, refused);

                    vehicle.Connect(view);
                    Connected(view);
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.GpsRawInt.IsValid));
                    // Simple Loiter takes its home from the vehicle's GPS.
                    WithAnswers(TestEnvironment.FindItem(view, "simpleLoiterToolStripMenuItem").PerformClick,
                        Value("bearing", "0"), ("Turn direction", f => Click(f, "Confirm")), Value("altitude", "100"));
                    Assert.Equal(5, M.WaypointCount);
                    Assert.Equal(50.45, M.GetWaypoint(0).Waypoint.lat, 3);
                    Assert.True(TestEnvironment.WaitFor(() => warning.Available, 3000));
                    var planned = Items(M);

                    upload.PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress && !M.IsDirty));
                    Assert.True(TestEnvironment.WaitFor(() => !warning.Available, 3000));

                    TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !view.IsConnected));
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
                var view = Open();
                try
                {
                    vehicle.Connect(view);
                    Connected(view);
                    MainView._dockMap.AddWPToMap(50.45, 30.52, 60, DockMap.GdPlannerTools.WAYPOINT);
                    vehicle.Pause();
                    TestEnvironment.FindItem(view, "BTN_Download").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => M.SyncInProgress, 2000));
                    TestEnvironment.Pump(500);
                    var clock = Stopwatch.StartNew();
                    TestEnvironment.FindItem(view, "BTN_Cancel").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !M.SyncInProgress, 3000));
                    Assert.True(clock.ElapsedMilliseconds < 2000);
                    vehicle.Resume();
                    Assert.Equal(1, M.WaypointCount);

                    var mav = MainView.MavConnection.GetInterface();
                    Assert.True(mav.DoCommand((ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 1, 0, 0, 0, 0, 0, 0));
                    Assert.True(mav.DoCommand((ushort)MAVLink.MAV_CMD.MISSION_START, 0, 0, 0, 0, 0, 0, 0));
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehicleFlightMode == "MISSION"));
                    var warnings = WithAnswers(TestEnvironment.FindItem(view, "planNewMissionToolStripMenuItem").PerformClick, ("Warning", f => Click(f, "Ok")));
                    Assert.Single(warnings);
                    Key(view, Keys.Control | Keys.Z);
                    Assert.Equal(1, M.WaypointCount);
                    TestEnvironment.FindItem(view, "BTN_Upload").PerformClick();
                    TestEnvironment.Pump(1500);
                    Assert.True(Task.Run(() => M.DownloadWPS(new ProgressBar())).Result);
                    Assert.Equal(0, M.WaypointCount);   // the vehicle never got it
                    mav.DoCommand((ushort)MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 0, 21196, 0, 0, 0, 0, 0);
                    Assert.True(TestEnvironment.WaitFor(() => !MainView.MavConnection.CurrentState.IsVehicleArmed));
                }
                finally { vehicle.Resume(); Close(view); }
            }
        }
        #endregion

        #region Rules
        [Fact]
        public void PlanRoundTripKeepsItemsFencesRalliesAndGridBounds()
        {
            string path = TempFile("roundtrip.plan");
            var m = new Mission();
            m.AddWP(new Locationwp { id = 84, frame = 3, lat = 50.45, lng = 30.52, alt = 35, p4 = float.NaN }, true);
            m.AddWP(new Locationwp { id = 178, frame = 3, p1 = 1, p2 = 22, p3 = -1 }, true);
            m.AddWP(new Locationwp { id = (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, frame = 3, lat = 50.46, lng = 30.53, alt = 120 }, true);
            m.AddWP(new Locationwp { id = (ushort)MAV_MISSION_CUSTOM.CORRIDOR_GRID, frame = 3, lat = 50.47, lng = 30.54, alt = 90 }, true);
            m.GetWaypoint(3).Bounds.Add(new PointLatLngAlt(50.48, 30.56, 90));
            m.ForceMissionUpdate(m.GetWaypoint(3).WaypointTag, Mission.Action.BoundChanged);
            m.AddFence(new Locationwp { id = 5002, frame = 3, lat = 50.44, lng = 30.5 }, true);
            m.AddFence(new Locationwp { id = 5003, frame = 3, lat = 50.43, lng = 30.49, p1 = 250 }, true);
            m.AddRally(new Locationwp { id = 5100, frame = 3, lat = 50.451, lng = 30.522, alt = 60 });
            m.SaveToFile(path);

            var back = new Mission();
            back.LoadFromFile(path);
            SameItems(Items(m), Items(back));
            for (int i = 2; i < 4; i++)
            {
                Assert.IsType(m.GetWaypoint(i).GetType(), back.GetWaypoint(i));
                Assert.Equal(m.GetWaypoint(i).Bounds.Select(b => (b.Lat, b.Lng)), back.GetWaypoint(i).Bounds.Select(b => (b.Lat, b.Lng)));
                Assert.Equal(m.GetWaypoint(i).Grid.Count, back.GetWaypoint(i).Grid.Count);
            }
            var fences = back.GetGeoFences().ToList();
            Assert.Equal(new ushort[] { 5002, 5003 }, fences.Select(f => f.Waypoint.id));
            Assert.Equal(m.GetGeoFences().First().Bounds.Select(b => (b.Lat, b.Lng)), fences[0].Bounds.Select(b => (b.Lat, b.Lng)));
            Assert.Equal(250, fences[1].Waypoint.p1);
            Assert.Equal((50.43, 30.49), (fences[1].Waypoint.lat, fences[1].Waypoint.lng));
            Assert.Equal(60, back.GetRallyPoints().Single().Waypoint.alt);
            Assert.Equal(path, back.MissionFilename);
        }

        [Fact]
        public void UndoRedoStepsThroughEditsAndANewEditDropsTheRedo()
        {
            var m = new Mission();
            m.Undo();   // nothing to undo
            m.AddWP(new Locationwp { id = 16, lat = 50.45, lng = 30.52, alt = 60 }, true);
            m.AddWP(new Locationwp { id = 16, lat = 50.46, lng = 30.53, alt = 60 }, true);
            m.ModifyPosition(1, new PointLatLngAlt(50.47, 30.54, 80), true, true);
            m.Undo();
            Assert.Equal((50.46, 60f), (m.GetWaypoint(1).Waypoint.lat, m.GetWaypoint(1).Waypoint.alt));
            m.Undo();
            Assert.Equal(1, m.WaypointCount);
            m.Redo();
            m.Redo();
            Assert.Equal((50.47, 80f), (m.GetWaypoint(1).Waypoint.lat, m.GetWaypoint(1).Waypoint.alt));
            m.Redo();   // nothing to redo
            Assert.Equal(2, m.WaypointCount);

            m.Undo();
            m.Undo();
            m.AddFence(new Locationwp { id = 5004, lat = 50.4, lng = 30.5, p1 = 100 }, true);
            m.Redo();
            Assert.Equal((1, 1), (m.WaypointCount, m.GeofenceCount));
            m.Undo();
            Assert.Equal((1, 0), (m.WaypointCount, m.GeofenceCount));
        }

        [Fact]
        public void SurveyGridLanesFollowTheLongEdgeSpacedBySidelapAndStayInside()
        {
            // 600 m (east-west) by 300 m rectangle, flown at 100 m.
            var m = new Mission();
            m.AddWP(new Locationwp { id = (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, frame = 3, lat = 50.45, lng = 30.52, alt = 100 }, true);
            var survey = (SurveyMissionItem)m.GetWaypoint(0);
            double dLng = 300 / (6378137.0 * Math.Cos(50.45 * Math.PI / 180)) * 180 / Math.PI, dLat = 150 / 6378137.0 * 180 / Math.PI;
            survey.Bounds.Clear();
            survey.Bounds.AddRange(new[] { (-1, 1), (1, 1), (1, -1), (-1, -1) }.Select(c => new PointLatLngAlt(50.45 + c.Item2 * dLat, 30.52 + c.Item1 * dLng, 100)));
            survey.Update();

            double spacing = survey.Camera.LaneSpacing(100);
            Assert.Equal((int)Math.Ceiling((300 - spacing / 2) / spacing) * 2, survey.Grid.Count);
            for (int i = 0; i + 1 < survey.Grid.Count; i += 2)
            {
                Assert.Equal(survey.Grid[i].Lat, survey.Grid[i + 1].Lat, 9);   // lanes run east-west
                Assert.True(Math.Abs(survey.Grid[i].GetDistance(survey.Grid[i + 1]) - 600) < 1);
                if (i > 0)
                {
                    Assert.True(Math.Abs(survey.Grid[i].GetDistance(survey.Grid[i - 1]) - spacing) < 0.5);   // a turn is one lane apart
                    Assert.Equal(survey.Grid[i - 1].Lng, survey.Grid[i].Lng, 9);               // ...and the next lane goes back
                }
            }
            Assert.All(survey.Grid, g => Assert.True(Math.Abs(g.Lat - 50.45) <= dLat && Math.Abs(g.Lng - 30.52) <= dLng + 1e-9));
            Assert.True(Math.Abs(survey.AreaCoverage - 180000) < 100);
            Assert.Equal(survey.FootPrintPoints.Count, survey.ImagesCount);
            Assert.True(survey.ImagesCount >= survey.Grid.Count / 2 * (int)(600 / survey.Camera.TriggerDistance(100)));

            int lanes = survey.Grid.Count;
            survey.Camera.Sidelap = 80;
            survey.Update();
            Assert.True(survey.Grid.Count > lanes);
        }

        [Fact]
        public void GeofenceViolationWhenTheLegCrossesOrEndsOnTheWrongSide()
        {
            var m = new Mission();
            m.AddFence(new Locationwp { id = 5002, lat = 50.45, lng = 30.52 }, true);   // exclusion square, 200 m wide
            m.AddFence(new Locationwp { id = 5001, lat = 50.45, lng = 30.52 }, true);   // inclusion square
            m.AddFence(new Locationwp { id = 5004, lat = 50.46, lng = 30.52, p1 = 100 }, true);
            m.AddFence(new Locationwp { id = 5003, lat = 50.46, lng = 30.52, p1 = 100 }, true);
            var f = m.GetGeoFences().ToList();
            var west = new PointLatLng(50.45, 30.50);
            var east = new PointLatLngAlt(50.45, 30.54, 100);
            var north = new PointLatLngAlt(50.47, 30.50, 100);
            var inside = new PointLatLngAlt(50.4501, 30.5201, 100);

            Assert.True(f[0].CheckGeofenceViolationVector(west, east));            // straight through the exclusion
            Assert.False(f[0].CheckGeofenceViolationVector(west, north));          // passes it by
            Assert.True(f[0].CheckGeofenceViolationVector(west, inside));          // ends in it
            Assert.False(f[1].CheckGeofenceViolationVector(new PointLatLng(50.4499, 30.5199), inside));
            Assert.True(f[1].CheckGeofenceViolationVector(new PointLatLng(50.4499, 30.5199), east));   // leaves the inclusion
            Assert.True(f[2].CheckGeofenceViolationVector(new PointLatLng(50.46, 30.51), new PointLatLngAlt(50.46, 30.53, 0)));  // through the circle
            Assert.False(f[2].CheckGeofenceViolationVector(west, north));
            Assert.False(f[3].CheckGeofenceViolationVector(west, new PointLatLngAlt(50.4605, 30.5205, 0)));
            Assert.True(f[3].CheckGeofenceViolationVector(west, north));           // ends outside the circle
        }

        // UDP between the program and the vehicle that loses the first packet of a message id, once, as a radio does.
        sealed class LossyLink : IDisposable
        {
            readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            readonly IPEndPoint vehicle;
            IPEndPoint station;
            public volatile int LoseUp = -1, LoseDown = -1, Lost;
            public readonly Dictionary<int, int> SentUp = new Dictionary<int, int>();
            public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;

            public LossyLink(int vehiclePort)
            {
                vehicle = new IPEndPoint(IPAddress.Loopback, vehiclePort);
                new Thread(Run) { IsBackground = true }.Start();
            }

            void Run()
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var data = socket.Receive(ref from);
                        bool up = from.Port != vehicle.Port;
                        if (up) station = from;
                        int id = data.Length > 9 && data[0] == 0xFD ? data[7] | data[8] << 8 | data[9] << 16 : -1;
                        if (up) lock (SentUp) SentUp[id] = SentUp.TryGetValue(id, out int n) ? n + 1 : 1;
                        if (id >= 0 && id == (up ? LoseUp : LoseDown))
                        {
                            if (up) LoseUp = -1; else LoseDown = -1;
                            Lost++;
                            continue;
                        }
                        if (up || station != null)
                            socket.Send(data, data.Length, up ? vehicle : station);
                    }
                }
                catch (ObjectDisposedException) { }
                catch (SocketException) { }
            }

            public int Count(MAVLink.MAVLINK_MSG_ID id) { lock (SentUp) return SentUp.TryGetValue((int)id, out int n) ? n : 0; }

            public void Dispose() => socket.Close();
        }

        [Fact]
        public void MissionProtocolWithTheVehicleAsksAgainForALostItemAndFliesTheSurveyGrid()
        {
            using (var vehicle = new Vehicle())
            using (var link = new LossyLink(vehicle.Port))
            {
                var view = Open();
                try
                {
                    var config = new ConnectionConfig { Name = "lossy", Address = "127.0.0.1", Port = link.Port.ToString(), ListeningPort = "", Key = "", SystemID = "1", Uavs = new List<UavSystem>() };
                    ConnectionConfigs.GetInstance().WritetoFile("lossy.uav", config);
                    ConnectionConfigs.GetInstance().Configs.Add(config);
                    TestEnvironment.FindItem(view, "CMB_ConnectionDropDown").Text = "lossy";
                    TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => view.IsConnected, 20000));
                    Connected(view);

                    M.AddWP(new Locationwp { id = 84, frame = 3, lat = 50.45, lng = 30.52, alt = 35, p4 = float.NaN }, true);
                    M.AddWP(new Locationwp { id = (ushort)MAV_MISSION_CUSTOM.SURVEY_GRID, frame = 3, lat = 50.455, lng = 30.525, alt = 100 }, true);
                    M.AddWP(new Locationwp { id = 85, frame = 3, lat = 50.45, lng = 30.52, p2 = 1, p4 = float.NaN }, true);
                    M.AddFence(new Locationwp { id = 5002, frame = 3, lat = 50.44, lng = 30.5, alt = 35 }, true);
                    M.AddFence(new Locationwp { id = 5004, frame = 3, lat = 50.43, lng = 30.49, p1 = 120 }, true);
                    M.AddRally(new Locationwp { id = 5100, frame = 3, lat = 50.451, lng = 30.522, alt = 60 });
                    var grid = M.GetWaypoint(1).Grid.ToList();
                    var expected = new[] { M.GetWaypoint(0).Waypoint }
                        .Concat(grid.Select(g => new Locationwp { id = 16, frame = 3, lat = g.Lat, lng = g.Lng, alt = (float)g.Alt }))
                        .Concat(new[] { M.GetWaypoint(2).Waypoint }).ToList();
                    var fences = M.GetGeoFences().ToList();
                    var bar = new ProgressBar();

                    link.LoseUp = (int)MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT;
                    Assert.True(Task.Run(() => M.UploadWPS(bar)).Result);
                    Assert.Equal(1, link.Lost);
                    Assert.Equal(expected.Count + 4 + 1 + 1 + 1, link.Count(MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT));   // the lost one, then again
                    Assert.Equal(100, bar.Value);

                    M.ClearMission(false);
                    link.LoseDown = (int)MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT;
                    Assert.True(Task.Run(() => M.DownloadWPS(bar)).Result);
                    Assert.Equal(2, link.Lost);
                    Assert.Equal(expected.Count + 5 + 1 + 1, link.Count(MAVLink.MAVLINK_MSG_ID.MISSION_REQUEST_INT));   // asked again
                    SameItems(expected, Items(M));
                    var back = M.GetGeoFences().ToList();
                    Assert.Equal(fences.Select(f => f.Waypoint.id), back.Select(f => f.Waypoint.id));
                    for (int i = 0; i < 4; i++)
                    {
                        Assert.Equal(fences[0].Bounds[i].Lat, back[0].Bounds[i].Lat, 6);
                        Assert.Equal(fences[0].Bounds[i].Lng, back[0].Bounds[i].Lng, 6);
                    }
                    Assert.Equal(120, back[1].Waypoint.p1);
                    Assert.Equal(50.451, M.GetRallyPoints().Single().Waypoint.lat, 6);
                }
                finally { Close(view); }
            }
        }
        #endregion
    }
}
