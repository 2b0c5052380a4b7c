// Stand-in for the GMap.NET WinForms marker tool tip: a text box drawn beside a marker.
using System.Drawing;

namespace GMap.NET.WindowsForms.ToolTips
{
    public class GMapToolTip
    {
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);
        public Brush Fill { get; set; } = new SolidBrush(Color.FromArgb(220, 30, 30, 30));
        public Brush Foreground { get; set; } = new SolidBrush(Color.White);
        public Pen Stroke { get; set; } = new Pen(Color.FromArgb(140, Color.White));
        public Size Offset { get; set; } = new Size(14, -14);

        /// <summary>
        /// The library's OnRender takes only Graphics and reads point and text from its marker;
        /// here the caller passes them.
        /// </summary>
        public virtual void OnRender(Graphics g, Point at, string text, Rectangle bounds)
        {
            var size = g.MeasureString(text, Font);
            var r = new RectangleF(at.X + Offset.Width, at.Y + Offset.Height - size.Height, size.Width + 8, size.Height + 6);
            // keep the box inside the control
            if (r.Right > bounds.Right) r.X = at.X - Offset.Width - r.Width;
            if (r.Top < bounds.Top) r.Y = at.Y - Offset.Height;
            g.FillRectangle(Fill, r);
            g.DrawRectangle(Stroke, r.X, r.Y, r.Width, r.Height);
            g.DrawString(text, Font, Foreground, r.X + 4, r.Y + 3);
        }
    }
}
