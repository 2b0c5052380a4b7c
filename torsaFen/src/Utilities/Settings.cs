/*
 * Process-wide key/value store of strings, loaded from and saved to an XML file under the user's
 * documents folder. Access to the dictionary is locked, so threads can read and write it
 * concurrently. Typed getters parse the stored strings. Static helpers build the program's data
 * folders, and some of them create those folders on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Utilities
{
    /// <summary>
    /// Program settings: string values by key, kept in torsafen_config.xml in the user-data folder.
    /// </summary>
    public class Settings
    {
        public const string FileName = "torsafen_config.xml";

        /// <summary>
        /// Shared store; it stays empty until Load is called.
        /// </summary>
        public static Settings Instance { get; } = new Settings();

        /// <summary> Link state as last seen by the map window. </summary>
        public static bool IsConnected { get; set; }

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary> Returns null when the key is missing. </summary>
        public string this[string key]
        {
            get
            {
                lock (values)
                    return values.TryGetValue(key, out string value) ? value : null;
            }
            set
            {
                lock (values)
                    values[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        /// <summary>
        /// int.Parse throws when the key is missing (null) or the text is not a number. Parsing
        /// uses the current culture, and so do GetDouble and GetFloat.
        /// </summary>
        public int GetInt32(string key)
        {
            return int.Parse(this[key]);
        }

        public double GetDouble(string key)
        {
            return double.Parse(this[key]);
        }

        public float GetFloat(string key)
        {
            return float.Parse(this[key]);
        }

        /// <summary> Folder of the telemetry CSV logs. </summary>
        public string LogDir
        {
            get { return GetDefaultLogDir(); }
        }

        public static string GetUserDataDirectory()
        {
            // Creating the folder here means every path built from it has an existing parent.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsaFen");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string GetRunningDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string GetUserPluginsDirectory()
        {
            // Only the folder path is built; the plugins and mapcache folders themselves are not
            // created here.
            return Path.Combine(GetUserDataDirectory(), "plugins");
        }

        public static string GetMapCacheDirectory()
        {
            return Path.Combine(GetUserDataDirectory(), "mapcache");
        }

        public static string GetDefaultLogDir()
        {
            string dir = Path.Combine(GetUserDataDirectory(), "logs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string ConfigFile
        {
            get { return Path.Combine(GetUserDataDirectory(), FileName); }
        }

        public void Load()
        {
            // When there is no file, the values already in memory are kept as they are.
            if (!File.Exists(ConfigFile))
                return;
            var doc = new XmlDocument();
            doc.Load(ConfigFile);
            lock (values)
            {
                // File entries overwrite matching keys and leave other keys alone. If a key
                // appears twice, the later element wins.
                foreach (XmlElement node in doc.DocumentElement.GetElementsByTagName("setting"))
                    values[node.GetAttribute("key")] = node.InnerText;
            }
        }

        public void Save()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("settings");
            doc.AppendChild(root);
            lock (values)
            {
                foreach (var pair in values)
                {
                    // Keys set to null are left out of the file, so they are gone after the next
                    // Load.
                    if (pair.Value == null)
                        continue;
                    XmlElement node = doc.CreateElement("setting");
                    node.SetAttribute("key", pair.Key);
                    node.InnerText = pair.Value;
                    root.AppendChild(node);
                }
            }
            // Rewrites the whole file from memory.
            doc.Save(ConfigFile);
        }
    }
}
