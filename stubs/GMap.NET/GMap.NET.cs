// Stand-in for the GMap.NET map library (core types: coordinates, cache mode, cache clean).
// No tiles are fetched or cached here; the map control draws a plain map.
using System;
using System.Collections.Generic;
using System.IO;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng a, PointLatLng b) => a.Lat == b.Lat && a.Lng == b.Lng;
        public static bool operator !=(PointLatLng a, PointLatLng b) => !(a == b);
        public override bool Equals(object obj) => obj is PointLatLng p && p == this;
        public override int GetHashCode() => Lat.GetHashCode() ^ (Lng.GetHashCode() * 397);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{Lat={0}, Lng={1}}}", Lat, Lng);
    }

    /// <summary>A pixel position on the control.</summary>
    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }
        public long Y { get; set; }
    }

    public enum AccessMode
    {
        ServerAndCache,
        ServerOnly,
        CacheOnly
    }

    public enum GeoCoderStatusCode
    {
        OK,
        NoGeocoder
    }

    public enum MouseWheelZoomType
    {
        ViewCenter,
        MousePositionWithoutCenter
    }

    public class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    /// <summary>Map-wide settings: access mode and the tile caches.</summary>
    public class GMaps : Singleton<GMaps>
    {
        public AccessMode Mode { get; set; } = AccessMode.ServerAndCache;
        public TileCache PrimaryCache { get; } = new TileCache();
        public MemoryCache MemoryCache { get; } = new MemoryCache();
        public bool CacheOnIdleRead { get; set; }
        public bool BoostCacheEngine { get; set; }
    }

    /// <summary>The tile cache folder (the control's CacheLocation).</summary>
    public class TileCache
    {
        public string CacheLocation { get; set; }

        /// <summary>Deletes the cache folder; throws when it cannot be deleted.</summary>
        public void CleanCache()
        {
            if (!string.IsNullOrEmpty(CacheLocation) && Directory.Exists(CacheLocation))
                Directory.Delete(CacheLocation, true);
        }
    }

    /// <summary>Tiles held in memory (none are fetched here, so it stays empty).</summary>
    public class MemoryCache
    {
        private readonly Dictionary<string, byte[]> tiles = new Dictionary<string, byte[]>();

        public void Clear()
        {
            lock (tiles)
                tiles.Clear();
        }
    }
}
