using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Movesets;
using UnityEngine;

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

    // A moveset attack's own pace: the speed a clip sets is scaled, the swing starts at the trail,
    // and the receiver's frame update holds a plunge in the air until it lands.

    [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.Speed))]
    [Feature("Movesets")]
    internal static class CharacterAnimEvent_Speed_MovesetPatch
    {
        // After the clip has set the animator's speed, so that speed is the one scaled.
        static void Postfix(CharacterAnimEvent __instance) =>
            __instance.m_animator.speed = MovesetMotion.ScaleSpeed(__instance.m_character, __instance.m_animator.speed);
    }

    [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.TrailOn))]
    [Feature("Movesets")]
    internal static class CharacterAnimEvent_TrailOn_MovesetPatch
    {
        static void Postfix(CharacterAnimEvent __instance) => MovesetMotion.SwingStarts(__instance.m_character, __instance.m_animator);
    }

    [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.FixedUpdate))]
    [Feature("Movesets")]
    internal static class CharacterAnimEvent_FixedUpdate_MovesetPatch
    {
        // After the receiver's own freeze countdown, so a renewed freeze isn't undone in the same frame.
        static void Postfix(CharacterAnimEvent __instance) =>
            MovesetMotion.FixedUpdate(__instance.m_character, __instance.m_animator, Time.fixedDeltaTime);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.OnAttackTrigger))]
    [Feature("Movesets")]
    [HarmonyPriority(Priority.High)]
    internal static class Humanoid_OnAttackTrigger_MovesetPatch
    {
        // High priority: the dual-wield prefix runs later and must see a held plunge hit as skipped.
        static bool Prefix(Humanoid __instance) => MovesetMotion.AllowHit(__instance);
    }

    // Rolls and perfect blocks are over by the time an attack starts, so the contexts learn of them
    // as they happen.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
    [Feature("Movesets")]
    internal static class Player_UpdateDodge_MovesetPatch
    {
        static void Postfix(Player __instance) => AttackContexts.UpdateRoll(__instance);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    [Feature("Movesets")]
    internal static class Humanoid_BlockAttack_MovesetPatch
    {
        // A block that took the hit within the perfect-block time of raising it was perfect.
        static void Postfix(Humanoid __instance, bool __result)
        {
            if (__result && __instance.m_blockTimer < Humanoid.PerfectBlockTime && __instance is Player player)
                AttackContexts.PerfectBlock(player);
        }
    }
}
