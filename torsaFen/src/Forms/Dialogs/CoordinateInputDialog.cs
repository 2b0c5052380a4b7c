/*
 * Collects a named point and keeps the entered values only when both coordinates parse and fall in
 * range. Latitude and Longitude start as the constructor's values and stay that way if the user
 * cancels.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DarkUI.Controls;
using torsaFen.GDCommon;

namespace torsaFen.Forms.Dialogs
{
    /// <summary>
    /// Asks for a named point: name, latitude and longitude in decimal degrees. The caller shows
    /// it with ShowDialog() and reads PointName, Latitude and Longitude after OK.
    /// </summary>
    public class CoordinateInputDialog : Form
    {
        private DarkLabel LBL_Prompt;
        private DarkLabel LBL_Error;
        private TextBox TXT_Name;
        private TextBox TXT_Latitude;
        private TextBox TXT_Longitude;
        private DarkButton BTN_Ok;
        private DarkButton BTN_Cancel;

        public string PointName { get; private set; } = "";
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        /// <summary>
        /// Latitude and Longitude must be set before InitializeComponent, which reads them to
        /// pre-fill the text boxes with seven decimals in invariant format.
        /// </summary>
        public CoordinateInputDialog(string prompt, string title, double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
            InitializeComponent(prompt, title);
        }

        private void InitializeComponent(string prompt, string title)
        {
            var colors = FixedDialog.Setup(this, title, new Size(360, 185));

            LBL_Prompt = new DarkLabel { Text = prompt, Location = new Point(10, 8), Size = new Size(340, 20) };
            TXT_Name = AddRow("Name", "", 32, colors);
            TXT_Latitude = AddRow("Latitude", Latitude.ToString("0.0000000", CultureInfo.InvariantCulture), 60, colors);
            TXT_Longitude = AddRow("Longitude", Longitude.ToString("0.0000000", CultureInfo.InvariantCulture), 88, colors);
            LBL_Error = new DarkLabel { Location = new Point(10, 116), Size = new Size(340, 20), ForeColor = Color.Red };
            BTN_Ok = new DarkButton { Text = "OK", Location = new Point(190, 148), Size = new Size(75, 26) };
            BTN_Cancel = new DarkButton { Text = "Cancel", Location = new Point(275, 148), Size = new Size(75, 26) };
            BTN_Ok.Click += BTN_Ok_Click;
            BTN_Cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
            Controls.AddRange(new Control[] { LBL_Prompt, LBL_Error, BTN_Ok, BTN_Cancel });
            AcceptButton = BTN_Ok;
            CancelButton = BTN_Cancel;
        }

        /// <summary>
        /// Adds a caption and a text box at the given y; the caption is 3 px lower so its text
        /// lines up with the box. Rows are added to Controls before the shared AddRange.
        /// </summary>
        private TextBox AddRow(string label, string text, int top, ColorTheme.SchemeColors colors)
        {
            Controls.Add(new DarkLabel { Text = label, Location = new Point(10, top + 3), Size = new Size(90, 20) });
            var box = new TextBox { Text = text, Location = new Point(100, top), Size = new Size(250, 20), BackColor = colors.BackColor, ForeColor = colors.ForeColor };
            Controls.Add(box);
            return box;
        }

        /// <summary>
        /// Latitude is checked first and then longitude, with inclusive bounds. A comma counts as
        /// the decimal point, so "47,5" becomes 47.5. On failure the message is shown, the bad box
        /// is focused, and the dialog stays open with the properties unchanged.
        /// </summary>
        private void BTN_Ok_Click(object sender, EventArgs e)
        {
            double lat, lng;
            if (!double.TryParse(TXT_Latitude.Text.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || lat < -90 || lat > 90)
            {
                LBL_Error.Text = "Enter a latitude from -90 up to 90.";
                TXT_Latitude.Focus();
                return;
            }
            if (!double.TryParse(TXT_Longitude.Text.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out lng) || lng < -180 || lng > 180)
            {
                LBL_Error.Text = "Enter a longitude from -180 up to 180.";
                TXT_Longitude.Focus();
                return;
            }
            // The name is trimmed and may be empty.
            PointName = TXT_Name.Text.Trim();
            Latitude = lat;
            Longitude = lng;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
