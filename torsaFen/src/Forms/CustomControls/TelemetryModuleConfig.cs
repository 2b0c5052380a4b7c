/*
 * Holds the look of telemetry modules as a section/key table and reads typed values from it,
 * falling back to a caller-given default. A section can be a plain dictionary or a Json.NET
 * JObject, so sections replaced by parsed JSON are read the same way.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Look of the telemetry modules. These are the defaults; DockTelemetry merges
    /// TelemetryModulesConfig.json into them at start. Sections are nested dictionaries so the
    /// merge goes key by key; TelemetryModule reads the values whenever it draws a value.
    /// </summary>
    public static class TelemetryModuleConfig
    {
        /// <summary>
        /// The table is public and mutable. Every read goes to it directly, so edits apply at the
        /// next read.
        /// </summary>
        public static Dictionary<string, object> telemetryModuleConfigs = new Dictionary<string, object>
        {
            { "Font", new Dictionary<string, object>
                {
                    { "Family", "Calibri" },
                    { "CaptionSize", 8.25 },
                    { "ValueMaxSize", 20.0 },
                    { "ValueMinSize", 7.0 }
                }
            },
            { "Colors", new Dictionary<string, object>
                {
                    { "Caption", "#B4B4B4" },
                    { "Value", "#DCDCDC" },
                    { "BelowMin", "#FF4040" },
                    { "AboveMax", "#FFA500" }
                }
            }
        };

        internal static T Get<T>(string section, string key, T fallback)
        {
            try
            {
                object sectionValue;
                if (!telemetryModuleConfigs.TryGetValue(section, out sectionValue))
                    return fallback;

                object value = null;
                if (sectionValue is Dictionary<string, object> dict)
                    dict.TryGetValue(key, out value);
                else if (sectionValue is JObject obj)
                    value = obj[key]?.ToObject<object>();

                // Converts with Convert.ChangeType in invariant culture, so the stored double 8.25
                // comes back as 8.25f from Get<float>. A missing key or a JSON null returns the
                // fallback.
                return value == null ? fallback : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Any failure, such as a value that cannot be converted to T, returns the fallback
                // instead of throwing.
                return fallback;
            }
        }

        internal static Color GetColor(string key, Color fallback)
        {
            try
            {
                string text = Get<string>("Colors", key, null);
                // Colors come only from the Colors section, as HTML strings such as #B4B4B4 or
                // named colors. A missing key gives the fallback, and unparsable text falls to the
                // catch.
                return text == null ? fallback : ColorTranslator.FromHtml(text);
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
