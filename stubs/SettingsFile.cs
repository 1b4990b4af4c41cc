// Stand-in for GTA IV's .NET ScriptHook: a small INI reader that does the real work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GTA
{
    public class SettingsFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private SettingsFile(string path) { this.path = path; }

        public static SettingsFile Open(string path) { return new SettingsFile(path); }

        /// <summary>Reads [SECTION] headers and Name=Value lines; a missing file leaves every value at its default.</summary>
        public void Load()
        {
            values.Clear();
            if (!File.Exists(path)) return;
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0 && !line.StartsWith(";"))
                {
                    values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        private T Get<T>(string name, string section, T defaultValue, TryParse<T> parse)
        {
            string text;
            T value;
            return values.TryGetValue(section + "\n" + name, out text) && parse(text, out value) ? value : defaultValue;
        }

        private delegate bool TryParse<T>(string text, out T value);

        public int GetValueInteger(string name, string section, int defaultValue)
        {
            return Get(name, section, defaultValue, (string t, out int v) => int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out v));
        }

        public float GetValueFloat(string name, string section, float defaultValue)
        {
            return Get(name, section, defaultValue, (string t, out float v) => float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out v));
        }

        public bool GetValueBool(string name, string section, bool defaultValue)
        {
            return Get(name, section, defaultValue, bool.TryParse);
        }

        public Keys GetValueKey(string name, string section, Keys defaultValue)
        {
            return Get(name, section, defaultValue, (string t, out Keys v) => Enum.TryParse(t, true, out v) && Enum.IsDefined(typeof(Keys), v));
        }
    }
}
