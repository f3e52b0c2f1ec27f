/*
 * Player health costs of attacks are rescaled by BloodMagicCost, and damage to the local player
 * passes through ManaShield before vanilla applies it.
 */
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Magic;

namespace ActiveCombat.Patches
{
    [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackHealth))]
    [Feature("Blood magic cost")]
    internal static class Attack_GetAttackHealth_Patch
    {
        static void Postfix(Attack __instance, ref float __result)
        {
            // Only positive costs of player attacks are scaled; zero-cost attacks and creature
            // attacks keep vanilla's result.
            if (__result > 0f && __instance.m_character is Player)
            {
                __result = BloodMagicCost.Scale(__result);
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
    [Feature("Mana shield")]
    internal static class Character_ApplyDamage_Patch
    {
        public const string Feature = "Mana shield";

        static void Prefix(Character __instance, HitData hit)
        {
            if (__instance is Player player && player == Player.m_localPlayer && hit != null)
            {
                ManaShield.Absorb(player, hit);
            }
        }
    }
}
