/*
 * Draws the route's altitude profile with the terrain beneath it. Whenever the map publishes a
 * route, SetRoute turns the lat/lng/alt points into (distance, altitude) pairs and samples SRTM
 * ground height along every leg. It then swaps in the new lists and asks for a repaint. Plot_Paint
 * reads the current lists once, scales them into a margin-framed rectangle, fills the terrain,
 * draws the route line, and labels the axes in display units.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Docking;
using Localization;
using Utilities;

namespace torsaFen.Forms.Docking
{
    /// <summary>
    /// Altitude profile of the planned route (as the map publishes it through
    /// OnFlightRouteGenerated) over the terrain under it (SRTM), both above sea level, against
    /// the distance flown.
    /// </summary>
    public class DockElevationPlot : DarkToolWindow
    {
        LanguageProvider L = new LanguageProvider(typeof(DockElevationPlot));

        // Terrain is sampled along each leg about this often (metres).
        private const double TerrainStep = 30;

        private PlotPanel Plot;
        // Distance (m) and altitude AMSL (m); the terrain may miss points where no tile is.
        private List<PointF> route = new List<PointF>();
        private List<PointF> terrain = new List<PointF>();

        /// <summary>
        /// Double buffering avoids flicker, and ResizeRedraw repaints the whole panel when the dock
        /// is resized.
        /// </summary>
        private class PlotPanel : Panel
        {
            public PlotPanel()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
            }
        }

        public DockElevationPlot()
        {
            InitializeComponent();
            Plot.Paint += Plot_Paint;
            // Subscribes only if the map exists when this window is built.
            if (MainView._dockMap != null)
                MainView._dockMap.OnFlightRouteGenerated += (sender, e) => SetRoute(e.Route);
        }

        /// <summary>
        /// Builds fresh lists and assigns them at the end, so a paint never sees a half-filled
        /// list; BeginInvoke queues the repaint on the UI thread.
        /// </summary>
        private void SetRoute(List<PointLatLngAlt> points)
        {
            var newRoute = new List<PointF>();
            var newTerrain = new List<PointF>();

            // Route altitudes are relative to the planned home.
            double home = MainView.Mission.HomePosition.alt;
            double distance = 0;
            for (int i = 0; i < points.Count; i++)
            {
                PointLatLngAlt p = points[i];
                if (i > 0)
                {
                    PointLatLngAlt from = points[i - 1];
                    double leg = from.GetDistance(p);
                    // A 95 m leg gives (int)3.17 = 3 samples about 31.7 m apart; a leg under 60 m
                    // gives one sample at its end. The leg's start is not resampled because the
                    // previous leg or the first point already covered it.
                    int steps = Math.Max(1, (int)(leg / TerrainStep));
                    for (int s = 1; s <= steps; s++)
                    {
                        double f = (double)s / steps;
                        AddTerrain(newTerrain, distance + leg * f, from.Lat + (p.Lat - from.Lat) * f, from.Lng + (p.Lng - from.Lng) * f);
                    }
                    // Added after sampling, because the samples are offset from the distance at
                    // the leg's start.
                    distance += leg;
                }
                else
                    AddTerrain(newTerrain, 0, p.Lat, p.Lng);
                newRoute.Add(new PointF((float)distance, (float)(home + p.Alt)));
            }

            route = newRoute;
            terrain = newTerrain;
            if (IsHandleCreated)
                BeginInvoke((MethodInvoker)(() => Plot.Invalidate()));
        }

        /// <summary>
        /// Points with no valid SRTM height are skipped, so the terrain polygon simply joins the
        /// neighbours across the gap.
        /// </summary>
        private static void AddTerrain(List<PointF> list, double distance, double lat, double lng)
        {
            srtm.altresponce ground = srtm.getAltitude(lat, lng);
            if (ground != srtm.altresponce.Invalid)
                list.Add(new PointF((float)distance, (float)ground.alt));
        }

        private void Plot_Paint(object sender, PaintEventArgs e)
        {
            // Local copies keep one paint consistent even if SetRoute swaps the fields meanwhile.
            List<PointF> routePoints = route, terrainPoints = terrain;
            Graphics g = e.Graphics;
            var units = MainView.UnitsConverter;
            // Margins are 55 px left for the altitude labels, 10 px top and right, and 25 px
            // bottom for the distance labels.
            Rectangle area = new Rectangle(55, 10, Plot.Width - 65, Plot.Height - 35);

            // DrawLines needs at least two points, and a tiny panel has no room to plot.
            if (routePoints.Count < 2 || area.Width < 10 || area.Height < 10)
            {
                TextRenderer.DrawText(g, L.GetResourceValue("No route"), Font, Plot.ClientRectangle, ForeColor);
                return;
            }

            // The last route point holds the total distance; the minimum of 1 prevents division by
            // zero.
            float maxDistance = Math.Max(1, routePoints[routePoints.Count - 1].X);
            float minAlt = float.MaxValue, maxAlt = float.MinValue;
            foreach (PointF p in routePoints) { minAlt = Math.Min(minAlt, p.Y); maxAlt = Math.Max(maxAlt, p.Y); }
            foreach (PointF p in terrainPoints) { minAlt = Math.Min(minAlt, p.Y); maxAlt = Math.Max(maxAlt, p.Y); }
            // Widens a flat profile: all altitudes at 300 give a range of 295 to 305, which keeps
            // the scale finite.
            if (maxAlt - minAlt < 10) { maxAlt += 5; minAlt -= 5; }

            // Distance maps left to right and altitude bottom to top; a point at half the distance
            // and at minAlt lands at the middle of the bottom edge.
            Func<PointF, PointF> toScreen = p => new PointF(
                area.Left + p.X / maxDistance * area.Width,
                area.Bottom - (p.Y - minAlt) / (maxAlt - minAlt) * area.Height);

            using (var axisPen = new Pen(Color.Gray))
            {
                g.DrawRectangle(axisPen, area);
            }

            if (terrainPoints.Count >= 2)
            {
                // Drops the polygon to the bottom edge at the first and last terrain samples so
                // the fill closes under the ground line.
                var polygon = new List<PointF> { new PointF(toScreen(terrainPoints[0]).X, area.Bottom) };
                terrainPoints.ForEach(p => polygon.Add(toScreen(p)));
                polygon.Add(new PointF(toScreen(terrainPoints[terrainPoints.Count - 1]).X, area.Bottom));
                using (var brush = new SolidBrush(Color.FromArgb(120, 139, 90, 43)))
                    g.FillPolygon(brush, polygon.ToArray());
            }

            using (var routePen = new Pen(Color.FromArgb(0, 200, 255), 2))
                g.DrawLines(routePen, routePoints.ConvertAll(p => toScreen(p)).ToArray());

            string altUnits = units.GetAltitudeUnits, distUnits = units.GetDistanceUnits;
            // Labels are truncated to whole display units by the int cast.
            TextRenderer.DrawText(g, ((int)units.AltitudeToDisplayUnits(maxAlt)).ToString() + " " + altUnits, Font, new Point(2, area.Top), ForeColor);
            TextRenderer.DrawText(g, ((int)units.AltitudeToDisplayUnits(minAlt)).ToString() + " " + altUnits, Font, new Point(2, area.Bottom - 12), ForeColor);
            TextRenderer.DrawText(g, "0", Font, new Point(area.Left, area.Bottom + 4), ForeColor);
            string total = ((int)units.DistanceToDisplayUnits(maxDistance)).ToString() + " " + distUnits;
            Size size = TextRenderer.MeasureText(total, Font);
            // Measured so the total distance ends at the right edge of the plot.
            TextRenderer.DrawText(g, total, Font, new Point(area.Right - size.Width, area.Bottom + 4), ForeColor);
        }

        private void InitializeComponent()
        {
            this.Plot = new PlotPanel();
            this.SuspendLayout();
            this.Plot.Dock = DockStyle.Fill;
            this.Plot.BackColor = Color.FromArgb(60, 63, 65);
            this.Controls.Add(this.Plot);
            this.ForeColor = Color.FromArgb(220, 220, 220);
            this.DefaultDockArea = DarkDockArea.Bottom;
            this.DockText = L.GetResourceValue("Elevation Plot");
            this.Name = "DockElevationPlot";
            this.SerializationKey = "DockElevationPlot";
            this.Size = new Size(600, 230);
            this.ResumeLayout(false);
        }
    }
}
