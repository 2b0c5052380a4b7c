/*
 * Menu and toolbar handlers of the main form: follow mode, day/night theme, fullscreen, a polling
 * timer that refreshes the link, mission and sensor indicators, opening documents and help PDFs,
 * language and log-encryption settings, update checks, GPS/disarm/fan commands and a debug report
 * file. Most handlers read state that MainView shares as static fields (_dockMap, isDayMode,
 * Mission, mavManager). MavConnection resolves the active connection by name on every access, so
 * it can be null when nothing is connected. InitializeObserverTimer must run once before
 * StartObserverTimer. HookEventsTopActions wires the toolbar buttons once, during construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Forms;
using torsaFen.Forms;
using torsaFen.Forms.CustomControls;
using torsaFen.Forms.Dialogs;
using torsaFen.Forms.Docking;
using torsaFen.GDCommon;
using torsaFen.GDMavlink;
using torsaFen.Properties;
using GMap.NET;
using MavLinkNet;
using Utilities;
using DarkUI.Docking;
using torsaFen.ModuleManager;
using Localization;
using DLogger;
using torsaFen.GDCommon.Lic;

namespace torsaFen
{
    public partial class MainView : Form
    {
        #region Main form view actions

        /// <summary> Top menu follow uav state </summary>

        public void ToggleFollowUAV(object sender, EventArgs e)
        {
            // A null sender is ignored. The map's FollowUAV_StatusChanged handler passes
            // BTN_NotFollow itself as the sender, so that call goes through the same switch as a
            // real click.
            if (sender == null)
                return;
            String tag = "";
            // All three labels are reset first, so that afterwards only the selected mode carries
            // the check mark.
            BTN_NotFollow.Text = "Not follow";
            BTN_UavOnBorder.Text = "Catch at border";
            BTN_UavInCenter.Text = "UAV in center";
            // Only a menu item has a Name to switch on. Any other sender returns here with the
            // labels already reset and FollowUAV left as it was.
            if (sender is ToolStripMenuItem item)
            {
                tag = item.Name;
            }
            else
                return;

            // The mode comes from the item's Name, not its Text, so renaming a designer item
            // breaks this mapping. An unknown name changes no mode and leaves every label
            // unchecked.
            switch (tag)
            {
                case "BTN_NotFollow":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.NotFollow;
                    BTN_NotFollow.Text = "✅ Not follow";
                    break;
                case "BTN_UavOnBorder":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.FollowUav;
                    BTN_UavOnBorder.Text = "✅ Catch at border";
                    break;
                case "BTN_UavInCenter":
                    _dockMap.FollowUAV = DockMap.Follow_UAV.UavInCenter;
                    BTN_UavInCenter.Text = "✅ UAV in center";
                    break;
            }

            // The toolbar icon follows the resulting mode, not the clicked item. The _b image
            // variants are used when isDayMode is false, the same rule ToggleColorTheme applies.
            if (_dockMap.FollowUAV != DockMap.Follow_UAV.NotFollow)
                BTN_FollowUAV.Image = isDayMode ? Resources.folowEnabled : Resources.folowEnabled_b;
            else
                BTN_FollowUAV.Image = isDayMode ? Resources.folowDisabled : Resources.folowDisabled_b;

        }

        /// <summary> this function switches color themes for application and some controls </summary>
        private void ToggleColorTheme()
        {
            // A fresh ColorTheme is built on each call. The flag is flipped before the scheme is
            // chosen, so after the flip isDayMode true selects ColorScheme.Night and false selects
            // Day. CreateActivateDocument and BTN_Connect_Click repeat this mapping.
            ColorTheme colorTheme = new ColorTheme();
            isDayMode = !isDayMode;
            colorTheme.Theme = isDayMode ? ColorTheme.ColorScheme.Night : ColorTheme.ColorScheme.Day;
            colorTheme.ApplyTheme(Controls);
            colorTheme.SwitchIcons(isDayMode ? ColorTheme.ColorScheme.Night : ColorTheme.ColorScheme.Day);
            // Each registered tool window is themed explicitly as well as the form's own control
            // tree, so plugin widgets added to _toolWindows are covered too.
            foreach (DarkDockContent toolWindow in _toolWindows)
                colorTheme.ApplyTheme(toolWindow.Controls);
            _dockMap.BackColor = colorTheme.BackColor;
            // Only plain buttons and drop-down buttons on the top strip get the theme fore color
            // here. The signal indicator is recolored separately below, and the urgency button
            // gets a fixed color per mode.
            foreach (var item in TopMenuToolStrip.Items)
            {
                if (item is ToolStripButton)
                {
                    (item as ToolStripButton).ForeColor = colorTheme.ForeColor;
                }
                else if (item is ToolStripDropDownButton)
                {
                    (item as ToolStripDropDownButton).ForeColor = colorTheme.ForeColor;
                }
            }
            // Refresh top menu.
            // Set menu colors manually.
            if (isDayMode)
            {
                // The images are chosen per mode. The follow icon applies the same
                // enabled/disabled test as ToggleFollowUAV, so both places must change together.
                BTN_Fullscreen.Image = Properties.Resources.droneSize;
                BTN_ShowDistances.Image = Properties.Resources.ruler;
                BTN_FollowUAV.Image = _dockMap.FollowUAV != Forms.Docking.DockMap.Follow_UAV.NotFollow ? Properties.Resources.folowEnabled : Properties.Resources.folowDisabled;
                BTN_syncDropDown.Image = Properties.Resources.sync_b;
                UrgencyToolStripDropDownButton.ForeColor = System.Drawing.Color.Orange;
                
            }
            else
            {
                BTN_Fullscreen.Image = Properties.Resources.droneSize_b;
                BTN_ShowDistances.Image = Properties.Resources.ruler_b;
                BTN_FollowUAV.Image = _dockMap.FollowUAV != Forms.Docking.DockMap.Follow_UAV.NotFollow ? Properties.Resources.folowEnabled_b : Properties.Resources.folowDisabled_b;
                BTN_syncDropDown.Image = Properties.Resources.sync;
                UrgencyToolStripDropDownButton.ForeColor = System.Drawing.Color.Red;
            }
            sQualityIndicator.ForeColor = colorTheme.ForeColor;
            // This is raised last, so subscribers see the final isDayMode value and the updated
            // control colors.
            OnColorModeSwitched(EventArgs.Empty);
        }

        /// <summary>
        /// Calls the static ColorModeSwitched subscribers with this form as sender, then recolors
        /// the connection drop-down. A failure while recoloring is only logged, so the theme switch
        /// still counts as done.
        /// </summary>
        protected virtual void OnColorModeSwitched(EventArgs e)
        {
            // The delegate is copied to a local so that a subscriber detaching between the null
            // check and the call cannot leave a null being invoked.
            EventHandler handler = ColorModeSwitched;

            if (handler != null)
            {
                handler(this, e);
            }
            try
            {
                ApplyThemeToConnectionMenu();
            }
            catch
            {
                log.Error("Rebuild connection menu on theme change is failed");
            }
        }

        /// <summary> Toggles fullscreen on/off </summary>
        private void ToggleFullScreen()
        {
            // On entry the border is removed and the state forced to Normal before the size and
            // location are saved. The restore values are therefore the bounds of a normal window,
            // not of a maximized one.
            if (!isFullscreen)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Normal;
                this.formPrevSize = this.Size;
                this.formPrevLocation = this.Location;
                // The form fills the screen that contains its top-left corner. For example, with a
                // second 1920-pixel-wide screen starting at X=1920, a window at (2000,100) expands
                // over that second screen.
                foreach (var screen in Screen.AllScreens)
                {
                    if (screen.Bounds.Contains(new Point(this.Left, this.Top)))
                    {
                        this.Left = screen.Bounds.X;
                        this.Top = screen.Bounds.Y;
                        this.Width = screen.Bounds.Width;
                        this.Height = screen.Bounds.Height;
                        isFullscreen = true;
                        return;
                    }
                }
                // Fallback when the corner lies on no screen (a window dragged partly off every
                // display): the primary screen's size is used, placed at the origin.
                this.Left = 0;
                this.Top = 0;
                this.Width = Screen.PrimaryScreen.Bounds.Width;
                this.Height = Screen.PrimaryScreen.Bounds.Height;
                isFullscreen = true;
            }
            else
            {
                // On exit the saved size and location are put back first, then the sizable border
                // is restored.
                this.Size = this.formPrevSize;
                this.Location = this.formPrevLocation;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.WindowState = FormWindowState.Normal;
                isFullscreen = false;
            }
        }

        // Main window observing timer flags and functions.
        private System.Windows.Forms.Timer observerTimer = new System.Windows.Forms.Timer();

        /// <summary> Initializes the timer that manages observers live data updates </summary>
        private void InitializeObserverTimer(int interval = 500)
        {
            // The timer is configured disabled; StartObserverTimer enables it. With the default
            // 500 ms interval, ObserverTimer_Tick runs twice per second on the UI thread.
            observerTimer.Enabled = false;
            observerTimer.Interval = interval;
            // Each call adds another Tick subscription, so this must run only once per form, or
            // the handler would fire several times per tick.
            observerTimer.Tick += new EventHandler(ObserverTimer_Tick);
        }

        /// <summary>
        /// Raised while disconnected and cleared after the four GPS-related parameters are queued
        /// on a live connection. The request is therefore made once per connect, and retried on
        /// later ticks until it succeeds.
        /// </summary>
        private Boolean gps_off_do_check = false;

        /// <summary> Starts timer that holds all the observers </summary>
        private void StartObserverTimer()
        {

            // A Windows Forms timer raises Tick on the UI thread, so the tick handler can touch
            // toolbar controls directly without Invoke.
            observerTimer.Enabled = true;
        }

        /// <summary> Stops timer that holds all the observers. </summary>
        private void StopObserverTimer()
        {
            // Disabling leaves the Tick subscription in place, so a later StartObserverTimer
            // resumes without re-initializing.
            observerTimer.Enabled = false;
        }

        /// <summary> Updates link quality, mission warning and sensor health indicators </summary>
        private void ObserverTimer_Tick(object sender, EventArgs e)
        {
            // Each tick refreshes three indicators in turn: link quality, the blinking
            // mission-upload warning and sensor health. Each one falls back to a neutral state
            // when there is no connection.
            if (IsConnected)
            {
                // The connection is looked up by the active name. Inside this branch IsConnected
                // has just found it, so the lookup is non-null unless the active name changes in
                // between.
                var connection = mavManager.GetByName(activeConnection);
                // The heartbeat rate is shown as a capped percentage: 0.8 Hz gives 80 and 1.5 Hz
                // gives 100. The byte counters are divided by 1024, so 2048 B/s shows as 2 KiB/s.
                sQualityIndicator.SetValues((int)Math.Min(100d, connection.RXHeartBeatRate * 100d), (float)connection.RxBps / 1024f, (float)connection.TxBps / 1024f);
                sQualityIndicator.ToolTipText = String.Format("Heartbeat {0:#0.0}Hz\n", connection.RXHeartBeatRate)
                    + String.Format("Invalid packets {0}%\n", connection.RxInvalid)
                    + String.Format("Radio RSSI {0}%", connection.RSSI_percent);
                // These four parameters are the ones TurnGPS_On_Off later reads from ParamList to
                // decide whether GPS may be switched off. Any exception is swallowed and the flag
                // stays set, so the next tick tries again.
                if (gps_off_do_check)
                {
                    try
                    {
                        if (MavConnection != null)
                        {
                            MavConnection.ParamsAddMinimalSet("CBRK_VELPOSERR");
                            MavConnection.ParamsAddMinimalSet("MAV_USEHILGPS");
                            MavConnection.ParamsAddMinimalSet("NAV_GPSF_LT");
                            MavConnection.ParamsAddMinimalSet("EKF2_NOAID_TOUT");
                            gps_off_do_check = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // While disconnected the indicator is zeroed and the flag is raised again, so the
                // parameters are requested after the next connect.
                sQualityIndicator.SetValues(0, 0, 0);
                sQualityIndicator.ToolTipText = "Signal quality indicator";
                gps_off_do_check = true;
            }

            // A dirty mission on a live link shows the upload warning and swaps its color on every
            // tick between orange and the light text color. With the 500 ms interval, this makes
            // one full blink per second.
            if (Mission.IsDirty && IsConnected)
            {
                MissionWarning.Visible = true;
                MissionWarning.AutoSize = true;
                if (MissionWarning.ForeColor != Color.Orange)
                    MissionWarning.ForeColor = Color.Orange;
                else
                    MissionWarning.ForeColor = DarkUI.Config.Colors.LightText;
            }
            else if (!Mission.IsDirty || !IsConnected)
            {
                // The warning is hidden when the mission is clean or the link is down.
                MissionWarning.Visible = false;
            }

            // Sensor details are shown only once SYS_STATUS data has arrived, which is when
            // SysStatus is not empty.
            if (IsConnected && !MavConnection.CurrentState.SysStatus.IsEmpty)
            {
                // The four lights are enabled before their health values are set, so a gray
                // (disabled) light means no data yet rather than a failure.
                sHealthIndicator.GyroEnabled = true;
                sHealthIndicator.AccelEnabled = true;
                sHealthIndicator.CompassEnabled = true;
                sHealthIndicator.BaroEnabled = true;
                StringBuilder healthText = new StringBuilder();
                // An ArgumentOutOfRangeException while reading the health data is swallowed. The
                // tooltip then keeps whatever failure lines were appended before it.
                try
                {
                    var health = MavConnection.CurrentState.sensors_health;
                    var enabled = MavConnection.CurrentState.sensors_enabled;
                    // Primary sensors are listed as failed whenever unhealthy. The secondary ones
                    // (gyro2, accel2, mag2) are listed only when they are also reported as
                    // enabled.
                    sHealthIndicator.GyroHealth = health.gyro;
                    sHealthIndicator.AccelHealth = health.accelerometer;
                    sHealthIndicator.CompassHealth = health.compass;
                    // The barometer light combines barometer and differential-pressure health, so
                    // a failed airspeed sensor also turns this light unhealthy.
                    sHealthIndicator.BaroHealth = health.barometer && health.differential_pressure;
                    if (!health.gyro)
                        healthText.AppendLine("Gyro: Fail");
                    if (!health.gyro2 && enabled.gyro2)
                        healthText.AppendLine("Gyro2: Fail");
                    if (!health.accelerometer)
                        healthText.AppendLine("Accelerometer: Fail");
                    if (!health.accel2 && enabled.accel2)
                        healthText.AppendLine("Accelerometer2: Fail");
                    if (!health.compass)
                        healthText.AppendLine("Magnetometer: Fail");
                    if (!health.mag2 && enabled.mag2)
                        healthText.AppendLine("Magnetometer2: Fail");
                    if (!health.barometer)
                        healthText.AppendLine("Barometer: Fail");
                    if (!health.differential_pressure)
                        healthText.AppendLine("Airspeed: Fail");
                    if (!health.gps)
                        healthText.AppendLine("GPS: Fail");
                    if (!health.ahrs)
                        healthText.AppendLine("AHRS: Fail");
                    if (!health.Battery)
                        healthText.AppendLine("Battery: Fail");
                    if (!health.PrearmCheck)
                        healthText.AppendLine("PreArm: Fail");
                    if (!health.rc_receiver)
                        healthText.AppendLine("RC receiver: Fail");
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                // When the estimator status is valid, each label is followed by the digits that
                // Helpers.GetBitDigit returns for the listed bit positions of Flags, for example
                // bits 4 and 5 for the absolute-position line.
                if (MavConnection.CurrentState.EstimatorStatus.IsValid)
                {
                    ushort flags = MavConnection.CurrentState.EstimatorStatus.Flags;
                    healthText.AppendLine("Velocity HV: " + Helpers.GetBitDigit(flags, 1) + " " + Helpers.GetBitDigit(flags, 2));
                    healthText.AppendLine("Rel.Pos.H: " + Helpers.GetBitDigit(flags, 3));
                    healthText.AppendLine("Abs.Pos.HV: " + Helpers.GetBitDigit(flags, 4) + " " + Helpers.GetBitDigit(flags, 5));
                    healthText.AppendLine("GNSS glitch: " + Helpers.GetBitDigit(flags, 10));
                }
                // The tooltip is replaced even when every sensor is healthy, which leaves it empty
                // unless estimator lines were added.
                sHealthIndicator.SetToolTipText(healthText.ToString());
            }
            else
            {
                // Without a connection or status data the lights are disabled and the tooltip
                // reverts to its generic label.
                sHealthIndicator.GyroEnabled = false;
                sHealthIndicator.AccelEnabled = false;
                sHealthIndicator.CompassEnabled = false;
                sHealthIndicator.BaroEnabled = false;
                sHealthIndicator.SetToolTipText("Sensors health indicator");
            }
        }

        private void manageModulesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Goes through CreateActivateDocument, so a second click focuses the open module
            // manager instead of adding another copy.
            CreateActivateDocument(new ModuleManagerUI(), "ModuleManagerUI");
        }

        #endregion
        /// <summary> Opens form as document
        /// If a form with this serialization key already opened it will be selected, otherwise new form will be opened.
        /// </summary>
        /// <param name="dockContent"></param>
        /// <param name="serializationKey"></param>
        public void CreateActivateDocument(DarkDockContent dockContent, String serializationKey)
        {
            // The key is set before the search so the new content can be matched later. If two or
            // more documents share the key, all of them are removed. The count still holds the old
            // value, so the code then falls through and adds the new content.
            dockContent.SerializationKey = serializationKey;
            var openedItems = DockPanel.GetDocuments().FindAll(x => x.SerializationKey.Equals(serializationKey));
            if (openedItems.Count > 1)
            {
                foreach (var item in openedItems)
                    this.DockPanel.RemoveContent(item);
            }
            if (openedItems.Count == 1)
            {
                // With exactly one match, that document is focused and the dockContent passed in
                // is discarded without ever being added or themed.
                openedItems[0].Select();
                return;
            }
            // New content is themed with the same isDayMode-to-scheme mapping that
            // ToggleColorTheme uses, before it is added.
            ColorTheme colorTheme = new ColorTheme();
            colorTheme.Theme = isDayMode ? ColorTheme.ColorScheme.Night : ColorTheme.ColorScheme.Day;
            colorTheme.ApplyTheme(dockContent.Controls);

            DockPanel.AddContent(dockContent);

            //Close other document windows if any
            foreach (DarkDockContent content in DockPanel.GetDocuments())
            {
                // After adding, every other document except the map and the new one is closed, so
                // at most one non-map document stays open at a time.
                if (content.SerializationKey.Equals("DockMap") || content.SerializationKey.Equals(serializationKey))
                    continue;

                content.Close();
            }
        }
        private void userManualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Manuals are looked up in a Manual folder under the process's current directory, not
            // the executable's folder. Every matching PDF is opened through the shell. A missing
            // folder or no match does nothing.
            var currentDir = Directory.GetCurrentDirectory();
            var manualDir = currentDir + Path.DirectorySeparatorChar + "Manual" + Path.DirectorySeparatorChar;
            if(Directory.Exists(manualDir))
            {
                var manuals = Directory.GetFiles(manualDir, "Technical_Manual_Songbird*.pdf");
                if(manuals.Length > 0)
                {
                    foreach(var manual in manuals)
                    {
                        var info = new ProcessStartInfo() { FileName = manual, UseShellExecute = true };

                        Process.Start(info);
                    }
                    
                }
            }
        }

        private void englishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only the setting is stored. The constructor reads it at the next start, calls
            // ChangeLanguage and puts the check mark on the matching item.
            Settings.Instance["Language"] = "EN";
            DarkMessageBox.ShowInformation("Please restart GCS to activate changes.", "Change language", DarkDialogButton.Ok);
        }

        private void ukrainianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The value is stored as "Uk". At startup any language other than "en" (compared
            // case-insensitively) marks the Ukrainian item.
            Settings.Instance["Language"] = "Uk";
            DarkMessageBox.ShowInformation("Please restart GCS to activate changes..", "Change language", DarkDialogButton.Ok);
        }

        private void NoLogEncryptionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The parameter is only written here. The check mark moves when the vehicle reports
            // SDLOG_CRYPTO back and MAV_OnParameterReceived handles it.
            MavConnection.SetParam("SDLOG_CRYPTO", 0);
        }

        private void LogEncryption1ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MavConnection.SetParam("SDLOG_CRYPTO", 1);
        }

        private void LogEncryption2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MavConnection.SetParam("SDLOG_CRYPTO", 2);
        }

        private void checkListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same lookup as the user manual, for files matching the preflight checklist pattern.
            // Every match opens; no match does nothing.
            var currentDir = Directory.GetCurrentDirectory();

            var manualDir = currentDir + Path.DirectorySeparatorChar + "Manual" + Path.DirectorySeparatorChar;
            if (Directory.Exists(manualDir))
            {
                var manuals = Directory.GetFiles(manualDir, "Preflight_Checklist*.pdf");
                if (manuals.Length > 0)
                {
                    foreach (var manual in manuals)
                    {
                        var info = new ProcessStartInfo() { FileName = manual, UseShellExecute = true };

                        Process.Start(info);
                    }

                }
            }
        }

        /// <summary>
        /// The designer attaches this empty handler to BT_refinePosition. The working click
        /// handler, _dockMap.refineUavGPSPosition, is attached in HookEventsTopActions.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {

        }

        private void fontSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The FontSize window is shown modelessly and receives this form, so the main window
            // stays usable while it is open.
            FontSize fontSize = new FontSize(this);
            fontSize.Show();
               
        }

        public void ChangeFontSizeForAll(int fontSize)
        {
            // fontSize is a delta in points added to the current size. With 8.25 pt and -4, the
            // result 4.25 fails the check and the form font stays as it was, but children are
            // still visited with the same delta.
            float newSize = this.Font.Size+fontSize;
            // Can't make the font size smaller than 5 points.
            if (newSize > 5)
            {
                this.Font = new Font(this.Font.FontFamily, newSize, FontStyle.Regular);
            }
            foreach (Control ctrl in Controls)
            {
                ChangeFontSizeForItem(ctrl, fontSize);
            }
        }
        private void ChangeFontSizeForItem(Control item, int fontSize)
        {
            // Each control applies the delta to its own current size and resets the style to
            // Regular, so bold fonts such as the Connect button lose their bold. The walk recurses
            // through all nested Controls.
            float newSize = item.Font.Size + fontSize;
            // Can't make the font size smaller than 5 points.
            if (newSize > 5)
            {
                item.Font = new Font(item.Font.FontFamily, newSize, FontStyle.Regular);
            }
            
            // Apparently ToolStripItem don't have Controls property.
            // So this check is required.
            if (item != null)
            {
                foreach (Control ctrl in item.Controls)
                {
                    ChangeFontSizeForItem(ctrl, fontSize);
                }
            }
        }

        private void bingHybridMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The access mode is set from the last network check before switching provider:
            // ServerAndCache when online, CacheOnly when offline, so offline use shows only cached
            // tiles.
            GMaps.Instance.Mode = isNetworkAvailable ? GMap.NET.AccessMode.ServerAndCache : GMap.NET.AccessMode.CacheOnly;
            _dockMap.MainMap.MapProvider = GMap.NET.MapProviders.BingHybridMapProvider.Instance;
        }

        private void safetySettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The safety settings document opens only with a live link; otherwise an error box is
            // shown.
            if (IsConnected)
            {
                CreateActivateDocument(new SafetyConfig(), "SafetyConfigUI");
            }
            else
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error", DarkDialogButton.Ok);
            }
        }

        private void testCameraTriggerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A null connection shows an error box. An existing but disconnected connection posts
            // a message to the messages panel instead.
            if (MavConnection != null)
            {
                if (!IsConnected)
                {
                    Translate.MessageColorManager.AddMessage("Please connect first", "GCS", "", nameof(DockMessages), false);
                }
                else
                {
                    // The command is sent on a thread-pool thread so the UI does not wait for the
                    // acknowledgement. A failure is reported to the messages panel, not in a
                    // dialog.
                    Task.Run(() =>
                    {
                        try
                        {
                            MavConnection.DoCommand(MavCmd.DoDigicamControl, 0f, 0f, 0f, 0f, 1f, 0f, 1f, 10);
                        }
                        catch
                        {
                            Translate.MessageColorManager.AddMessage("Camera trigger command failed", "GCS", "", nameof(DockMessages), false);
                        }
                    });
                }
            }
            else
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error", DarkDialogButton.Ok);
            }
        }

        private void downloadLogFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MavConnection != null)
            {
                // The download tool is refused only when the vehicle reports armed and the link is
                // up. A disconnected connection opens the tool even if its last state was armed.
                if (MavConnection.CurrentState.IsVehicleArmed && IsConnected)
                    DarkMessageBox.ShowWarning("UAV is Armed! Log download function is not allowed.", "Warning", DarkDialogButton.Ok);
                else
                    CreateActivateDocument(new LogDownload(), "LogDownloadTool");
            }
            else
            {
                DarkMessageBox.ShowWarning("UAV is not connected!", "Warning", DarkDialogButton.Ok);
            }
        }

        private void LogKeyFilesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the Ulogs folder under the user's Documents through explorer.exe, which ties
            // this action to Windows.
            String personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            String logsFolder = Path.Combine(personalFolder, "torsaFen", "Ulogs");
            Process.Start("explorer.exe", logsFolder);
        }

        private void CompassToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!IsConnected)
            {
                DarkMessageBox.ShowWarning("UAV is not connected!", "Warning", DarkDialogButton.Ok);
            }
            else
            {
                // The compass window is shown modelessly, and each click opens a new instance.
                Compass compass = new Compass();
                compass.Show();
            }
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The latest published version is fetched synchronously with .Result, so the UI waits
            // for the service. Any failure, including a product version with fewer than four
            // parts, ends in the same error message.
            using (UpdateWizard updateWizard = new UpdateWizard() { updateURL = "https://updates.example/pub/gcs/" })
            {
                bool updateAvailable = false;
                String latestVersion = "";
                try
                {
                    SoftwareVersion latest = updateWizard.CheckForUpdateService("https://updates.example/gcs-manager/SoftwareVersion/latest").Result;
                    string[] versionParts = Application.ProductVersion.Split('.');
                    Version currentVersion = new Version(int.Parse(versionParts[0]), int.Parse(versionParts[1]), int.Parse(versionParts[2]), int.Parse(versionParts[3]));
                    Version availableVersion = new Version(latest.Version);
                    latestVersion = availableVersion.ToString();
                    if (currentVersion < availableVersion)
                        updateAvailable = true;
                    // The installer name comes from the normalized version string, so "1.2.4"
                    // downloads "1.2.4.msi".
                    updateWizard.UpdateFile = availableVersion.ToString() + ".msi";
                }
                catch
                {
                    DarkMessageBox.ShowError("Update service not available. Please retry later.", "Update wizard", DarkDialogButton.Close);
                    return;
                }
                if (updateAvailable)
                {
                    if (DarkMessageBox.ShowInformation("New software " + latestVersion + " update is available. Proceed update?", "Update wizard", DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        try
                        {
                            // The form is closed only when the wizard reports no failure, so a
                            // failed update leaves the application running.
                            updateWizard.doUpdate();
                            if (!updateWizard.updateFailed)
                                Close();
                        }
                        catch
                        {
                            DarkMessageBox.ShowError("Update service not available. Please retry later.", "Update wizard", DarkDialogButton.Close);
                        }
                    }
                }
                else
                {
                    DarkMessageBox.ShowInformation("No new update were published. Already up to date. " + latestVersion, "Update wizard", DarkDialogButton.Close);
                }
            }
        }

        // Informs the user in the messages panel when a newer version is published.
        private void upDateReminder()
        {
            // Same version check as the menu item, run once during construction. It never shows a
            // dialog: a newer version adds three lines to the messages panel, and every failure is
            // ignored.
            using (UpdateWizard updateWizard = new UpdateWizard() { updateURL = "https://updates.example/pub/gcs/" })
            {
                bool updateAvailable = false;
                String latestVersion = "";
                try
                {
                    SoftwareVersion latest = updateWizard.CheckForUpdateService("https://updates.example/gcs-manager/SoftwareVersion/latest").Result;
                    string[] versionParts = Application.ProductVersion.Split('.');
                    Version currentVersion = new Version(int.Parse(versionParts[0]), int.Parse(versionParts[1]), int.Parse(versionParts[2]), int.Parse(versionParts[3]));
                    Version availableVersion = new Version(latest.Version);
                    latestVersion = availableVersion.ToString();
                    if (currentVersion < availableVersion)
                        updateAvailable = true;
                    if (updateAvailable)
                    {
                        Translate.MessageColorManager.AddMessage("\r\nPlease refer to menu : Tools => Check For updates \n\r ", "GCS", "", nameof(DockMessages), false);
                        Translate.MessageColorManager.AddMessage("\r\nNew version " + latestVersion + " Drone Intelligence is available!\n\r", "GCS", "", nameof(DockMessages), false);
                        Translate.MessageColorManager.AddMessage($"Your Current Version is : {currentVersion}", "GCS", "", nameof(DockMessages), false);
                    }
                }
                catch
                {
                }
            }
        }

        // Hooks click actions of the top menu buttons.
        private void HookEventsTopActions()
        {
            // The map raises this when it is dragged while following: following stops.
            _dockMap.FollowUAV_StatusChanged += (object sender, EventArgs e) =>
            {
                // Dragging the map while following raises this event. The handler routes through
                // ToggleFollowUAV with BTN_NotFollow as sender, which resets the labels and icon
                // as a click would.
                ToggleFollowUAV(BTN_NotFollow, null);
            };
            BTN_Fullscreen.Click += (object sender, EventArgs e) =>
            {
                ToggleFullScreen();
            };
            BTN_ShowDistances.Click += (object sender, EventArgs e) =>
            {
                // The route is regenerated so the distance labels appear or disappear at once.
                _dockMap.DisplayDistances = !_dockMap.DisplayDistances;
                _dockMap.GenerateFlightRoute();
            };
            BTN_TurnGPS_On_Off.Click += (object sender, EventArgs e) => TurnGPS_On_Off();
            disarmToolStripMenuItem.Click += (object sender, EventArgs e) => Emergency_Disarm();
            switchFanToolStripMenuItem.Click += (object sender, EventArgs e) => Fan_switch();
            // This button is bound straight to the map's handler; the designer's empty click
            // handler also still runs.
            BT_refinePosition.Click += _dockMap.refineUavGPSPosition;
            // MouseDown is used instead of Click so the handler can tell which mouse button was
            // pressed.
            sQualityIndicator.MouseDown += SQualityIndicator_Click;
        }

        // Shows active connections menu on right click.
        private void SQualityIndicator_Click(object sender, MouseEventArgs e)
        {
            // The menu is rebuilt on every right-click from the current connection list.
            // Disconnected connections appear disabled, and the active one is checked.
            if (e.Button == MouseButtons.Right)
            {
                activeConnectionsContextMenu.Items.Clear();
                List<MAVConnection> connections = mavManager.GetAllConnections();
                foreach (MAVConnection connection in connections)
                {
                    ToolStripMenuItem newItem = new ToolStripMenuItem(connection.ConnectionName);
                    newItem.Enabled = connection.IsConnected;
                    newItem.Click += (object s, EventArgs itemArgs) =>
                    {
                        // The name is assigned under a lock on the form. Through the
                        // ActiveConnection setter this raises OnActiveConnectionChanged only when
                        // the name actually changes.
                        lock (this)
                        {
                            ActiveConnection = newItem.Text;
                        }
                    };
                    newItem.Checked = ActiveConnection.Equals(connection.ConnectionName);
                    activeConnectionsContextMenu.Items.Add(newItem);
                }
                activeConnectionsContextMenu.Show(Cursor.Position);
            }
        }

        private void dayNightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The icon is chosen from the flag before ToggleColorTheme flips it, so isDayMode true
            // here picks plus_b for the mode being switched to.
            BT_refinePosition.Image = isDayMode ? Resources.plus_b : Resources.plus;
            ToggleColorTheme();
        }

        public void TurnGPS_On_Off()
        {
            // isGpsOffForced and GPSstatus are read through the MAVConnection type, so they are
            // shared by every connection, not per vehicle.
            if (MavConnection == null)
                return;
            if (MAVConnection.isGpsOffForced)
            {
                // When turning on, the fix type and status text are set at once, so the display
                // changes before new GPS telemetry arrives.
                MavConnection.doGPS_on();
                MavConnection.CurrentState.GpsRawInt.FixType = GpsFixType.NoGps;
                MAVConnection.GPSstatus = "NO GPS";
                DockAHRS.GPSstatus.Text = MAVConnection.GPSstatus;
            }
            else
            {
                try
                {
                    // Switching off requires the four parameters fetched by the observer timer to
                    // hold fixed expected values. A mismatch, a missing entry or any read
                    // exception returns silently without asking the user.
                    bool gpsOffAllowed = MavConnection.ParamList["CBRK_VELPOSERR"].Value == 201607d
                        && MavConnection.ParamList["MAV_USEHILGPS"].Value == 1d
                        && MavConnection.ParamList["NAV_GPSF_LT"].Value == 0d
                        && MavConnection.ParamList["EKF2_NOAID_TOUT"].Value >= 2e+07;
                    if (!gpsOffAllowed)
                        return;
                }
                catch
                {
                    return;
                }
                // The dialog's Result is read right after construction; Abort cancels. Only a
                // confirmed request sends the off command and marks the state as no fix.
                RedConfirmationDialog confirmation = new RedConfirmationDialog(L.GetResourceValue("TURN GPS OFF"), L.GetResourceValue("Disable onboard GPS?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
                if (confirmation.Result == DialogResult.Abort)
                    return;
                MavConnection.doGPS_off();
                MavConnection.CurrentState.GpsRawInt.FixType = GpsFixType.NoFix;
                MAVConnection.GPSstatus = "GPS OFF";
                DockAHRS.GPSstatus.Text = MAVConnection.GPSstatus;
            }
        }

        public void Emergency_Disarm()
        {
            if (!IsConnected)
                return;
            // The disarm command is sent only with a live link and a confirmed dialog. An
            // exception goes to the debug report file rather than to the user.
            RedConfirmationDialog confirmation = new RedConfirmationDialog(L.GetResourceValue("EMERGENCY DISARM"), L.GetResourceValue("Are you sure to DISARM?"), L.GetResourceValue("Yes"), L.GetResourceValue("No"));
            if (confirmation.Result == DialogResult.Abort)
                return;
            try
            {
                MavConnection.doEmergencyDisarm();
            }
            catch (Exception ex)
            {
                ReportDebug("Emergency Disarm failed with error: " + ex.ToString());
            }
        }

        public void Fan_switch()
        {
            if (!IsConnected)
                return;
            try
            {
                // FanStatus mirrors MNT_POWER_ON as last reported by the vehicle. 0 sends 1 to
                // switch on, any other value sends 0. The displayed state updates only when the
                // parameter comes back.
                if (FanStatus == 0)
                    MavConnection.switchFan(1f);
                else
                    MavConnection.switchFan(0f);
            }
            catch (Exception ex)
            {
                ReportDebug("Switch Fan failed with error: " + ex.ToString());
            }
        }

        private static void DefineReportFile()
        {
            // Creates the debug_logs folder if needed and reuses the first existing .report file.
            // Only when there is none is a new name built from the current time, down to
            // ten-millionths of a second.
            String userDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen", "debug_logs");
            Directory.CreateDirectory(userDataDirectory);
            var LogFiles = Directory.GetFiles(userDataDirectory, "*.report", SearchOption.TopDirectoryOnly);
            reportFile = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fffffff") + ".report";
            if (LogFiles.Length == 0)
                reportFile = Path.Combine(userDataDirectory, reportFile);
            else
                reportFile = LogFiles[0];
        }
        /// <summary>
        /// async void: callers cannot await or observe failures. The file is opened in append mode
        /// with ReadWrite sharing for every line, and the path is fixed on the first call.
        /// </summary>
        public static async void ReportDebug(String line)
        {
            if (String.IsNullOrWhiteSpace(reportFile))
                DefineReportFile();
            using (var fs = new FileStream(reportFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    await writer.WriteLineAsync(line);
                }
            }
        }

        public void DeleteOldOrEmptyFiles(string folderPath, string searchPattern = "*.*", int days = 30)
        {
            // Deletes files whose last write is older than the cutoff, or whose length is zero.
            // With days 30, a file last written 31 days ago goes. The list is built before
            // deleting, and any exception (missing folder, locked file) stops the rest and is only
            // written to the console.
            DateTime cutoffDate = DateTime.Now.AddDays(-days);
            try
            {
                Directory.EnumerateFiles(folderPath, searchPattern)
                    .Select(f => new FileInfo(f))
                    .Where(f => f.LastWriteTime < cutoffDate || f.Length == 0)
                    .ToList()
                    .ForEach(f => f.Delete());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error cleaning folder: " + ex.Message);
            }

        }
    }
}
