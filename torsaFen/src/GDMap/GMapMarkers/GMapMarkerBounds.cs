using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// Common part of the shapes drawn from a list of bounds (survey area, corridor line, fence
    /// polygon). The list is the mission item's own, so picking, moving, inserting (at a
    /// mid-point) and deleting a bound edit the item directly.
    /// </summary>
    public abstract class GMapMarkerBounds : GMapMarker
    {
        private static readonly Brush HandleFill = new SolidBrush(Color.White);
        private static readonly Brush MidFill = new SolidBrush(Color.FromArgb(160, Color.White));

        protected readonly List<PointLatLngAlt> bounds;
        private readonly bool closed;

        /// <summary>Index of the picked bound, -1 when none.</summary>
        public int m_selectedIndex = -1;

        protected GMapMarkerBounds(PointLatLng p, List<PointLatLngAlt> bounds, bool closed) : base(p)
        {
            this.bounds = bounds ?? new List<PointLatLngAlt>();
            this.closed = closed;
            IsHitTestVisible = false;
        }

        /// <summary>Whether bound handles are drawn.</summary>
        protected bool ShowHandles { get; set; } = true;

        private int MinCount => closed ? 3 : 2;

        private IEnumerable<int> Edges => Enumerable.Range(0, closed ? bounds.Count : bounds.Count - 1);

        private PointLatLng MidPoint(int i)
        {
            var a = bounds[i];
            var b = bounds[(i + 1) % bounds.Count];
            return new PointLatLng((a.Lat + b.Lat) / 2, (a.Lng + b.Lng) / 2);
        }

        /// <summary>
        /// Picks the bound within tolerance of (dx, dy), an offset from the map centre in pixels.
        /// With delete set the picked bound is removed (a shape keeps its minimum count).
        /// </summary>
        public bool BoundsPicker(int dx, int dy, int tolerance, bool delete)
        {
            m_selectedIndex = -1;
            for (int i = 0; i < bounds.Count; i++)
            {
                if (MarkerPixels.Distance(MarkerPixels.FromCenter(this, bounds[i]), dx, dy) > tolerance) continue;
                if (delete)
                {
                    if (bounds.Count > MinCount)
                        bounds.RemoveAt(i);
                    Overlay?.Control?.Invalidate();
                }
                else
                    m_selectedIndex = i;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A press on the mid-point of an edge inserts a bound there (at the local point x, y) and
        /// picks it for dragging.
        /// </summary>
        public bool MidpointsPicker(int dx, int dy, int x, int y, int tolerance)
        {
            if (bounds.Count < 2) return false;
            foreach (var i in Edges)
            {
                if (MarkerPixels.Distance(MarkerPixels.FromCenter(this, MidPoint(i)), dx, dy) > tolerance) continue;
                var p = Overlay.Control.FromLocalToLatLng(x, y);
                var alt = (bounds[i].Alt + bounds[(i + 1) % bounds.Count].Alt) / 2;
                bounds.Insert(i + 1, new PointLatLngAlt(p.Lat, p.Lng, alt));
                m_selectedIndex = i + 1;
                Overlay.Control.Invalidate();
                return true;
            }
            return false;
        }

        public void MoveSelectedBound(PointLatLng p)
        {
            if (m_selectedIndex < 0 || m_selectedIndex >= bounds.Count) return;
            bounds[m_selectedIndex] = new PointLatLngAlt(p.Lat, p.Lng, bounds[m_selectedIndex].Alt);
            Overlay?.Control?.Invalidate();
        }

        protected void DrawCalibration(Graphics g, List<PointLatLngAlt> points)
        {
            foreach (var c in points)
            {
                var l = MarkerPixels.Local(this, c);
                g.DrawLine(Pens.Yellow, l.X - 5, l.Y, l.X + 5, l.Y);
                g.DrawLine(Pens.Yellow, l.X, l.Y - 5, l.X, l.Y + 5);
            }
        }

        protected Point[] LocalBounds() => bounds.Select(b => MarkerPixels.Local(this, b)).ToArray();

        protected void DrawShape(Graphics g, Pen pen, Brush fill)
        {
            var pts = LocalBounds();
            if (pts.Length < 2) return;
            if (closed && pts.Length > 2)
            {
                if (fill != null) g.FillPolygon(fill, pts);
                g.DrawPolygon(pen, pts);
            }
            else
                g.DrawLines(pen, pts);

            if (!ShowHandles) return;
            foreach (var p in pts)
            {
                g.FillRectangle(HandleFill, p.X - 4, p.Y - 4, 8, 8);
                g.DrawRectangle(Pens.Black, p.X - 4, p.Y - 4, 8, 8);
            }
            foreach (var i in Edges)
            {
                var m = MarkerPixels.Local(this, MidPoint(i));
                g.FillEllipse(MidFill, m.X - 4, m.Y - 4, 8, 8);
            }
        }
    }
}
