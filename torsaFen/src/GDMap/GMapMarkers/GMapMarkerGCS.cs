/*
 * Draws the ground station as a steel-blue 16 by 10 pixel screen with a white border above a wider
 * white bar, like a laptop, placed around the marker's local position.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>The ground station (laptop) position.</summary>
    public class GMapMarkerGCS : GMapMarker
    {
        public GMapMarkerGCS(PointLatLng p) : base(p)
        {
        }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            g.FillRectangle(Brushes.SteelBlue, p.X - 8, p.Y - 6, 16, 10);
            g.DrawRectangle(Pens.White, p.X - 8, p.Y - 6, 16, 10);
            g.FillRectangle(Brushes.White, p.X - 11, p.Y + 5, 22, 3);
        }
    }
}
