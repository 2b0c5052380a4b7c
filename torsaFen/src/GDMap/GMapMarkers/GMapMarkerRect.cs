using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// The hover and drag handle of a mission item: a square around the item's own marker
    /// (InnerMarker). The map hit-tests this square; it is outlined while the mouse is over it.
    /// </summary>
    public class GMapMarkerRect : GMapMarker
    {
        private static readonly Pen HoverPen = new Pen(Color.White, 2);

        public GMapMarkerRect(PointLatLng p) : base(p)
        {
            Size = new Size(30, 30);
            Offset = new Point(-15, -15);
        }

        public GMapMarker InnerMarker { get; set; }

        public override void OnRender(Graphics g)
        {
            if (IsMouseOver)
                g.DrawRectangle(HoverPen, LocalArea);
        }
    }
}
