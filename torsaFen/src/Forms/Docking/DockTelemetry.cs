/*
 * Shows a dockable grid of telemetry modules, each bound by its Tag to a property name of
 * MAVCurrentState, above a one-row strip with the flight mode, the armed state and the VTOL state.
 * The constructor builds the default 3×3 grid, merges the module config JSON into
 * TelemetryModuleConfig.telemetryModuleConfigs, restores the saved grid size and per-module
 * bindings from Settings, and links MainView's Connected and Disconnected events to starting and
 * stopping a background loop. Every 400 ms, while the window is docked and visible, that loop
 * marshals one refresh onto the UI thread through Invoke. On first use, setTM compiles a fast
 * getter for each module. Double-clicking a module opens a checkbox dialog that rebinds it and
 * saves the choice, and the status labels open menus that send flight-mode and VTOL transition
 * commands on worker tasks.
 */
using DarkUI.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.GDMavlink;
using torsaFen.IxvaRex;
using MavLinkNet;
using Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Translate;
using Utilities;

namespace torsaFen.Forms.Docking
{
    public partial class DockTelemetry : DarkUI.Docking.DarkToolWindow
    {
        #region Singleton
        /// <summary>
        /// The one shared window; it is set only by the Instance getter, never by the constructor.
        /// </summary>
        private static DockTelemetry _instance;

        /// <summary>
        /// Returns the stored window without creating one, so it is null until Instance has been
        /// read once; a window built by calling the public constructor directly is never stored
        /// here.
        /// </summary>
        public static DockTelemetry GetInstance()
        {
            return _instance;
        }
        /// <summary>
        /// Lazily creates the shared window on first read and returns the same object afterwards.
        /// </summary>
        public static DockTelemetry Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DockTelemetry();
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Supplies every displayed string; mainloop also compares label text against its results,
        /// so detecting a state change relies on repeated lookups of one key returning equal
        /// strings.
        /// </summary>
        LanguageProvider L = new LanguageProvider(typeof(DockTelemetry));

        public DockTelemetry()
        {
            InitializeComponent();

            // Runs before any module below is rebound, so the merged configuration is in place by
            // the time the restore loop and setTM run.
            LoadTelemetryModulesConfig();

            // Sets default captions and property names for TM2, TM3 and TM5 to TM9. TM1 and TM4
            // are skipped here because the designer passes them a property name through their
            // constructors. setTM later resolves each Tag by reflection on the connection's state
            // object.
            TM2.Description = L.GetResourceValue("Battery Remaining (H:M)");
            TM2.Tag = "VehicleBatteryTimeRemaining";

            TM3.Description = L.GetResourceValue("Next Waypoint");
            TM3.Tag = "NextWaypoint";

            TM5.Description = L.GetResourceValue("Battery Used (mAh)");
            TM5.Tag = "VehicleBatteryConsumed";

            TM6.Description = L.GetResourceValue("PDB Temperature (C)");
            TM6.Tag = "PDBTemperature";

            TM7.Description = L.GetResourceValue("Battery Voltage (V)");
            TM7.Tag = "VehicleBateryVoltage";

            TM8.Description = L.GetResourceValue("Radio RSSI");
            TM8.Tag = "Radio_RSSI";

            TM9.Description = L.GetResourceValue("Airspeed (m/s)");
            TM9.Tag = "VehicleAirSpeed";

            isArmed_Label.Text = L.GetResourceValue("DISARMED");
            isArmed_Label.BackColor = Color.Red;
            // The foreach cast assumes the grid holds only TelemetryModule controls; any other
            // control type in TelemetryGrid.Controls would throw here and in every later loop over
            // the grid.
            foreach (TelemetryModule modul in TelemetryGrid.Controls)
            {
                // Double click on value or description opens the selection dialog
                modul.Value.DoubleClick += TM_DoubleClick;
                modul.Caption.DoubleClick += TM_DoubleClick;
            }

            // With the designer's nine modules, a 3×3 grid removes none. It rewrites the
            // designer's mixed column and row styles and re-sorts the modules by number, so TM1 to
            // TM9 fill the grid row by row instead of staying in the designer's cells.
            updateTelemetryGrid(3, 3);

            // Setup menu mode and put to status label
            ModeStatus1.Text = L.GetResourceValue("MANUAL");
            ModeStatus2.Text = L.GetResourceValue("COPTER");

            // Each item shows the localized mode name but keeps the raw mode name in Tag, which
            // changeModeMenuItem_Click compares and sends.
            ChangeModeMenu.Items.Clear();
            foreach (string modeName in Common.GetAvailableModes())
            {
                ToolStripMenuItem item = new ToolStripMenuItem() { Text = L.GetResourceValue(modeName), Tag = modeName };
                item.Click += changeModeMenuItem_Click;
                ChangeModeMenu.Items.Add(item);
            }

            ModeStatus1.Cursor = Cursors.Hand;
            ModeStatus2.Cursor = Cursors.Hand;

            // Opens the menu under the clicked label: (0, Height) in label coordinates is its
            // bottom-left corner, so a 28 px label opens the menu 28 px below the label's top
            // edge, in screen coordinates.
            ModeStatus1.Click += (sender, e) =>
            {
                Label s = (Label)sender;
                Point p = new Point(0, s.Height);
                p = s.PointToScreen(p);
                ChangeModeMenu.Show(p);
            };
            ModeStatus2.Click += (sender, e) =>
            {
                Label s = (Label)sender;
                Point p = new Point(0, s.Height);
                p = s.PointToScreen(p);
                ChangeVTOL_Mode.Show(p);
            };

            // Restore user config if available
            if (Settings.Instance.ContainsKey("TelemetryViewRows"))
            {
                // Only the rows key is checked for; TryParse leaves 0 for text it cannot parse.
                // Unlike the menu handler, this path has no range check, so any exception from
                // updateTelemetryGrid is only logged.
                try
                {
                    int cols = 0, rows = 0;

                    int.TryParse(Settings.Instance["TelemetryViewCols"], out cols);
                    int.TryParse(Settings.Instance["TelemetryViewRows"], out rows);

                    updateTelemetryGrid(rows, cols);
                }
                catch (Exception e) { MainView.log.Error("DockTelemetry: restore from settings failed.", e); }
            }

            // A Settings entry keyed by a module's Name, such as "TM3", holds the property name
            // saved by chk_box_quickview_CheckedChanged. Each restore goes through the same
            // attribute helpers used when the user picks a value, so restored and freshly chosen
            // bindings get the same caption, thresholds, decimals and measurement type.
            foreach (TelemetryModule t in TelemetryGrid.Controls)
            {
                if (Settings.Instance.ContainsKey(t.Name))
                {
                    string value = Settings.Instance[t.Name];
                    t.Tag = value; // Set name of property MAVCurrentState - read by mainloop
                    t.Description = L.GetResourceValue(GetNameAndUnit(value));

                    float treshMin, treshMax;
                    // Both thresholds stay NaN when the property is missing or carries no
                    // attribute.
                    GetTresholds(value, out treshMin, out treshMax);

                    t.TresholdMin = treshMin;
                    t.TresholdMax = treshMax;

                    int decimals;
                    GetDecimalPlaces(value, out decimals);
                    t.Decimals = decimals;

                    Utilities.MeasurementType measurementType;
                    GetMeasurementType(value, out measurementType);
                    t.MeasurementType = measurementType;
                }
                // Runs for every module, bound or not, so all modules start from the same
                // placeholder until the first refresh.
                t.Number = "0.00";
            }
            // Called last, after every control exists and is configured, so the background loop
            // can start on a later Connected event.
            changeColumnRowCountToolStripMenuItem.Text = L.GetResourceValue("Change Column/Row Count");

            HookEvents();
        }

