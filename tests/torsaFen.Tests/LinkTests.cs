/*
 * Drives the ground station's vehicle link end to end with xUnit. The window tests open a
 * MainView, pick an entry in the connection drop-down, click menu items and answer the modal boxes
 * that follow through a UI-thread timer, then read the results back from the window, the static
 * MainView.MavConnection and the user-data folder. A local Vehicle, or VehicleSim behind a socat
 * pseudo-terminal pair, is the other end. The lower tests use the link classes directly, with no
 * window: a hand-fed byte stream, a bare MAVConnection, encrypted CommUdp sockets and the .uav
 * config store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using MavLinkNet;
using Newtonsoft.Json;
using torsaFen.Communication;
using torsaFen.Forms.Docking;
using torsaFen.GDCommon;
using torsaFen.GDMavlink;
using Xunit;
using static torsaFen.Tests.TestEnvironment;

namespace torsaFen.Tests
{
    // The vehicle link: the jobs as the user does them in the main window, then the rules they rest on.
    public class LinkTests
    {
        /// <summary>
        /// Thirty-two bytes 1, 2, …, 32 in Base64, the length an AES-256 key needs; the encrypted
        /// connect, the UDP cipher test and the config round trip all use it.
        /// </summary>
        static readonly string Key = Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray());

        /// <summary>
        /// Yields the control itself first, then every descendant depth-first, so First() below
        /// picks the earliest match in that order.
        /// </summary>
        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        // Answers modal boxes as the user does: a UI-thread timer hands each new top-most form to answer.
        static Timer Answer(Action<Form> answer)
        {
            // Remembers the last form answered, so a box that stays open is answered once and not
            // again on every tick.
            Form last = null;
            // A Windows Forms timer ticks on the UI thread, so it can click inside a modal box
            // while that box runs its own message loop and the test is blocked.
            var timer = new Timer { Interval = 150 };
            timer.Tick += (s, e) =>
            {
                // The last entry in Application.OpenForms is taken as the top-most form; the main
                // window, the box just answered and hidden forms are skipped.
                var top = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (top == null || top is MainView || top == last || !top.Visible)
                    return;
                last = top;
                answer(top);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Fills only the first TextBox when text is given, then clicks the first button whose
        /// caption matches exactly; First throws if no such button exists. An empty string still
        /// counts as text and clears the box.
        /// </summary>
        static void Press(Form form, string button, string text = null)
        {
            if (text != null)
                All(form).OfType<TextBox>().First().Text = text;
            All(form).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        // Closes the window; a "still connected" question is answered Yes.
        static void Shut(MainView view)
        {
            // Answers only the exit question; any other box that appears while closing is left
            // alone.
            var timer = Answer(f => { if (f.Text == "Exit GCS?") Press(f, "Yes"); });
            // Closing while a mission download still runs is avoided by waiting for it first.
            WaitFor(() => !MainView.Mission.SyncInProgress);
            try { Close(view); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// The messages dock's whole text, searched by the tests for notices from the vehicle.
        /// </summary>
        static string Messages(MainView view) => All(view).OfType<DockMessages>().First().MessagesBox.Text;

        /// <summary>
        /// Static, so it always names the link of the most recently connected window, whichever
        /// view the test holds.
        /// </summary>
        static MAVConnection Link => MainView.MavConnection;

        // The mission download that follows a connect runs on; the next connect or close waits for it.
        static void Click(MainView view, string item)
        {
            WaitFor(() => !MainView.Mission.SyncInProgress);
            // Without the wait above, a click could start a new connect or disconnect while the
            // previous download is still running.
            FindItem(view, item).PerformClick();
        }

        /// <summary>
        /// Setting the drop-down's text chooses the entry the next BTN_Connect click uses.
        /// </summary>
        static void Select(MainView view, string entry) => FindItem(view, "CMB_ConnectionDropDown").Text = entry;

        [Fact]
        public void AddNewSavesAUavThatConnectsAndRefusesAWrongKeyAndAnEmptyName()
        {
            using (var vehicle = new Vehicle())
            {
                // Using the vehicle's port in the name keeps the saved file apart from runs with
                // other ports.
                string name = "wizard" + vehicle.Port;
                var seen = new List<string>();
                int keys = 0, names = 0;
                var view = OpenMainView();
                // The handler answers every prompt of the add-new wizard by its title; the
                // counters make a prompt behave differently the second time it appears.
                var timer = Answer(f =>
                {
                    seen.Add(f.Text);
                    switch (f.Text)
                    {
                        case "Enter Vehicle address: ": Press(f, "OK", "127.0.0.1"); break;
                        case "Enter destination port(14550): ": Press(f, "Confirm", vehicle.Port.ToString()); break;
                        case "Enter listen port(0): ": Press(f, "OK"); break;
                        // The first key entered is confirmed and must be refused; the repeat is
                        // skipped, so the saved key stays empty.
                        case "Enter encryption key AES-256 (optional): ": Press(f, keys++ == 0 ? "Confirm" : "Skip", "c2hvcnQ="); break;
                        case "AES key error": Press(f, "Ok"); break;
                        case "Enter UAV system ID (default is 1): ": Press(f, "Confirm", "300"); break;
                        case "System ID error": Press(f, "Ok"); break;
                        // The first answer is an empty name, which must bring the prompt back; the
                        // second gives the real name.
                        case "Enter connection name to save (optional): ": Press(f, "Confirm", names++ == 0 ? "" : name); break;
                    }
                });
                try
                {
                    Select(view, "Add new...");
                    Click(view, "BTN_Connect");
                    Assert.True(WaitFor(() => view.IsConnected));
                    // Each prompt ran exactly twice: once refused, once accepted.
                    Assert.Equal(new[] { 2, 2 }, new[] { keys, names });
                    Assert.Contains("AES key error", seen);
                    Assert.Contains("System ID error", seen);   // 300 is refused: the default stays
                    var saved = ConnectionConfigs.GetInstance().ReadFromFile(Path.Combine(UserData, name + ".uav"));
                    // Order: address, port, key, system ID; the key is empty because it was
                    // skipped, and the ID stays at its default of 1.
                    Assert.Equal(new[] { "127.0.0.1", vehicle.Port.ToString(), "", "1" }, new[] { saved.Address, saved.Port, saved.Key, saved.SystemID });
                    Assert.EndsWith(name, view.Text);
                    // The saved entry has to reach the drop-down list, which may happen after the
                    // connect itself, hence the wait.
                    Assert.True(WaitFor(() => FindItem(view, "CMB_ConnectionDropDown") is ToolStripDropDownItem list
                        && list.DropDownItems.Cast<ToolStripItem>().Any(i => i.Text == name)));
                    Click(view, "BTN_Connect");
                    Assert.True(WaitFor(() => !view.IsConnected));
                }
                finally { timer.Dispose(); Shut(view); }
            }
        }

        [Fact]
        public void ConnectWithASavedAndWithAnEncryptedUav()
        {
            // Runs once in the clear (null key) and once with Key; the entry name passed to
            // Connect follows the key.
            foreach (string key in new[] { null, Key })
                using (var vehicle = new Vehicle(key))
                {
                    var view = OpenMainView();
                    try
                    {
                        vehicle.Connect(view, key == null ? "sim" : "aes");
                        Assert.True(view.IsConnected);
                        // A valid altitude shows that decoded telemetry arrives, not just that the
                        // socket opened.
                        Assert.True(WaitFor(() => Link.CurrentState.VehiclePositionAlt.isValid()));
                        Click(view, "BTN_Connect");
                        Assert.True(WaitFor(() => !view.IsConnected));
                    }
                    finally { Shut(view); }
                }
        }

        [Fact]
        public void AUavFileGivenAtStartConnectsAndStaysInTheList()
        {
            using (var vehicle = new Vehicle())
            {
                // Written to the temp folder rather than the user-data folder, so the test shows
                // that a file given at start is added to the list from outside that folder.
                string name = "start" + vehicle.Port, file = Path.Combine(Path.GetTempPath(), name + ".uav");
                // No Key or ListeningPort field is written; the start-up reader has to accept a
                // file without them.
                File.WriteAllText(file, JsonConvert.SerializeObject(new { Name = name, Address = "127.0.0.1", Port = vehicle.Port.ToString(), SystemID = "1" }));
                var timer = Answer(f => { if (f.Text == "Communication error") Press(f, "Ok"); }); // after an earlier test in this process, the mission download may find no link yet
                var view = OpenMainView(file);
                // The timer only needs to cover the start-up, so it is stopped as soon as the
                // window is open.
                timer.Dispose();
                try
                {
                    Assert.True(WaitFor(() => view.IsConnected, 20000));
                    Pump(2500); // the device thread re-reads the user-data folder meanwhile
                    // The config is looked up by name after the folder re-read, so it must still
                    // be present even though its file is not in the user-data folder.
                    Assert.Equal("127.0.0.1", ConnectionConfigs.GetInstance().GetByName(name).Address);
                }
                finally { Shut(view); File.Delete(file); }
            }
        }

        // VehicleSim on one end of a pseudo-terminal pair (socat); the other end is a serial port of this machine.
        sealed class SerialVehicle : IDisposable
        {
            /// <summary>
            /// Port is the machine-side device path the application scans; end is the other
            /// pseudo-terminal that VehicleSim opens.
            /// </summary>
            public readonly string Port, end;
            readonly Process socat, sim;

            public SerialVehicle()
            {
                // Starts at ttyUSB40 and takes the first number with no existing device, so real
                // adapters and other runs are not touched.
                int n = 40;
                while (File.Exists("/dev/ttyUSB" + n)) n++;
                Port = "/dev/ttyUSB" + n;
                end = Path.Combine(Path.GetTempPath(), "vehicle-tty" + n);
                // socat links two raw pseudo-terminals with echo off and creates both symlinks;
                // bytes written to one side come out of the other.
                socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + end) { UseShellExecute = false });
                // Waits up to five seconds for both links; the simulator cannot open its end
                // before they exist.
                WaitFor(() => File.Exists(Port) && File.Exists(end), 5000);
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VehicleSim.exe");
                sim = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --serial " + end) { UseShellExecute = false, RedirectStandardOutput = true });
                // Standard output is read asynchronously into an empty handler so the redirected
                // pipe keeps draining and the simulator never blocks on a full buffer.
                sim.OutputDataReceived += (s, e) => { };
                sim.BeginOutputReadLine();
            }

            public void Dispose()
            {
                // Kills the simulator before socat; errors from a process that has already exited
                // are ignored, so the link files are still deleted.
                foreach (var p in new[] { sim, socat })
                    try { p.Kill(); p.WaitForExit(2000); } catch { }
                File.Delete(Port); // a killed socat leaves its links
                File.Delete(end);
            }
        }

        [Fact]
        public void ASerialPortConnectsByItsNameAndByAuto()
        {
            using (var vehicle = new SerialVehicle())
            {
                var view = OpenMainView();
                try
                {
                    // The drop-down is filled from a device scan, so the test waits for the new
                    // port to appear before choosing it.
                    Assert.True(WaitFor(() => ((ToolStripDropDownItem)FindItem(view, "CMB_ConnectionDropDown")).DropDownItems.Cast<ToolStripItem>().Any(i => i.Text == vehicle.Port)));
                    Select(view, vehicle.Port);
                    Click(view, "BTN_Connect");
                    Assert.True(view.IsConnected);
                    // The connection name is the port followed by the baud rate the application
                    // picked for it.
                    Assert.Equal(vehicle.Port + ":57600", Link.ConnectionName);
                    Assert.True(WaitFor(() => Link.CurrentState.VehicleGPS_Count > 0));
                    Click(view, "BTN_Connect");
                    Assert.True(WaitFor(() => !view.IsConnected));
                    // AUTO has to find the same pseudo-terminal without being told its name.
                    Select(view, "AUTO");
                    Click(view, "BTN_Connect");
                    Assert.True(view.IsConnected);
                }
                finally { Shut(view); }
            }
        }

        [Fact]
        public void ConnectAtStartTakesASerialPort()
        {
            using (var vehicle = new SerialVehicle())
            {
                // Same start-up path as a .uav file, but given as a --connect argument followed by
                // a device path.
                var view = OpenMainView("--connect", vehicle.Port);
                try { Assert.True(WaitFor(() => view.IsConnected, 20000)); }
                finally { Shut(view); }
            }
        }

        [Fact]
        public void TlogReplayPlaysTheRecordedFlightBack()
        {
            string tlog;
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    // Five seconds on the ground come first in the log, so the replay starts
                    // unarmed.
                    Pump(5000); // the log holds seconds on the ground, so the replay is seen unarmed first
                    Assert.True(Link.DoCommand(MavCmd.MAV_CMD_COMPONENT_ARM_DISARM, 1, 0, 0, 0, 0, 0, 0));
                    Assert.True(Link.setFlightModeAndValidate("TAKEOFF"));
                    // Waits up to 20 s for 10 m; the replay check later only asks for 5 m.
                    Assert.True(WaitFor(() => Link.CurrentState.VehicleAltitude > 10, 20000));
                    Click(view, "BTN_Connect");
                    // Disconnecting closes the log; the newest .tlog by last write time is taken
                    // as this flight's log.
                    tlog = Directory.GetFiles(Utilities.Settings.Instance.LogDir, "*.tlog").OrderBy(File.GetLastWriteTime).Last();
                }
                finally { Shut(view); }
            }
            // A new window with no live vehicle behind it; the vehicle above has already been
            // disposed.
            var replay = OpenMainView();
            var timer = Answer(f =>
            {
                // Only the file-open dialog is answered; any other box is left alone.
                if (f.Text != "Open")
                    return;
                All(f).OfType<ComboBox>().ElementAt(1).Text = tlog; // the open-file box's "File name"
                Press(f, "Open");
            });
            try
            {
                Select(replay, "TLog replay...");
                Click(replay, "BTN_Connect");
                Assert.True(replay.IsConnected);
                Assert.Equal("TLOG_LOCAL", Link.ConnectionName);
                // Read at once after connecting, so it sees the first, on-ground part of the
                // replay.
                Assert.False(Link.CurrentState.IsVehicleArmed);
                // The replay reaches the armed, airborne part within 30 s.
                Assert.True(WaitFor(() => Link.CurrentState.IsVehicleArmed && Link.CurrentState.VehicleAltitude > 5, 30000));
            }
            finally { timer.Dispose(); Shut(replay); }
        }

        [Fact]
        public void MessagesShowTheParameterNoticesAndTheTelemetryLoss()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    // Each notice is waited for on its own; the failing text is passed as the
                    // assertion message.
                    foreach (string text in new[] { "Aircraft minimum allowed airspeed is 14.0 m/s", "Aircraft cruise airspeed is 18.0 m/s",
                        "Aircraft battery capacity: 16000mAh", "Aircraft battery cells: 6", "Log Encryption: 0" })
                        Assert.True(WaitFor(() => Messages(view).Contains(text)), text);
                    // a connect shows the earlier connections' messages again: the loss must be this one
                    All(view).OfType<DockMessages>().First().MessagesBox.Clear();
                    // Pausing the vehicle stops its messages while the link itself stays open.
                    vehicle.Pause();
                    Assert.True(WaitFor(() => Messages(view).Contains("TELEMETRY LOST.")));
                    vehicle.Resume();
                    Assert.True(WaitFor(() => Messages(view).Contains("TELEMETRY REGAINED.")));
                }
                finally { Shut(view); }
            }
        }

        [Fact]
        public void IndicatorsShowTheLinkAndSensorsAndRightClickListsTheConnections()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    var quality = FindItem(view, "sQualityIndicator");
                    var health = FindItem(view, "sHealthIndicator");
                    // The quality tooltip starts with the heartbeat rate and ends with the radio
                    // RSSI; the text is shown when the wait fails.
                    Assert.True(WaitFor(() => quality.ToolTipText.StartsWith("Heartbeat 1.0Hz") && quality.ToolTipText.EndsWith("Radio RSSI 86%")), quality.ToolTipText);
                    // Requires the velocity line and no "Fail" anywhere in the health tooltip.
                    Assert.True(WaitFor(() => health.ToolTipText.Contains("Velocity HV: 1 1") && !health.ToolTipText.Contains("Fail")), health.ToolTipText);
                    // Raises a right-click on the indicator through the protected
                    // ToolStripItem.OnMouseDown, which has no public trigger.
                    typeof(ToolStripItem).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(quality, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 2, 2, 0) });
                    // The menu is read from a private field of MainView, so renaming that field
                    // breaks this test at run time.
                    var menu = (ContextMenuStrip)typeof(MainView).GetField("activeConnectionsContextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                    // Exactly one connection is listed: the current one, named "main", checked and
                    // enabled.
                    var entry = (ToolStripMenuItem)Assert.Single(menu.Items);
                    Assert.Equal("main", entry.Text);
                    Assert.True(entry.Checked && entry.Enabled);
                    menu.Close();
                }
                finally { Shut(view); }
            }
        }

        [Fact]
        public void UrgentDisarmAndTestCameraTriggerReachTheVehicle()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                Timer timer = null;
                try
                {
                    vehicle.Connect(view);
                    // Both menu actions ask for confirmation first; every box is answered Yes.
                    timer = Answer(f => Press(f, "Yes"));
                    Click(view, "testCameraTriggerToolStripMenuItem");
                    Assert.True(WaitFor(() => Messages(view).Contains("Camera triggered")));
                    // The vehicle is armed first so the disarm item has something to undo.
                    Assert.True(Link.DoCommand(MavCmd.MAV_CMD_COMPONENT_ARM_DISARM, 1, 0, 0, 0, 0, 0, 0));
                    Assert.True(WaitFor(() => Link.CurrentState.IsVehicleArmed));
                    Click(view, "disarmToolStripMenuItem");
                    Assert.True(WaitFor(() => !Link.CurrentState.IsVehicleArmed));
                }
                finally { timer?.Dispose(); Shut(view); }
            }
        }

        [Fact]
        public void LogEncryptionTickFollowsTheVehicleEcho()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    // Once parameters arrive, the tick sits on "No Log Encryption", which matches
                    // the vehicle's reported value of 0.
                    Assert.True(WaitFor(() => FindItem(view, "NoLogEncryptionToolStripMenuItem").Text.StartsWith("✅")));
                    Click(view, "LogEncryption2ToolStripMenuItem");
                    // The tick moves only after the vehicle echoes the new value, hence the wait,
                    // and it leaves the other item.
                    Assert.True(WaitFor(() => FindItem(view, "LogEncryption2ToolStripMenuItem").Text == "✅ Log Encryption 2"));
                    Assert.Equal("No Log Encryption", FindItem(view, "NoLogEncryptionToolStripMenuItem").Text);
                    // The parameter cache holds the echoed value 2.
                    Assert.Equal(2, Link.ParamList["SDLOG_CRYPTO"].Value);
                    Click(view, "LogEncryption1ToolStripMenuItem");
                    Assert.True(WaitFor(() => FindItem(view, "LogEncryption1ToolStripMenuItem").Text == "✅ Log Encryption 1"));
                }
                finally { Shut(view); }
            }
        }

        [Fact]
        public void SwitchFanShowsWithFanOnOffAndFollowsTheVehicle()
        {
            // Saved before the window opens, so the new window reads it and shows the fan item.
            Utilities.Settings.Instance["FanOnOff"] = "True";
            Utilities.Settings.Instance.Save();
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                var fan = FindItem(view, "switchFanToolStripMenuItem");
                try
                {
                    // Available is checked before connecting: the setting alone makes the item
                    // visible.
                    Assert.True(fan.Available);
                    vehicle.Connect(view);
                    Assert.True(WaitFor(() => Messages(view).Contains("Fan switched OFF")));
                    fan.PerformClick();
                    // After the click, the caption offers the opposite action and the vehicle
                    // reports the fan on.
                    Assert.True(WaitFor(() => fan.Text == "Switch Fan Off" && Messages(view).Contains("Fan switched ON")));
                    Assert.Equal(1, Link.ParamList["MNT_POWER_ON"].Value);
                }
                finally
                {
                    Shut(view);
                    // Reset in finally so later tests open windows without the fan item.
                    Utilities.Settings.Instance["FanOnOff"] = "False";
                    Utilities.Settings.Instance.Save();
                }
            }
        }

        [Fact]
        public void GpsButtonSwitchesTheGpsOnlyWhenTheParametersAllowIt()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                int asked = 0;
                Timer timer = null;
                try
                {
                    vehicle.Connect(view);
                    // Every confirmation is answered Yes and counted.
                    timer = Answer(f => { asked++; Press(f, "Yes"); });
                    // The GPS button depends on parameters, so the test waits until this one has
                    // arrived.
                    Assert.True(WaitFor(() => Link.ParamList["EKF2_NOAID_TOUT"] != null));
                    Click(view, "BTN_TurnGPS_On_Off");
                    // The forced-off flag and the status text are static on MAVConnection, not
                    // stored per connection.
                    Assert.True(MAVConnection.isGpsOffForced);
                    Assert.Equal("GPS OFF", MAVConnection.GPSstatus);
                    Assert.True(WaitFor(() => FindItem(view, "sHealthIndicator").ToolTipText.Contains("GPS: Fail")));
                    Click(view, "BTN_TurnGPS_On_Off");
                    Assert.False(MAVConnection.isGpsOffForced);
                    Assert.True(WaitFor(() => Link.CurrentState.VehicleGPS_Count > 0));
                    // With NAV_GPSF_LT set to 1, the third click must leave the GPS on.
                    Assert.True(Link.SetParam("NAV_GPSF_LT", 1));
                    Click(view, "BTN_TurnGPS_On_Off");
                    // Gives the refused click time to act before the flag is checked again.
                    Pump(500);
                    Assert.False(MAVConnection.isGpsOffForced);
                    // Only one question was asked over the three clicks.
                    Assert.Equal(1, asked);
                }
                finally { timer?.Dispose(); Shut(view); }
            }
        }

        [Fact]
        public void ClosingWhileConnectedAsksFirst()
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                int asked = 0;
                // Answers No, so the close is cancelled and the window must survive it.
                var timer = Answer(f => { if (f.Text == "Exit GCS?") { asked++; Press(f, "No"); } });
                try
                {
                    vehicle.Connect(view);
                    // Close returns after the modal question has been answered, so the count can
                    // be checked at once.
                    view.Close();
                    Assert.Equal(1, asked);
                    Assert.True(view.Visible && view.IsConnected);
                    // the background log goes on
                    string log = new DirectoryInfo(Utilities.Settings.Instance.LogDir).GetFiles("*.csv").OrderBy(f => f.LastWriteTime).Last().FullName;
                    long length = new FileInfo(log).Length;
                    // The file must grow within 3 s of the cancelled close.
                    Assert.True(WaitFor(() => new FileInfo(log).Length > length, 3000));
                }
                finally { timer.Dispose(); Shut(view); }
            }
        }

        // A byte link the test fills by hand.
        class ByteLink : ICommsSerial
        {
            /// <summary>
            /// The test enqueues bytes here; Read removes them in order, and BytesToRead is what is
            /// still queued.
            /// </summary>
            public readonly Queue<byte> In = new Queue<byte>();
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public bool DtrEnable { get; set; }
            public bool IsOpen { get; private set; }
            public int BytesToRead => In.Count;
            public void Open() => IsOpen = true;
            public void Close() => IsOpen = false;
            /// <summary>
            /// Copies at most count bytes, and returns 0 when the queue is empty instead of
            /// waiting.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count)
            {
                int n = Math.Min(count, In.Count);
                for (int i = 0; i < n; i++) buffer[offset + i] = In.Dequeue();
                return n;
            }
            /// <summary>
            /// Writes are dropped; these tests only read.
            /// </summary>
            public void Write(byte[] buffer, int offset, int count) { }
        }

        /// <summary>
        /// Builds a HEARTBEAT from the given system ID with component 1 and the given sequence; the
        /// test below expects the parser to show its custom_mode as LOITER.
        /// </summary>
        static byte[] Heartbeat(byte sysid, byte seq) => MAVLink.GeneratePacket((uint)MAVLink.MAVLINK_MSG_ID.HEARTBEAT,
            new MAVLink.mavlink_heartbeat_t { type = 1, autopilot = 12, custom_mode = 3u << 24 | 4u << 16 }, sysid, 1, seq);

        [Fact]
        public void FramesAreTakenOnlyWithTheirCrcEvenWhenSplitOrSurroundedByNoise()
        {
            var link = new ByteLink();
            // The parser reads from the hand-fed ByteLink in place of a real port.
            var mav = new MAVLinkInterface { BaseStream = link };
            var got = new List<MAVLink.MAVLinkMessage>();
            mav.MAV.OnPacketReceived += (s, m) => got.Add(m);
            link.Open();
            byte[] good = Heartbeat(7, 1), bad = Heartbeat(7, 2);
            // Flipping every bit of the last byte breaks the CRC while the rest of the frame stays
            // well-formed.
            bad[bad.Length - 1] ^= 0xFF;
            // Two noise bytes, the broken frame, then only the first five bytes of the good one.
            foreach (byte b in new byte[] { 0x00, 0x55 }.Concat(bad).Concat(good.Take(5)))
                link.In.Enqueue(b);
            // Nothing is given out: the noise and bad frame are dropped, and the good frame is not
            // yet complete.
            mav.ReadPacket();
            Assert.Empty(got);
            foreach (byte b in good.Skip(5))
                link.In.Enqueue(b);
            // The rest of the good frame arrives and is joined to the part read before.
            mav.ReadPacket();
            var message = Assert.Single(got);
            // System ID 7, component 1 and sequence 1 are the values the good frame was built
            // with; the bad frame had sequence 2.
            Assert.Equal(new[] { 7, 1, 1 }, new int[] { message.sysid, message.compid, message.seq });
            // The interface takes its system ID from the first valid heartbeat.
            Assert.Equal(7, (int)mav.MAV.sysid);
            Assert.Equal("LOITER", mav.MAV.cs.VehicleFlightMode);
            // UpdateStatistics runs a second after the bytes arrived, and RxInvalid is read only
            // after it.
            System.Threading.Thread.Sleep(1000);
            mav.UpdateStatistics();
            Assert.Equal(50, mav.RxInvalid);
        }

        static MAVConnection Open(Vehicle vehicle)
        {
            // Connects over UDP to the vehicle's port with system ID 1; the constructor opens the
            // link itself, so IsConnected can be asserted before the thread starts.
            var connection = new MAVConnection(null, "udp://127.0.0.1:" + vehicle.Port + "::", 1, "rule");
            Assert.True(connection.IsConnected);
            // Started only after the open succeeds; each test stops it in its finally block.
            connection.StartConnectionThread();
            return connection;
        }

        [Fact]
        public void AStringNoLinkHereOpensGivesAClosedConnection()
        {
            // A TCP address with no listener and a UDP address with no port: neither opens.
            foreach (string unopened in new[] { "tcp://127.0.0.1:5760", "udp://127.0.0.1" })
            {
                var connection = new MAVConnection(null, unopened, 1, "none");
                Assert.False(connection.IsConnected);
                // Called even though nothing opened, so StopConnectionThread must cope with a
                // connection that never started.
                connection.StopConnectionThread();
            }
        }

        [Fact]
        public void ParametersAreTakenFromTheVehicleEchoWithoutBlockingTheWindowThatAsked()
        {
            using (var vehicle = new Vehicle())
            {
                var connection = Open(vehicle);
                var form = new Form();
                // Reading Handle creates the window handle on the test thread, which Invoke needs
                // in order to reach that thread from the connection's thread.
                var handle = form.Handle;
                var received = new List<string>();
                // Invoke marshals each callback onto the form's thread and blocks until it runs,
                // so the list is only written by that thread.
                connection.OnParameterReceived += (s, p) => form.Invoke((MethodInvoker)(() => received.Add(p.Name + "=" + p.Value)));
                try
                {
                    Assert.True(connection.SetParam("BAT_N_CELLS", 4));   // an INT32, carried bit for bit
                    Assert.True(connection.SetParam("FW_AIRSPD_MIN", 12.5));
                    // The cache holds the value echoed back by the vehicle.
                    Assert.Equal(4, connection.ParamList["BAT_N_CELLS"].Value);
                    Assert.Equal(12.5, connection.GetParam("FW_AIRSPD_MIN").Value);
                    // The callbacks only run when the test thread pumps messages, which WaitFor
                    // has to allow.
                    Assert.True(WaitFor(() => received.Contains("BAT_N_CELLS=4") && received.Contains("FW_AIRSPD_MIN=12.5")));
                    // Refused when the vehicle has no such parameter, and nothing is cached for
                    // it.
                    Assert.False(connection.SetParam("NO_SUCH_PARAM", 1));
                    Assert.Null(connection.ParamList["NO_SUCH_PARAM"]);
                }
                finally { connection.StopConnectionThread(); form.Dispose(); }
            }
        }

        [Fact]
        public void CommandsSucceedOnlyWhenTheVehicleAcceptsThem()
        {
            using (var vehicle = new Vehicle())
            {
                var connection = Open(vehicle);
                try
                {
                    Assert.True(connection.DoCommand(MavCmd.DoDigicamControl, 0, 0, 0, 0, 1, 0, 1));
                    // Denied by the vehicle while it is on the ground, so the call gives false.
                    Assert.False(connection.DoCommand(MavCmd.MAV_CMD_DO_VTOL_TRANSITION, 4, 0, 0, 0, 0, 0, 0)); // denied on the ground
                    // An unknown mode name is refused.
                    Assert.False(connection.setFlightModeAndValidate("NO_SUCH_MODE"));
                    // The mode counts as set only when the vehicle reports it, and the state below
                    // shows that report.
                    Assert.True(connection.setFlightModeAndValidate("POSCTL"));
                    Assert.Equal("POSCTL", connection.CurrentState.VehicleFlightMode);
                    // With the vehicle silent, the call with the extra argument 2 must fail after
                    // between 2.9 and 4 seconds.
                    vehicle.Pause();
                    var clock = Stopwatch.StartNew();
                    Assert.False(connection.DoCommand(MavCmd.DoDigicamControl, 0, 0, 0, 0, 1, 0, 1, 2));
                    Assert.InRange(clock.ElapsedMilliseconds, 2900, 4000);
                }
                finally { vehicle.Resume(); connection.StopConnectionThread(); }
            }
        }

        [Fact]
        public void TelemetryIsLostAfterTheWarningTimeoutAndRegainedWithTheOutage()
        {
            using (var vehicle = new Vehicle())
            {
                var connection = Open(vehicle);
                var events = new List<string>();
                // Both handlers record events in order; the recovery entry carries the outage
                // length in seconds.
                connection.CurrentState.OnTelemetryLost += (s, e) => events.Add("lost");
                connection.CurrentState.OnTelemetryRecover += (s, e) => events.Add("regained " + ((MAVCurrentState.TelemetryRecoverEventArgs)e).TelemetryLostSeconds);
                try
                {
                    vehicle.Pause();
                    // With a warning timeout of T seconds, no loss may be reported T − 1 seconds
                    // after the pause.
                    System.Threading.Thread.Sleep(MainView.TelemetryWarningTimeout * 1000 - 1000);
                    Assert.Empty(events);
                    System.Threading.Thread.Sleep(3000);
                    // By T + 2 seconds exactly one loss is reported; for T = 5 that is a window
                    // from 4 s to 7 s.
                    Assert.Equal(new[] { "lost" }, events);
                    vehicle.Resume();
                    Assert.True(WaitFor(() => events.Count == 2));
                    // The reported outage covers the timeout plus the time before resuming,
                    // between T + 1 and T + 3 seconds.
                    Assert.InRange(int.Parse(events[1].Split(' ')[1]), MainView.TelemetryWarningTimeout + 1, MainView.TelemetryWarningTimeout + 3);
                }
                finally { vehicle.Resume(); connection.StopConnectionThread(); }
            }
        }

        static int FreeUdpPort()
        {
            // Binds port 0 so the system assigns a free loopback port, reads that number, then
            // releases it when disposed.
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        [Fact]
        public void UdpWithAKeyCarriesOnlyCipherAndOnlyTheSameKeyReadsIt()
        {
            // A plain socket in the middle: it sees exactly what the encrypting sender puts on the
            // wire.
            var wire = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            byte[] data = Heartbeat(1, 9);
            // Each CommUdp sends to the middle socket and listens on its own free port; only the
            // key differs.
            CommUdp Udp(byte[] key) => new CommUdp(key) { DestIP = "127.0.0.1", DestPort = ((IPEndPoint)wire.Client.LocalEndPoint).Port.ToString(), ListenPort = FreeUdpPort().ToString() };
            CommUdp sender = Udp(Convert.FromBase64String(Key)), right = Udp(Convert.FromBase64String(Key)), wrong = Udp(Enumerable.Repeat((byte)7, 32).ToArray());
            try
            {
                sender.Open(); right.Open(); wrong.Open();
                sender.Write(data, 0, data.Length);
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] cipher = wire.Receive(ref from);
                // A 16-byte IV, then padding that always adds at least one byte: a 30-byte frame
                // gives 16 + (1 + 1) × 16 = 48 bytes, and a 32-byte frame also gives 16 + 3 × 16 =
                // 64.
                Assert.Equal(16 + (data.Length / 16 + 1) * 16, cipher.Length);  // IV, then whole AES blocks
                // Nine plaintext bytes from offset 10 must not appear in the cipher, compared
                // through their Base64 forms.
                Assert.DoesNotContain(Convert.ToBase64String(data.Skip(10).Take(9).ToArray()), Convert.ToBase64String(cipher));
                // The same cipher is sent to both listeners.
                foreach (var listener in new[] { right, wrong })
                    wire.Send(cipher, cipher.Length, new IPEndPoint(IPAddress.Loopback, int.Parse(listener.ListenPort)));
                Assert.True(WaitFor(() => right.BytesToRead > 0, 2000));
                var back = new byte[100];
                // Read gives back the byte count, so only that many bytes are compared with the
                // original frame.
                Assert.Equal(data, back.Take(right.Read(back, 0, back.Length)).ToArray());
                // Leaves time for the wrong-key listener to take its datagram before it is read.
                Pump(300);
                // a wrong key passes the padding check now and then (about 1 in 256), but never gives the frame back
                Assert.NotEqual(data, back.Take(wrong.Read(back, 0, back.Length)).ToArray());
            }
            finally { sender.Close(); right.Close(); wrong.Close(); wire.Close(); }
        }

        [Fact]
        public void UavFilesKeepEveryFieldAndTheFolderReadKeepsAConfigGivenAtStart()
        {
            var configs = ConnectionConfigs.GetInstance();
            var config = new ConnectionConfig
            {
                Name = "roundtrip", Address = "10.0.0.2", Port = "14550", ListeningPort = "14551", Key = Key, SystemID = "3",
                Uavs = new List<UavSystem> { new UavSystem { UavSystemName = "a", Endpoints = { new ConnectionEndpoint { Address = "10.0.0.3", Port = "1", ListeningPort = "2", Key = Key } }, Channels = { "serial://COM3:57600" } } }
            };
            // Written by name; the store places the file in the user-data folder, where the test
            // then reads it.
            configs.WritetoFile("roundtrip.uav", config);
            string file = Path.Combine(UserData, "roundtrip.uav");
            try
            {
                // Serializing both sides compares every field, nested endpoints and channels
                // included.
                Assert.Equal(JsonConvert.SerializeObject(config), JsonConvert.SerializeObject(configs.ReadFromFile(file)));
                // A bare file with only an address and a port, overwriting the full one.
                File.WriteAllText(file, "{\"Address\":\"10.0.0.9\",\"Port\":\"5\"}");
                var bare = configs.ReadFromFile(file);
                // Name is taken from the file name, missing text fields read back as empty
                // strings, and Uavs as an empty list.
                Assert.Equal(new[] { "roundtrip", "", "" }, new[] { bare.Name, bare.Key, bare.ListeningPort });
                Assert.Empty(bare.Uavs);
                // An unknown name gives back a config whose Name is null, not a null object.
                Assert.Null(configs.GetByName("no such connection").Name);

                // An entry with no file behind it, standing for a config given at start.
                configs.Configs.Add(new ConnectionConfig { Name = "given at start" });
                configs.Configs.Add(new ConnectionConfig { Name = "roundtrip", Address = "stale" });
                // Re-reading the folder keeps the entry that has no file and replaces the stale
                // "roundtrip" with the file's content, leaving a single entry of that name.
                configs.ReadAllFromDirectory(UserData);
                Assert.NotNull(configs.GetByName("given at start").Name);
                Assert.Equal("10.0.0.9", Assert.Single(configs.Configs, c => c.Name == "roundtrip").Address);
                File.Delete(file);
                configs.ReadAllFromDirectory(UserData);
                // Once its file is gone, the next folder read drops the entry.
                Assert.Null(configs.GetByName("roundtrip").Name);
            }
            finally { File.Delete(file); configs.Configs.RemoveAll(c => c.Name == "given at start"); }
        }
    }
}
