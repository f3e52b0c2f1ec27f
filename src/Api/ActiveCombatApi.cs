using System;
using System.Text.RegularExpressions;
using ActiveCombat.Movesets;
using BepInEx.Configuration;

namespace ActiveCombat.Api
{
  /// <summary>For mods that add weapons ActiveCombat doesn't know: a movement weapon class and starting moveset a weapon can be given.</summary>
  public static class ActiveCombatApi
  {
    public static readonly string[] BuiltInClasses = { "Fists", "Knives", "DualKnives", "Swords", "Greatswords", "Axes", "DualAxes", "Battleaxes", "Maces", "Sledges", "Spears", "Atgeirs" };

    /// <summary>
    /// For example, 'Scythes2' passes, while '2Hand' and 'Dual-Staff' don't.
    /// </summary>
    private static readonly Regex ClassName = new Regex(@"^[A-Za-z][A-Za-z0-9]*$");

    public static void AddWeaponClass(ConfigFile config, WeaponClassDefinition definition)
    {
      if (config == null)
        throw new ArgumentNullException(nameof(config));
      if (definition == null)
        throw new ArgumentNullException(nameof(definition));

      string name = definition.Name;
      // A null name is refused here, since the definition's constructor accepts any name. The None
      // class's name is refused whatever its case.
      if (name == null || !ClassName.IsMatch(name) || name.Equals(WeaponClass.None.Name, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("'" + name + "' isn't a valid weapon class name: use letters and digits, starting with a letter.", nameof(definition));
      WeaponClass? dualWieldAs = null;
      // A null or empty DualWieldAs leaves the class unable to be dual wielded.
      if (!string.IsNullOrEmpty(definition.DualWieldAs))
      {
        // A reference comparison, so the name must resolve to the very instance listed among the
        // one-handed classes.
        dualWieldAs = Array.Find(WeaponClass.OneHanded, weapon => weapon == WeaponClass.Named(definition.DualWieldAs))
          ?? throw new ArgumentException(name + " can't be dual wielded as '" + definition.DualWieldAs + "': use Swords, Axes, Maces or Knives.", nameof(definition));
      }
      // The definition's multiplier (1 leaves speed alone) becomes the game's modifier (0 does).
      WeaponClass weaponClass = WeaponClass.Add(name, definition.MovementModifier - 1f, dualWieldAs);
      // Passed in a fixed order: Sprint, Roll, Jump, Counter. Any of them may be null.
      Movesets.Movesets.AddClass(
        config, weaponClass, new[] { definition.Sprint, definition.Roll, definition.Jump, definition.Counter },
        definition.TestKitPrefab);
    }

    /// <summary>Sets which movement class a weapon belongs to; it can stand in for one of the built-in ones.</summary>
    public static void SetWeaponClass(string prefab, string className)
    {
      if (string.IsNullOrEmpty(prefab))
        throw new ArgumentException("No prefab name given.", nameof(prefab));
      if (string.IsNullOrEmpty(className))
        throw new ArgumentException("No weapon class given.", nameof(className));
      WeaponClasses.Set(prefab, className);
    }

    /// <summary>
    /// Offers extra animations to the moveset entries' Animation setting. Call it before
    /// ActiveCombat's movesets are bound, in the plugin's Awake; added later, the settings
    /// don't offer them.
    /// </summary>
    public static void AddAnimations(params string[] triggers)
    {
      if (triggers == null)
        return;
      // Warns only when new triggers were actually added after binding. A null array is ignored.
      if (MovesetAnimations.Add(triggers) > 0 && Movesets.Movesets.IsBound)
        ActiveCombatPlugin.Log.LogWarning("Animations were added after ActiveCombat's movesets were bound, so the Animation settings don't offer them. Add them in your plugin's Awake.");
    }

    /// <summary>Adds a skill of another mod to gain XP for while in Combat mode.</summary>
    public static void AddCombatSkill(Skills.SkillType skill) => Progression.CombatSkills.Add(skill);

    /// <summary>Whether a creature is attacking with an ActiveCombat moveset.</summary>
    public static bool IsMovesetAttack(Character character) => MovesetMotion.IsRunning(character);
  }

  /// <summary>A movement type added by another mod, with a starting moveset for each of the four movements.</summary>
  public sealed class WeaponClassDefinition
  {
    /// <summary>
    /// The name is not checked here. It is only checked by AddWeaponClass.
    /// </summary>
    public WeaponClassDefinition(string name)
    {
      Name = name;
    }

    public string Name { get; }
    public MovesetEntry? Sprint { get; set; }
    public MovesetEntry? Roll { get; set; }
    public MovesetEntry? Jump { get; set; }
    public MovesetEntry? Counter { get; set; }
    /// <summary>Changes how fast the player runs in this class, as a multiplier on his normal speed: 1 leaves it alone,
    /// 1.15 runs 15% faster, 0.8 runs 20% slower.</summary>
    public float? MovementModifier { get; set; }
    /// <summary>Lets the class be dual wielded, named by the one-handed class each weapon of its own is dual wielded as.</summary>
    public string? DualWieldAs { get; set; }
    /// <summary>A prefab of one of this class's weapons.</summary>
    public string? TestKitPrefab { get; set; }
  }
}
