using System;
using System.IO;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;

namespace ActiveCombat.Core
{
  /// <summary>Loads the mod's own translations from the json files embedded in it.</summary>
  internal static class Translations
  {
    private const string ResourcePrefix = "ActiveCombat.Translations.";
    private const string ResourceSuffix = ".json";

    /// <summary>
    /// For example, ActiveCombat.Translations.German.json is added as German.
    /// </summary>
    public static void Load()
    {
      // Each embedded json is named after the language it holds.
      CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
      Assembly assembly = Assembly.GetExecutingAssembly();
      foreach (string name in assembly.GetManifestResourceNames())
      {
        // Other embedded resources are skipped.
        if (!name.StartsWith(ResourcePrefix, StringComparison.Ordinal)
            || !name.EndsWith(ResourceSuffix, StringComparison.Ordinal))
          continue;
        string language = name.Substring(ResourcePrefix.Length, name.Length - ResourcePrefix.Length - ResourceSuffix.Length);
        // The stream exists, since the name comes from the assembly's own resource list.
        using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(name)!))
          localization.AddJsonFile(language, reader.ReadToEnd());
      }
    }
  }
}