        /// <summary>
        /// Looks for the shipped JSON in the running directory and falls back to the
        /// Forms/CustomControls subfolder. The user-data copy is seeded from it only when that copy
        /// is missing, and only the user copy is read, so edits to the user copy persist. If
        /// neither file exists, File.Copy throws and nothing here catches it, so the exception
        /// leaves the constructor.
        /// </summary>
        private void LoadTelemetryModulesConfig()
        {
            string userDataFilePath = Path.Combine(Settings.GetUserDataDirectory(), "TelemetryModulesConfig.json");
            string runningFilePath = Path.Combine(Settings.GetRunningDirectory(), "TelemetryModulesConfig.json");
            if (!File.Exists(runningFilePath))
                runningFilePath = Path.Combine(Settings.GetRunningDirectory(), "Forms", "CustomControls", "TelemetryModulesConfig.json");
            if(!File.Exists(userDataFilePath))
                File.Copy(runningFilePath, userDataFilePath);
            string jsonText = File.ReadAllText(userDataFilePath);

            // Deserialize the JSON to a Dictionary
            Dictionary<string, object> newData = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText);

            // Merge and overwrite with newer data
            MergeDictionaries(TelemetryModuleConfig.telemetryModuleConfigs, newData);
        }

        /// <summary>
        /// Merges newData into original in place, key by key. A key in both gets a recursive merge
        /// only when the new value is a JObject (how Newtonsoft deserializes nested objects into
        /// object) and the old value is already a Dictionary&lt;string, object&gt;; otherwise the
        /// new value replaces the old one as is. Keys present only in original are kept. Example:
        /// original {A:{x:1,y:2}} with new {A:{y:3},B:5} becomes {A:{x:1,y:3},B:5}.
        /// </summary>
        static void MergeDictionaries(Dictionary<string, object> original, Dictionary<string, object> newData)
        {
            foreach (var kvp in newData)
            {
                if(original.ContainsKey(kvp.Key))
                {
                    if (kvp.Value is JObject newDataValue && original[kvp.Key] is Dictionary<string, object> originalValue)
                    {
                        MergeDictionaries(originalValue, newDataValue.ToObject<Dictionary<string, object>>());
                    } else
                    {
                        original[kvp.Key] = kvp.Value;
                    }
                } else
                {
                    original[kvp.Key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Adds anonymous handlers to MainView's events on each construction; they are never
        /// removed, because nothing else holds a reference to them.
        /// </summary>
        private void HookEvents()
        {
            MainView.Connected += (cs, ce) => {
                RunThread();
            };

            MainView.Disconnected += (cs, ce) => {
                StopThread();
            };
        }

        /// <summary>
        /// Restores the same arm, mode and placeholder display the constructor sets up.
        /// </summary>
        public void ResetState()
        {
            isArmed_Label.Text = L.GetResourceValue("DISARMED");
            isArmed_Label.BackColor = Color.Red;
            ModeStatus1.Text = L.GetResourceValue("MANUAL");
            ModeStatus2.Text = L.GetResourceValue("COPTER");

            foreach (TelemetryModule t in TelemetryGrid.Controls)
            {
                t.Number = "0.00";
            }
        }

        /// <summary>
        /// The only stop signal for mainloop. The loop also exits when UI_UpdateThread no longer
        /// refers to itself.
        /// </summary>
        bool UI_UpdateThreadRun = false;
        Thread UI_UpdateThread;

        void RunThread()
        {
            // Returns while a loop is marked running, so repeated Connected events start no second
            // thread.
            if (UI_UpdateThreadRun) return;

            UI_UpdateThread = new Thread(mainloop)
            {
                IsBackground = true,
                Priority = ThreadPriority.Normal,
                Name = "Telemetry Thread"
            };

            // Set before Start because the new thread tests this flag on entry; setting it
            // afterwards could let the loop see false and exit at once.
            UI_UpdateThreadRun = true;

            UI_UpdateThread.Start();
        }

        void StopThread()
        {
            // Only clears the flag; the thread ends by itself at its next check and is not joined.
            UI_UpdateThreadRun = false;
            ResetState();
        }

        /// <summary>
        /// A window that sits in a dock panel has a parent; once it is removed from the dock the
        /// parent is null and mainloop pauses.
        /// </summary>
        private bool IsOnDock {
            get {
                return Parent != null;
            }
        }

        /// <summary>
        /// Used by updateRemainingTime to limit the estimate to one update per second.
        /// </summary>
        DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// A zero-based waypoint index, derived as NextWaypoint − 1.
        /// </summary>
        int currentNavPoint = 0;
        /// <summary>
        /// Written by a worker task and read on the loop thread, so a new value can lag the
        /// waypoint change by the time that task takes.
        /// </summary>
        int remainingDistance = 0;

        /// <summary>
        /// Runs on the background thread. Every control access goes through Invoke, which blocks
        /// until the UI thread has run the delegate. If Invoke throws, for example because the
        /// window handle is gone, the catch logs it and the loop continues after the sleep.
        /// </summary>
        void mainloop()
        {
            // StopThread only clears this flag, so the loop ends at its next check, up to one
            // sleep later; a loop that a reconnect replaced within that sleep ends too.
            while (UI_UpdateThreadRun && UI_UpdateThread == Thread.CurrentThread) // Loop until thread is aborted or click disconnect
            {
                if (!IsOnDock || !Visible) { Thread.Sleep(1000); continue; } // Skip updates while the window is not docked or not visible

                try
                {
                    // Display
                    bool timeRemainIsActive = false;
                    // timeRemainIsActive is captured by the delegate and set on the UI thread.
                    // Invoke is synchronous, so the value is final when it is read after the call
                    // returns.
                    Invoke((MethodInvoker)(() =>
                    {
                        if (!UI_UpdateThreadRun) return; // stopped while this waited: keep ResetState's display
                        // Comparing against the label's current text makes each branch act once
                        // per transition rather than on every 400 ms tick, so the distance reset
                        // runs only at the moment of arming.
                        if (MainView.GetInstance().IsConnected && MainView.MavConnection.CurrentState.IsVehicleArmed)
                        {
                            if (isArmed_Label.Text != L.GetResourceValue("ARMED"))
                            {
                                isArmed_Label.Text = L.GetResourceValue("ARMED");
                                isArmed_Label.BackColor = Color.Green;

                                // UAV just Armed - reset past traveled distance
                                MainView.MavConnection.CurrentState.distTraveled = 0f;
                            }
                        }
                        else
                        {
                            // Requires a live connection, so a disconnect does not count as
                            // disarming. The worker waits one second before requesting the total
                            // flight time, which keeps the wait off the UI thread.
                            if (isArmed_Label.Text != L.GetResourceValue("DISARMED") && MainView.GetInstance().IsConnected)
                            {
                                isArmed_Label.Text = L.GetResourceValue("DISARMED");
                                isArmed_Label.BackColor = Color.Red;

                                Task.Run(() => {
                                    Thread.Sleep(1000);
                                    MainView.MavConnection.GetAPTotalFlightTime();
                                });
                            }
                        }

                        // Shows the localized name of the reported mode, which the GUIDED special
                        // case below can override.
                        ModeStatus1.Text = L.GetResourceValue(MainView.MavConnection.CurrentState.VehicleFlightMode);

                        // Special case for Guided Mode
                        if (MainView.MavConnection.CurrentState.VehicleFlightMode == "LOITER" && MainView.isGuidedModeSet)
                            ModeStatus1.Text = L.GetResourceValue("GUIDED");

                        // VTOL
                        switch (MainView.MavConnection.CurrentState.VehicleVTOL_Status)
                        {
                            // States not listed fall to the default case and leave the previous
                            // text in ModeStatus2.
                            case MavVtolState.MAV_VTOL_STATE_UNDEFINED:
                                ModeStatus2.Text = L.GetResourceValue("UNKNOWN");
                                break;
                            case MavVtolState.MAV_VTOL_STATE_TRANSITION_TO_FW:
                                ModeStatus2.Text = L.GetResourceValue("TO AIRPLANE");
                                break;
                            case MavVtolState.MAV_VTOL_STATE_TRANSITION_TO_MC:
                                ModeStatus2.Text = L.GetResourceValue("TO COPTER");
                                break;
                            case MavVtolState.MAV_VTOL_STATE_MC:
                                ModeStatus2.Text = L.GetResourceValue("COPTER");
                                break;
                            case MavVtolState.MAV_VTOL_STATE_FW:
                                ModeStatus2.Text = L.GetResourceValue("AIRPLANE");
                                break;
                            default:
                                break;
                        }

                        foreach (TelemetryModule t in TelemetryGrid.Controls)
                        {
                            // Unbound modules, including new ones tagged "None", are skipped
                            // entirely and keep their placeholder.
                            if (t.Tag == null || t.Tag.ToString().Equals("None"))
                                continue;

                            // The getter is compiled lazily: on the first refresh after startup,
                            // and again after chk_box_quickview_CheckedChanged clears it for a new
                            // binding.
                            if (t.ValueGetter == null)
                                setTM(t);

                            object val = t.ValueGetter(MainView.MavConnection.CurrentState);
                            // Only float values pass through the converter selected by the
                            // module's MeasurementType and the chosen unit system; doubles,
                            // integers and strings are shown as read. Item1 of the same entry
                            // supplies the unit label appended below.
                            if (val is float f) val = (float)UnitsConverter.MeasurementTypeConvert[t.MeasurementType].Item2[MainView.unitsTypeIndex](f); // to the unit shown

                            // A module bound to missionTimeLeft makes the loop call
                            // updateRemainingTime after this Invoke, so the estimate is computed
                            // only while some module shows it.
                            if (t.Tag.ToString().Contains("missionTimeLeft"))
                                timeRemainIsActive = true;

                            // BoundTypeCode comes from the declared property type in setTM, so a
                            // float property picks the fixed-point branch even though the value
                            // was boxed.
                            switch (t.BoundTypeCode)
                            {
                                case TypeCode.Single:
                                case TypeCode.Double:
                                    // Builds the format from Decimals; with 2 it is "{0:F2}", so
                                    // 12.345 shows as "12.35". The replace keeps a decimal point
                                    // under cultures that format with a comma, and NaN formats as
                                    // "NaN", which is then shown as "unknown".
                                    t.Number = string.Format("{0:F" + t.Decimals + "}", val).Replace(',', '.');
                                    if (t.Number.Contains("NaN"))
                                        t.Number = "unknown";
                                    break;
                                case TypeCode.Int16:
                                case TypeCode.Int32:
                                    // UInt16 properties are not in this case list; they reach the
                                    // default branch and use plain ToString.
                                    t.Number = string.Format("{0:D}", val);
                                    if (t.Number.Contains("NaN"))
                                        t.Number = "unknown";
                                    break;
                                case TypeCode.String:
                                    t.Number = val.ToString();
                                    // An empty or null string value is shown as "N/A" instead of a
                                    // blank.
                                    if (string.IsNullOrEmpty(t.Number))
                                        t.Number = "N/A";
                                    break;
                                default:
                                    t.Number = val.ToString();
                                    if (t.Number.Contains("NaN"))
                                        t.Number = "unknown";
                                    break;
                            }
                            // The unit text comes from the converter table for the module's
                            // MeasurementType and the unit system selected by
                            // MainView.unitsTypeIndex.
                            t.Number = t.Number + " " + UnitsConverter.MeasurementTypeConvert[t.MeasurementType].Item1[MainView.unitsTypeIndex];
                        }
                    }));

                    // Runs on the loop thread, outside Invoke, and writes its result into the
                    // state object that the next refresh displays.
                    if(timeRemainIsActive)
                        updateRemainingTime();
                }
                catch (Exception e) { MainView.log.Error("DockTelemetry: mainloop invoke failed.", e); } //Window is probably closed

                // Sets the refresh period; a paused, undocked or hidden window sleeps 1000 ms
                // instead.
                Thread.Sleep(400);
            }
        }

        #region Events
        /// <summary>
        /// Compares the raw mode in item.Tag with the reported mode on the UI thread before the
        /// work starts. The command is sent even when the mode is unchanged. When the user picks
        /// LOITER as a new mode, the map's hold location first moves to the vehicle's current
        /// position. The work runs on a worker task, and its exceptions are logged.
        /// </summary>
        private void changeModeMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
            }
            else
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                bool isModeChanged = false;
                if (!MainView.MavConnection.CurrentState.VehicleFlightMode.Equals(item.Tag))
                {
                    isModeChanged = true;
                }

                Task.Run(() =>
                {
                    try
                    {
                        if (isModeChanged)
                        {
                            if (item.Text.Equals(L.GetResourceValue("LOITER")))
                            {
                                MainView._dockMap.holdLocationModify(MainView.MavConnection.CurrentState.VehicleLatitude, MainView.MavConnection.CurrentState.VehicleLongitude);
                            }
                        }

                        MainView.MavConnection.setFlightModeAndValidate(item.Tag.ToString());
                    }
                    catch (Exception ex) { MainView.log.Error("DockTelemetry: change mode failed.", ex); }
                });
            }
        }
        #endregion

        /// <summary>
        /// Sort telemetry controls in the TelemetryGrid where controls are named as: TM1, TM2, ..., TMn
        /// </summary>
        private void SortControlsByName()
        {
            try
            {
                // The comparer orders names that contain "TM" by the number after their first two
                // characters, so TM10 sorts after TM9, where a plain string comparison would put
                // it before TM2. A suffix that is not a number makes int.Parse throw; the catch
                // logs it and the grid is left unchanged.
                List<TelemetryModule> list = TelemetryGrid.Controls.OfType<TelemetryModule>().ToList();
                list.Sort(delegate (TelemetryModule c1, TelemetryModule c2)
                {
                    string c1Str = c1.Name;
                    string c2Str = c2.Name;
                    if (c1Str.Contains("TM") && c2Str.Contains("TM"))
                    {
                        c1Str = c1Str.Remove(0, 2);
                        c2Str = c2Str.Remove(0, 2);
                        return int.Parse(c1Str) - int.Parse(c2Str);
                    }
                    else
                    {
                        return c1.Name.CompareTo(c2.Name);
                    }
                });

                // Re-added modules flow in this order rather than keep the designer's cells.
                list.ForEach(c => TelemetryGrid.SetCellPosition(c, new TableLayoutPanelCellPosition(-1, -1)));
                // The cells of all modules were reset to (-1, -1) just above, so after the clear
                // the re-added modules flow into the grid in sorted order.
                TelemetryGrid.Controls.Clear();
                TelemetryGrid.Controls.AddRange(list.ToArray());
            } catch (Exception e) { MainView.log.Error("DockTelemetry: sort controls failed.", e); }
        }

        /// <summary>
        /// Needs a row count and a column count of at least 1 for the divisions below. Excess
        /// modules are removed from the end of the collection, which is in sorted order, so
        /// shrinking 3×3 to 2×2 drops TM9 to TM5 and keeps TM1 to TM4 with their bindings. Modules
        /// added when the grid grows start unbound; their saved Settings entries are applied only
        /// by the constructor.
        /// </summary>
        private void updateTelemetryGrid(int rowCount, int colCount)
        {
            int numberOfTM = colCount * rowCount;

            // Remove any excess panels
            while (TelemetryGrid.Controls.Count > numberOfTM)
            {
                TelemetryGrid.Controls.RemoveAt(TelemetryGrid.Controls.Count - 1);
            }

            TelemetryGrid.RowCount = rowCount;
            TelemetryGrid.ColumnCount = colCount;

            // Uses integer division, so 3 columns give 33 each. Percent columns share the width in
            // proportion to one another, so the columns still come out equal.
            float percentage = 100 / TelemetryGrid.ColumnCount;

            TelemetryGrid.Height = (TelemetryGrid.Width / TelemetryGrid.ColumnCount) * TelemetryGrid.RowCount;

            for (int i = 0; i < TelemetryGrid.ColumnCount; i++)
            {
                if (TelemetryGrid.ColumnStyles.Count <= i)
                    TelemetryGrid.ColumnStyles.Add(new ColumnStyle());

                TelemetryGrid.ColumnStyles[i].SizeType = SizeType.Percent;
                TelemetryGrid.ColumnStyles[i].Width = percentage;
            }

            for (int i = 0; i < TelemetryGrid.RowCount; i++)
            {
                if (TelemetryGrid.RowStyles.Count <= i)
                    TelemetryGrid.RowStyles.Add(new RowStyle());

                // Every row gets a fixed 65 px height; style entries beyond the new count stay in
                // the collection but are outside RowCount.
                TelemetryGrid.RowStyles[i].SizeType = SizeType.Absolute;
                TelemetryGrid.RowStyles[i].Height = 65;
            }

            while (numberOfTM != TelemetryGrid.Controls.Count)
            {
                // The name continues the sequence from the current count, so growing from 4
                // modules to 6 adds TM5 and TM6, which keeps SortControlsByName's numeric order
                // intact.
                TelemetryModule control = new TelemetryModule("")
                {
                    Name = "TM" + (TelemetryGrid.Controls.Count + 1).ToString(),
                    Dock = DockStyle.Fill,
                    Number = "0.00",
                    Description = L.GetResourceValue("None"),
                    Decimals = 2.0f,
                    Tag = "None",
                    BorderStyle = BorderStyle.FixedSingle,
                    MeasurementType = MeasurementType.Default
                };

                // New modules get the same double-click hookups that the constructor gives the
                // designer's modules.
                control.Value.DoubleClick += TM_DoubleClick;
                control.Caption.DoubleClick += TM_DoubleClick;

                TelemetryGrid.Controls.Add(control);

                control.GetFontSize();
            }
            // Sets the final height from the fixed row height, for example 3 rows × 65 = 195 px.
            TelemetryGrid.Height = TelemetryGrid.RowCount * 65;

            UpdateModeStatusGrid(3);

            SortControlsByName();
        }

        /// <summary>
        /// Integer division gives 33 for three columns; column 1, which holds the armed label, gets
        /// 33 − 5 = 28 and the others 33 + 2.5 = 35.5, which is 99 percent in all, shared in
        /// proportion.
        /// </summary>
        private void UpdateModeStatusGrid(int colCount)
        {
            // mode status is always in 1 row
            ModeStatusGrid.ColumnCount = colCount;

            float percentage = 100 / ModeStatusGrid.ColumnCount;
            // to offset rounding to get exact 100%
            float offset = 5;

            for (int i = 0; i < ModeStatusGrid.ColumnCount; i++)
            {
                if (ModeStatusGrid.ColumnStyles.Count <= i)
                    ModeStatusGrid.ColumnStyles.Add(new ColumnStyle());

                ModeStatusGrid.ColumnStyles[i].SizeType = SizeType.Percent;
                if (i == 1)
                {
                    ModeStatusGrid.ColumnStyles[i].Width = percentage - offset;
                }
                else
                {
                    ModeStatusGrid.ColumnStyles[i].Width = percentage + offset / 2;
                }
            }
        }

        /// <summary>
        /// Asks for the column count first and then the row count; cancelling either prompt leaves
        /// the grid as it is. Counts below 1 are ignored. The result is saved to Settings only
        /// after the grid has been rebuilt, and the constructor reads it back.
        /// </summary>
        private void changeColumnRowCountToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int rowCount = TelemetryGrid.RowCount;
            int colCount = TelemetryGrid.ColumnCount;

            ValueInputDialog valueColumnInput = new ValueInputDialog(L.GetResourceValue("Enter columns count:"), colCount.ToString(), float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");
            if (valueColumnInput.Result == DialogResult.OK)
            {
                colCount = int.Parse(valueColumnInput.Value);
            }
            else
                return;

            ValueInputDialog valueRowInput = new ValueInputDialog(L.GetResourceValue("Enter rows count:"), rowCount.ToString(), float.MinValue, float.MaxValue, true, false, "Confirm", "Cancel");
            if (valueRowInput.Result == DialogResult.OK)
            {
                rowCount = int.Parse(valueRowInput.Value);
            }
            else
                return;

            if (colCount < 1 || rowCount < 1)
                return;

            updateTelemetryGrid(rowCount, colCount);

            Settings.Instance["TelemetryViewRows"] = TelemetryGrid.RowCount.ToString();
            Settings.Instance["TelemetryViewCols"] = TelemetryGrid.ColumnCount.ToString();
        }

        #region TelemetryModule Settings

        /// <summary>
        /// The sender is the module's Value or Caption label, so the module is taken to be that
        /// label's direct parent. A fresh MAVCurrentState is created only to list its properties
        /// and see the runtime type of each default value.
        /// </summary>
        private void TM_DoubleClick(object sender, EventArgs e)
        {
            Label l = (Label)sender;
            TelemetryModule tm = ((TelemetryModule)l.Parent);

            Form Dialog = new Form()
            {
                Name = "select",
                Width = 50,
                Height = 50,
                Text = L.GetResourceValue("Display this"),
                AutoSize = true,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false,
                AutoScroll = true,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                BackColor = DarkUI.Config.Colors.GreyBackground,
                ForeColor = DarkUI.Config.Colors.LightText
            };

            MAVCurrentState cs = new MAVCurrentState();

            Type stateType = cs.GetType();
            int maxTextWidth = 0;

            List<string> variableNamesFilterd = new List<string>();

            foreach (var prop in stateType.GetProperties())
            {
                object propValue = prop.GetValue(cs, null);
                // A property whose default value is null is skipped, because its runtime type
                // cannot be read.
                if (propValue == null)
                {
                    continue;
                }

                TypeCode typeCode = Type.GetTypeCode(propValue.GetType());

                if (typeCode != TypeCode.Single
                    && typeCode != TypeCode.Double
                    && typeCode != TypeCode.Int32
                    && typeCode != TypeCode.UInt16
                    && typeCode != TypeCode.String)
                {
                    continue;
                }

                // The width is measured before the attribute filter below, so names that are later
                // excluded can still widen every checkbox.
                maxTextWidth = Math.Max(maxTextWidth, TextRenderer.MeasureText(prop.Name, Dialog.Font).Width);

                // GetNameAndUnit returns the name unchanged when the property has no attribute, so
                // only properties with display metadata are offered.
                if (GetNameAndUnit(prop.Name) == prop.Name)
                {
                    continue;
                }

                variableNamesFilterd.Add(prop.Name);
            }

            maxTextWidth = maxTextWidth + 15;
            variableNamesFilterd.Sort();

            int columnCount = 5;
            // Rounds the division up: 23 names over 5 columns gives 4 remainder 3, so 5 checkboxes
            // per column.
            int elementsInColumn = (variableNamesFilterd.Count / columnCount) + (variableNamesFilterd.Count % columnCount == 0 ? 0 : 1);
            int checkBoxHeight = 20;

            Dictionary<int, string> valuePairs = new Dictionary<int, string>();

            for (int i = 0; i < variableNamesFilterd.Count; i++)
                valuePairs.Add(i, GetNameAndUnit(variableNamesFilterd[i]));

            // Re-sorts by display text; each key is an index into the name list, which is sorted
            // by property name, so the checkboxes appear in caption order while their Name stays
            // the property name.
            valuePairs = valuePairs.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

            for (int i = 0; i < variableNamesFilterd.Count; i++)
            {
                string nameAndUnit = valuePairs.Values.ToArray()[i];
                int index = valuePairs.Keys.ToArray()[i];

                // Positions come from i, filling each column top to bottom and then moving right.
                // With 5 per column, i = 7 lands in column 1, row 2: x = 5 + (maxTextWidth + 5)
                // and y = 2 + 2 × 20 = 42.
                CheckBox chk_box_quickview = new CheckBox()
                {
                    Checked = tm.Tag != null && tm.Tag.ToString() == variableNamesFilterd[index],
                    Text = L.GetResourceValue(nameAndUnit),
                    Name = variableNamesFilterd[index],
                    Tag = tm,
                    Location = new Point(5 + ((i / elementsInColumn) * (maxTextWidth + 5)), 2 + ((i % elementsInColumn) * checkBoxHeight)),
                    Size = new Size(maxTextWidth, checkBoxHeight)
                };

                // Attached after Checked is set in the initializer, so pre-checking the current
                // binding does not fire the handler and rebind the module.
                chk_box_quickview.CheckedChanged += chk_box_quickview_CheckedChanged;

                if (chk_box_quickview.Checked)
                    chk_box_quickview.BackColor = Color.Green;

                Dialog.Controls.Add(chk_box_quickview);
            }
            // Modal; checking a box applies the choice and closes the dialog, which a closed modal
            // form does not free, so it is disposed here.
            Dialog.ShowDialog(this);
            Dialog.Dispose();
        }

        /// <summary>
        /// Resolves Tag to a property of the connection's state object and returns early, leaving
        /// ValueGetter null, when there is no connection or no such property. It compiles (object
        /// obj) =&gt; (object)((DeclaringType)obj).Prop into a delegate once per binding, so the
        /// 400 ms refresh avoids calling PropertyInfo.GetValue each time.
        /// </summary>
        private void setTM(TelemetryModule tm)
        {
            if (tm.Tag == null)
            {
                Console.WriteLine("setTM: tm.Tag == null");
                return;
            }

            // Assign BoundProperty
            if (MainView.MavConnection == null) { return; }
            PropertyInfo boundProperty = MainView.MavConnection.CurrentState.GetType().GetProperty(tm.Tag.ToString());

            if (boundProperty == null)
            {
                Console.WriteLine(String.Format("setTM: tm.Tag {0} property == null", tm.Tag));
                return;
            }

            tm.BoundProperty = boundProperty;
            // Taken from the declared type, so a float property yields Single, which selects the
            // fixed-point format in mainloop.
            tm.BoundTypeCode = Type.GetTypeCode(boundProperty.PropertyType);

            var parameter = Expression.Parameter(typeof(object), "obj");
            if (boundProperty.DeclaringType == null)
                throw new InvalidOperationException("Property has no declaring type.");
            var converted = Expression.Convert(parameter, boundProperty.DeclaringType);
            var propertyAccess = Expression.Property(converted, boundProperty);
            var convertedResult = Expression.Convert(propertyAccess, typeof(object));
            var lambda = Expression.Lambda<Func<object, object>>(convertedResult, parameter);
            tm.ValueGetter = lambda.Compile();
        }

        /// <summary>
        /// Only a box becoming checked acts; unchecking does nothing. It runs on the UI thread,
        /// like the refresh delegate, so clearing ValueGetter and changing Tag cannot interleave
        /// with a refresh. The cleared getter makes mainloop recompile one for the new property.
        /// </summary>
        private void chk_box_quickview_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk_box = (CheckBox)sender;

            if (chk_box.Checked)
            {
                ((TelemetryModule)chk_box.Tag).ValueGetter = null;
                // Stores the module Name, such as "TM3", mapped to the property name; the
                // constructor reads this entry back on the next start.
                Settings.Instance[((TelemetryModule)chk_box.Tag).Name] = chk_box.Name; // Save config for restore

                string name = chk_box.Name;

                ((TelemetryModule)chk_box.Tag).Tag = name; // Name of property read using reflection

                float treshMin, treshMax;
                GetTresholds(name, out treshMin, out treshMax);

                ((TelemetryModule)chk_box.Tag).TresholdMin = treshMin;
                ((TelemetryModule)chk_box.Tag).TresholdMax = treshMax;

                int decimals;
                GetDecimalPlaces(name, out decimals);
                ((TelemetryModule)chk_box.Tag).Decimals = decimals;

                Utilities.MeasurementType measurementType;
                GetMeasurementType(name, out measurementType);
                ((TelemetryModule)chk_box.Tag).MeasurementType = measurementType;

                // Get unit and change quickview captions
                name = GetNameAndUnit(name);
                ((TelemetryModule)chk_box.Tag).Description = L.GetResourceValue(name);

                ((Form)chk_box.Parent).Close();
            }
        }

