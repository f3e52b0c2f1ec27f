using ActiveCombat.Core;

namespace ActiveCombat.Movesets
{
  /// <summary>
  /// One moveset attack: the animation it plays and its factors against the weapon's own primary
  /// attack. Everything but the animation starts neutral (factors of 1, an Angle of 0 for the
  /// weapon's own arc, Type Weapon), so an entry changes only what it sets.
  /// </summary>
  public sealed class MovesetEntry
  {
    public MovesetEntry(string animation)
    {
      Animation = animation;
    }

    /// <summary>The animation's trigger; null plays the weapon's own.</summary>
    public string Animation { get; }
    public float Damage { get; set; } = 1f;
    public float Stamina { get; set; } = 1f;
    public float Stagger { get; set; } = 1f;
    /// <summary>Knockback.</summary>
    public float Force { get; set; } = 1f;
    /// <summary>Reach.</summary>
    public float Range { get; set; } = 1f;
    /// <summary>The arc in degrees, in place of the weapon's; 0 keeps the weapon's.</summary>
    public float Angle { get; set; }
    public MovesetAttackType Type { get; set; } = MovesetAttackType.Weapon;
    /// <summary>Speed of the animation until the swing starts (see MovesetMotion).</summary>
    public float Windup { get; set; } = 1f;
    /// <summary>Speed of the swing itself.</summary>
    public float Speed { get; set; } = 1f;

    /// <summary>
    /// Stamps the entry onto a clone of the weapon's attack. <paramref name="damage"/> and
    /// <paramref name="stamina"/> are extra factors on top of the entry's (plunge, armour).
    /// </summary>
    public void ApplyTo(Attack attack, float damage, float stamina)
    {
      if (Animation != null)
      {
        attack.m_attackAnimation = Animation;
        // The animation is played as named: a chain would have the game append its step number.
        attack.m_attackChainLevels = 1;
      }
      attack.m_damageMultiplier *= Damage * damage;
      attack.m_staminaMultiplier *= Stamina * stamina;
      attack.m_staggerMultiplier *= Stagger;
      attack.m_forceMultiplier *= Force;
      attack.m_attackRange *= Range;
      if (Angle > 0f)
        attack.m_attackAngle = Angle;
      if (Type == MovesetAttackType.Vertical)
        attack.m_attackType = Attack.AttackType.Vertical;
      else if (Type == MovesetAttackType.Area)
        MakeArea(attack);
    }

    /// <summary>
    /// Makes the attack hit everything within <see cref="CombatConfig.AreaRadius"/>. An attack that
    /// already hits an area (a sledge's) keeps its own radius.
    /// </summary>
    public static void MakeArea(Attack attack)
    {
      if (attack.m_attackType == Attack.AttackType.Area)
        return;
      attack.m_attackType = Attack.AttackType.Area;
      attack.m_attackRadius = CombatConfig.AreaRadius.Value;
    }
  }
}
