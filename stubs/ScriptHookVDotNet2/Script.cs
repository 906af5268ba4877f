// Stand-in for ScriptHookVDotNet's v2 script base class and settings store: not the real library.
// The host (stubs/GameHost) creates the scripts and raises their events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public int Interval { get; set; }

        /// <summary>
        /// Blocks the whole host for ms milliseconds, so no other script ticks and no command is
        /// read meanwhile; in ScriptHookVDotNet only the calling script pauses while the game runs
        /// on.
        /// </summary>
        public static void Wait(int ms) => System.Threading.Thread.Sleep(ms);

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
    }

    /// <summary>An INI store: [SECTION] and KEY = VALUE lines, names compared without case.</summary>
    public class ScriptSettings
    {
        private readonly string path;
        private readonly List<(string Name, List<(string Key, string Value)> Keys)> sections = new List<(string, List<(string, string)>)>();

        private ScriptSettings(string path) { this.path = path; }

        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings(path);
            if (!File.Exists(path)) return settings;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    settings.Section(section, true);
                }
                else if (line.Contains("="))
                {
                    int at = line.IndexOf('=');
                    settings.Set(section, line.Substring(0, at).Trim(), line.Substring(at + 1).Trim());
                }
            }
            return settings;
        }

        private List<(string Key, string Value)> Section(string name, bool create)
        {
            foreach (var s in sections)
                if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) return s.Keys;
            if (!create) return null;
            var keys = new List<(string, string)>();
            sections.Add((name, keys));
            return keys;
        }

        private void Set(string section, string key, string value)
        {
            var keys = Section(section, true);
            int at = keys.FindIndex(k => string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase));
            if (at < 0) keys.Add((key, value));
            else keys[at] = (keys[at].Key, value);
        }

        public string GetValue(string section, string key, string defaultValue = null)
        {
            var keys = Section(section, false);
            int at = keys?.FindIndex(k => string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase)) ?? -1;
            return at < 0 ? defaultValue : keys[at].Value;
        }

        public T GetValue<T>(string section, string key, T defaultValue)
        {
            string text = GetValue(section, key);
            if (text == null) return defaultValue;
            if (typeof(T) == typeof(string) || typeof(T) == typeof(object)) return (T)(object)text;
            try
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.CurrentCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string section, string key, T value)
            => Set(section, key, Convert.ToString(value, CultureInfo.CurrentCulture) ?? "");

        public void Save()
        {
            File.WriteAllLines(path, sections.SelectMany(s =>
                new[] { $"[{s.Name}]" }.Concat(s.Keys.Select(k => $"{k.Key} = {k.Value}")).Concat(new[] { "" })));
        }
    }
}
