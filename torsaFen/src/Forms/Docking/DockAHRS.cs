/*
 * Shows a flight display and a three-column status strip (flight time, GPS, battery) in a docked
 * window, fed from the MAVLink connection's current state. A connection starts a background loop
 * that about every 40 ms runs a delegate on the UI thread, which copies attitude, speeds,
 * altitudes, control-surface deflections and home bearing into the display and then refreshes the
 * status texts and colours. A disconnection clears the loop's run flag and zeroes the display.
 * Battery colours compare the remaining percentage with thresholds taken from vehicle parameters,
 * and GPS colours use fixed satellite-count bands. Right-clicking the battery cells while disarmed
 * opens a menu, built from CSV file names, that writes BAT_CAPACITY and offers a reboot.
 */
using DarkUI.Forms;
using torsaFen.Forms.Dialogs;
using torsaFen.GDMavlink;
using GMap.NET;
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Localization;
using Translate;
using Utilities;
using torsaFen.IxvaRex;

namespace torsaFen.Forms.Docking
{
    public partial class DockAHRS : DarkUI.Docking.DarkToolWindow
    {
        //########################################## GCS Docking #################################################
        // Thread
        private Thread UI_UpdateThread;

        /// <summary>
        /// Garmin style Flight Director
        /// </summary>
        internal CustomControls.AHRS_Garmin PFD;
        /// <summary>
        /// Run flag for the update loop: RunThread sets it, while StopThread and any exception
        /// thrown by a loop pass clear it. The loop checks it at the top of every pass.
        /// </summary>
        public bool UI_UpdateThreadRun = false;

        /// <summary>
        /// While the window has no parent, the loop does no work and sleeps one second per pass.
        /// </summary>
        private bool IsOnDock => this.Parent != null;

        private TableLayoutPanel StatusGrid;

