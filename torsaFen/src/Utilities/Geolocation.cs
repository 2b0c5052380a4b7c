/*
 * Keeps the latest position reported by the system location watcher, shared through one lazily
 * created instance. The constructor subscribes to position changes, starts the watcher and seeds
 * the value from the current reading.
 */
using System.Device.Location;
using GMap.NET;

namespace Utilities
{
    /// <summary>
    /// Position of this ground station, from the computer's location device.
    /// </summary>
    public class Geolocation
    {
        private static Geolocation instance;
        private static readonly object instanceLock = new object();

        private readonly GeoCoordinateWatcher watcher = new GeoCoordinateWatcher();
        private PointLatLng location = PointLatLng.Empty;

        public static Geolocation GetInstance()
        {
            // The lock makes racing first callers get the same instance.
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new Geolocation();
                return instance;
            }
        }

        private Geolocation()
        {
            // Subscribed before Start, so the first fix is not missed.
            watcher.PositionChanged += (sender, e) => Update(e.Position.Location);
            watcher.Start();
            // Seeds the value in case a fix is already known; if it is unknown, the value stays
            // Empty.
            Update(watcher.Position.Location);
        }

        /// <summary> Last known position; PointLatLng.Empty while it is unknown. </summary>
        public PointLatLng GetLocation
        {
            get { return location; }
        }

        private void Update(GeoCoordinate coordinate)
        {
            // Unknown readings are ignored, so the last good position is kept rather than cleared.
            if (coordinate != null && !coordinate.IsUnknown)
                location = new PointLatLng(coordinate.Latitude, coordinate.Longitude);
        }
    }
}
