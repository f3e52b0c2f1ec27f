using System.Collections.Generic;
using System.Linq;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// The attack animations a moveset or stance entry may name: the game's own that the default
  /// movesets and dual-wield stances use, and those other mods add (<see cref="Add"/>).
  /// </summary>
  internal static class MovesetAnimations
  {
    /// <summary>Every animation named in the defaults of <see cref="Movesets"/> and the stances.</summary>
    private static readonly string[] BuiltIn =
    {
      "unarmed_attack0", "unarmed_attack1",
      "knife_stab0", "knife_stab2",
      "dual_knives0", "dual_knives1", "dual_knives2", "dual_knives_secondary",
      "swing_longsword0", "swing_longsword1", "swing_longsword2",
      "greatsword0", "greatsword2", "greatsword_secondary",
      "swing_axe1", "swing_axe2",
      "dualaxes0", "dualaxes1", "dualaxes2", "dualaxes3", "dualaxes_secondary",
      "battleaxe_attack0", "battleaxe_attack1", "battleaxe_attack2", "battleaxe_secondary",
      "swing_sledge", "spear_poke", "atgeir_attack2"
    };

    /// <summary>In the order they were added, after the built-in ones.</summary>
    private static readonly List<string> Added = new List<string>();

    public static IEnumerable<string> All => BuiltIn.Concat(Added);

    /// <summary>Adds the triggers not known yet and returns how many were new.</summary>
    public static int Add(IEnumerable<string> triggers)
    {
      int count = 0;
      // Empty names and names already known, built-in or added, are skipped.
      foreach (string trigger in triggers)
        if (!string.IsNullOrWhiteSpace(trigger) && !All.Contains(trigger))
        {
          Added.Add(trigger);
          count++;
        }
      return count;
    }

    /// <summary>
    /// Whether another mod added the animation. The built-in ones are the animator's own triggers
    /// and need no such check.
    /// </summary>
    public static bool IsAdded(string animation) => Added.Contains(animation);
  }
}
