/*
 * While FoodRegen reports continuous regen, the fast health bar's delay timer is zeroed after
 * every HUD health update.
 */
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Food;

namespace ActiveCombat.Patches
{
    // With continuous food regen the fast health bar gets no delay.

    [HarmonyPatch(typeof(Hud), nameof(Hud.UpdateHealth))]
    [Feature("Food regen")]
    internal static class Hud_UpdateHealth_Patch
    {
        /// <summary>
        /// A field ref to GuiBar's m_delayTimer is built once and then written through on each
        /// update.
        /// </summary>
        private static readonly AccessTools.FieldRef<GuiBar, float> DelayTimer = AccessTools.FieldRefAccess<GuiBar, float>("m_delayTimer");

        static void Postfix(Hud __instance)
        {
            if (FoodRegen.Continuous && __instance.m_healthBarFast != null)
            {
                DelayTimer(__instance.m_healthBarFast) = 0f;
            }
        }
    }
}
