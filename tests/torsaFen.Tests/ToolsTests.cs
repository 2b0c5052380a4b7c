/*
 * Tests the ground station's tool pages: log download, emergency-action settings, compass, update
 * check and help items. Most tests open the main view through TestEnvironment, connect a simulated
 * Vehicle, click menu items, then wait for the resulting document or message box. Answer dismisses
 * message boxes from a timer while their modal loop runs. The update tests point the UpdateServer
 * setting at an in-process HTTP listener that serves a queue of versions. The last region drives
 * MAVLinkInterface directly against LossyVehicle, an in-memory link that drops, repeats and delays
 * packets, to check log-list retries and byte-exact chunk reassembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Forms;
using torsaFen.Communication;
using torsaFen.Forms;
using Xunit;

namespace torsaFen.Tests
{
    /// <summary>
    /// Tests share static state through MainView (MavConnection, LogIsDownloading) and
    /// Utilities.Settings.Instance. Each one therefore closes its view and restores any setting it
    /// changed in a finally block, so later tests do not inherit them.
    /// </summary>
    public class ToolsTests
    {
        // VehicleSim's log i has these sizes, byte n being (i*31 + n*7) & 0xFF.
        static readonly uint[] SimLogSizes = { 3017, 4517, 6017 };
        /// <summary>
        /// Worked value: LogByte(0, 37) = 259 &amp; 0xFF = 3. Because 7 is odd the pattern repeats
        /// only every 256 bytes, not every 90, so a chunk written at the wrong offset no longer
        /// matches.
        /// </summary>
        static byte LogByte(int id, long n) => (byte)((id * 31 + n * 7) & 0xFF);

        /// <summary>
        /// Yields every descendant of root depth-first, each control before its own children; root
        /// itself is not included.
        /// </summary>
        static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        /// <summary>
        /// First throws when nothing matches, so a missing control fails the test at once. A null
        /// match takes the first control of type T in that order.
        /// </summary>
        static T Find<T>(Control root, Func<T, bool> match = null) where T : Control => All(root).OfType<T>().First(c => match == null || match(c));
        static Button ButtonOf(Control root, string text) => Find<Button>(root, b => b.Text == text);

        // Answers the next modal message box as the user does: keeps its text and clicks the first of the buttons it has.
        static List<string> Answer(params string[] buttons)
        {
            // Filled later from the timer tick, so it is still empty when returned. The caller
            // reads it only after the click that opened the box has returned.
            var seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread. The modal box runs its own message
            // loop, so ticks still fire while PerformClick is blocked on it.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            // If no box appears, polling stops after 15 seconds and seen stays empty, so the
            // caller's Single() fails instead of waiting forever.
            var end = DateTime.Now.AddSeconds(15);
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.OfType<DarkMessageBox>().FirstOrDefault();
                if (box == null && DateTime.Now > end) timer.Dispose();
                if (box == null) return;
                // Disposed before clicking, so a later tick cannot answer a second, unrelated box.
                timer.Dispose();
                // Every label's text joined with newlines; this is the string callers compare.
                seen.Add(string.Join("\n", All(box).OfType<Label>().Select(l => l.Text)));
                // Clicks the first button in control order whose text is among buttons. Passing
                // "No" and "Close" lets one call serve both an update question and a plain
                // message.
                All(box).OfType<Button>().First(b => buttons.Contains(b.Text)).PerformClick();
            };
            timer.Start();
            return seen;
        }

        /// <summary>
        /// The status line is the label docked at the bottom of the page.
        /// </summary>
        static string Status(LogDownload page) => Find<Label>(page, l => l.Dock == DockStyle.Bottom).Text;

        /// <summary>
        /// Returns null when no open document has that type; the refusal test relies on this.
        /// </summary>
        static T Document<T>(MainView view) where T : class => view.DockPanel.GetDocuments().OfType<T>().FirstOrDefault();

        static LogDownload OpenLogDownload(MainView view)
        {
            Assert.True(view.IsConnected);
            TestEnvironment.FindItem(view, "downloadLogFilesToolStripMenuItem").PerformClick();
            var page = Document<LogDownload>(view);
            Assert.NotNull(page);
            // Arguments are evaluated left to right, so Status is read after the wait and a
            // timeout reports the page's latest status. The list must grow to one row per entry in
            // SimLogSizes.
            Assert.True(TestEnvironment.WaitFor(() => Find<ListView>(page).Items.Count == SimLogSizes.Length), Status(page));
            return page;
        }

        [Fact]
        public void LogDownloadListsTheLogsAndDownloadsTwoEqualToTheVehicles()
        {
            string folder = Path.Combine(TestEnvironment.UserData, "downloaded");
            // The target folder is deleted first, so the only files present afterwards are the
            // ones this download wrote.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    var page = OpenLogDownload(view);
                    var list = Find<ListView>(page);
                    Assert.Equal(new[] { "0", "1", "2" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    Assert.Equal("5.9", list.Items[2].SubItems[1].Text);
                    Assert.Equal("2023-11-16 22:13:20", list.Items[2].SubItems[2].Text);

                    // Logs 0 and 2 are checked and 1 is left out, so the file count also shows
                    // that unchecked rows are skipped.
                    list.Items[0].Checked = list.Items[2].Checked = true;
                    Find<TextBox>(page).Text = folder;
                    ButtonOf(page, "Download").PerformClick();
                    // The flag is already set right after the click, so the download runs while
                    // the UI keeps pumping. The re-enabled Download button marks its end.
                    Assert.True(MainView.LogIsDownloading);
                    Assert.True(TestEnvironment.WaitFor(() => ButtonOf(page, "Download").Enabled));
                    Assert.False(MainView.LogIsDownloading);

                    var files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
                    Assert.Equal(new[] { "log_0_2023-11-14_22-13-20.ulg", "log_2_2023-11-16_22-13-20.ulg" }, files.Select(Path.GetFileName));
                    foreach (int id in new[] { 0, 2 })
                    {
                        // Files are sorted by name, so id / 2 maps id 0 to files[0] and id 2 to
                        // files[1].
                        byte[] data = File.ReadAllBytes(files[id / 2]);
                        // Whole-file comparison: for id 2 that is 6017 bytes, each equal to
                        // LogByte(2, n).
                        Assert.Equal(Enumerable.Range(0, (int)SimLogSizes[id]).Select(n => LogByte(id, n)), data);
                    }
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void LogDownloadAbortStopsADownload()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    var page = OpenLogDownload(view);
                    // Only log 1, 4517 bytes long, is checked.
                    Find<ListView>(page).Items[1].Checked = true;
                    Find<TextBox>(page).Text = Path.Combine(TestEnvironment.UserData, "aborted");
                    // The vehicle stalls (shorter than the telemetry-lost warning), so the download waits for data.
                    vehicle.Pause();
                    try
                    {
                        ButtonOf(page, "Download").PerformClick();
                        // Pumping for 300 ms lets the download start and block on the paused
                        // vehicle before Abort is pressed.
                        TestEnvironment.Pump(300);
                        Assert.True(MainView.LogIsDownloading);
                        ButtonOf(page, "Abort").PerformClick();
                        // Stopping must take under a second even though no data is arriving.
                        Assert.True(TestEnvironment.WaitFor(() => !MainView.LogIsDownloading, 1000));
                    }
                    finally { vehicle.Resume(); }
                    // The vehicle is resumed in the finally block so it is never left paused.
                    // After that, the page must re-enable Download and report Aborted.
                    Assert.True(TestEnvironment.WaitFor(() => ButtonOf(page, "Download").Enabled, 2000));
                    Assert.StartsWith("Aborted", Status(page));
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void LogDownloadIsRefusedWithoutConnectionAndWhileArmed()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    // Before Connect, the menu item must refuse with a message rather than open
                    // the page.
                    var seen = Answer("Ok");
                    TestEnvironment.FindItem(view, "downloadLogFilesToolStripMenuItem").PerformClick();
                    Assert.Equal("UAV is not connected!", seen.Single());

                    vehicle.Connect(view);
                    // These arguments arm the vehicle, as the wait for IsVehicleArmed on the next
                    // line confirms.
                    Assert.True(MainView.MavConnection.GetInterface().DoCommand(400, 1, 0, 0, 0, 0, 0, 0));
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.IsVehicleArmed));
                    seen = Answer("Ok");
                    TestEnvironment.FindItem(view, "downloadLogFilesToolStripMenuItem").PerformClick();
                    Assert.Equal("UAV is Armed! Log download function is not allowed.", seen.Single());
                    // Neither refusal may leave a LogDownload document open.
                    Assert.Null(Document<LogDownload>(view));
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void EmergencyActionsShowTheFiveValuesAndWriteAChangedOne()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    // Without a connection, the safety page is refused with a message.
                    var seen = Answer("Ok");
                    TestEnvironment.FindItem(view, "safetySettingsToolStripMenuItem").PerformClick();
                    Assert.Equal("No connection between GCS and UAV. Please connect first.", seen.Single());

                    vehicle.Connect(view);
                    TestEnvironment.FindItem(view, "safetySettingsToolStripMenuItem").PerformClick();
                    var page = Document<SafetyConfig>(view);
                    // The combos are read only once Write is enabled, which the test takes as the
                    // page having loaded the vehicle's values.
                    Assert.True(TestEnvironment.WaitFor(() => ButtonOf(page, "Write").Enabled));
                    var combos = All(page).OfType<ComboBox>().ToList();
                    // NAV_DLL_ACT 2, NAV_RCL_ACT 2, COM_LOW_BAT_ACT 3, GF_ACTION 2 and RTL_RETURN_ALT 60 on the vehicle
                    Assert.Equal(new[] { "Return", "Return", "Return at critical, land at emergency", "Hold" }, combos.Select(c => c.Text));
                    Assert.Equal(60m, Find<NumericUpDown>(page).Value);

                    // Items are matched by their ToString text, so only the first action is
                    // changed to "Land".
                    combos[0].SelectedItem = combos[0].Items.Cast<object>().First(i => i.ToString() == "Land");
                    ButtonOf(page, "Write").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => ButtonOf(page, "Write").Enabled));
                    // The edited action must read back as 3 on the connection, while the untouched
                    // RTL_RETURN_ALT stays 60.
                    Assert.Equal(3.0, MainView.MavConnection.GetParam("NAV_DLL_ACT").Value);
                    Assert.Equal(60.0, MainView.MavConnection.GetParam("RTL_RETURN_ALT").Value);
                }
                finally { TestEnvironment.Close(view); }
            }
        }

        [Fact]
        public void CompassFollowsTheHeading()
        {
            Utilities.Settings.Instance.Load();
            Utilities.Settings.Instance["testCompass"] = "True";
            // The testCompass setting is saved before the main view opens, and the finally block
            // writes it back to False.
            Utilities.Settings.Instance.Save();
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    TestEnvironment.FindItem(view, "CompassToolStripMenuItem").PerformClick();
                    // The compass is a separate form, not a dock document, so it is found among
                    // open forms and closed before the view.
                    var compass = Application.OpenForms.OfType<Compass>().Single();
                    var state = MainView.MavConnection.CurrentState;
                    // At rest the shown heading must equal the yaw in CurrentState exactly.
                    Assert.True(TestEnvironment.WaitFor(() => compass.Heading == state.VehicleYaw));

                    // Up and away to a point due east: the nose turns to 90 degrees.
                    var link = MainView.MavConnection.GetInterface();
                    Assert.True(link.DoCommand(400, 1, 0, 0, 0, 0, 0, 0));
                    // After arming, takeoff mode has up to 30 s to pass 10 m of altitude before
                    // the move command is sent.
                    Assert.True(MainView.MavConnection.setFlightModeAndValidate("TAKEOFF"));
                    Assert.True(TestEnvironment.WaitFor(() => state.VehicleAltitude > 10, 30000));
                    Assert.True(link.DoCommand(192, -1, 1, 0, float.NaN, 50.45f, 30.53f, float.NaN));
                    // The heading must end within 2 degrees of east and within 1 degree of the
                    // reported yaw, so the compass tracks the state rather than merely landing
                    // near 90.
                    Assert.True(TestEnvironment.WaitFor(() => Math.Abs(compass.Heading - 90) < 2 && Math.Abs(compass.Heading - state.VehicleYaw) < 1, 30000));
                    compass.Close();
                }
                finally
                {
                    TestEnvironment.Close(view);
                    Utilities.Settings.Instance["testCompass"] = "False";
                    Utilities.Settings.Instance.Save();
                }
            }
        }

        // A local update service answering each GET of the version with the next of `versions`.
        sealed class UpdateService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly string Address;

            /// <summary>
            /// Each GET to a path ending in /SoftwareVersion/latest takes the next version from the
            /// queue. Any other path gets 404 with an empty body.
            /// </summary>
            public UpdateService(params string[] versions)
            {
                // Binding port 0 lets the OS pick a free port; it is read and released here so the
                // HTTP listener can take it.
                var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                port.Start();
                // HttpListener prefixes must end with a slash.
                Address = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                listener.Prefixes.Add(Address);
                listener.Start();
                var queue = new Queue<string>(versions);
                // A background thread, so a listener still blocked in GetContext does not keep the
                // test process alive.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            // Blocks until a request arrives. Dispose closes the listener, which
                            // makes this throw and ends the loop through the catch.
                            var context = listener.GetContext();
                            // One version per request, in the order given. Once the queue is
                            // empty, Dequeue throws and the serving thread ends.
                            byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("/SoftwareVersion/latest")
                                ? "{ \"Version\": \"" + queue.Dequeue() + "\" }" : "");
                            // An empty body is always the 404 case.
                            context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>
        /// Clicks the menu item and returns the text of the single message box it raises. An update
        /// offer is answered with No; a plain message with Close.
        /// </summary>
        static string CheckForUpdates(MainView view)
        {
            var seen = Answer("No", "Close");
            TestEnvironment.FindItem(view, "checkForUpdatesToolStripMenuItem").PerformClick();
            return seen.Single();
        }

        [Fact]
        public void CheckForUpdatesWithoutServiceAndWithANewerVersionOnALocalService()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                // Opening the view must not already have posted a New version message.
                Assert.DoesNotContain(Translate.MessageColorManager.GetMessages(), m => m.Text.Contains("New version"));
                // With UpdateServer unset, the check reports the service as unavailable.
                Assert.Equal("Update service not available. Please retry later.", CheckForUpdates(view));
                using (var service = new UpdateService("1.0.0.1"))
                {
                    Utilities.Settings.Instance["UpdateServer"] = service.Address;
                    Assert.Equal("New software 1.0.0.1 update is available. Proceed update?", CheckForUpdates(view));
                }
            }
            finally
            {
                // Cleared so a later check does not reach this test's closed listener.
                Utilities.Settings.Instance["UpdateServer"] = null;
                TestEnvironment.Close(view);
            }
        }

        [Fact]
        public void UpdateVersionsCompareWithTheRunningOne()
        {
            Assert.Equal("1.0.0.0", ((System.Reflection.AssemblyInformationalVersionAttribute)typeof(MainView).Assembly
                .GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)[0]).InformationalVersion);
            var view = TestEnvironment.OpenMainView();
            try
            {
                using (var service = new UpdateService("1.0.0.0", "0.9.10.10", "1.0.0.10", "1.1", "one"))
                {
                    Utilities.Settings.Instance["UpdateServer"] = service.Address;
                    Assert.Equal("No new update were published. Already up to date. 1.0.0.0", CheckForUpdates(view));
                    Assert.Equal("No new update were published. Already up to date. 0.9.10.10", CheckForUpdates(view));
                    Assert.Equal("New software 1.0.0.10 update is available. Proceed update?", CheckForUpdates(view));
                    Assert.Equal("New software 1.1 update is available. Proceed update?", CheckForUpdates(view));
                    Assert.Equal("Update service not available. Please retry later.", CheckForUpdates(view));
                }
            }
            finally
            {
                Utilities.Settings.Instance["UpdateServer"] = null;
                TestEnvironment.Close(view);
            }
        }

        [Fact]
        public void HelpItemsOpenNothingWhenNoManualShips()
        {
            // Runs only when there is no Manual folder in the working directory; both help items
            // must then open no new form.
            Assert.False(Directory.Exists(Path.Combine(Directory.GetCurrentDirectory(), "Manual")));
            var view = TestEnvironment.OpenMainView();
            try
            {
                int forms = Application.OpenForms.Count;
                TestEnvironment.FindItem(view, "userManualToolStripMenuItem").PerformClick();
                TestEnvironment.FindItem(view, "checkListToolStripMenuItem").PerformClick();
                // Pumping lets any form opened by the clicks appear before the count is compared.
                TestEnvironment.Pump();
                Assert.Equal(forms, Application.OpenForms.Count);
            }
            finally { TestEnvironment.Close(view); }
        }

        #region Rules: log list and chunk reassembly against a vehicle that loses and repeats packets
        // The vehicle side of a link, in memory: answers the log requests written to it.
        sealed class LossyVehicle : ICommsSerial
        {
            /// <summary>
            /// Total bytes served for LOG_REQUEST_DATA. Log-list entries report their own size of
            /// 1000 per id instead.
            /// </summary>
            public uint LogSize;
            public Func<int, bool> LoseFirstTime = i => false;   // chunk or entry index lost the first time it is sent
            public Func<int, bool> Repeat = i => false;          // sent twice
            public Func<int, bool> LoseAlways = i => false;      // never arrives
            /// <summary>
            /// Indexes already dropped once by LoseFirstTime. The same set holds entry ids and
            /// chunk indexes.
            /// </summary>
            readonly HashSet<int> lost = new HashSet<int>();
            readonly MAVLink.MAVLinkParser parser = new MAVLink.MAVLinkParser();
            /// <summary>
            /// Bytes that have arrived and wait for Read. It also serves as the lock for inFlight
            /// and seq.
            /// </summary>
            readonly List<byte> toRead = new List<byte>();
            /// <summary>
            /// Packet sequence number, wrapping after 255.
            /// </summary>
            byte seq;

            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public bool DtrEnable { get; set; }
            /// <summary>
            /// Starts open. Close only flips this flag, and that is what ends WithLink's reader
            /// loop.
            /// </summary>
            public bool IsOpen { get; private set; } = true;
            /// <summary>
            /// Counting first moves every packet whose delay has passed into toRead.
            /// </summary>
            public int BytesToRead { get { lock (toRead) return Arrived(); } }
            public void Open() { }
            public void Close() => IsOpen = false;

            public int Read(byte[] buffer, int offset, int count)
            {
                lock (toRead)
                {
                    // Never returns more than has arrived, possibly zero, so the delay looks to
                    // the reader like an empty port.
                    count = Math.Min(count, Arrived());
                    toRead.CopyTo(0, buffer, offset, count);
                    toRead.RemoveRange(0, count);
                    return count;
                }
            }

            /// <summary>
            /// LoseAlways drops an index every time. LoseFirstTime drops it only while lost.Add
            /// succeeds, so with LoseFirstTime i == 5, chunk 5 is skipped once and sent when
            /// requested again.
            /// </summary>
            bool Lose(int index) => LoseAlways(index) || LoseFirstTime(index) && lost.Add(index);

            // Packets take 20 ms to arrive, as over a radio link.
            readonly Queue<KeyValuePair<DateTime, byte[]>> inFlight = new Queue<KeyValuePair<DateTime, byte[]>>();

            void Send(MAVLink.MAVLINK_MSG_ID id, object payload)
            {
                // Each packet is stamped with its arrival time and queued in sending order.
                lock (toRead) inFlight.Enqueue(new KeyValuePair<DateTime, byte[]>(DateTime.Now.AddMilliseconds(20), MAVLink.GeneratePacket((uint)id, payload, 1, 1, seq++)));
            }

            int Arrived()
            {
                // Only the head is checked: every packet gets the same delay, so queue order is
                // arrival order.
                while (inFlight.Count > 0 && inFlight.Peek().Key <= DateTime.Now)
                    toRead.AddRange(inFlight.Dequeue().Value);
                return toRead.Count;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                // Everything the link writes is parsed, but only the two log requests get an
                // answer.
                foreach (var m in parser.Parse(buffer, offset, count))
                {
                    if (m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_LIST)
                    {
                        var r = m.ToStructure<MAVLink.mavlink_log_request_list_t>();
                        // Answers entries from start up to end, capped at id 4, for five logs in
                        // all. A lost id is simply not sent, and the list reader must notice the
                        // gap; id 3 reports 3000 bytes.
                        for (int id = r.start; id <= Math.Min((int)r.end, 4); id++)
                            if (!Lose(id))
                                Send(MAVLink.MAVLINK_MSG_ID.LOG_ENTRY, new MAVLink.mavlink_log_entry_t { id = (ushort)id, num_logs = 5, last_log_num = 4, size = 1000u * (uint)id, time_utc = 1700000000 });
                    }
                    if (m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_DATA)
                    {
                        var r = m.ToStructure<MAVLink.mavlink_log_request_data_t>();
                        // end is exclusive, ofs + count, capped at the log size.
                        long end = Math.Min(LogSize, (long)r.ofs + r.count);
                        // Using <= lets the loop reach ofs == end, where the empty end chunk is
                        // sent.
                        for (long ofs = r.ofs; ofs <= end; ofs += 90)
                        {
                            // Chunks are 90 bytes, numbered by offset / 90. For size 3017, chunk
                            // 33 starts at 2970 and holds 47 bytes.
                            int n = (int)Math.Min(90, end - ofs), chunk = (int)(ofs / 90);
                            // An empty chunk is sent only when the request reaches the end of the
                            // log. For size 2700, chunk 30 starts at 2700 and carries 0 bytes; a
                            // request ending earlier stops at its last full chunk.
                            if (n == 0 && end < LogSize) break;
                            // The data array is always 90 long; count gives its valid length.
                            var data = new byte[90];
                            for (int i = 0; i < n; i++) data[i] = LogByte(7, ofs + i);
                            var packet = new MAVLink.mavlink_log_data_t { id = 7, ofs = (uint)ofs, count = (byte)n, data = data };
                            // A lost chunk is skipped, and streaming continues with the next one.
                            if (Lose(chunk)) continue;
                            Send(MAVLink.MAVLINK_MSG_ID.LOG_DATA, packet);
                            // A repeated chunk is sent twice in a row with the same offset and
                            // data.
                            if (Repeat(chunk)) Send(MAVLink.MAVLINK_MSG_ID.LOG_DATA, packet);
                            // A short chunk is the last one and ends the stream.
                            if (n < 90) break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Progress dialog for the controller: status text is discarded, and Abort raises Aborted
        /// on the calling thread.
        /// </summary>
        sealed class Reporter : Utilities.IProgressReporterDialog
        {
            public event EventHandler Aborted;
            public void UpdateStatus(string status) { }
            public void Abort() => Aborted?.Invoke(this, EventArgs.Empty);
        }

        // A link reading the lossy vehicle on its own thread, as the connection thread does.
        static void WithLink(LossyVehicle vehicle, Action<MAVLinkInterface> test)
        {
            // The link reads and writes the lossy vehicle directly as its base stream.
            var link = new MAVLinkInterface { BaseStream = vehicle };
            link.MAV.sysid = link.MAV.compid = 1;
            var reader = new Thread(() => { while (vehicle.IsOpen) { link.ReadPacket(); Thread.Sleep(1); } }) { IsBackground = true };
            reader.Start();
            // The vehicle must be closed before Join, because the reader loop only ends once
            // IsOpen is false.
            try { test(link); }
            finally { vehicle.Close(); reader.Join(); }
        }

        [Fact]
        public void LogListAsksAgainForEntriesLostOnTheWay()
        {
            // Entries 1 and 3 are dropped on the first request only. ReadLogList must ask again
            // and still return all five in id order.
            var vehicle = new LossyVehicle { LoseFirstTime = id => id == 1 || id == 3 };
            WithLink(vehicle, link =>
            {
                var logs = LogDownload.ReadLogList(link);
                Assert.Equal(new[] { 0, 1, 2, 3, 4 }, logs.Select(l => (int)l.id));
                Assert.Equal(3000u, logs[3].size);
                // The name combines the id with time_utc 1700000000 rendered as a UTC date and
                // time.
                Assert.Equal("log_3_2023-11-14_22-13-20.ulg", LogDownload.LogFileName(logs[3]));
            });
        }

        [Theory]
        [InlineData(3017u, "5,6,33", "2,5")]        // a few chunks lost, the last one among them: fetched one by one
        [InlineData(18017u, "20-170", "10")]        // more than 100 lost: streamed again from the first gap
        [InlineData(2700u, "3,30", "29")]           // size a multiple of 90: the empty end chunk is lost once, so a 5 s silence asks again
        public void LogChunksAreReassembledWithLostAndRepeatedChunks(uint size, string lostChunks, string repeatedChunks)
        {
            Func<string, Func<int, bool>> set = text =>
            {
                var parts = text.Split(',').Select(p => p.Split('-').Select(int.Parse).ToArray());
                // Turns "5,6,33" into single values and "20-170" into a range. For a single
                // number, p[p.Length - 1] is the number itself, so one test covers both forms.
                return i => parts.Any(p => i >= p[0] && i <= p[p.Length - 1]);
            };
            var vehicle = new LossyVehicle { LogSize = size, LoseFirstTime = set(lostChunks), Repeat = set(repeatedChunks) };
            string file = Path.Combine(TestEnvironment.UserData, "reassembled.ulg");
            WithLink(vehicle, link =>
            {
                // Runs the download on its own thread, so a hang shows as a failed 20 s Join
                // instead of blocking the test.
                var done = new Thread(() => new LogDownloadController(link).DownloadToFile(new Reporter(), 7, file, size));
                done.Start();
                Assert.True(done.Join(20000));
            });
            // The file must hold exactly size bytes of the log 7 pattern: no duplicates from
            // repeats and no holes from losses.
            Assert.Equal(Enumerable.Range(0, (int)size).Select(n => LogByte(7, n)), File.ReadAllBytes(file));
        }

        [Fact]
        public void AChunkThatNeverComesEndsTheDownloadOnAbortOrAfterFiveSilentSeconds()
        {
            foreach (bool abort in new[] { true, false })
            {
                // Chunk 5 never arrives, however often it is requested. A new vehicle and reporter
                // are built each pass because WithLink closes the vehicle.
                var vehicle = new LossyVehicle { LogSize = 3017, LoseAlways = i => i == 5 };
                var reporter = new Reporter();
                WithLink(vehicle, link =>
                {
                    var done = new Thread(() => new LogDownloadController(link).DownloadToFile(reporter, 7, Path.Combine(TestEnvironment.UserData, "lost.ulg"), 3017));
                    done.Start();
                    // One second lets the download receive the chunks that do arrive before the
                    // abort, or before the silence begins.
                    Thread.Sleep(1000);
                    if (abort) reporter.Abort();
                    // With an abort the download must end within 1 s. Without one it has 10 s,
                    // which leaves room for the five silent seconds.
                    Assert.True(done.Join(abort ? 1000 : 10000));
                });
            }
        }
        #endregion
    }
}
