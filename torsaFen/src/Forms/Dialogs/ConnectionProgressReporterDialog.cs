/*
 * Runs a job on a worker thread behind a modal progress window and ends the window in one of three
 * ways: the job finishes, the time limit passes, or the user presses Cancel.
 * RunBackgroundOperation starts the worker and a UI timer once the form is shown. The job reports
 * progress through UpdateStatus and UpdateStatusList, and both are marshalled onto the UI thread
 * by OnUiThread. The worker and the timer share the workFinished flag, which is how the timer
 * knows whether the timeout still applies.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Controls;
using Utilities;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Modal window that runs DoWork on a background thread and shows its status line and a list of
    /// steps. It closes when the job ends, when TimeoutSeconds pass, or on Cancel (which raises Aborted).
    /// </summary>
    public class ConnectionProgressReporterDialog : Form, IProgressReporterDialog
    {
        /// <summary>
        /// Each value selects the fixed-width prefix that UpdateStatusList writes in front of a
        /// step.
        /// </summary>
        public enum ProgressStatus { OK, FAIL, PENDING }

        public event EventHandler Aborted;
        public event Action<IProgressReporterDialog> DoWork;

        public ProgressWorkerEventArgs doWorkArgs { get; set; } = new ProgressWorkerEventArgs();
        public int TimeoutSeconds { get; set; } = 30;

        private readonly DarkLabel statusLabel;
        private readonly ListBox statusList;
        private readonly ProgressBar progressBar;
        private readonly DarkButton cancelButton;
        /// <summary>
        /// Written by the worker thread and read by the UI timer; volatile so the timer sees the
        /// change without extra locking.
        /// </summary>
        private volatile bool workFinished;

        public ConnectionProgressReporterDialog(bool cancelable)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(440, 260);

            statusLabel = new DarkLabel { Location = new Point(10, 10), Size = new Size(420, 20) };
            statusList = new ListBox { Location = new Point(10, 35), Size = new Size(420, 170), BorderStyle = BorderStyle.None, IntegralHeight = false };
            progressBar = new ProgressBar { Location = new Point(10, 222), Size = new Size(320, 20), Style = ProgressBarStyle.Marquee };
            cancelButton = new DarkButton { Text = "Cancel", Location = new Point(345, 218), Size = new Size(85, 28), Visible = cancelable };
            // The worker is not stopped here; its later status calls and its own Close are dropped
            // by OnUiThread once the form is disposed.
            cancelButton.Click += (s, e) =>
            {
                Aborted?.Invoke(this, EventArgs.Empty);
                Close();
            };
            Controls.AddRange(new Control[] { statusLabel, statusList, progressBar, cancelButton });
        }

        /// <summary> Shows the dialog modally until the job is done. Call on the UI thread. </summary>
        public void RunBackgroundOperation()
        {
            var worker = new Thread(() =>
            {
                try
                {
                    // DoWork runs on the worker thread and receives the dialog, so handlers must
                    // report through the Update methods rather than touch controls directly.
                    DoWork?.Invoke(this);
                }
                catch (Exception e)
                {
                    UpdateStatus("Error: " + e.Message);
                    UpdateStatusList(e.Message, ProgressStatus.FAIL);
                    // Holds the error on screen for two seconds before the dialog closes itself.
                    Thread.Sleep(2000);
                }
                // Set before the close request so a timer tick queued meanwhile does not also
                // raise Aborted.
                workFinished = true;
                OnUiThread(Close);
            }) { IsBackground = true, Name = "Progress worker" };

            var clock = Stopwatch.StartNew();
            var timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += (s, e) =>
            {
                // Ticks every 250 ms; with TimeoutSeconds 30 the first tick after 30.0 s elapsed
                // stops the timer, raises Aborted and closes.
                if (workFinished || clock.Elapsed.TotalSeconds < TimeoutSeconds)
                    return;
                timer.Stop();
                Aborted?.Invoke(this, EventArgs.Empty);
                Close();
            };
            // Starting on Shown guarantees the window handle exists, because OnUiThread silently
            // drops calls made before that.
            Shown += (s, e) => { worker.Start(); timer.Start(); };
            FormClosed += (s, e) => timer.Dispose();
            ShowDialog();
        }

        public void UpdateStatus(string status)
        {
            OnUiThread(() => statusLabel.Text = status);
        }

        /// <summary> Adds a step; a step that was PENDING with the same text gets the new status instead. </summary>
        public void UpdateStatusList(string text, ProgressStatus status)
        {
            OnUiThread(() =>
            {
                // The prefixes are padded to the same width so step texts line up in the list.
                string line = (status == ProgressStatus.OK ? "[OK]    " : status == ProgressStatus.FAIL ? "[FAIL]  " : "[...]   ") + text;
                int last = statusList.Items.Count - 1;
                // Only the last line is checked. For example, ("Connecting", PENDING) adds "[...]
                // Connecting", and a following ("Connecting", OK) turns that same line into "[OK]
                // Connecting".
                if (last >= 0 && statusList.Items[last].ToString() == "[...]   " + text)
                    statusList.Items[last] = line;
                else
                    statusList.Items.Add(line);
                // Scrolls so the newest step stays visible.
                statusList.TopIndex = statusList.Items.Count - 1;
            });
        }

        private void OnUiThread(Action action)
        {
            // Calls made before the handle exists or after disposal are dropped without error.
            if (IsDisposed || !IsHandleCreated)
                return;
            try
            {
                // BeginInvoke queues the action and returns, so the worker never waits for the UI.
                // The catches absorb a close that happens between the check and the call.
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }
    }
}
