/*
 * Prepares and loads the plug-in DLLs at start-up in three steps that share the user plug-ins
 * directory. The first deletes DLLs whose product name is listed for removal, the second unpacks
 * staged zip packages into that directory, and the third creates an instance of every concrete
 * IPlugin type found there. Each step catches failures per file and appends a line to the shared
 * report instead of stopping, so one bad file does not block the others. The two preparation steps
 * need to run before LoadPlugins, because LoadPlugins only sees what is on disk when it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Utilities;

namespace GDPlugin
{
    /// <summary>
    /// Loads the plug-ins of Settings.GetUserPluginsDirectory(). Before that it deletes the modules
    /// queued for uninstall (to_be_deleted.txt in the user data folder, one product name a line)
    /// and unpacks the module packages the module manager staged. Problems go to the report.
    /// </summary>
    public static class PluginLoader
    {
        // Where ModuleControlUI.DownloadModule puts the packages (zip) to install.
        public static string PendingDirectory
        {
            get { return Path.Combine(Settings.GetUserDataDirectory(), "pending_plugins"); }
        }

        public static void DeletePendingPlugins(ref StringBuilder report)
        {
            string listFile = Path.Combine(Settings.GetUserDataDirectory(), "to_be_deleted.txt");
            if (!File.Exists(listFile))
                return;
            // Blank lines are dropped and duplicates collapse in the set, so a DLL with no product
            // name, which maps to an empty string below, never matches.
            var products = new HashSet<string>(File.ReadAllLines(listFile).Select(l => l.Trim()).Where(l => l.Length > 0));
            string pluginsDir = Settings.GetUserPluginsDirectory();
            if (Directory.Exists(pluginsDir))
            {
                foreach (string file in Directory.GetFiles(pluginsDir, "*.dll"))
                {
                    try
                    {
                        if (products.Contains(FileVersionInfo.GetVersionInfo(file).ProductName ?? ""))
                            File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        report.AppendLine("Plugin " + file + " was not deleted, Error:" + ex.Message);
                    }
                }
            }
            // The list is removed even when a deletion failed or the plug-ins directory is
            // missing, so a product stays queued for one run only.
            File.Delete(listFile);
        }

        public static void ExtractPendingPlugins(ref StringBuilder report)
        {
            if (!Directory.Exists(PendingDirectory))
                return;
            string pluginsDir = Settings.GetUserPluginsDirectory();
            foreach (string package in Directory.GetFiles(PendingDirectory, "*.zip"))
            {
                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(package))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string target = Path.Combine(pluginsDir, entry.FullName);
                            // An entry with an empty file name is a directory entry, and it only
                            // creates the folder.
                            if (entry.Name.Length == 0)
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            // Overwrites an existing file, so a package replaces the files of a
                            // module that is already installed.
                            entry.ExtractToFile(target, true);
                        }
                    }
                    // Reached only when every entry was extracted. On error the package stays in
                    // place and is tried again on the next run, and the files already written stay
                    // as they are.
                    File.Delete(package);
                }
                catch (Exception ex)
                {
                    report.AppendLine("Plugin package " + package + " was not extracted, Error:" + ex.Message);
                }
            }
        }

        // Creates one instance of every public IPlugin class in the plug-in DLLs.
        public static List<IPlugin> LoadPlugins(ref StringBuilder report)
        {
            var plugins = new List<IPlugin>();
            string pluginsDir = Settings.GetUserPluginsDirectory();
            if (!Directory.Exists(pluginsDir))
                return plugins;
            foreach (string file in Directory.GetFiles(pluginsDir, "*.dll"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        // Activator needs a public parameterless constructor. If it or
                        // GetExportedTypes throws, the rest of that DLL is skipped, but plug-ins
                        // already created from it stay in the list.
                        if (type.IsClass && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type))
                            plugins.Add((IPlugin)Activator.CreateInstance(type));
                    }
                }
                catch (Exception ex)
                {
                    report.AppendLine("Plugin file " + file + " was not loaded, Error:" + ex.Message);
                }
            }
            return plugins;
        }
    }
}