        /// <summary>
        /// Rebuilds the layout with the current counts on every resize. No modules are added or
        /// removed, but the controls are re-sorted and the row heights and status column widths are
        /// reapplied.
        /// </summary>
        private void DockTelemetry_Resize(object sender, EventArgs e)
        {
            updateTelemetryGrid(TelemetryGrid.RowCount, TelemetryGrid.ColumnCount);
        }

        /// <summary>
        /// Reads the first custom attribute of the property and casts it to DisplayTextAttribute.
        /// If the property is missing or has no attributes, both values stay NaN; if the first
        /// attribute is of another type, the cast throws and is logged, and the NaN defaults
        /// remain.
        /// </summary>
        private void GetTresholds(string name, out float tresholdMin, out float tresholdMax)
        {
            tresholdMin = float.NaN;
            tresholdMax = float.NaN;

            try
            {
                PropertyInfo info = typeof(MAVCurrentState).GetProperty(name);
                if (info != null)
                {
                    var att = info.GetCustomAttributes(false);
                    if (att.Length > 0)
                    {
                        tresholdMin = ((DisplayTextAttribute)att[0]).TresholdMin;
                        tresholdMax = ((DisplayTextAttribute)att[0]).TresholdMax;
                    }
                }
            } catch (Exception e) { MainView.log.Error("DockTelemetry: get tresholds failed.", e); }
        }

