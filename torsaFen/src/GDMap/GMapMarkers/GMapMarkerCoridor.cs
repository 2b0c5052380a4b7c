/*
 * Draws a corridor as a 3-pixel cyan line over its bounds with no fill, then its calibration
 * locations on top, using the GMapMarkerBounds drawing helpers. The base gets false where the
 * survey marker passes true.
 */
using System.Collections.Generic;
using System.Drawing;
using GMap.NET;
using Utilities;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>A corridor: the line through its bounds and its calibration locations.</summary>
    public class GMapMarkerCoridor : GMapMarkerBounds
    {
        private static readonly Pen Line = new Pen(Color.Cyan, 3);
        private readonly List<PointLatLngAlt> calibrationLocations;

        public GMapMarkerCoridor(PointLatLng p, List<PointLatLngAlt> bounds, List<PointLatLngAlt> calibrationLocations, bool editable)
            : base(p, bounds, false)
        {
            // A null list becomes empty, so OnRender can always hand it to DrawCalibration.
            this.calibrationLocations = calibrationLocations ?? new List<PointLatLngAlt>();
            ShowHandles = editable;
        }

        public override void OnRender(Graphics g)
        {
            DrawShape(g, Line, null);
            DrawCalibration(g, calibrationLocations);
        }
    }
}
