namespace ActiveCombat.Movesets
{
  /// <summary>
  /// Which aspects of the moveset win. The four are independent (<c>MovesetAnimations</c>,
  /// <c>MovesetDamageAndStamina</c>, <c>MovesetWeaponModifiers</c>, <c>MovesetAnimationModifiers</c>):
  /// each disabled part falls back to its neutral value, and with none enabled the moveset is off.
  /// </summary>
  internal static class MovesetParts
  {
    public static bool Animations => ActiveCombat.Core.CombatConfig.MovesetAnimations.Value;
    public static bool DamageAndStamina => ActiveCombat.Core.CombatConfig.MovesetDamageAndStamina.Value;
    public static bool WeaponModifiers => ActiveCombat.Core.CombatConfig.MovesetWeaponModifiers.Value;
    public static bool AnimationModifiers => ActiveCombat.Core.CombatConfig.MovesetAnimationModifiers.Value;
    public static bool Any => Animations || DamageAndStamina || WeaponModifiers || AnimationModifiers;

    /// <summary>The entry trimmed to the enabled parts; null when the moveset is off entirely.</summary>
    public static MovesetEntry Apply(MovesetEntry entry)
    {
      // A null entry means the weapon's own attack; that, or every part off, gives null so the
      // caller keeps the weapon's attack.
      if (entry == null || !Any) return null;
      bool damage = DamageAndStamina;
      bool weapon = WeaponModifiers;
      bool anim = AnimationModifiers;
      // Disabled parts take neutral values: factors of 1, an Angle of 0, Type Weapon, and a null
      // animation for the weapon's own.
      return new MovesetEntry(Animations ? entry.Animation : null)
      {
        Damage = damage ? entry.Damage : 1f,
        Stamina = damage ? entry.Stamina : 1f,
        Stagger = weapon ? entry.Stagger : 1f,
        Force = weapon ? entry.Force : 1f,
        Range = weapon ? entry.Range : 1f,
        Angle = weapon ? entry.Angle : 0f,
        Type = weapon ? entry.Type : MovesetAttackType.Weapon,
        Windup = anim ? entry.Windup : 1f,
        Speed = anim ? entry.Speed : 1f
      };
    }
  }
}