        /// <summary>
        /// Value labels for row 1. The constructor adds them after the three heading labels, so
        /// they sit at StatusGrid.Controls[3..5], which the colour helpers depend on.
        /// </summary>
        private readonly Label FlightTimeValue = new Label() { Text = "00:00:00", AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter },
            GPSValue = new Label() { Text = "Satellites: 0", AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter },
            BatteryValue = new Label() { Text = "0 %", AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        /// <summary>
        /// Static, so every instance shares it. updateStatusGridColors overwrites its text from
        /// MAVConnection.GPSstatus and then compares that text with "GPS OFF" and "NO GPS".
        /// </summary>
        public static readonly Label GPSstatus = new Label() { Text = "GPS STATUS", AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        private readonly DarkUI.Controls.DarkContextMenu BatteryTypeMenu = new DarkUI.Controls.DarkContextMenu();

        private readonly LanguageProvider L = new LanguageProvider(typeof(DockAHRS));

        /// <summary>
        /// Maps each menu label to a capacity in mAh parsed from a file name. It is cleared and
        /// rebuilt every time the battery menu opens.
        /// </summary>
        private Dictionary<string, float> BatterySet = new Dictionary<string, float>();

        private System.ComponentModel.IContainer components = null;

        public DockAHRS()
        {
            // Must run first, because it creates PFD and StatusGrid, which every following line
            // uses.
            InitializeComponent();

            //set measurement units
            PFD.AirspeedUnits = MainView.UnitsConverter.GetSpeedUnits;
            PFD.AltitudeUnits = MainView.UnitsConverter.GetAltitudeUnits;

            Font statusFont = new Font("Calibri", 9f, FontStyle.Bold);
            Font valuFont = new Font("Calibri", 9f, FontStyle.Bold);

            FlightTimeValue.Font = valuFont;
            GPSValue.Font = valuFont;
            GPSstatus.Font = statusFont;
            BatteryValue.Font = valuFont;

            // The order of these Add calls fixes the child indexes: headings are 0–2 and values
            // are 3–5.
            StatusGrid.Controls.Add(new Label() { Text = L.GetResourceValue("FLIGHT TIME"), AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = statusFont }, 0, 0);
            StatusGrid.Controls.Add(GPSstatus, 1, 0);
            StatusGrid.Controls.Add(new Label() { Text = L.GetResourceValue("BATTERY"), AutoSize = true, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = statusFont }, 2, 0);

            StatusGrid.Controls.Add(FlightTimeValue, 0, 1);
            StatusGrid.Controls.Add(GPSValue, 1, 1);
            StatusGrid.Controls.Add(BatteryValue, 2, 1);

            BatteryValue.Click += (sender, e) => ActivateBatteryMenu(e as MouseEventArgs);
            // Controls[2] is the BATTERY heading, so a click on either the heading or its value
            // can open the menu.
            StatusGrid.Controls[2].Click += (sender, e) => ActivateBatteryMenu(e as MouseEventArgs);

            // Replaces the designer's mixed column styles (two percent columns and one 107 px
            // absolute column) with three percent columns.
            UpdateStatusGrid(3);

            MainView.ColorModeSwitched += (sender, e) =>
            {
                // updateStatusGridColors dereferences the connection, so recolouring after a theme
                // switch happens only when a connection object exists.
                if (MainView.MavConnection != null)
                    updateStatusGridColors(MainView.MavConnection.CurrentState);
            };
            // The loop's lifetime follows the connection: Connected starts it and Disconnected
            // stops it.
            HookEvents();
        }

        private void HookEvents()
        {
            MainView.Connected += (cs, ce) =>
            {
                RunThread();
            };
            MainView.Disconnected += (cs, ce) =>
            {
                StopThread();
            };
        }

        /// <summary>
        /// Warning level as a percentage, compared with VehicleBatteryRemaining. BAT_LOW_THR is
        /// scaled by 100 and rounded, so 0.15 becomes 15. If the parameter is missing or anything
        /// throws (for example, no connection), the default of 35 is kept. The value is re-read
        /// from the parameter list on every call.
        /// </summary>
        private ushort batWarningTreshold
        {
            get
            {
                ushort _out = 35;
                try
                {
                    if (MainView.MavConnection.ParamList["BAT_LOW_THR"] != null)
                        _out = (ushort)Math.Round(MainView.MavConnection.ParamList["BAT_LOW_THR"].GetValue() * 100.0);
                }
                catch { }

                return _out;
            }
        }

        /// <summary>
        /// Critical level as a percentage: BAT_CRIT_THR is scaled like the warning value, with a
        /// default of 10. A pack voltage at or below 3.1 V per cell then overrides it to 100, so
        /// any remaining percentage counts as critical. For example, 4 cells gives a 12.4 V limit,
        /// and a reading of 12.3 V forces 100.
        /// </summary>
        private ushort batCriticalTreshold
        {
            get
            {
                ushort _out = 10;
                try
                {
                    if (MainView.MavConnection.ParamList["BAT_CRIT_THR"] != null)
                        _out = (ushort)Math.Round(MainView.MavConnection.ParamList["BAT_CRIT_THR"].GetValue() * 100.0);
                }
                catch { }

                //assume 3.1 V as a litium ion cell lower limit
                try
                {
                    int cell_count = -1;
                    if (MainView.MavConnection.ParamList["BAT_N_CELLS"] != null)
                    {
                        cell_count = (int)Math.Round(MainView.MavConnection.ParamList["BAT_N_CELLS"].GetValue());
                    }

                    // When both parameters exist, BAT1_N_CELLS wins because it is read second. A
                    // cell count of zero or less skips the voltage check.
                    if (MainView.MavConnection.ParamList["BAT1_N_CELLS"] != null)
                    {
                        cell_count = (int)Math.Round(MainView.MavConnection.ParamList["BAT1_N_CELLS"].GetValue());
                    }

                    if (cell_count > 0)
                    {
                        if (MainView.MavConnection.CurrentState.VehicleBateryVoltage <= (cell_count*3.1))
                        {
                            _out = 100;
                        }
                    }
                }
                catch
                {
                }

                return _out;
            }
        }

        private void ActivateBatteryMenu(MouseEventArgs e)
        {
            // Capacity cannot be changed without a connection or while the vehicle is armed.
            if (MainView.MavConnection == null || MainView.MavConnection.CurrentState.IsVehicleArmed) return;

            if (e.Button == MouseButtons.Right)
            {
                // The menu is rebuilt on each right-click, so it reflects the current files and
                // the value just fetched from the vehicle.
                InitBatteryMenu();

                BatteryTypeMenu.Show(BatteryValue, new Point(0, BatteryValue.Height));
            }
        }

        /// <summary>
        /// Looks for a batt_data folder in the user plugins directory and falls back to the running
        /// directory. If neither exists, the set stays empty and the menu offers only "Other
        /// value".
        /// </summary>
        private void InitBatterySet()
        {
            BatterySet.Clear();

            string folderPath = Path.Combine(Utilities.Settings.GetUserPluginsDirectory(), "batt_data");
            if (!Directory.Exists(folderPath)) folderPath = Path.Combine(Utilities.Settings.GetRunningDirectory(), "batt_data"); // the files shipped with the program
            if (Directory.Exists(folderPath))
            {
                // Only .csv or .CSV files are used, sorted by full path. Among files with the same
                // capacity, only the first in this order is added.
                IEnumerable<string> files = Directory.GetFiles(folderPath, "*.*")
                    .Where(s => s.EndsWith(".csv") || s.EndsWith(".CSV"))
                    .OrderBy(f => f);

                foreach (var file in files)
                {
                    // Keeps only the text after the last backslash.
                    string fileName = file.Remove(0, file.LastIndexOf('\\') + Path.DirectorySeparatorChar.ToString().Length);
                    // The split keeps its captured groups. For "batt_4S5000.csv" it yields "",
                    // "batt_4S", "5000", ".csv" and "", so the first part that parses is 5000,
                    // which gives the label "GD 5 Ah".
                    string[] nameParts = System.Text.RegularExpressions.Regex.Split(fileName, @"(batt_{1}[0-9]+S{1})([0-9]+)(.[a-zA-Z]+)", System.Text.RegularExpressions.RegexOptions.Singleline);
                    foreach (var part in nameParts)
                    {
                        float cap;
                        if (float.TryParse(part, out cap))
                        {
                            if (!BatterySet.ContainsValue(cap))
                            {
                                BatterySet.Add(String.Format("GD {0} Ah", cap * 0.001f), cap);
                            }

                            // Stops at the first numeric part, whether or not it was a duplicate.
                            break;
                        }
                    }
                }
            }
        }

        private void UncheckAllBatteries()
        {
            // The cast holds because InitBatteryMenu adds only ToolStripMenuItem entries.
            foreach (var item in BatteryTypeMenu.Items)
            {
                (item as ToolStripMenuItem).Checked = false;
            }
        }

        /// <summary>
        /// The armed state is checked again here because the vehicle may have armed since the menu
        /// opened. Parameter 1 = 1 in MAV_CMD_PREFLIGHT_REBOOT_SHUTDOWN requests an autopilot
        /// reboot.
        /// </summary>
        private void ShowRebootConfirmationDialog()
        {
            ConfirmationDialog dialog = new ConfirmationDialog(L.GetResourceValue("Battery Capacity"),
                     L.GetResourceValue("Battery capacity is changed, reboot vehicle now?"), "", "");

            if (dialog.Result == DialogResult.Yes)
            {
                if (MainView.MavConnection.CurrentState.IsVehicleArmed)
                {
                    DarkMessageBox.ShowWarning(L.GetResourceValue("Vehicle is armed. Unable reboot vehicle."),
                        L.GetResourceValue("Battery settings"), DarkUI.Forms.DarkDialogButton.Ok);
                }
                else
                {
                    MainView.MavConnection.DoCommand(MavCmd.PREFLIGHT_REBOOT_SHUTDOWN, 1, 0, 0, 0, 0, 0, 0, 10);
                }
            }
        }

        private void InitBatteryMenu()
        {
            InitBatterySet();
            BatteryTypeMenu.Items.Clear();

            try
            {
                // Refreshes BAT_CAPACITY before the check marks are set. A failure is only logged
                // and the menu is still built.
                MainView.MavConnection.GetParam("BAT_CAPACITY", 5, 1500);
            }
            catch (Exception e)
            {
                MainView.log.Info("DockAHRS: Initbattery menu failed BAT_CAPACITY", e);
            }

            bool listedBatteryInUse = false;
            foreach (var entry in BatterySet)
            {
                var menuItem = new ToolStripMenuItem(entry.Key);
                try
                {
                    // Exact float equality: a vehicle value of 5000 checks the entry parsed from
                    // "…5000…". If no entry matches, "Other value" is checked instead.
                    if (MainView.MavConnection.ParamList["BAT_CAPACITY"].GetValue() == entry.Value)
                    {
                        listedBatteryInUse = true;
                        menuItem.Checked = true;
                    }
                    else
                        menuItem.Checked = false;
                }
                catch (Exception e)
                {
                    MainView.log.Info("DockAHRS: Initbattery menu failed set BAT_CAPACITY", e);
                }

                BatteryTypeMenu.Items.Add(menuItem);

                menuItem.Click += (sender, e) =>
                {
                    // Gives radio-button behaviour. The check mark moves even if the parameter
                    // write then fails.
                    UncheckAllBatteries();
                    ToolStripMenuItem clickedItem = sender as ToolStripMenuItem;
                    clickedItem.Checked = true;

                    if (MainView.MavConnection != null)
                    {
                        try
                        {
                            // The item text is the dictionary key, so the capacity is looked up
                            // from the label the user clicked.
                            float capacity = BatterySet[clickedItem.Text];
                            if ( MainView.MavConnection.SetParam("BAT_CAPACITY", capacity))
                            {
                                MessageColorManager.AddMessage(String.Format("Aircraft battery capacity: {0} mAh", capacity), "GCS", "", "DockMessages", false);
                                ShowRebootConfirmationDialog();
                            }
                            else
                            {
                                DarkMessageBox.ShowError(L.GetResourceValue("Unable to change battery capacity parameter. Please retry."),
                                    L.GetResourceValue("Battery settings"), DarkUI.Forms.DarkDialogButton.OkCancel);
                                MessageColorManager.AddMessage("Unable to change aircraft battery capacity.", "GCS", "", "DockMessages", false);
                            }
                            
                        }
                        catch (Exception excp)
                        {
                            MainView.log.Warning("DockAHRS: Unable to change battery capacity", excp);
                        }
                    }
                };
            }

            var otherBattery = new ToolStripMenuItem(L.GetResourceValue("Other value"));
            if (!listedBatteryInUse)
                otherBattery.Checked = true;

            otherBattery.Click += (sender, e) =>
            {
                // Offers 10000 as the default, with no practical bounds on the value.
                ValueInputDialog dialog = new ValueInputDialog(L.GetResourceValue("Enter own battery capacity (mAh):"), "10000",
                    float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");

                if (dialog.Result == DialogResult.OK)
                {
                    try
                    {
                        // Parsed with the invariant culture. A parse failure and a rejected
                        // SetParam both end in the catch, which shows the error, posts a message
                        // and logs it.
                        float capacity = float.Parse(dialog.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
                        if (!MainView.MavConnection.SetParam("BAT_CAPACITY", capacity))
                            throw new Exception();

                        MessageColorManager.AddMessage(String.Format("Aircraft battery capacity: {0}mAh", capacity), "GCS", "", "DockMessages", false);
                        ShowRebootConfirmationDialog();
                    }
                    catch (Exception excp)
                    {
                        DarkMessageBox.ShowError(L.GetResourceValue("Unable to change battery capacity parameter. Please retry."),
                            L.GetResourceValue("Battery settings"), DarkUI.Forms.DarkDialogButton.OkCancel);
                        MessageColorManager.AddMessage("Unable to change aircraft battery capacity.", "GCS", "", "DockMessages", false);
                        MainView.log.Error("DockAHRS: Unable to change aircraft battery capacity.", excp);
                    }
                }
            };

            BatteryTypeMenu.Items.Add(otherBattery);
        }
        private void RunThread()
        {
            // Prevents a second loop while one is flagged as running.
            if (UI_UpdateThreadRun) return;
            // start high speed update thread
            UI_UpdateThread = new Thread(mainloop)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "AHRS Thread"
            };
            // The flag is set before Start, so the new loop's condition holds on its first check.
            UI_UpdateThreadRun = true;
            // start update thread
            UI_UpdateThread.Start();
        }

        private void StopThread()
        {
            // The loop exits at its next check. ResetState zeroes the display at once instead of
            // waiting for that.
            UI_UpdateThreadRun = false;
            ResetState();
        }

        /// <summary>
        /// Main update loop; it ends when stopped, or when a reconnect started another one.
        /// </summary>
        private void mainloop()
        {
            // The thread comparison lets an old loop end by itself when a reconnect has already
            // put a new thread in UI_UpdateThread.
            while (UI_UpdateThreadRun && UI_UpdateThread == Thread.CurrentThread)
            {
                if (!IsOnDock)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                if (this.IsDisposed)
                {
                    break; //end thread
                }

                try
                {
                    // Invoke waits for the UI thread. Any exception escaping the delegate, such as
                    // a null connection or a disposed handle, reaches the outer catch, which
                    // clears the run flag and ends the loop.
                    Invoke((MethodInvoker)(() =>
                    {
                        // NaN readings are skipped, so the display keeps its last valid roll,
                        // pitch or heading.
                        if(!float.IsNaN(MainView.MavConnection.CurrentState.VehicleRoll))
                            PFD.Roll = MainView.MavConnection.CurrentState.VehicleRoll;
                        if (!float.IsNaN(MainView.MavConnection.CurrentState.VehiclePitch))
                            PFD.Pitch = MainView.MavConnection.CurrentState.VehiclePitch;

                        // A single subtraction brings a yaw just over 360 back into range (370
                        // becomes 10), and Math.Abs makes a negative yaw positive.
                        float yaw = MainView.MavConnection.CurrentState.VehicleYaw;
                        if (!float.IsNaN(yaw))
                        {
                            // fixup sim issues
                            if (yaw > 360)
                                yaw -= 360;

                            PFD.Heading = Math.Abs(yaw);
                        }
                        PFD.Airspeed = (float)MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAirSpeed);
                        PFD.TargetAirspeed = (float)MainView.UnitsConverter.SpeedToDisplayUnits(MainView.MavConnection.CurrentState.NavTargetAirspeed);
                        PFD.Altitude = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.VehicleAltitude);
                        PFD.TargetAltitude = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.NavTargetAltitude);
                        // Climb rate is passed through unconverted, unlike the speeds and
                        // altitudes around it.
                        PFD.VerticalSpeed = MainView.MavConnection.CurrentState.climbrate;
                        PFD.LidarAltitude = (float)MainView.UnitsConverter.AltitudeToDisplayUnits(MainView.MavConnection.CurrentState.dist_sensor);           

                        try
                        {
                            int rollIndex = 0;
                            // Controls[0] is taken as the roll command and mapped from the
                            // -0.1..0.1 range onto -7..7. The two ailerons get opposite signs. If
                            // anything fails, such as missing actuator data, both are set to zero.
                            float rollControl = MainView.MavConnection.CurrentState.ActuatorControlTargetFW.Controls[rollIndex];
                            double val = (MathHelper.map(rollControl, -0.1, 0.1, -7, 7));

                            int aileron = (int)(Math.Round(val));

                            PFD.AileronLeft = -aileron;
                            PFD.AileronRight = aileron;
                        }
                        catch
                        {
                            PFD.AileronLeft = 0;
                            PFD.AileronRight = 0;
                        }

                        try
                        {
                            int pitchIndex = 1;
                            // Controls[1] is taken as the pitch command, and both tail surfaces
                            // get the same negated value.
                            float pitchControl = MainView.MavConnection.CurrentState.ActuatorControlTargetFW.Controls[pitchIndex];
                            double val = (MathHelper.map(pitchControl, -0.1, 0.1, -7, 7));

                            int pitch = (int)(Math.Round(val));

                            PFD.VtailLeft = -pitch;
                            PFD.VtailRight = -pitch;
                        }
                        catch
                        {
                            PFD.VtailLeft = 0;
                            PFD.VtailRight = 0;
                        }

                        try
                        {
                            // Any failure in the bearing calculation shows a bearing of 0.
                            PFD.HomeBearing = CalculateHomeBearing();
                        }
                        catch
                        {
                            PFD.HomeBearing = 0;
                        }

                        // Display values are assigned every pass, but repainting and the status
                        // texts are updated only while the window is visible.
                        if (this.Visible)
                        {
                            PFD.Invalidate();
                            // update all text and information here

                            FlightTimeValue.Text = MainView.MavConnection.CurrentState.timeInAirHMS;

                            // Text such as "Satellites: 14", with " GPS2: n" appended only when
                            // the second receiver's data is valid.
                            GPSValue.Text = "Satellites: " + MainView.MavConnection.CurrentState.VehicleGPS_Count;

                            // when having multiple GPS devices validate that gps2 is an actual device
                            if (MainView.MavConnection.CurrentState.Gps2Raw.IsValid)
                                GPSValue.Text += " GPS2: " + MainView.MavConnection.CurrentState.VehicleGPS2_Count;

                            updateStatusGridColors(MainView.MavConnection.CurrentState);
                        }
                    }));
                }
                catch { UI_UpdateThreadRun = false; }

                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Runs on the UI thread, either from the loop or from the theme-switch handler. The
        /// critical level is tested first so red wins: with thresholds of 10 and 35, a remaining
        /// value of 8 shows red, 20 shows orange and 50 shows the normal background.
        /// </summary>
        private void updateStatusGridColors(MAVCurrentState cs)
        {
            if (MainView.MavConnection.IsConnected)
            {
                setTimeHighlightColor(DarkUI.Config.Colors.LightBackground);

                if (cs.VehicleBatteryRemaining <= batCriticalTreshold)
                    setBatteryHighlightColor(Color.Red);
                else if (cs.VehicleBatteryRemaining <= batWarningTreshold)
                    setBatteryHighlightColor(Color.DarkOrange);
                else
                    setBatteryHighlightColor(DarkUI.Config.Colors.LightBackground);

                // The GPS heading mirrors the shared MAVConnection.GPSstatus text, and the main
                // window's GPS button image and tooltip follow the forced-off flag.
                GPSstatus.Text = MAVConnection.GPSstatus;
                if (MAVConnection.isGpsOffForced)
                {
                    MainView.GetInstance().BTN_TurnGPS_On_Off.Image = Properties.Resources.gps_off;
                    MainView.GetInstance().BTN_TurnGPS_On_Off.ToolTipText = "Turn GPS On";
                }
                else
                {
                    MainView.GetInstance().BTN_TurnGPS_On_Off.Image = Properties.Resources.gps_on;
                    MainView.GetInstance().BTN_TurnGPS_On_Off.ToolTipText = "Turn GPS Off\n\n Works only if:\nCBRK_VELPOSERR = 201607\nMAV_USEHILGPS = 1\nNAV_GPSF_LT = 0\nEKF2_NOAID_TOUT >= 20000000";
                }

                // Satellite bands: a text status of GPS OFF or NO GPS shows red; otherwise 5 or
                // fewer is red, 6–11 orange and 12 or more green.
                if (GPSstatus.Text == "GPS OFF" || GPSstatus.Text == "NO GPS")
                {
                    setSateliteHighlightColor(Color.Red);
                }
                else if (cs.VehicleGPS_Count < 12 && cs.VehicleGPS_Count > 5)
                    setSateliteHighlightColor(Color.DarkOrange);
                else if (cs.VehicleGPS_Count <= 5)
                    setSateliteHighlightColor(Color.Red);
                else if (cs.VehicleGPS_Count >= 12)
                    setSateliteHighlightColor(Color.Green);
                else
                    setSateliteHighlightColor(DarkUI.Config.Colors.LightBackground);
            }
            else
            {
                // When disconnected, the shared status text is reset to its placeholder and all
                // three columns return to the normal background.
                MAVConnection.GPSstatus = "GPS STATUS";

                GPSstatus.Text = MAVConnection.GPSstatus;
                setTimeHighlightColor(DarkUI.Config.Colors.LightBackground);
                setSateliteHighlightColor(DarkUI.Config.Colors.LightBackground);
                setBatteryHighlightColor(DarkUI.Config.Colors.LightBackground);
            }

            // The battery text is posted asynchronously, and only once a window handle exists,
            // giving for example "76 % / 12.34 V".
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() =>
                {
                    BatteryValue.Text = String.Format("{0} % / {1} V", 
                        MainView.MavConnection.CurrentState.VehicleBatteryRemaining,
                        MainView.MavConnection.CurrentState.VehicleBateryVoltage.ToString("0.00"));
                }));
        }

