using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Adrenaline
{
  /// <summary>
  /// How much damage a hit lands on its target, and the local player's adrenaline factor for it:
  /// a hit harder than the weapon's normal one gives more, a softer one less.
  /// Part of the Adrenaline feature.
  /// </summary>
  internal static class HitDamage
  {
    /// <summary>
    /// The factor of the local player's hits in <see cref="_frame"/>. The gain that follows them in
    /// the same frame takes it; a hit with no gain after it leaves nothing for a later one.
    /// </summary>
    private static float _factor = 1f;
    private static int _frame = -1;

    /// <summary>Records the factor of a hit by the local player, before the game applies it.</summary>
    public static void OnHit(Character target, HitData hit)
    {
      Player player = Player.m_localPlayer;
      if (player == null || target == player || hit.GetAttacker() != player)
        return;
      float factor = Factor(player, LandedDamage(target, hit));
      // One swing that strikes several targets gives one gain: the hardest of its hits counts.
      _factor = _frame == Time.frameCount ? Mathf.Max(_factor, factor) : factor;
      _frame = Time.frameCount;
    }

    /// <summary>The factor of this frame's hits, once: the next take gives 1 until another hit.</summary>
    public static float TakeFactor()
    {
      float factor = _frame == Time.frameCount ? _factor : 1f;
      _factor = 1f;
      _frame = -1;
      return factor;
    }

    /// <summary>
    /// The hit's damage after the target's resistances (a weak spot's in their place where the hit
    /// struck one), its backstab bonus on a target that hasn't noticed anyone, and the bonus a
    /// staggering target takes. Read before the hit lands, as the game's own damage reads it.
    /// </summary>
    public static float LandedDamage(Character target, HitData hit)
    {
      HitData.DamageTypes damage = hit.m_damage.Clone();
      damage.ApplyResistance(target.GetDamageModifiers(target.GetWeakSpot(hit.m_weakSpot)));
      float landed = damage.GetTotalDamage();
      // Players and creatures without an AI are never backstabbed.
      if (target.GetBaseAI() is BaseAI ai && !ai.IsAlerted())
        landed *= hit.m_backstabBonus;
      if (target.IsStaggering())
        landed *= target.m_staggerDamageMultiplier;
      return landed;
    }

    /// <summary>
    /// (landed / the weapon's normal hit) ^ DamageScaling, within [1 / DamageGainCap, DamageGainCap].
    /// </summary>
    private static float Factor(Player player, float landed)
    {
      float scaling = CombatConfig.AdrenalineDamageScaling.Value;
      // The weapon doing the hit: a dual-wield stance may hit with the off hand.
      ItemDrop.ItemData? weapon = player.m_currentAttack?.m_weapon ?? player.GetCurrentWeapon();
      float normal = weapon != null ? weapon.GetDamage().GetTotalDamage() : 0f;
      // A scaling of 0 turns the factor off; a weapon without damage has no normal hit to compare.
      if (scaling <= 0f || normal <= 0f)
        return 1f;
      // For example, a hit of 4 × normal at 0.5 gives 2; one a creature fully resists gives 0, which
      // the cap of 2 raises to 0.5.
      float cap = CombatConfig.AdrenalineDamageGainCap.Value;
      return Mathf.Clamp(Mathf.Pow(landed / normal, scaling), 1f / cap, cap);
    }
  }
}
