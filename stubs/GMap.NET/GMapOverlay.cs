// Stand-in for the GMap.NET WinForms overlay types: overlays holding markers, routes and
// polygons that the map control paints. Markers paint themselves in OnRender.
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using GMap.NET.WindowsForms.ToolTips;

namespace GMap.NET.WindowsForms
{
    public enum MarkerTooltipMode
    {
        OnMouseOver,
        Never,
        Always
    }

    public enum HelperLineOptions
    {
        DontShow
    }

    public enum ScaleModes
    {
        Fractional
    }

    public class GMapOverlay
    {
        private GMapControl control;

        public GMapOverlay(string id)
        {
            Id = id;
            Markers.CollectionChanged += OnItemsChanged;
            Routes.CollectionChanged += OnItemsChanged;
            Polygons.CollectionChanged += OnItemsChanged;
        }

        public string Id { get; }
        public bool IsVisible { get; set; } = true;
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();
        public ObservableCollection<GMapRoute> Routes { get; } = new ObservableCollection<GMapRoute>();
        public ObservableCollection<GMapPolygon> Polygons { get; } = new ObservableCollection<GMapPolygon>();

        public GMapControl Control
        {
            get { return control; }
            internal set { control = value; control?.InvalidateMap(); }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only markers get their Overlay set here; routes and polygons have no Overlay at all,
            // unlike the library's, which link back to the overlay that holds them.
            if (e.NewItems != null)
                foreach (var m in e.NewItems.OfType<GMapMarker>())
                    m.Overlay = this;
            control?.InvalidateMap();
        }

        internal void Render(Graphics g)
        {
            if (!IsVisible || control == null) return;
            if (control.PolygonsEnabled)
                foreach (var p in Polygons.ToArray())
                    if (p.IsVisible) p.OnRender(g, control);
            if (control.RoutesEnabled)
                foreach (var r in Routes.ToArray())
                    if (r.IsVisible) r.OnRender(g, control);
            if (control.MarkersEnabled)
                foreach (var m in Markers.ToArray())
                    if (m.IsVisible) m.OnRender(g);
        }
    }

    public abstract class GMapMarker
    {
        private PointLatLng position;

        protected GMapMarker(PointLatLng pos)
        {
            position = pos;
        }

        public PointLatLng Position
        {
            get { return position; }
            set { position = value; Overlay?.Control?.InvalidateMap(); }
        }

        public object Tag { get; set; }
        public GMapOverlay Overlay { get; internal set; }
        public bool IsVisible { get; set; } = true;
        public bool IsHitTestVisible { get; set; } = true;
        public bool IsMouseOver { get; internal set; }
        public MarkerTooltipMode ToolTipMode { get; set; } = MarkerTooltipMode.OnMouseOver;
        public string ToolTipText { get; set; }
        public GMapToolTip ToolTip { get; } = new GMapToolTip();

        /// <summary>Hit area size and its offset from LocalPosition.</summary>
        public Size Size { get; set; } = new Size(20, 20);
        public Point Offset { get; set; } = new Point(-10, -10);

        /// <summary>Pixel position of Position on the control.</summary>
        public Point LocalPosition
        {
            get
            {
                var c = Overlay?.Control;
                if (c == null) return Point.Empty;
                var p = c.FromLatLngToLocal(position);
                return new Point((int)p.X, (int)p.Y);
            }
        }

        public Rectangle LocalArea
        {
            get
            {
                var p = LocalPosition;
                return new Rectangle(p.X + Offset.X, p.Y + Offset.Y, Size.Width, Size.Height);
            }
        }

        public virtual void OnRender(Graphics g)
        {
        }
    }

    public class GMapRoute
    {
        public GMapRoute(string name)
        {
            Name = name;
        }

        public GMapRoute(IEnumerable<PointLatLng> points, string name) : this(name)
        {
            Points.AddRange(points);
        }

        public string Name { get; set; }
        public List<PointLatLng> Points { get; } = new List<PointLatLng>();
        public Pen Stroke { get; set; } = new Pen(Color.FromArgb(144, Color.MidnightBlue), 5);
        public bool IsVisible { get; set; } = true;

        protected Point[] LocalPoints(GMapControl control)
        {
            return Points.ToArray().Select(p => { var l = control.FromLatLngToLocal(p); return new Point((int)l.X, (int)l.Y); }).ToArray();
        }

        public virtual void OnRender(Graphics g, GMapControl control)
        {
            var pts = LocalPoints(control);
            if (pts.Length > 1)
                g.DrawLines(Stroke, pts);
        }
    }

    public class GMapPolygon : GMapRoute
    {
        public GMapPolygon(IEnumerable<PointLatLng> points, string name) : base(points, name)
        {
        }

        public Brush Fill { get; set; } = new SolidBrush(Color.FromArgb(60, Color.AliceBlue));

        public override void OnRender(Graphics g, GMapControl control)
        {
            var pts = LocalPoints(control);
            if (pts.Length < 3) return;
            g.FillPolygon(Fill, pts);
            g.DrawPolygon(Stroke, pts);
        }
    }
}
