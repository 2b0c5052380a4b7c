using System.Collections.Generic;
using System.IO;
using Utilities;

namespace Translate
{
    /// <summary>
    /// Translation dictionaries (translations/&lt;language&gt;.json beside the program, English text ->
    /// text) and the language chosen in the settings.
    /// </summary>
    public static class Translate
    {
        public const string Folder = "translations";

        private static Dictionary<string, Dictionary<string, string>> dictionaries = new Dictionary<string, Dictionary<string, string>>();

        /// <summary> Two-letter code of the language texts are shown in. </summary>
        public static string Language { get; private set; } = "en";

        public static void ReadTranslation()
        {
            var read = new Dictionary<string, Dictionary<string, string>>();
            foreach (string file in Directory.GetFiles(Path.Combine(Settings.GetRunningDirectory(), Folder), "*.json"))
                read[Path.GetFileNameWithoutExtension(file).ToLowerInvariant()] = JsonFile.Read<Dictionary<string, string>>(file);
            dictionaries = read;

            string language = Settings.Instance["Language"];
            Language = string.IsNullOrEmpty(language) ? "en" : language.Substring(0, 2).ToLowerInvariant();
        }

        /// <summary> The text for key in the current language, or null when there is none. </summary>
        public static string GetText(string key)
        {
            Dictionary<string, string> dictionary;
            string text;
            if (dictionaries.TryGetValue(Language, out dictionary) && dictionary.TryGetValue(key, out text))
                return text;
            return null;
        }
    }
}