        private float CalculateHomeBearing()
        {
            // calc current heading to home
            PointLatLngAlt vehiclePosition = MainView.MavConnection.CurrentState.VehiclePosition;
            // Bearing from the current vehicle position to the home position. The caller catches
            // failures and shows 0.
            return (float)vehiclePosition.GetBearing(MainView.MavConnection.CurrentState.VehicleHomeLatLon);
        }

        #region Helpers
        /// <summary>
        /// Utility methods to colorize the status items quickly
        /// </summary>
        /// <param name="color"></param>
        private void setTimeHighlightColor(Color color)
        {
            // Each helper colours one column: the heading at index n and its value at n + 3.
            StatusGrid.Controls[0].BackColor = color;
            StatusGrid.Controls[3].BackColor = color;
        }

        /// <summary>
        /// Utility methods to colorize the status items quickly
        /// </summary>
        /// <param name="color"></param>
        private void setSateliteHighlightColor(Color color)
        {
            StatusGrid.Controls[1].BackColor = color;
            StatusGrid.Controls[4].BackColor = color;
        }

        /// <summary>
        /// Utility methods to colorize the status items quickly
        /// </summary>
        /// <param name="color"></param>
        private void setBatteryHighlightColor(Color color)
        {
            StatusGrid.Controls[2].BackColor = color;
            StatusGrid.Controls[5].BackColor = color;
        }