        /// <summary>
        /// Returns the attribute's Text, followed by the current unit label in parentheses for
        /// altitude, distance, speed or temperature. The label is read at call time, so existing
        /// captions change only when a module is rebound or the window is rebuilt. With no
        /// attribute, the name comes back unchanged, which TM_DoubleClick uses as its filter.
        /// </summary>
        private string GetNameAndUnit(string name)
        {
            string fullName = name;

            try
            {
                PropertyInfo info = typeof(MAVCurrentState).GetProperty(name);
                if (info != null)
                {
                    var att = info.GetCustomAttributes(false);
                    if (att.Length > 0)
                    {
                        fullName = ((DisplayTextAttribute)att[0]).Text;                           

                        switch (((DisplayTextAttribute)att[0]).MeasurementType)
                        {
                            case MeasurementType.Default:
                                break;
                            case MeasurementType.Altitude:
                                fullName = fullName + " (" + MainView.UnitsConverter.GetAltitudeUnits + ")";
                                break;
                            case MeasurementType.Distance:
                                fullName = fullName + " (" + MainView.UnitsConverter.GetDistanceUnits + ")";
                                break;
                            case MeasurementType.Speed:
                                fullName = fullName + " (" + MainView.UnitsConverter.GetSpeedUnits + ")";
                                break;
                            case MeasurementType.Temperature:
                                fullName = fullName + " (" + MainView.UnitsConverter.GetTemperatureUnits + ")";
                                break;
                            default:
                                break;
                        }
                    }
                }
            } catch (Exception e) { MainView.log.Error("DockTelemetry: get name and unit failed.", e); }

            return fullName;
        }

