/*
 * Draws a survey area as a 2-pixel lime-green outline over a faint green fill of its bounds, then
 * its calibration locations on top. It uses the GMapMarkerBounds helpers and shows handles only
 * when editable.
 */
using System.Collections.Generic;
using System.Drawing;
using GMap.NET;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>A survey area: the polygon of its bounds and its calibration locations.</summary>
    public class GMapMarkerSurvey : GMapMarkerBounds
    {
        private static readonly Pen Outline = new Pen(Color.LimeGreen, 2);
        private static readonly Brush Fill = new SolidBrush(Color.FromArgb(40, Color.LimeGreen));
        private readonly List<PointLatLngAlt> calibrationLocations;

        public GMapMarkerSurvey(PointLatLng p, List<PointLatLngAlt> bounds, List<PointLatLngAlt> calibrationLocations, bool editable)
            : base(p, bounds, true)
        {
            // A null list becomes empty, so OnRender never passes null to DrawCalibration.
            this.calibrationLocations = calibrationLocations ?? new List<PointLatLngAlt>();
            ShowHandles = editable;
        }

        public override void OnRender(Graphics g)
        {
            DrawShape(g, Outline, Fill);
            DrawCalibration(g, calibrationLocations);
        }
    }
}
