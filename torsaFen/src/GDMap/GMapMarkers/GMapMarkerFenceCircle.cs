/*
 * Draws a circle geofence as a tinted disc with a fence-coloured ring and a white centre square.
 * The radius is kept in metres and converted to pixels at every render. The marker takes no hits
 * itself, so the map code asks RadiusPicker whether a mouse point lies on the ring. It then passes
 * dragged positions to DragRadius, which stores the new radius and repaints the map.
 */
using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A circle geofence (type bits as GMapMarkerFence). The radius can be picked on the circle
    /// and dragged; the centre is moved through its GMapMarkerRect.
    /// </summary>
    public class GMapMarkerFenceCircle : GMapMarker
    {
        private readonly int type;
        private readonly bool isCurrent;

        public float m_fenceRadius;
        public bool isActive;

        public GMapMarkerFenceCircle(PointLatLng p, float radius, int type, bool isCurrent) : base(p)
        {
            m_fenceRadius = radius;
            this.type = type;
            this.isCurrent = isCurrent;
            isActive = (type & 2) != 0;
            IsHitTestVisible = false;
        }

        public bool RadiusPicker(int dx, int dy, int tolerance)
        {
            var c = MarkerPixels.FromCenter(this, Position);
            var r = MarkerPixels.MetersToPixels(this, Position, m_fenceRadius);
            // True only near the ring, not inside it. With a 50-pixel radius and tolerance 5, a
            // point 53 pixels from the centre is picked; one 10 pixels away is not.
            return Math.Abs(MarkerPixels.Distance(c, dx, dy) - r) <= tolerance;
        }

        public void DragRadius(PointLatLng p)
        {
            // The radius becomes the ground distance in metres from the centre to the dragged
            // point.
            m_fenceRadius = (float)new PointLatLngAlt(Position.Lat, Position.Lng).GetDistance(p);
            Overlay?.Control?.Invalidate();
        }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            var r = MarkerPixels.MetersToPixels(this, Position, m_fenceRadius);
            using (var pen = GMapMarkerFence.FencePen(type, isCurrent))
            using (var fill = new SolidBrush(Color.FromArgb(35, GMapMarkerFence.FenceColor(type))))
            {
                // The fill is drawn before the ring so the outline stays visible over it.
                g.FillEllipse(fill, p.X - r, p.Y - r, 2 * r, 2 * r);
                g.DrawEllipse(pen, p.X - r, p.Y - r, 2 * r, 2 * r);
            }
            g.FillRectangle(Brushes.White, p.X - 4, p.Y - 4, 8, 8);
            g.DrawRectangle(Pens.Black, p.X - 4, p.Y - 4, 8, 8);
        }
    }
}
