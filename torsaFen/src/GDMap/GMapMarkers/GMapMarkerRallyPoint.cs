/*
 * Draws a rally point as an 18-pixel purple square with a white "R". When a name is set, the name
 * is drawn in white to its right. The bold font is static and shared by all rally points.
 */
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>A rally point: an "R" flag with its name.</summary>
    public class GMapMarkerRallyPoint : GMapMarker
    {
        private static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);

        public GMapMarkerRallyPoint(PointLatLng p, string name) : base(p)
        {
            Name = name;
            // Size and Offset give the marker a 20 by 20 pixel area, shifted by half its size in
            // each direction.
            Size = new Size(20, 20);
            Offset = new Point(-10, -10);
        }

        public string Name { get; }

        public override void OnRender(Graphics g)
        {
            var p = LocalPosition;
            g.FillRectangle(Brushes.MediumOrchid, p.X - 9, p.Y - 9, 18, 18);
            g.DrawRectangle(Pens.Black, p.X - 9, p.Y - 9, 18, 18);
            g.DrawString("R", LabelFont, Brushes.White, p.X - 6, p.Y - 7);
            if (!string.IsNullOrEmpty(Name))
                g.DrawString(Name, LabelFont, Brushes.White, p.X + 12, p.Y - 7);
        }
    }
}
