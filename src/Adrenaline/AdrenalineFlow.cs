using ActiveCombat.Core;
using HarmonyLib;
using UnityEngine;

namespace ActiveCombat.Adrenaline
{
  /// <summary>
  /// Tunes the game's adrenaline bar only: how hitting charges it, how fast it drains and
  /// how long that waits, and where it stands again once it has been spent.
  /// Part of the Adrenaline feature.
  /// </summary>
  internal static class AdrenalineFlow
  {
    // The name the Adrenaline patches are registered under.
    public const string Feature = "Adrenaline";

    // Setting a reward still in the same swing is not a second hit.
    private const float SameSwingSeconds = 0.15f;
    /// <summary>
    /// Negative infinity puts the first hit outside any window, so the streak starts at 0.
    /// </summary>
    private static float _lastHitTime = float.NegativeInfinity;
    private static int _comboStreak;

    /// <summary>Adds the adrenaline for a hit; for the local player it is scaled by the configured
    /// gain, the combo and the hit's damage factor.</summary>
    public static void AddHitAdrenaline(Character character, float amount)
    {
      // Non-positive amounts and other characters are passed through unscaled and leave the combo
      // untouched.
      if (amount <= 0f || character != Player.m_localPlayer)
      {
        character.AddAdrenaline(amount);
        return;
      }
      // For example, a gain of 1, a combo multiplier of 1.3 and a damage factor of 1 give 1.3
      // times the amount.
      character.AddAdrenaline(amount * CombatConfig.AdrenalineHitGain.Value * Combo() * HitDamage.TakeFactor());
    }

    /// <summary>Counts hits landed within the combo window of each other and returns the
    /// reward multiplier, up to a cap.</summary>
    private static float Combo()
    {
      float now = Time.time;
      float since = now - _lastHitTime;
      // Hits closer together than SameSwingSeconds leave the streak as it is, so one swing that
      // strikes several targets counts once.
      if (since > CombatConfig.AdrenalineComboWindow.Value)
        _comboStreak = 0;
      else if (since > SameSwingSeconds)
        _comboStreak++;
      _lastHitTime = now;
      // The cap is at least 1, so a configured max below 1 can't cut the base reward. For example,
      // with a bonus of 0.25 and a max of 1.5, a streak of 4 gives min(2, 1.5) = 1.5.
      return Mathf.Min(1f + CombatConfig.AdrenalineComboBonus.Value * _comboStreak, Mathf.Max(1f, CombatConfig.AdrenalineComboMax.Value));
    }

    /// <summary>Slows the drain by the player's skill with the weapon in hand.</summary>
    public static float ScaleDecay(float rate)
    {
      Player player = Player.m_localPlayer;
      if (player == null)
        return rate;
      ItemDrop.ItemData? weapon = player.GetCurrentWeapon();
      // With no weapon the factor is 0, and the drain is unchanged.
      float factor = weapon != null ? player.GetSkillFactor(weapon.m_shared.m_skillType) : 0f;
      // For example, a reduction of 0.5 and a skill factor of 0.4 give 0.8 times the rate.
      return rate * (1f - CombatConfig.AdrenalineSkillDecayReduction.Value * factor);
    }

    /// <summary>Scales the drain's wait after a gain and, when the bar has just been spent,
    /// sets it back to the configured share of its maximum.</summary>
    public static void AfterAdd(Player player, float amount, float before)
    {
      if (amount <= 0f || player != Player.m_localPlayer)
        return;
      float max = player.GetMaxAdrenaline();
      if (max <= 0f)
        return;
      player.m_adrenalineDegenTimer *= CombatConfig.AdrenalineDecayDelayMultiplier.Value;
      // A bar at zero after a positive gain was just spent: either it held something before, or a
      // single gain reached the maximum. For example, a max of 100 and a reset of 0.25 set it to
      // 25.
      if (player.m_adrenaline <= 0f && (before > 0f || amount >= max))
        player.m_adrenaline = max * CombatConfig.AdrenalineProcReset.Value;
    }
  }
}
