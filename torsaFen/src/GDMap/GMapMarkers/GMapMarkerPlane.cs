using System.Drawing;
using GMap.NET;

namespace torsaFen.GDMap.GMapMarkers
{
    /// <summary>A VTOL vehicle drawn as a plane; picking it selects its connection.</summary>
    public class GMapMarkerPlane : GMapMarkerArrow
    {
        public GMapMarkerPlane(PointLatLng p, float heading, int tag, bool isActive, string connectionName, double accuracy = 0)
            : base(p, heading, tag, isActive, connectionName, accuracy)
        {
        }

        protected override PointF[] Shape => new[]
        {
            new PointF(0, -16), new PointF(2, -10), new PointF(2, -4), new PointF(16, 2), new PointF(16, 5), new PointF(2, 2),
            new PointF(2, 10), new PointF(6, 14), new PointF(-6, 14), new PointF(-2, 10), new PointF(-2, 2),
            new PointF(-16, 5), new PointF(-16, 2), new PointF(-2, -4), new PointF(-2, -10)
        };

        /// <summary>True when (dx, dy), an offset from the map centre, is on the plane.</summary>
        public bool PickMarker(int dx, int dy, ref string connectionName)
        {
            if (MarkerPixels.Distance(MarkerPixels.FromCenter(this, Position), dx, dy) > 20) return false;
            connectionName = this.connectionName;
            return true;
        }
    }
}
