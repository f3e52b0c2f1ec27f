/*
 * Post-processes tooltip text with the blood magic cost and food regen features, each applied only
 * when SafePatcher reports it on.
 */
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Food;
using ActiveCombat.Magic;

namespace ActiveCombat.Patches
{
    // Adds the blood magic cost and food regen lines to item tooltips.

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
    [Feature("Item tooltips")]
    internal static class ItemData_GetTooltip_Patch
    {
        public const string Feature = "Item tooltips";

        static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            if (SafePatcher.IsOn("Blood magic cost"))
            {
                __result = BloodMagicCost.AdjustTooltip(__result);
            }

            // The food line needs shared item data, so a null item or m_shared skips it; the blood
            // magic adjustment works on the text alone.
            if (item?.m_shared != null && SafePatcher.IsOn("Food regen"))
            {
                __result = FoodTooltip.AddRegen(__result, item.m_shared);
            }
        }
    }
}
