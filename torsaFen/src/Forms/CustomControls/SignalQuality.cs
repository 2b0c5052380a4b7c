/*
 * Paints a five-bar signal meter and two rate lines into a toolbar item. SetValues stores the
 * values and invalidates the item, and OnPaint draws only from the stored fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Toolbar item showing the link quality as five bars (0..100 %) and the receive/transmit
    /// rates in kB/s.
    /// </summary>
    public class SignalQuality : ToolStripItem
    {
        private int quality;
        private float rxKBps, txKBps;

        public void SetValues(int quality, float rxKBps, float txKBps)
        {
            // Clamps quality to 0..100, e.g. 130 is stored as 100 and -5 as 0. The rates are kept
            // as given.
            this.quality = Math.Max(0, Math.Min(100, quality));
            this.rxKBps = rxKBps;
            this.txKBps = txKBps;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int h = Height;

            Color on = quality > 70 ? Color.LimeGreen : quality > 30 ? Color.Orange : Color.Red;
            // Rounds up to whole bars: 45 gives ceil(2.25) = 3 lit bars, 0 lights none, and
            // anything above 80 lights all five.
            int lit = (int)Math.Ceiling(quality / 20.0);
            for (int i = 0; i < 5; i++)
            {
                // Bar i is (i+1)/5 of the height less 6, sitting 3 pixels above the bottom edge.
                // At Height 26 the bars are 4, 8, 12, 16 and 20 pixels tall.
                int barH = (int)((h - 6) * (i + 1) / 5.0);
                Rectangle bar = new Rectangle(3 + i * 6, h - 3 - barH, 4, barH);
                using (SolidBrush brush = new SolidBrush(i < lit ? on : Color.FromArgb(80, 80, 80)))
                    g.FillRectangle(brush, bar);
            }

            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            using (SolidBrush text = new SolidBrush(ForeColor))
            {
                // The text starts at x 36, past the last bar, which ends at 31.
                g.DrawString(string.Format("RX {0:0.0} kB/s", rxKBps), font, text, 36, 1);
                g.DrawString(string.Format("TX {0:0.0} kB/s", txKBps), font, text, 36, h / 2);
            }
        }
    }
}
