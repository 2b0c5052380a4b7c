/*
 * Shows ground-station messages from MessageColorManager in a read-only rich text box, with the
 * newest line at the top and the length capped near MaxLines. Everything is wired on
 * MainView.Connected: the new-message handler, a background loop, and the telemetry and arming
 * handlers that post their own messages. MainView.Disconnected removes them and stops the loop.
 * After a connect, the loop waits until stored messages exist and then fills the box once on the
 * UI thread. Each later message arrives through HandleMessageAdd, which marshals to the UI thread
 * and inserts a timestamped, coloured line at the top.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using DarkUI.Controls;
using DarkUI.Docking;
using System.Windows.Forms;
using System.Threading;
using Translate;
using Localization;
using torsaFen.GDCommon;

namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// Class for managing messages dockable window. Non-UAV messages.
    /// </summary>
    public class DockMessages : DarkToolWindow
    {
        /// <summary>
        /// Resolves localized strings for this type; in the shown code only the dock title is taken
        /// from it.
        /// </summary>
        LanguageProvider L = new LanguageProvider(typeof(DockMessages));

        /// <summary>
        /// Upper bound on displayed lines; once it is exceeded, TrimExcessLines cuts the box back
        /// to 900 lines (MaxLines minus a tenth), so trimming runs about once per hundred inserts
        /// rather than on every insert.
        /// </summary>
        private const int MaxLines = 1000;

        /// <summary>
        /// Public, so other code can reach the box; every access must happen on the UI thread, as
        /// HandleMessageAdd and mainloop arrange through Invoke.
        /// </summary>
        public RichTextBox MessagesBox;
        private DarkContextMenu DockMessagesMenu;
        private ToolStripMenuItem clearMessagesToolStripMenuItem;
        private IContainer components = null;

        public bool IsOnDock
        {
            get { return Parent != null; }
        }

        // Handles recived messages from MessageColorManager
        private void HandleMessageAdd(object sender, MessageColorManager.MessageAdd e)
        {
            Console.WriteLine("DockMessages received message: " + e.Message.Text);

            // The event is raised on whatever thread called AddMessage; Invoke runs the insert on
            // the UI thread and blocks that caller until the insert finishes.
            if (MessagesBox.InvokeRequired)
            {
                MessagesBox.Invoke(new Action(() =>
                {
                    InsertColoredText(MessagesBox, e.Message);
                }));
            }
            else
                InsertColoredText(MessagesBox, e.Message);
        }

        /// <summary>
        /// Guards against starting a second loop; StopThread only clears this flag, and the loop
        /// exits after its current one-second sleep, or when a reconnect replaced it meanwhile.
        /// </summary>
        private bool UI_UpdateThreadRun = false;
        Thread UI_UpdateThread;
        // Thread for updating messages tab parameters
        void RunThread()
        {
            if (UI_UpdateThreadRun)
                return;

            // A new Thread object is created on each run; because the loop compares itself against
            // this field, an older loop still sleeping ends on its next check instead of running
            // beside the new one.
            UI_UpdateThread = new Thread(mainloop) { IsBackground = true, Priority = ThreadPriority.Normal, Name = "MessagesTab Thread" };
            // The flag is set before Start, so the loop's first condition check already sees true.
            UI_UpdateThreadRun = true;
            UI_UpdateThread.Start();
        }
        void StopThread()
        {
            UI_UpdateThreadRun = false;
        }
        // Loop that updates tab fields
        void mainloop()
        {
            // Stays zero until the first fill and is never reset inside the loop, so each thread
            // fills the box at most once.
            int messagecount = 0;

            while (UI_UpdateThreadRun && UI_UpdateThread == Thread.CurrentThread)
            {
                int messagecount_new = 0;
                // A null list counts as zero messages, so the loop keeps waiting and checks again
                // a second later.
                if (MessageColorManager.GetMessages() != null)
                    messagecount_new = MessageColorManager.GetMessages().Count;

                // Fills the box once per connect; later messages come in through HandleMessageAdd.
                if (messagecount == 0 && messagecount_new > 0)
                {
                    // Set before the Invoke, so if the fill throws, the failure is logged and this
                    // thread does not retry it.
                    messagecount = messagecount_new;
                    try
                    {
                        // Control.Invoke runs the fill on the UI thread and blocks this loop until
                        // it is done; it throws if the window handle does not exist yet, which
                        // ends in the catch below.
                        if (MessageColorManager.GetMessages() != null) Invoke((MethodInvoker)(() =>
                        {
                            // Replaces everything shown, including any lines HandleMessageAdd
                            // inserted since the connect.
                            MessagesBox.Text = "";

                            MessagesBox.SelectionColor = MessagesBox.ForeColor;
                            List<MessageColored> tmp_messages = MessageColorManager.GetMessages();

                            // Walking the list from its end appends the last element first, so the
                            // last stored message lands on the top line and index 0 at the bottom,
                            // the same top-first order InsertColoredText keeps. Lines filled here
                            // carry no timestamp.
                            for (int i = tmp_messages.Count - 1; i >= 0; i--)
                            {
                                AppendColoredText(this.MessagesBox, tmp_messages[i]);
                            }
                        }));
                    }
                    catch(Exception ex)
                    {
                        MainView.log.Error("DockMessages: mainloop thread failed.", ex);
                    }
                }

                Thread.Sleep(1000);
            }
        }
        #region InsertMessages

        private void AppendColoredText(RichTextBox box, MessageColored message)
        {
            // Collapsing the selection at the end of the text makes the colour settings below
            // apply to the text AppendText adds.
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            // With an empty TextColor, the current selection colours are kept; the fill resets the
            // foreground to the box colour before its first append.
            if(message.Colors.TextColor != Color.Empty)
            {
                box.SelectionColor = message.Colors.TextColor;
                box.SelectionBackColor = message.Colors.BackgroundColor;
            }

            box.AppendText(message.Text + "\r\n");
            box.SelectionColor = box.ForeColor;
        }

        private void InsertColoredText(RichTextBox box, MessageColored message)
        {
            // The check is a substring test on the top line, which begins with a timestamp: a
            // message whose text already appears there, such as the same warning arriving twice in
            // a row, is dropped, while a repeat that follows a different message is shown.
            if (box.Lines.Length > 0)
            {
                // Compare newest (first) line text with message text
                if (box.Lines.First().Contains(message.Text))
                {
                    return;
                }
            }

            // Add timestamp before the message text
            string currentTime = DateTime.Now.ToString("HH:mm:ss");
            // The timestamp is the local time of display, not of the message's origin, giving for
            // example "[14:03:27] Takeoff detected".
            string fullMessage = "[" + currentTime + "] " + message.Text + Environment.NewLine;

            // Insert the message at the beginning of the RichTextBox
            box.SelectionStart = 0;  // Place the caret at the beginning
            box.SelectionLength = 0;  // No text selected

            // Apply color if specified, otherwise use the default color
            box.SelectionColor = message.Colors.TextColor != Color.Empty ? message.Colors.TextColor : box.ForeColor;
            // An empty colour falls back to the box's own colour, so an inserted line never takes
            // on the colours left over from earlier text.
            box.SelectionBackColor = message.Colors.BackgroundColor != Color.Empty ? message.Colors.BackgroundColor : box.BackColor;

            // Insert the message text (with timestamp) at the current caret position
            box.SelectedText = fullMessage;

            // Reset the colors for subsequent text
            box.SelectionColor = box.ForeColor;
            box.SelectionBackColor = box.BackColor;
            box.Invalidate(); // the lines below moved too; Mono repaints only the inserted one

            // Trim the excess lines
            TrimExcessLines(box, MaxLines);
        }

        // Trim excess lines from the bottom to maintain the max lines limit
        private void TrimExcessLines(RichTextBox box, int maxLines)
        {
            // Lines builds a new array on each access, so it is read once into a local.
            string[] lines = box.Lines;
            if (lines.Length > maxLines)
            {
                // Keep only the first 'maxLines' lines and trim the rest: the text from the end of
                // the last kept line is removed, so the kept lines keep their colours.
                int cut = box.GetFirstCharIndexFromLine(maxLines - (maxLines/10)) - 1;
                box.Select(cut, box.TextLength - cut);
                box.SelectedText = "";

                // Removing the text moves the caret, so the view is scrolled back to the newest line.
                box.SelectionStart = 0;  // Ensure the caret stays at the top
                box.ScrollToCaret();
            }
        }
        #endregion

        #region Localize

        private void localizeString(ref StringBuilder messages, string toReplace)
        {
            messages.Replace(toReplace, toReplace);
        }

        // Messages localization
        private void localizeMessages(ref StringBuilder messages)
        {
            localizeString(ref messages, "UAV Total flight time");
            localizeString(ref messages, "Aircraft battery cells");
            localizeString(ref messages, "Aircraft total flights");
            localizeString(ref messages, "Aircraft battery capacity");
            localizeString(ref messages, "Aircraft cruise airspeed is");
            localizeString(ref messages, "Firmware version");
            localizeString(ref messages, "Firmware hash");
            localizeString(ref messages, "Data link regained");
            localizeString(ref messages, "WARNING! system power unavailable");
            localizeString(ref messages, "WARNING! Connection to ground station lost");
            localizeString(ref messages, "WARNING! Airspeed: switched from sensor");
            localizeString(ref messages, "Aircraft minimum allowed airspeed is");
            localizeString(ref messages, "No airspeed sensor detected.");
            localizeString(ref messages, "Switch to non-airspeed mode");
            localizeString(ref messages, "WARNING! BARO #0 failed");
            localizeString(ref messages, "TIMEOUT");
            localizeString(ref messages, "Start waypoint is set на 1");
            localizeString(ref messages, "Loiter altitude changed to");
            localizeString(ref messages, "Loiter radius changed to");
            localizeString(ref messages, "Mission airspeed is invalid.");
            localizeString(ref messages, "Mission airspeed changed to");
            localizeString(ref messages, "WARNING! Manual control lost");
            localizeString(ref messages, "Loiter yaw changed to");
            localizeString(ref messages, "Loiter yaw disabled");
            localizeString(ref messages, "WARNING! Low battery level! Return advised");
            localizeString(ref messages, "WARNING! Critical battery level!, landing advised");
            localizeString(ref messages, "Takeoff detected");
            localizeString(ref messages, "Armed by external command");
            localizeString(ref messages, "Takeoff to");
            localizeString(ref messages, "meters above home");
            localizeString(ref messages, "WARNING! First waypoint");
            localizeString(ref messages, "too far away");
            localizeString(ref messages, "WARNING! PDB Temp. too high");
            localizeString(ref messages, "PDB Temp. normalized");
            localizeString(ref messages, "to");
        }
        #endregion

        /// <summary>
        /// Only the Connected and Disconnected lambdas are attached here; every other subscription
        /// follows the connection, and each handler added on connect is removed again on
        /// disconnect.
        /// </summary>
        public DockMessages()
        {
            InitializeComponent();

            MainView.Connected += (sender, e) =>
            {
                // Subscribe to message events
                MessageColorManager.OnMessageAdd += HandleMessageAdd;

                // Start with thread launch
                RunThread();

                // CurrentState is read at connect time, and the Disconnected handler unsubscribes
                // from whatever CurrentState holds then, so both steps rely on it still being the
                // same object.
                MainView.MavConnection.CurrentState.OnTelemetryLost += Cs_OnTelemetryLost;
                MainView.MavConnection.CurrentState.OnTelemetryRecover += Cs_OnTelemetryRecover;
                MainView.MavConnection.OnArmingStateChanged += Cs_OnArmingStateChanged;
            };

            MainView.Disconnected += (sender, e) =>
            {
                // Unsubscribe from message events
                MessageColorManager.OnMessageAdd -= HandleMessageAdd;

                // Stop thread
                StopThread();

                MainView.MavConnection.CurrentState.OnTelemetryLost -= Cs_OnTelemetryLost;
                MainView.MavConnection.CurrentState.OnTelemetryRecover -= Cs_OnTelemetryRecover;
                MainView.MavConnection.OnArmingStateChanged -= Cs_OnArmingStateChanged;
            };
        }

        private void Cs_OnTelemetryLost(object sender, EventArgs e)
        {
            // Log message with "Telemetry lost"
            MessageColorManager.AddMessage("TELEMETRY LOST.", "GCS", "Critical", "DockMessages", false);

            // say alert
            SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY LOST");
        }

        private void Cs_OnTelemetryRecover(object sender, EventArgs e)
        {
            // TelemetryRecoverEventArgs carries the outage length, shown as for example "TELEMETRY
            // REGAINED. 12s"; any other EventArgs gives the same message without a duration.
            if (e is GDMavlink.MAVCurrentState.TelemetryRecoverEventArgs args)
            {
                // Log message with "Telemetry recovered"
                MessageColorManager.AddMessage($"TELEMETRY REGAINED. {args.TelemetryLostSeconds}s", "GCS", "Warning", "DockMessages", false);


                // say alert
                SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY REGAINED");
            }
            else
            {
                // Log message with "Telemetry recovered"
                MessageColorManager.AddMessage("TELEMETRY REGAINED.", "GCS", "Warning", "DockMessages", false);

                // say alert
                SpeechEngine.SpeechEngine.GetInstance().Say("TELEMETRY REGAINED");
            }
        }

        private void Cs_OnArmingStateChanged(object sender, bool isArmed)
        {
            // Log message with arming state change
            if (isArmed)
            {
                // ID check
                if (MainView.MavConnection.CurrentState.NextWaypoint != 1)
                {
                    MessageColorManager.AddMessage("WAYPOINT ID IS NOT 1.", "GCS", "Warning", "DockMessages", false);
                }
            }
        }

        /// <summary>
        /// Clears only the displayed text. Stored messages stay in MessageColorManager and fill the
        /// box again at the next connect.
        /// </summary>
        private void clearMessagesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The menu click already runs on the UI thread, so the box is cleared directly
                // without Invoke.
                MessagesBox.Clear();
            }
            catch(Exception ex)
            {
                MainView.log.Error("DockMessages: clear messages failed.", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the box and its context menu. Colours are read once from ColorTheme according to
        /// MainView.isDayMode, so in this code they are fixed at construction.
        /// </summary>
        private void InitializeComponent()
        {
            Color foreColor = MainView.isDayMode
                ? ColorTheme.Colors[ColorTheme.ColorScheme.Night].ForeColor
                : ColorTheme.Colors[ColorTheme.ColorScheme.Day].ForeColor;
            Color backColor = MainView.isDayMode
                ? ColorTheme.Colors[ColorTheme.ColorScheme.Night].BackColor
                : ColorTheme.Colors[ColorTheme.ColorScheme.Day].BackColor;

            this.MessagesBox = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true, BackColor = backColor, ForeColor = foreColor };
            this.DockMessagesMenu = new DarkContextMenu();
            this.clearMessagesToolStripMenuItem = new ToolStripMenuItem();
            this.DockMessagesMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // MessagesBox
            // 
            this.MessagesBox.BorderStyle = BorderStyle.FixedSingle;
            this.MessagesBox.ContextMenuStrip = this.DockMessagesMenu;
            this.MessagesBox.Cursor = Cursors.Arrow;
            this.MessagesBox.Dock = DockStyle.Fill;
            this.MessagesBox.Font = new Font("Consolas", 8.25F, FontStyle.Bold);
            this.MessagesBox.Location = new Point(0, 25);
            this.MessagesBox.Multiline = true;
            this.MessagesBox.Name = "MessagesBox";
            this.MessagesBox.ReadOnly = true;
            this.MessagesBox.Size = new Size(294, 276);
            this.MessagesBox.TabIndex = 4;
            // 
            // DockMessagesMenu
            // 
            this.DockMessagesMenu.Items.AddRange(new ToolStripItem[] {
            this.clearMessagesToolStripMenuItem});
            this.DockMessagesMenu.Name = "DockMessagesMenu";
            this.DockMessagesMenu.Size = new Size(181, 48);
            // 
            // clearMessagesToolStripMenuItem
            // 
            this.clearMessagesToolStripMenuItem.ForeColor = Color.FromArgb(220, 220, 220);
            this.clearMessagesToolStripMenuItem.Name = "clearMessagesToolStripMenuItem";
            this.clearMessagesToolStripMenuItem.Size = new Size(180, 22);
            this.clearMessagesToolStripMenuItem.Text = "Clear messages";
            this.clearMessagesToolStripMenuItem.Click += new EventHandler(this.clearMessagesToolStripMenuItem_Click);
            // 
            // DockMessages
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.MessagesBox);
            this.DefaultDockArea = DarkDockArea.Left;
            this.DockText = L.GetResourceValue("Messages");
            this.Name = "DockMessages";
            this.SerializationKey = "DockMessages";
            this.Size = new Size(294, 301);
            this.DockMessagesMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
