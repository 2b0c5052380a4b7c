/*
 * Exercises the instrument windows MainView docks: the telemetry grid, the horizon with its status
 * strip, and the messages box. The tests connect a vehicle and read the windows' private controls
 * through reflection. OnForm answers modal dialogs from a UI timer, and WithVehicle wraps each job
 * in connect, run and disconnect so that no question blocks closing. Settings the tests change,
 * such as a cell's property, the grid size or the units, are saved before the window opens because
 * the start reads them. RestoreGrid puts them back in a finally block, so later tests see the 3×3
 * metric grid.
 */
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
using static torsaFen.Tests.TestEnvironment;

namespace torsaFen.Tests
{
    // The telemetry grid, the artificial horizon with its status strip and the messages window, as MainView builds them.
    public class InstrumentTests
    {
        /// <summary>
        /// Reads a public or private field by name; a wrong name gives a null FieldInfo and a
        /// NullReferenceException, so renaming a field breaks the test at this call.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        /// <summary>
        /// Invokes a protected On… handler directly, raising the event as a real click or double
        /// click would.
        /// </summary>
        static void Raise(Control c, string handler, EventArgs e) => c.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        /// <summary>
        /// Cells are found by control name, and each TMn cell shows the property saved under the
        /// settings key of the same name, as the tests that set TM1, TM5 and TM9 rely on.
        /// </summary>
        static TelemetryModule Module(string name) => (TelemetryModule)MainView._dockTelemetry.TelemetryGrid.Controls[name];
        static string[] Messages => MainView._dockMessages.MessagesBox.Lines;
        /// <summary>
        /// Status strip cells by their index in the grid's controls; the tests read 3 for the
        /// flight time, 4 for satellites and 5 for the battery, and 2 also turns orange on a low
        /// battery.
        /// </summary>
        static Control StatusCell(int i) => Field<TableLayoutPanel>(MainView._dockAHRS, "StatusGrid").Controls[i];
        static AHRS_Garmin Pfd => Field<AHRS_Garmin>(MainView._dockAHRS, "PFD");
        static GDMavlink.MAVCurrentState State => MainView.MavConnection.CurrentState;

        // Runs `act` on the first open form that matches, from a timer, so a modal box is answered as the user does.
        // A box that never matches is closed after 20 s, so the test fails rather than waits for ever.
        static List<string> OnForm(Func<Form, bool> match, Action<Form> act)
        {
            // Each call owns its timer, which disposes itself after acting once, so nested calls
            // such as the columns and rows prompts each answer one form.
            var seen = new List<string>();
            var timer = new Timer { Interval = 100 };
            var end = DateTime.Now.AddSeconds(20);
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                // After 20 s without a match every form but MainView is closed, so a modal call
                // that was waiting returns and the test fails on its own checks.
                if (form == null && DateTime.Now > end)
                {
                    timer.Dispose();
                    foreach (var other in Application.OpenForms.Cast<Form>().Where(f => !(f is MainView)).ToList()) other.Close();
                }
                if (form == null) return;
                timer.Dispose();
                // The record joins the title and every nested control's text with '|', so tests
                // can look for a prompt or an option as a '|…|' substring.
                seen.Add(form.Text + "|" + string.Join("|", All(form).Select(c => c.Text)));
                act(form);
            };
            timer.Start();
            return seen;
        }

        /// <summary>
        /// Unlike the helper in the extension tests, this leaves the root out and lists only the
        /// controls it contains.
        /// </summary>
        static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        static void Click(Form form, string button) => All(form).OfType<Button>().First(b => b.Text == button).PerformClick();

