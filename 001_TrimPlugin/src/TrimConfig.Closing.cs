using System;

namespace TrimPlugin
{
    internal partial class TrimConfig
    {
        // A closed page loses its window (Reboot, or another document replacing it, closes without
        // BTN_Close's clean-up), and the timer's ToggleTrimButtons would then Invoke on it. So the
        // timer runs only while the window exists; TrimUI_HandleCreated starts it.
        protected override void OnHandleDestroyed(EventArgs e)
        {
            TelemetryUpdateTimer.Enabled = false;
            base.OnHandleDestroyed(e);
        }
    }
}
