// Stand-in for the GMap.NET WinForms pin marker: a coloured pin drawn at the position.
using System.Drawing;

namespace GMap.NET.WindowsForms.Markers
{
    /// <summary>
    /// Only four of the library's pin types exist here, and their numeric values differ from its
    /// enum.
    /// </summary>
    public enum GMarkerGoogleType
    {
        none,
        red_small,
        green_small,
        blue_small
    }

    public class GMarkerGoogle : GMapMarker
    {
        public GMarkerGoogle(PointLatLng p, GMarkerGoogleType type) : base(p)
        {
            Type = type;
            Size = new Size(12, 20);
            Offset = new Point(-6, -20);
        }

        public GMarkerGoogleType Type { get; }

        public override void OnRender(Graphics g)
        {
            if (Type == GMarkerGoogleType.none) return;
            var color = Type == GMarkerGoogleType.red_small ? Color.Red : Type == GMarkerGoogleType.green_small ? Color.LimeGreen : Color.DodgerBlue;
            var p = LocalPosition;
            using (var b = new SolidBrush(color))
            {
                g.FillPolygon(b, new[] { new Point(p.X - 4, p.Y - 13), new Point(p.X + 4, p.Y - 13), p });
                g.FillEllipse(b, p.X - 6, p.Y - 20, 12, 12);
            }
            g.FillEllipse(Brushes.White, p.X - 2, p.Y - 16, 4, 4);
        }
    }
}
