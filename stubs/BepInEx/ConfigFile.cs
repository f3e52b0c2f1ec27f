// Stand-in for BepInEx.Configuration's ConfigFile: a settings file of [Section] headers and
// commented Key = Value lines, bound to typed entries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Values read from the file that no entry is bound to; written back on Save.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Returns the entry already bound to the key, or a new one holding the file's value if it has one.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            ConfigDefinition definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out ConfigEntryBase existing)) return (ConfigEntry<T>)existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries[definition] = entry;
            if (OrphanedEntries.Remove(definition, out string text)) entry.Load(text);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again; bound entries whose value changed fire SettingChanged.</summary>
        public void Reload()
        {
            OrphanedEntries.Clear();
            string section = null;
            foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line.Substring(1, line.Length - 2).Trim();
                else if (section != null && !line.StartsWith('#') && equals > 0)
                {
                    ConfigDefinition definition = new ConfigDefinition(section, line.Substring(0, equals).Trim());
                    string value = line.Substring(equals + 1).Trim();
                    if (_entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.Load(value);
                    else OrphanedEntries[definition] = value;
                }
            }
        }

        /// <summary>Writes every entry, with its comment lines, and the orphaned values, section by section.</summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            StringBuilder text = new StringBuilder();
            var lines = _entries.Select(pair => (Definition: pair.Key, Entry: pair.Value, Value: pair.Value.Serialized()))
                .Concat(OrphanedEntries.Select(pair => (Definition: pair.Key, Entry: (ConfigEntryBase)null, pair.Value)));
            foreach (var section in lines.GroupBy(line => line.Definition.Section).OrderBy(group => group.Key, StringComparer.Ordinal))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var line in section)
                {
                    line.Entry?.WriteComments(text);
                    text.AppendLine(line.Definition.Key + " = " + line.Value).AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
