using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A vehicle as an arrow along its heading, with the horizontal position accuracy as a
    /// circle. The active connection's vehicle is drawn in colour, others in grey.
    /// </summary>
    public class GMapMarkerArrow : GMapMarker
    {
        protected readonly float heading;
        protected readonly bool isActive;
        protected readonly string connectionName;
        protected readonly double accuracy;

        public GMapMarkerArrow(PointLatLng p, float heading, int tag, bool isActive, string connectionName, double accuracy = 0) : base(p)
        {
            this.heading = heading;
            Tag = tag;
            this.isActive = isActive;
            this.connectionName = connectionName;
            this.accuracy = accuracy;
            Size = new Size(40, 40);
            Offset = new Point(-20, -20);
            ToolTipText = connectionName;
        }

        protected Color BodyColor => isActive ? Color.Red : Color.DarkGray;

        // Outline points around (0,0), nose up; rotated by the heading when drawn.
        protected virtual PointF[] Shape => new[] { new PointF(0, -16), new PointF(10, 12), new PointF(0, 6), new PointF(-10, 12) };

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            if (accuracy > 0 && !double.IsNaN(accuracy))
            {
                var r = MarkerPixels.MetersToPixels(this, Position, accuracy);
                using (var b = new SolidBrush(Color.FromArgb(40, BodyColor)))
                    g.FillEllipse(b, p.X - r, p.Y - r, 2 * r, 2 * r);
            }
            double a = heading * Math.PI / 180;
            float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
            var pts = Array.ConvertAll(Shape, s => new PointF(p.X + s.X * cos - s.Y * sin, p.Y + s.X * sin + s.Y * cos));
            using (var b = new SolidBrush(BodyColor))
                g.FillPolygon(b, pts);
            g.DrawPolygon(Pens.Black, pts);
        }
    }
}
