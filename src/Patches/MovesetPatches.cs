using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Movesets;

namespace ActiveCombat.Patches
{
    // The moveset (or dual-wield stance) is chosen before the attack starts, stamped onto the
    // clone of the weapon's attack, and cleared once it has started.

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    [Feature("Movesets")]
    internal static class Humanoid_StartAttack_MovesetPatch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(Movesets.Movesets), nameof(Movesets.Movesets.Clone));

        static void Prefix(Humanoid __instance, bool secondaryAttack) => Movesets.Movesets.BeforeStartAttack(__instance, secondaryAttack);

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // The clone of the weapon's attack goes through Movesets.Clone, which takes the attack
            // it was called on as its argument.
            return Transpile.ReplaceCall(instructions, "Clone", Replacement, nameof(Humanoid_StartAttack_MovesetPatch));
        }

        static void Postfix(Humanoid __instance) => Movesets.Movesets.AfterStartAttack(__instance);
    }
}
