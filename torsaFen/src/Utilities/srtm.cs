using System;
using System.Collections.Generic;
using System.IO;

namespace Utilities
{
    /// <summary>
    /// Terrain heights (metres above sea level) from SRTM .hgt tiles. The tiles lie in the folder
    /// named by the setting "SrtmDirectory" (default: "srtm" in the user-data folder), one file per
    /// 1x1 degree cell named after its south-west corner, e.g. N45E007.hgt: big-endian 16-bit
    /// samples, 1201 or 3601 per row, north row first.
    /// </summary>
    public class srtm
    {
        public class altresponce
        {
            /// <summary> Answer where no tile (or no sample) is. </summary>
            public static readonly altresponce Invalid = new altresponce();

            public double alt;
        }

        private class Tile
        {
            public short[] Samples;
            public int Size;
        }

        // Loaded tiles by file name; null marks a tile that is not there.
        private static readonly Dictionary<string, Tile> tiles = new Dictionary<string, Tile>();

        private static string TileFolder
        {
            get
            {
                string dir = Settings.Instance["SrtmDirectory"];
                return string.IsNullOrEmpty(dir) ? Path.Combine(Settings.GetUserDataDirectory(), "srtm") : dir;
            }
        }

        /// <summary>
        /// Height at the point, interpolated between the four samples around it. zoom is the map
        /// zoom of the caller; the tiles have one resolution, so it does not change the answer.
        /// </summary>
        public static altresponce getAltitude(double lat, double lng, double zoom = 16)
        {
            if (double.IsNaN(lat) || double.IsNaN(lng) || Math.Abs(lat) >= 90 || Math.Abs(lng) > 180)
                return altresponce.Invalid;

            int latBase = (int)Math.Floor(lat);
            int lngBase = (int)Math.Floor(lng);
            Tile tile = GetTile(latBase, lngBase);
            if (tile == null)
                return altresponce.Invalid;

            double x = (lng - lngBase) * (tile.Size - 1);
            double y = (latBase + 1 - lat) * (tile.Size - 1);
            int x0 = Math.Min((int)x, tile.Size - 2);
            int y0 = Math.Min((int)y, tile.Size - 2);
            double fx = x - x0, fy = y - y0;

            short s00 = tile.Samples[y0 * tile.Size + x0];
            short s10 = tile.Samples[y0 * tile.Size + x0 + 1];
            short s01 = tile.Samples[(y0 + 1) * tile.Size + x0];
            short s11 = tile.Samples[(y0 + 1) * tile.Size + x0 + 1];
            // -32768 marks a void sample.
            if (s00 == short.MinValue || s10 == short.MinValue || s01 == short.MinValue || s11 == short.MinValue)
                return altresponce.Invalid;

            double top = s00 + (s10 - s00) * fx;
            double bottom = s01 + (s11 - s01) * fx;
            return new altresponce { alt = top + (bottom - top) * fy };
        }

        /// <summary>
        /// Drops the loaded tiles (called when the program closes). Later queries load them again.
        /// </summary>
        public static void StopRunner()
        {
            lock (tiles)
                tiles.Clear();
        }

        private static string TileName(int latBase, int lngBase)
        {
            return string.Format("{0}{1:00}{2}{3:000}.hgt",
                latBase >= 0 ? "N" : "S", Math.Abs(latBase),
                lngBase >= 0 ? "E" : "W", Math.Abs(lngBase));
        }

        private static Tile GetTile(int latBase, int lngBase)
        {
            string name = TileName(latBase, lngBase);
            lock (tiles)
            {
                Tile tile;
                if (tiles.TryGetValue(name, out tile))
                    return tile;

                tile = LoadTile(Path.Combine(TileFolder, name));
                tiles[name] = tile;
                return tile;
            }
        }

        private static Tile LoadTile(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return null;
                byte[] data = File.ReadAllBytes(path);
                int size = (int)Math.Round(Math.Sqrt(data.Length / 2));
                if (size < 2 || size * size * 2 != data.Length)
                    return null;
                var samples = new short[size * size];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = (short)((data[2 * i] << 8) | data[2 * i + 1]);
                return new Tile { Samples = samples, Size = size };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
