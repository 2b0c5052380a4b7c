/*
 * Reads four failsafe action parameters and the return altitude from the vehicle, shows them in
 * combo boxes and a number box, and writes back only the ones the user changed. Read and Write
 * both go through Background, which runs the parameter calls on the thread pool and then, on the
 * UI thread, shows the status text, enables the controls only once read holds values, and redraws
 * every control from read. read therefore holds the last values known on the vehicle: filled by
 * Read and updated by Write for each value the vehicle accepted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;

namespace torsaFen.Forms
{
    /// <summary>
    /// Document page ("SafetyConfigUI") with the vehicle's failsafe settings, read with GetParam; Write sends
    /// the ones the user changed with SetParam.
    /// </summary>
    public class SafetyConfig : DarkDocument
    {
        /// <summary>
        /// One choice in a combo box: the parameter value and the label the box shows through
        /// ToString.
        /// </summary>
        private class Action
        {
            public int Value;
            public string Text;
            public override string ToString() => Text;
        }

        // The PX4 failsafe parameters and their values.
        private static readonly Dictionary<string, (string Title, Action[] Values)> Actions = new Dictionary<string, (string, Action[])>
        {
            { "NAV_DLL_ACT", ("Data link loss", Options(0, "Disabled", 1, "Hold", 2, "Return", 3, "Land", 5, "Terminate", 6, "Lockdown")) },
            { "NAV_RCL_ACT", ("RC loss", Options(1, "Hold", 2, "Return", 3, "Land", 5, "Terminate", 6, "Lockdown")) },
            { "COM_LOW_BAT_ACT", ("Low battery", Options(0, "Warning", 2, "Land", 3, "Return at critical, land at emergency")) },
            { "GF_ACTION", ("Geofence breach", Options(0, "None", 1, "Warning", 2, "Hold", 3, "Return", 4, "Terminate", 5, "Land")) },
        };
        private const string ReturnAltitude = "RTL_RETURN_ALT";

        private readonly Dictionary<string, ComboBox> combos = new Dictionary<string, ComboBox>();
        private readonly NumericUpDown NUM_ReturnAlt;
        private readonly DarkButton BTN_Write;
        private readonly DarkLabel LBL_Status;
        /// <summary>
        /// Last values read from or written to the vehicle; Write compares the controls against it
        /// to find changes.
        /// </summary>
        private readonly Dictionary<string, double> read = new Dictionary<string, double>();

        private static Action[] Options(params object[] pairs)
        {
            // Takes value and label pairs in turn, so Options(0, "Hold", 2, "Return") gives two
            // entries; values must be int and labels string for the casts to succeed.
            return Enumerable.Range(0, pairs.Length / 2).Select(i => new Action { Value = (int)pairs[2 * i], Text = (string)pairs[2 * i + 1] }).ToArray();
        }

        public SafetyConfig()
        {
            DockText = "Emergency actions";
            var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(10) };
            foreach (var a in Actions)
            {
                // Disabled until a Read succeeds, so nothing can be written before the current
                // values are known.
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, Enabled = false };
                combos[a.Key] = combo;
                AddRow(table, a.Value.Title + " (" + a.Key + ")", combo);
            }
            NUM_ReturnAlt = new NumericUpDown { Maximum = 10000, Width = 100, Enabled = false };
            AddRow(table, "Return altitude, m (" + ReturnAltitude + ")", NUM_ReturnAlt);
            BTN_Write = new DarkButton { Text = "Write", Width = 100, Enabled = false };
            AddRow(table, "", BTN_Write);
            LBL_Status = new DarkLabel { Dock = DockStyle.Top, Height = 24, Padding = new Padding(10, 5, 5, 5) };
            Controls.Add(LBL_Status);
            Controls.Add(table);

            BTN_Write.Click += (s, e) => Write();
            // Reads once the handle exists, since Background's continuation needs the UI
            // synchronization context.
            HandleCreated += (s, e) => Read();
        }

        private static void AddRow(TableLayoutPanel table, string text, Control control)
        {
            table.Controls.Add(new DarkLabel { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private void Background(Func<string> work)
        {
            BTN_Write.Enabled = false;
            // The continuation runs on the UI thread through the captured context, so it may touch
            // controls.
            Task.Run(work).ContinueWith(t =>
            {
                LBL_Status.Text = t.Result;
                foreach (var combo in combos.Values)
                    combo.Enabled = read.Count > 0;
                NUM_ReturnAlt.Enabled = BTN_Write.Enabled = read.Count > 0;
                ShowValues(read);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Read()
        {
            var connection = MainView.MavConnection;
            LBL_Status.Text = "Reading...";
            Background(() =>
            {
                var values = new Dictionary<string, double>();
                // Stops at the first parameter the vehicle does not send, or at once with no
                // connection; read is then left unchanged, because values are copied only when all
                // five arrived.
                foreach (string name in Actions.Keys.Concat(new[] { ReturnAltitude }))
                {
                    var param = connection?.GetParam(name);
                    if (param == null)
                        return "The vehicle did not send " + name + ".";
                    values[name] = param.Value;
                }
                lock (read)
                    foreach (var v in values)
                        read[v.Key] = v.Value;
                return "";
            });
        }

        private void ShowValues(Dictionary<string, double> values)
        {
            foreach (var v in values)
            {
                if (v.Key == ReturnAltitude)
                {
                    // Clamped to the box's range of 0 to 10000, so 12000 shows as 10000.
                    NUM_ReturnAlt.Value = Math.Max(NUM_ReturnAlt.Minimum, Math.Min(NUM_ReturnAlt.Maximum, (decimal)v.Value));
                    continue;
                }
                var combo = combos[v.Key];
                combo.Items.Clear();
                combo.Items.AddRange(Actions[v.Key].Values);
                // The value is cast to int, so a fractional value is truncated before matching.
                var current = Actions[v.Key].Values.FirstOrDefault(a => a.Value == (int)v.Value);
                if (current == null)
                    combo.Items.Add(current = new Action { Value = (int)v.Value, Text = "Value " + (int)v.Value });
                combo.SelectedItem = current;
            }
        }

        private void Write()
        {
            var connection = MainView.MavConnection;
            // Only selections that differ from read are sent; an untouched unknown value equals
            // read and is skipped.
            var changed = combos.Where(c => c.Value.SelectedItem != null && ((Action)c.Value.SelectedItem).Value != read[c.Key])
                .ToDictionary(c => c.Key, c => (double)((Action)c.Value.SelectedItem).Value);
            if ((double)NUM_ReturnAlt.Value != read[ReturnAltitude])
                changed[ReturnAltitude] = (double)NUM_ReturnAlt.Value;
            LBL_Status.Text = "Writing...";
            Background(() =>
            {
                var failed = new List<string>();
                foreach (var c in changed)
                {
                    // read is updated only for accepted values, so the final ShowValues shows
                    // rejected ones at their earlier values and the next Write sends them again.
                    if (connection != null && connection.SetParam(c.Key, c.Value))
                        lock (read)
                            read[c.Key] = c.Value;
                    else
                        failed.Add(c.Key);
                }
                // The count covers all changed values and is shown only when none failed.
                return failed.Count > 0 ? "The vehicle did not take " + string.Join(", ", failed) + "." : changed.Count + " values written.";
            });
        }
    }
}