        static void ChooseMode(string mode)
        {
            var menu = Field<ContextMenuStrip>(MainView._dockTelemetry, "ChangeModeMenu");
            // Mode items are found by Tag, not by text, and Single throws if a mode is missing or
            // listed twice.
            menu.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == mode).PerformClick();
        }

        // The vehicle is armed by its pilot (the program has no arm command); the stand-in takes it as a command.
        static void PilotArms(bool arm) => MainView.MavConnection.GetInterface().DoCommand(400, arm ? 1 : 0, 0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Arms, switches to TAKEOFF and waits up to 30 s for the altitude to pass the given
        /// height, so callers continue once the vehicle is airborne.
        /// </summary>
        static void TakeOff(float aboveMetres)
        {
            PilotArms(true);
            ChooseMode("TAKEOFF");
            Assert.True(WaitFor(() => State.VehicleAltitude > aboveMetres, 30000));
        }

        // Opens the main window, connects it to a vehicle, runs the job and disconnects before closing, as the user
        // does to close without the "still connected" question.
        static void WithVehicle(Action<MainView> job, Action<MainView> beforeConnecting = null)
        {
            using (var vehicle = new Vehicle())
            {
                var view = OpenMainView();
                try
                {
                    // beforeConnecting runs on the fresh window before any link exists, which is
                    // where tests check what the windows show or refuse offline.
                    beforeConnecting?.Invoke(view);
                    vehicle.Connect(view);
                    job(view);
                }
                finally
                {
                    // Disconnecting first avoids the question on close; if the link is still up
                    // after the wait, OnForm is armed to answer Yes to "Exit GCS?".
                    if (view.IsConnected)
                    {
                        FindItem(view, "BTN_Connect").PerformClick();
                        WaitFor(() => !view.IsConnected);
                    }
                    if (view.IsConnected) OnForm(f => f.Text == "Exit GCS?", f => Click(f, "Yes"));
                    Close(view);
                }
            }
        }

        // Puts back the 3×3 grid in metric units with a cell's first property.
        static void RestoreGrid(string key = null, string property = null)
        {
            // Only the given cell key is reset to its property; rows, columns and units always
            // return to 3, 3 and METRIC, and Save writes them for the next window.
            if (key != null) Settings.Instance[key] = property;
            Settings.Instance["TelemetryViewRows"] = Settings.Instance["TelemetryViewCols"] = "3";
            Settings.Instance["Units"] = "METRIC";
            Settings.Instance.Save();
        }

        [Fact]
        public void TheGridShowsLiveValuesWithUnitsAndFollowsArming()
        {
            WithVehicle(view =>
            {
                // Waits for the battery voltage to arrive, then checks each cell's format: a
                // trailing space where no unit is shown, and the unit after the number otherwise.
                Assert.True(WaitFor(() => Module("TM7").Number.StartsWith("25.")));
                Assert.Matches(@"^\d+\.\d{2} $", Module("TM7").Number);   // battery voltage, 2 decimals
                Assert.Equal("0.0 m/s", Module("TM1").Number);            // ground speed with its unit
                Assert.Equal("Ground speed (m/s)", Module("TM1").Description);
                Assert.Matches(@"^\d+:\d\d $", Module("TM2").Number);     // battery time left, a string
                Assert.Equal("1 ", Module("TM3").Number);                  // next waypoint, an integer

                var armed = MainView._dockTelemetry.isArmed_Label;
                Assert.Equal("DISARMED", armed.Text);
                // Arming clears the distance travelled, so the 50 set here reads 0 once ARMED
                // shows; the label changes colour with each state.
                State.distTraveled = 50;
                PilotArms(true);
                Assert.True(WaitFor(() => armed.Text == "ARMED"));
                Assert.Equal(Color.Green, armed.BackColor);
                Assert.Equal(0, State.distTraveled);
                PilotArms(false);
                Assert.True(WaitFor(() => armed.Text == "DISARMED"));
                Assert.Equal(Color.Red, armed.BackColor);
            }, view =>
            {
                var grid = MainView._dockTelemetry.TelemetryGrid;
                // Before connecting the default grid is 3×3, and TM4, the fourth cell, sits at
                // column 0, row 1, so cells fill row by row.
                Assert.Equal(new[] { 3, 3 }, new[] { grid.ColumnCount, grid.RowCount });
                Assert.Equal(new TableLayoutPanelCellPosition(0, 1), grid.GetPositionFromControl(Module("TM4")));
            });
        }

        [Fact]
        public void ImperialUnitsConvertTheValuesTheyLabel()
        {
            // The units and TM1's property are saved before the window opens, because the start
            // reads them from the settings file.
            Settings.Instance["Units"] = "IMPERIAL";
            Settings.Instance["TM1"] = "VehicleAltitude";
            Settings.Instance.Save();
            try
            {
                WithVehicle(view =>
                {
                    TakeOff(38.5f);   // climbs to 40 m and holds there
                    Assert.True(WaitFor(() => State.VehicleFlightMode == "LOITER", 20000));
                    Pump(1000);
                    // 3.28084 feet per metre; the cell, the horizon's altitude and its target
                    // altitude are each compared to the converted value to the nearest whole foot.
                    double feet = State.VehicleAltitude * 3.28084;
                    Assert.EndsWith(" ft", Module("TM1").Number);
                    Assert.Equal(feet, double.Parse(Module("TM1").Number.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 0);
                    Assert.Equal(feet, Pfd.Altitude, 0);
                    Assert.Equal(State.NavTargetAltitude * 3.28084, Pfd.TargetAltitude, 0);
                    // the hold point's label on the map
                    Assert.True(WaitFor(() => MainView._dockMap.GDMap.guidedoverlay.Markers.Count > 0));
                    // The tooltip shows the feet truncated by the int cast, not rounded, followed
                    // by a space.
                    Assert.Contains("Altitude(ft): " + (int)(State.GuidedPositionRelativeAlt * 3.28084) + " ", MainView._dockMap.GDMap.guidedoverlay.Markers[0].ToolTipText);
                    // a go-to keeps the 80 m radius; a radius typed in feet stays so when the yaw changes
                    var map = MainView._dockMap;
                    // A point 0.001° of latitude north of the vehicle; the go-to counts as done
                    // once the hold point is within 1e-5° of it.
                    double north = State.VehicleLatitude + 0.001;
                    map.GoToLocationAction(new GMap.NET.PointLatLng(north, State.VehicleLongitude), false);
                    Assert.True(WaitFor(() => Math.Abs(State.GuidedPositionLat - north) < 1e-5));
                    Assert.Equal(80, State.GuidedPositionRadius, 1);
                    // 500 typed in feet becomes 500 × 0.3048 = 152.4 m on the vehicle;
                    // TriggerValueChanged applies the value as typing would.
                    map.ITB_ChangeLoiterRadius.Value = "500";
                    map.ITB_ChangeLoiterRadius.TriggerValueChanged();
                    Assert.True(WaitFor(() => Math.Abs(State.GuidedPositionRadius - 152.4) < 0.1));
                    map.ITB_ChangeLoiterYaw.Value = "90";
                    map.ITB_ChangeLoiterYaw.TriggerValueChanged();
                    Assert.True(WaitFor(() => Messages.Any(l => l.EndsWith("Loiter yaw: 90"))));
                    // Sending the yaw must resend the radius as the same 152.4 m; reading 500 as
                    // metres or converting it a second time would change it here.
                    Assert.Equal(152.4, State.GuidedPositionRadius, 1);
                }, view =>
                {
                    Assert.Equal("Altitude (ft)", Module("TM1").Description);
                    Assert.Equal("ft", Pfd.AltitudeUnits);
                });
            }
            finally { RestoreGrid("TM1", "VehicleGroundSpeed"); }
        }

        [Fact]
        public void DoubleClickChoosesWhatACellShowsAndTheChoiceOutlivesARestart()
        {
            var view = OpenMainView();
            try
            {
                Form dialog = null;
                // The select dialog is answered by ticking VehicleAltitude; the dialog is kept so
                // the test can check it was disposed after the choice.
                var seen = OnForm(f => f.Name == "select", f => (dialog = f).Controls.OfType<CheckBox>().Single(c => c.Name == "VehicleAltitude").Checked = true);
                // Double-clicking the value opens the dialog modally, so this call returns only
                // after OnForm has answered it.
                Raise(Module("TM5").Value, "OnDoubleClick", EventArgs.Empty);
                Assert.True(dialog.IsDisposed);
                Assert.StartsWith("Display this|", seen.Single());
                // The record lists the current property and the other choices as check box texts
                // after the title.
                Assert.Contains("|Battery Used (mAh)|", seen.Single());
                Assert.Contains("|Altitude (m)|", seen.Single());
                Assert.Equal("VehicleAltitude", Module("TM5").Tag);
                Assert.Equal("Altitude (m)", Module("TM5").Description);
                Close(view);

                // Reopening the window shows the choice was saved: Tag, description and
                // measurement type all follow the new property.
                view = OpenMainView();
                Assert.Equal("VehicleAltitude", Module("TM5").Tag);
                Assert.Equal("Altitude (m)", Module("TM5").Description);
                Assert.Equal(MeasurementType.Altitude, Module("TM5").MeasurementType);
            }
            finally { Close(view); RestoreGrid("TM5", "VehicleBatteryConsumed"); }
        }

        [Fact]
        public void ChangeColumnRowCountRefusesANonNumberThenResizesTheGrid()
        {
            var view = OpenMainView();
            try
            {
                string error = null;
                // "three" leaves the prompt open with a red error label, then 4 closes it; the
                // rows prompt that follows is answered by a second OnForm armed inside the first.
                OnForm(f => f.Text == "Enter columns count:", f =>
                {
                    var box = f.Controls.OfType<TextBox>().Single();
                    box.Text = "three";
                    Click(f, "Confirm");
                    // If a non-number had closed the prompt, error reads "closed" and the
                    // assertion below fails.
                    error = f.Visible ? f.Controls.Cast<Control>().Single(c => c.ForeColor == Color.Red).Text : "closed";
                    box.Text = "4";
                    Click(f, "Confirm");
                    OnForm(g => g.Text == "Enter rows count:", g => { g.Controls.OfType<TextBox>().Single().Text = "2"; Click(g, "Confirm"); });
                });
                Field<ToolStripMenuItem>(MainView._dockTelemetry, "changeColumnRowCountToolStripMenuItem").PerformClick();
                Assert.Equal("Enter a whole number.", error);
                var grid = MainView._dockTelemetry.TelemetryGrid;
                // 4 columns by 2 rows give 8 cells, and TM4, the fourth cell, moves to column 3 of
                // row 0; both counts are saved.
                Assert.Equal(new[] { 4, 2, 8 }, new[] { grid.ColumnCount, grid.RowCount, grid.Controls.Count });
                Assert.Equal(new TableLayoutPanelCellPosition(3, 0), grid.GetPositionFromControl(Module("TM4")));
                Assert.Equal(new[] { "2", "4" }, new[] { Settings.Instance["TelemetryViewRows"], Settings.Instance["TelemetryViewCols"] });
            }
            finally { Close(view); RestoreGrid(); }
        }

        [Fact]
        public void TheModeMenuSwitchesTheVehicleAndLoiterFirstMovesTheHoldPoint()
        {
            WithVehicle(view =>
            {
                ChooseMode("POSCTL");
                Assert.True(WaitFor(() => State.VehicleFlightMode == "POSCTL"));
                Assert.True(WaitFor(() => Field<Label>(MainView._dockTelemetry, "ModeStatus1").Text == "POSCTL"));
                // The target set here is replaced when LOITER is chosen, after which the hold
                // point's latitude matches the vehicle's to four decimals.
                State.SetTargetGlobalInt(0, 0, 0, 1, 0);
                ChooseMode("LOITER");
                Assert.True(WaitFor(() => State.VehicleFlightMode == "LOITER"));
                Assert.Equal(80, State.GuidedPositionRadius);   // NAV_LOITER_RAD
                Assert.Equal(State.VehicleLatitude, State.GuidedPositionLat, 4);
            }, view =>
            {
                var menu = Field<ContextMenuStrip>(MainView._dockTelemetry, "ChangeModeMenu");
                // Offline, the menu lists every available mode in order, and choosing one is
                // refused with a box instead of being sent.
                Assert.Equal(Common.GetAvailableModes(), menu.Items.Cast<ToolStripItem>().Select(i => (string)i.Tag));
                var refused = OnForm(f => f is DarkMessageBox, f => Click(f, "Ok"));
                ChooseMode("POSCTL");
                Assert.Contains("Please connect to UAV.", refused.Single());
            });
        }

        [Fact]
        public void TheVtolMenuAsksForATransitionAndTheHorizonFollowsTheFlight()
        {
            WithVehicle(view =>
            {
                TakeOff(10);
                // The horizon follows the climb: altitude, vertical speed and LidarAltitude all
                // rise, with 40 m as the takeoff target.
                Assert.True(WaitFor(() => Pfd.Altitude > 12 && Pfd.VerticalSpeed > 1 && Pfd.LidarAltitude > 12, 5000), "climbing");
                Assert.Equal(40, Pfd.TargetAltitude, 0);
                // The status strip shows a running flight time, both GPS satellite counts on
                // green, and the battery as a percentage and volts.
                Assert.NotEqual("00:00:00", StatusCell(3).Text);
                Assert.Equal("Satellites: 16 GPS2: 14", StatusCell(4).Text);
                Assert.Equal(Color.Green, StatusCell(4).BackColor);
                Assert.Matches(@"^\d+ % / 2\d\.\d\d V$", StatusCell(5).Text);

                // The request is logged at once; the VTOL label reads TO AIRPLANE during the
                // transition and AIRPLANE up to 15 s later when it ends.
                Field<ToolStripMenuItem>(MainView._dockTelemetry, "fixedWingToolStripMenuItem").PerformClick();
                Assert.EndsWith("VTOL mode switched to : AIRPLANE", Messages[0]);
                var vtol = Field<Label>(MainView._dockTelemetry, "ModeStatus2");
                Assert.True(WaitFor(() => vtol.Text == "TO AIRPLANE"));
                Assert.True(WaitFor(() => vtol.Text == "AIRPLANE", 15000));
                Assert.True(WaitFor(() => Math.Abs(Pfd.Roll) > 10, 10000));   // the aeroplane circles
                // Heading and home bearing are sampled, then must change as the aeroplane turns,
                // the heading by more than 20°.
                float heading = Pfd.Heading, home = Pfd.HomeBearing;
                Assert.True(Pfd.Airspeed > 10);
                Assert.True(WaitFor(() => Math.Abs(Pfd.Heading - heading) > 20 && Pfd.HomeBearing != home));
            });
        }

        [Fact]
        public void MissionTimeLeftCountsDownWhileArmedOnAMission()
        {
            Settings.Instance["TM9"] = "missionTimeLeft";
            Settings.Instance.Save();   // the start reads the settings file
            // A new Mission replaces the static one, so no waypoints from earlier tests remain.
            MainView.Mission = new Mission();
            try
            {
                WithVehicle(view =>
                {
                    Pump(1000);
                    Assert.True(WaitFor(() => !MainView.Mission.SyncInProgress));   // the download at connect
                    var home = State.VehiclePosition;
                    // The first item sits at home, and three more follow 0.004° of latitude apart
                    // northwards, about 3 × 445 m ≈ 1.3 km of route.
                    MainView.Mission.AddWP(new Locationwp { id = 84, frame = 3, lat = home.Lat, lng = home.Lng, alt = 40 }, true);
                    for (int i = 1; i <= 3; i++)
                        MainView.Mission.AddWP(new Locationwp { id = 16, frame = 3, lat = home.Lat + 0.004 * i, lng = home.Lng, alt = 60 }, true);
                    FindItem(view, "BTN_Upload").PerformClick();
                    // IsDirty clears once the upload has finished.
                    Assert.True(WaitFor(() => !MainView.Mission.IsDirty), "uploaded");
                    PilotArms(true);
                    ChooseMode("MISSION");
                    Assert.True(WaitFor(() => State.VehicleGroundSpeed > 15, 40000), "flying");
                    Assert.True(WaitFor(() => State.missionTimeLeft > 0, 5000), "estimated");
                    int first = State.missionTimeLeft;
                    // The upper bound is 1500 / 15 + 10 = 110 s: the route time at the lowest
                    // accepted speed, plus 10 s of margin.
                    Assert.InRange(first, 1, 1500 / 15 + 10);   // under 1.5 km of route left at over 15 m/s
                    Assert.True(WaitFor(() => State.missionTimeLeft < first - 1), "counts down");
                    // The cell shows the integer with a trailing space and no unit, and matches
                    // the state once the display has caught up.
                    Assert.True(WaitFor(() => Module("TM9").Number == State.missionTimeLeft + " "), "shown");
                });
            }
            finally { RestoreGrid("TM9", "VehicleAirSpeed"); }
        }

        [Fact]
        public void TheBatteryMenuListsTheShippedPacksSetsTheCapacityAndOffersTheReboot()
        {
            WithVehicle(view =>
            {
                // A right-button click raised on the battery value opens the pack menu.
                Raise(Field<Label>(MainView._dockAHRS, "BatteryValue"), "OnClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                var menu = Field<ContextMenuStrip>(MainView._dockAHRS, "BatteryTypeMenu");
                var items = menu.Items.Cast<ToolStripMenuItem>().ToList();
                Assert.Equal(new[] { "GD 5 Ah", "GD 16 Ah", "GD 22 Ah", "Other value" }, items.Select(i => i.Text));
                Assert.Equal(new[] { false, true, false, false }, items.Select(i => i.Checked));   // the vehicle has 16000 mAh
                menu.Close();

                // Choosing the 22 Ah pack asks for a reboot; answering Yes sets BAT_CAPACITY to
                // 22000, and the reboot shows up as lost telemetry.
                var asked = OnForm(f => f.Text == "Battery Capacity", f => Click(f, "Yes"));
                items[2].PerformClick();
                Assert.StartsWith("Battery Capacity|Battery capacity is changed, reboot vehicle now?|", asked.Single());
                Assert.Equal(22000, MainView.MavConnection.ParamList["BAT_CAPACITY"].GetValue());
                Assert.True(WaitFor(() => Messages.Any(l => l.EndsWith("TELEMETRY LOST."))));   // the vehicle reboots
                Assert.Contains(Messages, l => l.EndsWith("Aircraft battery capacity: 22000 mAh"));
            });
        }

        [Fact]
        public void MessagesComeOnTopWithTheirTimeAndColourAndClearEmptiesTheBox()
        {
            WithVehicle(view =>
            {
                Assert.True(WaitFor(() => Messages.Any(l => l.Contains("Aircraft battery cells"))));
                Pump(1500);   // the stored messages fill the box once; nothing rebuilds it after this
                PilotArms(true);
                Assert.True(WaitFor(() => Messages[0].EndsWith("Armed by external command")));
                MessageColorManager.AddMessage("TELEMETRY LOST.", "GCS", "Critical", "DockMessages", false);
                MessageColorManager.AddMessage("WAYPOINT ID IS NOT 1.", "GCS", "Warning", "DockMessages", false);
                Pump(1500);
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
                Pump(1500);
                // After Clear the one new message is the only non-empty line; Lines may also hold
                // an empty trailing entry, hence the filter.
                Assert.Single(Messages.Where(l => l.Length > 0));
            });
        }

        [Fact]
        public void DisconnectResetsTheWindows()
        {
            WithVehicle(view =>
            {
                TakeOff(5);
                FindItem(view, "BTN_Connect").PerformClick();
                Assert.True(WaitFor(() => !view.IsConnected));
                Pump(1000);   // longer than a pass of the update loops
                // After the disconnect every cell reads 0.00, the labels return to DISARMED,
                // MANUAL and COPTER, and the horizon's altitude, airspeed and roll read zero even
                // though the vehicle was flying.
                Assert.All(MainView._dockTelemetry.TelemetryGrid.Controls.Cast<TelemetryModule>(), m => Assert.Equal("0.00", m.Number));
                Assert.Equal(new[] { "DISARMED", "MANUAL", "COPTER" }, new[] { "isArmed_Label", "ModeStatus1", "ModeStatus2" }.Select(n => Field<Label>(MainView._dockTelemetry, n).Text));
                Assert.Equal(new float[] { 0, 0, 0 }, new[] { Pfd.Altitude, Pfd.Airspeed, Pfd.Roll });
            });
        }

        // Rules the windows rest on.

        [Fact]
        public void ThresholdsColourTheValueInTheConfiguredColours()
        {
            string file = Path.Combine(UserData, "TelemetryModulesConfig.json");
            // The user file sets only BelowMin; the other colours keep their defaults, as the
            // orange check below shows.
            File.WriteAllText(file, "{ \"Colors\": { \"BelowMin\": \"#0000FF\" } }");
            var view = OpenMainView();
            try
            {
                // Modules built outside the grid still take their description and thresholds from
                // the property name.
                var battery = new TelemetryModule("VehicleBatteryRemaining");   // below 20 % is low
                var temperature = new TelemetryModule("PDBTemperature");        // above 75 °C is hot
                Assert.Equal("Battery Remaining (%)", battery.Description);
                Assert.Equal("PDB Temperature (°C)", temperature.Description);
                // 15 is below the 20 % limit and takes the configured blue; 20 is not below it and
                // stays Gainsboro, and a number that does not parse also keeps the plain colour.
                battery.Number = "15 ";
                Assert.Equal(Color.Blue.ToArgb(), battery.Value.ForeColor.ToArgb());   // from the user's file
                battery.Number = "20 ";
                Assert.Equal(Color.Gainsboro.ToArgb(), battery.Value.ForeColor.ToArgb());
                temperature.Number = "75.5 °C";
                Assert.Equal(Color.Orange.ToArgb(), temperature.Value.ForeColor.ToArgb());
                temperature.Number = "unknown °C";
                Assert.Equal(Color.Gainsboro.ToArgb(), temperature.Value.ForeColor.ToArgb());
            }
            finally
            {
                Close(view);
                // Copying the shipped file over the user's removes the blue BelowMin before later
                // tests.
                File.Copy(Path.Combine(Settings.GetRunningDirectory(), "TelemetryModulesConfig.json"), file, true);
                Close(OpenMainView());   // merges the shipped colours back
            }
        }

        [Fact]
        public void TheBatteryCellTurnsOrangeAtTheLowAndRedAtTheCriticalThreshold()
        {
            WithVehicle(view =>
            {
                var link = MainView.MavConnection;
                // 99 % at the start is above every threshold, so the cell keeps the normal
                // background.
                Assert.True(WaitFor(() => StatusCell(5).Text.StartsWith("99 %")));
                Assert.Equal(DarkUI.Config.Colors.LightBackground, StatusCell(5).BackColor);
                Assert.True(link.SetParam("BAT_LOW_THR", 0.99));      // 99 % is at the low threshold
                Assert.True(WaitFor(() => StatusCell(5).BackColor == Color.DarkOrange));
                Assert.Equal(Color.DarkOrange, StatusCell(2).BackColor);
                Assert.True(link.SetParam("BAT1_N_CELLS", 9));         // 9 × 3.1 V is above the pack's 25 V
                Assert.True(WaitFor(() => StatusCell(5).BackColor == Color.Red));
                // Back at 6 cells the voltage check passes, leaving only the 99 % low threshold,
                // so the cell returns to orange.
                Assert.True(link.SetParam("BAT1_N_CELLS", 6));
                Assert.True(WaitFor(() => StatusCell(5).BackColor == Color.DarkOrange));
                Assert.True(link.SetParam("BAT_CRIT_THR", 0.995));    // rounds to 100 %
                Assert.True(WaitFor(() => StatusCell(5).BackColor == Color.Red));
            });
        }

        [Fact]
        public void MessagesSkipARepeatOfTheTopLineAndAreCutTo900LinesPast1000()
        {
            WithVehicle(view =>
            {
                Pump(1500);
                // Clearing after the stored messages have filled the box means only the lines
                // added here are counted.
                MainView._dockMessages.MessagesBox.Clear();
                MessageColorManager.AddMessage("same", "GCS", "", "DockMessages", false);
                // A repeat of the top line is dropped, leaving one "same" line.
                MessageColorManager.AddMessage("same", "GCS", "", "DockMessages", false);
                Assert.Equal(1, Messages.Count(l => l.EndsWith("] same")));
                for (int i = 1; i <= 998; i++)
                    MessageColorManager.AddMessage("line " + i, "GCS", i == 500 ? "Warning" : "", "DockMessages", false);
                Assert.Equal(1000, Messages.Length);   // the last line is empty
                MessageColorManager.AddMessage("line 999", "GCS", "", "DockMessages", false);
                Assert.Equal(900, Messages.Length);
                Assert.EndsWith("] line 999", Messages[0]);
                Assert.EndsWith("] line 100", Messages[899]);
                var box = MainView._dockMessages.MessagesBox;
                box.Select(box.GetFirstCharIndexFromLine(Array.FindIndex(Messages, l => l.EndsWith("] line 500"))) + 12, 3);
                Assert.Equal(Color.Orange, box.SelectionColor);   // the kept lines keep their colours
            });
        }
    }
}
