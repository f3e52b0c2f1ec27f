/*
 * Moves a share of an incoming hit's total damage onto the player's eitr, shrinking the hit by
 * what was absorbed before the shield effects play.
 */
using ActiveCombat.Core;

namespace ActiveCombat.Magic
{
    internal static class ManaShield
    {
        public static void Absorb(Player player, HitData hit)
        {
            float share = CombatConfig.ManaShieldShare.Value;
            float perDamage = CombatConfig.ManaShieldEitrPerDamage.Value;
            float eitr = player.GetEitr();
            float damage = hit.GetTotalDamage();

            if (share <= 0f || eitr <= 0f || damage <= 0f)
                return;

            float eitrPerDamage = perDamage * Game.m_eitrRate;
            float absorbedDamage = damage * share;
            bool drained = false;

            // If the share would cost at least the eitr left, it is cut to what the eitr covers.
            // With a rate of 1, 4 eitr at 2 per damage absorbs 2.
            if (eitrPerDamage > 0f && absorbedDamage * eitrPerDamage >= eitr)
            {
                absorbedDamage = eitr / eitrPerDamage;
                drained = true;
            }

            if (absorbedDamage <= 0f)
                return;

            // Scales the hit by its unabsorbed fraction: 10 damage with 2 absorbed keeps 0.8.
            hit.ApplyModifier((damage - absorbedDamage) / damage);
            player.UseEitr(absorbedDamage * perDamage);
            ManaShieldEffects.Play(player, hit, drained);
        }
    }
}
