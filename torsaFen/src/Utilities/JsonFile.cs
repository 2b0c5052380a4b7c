using System.IO;
using Newtonsoft.Json;

namespace Utilities
{
    /// <summary> Reads and writes objects as JSON files. </summary>
    public static class JsonFile
    {
        /// <summary> A missing file reads as a new, empty T. </summary>
        public static T Read<T>(string path) where T : new()
        {
            if (!File.Exists(path))
                return new T();
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public static void Write(object value, string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
