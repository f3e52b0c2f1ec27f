using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Food;

namespace ActiveCombat.Patches
{
    // The maxima are read before a food is eaten, so FoodFill can fill the bars by what they rose.

    [HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
    [Feature("Food regen")]
    internal static class Player_EatFood_Patch
    {
        static void Prefix(Player __instance, out FoodFill.Maximums __state) => __state = FoodFill.Maximums.Of(__instance);

        // A refused food raised no maximum, so Apply adds nothing.
        static void Postfix(Player __instance, FoodFill.Maximums __state) => FoodFill.Apply(__instance, __state);
    }

    // Continuous regen restores each frame's share; the game's 10 s heal then gives way to it, and
    // otherwise brings the tick's stamina and eitr along.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
    [Feature("Food regen")]
    internal static class Player_UpdateFood_Patch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(Player_UpdateFood_Patch), nameof(TickHeal));

        static void Prefix(Player __instance, float dt)
        {
            if (FoodRegen.Continuous) FoodRegen.Restore(__instance, dt);
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Transpile.ReplaceCall(instructions, "Heal", Replacement, nameof(Player_UpdateFood_Patch));
        }

        private static void TickHeal(Character player, float hp, bool showText)
        {
            if (FoodRegen.Continuous) return;
            player.Heal(hp, showText);
            FoodRegen.Restore((Player)player, FoodRegen.TickSeconds);
        }
    }
}
