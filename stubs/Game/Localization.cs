// Stand-in for the game's Localization: its words, which turn $tokens in a text into that text.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class Localization
{
    public static Localization instance = new Localization();

    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public void AddWord(string key, string value) => _words[key] = value;

    /// <summary>Each $token (letters, digits, underscores) that has a word is replaced by it; others stay.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$([A-Za-z0-9_]+)", match => _words.TryGetValue(match.Groups[1].Value, out string word) ? word : match.Value);
}
