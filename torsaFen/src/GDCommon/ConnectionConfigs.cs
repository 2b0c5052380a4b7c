using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen.GDCommon
{
    /// <summary> The saved connections: every .uav file of the user-data folder. </summary>
    public class ConnectionConfigs
    {
        private static readonly ConnectionConfigs instance = new ConnectionConfigs();

        public static ConnectionConfigs GetInstance() => instance;

        public List<ConnectionConfig> Configs { get; set; } = new List<ConnectionConfig>();

        public int Count => Configs.Count;

        /// <summary> Never null: an unknown name gives an empty config (Name null). </summary>
        public ConnectionConfig GetByName(string name)
        {
            return Configs.Find(x => x.Name == name) ?? new ConnectionConfig();
        }

        /// <summary> Re-reads the folder; a config added from elsewhere (a .uav given at start) stays unless the folder has one of its name. </summary>
        public void ReadAllFromDirectory(string path)
        {
            var configs = new List<ConnectionConfig>();
            foreach (string file in Directory.GetFiles(path, "*.uav", SearchOption.TopDirectoryOnly))
            {
                try { configs.Add(ReadFromFile(file)); }
                catch (JsonException) { } // not a connection file
            }
            var added = Configs.Where(c => !fromFolder.Contains(c) && !configs.Any(x => x.Name == c.Name)).ToList();
            fromFolder = new HashSet<ConnectionConfig>(configs);
            Configs = configs.Concat(added).ToList();
        }

        private HashSet<ConnectionConfig> fromFolder = new HashSet<ConnectionConfig>();

        /// <summary> Reads one .uav file; a missing name is taken from the file name. </summary>
        public ConnectionConfig ReadFromFile(string fileName)
        {
            var config = JsonConvert.DeserializeObject<ConnectionConfig>(File.ReadAllText(fileName)) ?? new ConnectionConfig();
            if (string.IsNullOrEmpty(config.Name))
                config.Name = Path.GetFileNameWithoutExtension(fileName);
            config.Address = config.Address ?? "";
            config.Port = config.Port ?? "";
            config.ListeningPort = config.ListeningPort ?? "";
            config.Key = config.Key ?? "";
            config.SystemID = config.SystemID ?? "";
            config.Uavs = config.Uavs ?? new List<UavSystem>();
            return config;
        }

        /// <summary> Writes the config as fileName into the user-data folder. </summary>
        public void WritetoFile(string fileName, ConnectionConfig config)
        {
            File.WriteAllText(Path.Combine(Dir.UserData, fileName), JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
