/*
 * Holds a package's title, description, contents and metadata as plain strings.
 */
namespace torsaFen.ModuleManager
{
    public class ModulePackage
    {
        public string PackageTitle { get; set; }
        public string PackageDescription { get; set; }
        public string PackageContents { get; set; }

        public string Metadata { get; set; }
    }
}
