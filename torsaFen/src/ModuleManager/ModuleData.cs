/*
 * Plain data holder for one module's descriptive text, identifier, two version strings and file
 * location, with no logic of its own.
 */
using System;

namespace torsaFen.ModuleManager
{
    public class ModuleData
    {
        public string Title { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string Company { get; set; }
        public Guid Guid { get; set; }
        public string AssemblyVersion { get; set; }
        public string AssemblyFileVersion { get; set; }
        public string FilePathUri { get; set; }
    }
}