        /// <summary>
        /// Falls back to 2 decimals when the property or its attribute is missing.
        /// </summary>
        private void GetDecimalPlaces(string name, out int decimals)
        {
            decimals = 2;

            try
            {
                PropertyInfo info = typeof(MAVCurrentState).GetProperty(name);
                if (info != null)
                {
                    var att = info.GetCustomAttributes(false);
                    if (att.Length > 0)
                    {
                        decimals = ((DisplayTextAttribute)att[0]).Decimals;
                    }
                }
            } catch (Exception e) { MainView.log.Error("DockTelemetry: get name and unit failed.", e); }
        }

        /// <summary>
        /// Falls back to Default. The result selects both the value converter and the unit label in
        /// mainloop.
        /// </summary>
        private void GetMeasurementType(string name, out MeasurementType measurementType)
        {
            measurementType = MeasurementType.Default;

            try
            {
                PropertyInfo info = typeof(MAVCurrentState).GetProperty(name);
                if (info != null)
                {
                    var att = info.GetCustomAttributes(false);
                    if (att.Length > 0)
                    {
                        measurementType = ((DisplayTextAttribute)att[0]).MeasurementType;
                    }
                }
            } catch (Exception e) { MainView.log.Error("DockTelemetry: get name and unit failed.", e); }
        }
        #endregion

