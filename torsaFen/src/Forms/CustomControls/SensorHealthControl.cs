/*
 * Draws four labelled status boxes side by side in a toolbar item. Each property setter stores its
 * flag and calls Invalidate, so the next paint shows the new state. OnPaint copies the eight flags
 * into parallel arrays indexed by sensor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Toolbar item with one box per sensor (gyro, accelerometer, compass, barometer): grey when
    /// the sensor is not enabled, green when healthy, red when failing.
    /// </summary>
    public class SensorHealthControl : ToolStripItem
    {
        private bool gyroEnabled, accelEnabled, compassEnabled, baroEnabled;
        private bool gyroHealth, accelHealth, compassHealth, baroHealth;

        public bool GyroEnabled { get { return gyroEnabled; } set { gyroEnabled = value; Invalidate(); } }
        public bool AccelEnabled { get { return accelEnabled; } set { accelEnabled = value; Invalidate(); } }
        public bool CompassEnabled { get { return compassEnabled; } set { compassEnabled = value; Invalidate(); } }
        public bool BaroEnabled { get { return baroEnabled; } set { baroEnabled = value; Invalidate(); } }
        public bool GyroHealth { get { return gyroHealth; } set { gyroHealth = value; Invalidate(); } }
        public bool AccelHealth { get { return accelHealth; } set { accelHealth = value; Invalidate(); } }
        public bool CompassHealth { get { return compassHealth; } set { compassHealth = value; Invalidate(); } }
        public bool BaroHealth { get { return baroHealth; } set { baroHealth = value; Invalidate(); } }

        public void SetToolTipText(string text)
        {
            ToolTipText = text;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string[] names = { "GYR", "ACC", "MAG", "BAR" };
            bool[] enabled = { gyroEnabled, accelEnabled, compassEnabled, baroEnabled };
            bool[] health = { gyroHealth, accelHealth, compassHealth, baroHealth };

            // Splits the width, less a 1-pixel margin on each side, into four equal cells. Integer
            // division drops the remainder, e.g. Width 82 gives (82-2)/4 = 20 pixels per cell.
            int cellW = (Width - 2) / 4;
            using (Font font = new Font(FontFamily.GenericSansSerif, 6f, FontStyle.Bold))
            using (StringFormat center = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                for (int i = 0; i < 4; i++)
                {
                    // Each box starts at 1 + i*cellW and is 2 pixels narrower than its cell, which
                    // leaves a gap between boxes. It is inset 4 pixels at top and bottom. With
                    // cellW 20, the box for i=2 covers x 41 to 58.
                    Rectangle box = new Rectangle(1 + i * cellW, 4, cellW - 2, Height - 8);
                    // Enabled is tested first, so a disabled sensor is grey whatever its health
                    // flag holds.
                    Color color = !enabled[i] ? Color.FromArgb(80, 80, 80) : health[i] ? Color.ForestGreen : Color.Firebrick;
                    using (SolidBrush brush = new SolidBrush(color))
                        e.Graphics.FillRectangle(brush, box);
                    // Draws the label in the item's ForeColor, centred in the box on one line.
                    using (SolidBrush text = new SolidBrush(ForeColor))
                        e.Graphics.DrawString(names[i], font, text, box, center);
                }
            }
        }
    }
}
