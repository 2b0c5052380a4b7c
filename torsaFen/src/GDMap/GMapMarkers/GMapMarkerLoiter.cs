/*
 * Draws a loiter point as a filled dot with its label, and its radius as a circle or, when a yaw
 * is set, a figure eight along that heading. RadiusPicker tests a press against the drawn ring in
 * pixels; DragRadius then rewrites m_loiterRadius, which OnRender reads on the next repaint.
 */
using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A loiter point with its circle (radius in metres, negative = counter-clockwise). With a
    /// yaw set the loiter is a figure eight along that heading. The radius can be picked on the
    /// circle and dragged.
    /// </summary>
    public class GMapMarkerLoiter : GMapMarker
    {
        private static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        private readonly Color color;

        /// <summary>
        /// In metres; the sign gives the direction and is kept by DragRadius, while pixel sizes use
        /// its absolute value.
        /// </summary>
        public int m_loiterRadius;
        public string Label { get; set; }
        private readonly float m_loiterYaw;

        public GMapMarkerLoiter(PointLatLng p, int tag, int radius, float yaw, Color? color) : base(p)
        {
            Tag = tag;
            m_loiterRadius = radius;
            m_loiterYaw = yaw;
            this.color = color ?? Color.DeepSkyBlue;
            Size = new Size(22, 22);
            Offset = new Point(-11, -11);
        }

        public bool RadiusPicker(int dx, int dy, int tolerance)
        {
            // A zero radius has no ring to pick.
            if (m_loiterRadius == 0) return false;
            var c = MarkerPixels.FromCenter(this, Position);
            var r = MarkerPixels.MetersToPixels(this, Position, m_loiterRadius);
            // Picks when the press lies on the ring within tolerance, e.g. a 200 px ring and a
            // press 205 px from the centre with tolerance 8.
            return Math.Abs(MarkerPixels.Distance(c, dx, dy) - r) <= tolerance;
        }

        /// <summary>Sets the radius to the distance of p, keeping the direction (sign).</summary>
        public void DragRadius(PointLatLng p)
        {
            var d = (int)Math.Round(new PointLatLngAlt(Position.Lat, Position.Lng).GetDistance(p));
            // E.g. radius -50 dragged to a point 80.4 m away becomes -80.
            m_loiterRadius = m_loiterRadius < 0 ? -d : d;
            Overlay?.Control?.Invalidate();
        }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            var r = MarkerPixels.MetersToPixels(this, Position, m_loiterRadius);
            using (var pen = new Pen(color, 2))
            {
                // Rings of 2 px or less are skipped, leaving only the dot.
                if (r > 2)
                {
                    if (float.IsNaN(m_loiterYaw))
                        g.DrawEllipse(pen, p.X - r, p.Y - r, 2 * r, 2 * r);
                    else
                        g.DrawPolygon(pen, FigureEight(p, r, m_loiterYaw));
                }
                using (var b = new SolidBrush(Color.FromArgb(200, color)))
                    g.FillEllipse(b, p.X - 10, p.Y - 10, 20, 20);
                g.DrawEllipse(Pens.Black, p.X - 10, p.Y - 10, 20, 20);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                var size = g.MeasureString(Label, LabelFont);
                g.DrawString(Label, LabelFont, Brushes.Black, p.X - size.Width / 2, p.Y - size.Height / 2);
            }
        }

        // Two lobes, r from the centre to each end, along the heading yaw (degrees).
        private static PointF[] FigureEight(Point c, float r, float yaw)
        {
            var pts = new PointF[72];
            double a = yaw * Math.PI / 180;
            for (int i = 0; i < pts.Length; i++)
            {
                double t = i * 2 * Math.PI / pts.Length;
                // across equals r/2 times sin 2t, so each lobe is at most r/2 wide and the path
                // crosses the centre at t of 90 and 270 degrees.
                double along = r * Math.Cos(t), across = r * Math.Sin(t) * Math.Cos(t);
                // Screen y points down: at t = 0 the point is r pixels straight up for yaw 0 and r
                // pixels to the right for yaw 90.
                pts[i] = new PointF((float)(c.X + along * Math.Sin(a) + across * Math.Cos(a)),
                                    (float)(c.Y - along * Math.Cos(a) + across * Math.Sin(a)));
            }
            return pts;
        }
    }
}
