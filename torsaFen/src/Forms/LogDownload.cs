/*
 * Connects the log page's buttons to two background jobs that run through Run: RefreshList calls
 * ReadLogList to fill the list with the vehicle's log entries, and DownloadChecked hands each
 * ticked log to a LogDownloadController, passing this page as the progress reporter. Worker
 * threads never touch controls; they only write the volatile status string, a 200 ms timer copies
 * it to the label, and Run's completion runs on the UI thread. Run also disables the other buttons
 * and enables Abort while a job runs, and Abort sets a flag and raises Aborted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;
using Utilities;

namespace torsaFen.Forms
{
    /// <summary>
    /// Document page ("LogDownloadTool") that lists the vehicle's log files and downloads the chosen ones
    /// into a folder. The page is the download's progress reporter: its status line and Abort button.
    /// </summary>
    public class LogDownload : DarkDocument, IProgressReporterDialog
    {
        public event EventHandler Aborted;

        private readonly ListView LV_Logs;
        private readonly TextBox TXT_Folder;
        private readonly DarkButton BTN_Refresh, BTN_Folder, BTN_Download, BTN_Abort;
        private readonly DarkLabel LBL_Status;
        /// <summary>
        /// Runs on the UI thread, so the label is refreshed at most five times a second however
        /// often status changes.
        /// </summary>
        private readonly System.Windows.Forms.Timer statusTimer = new System.Windows.Forms.Timer { Interval = 200 };
        /// <summary>
        /// Written by worker threads and the UI thread and read by the timer; volatile so the timer
        /// sees the latest text.
        /// </summary>
        private volatile string status = "";
        private volatile bool aborted;
        /// <summary>
        /// Set only through SetBusy; the Disposed handler checks it to abort a running download
        /// when the page closes.
        /// </summary>
        private bool busy;

        public LogDownload()
        {
            DockText = "Log download";
            LV_Logs = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            LV_Logs.Columns.Add("Log", 60);
            LV_Logs.Columns.Add("Size (kB)", 90);
            LV_Logs.Columns.Add("Date (UTC)", 160);
            BTN_Refresh = new DarkButton { Text = "Refresh list", Width = 100 };
            // Defaults to the folder named by the uLogKeysDir setting, or ULogs when it is unset,
            // under the user data directory.
            TXT_Folder = new TextBox { Width = 260, Text = Path.Combine(Settings.GetUserDataDirectory(), Settings.Instance["uLogKeysDir"] ?? "ULogs") };
            BTN_Folder = new DarkButton { Text = "Folder...", Width = 80 };
            BTN_Download = new DarkButton { Text = "Download", Width = 100 };
            BTN_Abort = new DarkButton { Text = "Abort", Width = 80, Enabled = false };
            LBL_Status = new DarkLabel { Dock = DockStyle.Bottom, Height = 24, Padding = new Padding(5) };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(3) };
            bar.Controls.AddRange(new Control[] { BTN_Refresh, TXT_Folder, BTN_Folder, BTN_Download, BTN_Abort });
            Controls.AddRange(new Control[] { LV_Logs, LBL_Status, bar });

            BTN_Refresh.Click += (s, e) => RefreshList();
            BTN_Folder.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = TXT_Folder.Text })
                    if (dialog.ShowDialog() == DialogResult.OK)
                        TXT_Folder.Text = dialog.SelectedPath;
            };
            BTN_Download.Click += (s, e) => DownloadChecked();
            BTN_Abort.Click += (s, e) => Abort();
            statusTimer.Tick += (s, e) => LBL_Status.Text = status;
            // The list is first requested once the handle exists, since Run's completion needs
            // BeginInvoke.
            HandleCreated += (s, e) => { statusTimer.Start(); RefreshList(); };
            Disposed += (s, e) => { statusTimer.Dispose(); if (busy) Abort(); };
        }

        private void Abort()
        {
            aborted = true;
            Aborted?.Invoke(this, EventArgs.Empty);
        }

        // The downloader calls this in a tight loop: only the text is kept, the timer shows it.
        public void UpdateStatus(string text)
        {
            status = text;
        }

        private static MAVLinkInterface Link()
        {
            var connection = MainView.MavConnection;
            // Null when there is no connection or it is not connected; both jobs then only set a
            // status message.
            return connection != null && connection.IsConnected ? connection.GetInterface() : null;
        }

        private void SetBusy(bool value)
        {
            busy = value;
            BTN_Refresh.Enabled = BTN_Download.Enabled = BTN_Folder.Enabled = !value;
            BTN_Abort.Enabled = value;
        }

        // Runs work off the UI thread, then done on it.
        private void Run(Action work, Action done)
        {
            SetBusy(true);
            new Thread(() =>
            {
                // Any exception from the work becomes the status text, so the completion still
                // runs and the buttons are enabled again.
                try { work(); }
                catch (Exception e) { status = "Error: " + e.Message; }
                // BeginInvoke throws InvalidOperationException once the page's handle is gone; the
                // completion is then skipped.
                try { BeginInvoke(new Action(() => { SetBusy(false); done(); LBL_Status.Text = status; })); }
                catch (InvalidOperationException) { }
            }) { IsBackground = true, Name = "Log download" }.Start();
        }

        private void RefreshList()
        {
            var link = Link();
            if (link == null)
            {
                status = "Not connected.";
                return;
            }
            List<MAVLink.mavlink_log_entry_t> logs = null;
            status = "Asking the vehicle for its logs...";
            Run(() => logs = ReadLogList(link), () =>
            {
                LV_Logs.Items.Clear();
                if (logs == null)
                {
                    status = "The vehicle did not answer.";
                    return;
                }
                foreach (var log in logs)
                {
                    var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(log.time_utc);
                    // Size is in bytes and shown in kB with one decimal, so 2048 shows as 2.0; a
                    // time of 0 leaves the date blank. The entry is kept in Tag for
                    // DownloadChecked.
                    LV_Logs.Items.Add(new ListViewItem(new[] { log.id.ToString(), (log.size / 1024.0).ToString("0.0"),
                        log.time_utc == 0 ? "" : time.ToString("yyyy-MM-dd HH:mm:ss") }) { Tag = log });
                }
                status = logs.Count + " logs on the vehicle.";
            });
        }

        /// <summary>
        /// Asks for the log list (LOG_REQUEST_LIST -> LOG_ENTRY each) and then, one by one, for the entries
        /// lost on the way. Ordered by log number; null when the vehicle does not answer.
        /// </summary>
        public static List<MAVLink.mavlink_log_entry_t> ReadLogList(MAVLinkInterface link)
        {
            var entries = new SortedDictionary<int, MAVLink.mavlink_log_entry_t>();
            // count stays -1 until the first entry arrives; last is the highest log number the
            // vehicle reports.
            int count = -1, last = 0;
            DateTime lastEntry = DateTime.Now;
            EventHandler<MAVLink.MAVLinkMessage> collect = (s, m) =>
            {
                // Runs on the link's receive thread, hence the lock around every use of the shared
                // variables.
                if (m.msgid != (uint)MAVLink.MAVLINK_MSG_ID.LOG_ENTRY)
                    return;
                var entry = m.ToStructure<MAVLink.mavlink_log_entry_t>();
                lock (entries)
                {
                    count = entry.num_logs;
                    last = entry.last_log_num;
                    // A vehicle with no logs answers with num_logs 0; that reply sets count to 0
                    // but adds nothing.
                    if (entry.num_logs > 0)
                        entries[entry.id] = entry;
                    lastEntry = DateTime.Now;
                }
            };
            Func<ushort, ushort, MAVLink.mavlink_log_request_list_t> request = (start, end) => new MAVLink.mavlink_log_request_list_t
            { start = start, end = end, target_system = link.MAV.sysid, target_component = link.MAV.compid };

            link.MAV.OnPacketReceived += collect;
            try
            {
                // Asks for every log (0 to ushort.MaxValue) and waits for a first LOG_ENTRY; with
                // none, the vehicle counts as not answering.
                if (link.SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_LIST, request(0, ushort.MaxValue),
                    m => m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.LOG_ENTRY, 1000, 3) == null)
                    return null;
                // The rest of the list follows the first entry; it is over when all are in or 0.5 s pass without one.
                lock (entries)
                    lastEntry = DateTime.Now;
                while (true)
                {
                    lock (entries)
                        if (count >= 0 && entries.Count >= count || DateTime.Now - lastEntry > TimeSpan.FromMilliseconds(500))
                            break;
                    Thread.Sleep(20);
                }
                // Log numbers run up to last_log_num, num_logs of them.
                for (int id = last - count + 1; id <= last; id++)
                {
                    ushort wanted = (ushort)id;
                    lock (entries)
                        if (entries.ContainsKey(id))
                            continue;
                    // The result is ignored; a log that still does not arrive is simply absent
                    // from the returned list.
                    link.SendAndWait((uint)MAVLink.MAVLINK_MSG_ID.LOG_REQUEST_LIST, request(wanted, wanted), m => m.msgid == (uint)MAVLink.MAVLINK_MSG_ID.LOG_ENTRY
                        && m.ToStructure<MAVLink.mavlink_log_entry_t>().id == wanted, 1000, 3);
                }
                lock (entries)
                    return entries.Values.ToList();
            }
            finally
            {
                // Removed in finally so the handler does not stay attached after a missing answer
                // or an exception.
                link.MAV.OnPacketReceived -= collect;
            }
        }

        public static string LogFileName(MAVLink.mavlink_log_entry_t log)
        {
            // A time of 0 gives only the number, as log_7.ulg; otherwise the UTC time follows, as
            // log_7_yyyy-MM-dd_HH-mm-ss.ulg.
            if (log.time_utc == 0)
                return "log_" + log.id + ".ulg";
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(log.time_utc);
            return "log_" + log.id + "_" + time.ToString("yyyy-MM-dd_HH-mm-ss") + ".ulg";
        }

        private void DownloadChecked()
        {
            var link = Link();
            // The checked items and the folder text are read here on the UI thread, before Run,
            // since the worker must not touch controls.
            var logs = LV_Logs.CheckedItems.Cast<ListViewItem>().Select(i => (MAVLink.mavlink_log_entry_t)i.Tag).ToList();
            if (link == null)
            {
                status = "Not connected.";
                return;
            }
            if (logs.Count == 0)
            {
                status = "Tick the logs to download.";
                return;
            }
            string folder = TXT_Folder.Text;
            int done = 0;
            aborted = false;
            // Set before the thread starts and cleared in the worker's finally, even when the work
            // throws.
            MainView.LogIsDownloading = true;
            Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    foreach (var log in logs)
                    {
                        if (aborted)
                            break;
                        string path = Path.Combine(folder, LogFileName(log));
                        new LogDownloadController(link).DownloadToFile(this, log.id, path, log.size);
                        // A log counts only when the file on disk has exactly the reported size,
                        // so a short file is not counted.
                        if (!aborted && new FileInfo(path).Length == log.size)
                            done++;
                    }
                }
                finally
                {
                    MainView.LogIsDownloading = false;
                }
            }, () =>
            {
                // With 3 logs ticked and one file short, this reads Failed: 2 of 3 logs
                // downloaded.
                status = aborted ? "Aborted; " + done + " of " + logs.Count + " logs downloaded."
                    : done == logs.Count ? logs.Count + " logs downloaded to " + folder : "Failed: " + done + " of " + logs.Count + " logs downloaded.";
            });
        }
    }
}
