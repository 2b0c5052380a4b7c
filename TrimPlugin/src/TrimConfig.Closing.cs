using System;
using System.Windows.Forms;
using torsaFen;

namespace TrimPlugin
{
    internal partial class TrimConfig
    {
        // A page opened before the link: once the vehicle connects, its trims are handled and asked
        // for, so the page never steps from zero.
        private void MainView_Connected(object sender, EventArgs e)
        {
            MainView.MavConnection.OnParameterReceived += MAV_OnParameterReceived;
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)GetParameters);
        }

        // A closed page loses its window (Reboot, or another document replacing it, closes without
        // BTN_Close's clean-up), and the timer's ToggleTrimButtons would then Invoke on it. So the
        // timer runs only while the window exists; TrimConfig_HandleCreated starts it. The link's
        // events let go of the page too.
        protected override void OnHandleDestroyed(EventArgs e)
        {
            TelemetryUpdateTimer.Enabled = false;
            MainView.Connected -= MainView_Connected;
            if (MainView.MavConnection != null)
            {
                MainView.MavConnection.OnParameterReceived -= MAV_OnParameterReceived;
                MainView.MavConnection.OnParameterSet -= MavInterface_OnParameterSet;
            }
            base.OnHandleDestroyed(e);
        }
    }
}