        #endregion

        #region Layout

        private void DockAhrs_Resize(object sender, EventArgs e)
        {
            // Each resize reapplies three equal percent columns.
            UpdateStatusGrid(3);
        }

        /// <summary>
        /// Grid has a fixed set of ColumnStyle, recalculating when contents change
        /// </summary>
        /// <param name="colCount"></param>
        private void UpdateStatusGrid(int colCount)
        {
            StatusGrid.ColumnCount = colCount;

            // fix autosize view
            // Recalculate all column styles.
            float colWidth = 100 / StatusGrid.ColumnCount;
            for (int index = 0; index < StatusGrid.ColumnCount; index++)
            {
                // Test if columnStyles needs creating.
                if (StatusGrid.ColumnStyles.Count <= index)
                    StatusGrid.ColumnStyles.Add(new ColumnStyle());
                // Set the column widths
                StatusGrid.ColumnStyles[index].SizeType = SizeType.Percent;
                StatusGrid.ColumnStyles[index].Width = colWidth;
            }
        }

        public void ResetState()
        {
            // Clears only attitude, heading, airspeed, altitude and home bearing. The targets,
            // vertical speed, lidar altitude and surface deflections keep their last values.
            PFD.Roll = 0f;
            PFD.Pitch = 0f;
            PFD.Heading = 0f;
            PFD.Airspeed = 0f;
            PFD.Altitude = 0f;
            PFD.HomeBearing = 0f;
            PFD.Invalidate();
        }
        #endregion

