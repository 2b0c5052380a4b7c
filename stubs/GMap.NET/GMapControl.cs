// Stand-in for the GMap.NET WinForms map control, with the project's own additions (warning
// overlay, wind, zoom-change event). Tiles cannot be fetched, so it paints a plain map: the
// world area in EmptyTileColor, then every overlay (polygons, routes, markers), tool tips,
// warnings, wind and the scale. Position/Zoom are kept in Web Mercator (256-pixel tiles).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
    public class GMapControl : UserControl
    {
        private const double MaxLat = 85.05112878;
        private PointLatLng position;
        private double zoom;
        private GMapProvider mapProvider = EmptyProvider.Instance;
        private GMapMarker hoverMarker;
        private Point mouseDownAt;
        private bool showWarningOverlay;
        private readonly List<Tuple<string, Color>> warnings = new List<Tuple<string, Color>>();

        public GMapControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            Overlays.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (GMapOverlay o in e.NewItems) o.Control = this;
                InvalidateMap();
            };
        }

        public event Action<GMapMarker> OnMarkerEnter;
        public event Action<GMapMarker> OnMarkerLeave;
        public event Action<GMapMarker, MouseEventArgs> OnMarkerClick;
        public event Action<int> onZoomChange;

        public ObservableCollection<GMapOverlay> Overlays { get; } = new ObservableCollection<GMapOverlay>();

        public PointLatLng Position
        {
            get { return position; }
            set
            {
                position = new PointLatLng(Math.Max(-MaxLat, Math.Min(MaxLat, value.Lat)), value.Lng);
                InvalidateMap();
            }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                var z = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (z == zoom) return;
                zoom = z;
                IsZoomChanged = true;
                InvalidateMap();
                onZoomChange?.Invoke((int)zoom);
            }
        }

        public int MinZoom { get; set; } = 0;
        public int MaxZoom { get; set; } = 24;

        public GMapProvider MapProvider
        {
            get { return mapProvider; }
            set { mapProvider = value; InvalidateMap(); }
        }

        public string CacheLocation
        {
            get { return GMaps.Instance.PrimaryCache.CacheLocation; }
            set { GMaps.Instance.PrimaryCache.CacheLocation = value; }
        }

        public bool ForceDoubleBuffer
        {
            get { return DoubleBuffered; }
            set { DoubleBuffered = value; }
        }

        /// <summary>While set, overlay and marker changes do not repaint; Refresh clears it.</summary>
        public bool HoldInvalidation { get; set; }
        public bool IsZoomChanged { get; set; }
        public bool DisableFocusOnMouseEnter { get; set; }
        public bool MapScaleInfoEnabled { get; set; }
        public bool MarkersEnabled { get; set; } = true;
        public bool RoutesEnabled { get; set; } = true;
        public bool PolygonsEnabled { get; set; } = true;
        public bool MouseWheelZoomEnabled { get; set; } = true;
        public MouseWheelZoomType MouseWheelZoomType { get; set; } = MouseWheelZoomType.MousePositionWithoutCenter;
        /// <summary>
        /// Stored but never read in this stub: the library's control pans the map on a drag when
        /// this is set, while this one never pans by itself.
        /// </summary>
        public bool CanDragMap { get; set; } = true;
        public Color EmptyTileColor { get; set; } = Color.Gray;

        // Tile settings kept for the designer; there are no tiles to apply them to.
        public float Bearing { get; set; }
        public bool GrayScaleMode { get; set; }
        public bool NegativeMode { get; set; }
        public HelperLineOptions HelperLineOption { get; set; }
        public int LevelsKeepInMemory { get; set; }
        public int RetryLoadTile { get; set; }
        public ScaleModes ScaleMode { get; set; }
        public Color SelectedAreaFillColor { get; set; }
        public bool ShowTileGridLines { get; set; }

        // Warning overlay and wind (the project's additions).
        public bool ShowWarningOverlay
        {
            get { return showWarningOverlay; }
            set { showWarningOverlay = value; InvalidateMap(); }
        }

        public int GetWarningMessagesCount { get { lock (warnings) return warnings.Count; } }
        public string WindSpeedUnits { get; set; } = "";
        public double WindDirection { get; set; }
        public float WindSpeedTelemetry { get; set; } = float.NaN;

        public void PushWarningMessage(string text) => PushWarningMessage(text, Color.Orange);

        public void PushWarningMessage(string text, Color color)
        {
            lock (warnings) warnings.Add(Tuple.Create(text, color));
            InvalidateMap();
        }

        public void CleanWarningMessages()
        {
            lock (warnings) warnings.Clear();
            InvalidateMap();
        }

        // Web Mercator
        private double MapSize => 256.0 * Math.Pow(2, zoom);

        private Tuple<double, double> ToWorld(PointLatLng p)
        {
            return Tuple.Create((p.Lng + 180) / 360 * MapSize, MercY(p.Lat) * MapSize);
        }

        private PointLatLng FromWorld(double wx, double wy)
        {
            var x = wx / MapSize - 0.5;
            var y = 0.5 - wy / MapSize;
            var lat = 90 - 360 * Math.Atan(Math.Exp(-y * 2 * Math.PI)) / Math.PI;
            return new PointLatLng(lat, 360 * x);
        }

        /// <summary>
        /// Bearing is ignored here, so the result is never rotated; the library's control rotates
        /// the point when Bearing is not zero.
        /// </summary>
        public GPoint FromLatLngToLocal(PointLatLng p)
        {
            var w = ToWorld(p);
            var c = ToWorld(position);
            return new GPoint((long)Math.Round(w.Item1 - c.Item1 + Width / 2.0), (long)Math.Round(w.Item2 - c.Item2 + Height / 2.0));
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            var c = ToWorld(position);
            return FromWorld(c.Item1 + x - Width / 2.0, c.Item2 + y - Height / 2.0);
        }

        private const int FitMargin = 40;

        /// <summary>Centres and zooms so that every marker of the overlay fits (with a margin).</summary>
        public bool ZoomAndCenterMarkers(string overlayId)
        {
            // A null id matches only an overlay whose Id is null here, whereas the library's
            // version takes null to mean the markers of all visible overlays.
            var overlay = Overlays.FirstOrDefault(o => o.Id == overlayId);
            if (overlay == null) return false;
            var pts = overlay.Markers.ToArray().Where(m => m.IsVisible).Select(m => m.Position).ToList();
            if (pts.Count == 0) return false;

            double top = pts.Max(p => p.Lat), bottom = pts.Min(p => p.Lat);
            double left = pts.Min(p => p.Lng), right = pts.Max(p => p.Lng);
            Position = new PointLatLng((top + bottom) / 2, (left + right) / 2);
            int z = MaxZoom;
            for (; z > MinZoom; z--)
            {
                double size = 256.0 * Math.Pow(2, z);
                double w = (right - left) / 360 * size;
                double h = Math.Abs(MercY(top) - MercY(bottom)) * size;
                if (w <= Width - 2 * FitMargin && h <= Height - 2 * FitMargin) break;
            }
            Zoom = z;
            return true;
        }

        private static double MercY(double lat)
        {
            var s = Math.Sin(Math.Max(-MaxLat, Math.Min(MaxLat, lat)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI);
        }

        /// <summary>There is no geocoder here, so a search never succeeds.</summary>
        public GeoCoderStatusCode SetPositionByKeywords(string keys)
        {
            return GeoCoderStatusCode.NoGeocoder;
        }

        /// <summary>Reloads the map; with no tiles this is a repaint.</summary>
        public void ReloadMap()
        {
            Refresh();
        }

        public override void Refresh()
        {
            HoldInvalidation = false;
            base.Refresh();
        }

        internal void InvalidateMap()
        {
            if (HoldInvalidation || !IsHandleCreated) return;
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)Invalidate);
            else
                Invalidate();
        }

        // Painting
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BackColor);
            // the world square, cut to the control
            var c = ToWorld(position);
            double left = Math.Max(0, Width / 2.0 - c.Item1), top = Math.Max(0, Height / 2.0 - c.Item2);
            double right = Math.Min(Width, Width / 2.0 - c.Item1 + MapSize), bottom = Math.Min(Height, Height / 2.0 - c.Item2 + MapSize);
            if (right > left && bottom > top)
                using (var b = new SolidBrush(EmptyTileColor))
                    g.FillRectangle(b, (float)left, (float)top, (float)(right - left), (float)(bottom - top));

            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var o in Overlays.ToArray())
                o.Render(g);

            foreach (var m in Overlays.ToArray().Where(o => o.IsVisible).SelectMany(o => o.Markers.ToArray()))
                if (!string.IsNullOrEmpty(m.ToolTipText) && m.IsVisible &&
                    (m.ToolTipMode == MarkerTooltipMode.Always || (m.ToolTipMode == MarkerTooltipMode.OnMouseOver && m.IsMouseOver)))
                    m.ToolTip.OnRender(g, m.LocalPosition, m.ToolTipText, ClientRectangle);

            if (showWarningOverlay) DrawWarnings(g);
            if (!float.IsNaN(WindSpeedTelemetry)) DrawWind(g);
            if (MapScaleInfoEnabled) DrawScale(g);
            // no tiles here: the map names the provider it would show
            if (MapProvider != null)
                g.DrawString(MapProvider.Name, Font, Brushes.White, Width - g.MeasureString(MapProvider.Name, Font).Width - 6, Height - 18);
            base.OnPaint(e);
        }

        private void DrawWarnings(Graphics g)
        {
            Tuple<string, Color>[] list;
            lock (warnings) list = warnings.ToArray();
            using (var font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold))
            {
                float y = 30;
                foreach (var w in list)
                {
                    var size = g.MeasureString(w.Item1, font);
                    var x = (Width - size.Width) / 2;
                    using (var back = new SolidBrush(Color.FromArgb(160, Color.Black)))
                        g.FillRectangle(back, x - 6, y - 2, size.Width + 12, size.Height + 4);
                    using (var fore = new SolidBrush(w.Item2))
                        g.DrawString(w.Item1, font, fore, x, y);
                    y += size.Height + 6;
                }
            }
        }

        private void DrawWind(Graphics g)
        {
            // The arrow points where the wind blows to (direction is where it comes from).
            var center = new PointF(Width - 45, 45);
            var a = (WindDirection + 180) * Math.PI / 180;
            float dx = (float)Math.Sin(a), dy = (float)-Math.Cos(a);
            using (var back = new SolidBrush(Color.FromArgb(140, Color.Black)))
                g.FillEllipse(back, center.X - 30, center.Y - 30, 60, 60);
            using (var pen = new Pen(Color.White, 3) { CustomEndCap = new AdjustableArrowCap(4, 4) })
                g.DrawLine(pen, center.X - dx * 20, center.Y - dy * 20, center.X + dx * 20, center.Y + dy * 20);
            var text = string.Format("{0:0.0} {1}", WindSpeedTelemetry, WindSpeedUnits);
            using (var font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold))
            {
                var size = g.MeasureString(text, font);
                g.DrawString(text, font, Brushes.White, center.X - size.Width / 2, center.Y + 32);
            }
        }

        private void DrawScale(Graphics g)
        {
            double metersPerPixel = Math.Cos(position.Lat * Math.PI / 180) * 2 * Math.PI * 6378137 / MapSize;
            if (metersPerPixel <= 0) return;
            double meters = metersPerPixel * 100;
            double step = Math.Pow(10, Math.Floor(Math.Log10(meters)));
            double nice = meters / step >= 5 ? 5 * step : meters / step >= 2 ? 2 * step : step;
            float len = (float)(nice / metersPerPixel);
            // top left beside the owner's tool buttons; its panels take the bottom corners
            float x = 60, y = 24;
            using (var pen = new Pen(Color.White, 2))
            {
                g.DrawLine(pen, x, y, x + len, y);
                g.DrawLine(pen, x, y - 5, x, y);
                g.DrawLine(pen, x + len, y - 5, x + len, y);
            }
            var text = nice >= 1000 ? (nice / 1000) + " km" : nice + " m";
            g.DrawString(text, Font, Brushes.White, x + 2, y - 18);
        }

        // Mouse: hover and click on markers, wheel zoom. Panning is done by the owner.
        private GMapMarker MarkerAt(Point p)
        {
            foreach (var o in Overlays.ToArray().Reverse())
            {
                if (!o.IsVisible) continue;
                foreach (var m in o.Markers.ToArray().Reverse())
                    if (m.IsVisible && m.IsHitTestVisible && m.LocalArea.Contains(p))
                        return m;
            }
            return null;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!DisableFocusOnMouseEnter) Focus();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            mouseDownAt = e.Location;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var m = MarkerAt(e.Location);
            if (m != hoverMarker)
            {
                var old = hoverMarker;
                hoverMarker = m;
                if (old != null)
                {
                    old.IsMouseOver = false;
                    OnMarkerLeave?.Invoke(old);
                }
                if (m != null)
                {
                    m.IsMouseOver = true;
                    OnMarkerEnter?.Invoke(m);
                }
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // A context menu opened over the map takes the pointer, but the hovered marker stays
            // picked for the menu's items.
            bool menuOpen = ContextMenuStrip != null && ContextMenuStrip.Visible;
            if (hoverMarker != null && !menuOpen && !ClientRectangle.Contains(PointToClient(Cursor.Position)))
            {
                var old = hoverMarker;
                hoverMarker = null;
                old.IsMouseOver = false;
                OnMarkerLeave?.Invoke(old);
                Invalidate();
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            // A press that moved the mouse was a drag, not a click.
            if (e.Button == MouseButtons.Left && Math.Abs(e.X - mouseDownAt.X) <= 3 && Math.Abs(e.Y - mouseDownAt.Y) <= 3)
            {
                var m = MarkerAt(e.Location);
                if (m != null)
                    OnMarkerClick?.Invoke(m, e);
            }
            base.OnMouseClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MouseWheelZoomEnabled && e.Delta != 0)
            {
                var under = FromLocalToLatLng(e.X, e.Y);
                Zoom = Math.Round(zoom) + Math.Sign(e.Delta);
                // Every other MouseWheelZoomType zooms about the view centre in this stub; in the
                // library, MousePositionAndCenter also moves the point under the mouse to the
                // centre.
                if (MouseWheelZoomType == MouseWheelZoomType.MousePositionWithoutCenter)
                {
                    // keep the point under the mouse where it was
                    var w = ToWorld(under);
                    Position = FromWorld(w.Item1 - (e.X - Width / 2.0), w.Item2 - (e.Y - Height / 2.0));
                }
            }
            base.OnMouseWheel(e);
        }
    }
}
