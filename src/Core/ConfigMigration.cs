using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;

namespace ActiveCombat.Core
{
  /// <summary>
  /// Keeps configuration changes made by hand across updates.
  /// A setting whose value is still the default recorded in the file under '# Default value:',
  /// while the mod's default has changed since, is moved to the new default; a setting changed
  /// by hand is left alone. The old default has to be read from the file, since no getter
  /// reports it.
  /// </summary>
  internal static class ConfigMigration
  {
    // Written once per setting by BepInEx: '  # Default value: 4'.
    private const string DefaultPrefix = "# Default value:";
    private static Dictionary<ConfigDefinition, string>? _savedDefaults;

    /// <summary>
    /// Has to run before the file is saved again, since a save writes the current defaults over the
    /// old ones recorded in it.
    /// </summary>
    public static void ReadSavedDefaults(ConfigFile config)
    {
      // Set even when there is no file, so that on a first run MoveOldDefaults finds nothing to
      // move.
      _savedDefaults = new Dictionary<ConfigDefinition, string>();
      if (!File.Exists(config.ConfigFilePath))
        return;

      string? section = null;
      // BepInEx writes the default above each setting, so a '# Default value:'
      // applies to whatever setting line follows it.
      string? savedDefault = null;
      foreach (string rawLine in File.ReadAllLines(config.ConfigFilePath))
      {
        string line = rawLine.Trim();
        if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
        {
          section = line.Substring(1, line.Length - 2);
          // A section header drops any pending default, so it can't attach to a setting in another
          // section.
          savedDefault = null;
        }
        else if (line.StartsWith(DefaultPrefix, StringComparison.Ordinal))
        {
          savedDefault = line.Substring(DefaultPrefix.Length).Trim();
        }
        else if (line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
        {
          int equals = line.IndexOf('=');
          // A setting with no default line above it, or one before any section, is skipped. A
          // setting listed twice keeps the last default.
          if (equals > 0 && section != null && savedDefault != null)
            _savedDefaults[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = savedDefault;
          // Each default line is used by one setting at most.
          savedDefault = null;
        }
      }
    }

    /// <summary>
    /// Only settings already bound are in the config, so call this after binding them all.
    /// </summary>
    public static void MoveOldDefaults(ConfigFile config)
    {
      if (_savedDefaults == null)
        return;
      List<ConfigEntryBase> moved = new List<ConfigEntryBase>();
      foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> pair in config)
      {
        ConfigEntryBase entry = pair.Value;
        // The saved default no longer matches the current default, so that default has changed.
        // The value still matches the saved default, so it was never changed by hand.
        if (_savedDefaults.TryGetValue(pair.Key, out string? saved)
            && !Same(entry, saved, entry.DefaultValue) && Same(entry, saved, entry.BoxedValue))
          moved.Add(entry);
      }
      // Cleared whether or not anything moves, so a second call does nothing.
      _savedDefaults = null;
      if (moved.Count == 0)
        return;
      // One save for the lot rather than a write per setting.
      bool saveOnSet = config.SaveOnConfigSet;
      config.SaveOnConfigSet = false;
      foreach (ConfigEntryBase entry in moved)
        entry.BoxedValue = entry.DefaultValue;
      // The previous setting is put back before the one save below.
      config.SaveOnConfigSet = saveOnSet;
      config.Save();
      ActiveCombatPlugin.Log.LogInfo(
        $"Moved {moved.Count} {(moved.Count == 1 ? "setting" : "settings")} left at an old default to the new default.");
    }

    private static bool Same(ConfigEntryBase entry, string saved, object? value)
    {
      string text = TomlTypeConverter.ConvertToString(value, entry.SettingType);
      if (string.Equals(saved, text, StringComparison.Ordinal))
        return true;
      // Whole numbers can come back without their '.0'.
      try { return Equals(TomlTypeConverter.ConvertToValue(saved, entry.SettingType), value); }
      catch (FormatException) { return false; }
      catch (ArgumentException) { return false; }
    }
  }
}