        protected override void Dispose(Boolean disposing)
        {
            // Disposes the designer container before the base window's own cleanup.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the display and the status grid. Because PFD is added before StatusGrid, the
        /// grid's index puts it first in WinForms docking order: it takes the top strip and PFD
        /// fills the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PFD = new torsaFen.Forms.CustomControls.AHRS_Garmin();
            this.StatusGrid = new System.Windows.Forms.TableLayoutPanel();
            this.StatusGrid.SuspendLayout();
            this.SuspendLayout();

            this.PFD.BackColor = System.Drawing.Color.Black;
            this.PFD.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StatusGrid.ColumnCount = 3;
            this.StatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 49.20635F));
            this.StatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.79365F));
            this.StatusGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 107F));
            this.StatusGrid.Dock = System.Windows.Forms.DockStyle.Top;
            this.StatusGrid.Location = new System.Drawing.Point(0, 25);
            this.StatusGrid.Name = "ModeStatusGrid";
            this.StatusGrid.RowCount = 2;
            this.StatusGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.StatusGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.StatusGrid.Size = new System.Drawing.Size(283, 35);
            this.StatusGrid.TabIndex = 20;

            this.PFD.Location = new System.Drawing.Point(0, 25);
            this.PFD.Name = "ahrS_HUD1";
            this.PFD.Size = new System.Drawing.Size(400, 400);
            this.PFD.TabIndex = 15;
            this.PFD.VSync = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.Controls.Add(this.PFD);
            this.Controls.Add(this.StatusGrid);
            this.DefaultDockArea = DarkUI.Docking.DarkDockArea.Left;
            this.DockText = L.GetResourceValue("Artificial Horizon");
            this.Name = "DockAHRS";
            this.SerializationKey = "DockAHRS";
            this.Size = new System.Drawing.Size(410, 410);

            this.Resize += new System.EventHandler(this.DockAhrs_Resize);

            this.StatusGrid.ResumeLayout(false);
            this.StatusGrid.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
