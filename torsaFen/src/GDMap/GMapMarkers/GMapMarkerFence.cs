/*
 * Draws a polygon geofence centred on the mean of its bound points. Colour, opacity, dash and
 * width come from its type bits and from whether it is the current fence. FenceColor and FencePen
 * are shared with GMapMarkerFenceCircle, so both shapes look alike.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using GMap.NET;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A polygon geofence. Type bit 0: 0 = inclusion, 1 = exclusion; bit 1: active. The current
    /// fence is drawn thicker with its bound handles.
    /// </summary>
    public class GMapMarkerFence : GMapMarkerBounds
    {
        private readonly int type;
        private readonly bool isCurrent;

        public GMapMarkerFence(List<PointLatLngAlt> bounds, int type, bool isCurrent)
            : base(Center(bounds), bounds, true)
        {
            this.type = type;
            this.isCurrent = isCurrent;
            ShowHandles = isCurrent;
        }

        private static PointLatLng Center(List<PointLatLngAlt> bounds)
        {
            // No bounds gives PointLatLng.Empty, because Average would throw on an empty sequence.
            if (bounds == null || bounds.Count == 0) return PointLatLng.Empty;
            return new PointLatLng(bounds.Average(b => b.Lat), bounds.Average(b => b.Lng));
        }

        internal static Color FenceColor(int type) => (type & 1) == 0 ? Color.LimeGreen : Color.Red;

        internal static Pen FencePen(int type, bool isCurrent)
        {
            // Example: type 3 (exclusion, active) on the current fence gives an opaque red 4-pixel
            // solid pen. Type 0 gives a green dashed 2-pixel pen at alpha 130. The caller owns the
            // returned pen and must dispose it.
            var pen = new Pen(Color.FromArgb((type & 2) != 0 ? 255 : 130, FenceColor(type)), isCurrent ? 4 : 2);
            if ((type & 2) == 0) pen.DashStyle = DashStyle.Dash;
            return pen;
        }

        public override void OnRender(Graphics g)
        {
            using (var pen = FencePen(type, isCurrent))
            using (var fill = new SolidBrush(Color.FromArgb(35, FenceColor(type))))
                DrawShape(g, pen, fill);
        }
    }
}
