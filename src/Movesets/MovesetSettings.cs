using ActiveCombat.Core;
using ActiveCombat.DualWield;
using BepInEx.Configuration;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// The config entries that choose an animation: the animation's name (<see cref="MovesetAnimations"/>),
  /// the weapon's own with <c>Weapon</c>, and which weapon each hit uses.
  /// </summary>
  internal sealed class MovesetSettings
  {
    private readonly MovesetEntry _defaults;
    private readonly ConfigEntry<string> _animation;
    private readonly ConfigEntry<float> _damage;
    private readonly ConfigEntry<float> _stamina;
    private readonly ConfigEntry<StanceHands> _hands;

    /// <summary>
    /// Binds the sections. <paramref name="hands"/>, when given, binds the <c>Hands</c> choice:
    /// Right, Left, Both, RightThenLeft and LeftThenRight (the animations that hit twice).
    /// </summary>
    public MovesetSettings(ConfigFile config, string section, string attack,
      MovesetEntry defaults, StanceHands? hands = null)
    {
      _defaults = defaults;
      // Each Synced call takes the current value and lowers it, so the first setting gets 100
      // and the settings keep the order they're bound in.
      int order = 100;

      ConfigDescription Synced(string text, AcceptableValueBase range = null) =>
        new ConfigDescription(text + " (Synced with server)", range,
          new ConfigurationManagerAttributes { IsAdminOnly = true, Order = order-- });

      // With no defaults the section binds Weapon, so it plays the weapon's own attack.
      _animation = config.Bind(section, "Animation", defaults?.Animation ?? "Weapon",
        Synced(
          "The animation of the " + attack +
          "; activecombat_anim lists them. Weapon plays the weapon's own attack instead, and the rest of " +
          "this section is ignored."));
      // Hands is bound only for stances; otherwise the Hands property gives Right.
      if (hands != null)
        _hands = config.Bind(section, "Hands", hands.Value,
          Synced("Which weapon each hit uses: Right (main hand), Left (off-hand), Both (each weapon " +
                 "deals half the damage), or RightThenLeft and LeftThenRight for animations that hit twice."));
      // Damage and stamina are factors between 0 and 5.
      _damage = config.Bind(section, "Damage", defaults?.Damage ?? 1f,
        Synced("Damage, times the weapon's own primary attack.", new AcceptableValueRange<float>(0f, 5f)));
      _stamina = config.Bind(section, "Stamina", defaults?.Stamina ?? 1f,
        Synced("Stamina cost, times the weapon's own primary attack.", new AcceptableValueRange<float>(0f, 5f)));
    }

    /// <summary>The hands bound, Right when none are.</summary>
    public StanceHands Hands => _hands?.Value ?? StanceHands.Right;

    /// <summary>The entry the settings stand for; null for the weapon's own attack (<c>Weapon</c>).</summary>
    public MovesetEntry Entry()
    {
      // Empty text and Weapon both mean the weapon's own attack, and surrounding spaces are
      // ignored.
      string animation = _animation.Value?.Trim();
      if (string.IsNullOrEmpty(animation) || animation == "Weapon") return null;
      // Only the animation, damage and stamina come from the config; the other fields come from
      // the defaults on every call.
      return new MovesetEntry(animation)
      {
        Damage = _damage.Value,
        Stamina = _stamina.Value,
        Stagger = _defaults?.Stagger ?? 1f,
        Force = _defaults?.Force ?? 1f,
        Range = _defaults?.Range ?? 1f,
        Angle = _defaults?.Angle ?? 0f,
        Type = _defaults?.Type ?? MovesetAttackType.Weapon,
        Windup = _defaults?.Windup ?? 1f,
        Speed = _defaults?.Speed ?? 1f
      };
    }
  }
}
