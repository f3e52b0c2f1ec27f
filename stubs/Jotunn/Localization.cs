// Stand-in for Jotunn's translations: JSON files of token -> text added to the game's
// translations, for the game's language.
using System.Collections.Generic;
using System.Text.Json;

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        /// <summary>The language the game runs in; words of other languages aren't needed.</summary>
        private const string GameLanguage = "English";

        public void AddJsonFile(string language, string json)
        {
            if (language != GameLanguage) return;
            foreach (KeyValuePair<string, string> word in JsonSerializer.Deserialize<Dictionary<string, string>>(json)!)
                Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public Entities.CustomLocalization GetLocalization() => new Entities.CustomLocalization();
    }
}
