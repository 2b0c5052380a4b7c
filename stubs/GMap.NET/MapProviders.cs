// Stand-in for the GMap.NET map providers. Tiles cannot be fetched, so a provider is only a
// named identity: the map keeps it and callers compare or store its type.
namespace GMap.NET.MapProviders
{
    /// <summary>
    /// Carries only a name, while GMap.NET's providers also have an Id, a projection and
    /// tile-fetching members.
    /// </summary>
    public abstract class GMapProvider
    {
        protected GMapProvider(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class GoogleHybridMapProvider : GMapProvider
    {
        public static readonly GoogleHybridMapProvider Instance = new GoogleHybridMapProvider();
        private GoogleHybridMapProvider() : base("GoogleHybrid") { }
    }

    public class GoogleTerrainMapProvider : GMapProvider
    {
        public static readonly GoogleTerrainMapProvider Instance = new GoogleTerrainMapProvider();
        private GoogleTerrainMapProvider() : base("GoogleTerrain") { }
    }

    public class OpenStreetMapProvider : GMapProvider
    {
        public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider();
        private OpenStreetMapProvider() : base("OpenStreetMap") { }
    }

    public class BingHybridMapProvider : GMapProvider
    {
        public static readonly BingHybridMapProvider Instance = new BingHybridMapProvider();
        private BingHybridMapProvider() : base("BingHybrid") { }
    }

    public class OpenSeaMapHybridProvider : GMapProvider
    {
        public static readonly OpenSeaMapHybridProvider Instance = new OpenSeaMapHybridProvider();
        private OpenSeaMapHybridProvider() : base("OpenSeaMapHybrid") { }
    }

    public class EmptyProvider : GMapProvider
    {
        public static readonly EmptyProvider Instance = new EmptyProvider();
        private EmptyProvider() : base("Empty") { }
    }

    /// <summary>Tiles read from a local folder.</summary>
    public class FileSystemMapProvider : GMapProvider
    {
        public FileSystemMapProvider(string folder) : base("FileSystem")
        {
            Folder = folder;
        }

        public string Folder { get; }
    }
}
