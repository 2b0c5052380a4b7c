using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DarkUI.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Docking;
using torsaFen.MissionStorage;
using Translate;
using Utilities;
using Xunit;

namespace torsaFen.Tests
{
    // The telemetry grid, the artificial horizon with its status strip and the messages window, as MainView builds them.
    public class InstrumentTests
    {
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        static void Raise(Control c, string handler, EventArgs e) => c.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        static TelemetryModule Module(string name) => (TelemetryModule)MainView._dockTelemetry.TelemetryGrid.Controls[name];
        static Label Label(object window, string name) => Field<Label>(window, name);
        static string[] Messages => MainView._dockMessages.MessagesBox.Lines;
        static Control StatusCell(int i) => Field<TableLayoutPanel>(MainView._dockAHRS, "StatusGrid").Controls[i];
        static AHRS_Garmin Pfd => Field<AHRS_Garmin>(MainView._dockAHRS, "PFD");
        static MavLinkNet.MavVtolState Vtol => MainView.MavConnection.CurrentState.VehicleVTOL_Status;

        // Runs `act` on the first open form that matches, from a timer, so a modal box is answered as the user does.
        static List<string> OnForm(Func<Form, bool> match, Action<Form> act)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null) return;
                timer.Dispose();
                seen.Add(form.Text + "|" + string.Join("|", All(form).Select(c => c.Text)));
                act(form);
            };
            timer.Start();
            return seen;
        }

        static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        static void Click(Form form, string button) => All(form).OfType<Button>().First(b => b.Text == button).PerformClick();

        static void ChooseMode(string mode)
        {
            var menu = Field<ContextMenuStrip>(MainView._dockTelemetry, "ChangeModeMenu");
            menu.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == mode).PerformClick();
        }

        // The vehicle is armed by its pilot (the program has no arm command); the stand-in takes it as a command.
        static void PilotArms(bool arm) => MainView.MavConnection.GetInterface().DoCommand(400, arm ? 1 : 0, 0, 0, 0, 0, 0, 0);

        static void TakeOff(float aboveMetres)
        {
            PilotArms(true);
            ChooseMode("TAKEOFF");
            Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehicleAltitude > aboveMetres, 30000));
        }

        // Disconnects before closing, as the user does to close without the "still connected" question.
        static void Finish(MainView view)
        {
            if (view.IsConnected)
            {
                TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                TestEnvironment.WaitFor(() => !view.IsConnected);
            }
            TestEnvironment.Close(view);
        }

        static void RestoreGrid(params string[] keys)
        {
            foreach (var key in keys) Settings.Instance[key] = null;
            Settings.Instance["TelemetryViewRows"] = Settings.Instance["TelemetryViewCols"] = "3";
            Settings.Instance["Units"] = "METRIC";
            Settings.Instance.Save();
        }

        [Fact]
        public void TheGridShowsLiveValuesWithUnitsAndFollowsArming()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    var grid = MainView._dockTelemetry.TelemetryGrid;
                    Assert.Equal(new[] { 3, 3 }, new[] { grid.ColumnCount, grid.RowCount });
                    Assert.Equal(new TableLayoutPanelCellPosition(0, 1), grid.GetPositionFromControl(Module("TM4")));
                    vehicle.Connect(view);
                    Assert.True(TestEnvironment.WaitFor(() => Module("TM7").Number.StartsWith("25.")));
                    Assert.Matches(@"^\d+\.\d{2} $", Module("TM7").Number);          // battery voltage, 2 decimals
                    Assert.Equal("0.0 m/s", Module("TM1").Number);                   // ground speed with its unit
                    Assert.Equal("Ground speed (m/s)", Module("TM1").Description);
                    Assert.Matches(@"^\d+:\d\d $", Module("TM2").Number);            // battery time left, a string
                    Assert.Equal("1 ", Module("TM3").Number);                         // next waypoint, an integer

                    var armed = MainView._dockTelemetry.isArmed_Label;
                    Assert.Equal("DISARMED", armed.Text);
                    MainView.MavConnection.CurrentState.distTraveled = 50;
                    PilotArms(true);
                    Assert.True(TestEnvironment.WaitFor(() => armed.Text == "ARMED"));
                    Assert.Equal(Color.Green, armed.BackColor);
                    Assert.Equal(0, MainView.MavConnection.CurrentState.distTraveled);
                    PilotArms(false);
                    Assert.True(TestEnvironment.WaitFor(() => armed.Text == "DISARMED"));
                    Assert.Equal(Color.Red, armed.BackColor);
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void ImperialUnitsConvertTheValuesTheyLabel()
        {
            Settings.Instance["Units"] = "IMPERIAL";
            Settings.Instance["TM1"] = "VehicleAltitude";
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    Assert.Equal("Altitude (ft)", Module("TM1").Description);
                    Assert.Equal("ft", Pfd.AltitudeUnits);
                    vehicle.Connect(view);
                    TakeOff(40 - 1.5f);   // climbs to 40 m and holds there
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehicleFlightMode == "LOITER", 20000));
                    TestEnvironment.Pump(1000);
                    double feet = MainView.MavConnection.CurrentState.VehicleAltitude * 3.28084;
                    Assert.EndsWith(" ft", Module("TM1").Number);
                    Assert.Equal(feet, double.Parse(Module("TM1").Number.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 0);
                    Assert.Equal(feet, Pfd.Altitude, 0);
                    Assert.Equal(MainView.MavConnection.CurrentState.NavTargetAltitude * 3.28084, Pfd.TargetAltitude, 0);
                }
                finally { Finish(view); RestoreGrid("TM1"); }
            }
        }

        [Fact]
        public void DoubleClickChoosesWhatACellShowsAndTheChoiceOutlivesARestart()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                var seen = OnForm(f => f.Name == "select", f => f.Controls.OfType<CheckBox>().Single(c => c.Name == "VehicleAltitude").Checked = true);
                Raise(Module("TM5").Value, "OnDoubleClick", EventArgs.Empty);
                Assert.StartsWith("Display this|", seen.Single());
                Assert.Contains("|Battery Used (mAh)|", seen.Single());
                Assert.Contains("|Altitude (m)|", seen.Single());
                Assert.DoesNotContain("|VehiclePosition|", seen.Single());
                Assert.Equal("VehicleAltitude", Module("TM5").Tag);
                Assert.Equal("Altitude (m)", Module("TM5").Description);
                TestEnvironment.Close(view);

                view = TestEnvironment.OpenMainView();
                Assert.Equal("VehicleAltitude", Module("TM5").Tag);
                Assert.Equal("Altitude (m)", Module("TM5").Description);
                Assert.Equal(MeasurementType.Altitude, Module("TM5").MeasurementType);
            }
            finally { TestEnvironment.Close(view); RestoreGrid("TM5"); }
        }

        [Fact]
        public void ChangeColumnRowCountRefusesANonNumberThenResizesTheGrid()
        {
            var view = TestEnvironment.OpenMainView();
            try
            {
                string error = null;
                OnForm(f => f.Text == "Enter columns count:", f =>
                {
                    var box = f.Controls.OfType<TextBox>().Single();
                    box.Text = "three";
                    Click(f, "Confirm");
                    error = f.Visible ? f.Controls.Cast<Control>().Single(c => c.ForeColor == Color.Red).Text : "closed";
                    box.Text = "4";
                    Click(f, "Confirm");
                    OnForm(g => g.Text == "Enter rows count:", g => { g.Controls.OfType<TextBox>().Single().Text = "2"; Click(g, "Confirm"); });
                });
                Field<ToolStripMenuItem>(MainView._dockTelemetry, "changeColumnRowCountToolStripMenuItem").PerformClick();
                Assert.Equal("Enter a whole number.", error);
                var grid = MainView._dockTelemetry.TelemetryGrid;
                Assert.Equal(new[] { 4, 2, 8 }, new[] { grid.ColumnCount, grid.RowCount, grid.Controls.Count });
                Assert.Equal(new TableLayoutPanelCellPosition(3, 0), grid.GetPositionFromControl(Module("TM4")));
                Assert.Equal(new[] { "2", "4" }, new[] { Settings.Instance["TelemetryViewRows"], Settings.Instance["TelemetryViewCols"] });
            }
            finally { TestEnvironment.Close(view); RestoreGrid(); }
        }

        [Fact]
        public void TheModeMenuSwitchesTheVehicleAndLoiterFirstMovesTheHoldPoint()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    var menu = Field<ContextMenuStrip>(MainView._dockTelemetry, "ChangeModeMenu");
                    Assert.Equal(Common.GetAvailableModes(), menu.Items.Cast<ToolStripItem>().Select(i => (string)i.Tag));
                    var refused = OnForm(f => f is DarkMessageBox, f => Click(f, "Ok"));
                    ChooseMode("POSCTL");   // not connected yet
                    Assert.Contains("Please connect to UAV.", refused.Single());

                    vehicle.Connect(view);
                    var state = MainView.MavConnection.CurrentState;
                    ChooseMode("POSCTL");
                    Assert.True(TestEnvironment.WaitFor(() => state.VehicleFlightMode == "POSCTL"));
                    Assert.True(TestEnvironment.WaitFor(() => Label(MainView._dockTelemetry, "ModeStatus1").Text == "POSCTL"));
                    state.SetTargetGlobalInt(0, 0, 0, 1, 0);
                    ChooseMode("LOITER");
                    Assert.True(TestEnvironment.WaitFor(() => state.VehicleFlightMode == "LOITER"));
                    Assert.Equal(80, state.GuidedPositionRadius);   // NAV_LOITER_RAD
                    Assert.Equal(state.VehicleLatitude, state.GuidedPositionLat, 4);
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void TheVtolMenuAsksForATransitionAndTheHorizonFollowsTheFlight()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    TakeOff(10);
                    Assert.True(Pfd.Altitude > 9 && Pfd.VerticalSpeed > 1 && Pfd.LidarAltitude > 9);
                    Assert.Equal(40, Pfd.TargetAltitude, 0);
                    Assert.NotEqual("00:00:00", StatusCell(3).Text);
                    Assert.Equal("Satellites: 16 GPS2: 14", StatusCell(4).Text);
                    Assert.Equal(Color.Green, StatusCell(4).BackColor);
                    Assert.Matches(@"^\d+ % / 2\d\.\d\d V$", StatusCell(5).Text);

                    Field<ToolStripMenuItem>(MainView._dockTelemetry, "fixedWingToolStripMenuItem").PerformClick();
                    Assert.EndsWith("VTOL mode switched to : AIRPLANE", Messages[0]);
                    var vtolLabel = Label(MainView._dockTelemetry, "ModeStatus2");
                    Assert.True(TestEnvironment.WaitFor(() => vtolLabel.Text == "TO AIRPLANE"));
                    Assert.True(TestEnvironment.WaitFor(() => vtolLabel.Text == "AIRPLANE", 15000));
                    Assert.True(TestEnvironment.WaitFor(() => Math.Abs(Pfd.Roll) > 10, 10000));   // the aeroplane circles
                    float heading = Pfd.Heading, home = Pfd.HomeBearing;
                    Assert.True(Pfd.Airspeed > 10);
                    Assert.True(TestEnvironment.WaitFor(() => Math.Abs(Pfd.Heading - heading) > 20 && Pfd.HomeBearing != home));
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void MissionTimeLeftCountsDownWhileArmedOnAMission()
        {
            Settings.Instance["TM9"] = "missionTimeLeft";
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    TestEnvironment.Pump(1000);
                    Assert.True(TestEnvironment.WaitFor(() => !MainView.Mission.SyncInProgress));   // the download at connect
                    var home = MainView.MavConnection.CurrentState.VehiclePosition;
                    MainView.Mission.AddWP(new Locationwp { id = 84, frame = 3, lat = home.Lat, lng = home.Lng, alt = 40 }, true);
                    for (int i = 1; i <= 3; i++)
                        MainView.Mission.AddWP(new Locationwp { id = 16, frame = 3, lat = home.Lat + 0.004 * i, lng = home.Lng, alt = 60 }, true);
                    TestEnvironment.FindItem(view, "BTN_Upload").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !MainView.Mission.IsDirty));
                    PilotArms(true);
                    ChooseMode("MISSION");
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehicleGroundSpeed > 15, 40000));
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.missionTimeLeft > 0, 5000));
                    int first = MainView.MavConnection.CurrentState.missionTimeLeft;
                    Assert.True(first < 1500 / 15 + 10);   // about 1.3 km of route left at over 15 m/s
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.missionTimeLeft < first - 1));
                    Assert.True(TestEnvironment.WaitFor(() => Module("TM9").Number == MainView.MavConnection.CurrentState.missionTimeLeft + " "));
                }
                finally { Finish(view); RestoreGrid("TM9"); }
            }
        }

        [Fact]
        public void TheBatteryMenuListsTheShippedPacksSetsTheCapacityAndOffersTheReboot()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    Raise(Field<Label>(MainView._dockAHRS, "BatteryValue"), "OnClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                    var menu = Field<ContextMenuStrip>(MainView._dockAHRS, "BatteryTypeMenu");
                    var items = menu.Items.Cast<ToolStripMenuItem>().ToList();
                    Assert.Equal(new[] { "GD 5 Ah", "GD 16 Ah", "GD 22 Ah", "Other value" }, items.Select(i => i.Text));
                    Assert.Equal(new[] { false, true, false, false }, items.Select(i => i.Checked));   // the vehicle has 16000 mAh
                    menu.Close();

                    var asked = OnForm(f => f.Text == "Battery Capacity", f => Click(f, "Yes"));
                    items[2].PerformClick();
                    Assert.Equal("Battery Capacity|Battery capacity is changed, reboot vehicle now?", string.Join("|", asked.Single().Split('|').Take(2)));
                    Assert.Equal(22000, MainView.MavConnection.ParamList["BAT_CAPACITY"].GetValue());
                    Assert.True(TestEnvironment.WaitFor(() => Messages.Any(l => l.EndsWith("TELEMETRY LOST."))));   // the vehicle reboots
                    Assert.Contains(Messages, l => l.EndsWith("Aircraft battery capacity: 22000 mAh"));
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void MessagesComeOnTopWithTheirTimeAndColourAndClearEmptiesTheBox()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    Assert.True(TestEnvironment.WaitFor(() => Messages.Any(l => l.Contains("Aircraft battery cells"))));
                    TestEnvironment.Pump(1500);   // the stored messages fill the box once; nothing rebuilds it after this
                    PilotArms(true);
                    Assert.True(TestEnvironment.WaitFor(() => Messages[0].EndsWith("Armed by external command")));
                    MessageColorManager.AddMessage("TELEMETRY LOST.", "GCS", "Critical", "DockMessages", false);
                    MessageColorManager.AddMessage("WAYPOINT ID IS NOT 1.", "GCS", "Warning", "DockMessages", false);
                    TestEnvironment.Pump(1500);
                    Assert.Matches(@"^\[\d\d:\d\d:\d\d\] WAYPOINT ID IS NOT 1\.$", Messages[0]);
                    Assert.Matches(@"^\[\d\d:\d\d:\d\d\] TELEMETRY LOST\.$", Messages[1]);
                    Assert.Matches(@"^\[\d\d:\d\d:\d\d\] Armed by external command$", Messages[2]);
                    var box = MainView._dockMessages.MessagesBox;
                    box.Select(12, 3);
                    Assert.Equal(Color.Orange, box.SelectionColor);
                    box.Select(box.GetFirstCharIndexFromLine(1) + 12, 3);
                    Assert.Equal(Color.White, box.SelectionColor);

                    Field<ToolStripMenuItem>(MainView._dockMessages, "clearMessagesToolStripMenuItem").PerformClick();
                    Assert.Equal("", box.Text);
                    MessageColorManager.AddMessage("after clearing", "GCS", "", "DockMessages", false);
                    TestEnvironment.Pump(1500);
                    Assert.Single(Messages.Where(l => l.Length > 0));
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void DisconnectResetsTheWindows()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    TakeOff(5);
                    TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !view.IsConnected));
                    TestEnvironment.Pump(1000);   // longer than a pass of the update loops
                    Assert.All(MainView._dockTelemetry.TelemetryGrid.Controls.Cast<TelemetryModule>(), m => Assert.Equal("0.00", m.Number));
                    Assert.Equal(new[] { "DISARMED", "MANUAL", "COPTER" },
                        new[] { MainView._dockTelemetry.isArmed_Label.Text, Label(MainView._dockTelemetry, "ModeStatus1").Text, Label(MainView._dockTelemetry, "ModeStatus2").Text });
                    Assert.Equal(new float[] { 0, 0, 0 }, new[] { Pfd.Altitude, Pfd.Airspeed, Pfd.Roll });
                }
                finally { Finish(view); }
            }
        }

        // Rules the windows rest on.

        [Fact]
        public void ThresholdsColourTheValueInTheConfiguredColours()
        {
            File.WriteAllText(Path.Combine(TestEnvironment.UserData, "TelemetryModulesConfig.json"), "{ \"Colors\": { \"BelowMin\": \"#0000FF\" } }");
            var view = TestEnvironment.OpenMainView();
            try
            {
                var battery = new TelemetryModule("VehicleBatteryRemaining");   // below 20 % is low
                var temperature = new TelemetryModule("PDBTemperature");        // above 75 °C is hot
                battery.Number = "15 ";
                Assert.Equal(Color.FromArgb(0, 0, 255), battery.Value.ForeColor);   // from the user's file
                battery.Number = "20 ";
                Assert.Equal(Color.FromArgb(0xDC, 0xDC, 0xDC), battery.Value.ForeColor);
                temperature.Number = "75.5 °C";
                Assert.Equal(Color.FromArgb(0xFF, 0xA5, 0x00), temperature.Value.ForeColor);
                temperature.Number = "unknown °C";
                Assert.Equal(Color.FromArgb(0xDC, 0xDC, 0xDC), temperature.Value.ForeColor);
                Assert.Equal("Battery Remaining (%)", battery.Description);
                Assert.Equal("PDB Temperature (°C)", temperature.Description);
                Assert.Equal(1, temperature.Decimals);
            }
            finally
            {
                TestEnvironment.Close(view);
                File.Copy(Path.Combine(Settings.GetRunningDirectory(), "TelemetryModulesConfig.json"), Path.Combine(TestEnvironment.UserData, "TelemetryModulesConfig.json"), true);
                TestEnvironment.Close(TestEnvironment.OpenMainView());   // merges the shipped colours back
            }
        }

        [Fact]
        public void TheBatteryCellTurnsOrangeAtTheLowAndRedAtTheCriticalThreshold()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    var connection = MainView.MavConnection;
                    Assert.True(TestEnvironment.WaitFor(() => StatusCell(5).Text.StartsWith("99 %")));
                    Assert.Equal(DarkUI.Config.Colors.LightBackground, StatusCell(5).BackColor);
                    Assert.True(connection.SetParam("BAT_LOW_THR", 0.99));        // 99 % is at the low threshold
                    Assert.True(TestEnvironment.WaitFor(() => StatusCell(5).BackColor == Color.DarkOrange));
                    Assert.Equal(Color.DarkOrange, StatusCell(2).BackColor);
                    Assert.True(connection.SetParam("BAT1_N_CELLS", 9));           // 9 × 3.1 V is above the pack's 25 V
                    Assert.True(TestEnvironment.WaitFor(() => StatusCell(5).BackColor == Color.Red));
                    Assert.True(connection.SetParam("BAT1_N_CELLS", 6));
                    Assert.True(connection.SetParam("BAT_CRIT_THR", 0.995));      // rounds to 100 %
                    Assert.True(TestEnvironment.WaitFor(() => StatusCell(5).BackColor == Color.Red));
                }
                finally { Finish(view); }
            }
        }

        [Fact]
        public void MessagesSkipARepeatOfTheTopLineAndAreCutTo900LinesPast1000()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    TestEnvironment.Pump(1500);
                    var box = MainView._dockMessages.MessagesBox;
                    box.Clear();
                    MessageColorManager.AddMessage("same", "GCS", "", "DockMessages", false);
                    MessageColorManager.AddMessage("same", "GCS", "", "DockMessages", false);
                    Assert.Equal(1, Messages.Count(l => l.EndsWith("] same")));
                    for (int i = 1; i <= 1000; i++)
                        MessageColorManager.AddMessage("line " + i, "GCS", "", "DockMessages", false);
                    Assert.Equal(900, Messages.Length);
                    Assert.EndsWith("] line 1000", Messages[0]);
                    Assert.EndsWith("] line 101", Messages[899]);
                }
                finally { Finish(view); }
            }
        }
    }
}
