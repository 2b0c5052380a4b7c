/*
 * Lets the user adjust four trim parameters on the connected vehicle over MAVLink while watching
 * live roll and pitch. Once the window handle exists, the view requests PWM_AUX_TRIM1 to
 * PWM_AUX_TRIM4, and each incoming value updates the matching field and label. Each trim button
 * steps a property by 0.01; its setter rejects values beyond ±0.2 and stores the value only when
 * SetParam reports success. SetParam disables the buttons and records awaitedParam;
 * MavInterface_OnParameterSet clears it and re-enables them when the matching echo arrives. The
 * one-second timer keeps the buttons disabled whenever roll or pitch is out of limits or a write
 * is still pending.
 */
using DarkUI.Forms;
using torsaFen;
using torsaFen.GDMavlink;
using Localization;
using MavLinkNet;
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TrimPlugin
{
    internal partial class TrimConfig : DarkUI.Docking.DarkDocument
    {
        /// <summary>
        /// A magnitude above 2 in the reported roll or pitch turns that value red and disables
        /// every trim button on the next tick. For example, roll -2.5 gives |−2.5| = 2.5 &gt; 2.
        /// </summary>
        private const float MAX_ALLOWED_ROLL = 2f;
        private const float MAX_ALLOWED_PITCH = 2f;

        /// <summary>
        /// Cached trim values, filled by parameter reads and successful writes. The setters compare
        /// against these fields to skip writes that change nothing.
        /// </summary>
        private float aileronLeft = 0.00f;
        private float aileronRight = 0.00f;
        private float vtailLeft = 0.00f;
        private float vtailRight = 0.00f;

        /// <summary>
        /// Colour used for in-limit telemetry values. ToggleColorMode sets it to black when
        /// MainView.isDayMode is false and to white otherwise.
        /// </summary>
        private Color textForeColor = Color.White;

        private LanguageProvider L = new LanguageProvider(typeof(TrimConfig));
        /// <summary>
        /// Name of the parameter whose write echo is pending. An empty string means none is
        /// pending, and only then does the timer re-enable the buttons.
        /// </summary>
        private string awaitedParam = "";

        /// <summary>
        /// The controls must exist before HookEvents and HookTrimButtonsEvents attach handlers to
        /// them.
        /// </summary>
        public TrimConfig()
        {
            InitializeComponent();
            HookEvents();
            HookTrimButtonsEvents();
        }

        /// <summary>
        /// Resets the image panel to 500x250 and centres it in ContentPanel. With ContentPanel at
        /// 783x340, Left = round(391.5 − 250) = 142 and Top = round(170 − 125) = 45.
        /// </summary>
        private void CenterImageContainer()
        {
            ImageContainer.Width = 500;
            ImageContainer.Height = 250;

            ImageContainer.Left = (int)Math.Round(ContentPanel.Width * 0.5f - ImageContainer.Width * 0.5f);
            ImageContainer.Top = (int)Math.Round(ContentPanel.Height * 0.5f - ImageContainer.Height * 0.5f);
        }

        /// <summary>
        /// Runs the updates through Invoke, so callers need not be on the UI thread. Invoke needs
        /// the window handle to exist.
        /// </summary>
        private void ToggleTrimButtons(bool enabled)
        {
            Invoke(new MethodInvoker(() =>
            {
                BTN_AileronLeftUp.Enabled = enabled;
                BTN_AileronLeftDown.Enabled = enabled;
                BTN_AileronRightUp.Enabled = enabled;
                BTN_AileronRightDown.Enabled = enabled;
                BTN_VtailLeftUp.Enabled = enabled;
                BTN_VtailLeftDown.Enabled = enabled;
                BTN_VtailRightUp.Enabled = enabled;
                BTN_VtailRightDown.Enabled = enabled;
            }));
        }

        /// <summary>
        /// Each click goes through the property setter, so the ±0.2 limit and the vehicle write
        /// apply. Directions are mirrored: left Up subtracts and right Up adds. For example,
        /// AileronLeft 0.00 becomes −0.01 after Up, while AileronRight 0.00 becomes +0.01.
        /// </summary>
        private void HookTrimButtonsEvents()
        {
            BTN_AileronLeftUp.Click += (s, e) => { AileronLeft = AileronLeft - 0.01f; };
            BTN_AileronLeftDown.Click += (s, e) => { AileronLeft = AileronLeft + 0.01f; };
            BTN_AileronRightUp.Click += (s, e) => { AileronRight = AileronRight + 0.01f; };
            BTN_AileronRightDown.Click += (s, e) => { AileronRight = AileronRight - 0.01f; };
            BTN_VtailLeftUp.Click += (s, e) => { VtailLeft = VtailLeft - 0.01f; };
            BTN_VtailLeftDown.Click += (s, e) => { VtailLeft = VtailLeft + 0.01f; };
            BTN_VtailRightUp.Click += (s, e) => { VtailRight = VtailRight + 0.01f; };
            BTN_VtailRightDown.Click += (s, e) => { VtailRight = VtailRight - 0.01f; };
        }

        /// <summary>
        /// Called once, from the constructor. Resizing recentres the image, and a colour-mode
        /// switch re-themes the text and outline.
        /// </summary>
        private void HookEvents()
        {
            BTN_Close.Click += BTN_Close_Click;
            BTN_Reboot.Click += BTN_Reboot_Click;
            HandleCreated += TrimConfig_HandleCreated;
            TelemetryUpdateTimer.Tick += TelemetryUpdateTimer_Tick;
            Resize += (object sender, EventArgs e) => { this.CenterImageContainer(); };
            MainView.ColorModeSwitched += (object sender, EventArgs e) => { this.ToggleColorMode(); };

            // The parameter handler is attached now if a connection exists, else when one is made.
            if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
            {
                MainView.MavConnection.OnParameterReceived += MAV_OnParameterReceived;
            }
            MainView.Connected += MainView_Connected;
        }

        /// <summary>
        /// Maps TRIM1 to aileron left, TRIM2 to aileron right, TRIM3 to V-tail left and TRIM4 to
        /// V-tail right, and ignores any other name. The field is assigned directly rather than
        /// through the property, so no write goes back to the vehicle. Labels show two decimals, so
        /// 0.034 displays as "0.03".
        /// </summary>
        private void MAV_OnParameterReceived(object sender, MAVLinkParam e)
        {
            switch(e.Name)
            {
                case "PWM_AUX_TRIM1":
                    aileronLeft = (float)e.GetValue();
                    Invoke(new MethodInvoker(() =>
                        {
                            LB_AileronLeftValue.Text = aileronLeft.ToString("0.00");
                        }));
                    break;
                case "PWM_AUX_TRIM2":
                    aileronRight = (float)e.GetValue();
                    Invoke(new MethodInvoker(() =>
                    {
                        LB_AileronRightValue.Text = aileronRight.ToString("0.00");
                    }));
                    break;
                case "PWM_AUX_TRIM3":
                    vtailLeft = (float)e.GetValue();
                    Invoke(new MethodInvoker(() =>
                    {
                        LB_VtailLeftValue.Text = vtailLeft.ToString("0.00");
                    }));
                    break;
                case "PWM_AUX_TRIM4":
                    vtailRight = (float)e.GetValue();
                    Invoke(new MethodInvoker(() =>
                    {
                        LB_VtailRightValue.Text = vtailRight.ToString("0.00");
                    }));
                    break;
            }
        }

        /// <summary>
        /// Sends PREFLIGHT_REBOOT_SHUTDOWN with first argument 1, then closes the view. The command
        /// is sent only when a connection exists and the vehicle is disarmed. If the vehicle is
        /// armed, the click does nothing.
        /// </summary>
        private void BTN_Reboot_Click(object sender, EventArgs e)
        {
            if (MainView.MavConnection == null)
            {
                DarkMessageBox.ShowError("No connection between GCS and UAV. Please connect first.", "Communication error");
                return;
            }
            if (!MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                MainView.MavConnection.DoCommand(MavCmd.PREFLIGHT_REBOOT_SHUTDOWN, 1, 0, 0, 0, 0, 0, 0, 10); // reboot
                Close();
            }
        }

        /// <summary>
        /// The early return makes the two branches exclusive. Value labels pick up the new colour
        /// on the next timer tick.
        /// </summary>
        private void ToggleColorMode()
        {
            if (!MainView.isDayMode)
            {
                textForeColor = Color.Black;
                SB_Image.BackgroundImage = Properties.Resources.Songbird_outline_black;
                return;
            }

            textForeColor = Color.White;
            SB_Image.BackgroundImage = Properties.Resources.Songbird_outline_white;
        }

        /// <summary>
        /// Reads roll and pitch from the current state once per tick. When there is no connection,
        /// labels and buttons keep whatever state they last had.
        /// </summary>
        private void TelemetryUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (MainView.MavConnection != null && MainView.GetInstance().IsConnected)
            {
                float roll = MainView.MavConnection.CurrentState.VehicleRoll;
                float pitch = MainView.MavConnection.CurrentState.VehiclePitch;
                LBL_RollValue.Text = roll.ToString("0.00");
                LBL_PitchValue.Text = pitch.ToString("0.00");

                LBL_RollValue.ForeColor = Math.Abs(roll) > MAX_ALLOWED_ROLL ? Color.Red : textForeColor;
                LBL_PitchValue.ForeColor = Math.Abs(pitch) > MAX_ALLOWED_PITCH ? Color.Red : textForeColor;

                // Runs on every tick (Interval 1000 ms). Buttons re-enable once roll and pitch are
                // both back within limits and no write awaits its echo.
                if(Math.Abs(roll)>MAX_ALLOWED_ROLL || Math.Abs(pitch) > MAX_ALLOWED_PITCH)
                {
                    ToggleTrimButtons(false);
                }
                else
                {
                    ToggleTrimButtons(awaitedParam.Length == 0);
                }
            }
        }

        /// <summary>
        /// Runs once the handle exists, which Invoke in ToggleTrimButtons needs. It requests the
        /// parameters, lays out the image, applies the colour mode and starts the timer.
        /// </summary>
        private void TrimConfig_HandleCreated(object sender, EventArgs e)
        {
            GetParameters();
            CenterImageContainer();
            ToggleColorMode();
            TelemetryUpdateTimer.Enabled = true;
        }

        /// <summary>
        /// Detaches the timer handler before closing. The parameter-received handler is detached
        /// only while connected.
        /// </summary>
        private void BTN_Close_Click(object sender, EventArgs e)
        {
            TelemetryUpdateTimer.Tick -= TelemetryUpdateTimer_Tick;
            if(MainView.MavConnection != null && MainView.GetInstance().IsConnected)
            {
                MainView.MavConnection.OnParameterReceived -= MAV_OnParameterReceived;
            }
            Close();
        }

        /// <summary>
        /// The setter ignores a value whose magnitude exceeds 0.2 and a value equal to the current
        /// one. For example, 0.20 + 0.01 = 0.21 is rejected, which keeps trims within ±0.2.
        /// </summary>
        public float AileronLeft
        {
            get { return aileronLeft; }
            set
            {
                if(Math.Abs(value) > 0.2) { return; }
                if (aileronLeft != value)
                {
                    // The field and the label change only when the vehicle took the value.
                    if (SetParam("PWM_AUX_TRIM1", value))
                    {
                        aileronLeft = value;
                        Invoke(new MethodInvoker(() =>
                        {
                            LB_AileronLeftValue.Text = aileronLeft.ToString("0.00");
                        }));
                    }
                }
            }

        }

        /// <summary>
        /// Same rules as AileronLeft, applied to PWM_AUX_TRIM2.
        /// </summary>
        public float AileronRight
        {
            get { return aileronRight; }
            set
            {
                if (Math.Abs(value) > 0.2) { return; }
                if (aileronRight != value)
                {
                    if (SetParam("PWM_AUX_TRIM2", value))
                    {
                        aileronRight = value;
                        Invoke(new MethodInvoker(() =>
                        {
                            LB_AileronRightValue.Text = aileronRight.ToString("0.00");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as AileronLeft, applied to PWM_AUX_TRIM3.
        /// </summary>
        public float VtailLeft
        {
            get { return vtailLeft; }
            set
            {
                if (Math.Abs(value) > 0.2) { return; }
                if (vtailLeft != value)
                {
                    if (SetParam("PWM_AUX_TRIM3", value))
                    {
                        vtailLeft = value;
                        Invoke(new MethodInvoker(() =>
                        {
                            LB_VtailLeftValue.Text = vtailLeft.ToString("0.00");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as AileronLeft, applied to PWM_AUX_TRIM4.
        /// </summary>
        public float VtailRight
        {
            get { return vtailRight; }
            set
            {
                if (Math.Abs(value) > 0.2) { return; }
                if (vtailRight != value)
                {
                    if (SetParam("PWM_AUX_TRIM4", value))
                    {
                        vtailRight = value;
                        Invoke(new MethodInvoker(() =>
                        {
                            LB_VtailRightValue.Text = vtailRight.ToString("0.00");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Requests each trim with count 5 and a 1500 ms timeout; the values arrive through
        /// MAV_OnParameterReceived. When the vehicle is disconnected or armed, it warns and
        /// disables the buttons instead.
        /// </summary>
        private void GetParameters()
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowWarning(L.GetResourceValue("GCS is not connected to UAV. Please connect first."), L.GetResourceValue("Please connect first."));
                ToggleTrimButtons(false);
                return;
            }

            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                DarkMessageBox.ShowWarning(L.GetResourceValue("UAV is armed. Trimming not allowed. Please land and disarm."), L.GetResourceValue("Please land and disarm."));
                ToggleTrimButtons(false);
                return;
            }

            MainView.MavConnection.GetParam("PWM_AUX_TRIM1", count: 5, param_timeout_ms: 1500);
            MainView.MavConnection.GetParam("PWM_AUX_TRIM2", count: 5, param_timeout_ms: 1500);
            MainView.MavConnection.GetParam("PWM_AUX_TRIM3", count: 5, param_timeout_ms: 1500);
            MainView.MavConnection.GetParam("PWM_AUX_TRIM4", count: 5, param_timeout_ms: 1500);
        }

        /// <summary>
        /// Returns true only when the connection's SetParam does. Removing the handler before
        /// adding it keeps at most one subscription. On failure, the pending state is undone and
        /// the buttons come back.
        /// </summary>
        private bool SetParam(string name, float value)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowWarning(L.GetResourceValue("GCS is not connected to UAV. Please connect first."), L.GetResourceValue("Please connect first."));
                return false;
            }

            if (MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                DarkMessageBox.ShowWarning(L.GetResourceValue("UAV is armed. Trimming not allowed. Please land and disarm."), L.GetResourceValue("Please land and disarm."));
                return false;
            }
            ToggleTrimButtons(false);
            // Only one pending name is tracked, and the OnParameterSet handler is attached once.
            awaitedParam = name;
            MainView.MavConnection.OnParameterSet -= MavInterface_OnParameterSet;
            MainView.MavConnection.OnParameterSet += MavInterface_OnParameterSet;
            if (MainView.MavConnection.SetParam(name, value))
                return true;
            // No echo came, so none is awaited any more.
            awaitedParam = "";
            MainView.MavConnection.OnParameterSet -= MavInterface_OnParameterSet;
            ToggleTrimButtons(true);
            return false;
        }

        /// <summary>
        /// Only the awaited name clears the pending state. Echoes of any other parameter leave the
        /// buttons disabled.
        /// </summary>
        private void MavInterface_OnParameterSet(object sender, MAVLinkParam e)
        {
            if (e.Name.Equals(awaitedParam))
            {
                awaitedParam = "";
                MainView.MavConnection.OnParameterSet -= MavInterface_OnParameterSet;
                ToggleTrimButtons(true);
            }
        }
    }
}
