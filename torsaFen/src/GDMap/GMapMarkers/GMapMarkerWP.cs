using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A round mission point with a short label: waypoints (number), take-off, land, ROI and the
    /// home position ("H"). The home marker shows a red ring when the vehicle returns because of
    /// the fence.
    /// </summary>
    public class GMapMarkerWP : GMapMarker
    {
        private static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        private readonly Color color;
        private readonly bool fenceReturn;

        public GMapMarkerWP(PointLatLng p, int tag, string label, Color? color, bool fenceReturn) : base(p)
        {
            Tag = tag;
            Label = label;
            this.color = color ?? Color.Gold;
            this.fenceReturn = fenceReturn;
            Size = new Size(22, 22);
            Offset = new Point(-11, -11);
        }

        public string Label { get; set; }

        /// <summary>Draws small +/- altitude boxes beside the point.</summary>
        public bool ShowAltButtons { get; set; }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            if (fenceReturn)
                using (var ring = new Pen(Color.Red, 3))
                    g.DrawEllipse(ring, p.X - 15, p.Y - 15, 30, 30);
            using (var b = new SolidBrush(color))
                g.FillEllipse(b, p.X - 10, p.Y - 10, 20, 20);
            g.DrawEllipse(Pens.Black, p.X - 10, p.Y - 10, 20, 20);
            if (!string.IsNullOrEmpty(Label))
            {
                var size = g.MeasureString(Label, LabelFont);
                g.DrawString(Label, LabelFont, Brushes.Black, p.X - size.Width / 2, p.Y - size.Height / 2);
            }
            if (ShowAltButtons)
            {
                g.FillRectangle(Brushes.White, p.X + 13, p.Y - 12, 11, 11);
                g.FillRectangle(Brushes.White, p.X + 13, p.Y + 1, 11, 11);
                g.DrawString("+", LabelFont, Brushes.Black, p.X + 13, p.Y - 13);
                g.DrawString("-", LabelFont, Brushes.Black, p.X + 15, p.Y);
            }
        }
    }
}