        /// <summary>
        /// Does nothing while disconnected or disarmed, so the last estimate is kept. A waypoint
        /// change starts a worker that recomputes the remaining mission distance from the new
        /// index. At most once a second, it divides that distance plus the distance to the current
        /// waypoint by ground speed and floors the result: 1200 + 300 at 15 gives 100 seconds.
        /// </summary>
        private void updateRemainingTime()
        {
            if (!MainView.GetInstance().IsConnected) return;

            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                if (MainView.MavConnection.CurrentState.NextWaypoint - 1 != currentNavPoint)
                {
                    currentNavPoint = MainView.MavConnection.CurrentState.NextWaypoint - 1;

                    Task.Run(() =>
                    {
                        remainingDistance = MainView.Mission.GetMissionDistance(currentNavPoint, -1);
                    });
                }

                if (DateTime.Now >= lastUpdate.AddSeconds(1))
                {
                    float cWPDist = 0;
                    // Before a mission is loaded, or when the index is −1 or past the last
                    // waypoint, the current-leg distance stays 0.
                    if (currentNavPoint >= 0 && currentNavPoint < MainView.Mission.WaypointCount)
                    {
                        cWPDist = (float)MainView.Mission.GetWaypoint(currentNavPoint).Waypoint.toLatLonAlt().GetDistance(MainView.MavConnection.CurrentState.VehiclePosition);
                    }
                    // At 3.0 or below, in the state's own unit, no division happens and
                    // missionTimeLeft keeps its previous value.
                    if (MainView.MavConnection.CurrentState.VehicleGroundSpeed > 3.0f)
                    {
                        float secondsRemainingNavCommands = (remainingDistance + cWPDist) / MainView.MavConnection.CurrentState.VehicleGroundSpeed;
                        MainView.MavConnection.CurrentState.missionTimeLeft = (int)Math.Floor(secondsRemainingNavCommands);
                    }
                    lastUpdate = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Sends a VTOL transition command asking for multirotor state on a worker task. The
        /// "switched" message is added right away on the UI thread, before the command completes
        /// and whatever its result; a failure adds a second message.
        /// </summary>
        private void multirotorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
            }
            else
            {
                Task.Run(() =>
                {
                    try
                    {
                        MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_VTOL_TRANSITION, (float)MavVtolState.MAV_VTOL_STATE_MC, 0, 0, 0, 0, 0, 0, 10);
                    }
                    catch
                    {
                        MessageColorManager.AddMessage("Change VTOL mode command failed", "GCS", "", "DockMessages", false);
                    }
                });
                MessageColorManager.AddMessage("VTOL mode switched to : COPTER", "GCS", "", "DockMessages", false);
            }
        }

        /// <summary>
        /// Works like the multirotor handler but requests the fixed-wing state and reports
        /// AIRPLANE.
        /// </summary>
        private void fixedWingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError(L.GetResourceValue("Please connect to UAV."), L.GetResourceValue("UAV is not connected"), DarkDialogButton.OkCancel);
            }
            else
            {
                Task.Run(() =>
                {
                    try
                    {
                        MainView.MavConnection.DoCommand(MavCmd.MAV_CMD_DO_VTOL_TRANSITION, (float)MavVtolState.MAV_VTOL_STATE_FW, 0, 0, 0, 0, 0, 0, 10);
                    }
                    catch
                    {
                        MessageColorManager.AddMessage("Change VTOL mode command failed", "GCS", "", "DockMessages", false);
                    }
                });
                MessageColorManager.AddMessage("VTOL mode switched to : AIRPLANE", "GCS", "", "DockMessages", false);
            }
        }
    }
}
