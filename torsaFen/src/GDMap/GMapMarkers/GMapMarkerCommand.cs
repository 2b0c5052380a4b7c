using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>
    /// A mission command (camera, jump, delay, speed, ...) shown as a small labelled box stacked
    /// under (positive offset) or above (negative offset) the navigation point it belongs to.
    /// </summary>
    public class GMapMarkerCommand : GMapMarker
    {
        private const int Step = 18;
        private static readonly Font LabelFont = new Font(FontFamily.GenericSansSerif, 7.5f, FontStyle.Bold);
        private static readonly Brush Fill = new SolidBrush(Color.FromArgb(220, 255, 140, 0));

        public GMapMarkerCommand(PointLatLng p, string tag, string label, int stackOffset) : base(p)
        {
            Tag = tag;
            Label = label;
            Size = new Size(28, 14);
            Offset = new Point(16, stackOffset * Step - 7);
        }

        public string Label { get; }

        public override void OnRender(Graphics g)
        {
            var r = LocalArea;
            g.DrawLine(Pens.Orange, LocalPosition, new Point(r.Left, r.Top + r.Height / 2));
            g.FillRectangle(Fill, r);
            g.DrawRectangle(IsMouseOver ? Pens.White : Pens.Black, r);
            var size = g.MeasureString(Label, LabelFont);
            g.DrawString(Label, LabelFont, Brushes.Black, r.X + (r.Width - size.Width) / 2, r.Y + (r.Height - size.Height) / 2);
        }
    }
}
