using System;
using System.Collections.Generic;
using System.Linq;
using ActiveCombat.Core;
using ActiveCombat.DualWield;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// What a weapon class's attacks look like when performed sprinting, rolling, in the air or after a
  /// perfect block. Each entry is a <see cref="MovesetSettings"/> bound under
  /// <c>Moveset.&lt;weapon class&gt;.&lt;context&gt;</c>; an entry whose animation the wearer's animator
  /// doesn't know falls back to the weapon's own attack (warned once). Dual-wield stances
  /// (<see cref="DualWield.Stances"/>) are tried first.
  /// </summary>
  internal static class Movesets
  {
    public const string Feature = "Movesets";

    /// <summary>
    /// The order matters: Bind takes each class's default for Contexts[i] from index i, so every
    /// defaults array needs these four in this order, and a shorter one throws.
    /// </summary>
    private static readonly AttackContext[] Contexts =
    { AttackContext.Sprint, AttackContext.Roll, AttackContext.Jump, AttackContext.Counter };

    private static readonly Dictionary<WeaponClass, MovesetEntry[]> Defaults =
      new Dictionary<WeaponClass, MovesetEntry[]>
      {
        // One entry per context, in the order of Contexts: Sprint, Roll, Jump and Counter.
        [WeaponClass.Fists] = new[]
          {
            new MovesetEntry("unarmed_attack0")
              { Damage = 1f, Stamina = 1f, Stagger = 2f, Force = 2f },
            new MovesetEntry("unarmed_attack1")
              { Damage = 0.9f, Stamina = 0.8f, Speed = 1.15f },
            new MovesetEntry("unarmed_attack0")
              { Damage = 1f, Stamina = 1f, Stagger = 2f, Speed = 1.3f },
            new MovesetEntry("unarmed_attack1")
              { Damage = 1.75f, Stamina = 0.8f, Stagger = 2f, Windup = 1.2f, Speed = 1.2f }
          },
        [WeaponClass.Knives] = new[]
        {
          new MovesetEntry("knife_stab2") { Damage = 1f, Stamina = 1f, Range = 1.2f },
          new MovesetEntry("knife_stab2") { Damage = 0.9f, Stamina = 0.8f, Speed = 1.25f },
          new MovesetEntry("knife_stab0") { Damage = 1f, Stamina = 1f },
          new MovesetEntry("knife_stab2") { Damage = 1.75f, Stamina = 1f, Windup = 1.25f, Speed = 1.25f }
        },
        [WeaponClass.DualKnives] = new[]
        {
          new MovesetEntry("dual_knives2") { Damage = 1f, Stamina = 1f, Range = 1.2f, Windup = 1.25f, Speed = 1.25f },
          new MovesetEntry("dual_knives2") { Damage = 0.9f, Stamina = 0.8f, Speed = 1.3f },
          new MovesetEntry("dual_knives1") { Damage = 1f, Stamina = 1.2f },
          new MovesetEntry("dual_knives2") { Damage = 1.75f, Stamina = 1f }
        },
        [WeaponClass.Swords] = new[]
        {
          new MovesetEntry("swing_longsword1")
            { Damage = 1f, Stamina = 1.1f, Range = 1.2f, Windup = 1.2f, Speed = 1.2f },
          new MovesetEntry("swing_longsword2") { Damage = 0.9f, Stamina = 1f },
          new MovesetEntry("swing_longsword2")
            { Damage = 1f, Stamina = 1.2f, Type = MovesetAttackType.Vertical },
          new MovesetEntry("swing_longsword1") { Damage = 1.75f, Stamina = 1f }
        },
        [WeaponClass.Greatswords] = new[]
        {
          new MovesetEntry("greatsword0")
            { Damage = 1f, Stamina = 1.2f, Range = 1.1f, Windup = 1.3f, Speed = 1.3f },
          new MovesetEntry("greatsword_secondary") { Damage = 0.9f, Stamina = 1.2f, Speed = 1.5f },
          new MovesetEntry("greatsword2") { Damage = 1f, Stamina = 1.3f, Speed = 1.25f },
          new MovesetEntry("greatsword2") { Damage = 1.75f, Stamina = 1f, Windup = 1.15f, Speed = 1.15f }
        },
        [WeaponClass.Axes] = new[]
        {
          new MovesetEntry("swing_axe1")
            { Damage = 1f, Stamina = 1.1f, Range = 1.1f, Windup = 1.25f, Speed = 1.25f },
          new MovesetEntry("swing_axe2") { Damage = 0.9f, Stamina = 1f, Speed = 1.25f },
          new MovesetEntry("swing_axe1")
            { Damage = 1f, Stamina = 1.2f, Type = MovesetAttackType.Vertical },
          new MovesetEntry("swing_axe1") { Damage = 1.75f, Stamina = 1f, Windup = 1.15f, Speed = 1.15f }
        },
        [WeaponClass.DualAxes] = new[]
        {
          new MovesetEntry("dualaxes2") { Damage = 1f, Stamina = 1.2f, Windup = 1.8f },
          new MovesetEntry("dualaxes2") { Damage = 0.5f, Stamina = 1f, Speed = 1.25f },
          new MovesetEntry("swing_axe2") { Damage = 1f, Stamina = 1.2f, Type = MovesetAttackType.Vertical },
          new MovesetEntry("dualaxes3") { Damage = 1f, Stamina = 1f }
        },
        [WeaponClass.Battleaxes] = new[]
        {
          new MovesetEntry("battleaxe_attack1")
            { Damage = 0.6f, Stamina = 1.3f, Stagger = 3f, Force = 2f, Angle = 30f, Windup = 1.2f,
              Speed = 1.2f },
          new MovesetEntry("battleaxe_attack2") { Damage = 0.9f, Stamina = 1.1f },
          new MovesetEntry("battleaxe_attack2") { Damage = 1f, Stamina = 1.3f },
          new MovesetEntry("battleaxe_attack1") { Damage = 1.75f, Stamina = 1f }
        },
        [WeaponClass.Maces] = new[]
        {
          new MovesetEntry("swing_longsword1") { Damage = 1f, Stamina = 1.1f },
          new MovesetEntry("swing_longsword1") { Damage = 0.9f, Stamina = 1f },
          new MovesetEntry("swing_longsword2")
            { Damage = 1f, Stamina = 1.2f, Type = MovesetAttackType.Vertical },
          new MovesetEntry("swing_longsword1") { Damage = 1.75f, Stamina = 1f, Stagger = 2f }
        },
        [WeaponClass.Sledges] = new[]
        {
          new MovesetEntry("battleaxe_attack1")
            { Damage = 0.5f, Stamina = 1.3f, Stagger = 3f, Force = 2f, Angle = 30f },
          new MovesetEntry("battleaxe_secondary")
            { Damage = 0.5f, Stamina = 1.2f, Stagger = 3f, Force = 2f, Angle = 30f },
          new MovesetEntry("swing_sledge")
            { Damage = 0.8f, Stamina = 1.2f, Type = MovesetAttackType.Area },
          new MovesetEntry("swing_sledge")
            { Damage = 1.75f, Stamina = 1f, Type = MovesetAttackType.Area, Windup = 1.4f }
        },
        [WeaponClass.Spears] = new[]
        {
          new MovesetEntry("spear_poke") { Damage = 1f, Stamina = 1.2f, Range = 1.3f },
          new MovesetEntry("spear_poke") { Damage = 0.9f, Stamina = 0.9f },
          new MovesetEntry("spear_poke") { Damage = 1f, Stamina = 1f },
          new MovesetEntry("spear_poke") { Damage = 1.75f, Stamina = 1f }
        },
        [WeaponClass.Atgeirs] = new[]
        {
          new MovesetEntry("battleaxe_attack1")
            { Damage = 1f, Stamina = 1.1f, Range = 1.1f, Windup = 1.15f, Speed = 1.15f },
          new MovesetEntry("battleaxe_attack0") { Damage = 0.9f, Stamina = 1f },
          new MovesetEntry("atgeir_attack2") { Damage = 1f, Stamina = 1.2f },
          new MovesetEntry("battleaxe_attack1")
            { Damage = 1.5f, Stamina = 1f, Windup = 1.5f, Speed = 1.2f }
        }
      };

    /// <summary>The bound settings, filled when <see cref="BindConfig"/> runs.</summary>
    private static readonly Dictionary<(WeaponClass, AttackContext), MovesetSettings> Entries =
      new Dictionary<(WeaponClass, AttackContext), MovesetSettings>();

    /// <summary>
    /// The entry and attack chosen for the next clone, local player only, consumed by the next
    /// <see cref="Clone"/> after start.
    /// </summary>
    private static MovesetEntry _pending;
    /// <summary>
    /// Reset on every BeforeStartAttack; damage and stamina are set whenever an entry is pending.
    /// </summary>
    private static Attack _pendingBase;
    private static bool _pendingArea;
    private static bool _pendingPlunge;
    private static bool _pendingQuick;
    /// <summary>
    /// The clone stamped in this start, handed to the stance afterwards.
    /// </summary>
    private static Attack _lastClone;
    private static float _pendingDamage = 1f;
    private static float _pendingStamina = 1f;

    /// <summary>Binds every weapon class's entries, the added classes' included.</summary>
    public static void BindConfig(ConfigFile config)
    {
      foreach (KeyValuePair<WeaponClass, MovesetEntry[]> weapon in Defaults)
        Bind(config, weapon.Key, weapon.Value);
      // Set before the added classes are bound, so a class added from here on is bound straight
      // away by AddClass.
      IsBound = true;
      foreach (AddedClass added in Added)
        Bind(added.Config, added.Class, added.Defaults);
    }

    private static void Bind(ConfigFile config, WeaponClass weapon, MovesetEntry[] defaults)
    {
      for (int i = 0; i < Contexts.Length; i++)
      {
        AttackContext context = Contexts[i];
        // Binding a class again replaces its entries under the same key.
        Entries[(weapon, context)] = new MovesetSettings(
          config, $"Moveset.{weapon}.{context}", $"{weapon} attack when {Describe(context)}", defaults[i]);
      }
    }

    /// <summary>If the movesets have been bound yet.</summary>
    public static bool IsBound { get; private set; }

    private static readonly List<AddedClass> Added = new List<AddedClass>();

    /// <summary>
    /// Adds a weapon class's attacks when performed moving or recovering, bound into
    /// <c>config</c>'s <c>Moveset.&lt;class&gt;.&lt;context&gt;</c> sections, with the weapon
    /// prefab the test kit spawns for it.
    /// </summary>
    public static void AddClass(ConfigFile config, WeaponClass weapon, MovesetEntry[] defaults,
      string testKitPrefab)
    {
      var added = new AddedClass(config, weapon, defaults, testKitPrefab);
      // Kept even when bound at once, so AddedConfigs and AddedTestKit include it.
      Added.Add(added);
      // If the movesets have already been bound, bind these now, as well.
      if (IsBound) Bind(config, weapon, defaults);
    }

    /// <summary>The configs bound by added classes.</summary>
    public static IEnumerable<ConfigFile> AddedConfigs => Added.Select(added => added.Config).Distinct();

    /// <summary>The test weapon prefabs the weapon classes added.</summary>
    public static IEnumerable<string> AddedTestKit =>
      Added.Select(added => added.TestKitPrefab).Where(prefab => !string.IsNullOrEmpty(prefab));

    /// <summary>
    /// Stance sections are matched here too, so the same cleanup reaches them.
    /// </summary>
    private static bool IsAttackSection(string section) =>
      section.StartsWith("Moveset.", StringComparison.Ordinal) ||
      section.StartsWith("Stance.", StringComparison.Ordinal);

    /// <summary>
    /// Drops movesets settings this version no longer binds from the old file: sections of the
    /// replaced contexts (<c>Moveset.&lt;class&gt;.Plunge</c>), the <c>Moveset.&lt;class&gt;</c>
    /// sections, and the entry fields it no longer reads (<see cref="RemovedFields"/>).
    /// </summary>
    public static void RemoveOldEntries(ConfigFile config)
    {
      // OrphanedEntries is read by reflection; without it, or with another type, nothing is
      // removed.
      if (!(AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(config)
            is Dictionary<ConfigDefinition, string> orphanedEntries)) return;
      // Example: "Moveset.Swords" has no dot after the prefix and goes; in "Moveset.Swords.Sprint"
      // only a removed key such as "Reach" goes, and every key of a section ending ".Plunge" goes.
      var obsolete = orphanedEntries.Keys
        .Where(key =>
          (key.Section.StartsWith("Moveset.", StringComparison.Ordinal) &&
           key.Section.IndexOf('.', "Moveset.".Length) < 0) ||
          (IsAttackSection(key.Section) &&
           (key.Section.EndsWith(".Plunge", StringComparison.Ordinal) ||
            RemovedFields.Contains(key.Key))))
        .ToList();
      // The file is saved only when something was actually dropped.
      if (obsolete.Count == 0) return;
      // The keys were copied to a list first, so the dictionary isn't changed while being
      // enumerated.
      foreach (var key in obsolete) orphanedEntries.Remove(key);
      config.Save();
    }

    /// <summary>Short description of the situation, for the setting descriptions.</summary>
    internal static string Describe(AttackContext context)
    {
      switch (context)
      {
        case AttackContext.Sprint:
          return "sprinting";
        case AttackContext.Roll:
          return "rolling or just after a roll";
        case AttackContext.Jump:
        case AttackContext.Plunge:
          return "in the air (a plunge when falling far enough, see Movesets.PlungeDamage)";
        // Counter and any other context.
        default:
          return "just after a perfect block";
      }
    }

    public static void BeforeStartAttack(Humanoid humanoid, bool secondaryAttack)
    {
      // Cleared on every start, so a pending entry never outlives its attack; other characters
      // leave it null and Clone copies their attack unchanged.
      _pending = null;
      _pendingBase = null;
      _pendingArea = false;
      _pendingPlunge = false;
      _pendingQuick = false;
      if (!(humanoid is Player player) || player != Player.m_localPlayer) return;

      AttackContext context = AttackContexts.Detect(player, out float height);
      bool movesetsOn = CombatConfig.MovesetsEnabled.Value && MovesetParts.Any;

      // A primary attack in a context: the dual-wield stance's attack for that context.
      if (movesetsOn && !secondaryAttack && context != AttackContext.None)
      {
        Stances.StanceAttack stance = Stances.BeginContext(player, context);
        MovesetEntry applied = MovesetParts.Apply(stance?.Entry);
        if (applied != null && HasAnimation(player, applied.Animation))
        {
          SetPending(player, applied, context, height);
          if (CombatConfig.ShowMovesetMessages.Value)
            player.Message(MessageHud.MessageType.TopLeft, stance.Describe());
          return;
        }
        // The stance gave nothing usable for this context, so it's dropped before the next
        // attempt.
        Stances.Abandon();
      }

      // Otherwise the dual-wield stance's own attack, the secondary included.
      if (secondaryAttack || context == AttackContext.None || !movesetsOn)
      {
        Stances.StanceAttack stance = Stances.Begin(player, secondaryAttack);
        if (stance != null && HasAnimation(player, stance.Entry.Animation))
        {
          _pending = stance.Entry;
          // A stance secondary clones the main hand's primary attack instead of the secondary one.
          _pendingBase = secondaryAttack ? stance.MainHand.m_shared.m_attack : null;
          // Stance attacks get no plunge or armour factors.
          _pendingDamage = 1f;
          _pendingStamina = 1f;
          if (CombatConfig.ShowMovesetMessages.Value)
            player.Message(MessageHud.MessageType.TopLeft, stance.Describe());
          return;
        }
        Stances.Abandon();
      }

      // Secondary attacks, and everything when movesets are off, stop here with the weapon's own
      // attack.
      if (secondaryAttack || !movesetsOn) return;

      WeaponClass weapon = WeaponClasses.Of(player.GetCurrentWeapon());
      if (weapon == WeaponClass.None || context == AttackContext.None ||
          !Entries.TryGetValue((weapon, AttackContexts.Setting(context)), out MovesetSettings settings))
        return;
      MovesetEntry entry = MovesetParts.Apply(settings.Entry());
      if (entry != null && !HasAnimation(player, entry.Animation))
      {
        // Warned once per animation name, whichever class or context asked for it.
        if (Warned.Add(entry.Animation))
          ActiveCombatPlugin.Log.LogWarning(
            $"Moveset.{weapon}.{AttackContexts.Setting(context)}: there's no attack animation " +
            $"'{entry.Animation}', so the weapon's own attack plays");
        // Falls back to the weapon's own attack.
        entry = null;
      }
      if (entry == null) return;
      SetPending(player, entry, context, height);
      if (CombatConfig.ShowMovesetMessages.Value)
        player.Message(MessageHud.MessageType.TopLeft,
          $"{weapon} {context}: {entry.Animation ?? "weapon's own animation"}");
    }

    private static void SetPending(Player player, MovesetEntry entry, AttackContext context,
      float height)
    {
      bool plunge = context == AttackContext.Plunge;
      _pending = entry;
      // Each modifier needs its part enabled: damage and stamina, weapon or animation modifiers.
      _pendingDamage = plunge && MovesetParts.DamageAndStamina ? PlungeBonus(height) : 1f;
      _pendingArea = plunge && CombatConfig.PlungeHitsArea.Value && MovesetParts.WeaponModifiers;
      _pendingPlunge = plunge && MovesetParts.AnimationModifiers;
      // Roll, jump and plunge attacks get the quick windup.
      _pendingQuick = (context == AttackContext.Roll || context == AttackContext.Jump || context == AttackContext.Plunge)
        && MovesetParts.AnimationModifiers;
      // Only sprint and roll attacks pay the armour stamina factor.
      _pendingStamina = (context == AttackContext.Sprint || context == AttackContext.Roll) && MovesetParts.DamageAndStamina
        ? ArmourStamina(player) : 1f;
    }

    /// <summary>The trigger parameters the player's animator knows, as name hashes.</summary>
    private static HashSet<int> _triggers;

    private static bool HasAnimation(Player player, string animation)
    {
      if (animation == null) return true; // the weapon's own, always there
      // The trigger names are read from the first animator found and cached for good; with no
      // animator yet every animation is allowed and nothing is cached.
      if (_triggers == null)
      {
        if (player.m_animator == null) return true;
        _triggers = new HashSet<int>();
        foreach (var parameter in player.m_animator.parameters)
          if (parameter.type == AnimatorControllerParameterType.Trigger)
            _triggers.Add(parameter.nameHash);
      }
      // Animations added by MovesetAnimations count as well as the animator's own triggers.
      return _triggers.Contains(Animator.StringToHash(animation)) ||
        MovesetAnimations.IsAdded(animation);
    }

    /// <summary>
    /// Clones the attack (or the pending base attack) and stamps the pending moveset onto the
    /// clone, once.
    /// </summary>
    public static Attack Clone(Attack attack)
    {
      // The pending base attack is used only when there is a pending entry.
      Attack clone = (_pending == null ? attack : _pendingBase ?? attack).Clone();
      // Cleared so AfterStartAttack only sees a clone stamped by this start.
      _lastClone = null;
      if (_pending != null)
      {
        _pending.ApplyTo(clone, _pendingDamage, _pendingStamina);
        if (_pendingArea) MovesetEntry.MakeArea(clone);
        MovesetMotion.Started(clone, _pending, _pendingPlunge, _pendingQuick);
        _lastClone = clone;
      }
      return clone;
    }

    /// <summary>Clears the pending entry once the attack has started.</summary>
    public static void AfterStartAttack(Humanoid humanoid)
    {
      // The stance learns of the clone it started with.
      if (_pending != null) Stances.Started(humanoid, _lastClone);
      // Cleared whether or not a clone was made, so the entry can't stamp a later attack.
      _pending = null;
      _pendingBase = null;
      _lastClone = null;
    }

    /// <summary>Extra damage for a plunge, from the height beyond its threshold.</summary>
    private static float PlungeBonus(float height)
    {
      // Example: with a threshold of 4 and a height of 9, t = 0.5; PlungeDamage 1.5 and a bonus of
      // 1 give 1.5 * 1.5 = 2.25. The full bonus comes 10 above the threshold; at or below it t is
      // 0.
      float t = Mathf.Clamp01((height - CombatConfig.PlungeMinHeight.Value) / 10f);
      return CombatConfig.PlungeDamage.Value * (1f + CombatConfig.PlungeHeightBonus.Value * t);
    }

    /// <summary>
    /// The stamina factor from the movement modifiers of the worn armour pieces, summed over the
    /// slots and kept between 0.5 and 2.
    /// </summary>
    private static float ArmourStamina(Player player)
    {
      float modifier = 0f;
      foreach (ItemDrop.ItemData item in new[]
               {
                 player.m_chestItem, player.m_legItem, player.m_helmetItem,
                 player.m_shoulderItem, player.m_utilityItem
               })
        modifier += item != null ? item.m_shared.m_movementModifier : 0f;
      // Example: three pieces at -0.05 sum to -0.15; with a scale of 2 that gives 1 + 0.3 = 1.3.
      // Negative movement modifiers raise the cost.
      return Mathf.Clamp(1f - CombatConfig.ArmourStaminaScale.Value * modifier, 0.5f, 2f);
    }

    /// <summary>
    /// Keys the entries no longer bind, dropped from the old file by RemoveOldEntries.
    /// </summary>
    private static readonly HashSet<string> RemovedFields = new HashSet<string>
    {
      "Stagger", "Knockback", "Reach", "Arc", "HitType", "WindupSpeed", "SwingSpeed",
      "HoldUntilLanding"
    };
    private static readonly HashSet<string> Warned = new HashSet<string>();

    /// <summary>A weapon class added from outside, with its config and defaults.</summary>
    private sealed class AddedClass
    {
      public AddedClass(ConfigFile config, WeaponClass weapon, MovesetEntry[] defaults,
        string testKitPrefab)
      {
        Config = config;
        Class = weapon;
        Defaults = defaults;
        TestKitPrefab = testKitPrefab;
      }

      /// <summary>The config the classes' attacks are bound into.</summary>
      public ConfigFile Config { get; }

      /// <summary>The weapon class the attacks are for.</summary>
      public WeaponClass Class { get; }

      /// <summary>The defaults each context is bound with.</summary>
      public MovesetEntry[] Defaults { get; }

      /// <summary>The test weapon prefab of this class, empty if none.</summary>
      public string TestKitPrefab { get; }
    }
  }
}
