/*
 * Draws a survey photo footprint as a 4-pixel, partly transparent yellow dot. It takes no mouse
 * hits and never shows a tooltip, and all instances share one static brush.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>A photo footprint point of a survey: a small dot.</summary>
    public class GMapMarkerFootprint : GMapMarker
    {
        private static readonly Brush Fill = new SolidBrush(Color.FromArgb(180, Color.Yellow));

        public GMapMarkerFootprint(PointLatLng p) : base(p)
        {
            IsHitTestVisible = false;
            ToolTipMode = MarkerTooltipMode.Never;
        }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            g.FillEllipse(Fill, p.X - 2, p.Y - 2, 4, 4);
        }
    }
}
