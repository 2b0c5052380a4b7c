// Stand-in for System.Device (absent under Mono): System.Device.Location. The location device is
// the environment variable GCS_LOCATION="lat,lng" (decimal degrees, '.' as decimal point); without
// it the watcher has no data and reports an unknown position.
using System.Globalization;

namespace System.Device.Location
{
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public enum GeoPositionAccuracy { Default, High }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate() { Latitude = double.NaN; Longitude = double.NaN; Altitude = double.NaN; }

        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN) { }

        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            if (latitude < -90 || latitude > 90) throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180) throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        /// <summary>
        /// Unlike System.Device, these setters accept any value. System.Device throws
        /// ArgumentOutOfRangeException for a latitude outside -90..90 or a longitude outside
        /// -180..180.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; } = double.NaN;

        public bool IsUnknown => double.IsNaN(Latitude) || double.IsNaN(Longitude);

        /// <summary>Great-circle distance in metres.</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (IsUnknown || other == null || other.IsUnknown)
                throw new ArgumentException("The coordinate's latitude or longitude is not a number.");
            const double R = 6376500.0;
            double dLat = (other.Latitude - Latitude) * Math.PI / 180, dLng = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(other.Latitude * Math.PI / 180) * Math.Pow(Math.Sin(dLng / 2), 2);
            return R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public override string ToString()
        {
            return IsUnknown ? "Unknown" : Latitude.ToString(CultureInfo.InvariantCulture) + ", " + Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default) { }

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { DesiredAccuracy = desiredAccuracy; }

        public GeoPositionAccuracy DesiredAccuracy { get; }
        /// <summary>
        /// MovementThreshold is stored but never read, since each start reports at most one
        /// position.
        /// </summary>
        public double MovementThreshold { get; set; }
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.NoData;
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start() { Start(false); }

        public void Start(bool suppressPermissionPrompt) { TryStart(suppressPermissionPrompt, TimeSpan.Zero); }

        /// <summary>Reads the device; true when a position is available.</summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            // TryStart ignores the timeout and the prompt flag. It reads the device once, on the
            // calling thread, and raises StatusChanged and PositionChanged before it returns.
            // System.Device instead acquires in the background and keeps raising PositionChanged
            // as the position moves.
            GeoCoordinate location = ReadDevice();
            if (location == null)
            {
                SetStatus(GeoPositionStatus.NoData);
                return false;
            }
            SetStatus(GeoPositionStatus.Initializing);
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location);
            SetStatus(GeoPositionStatus.Ready);
            PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            return true;
        }

        public void Stop()
        {
            SetStatus(GeoPositionStatus.Disabled);
        }

        public void Dispose() { Stop(); }

        void SetStatus(GeoPositionStatus status)
        {
            if (Status == status) return;
            Status = status;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
        }

        static GeoCoordinate ReadDevice()
        {
            string text = Environment.GetEnvironmentVariable("GCS_LOCATION");
            if (string.IsNullOrWhiteSpace(text)) return null;
            string[] parts = text.Split(',');
            double lat, lng;
            if (parts.Length < 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lng)
                || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
                return null;
            return new GeoCoordinate(lat, lng);
        }
    }
}
