using System;

namespace Localization
{
    /// <summary> Texts in the language chosen in the settings, for one window or class. </summary>
    public class LanguageProvider
    {
        // All classes share the dictionaries of Translate.
        public LanguageProvider(Type owner)
        {
        }

        /// <summary> The translation of key, or key itself when there is none; never null. </summary>
        public string GetResourceValue(string key)
        {
            if (key == null)
                return "";
            return Translate.Translate.GetText(key) ?? key;
        }
    }
}
