/*
 * Hooks fall tracking, rolling and dodge experience into the movement code. Fall height is updated
 * before each ground contact check. Transpilers swap the InDodge check in StartAttack and the
 * InAttack check in UpdateDodge for DodgeRoll's own rules. Dodge experience leaves Player.Dodge:
 * the vanilla raise is removed there, the skill is raised when a queued dodge fires, and the raise
 * for a hit taken while dodging goes through RaisePerfect.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Falling;
using ActiveCombat.Movement;
using ActiveCombat.Progression;

namespace ActiveCombat.Patches
{
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateGroundContact))]
    [Feature("Falling")]
    internal static class Character_UpdateGroundContact_Patch
    {
        public const string Feature = "Falling";

        /// <summary>
        /// As a prefix, FallHeight runs before vanilla updates ground contact for this character.
        /// </summary>
        static void Prefix(Character __instance) => FallHeight.Update(__instance);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    [Feature("Attack out of a roll")]
    internal static class Humanoid_StartAttack_RollPatch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(DodgeRoll), nameof(DodgeRoll.BlocksAttack));

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // BlocksAttack takes InDodge's place in the instruction stream, so it must consume the
            // same stack arguments and leave a bool for the branch that follows.
            return Transpile.ReplaceCall(instructions, "InDodge", Replacement, nameof(Humanoid_StartAttack_RollPatch));
        }
    }

    // Whether an attack holds back a roll is decided by DodgeRoll.BlocksRoll instead of InAttack.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
    [Feature("Roll waits for a started attack")]
    internal static class Player_UpdateDodge_StartedAttackPatch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(DodgeRoll), nameof(DodgeRoll.BlocksRoll));

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Transpile.ReplaceCall(instructions, "InAttack", Replacement, nameof(Player_UpdateDodge_StartedAttackPatch));
        }
    }

    // Vanilla's dodge skill raise is removed; DodgeXp raises it instead.

    [HarmonyPatch(typeof(Player), nameof(Player.Dodge))]
    [Feature("Dodge experience")]
    internal static class Player_Dodge_XpPatch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Transpile.RemoveCall(instructions, "RaiseSkill", 3, nameof(Player_Dodge_XpPatch));
        }
    }

    // A queued dodge that fires this update raises the local player's dodge skill.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
    [Feature("Dodge experience")]
    internal static class Player_UpdateDodge_XpPatch
    {
        static void Prefix(Player __instance, float dt, out bool __state)
        {
            // True when the queued timer outlasts this update's dt. Example: a timer of 0.3 with
            // dt 0.02 counts; a timer of 0.01 would run out within this update and does not.
            __state = __instance.m_queuedDodgeTimer > dt;
        }

        static void Postfix(Player __instance, bool __state)
        {
            // A timer that exceeded dt before vanilla ran and is exactly zero after it is read as
            // a dodge that fired this update; only the local player earns from it.
            if (__state && __instance.m_queuedDodgeTimer == 0f && __instance == Player.m_localPlayer)
            {
                DodgeXp.OnDodgeStarted(__instance);
            }
        }
    }

    // A hit taken while dodging raises the skill through DodgeXp.RaisePerfect.

    [HarmonyPatch(typeof(Player), nameof(Player.RPC_HitWhileDodging))]
    [Feature("Dodge experience")]
    internal static class Player_RPC_HitWhileDodging_XpPatch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(DodgeXp), nameof(DodgeXp.RaisePerfect));

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // RaisePerfect receives the same skills instance, skill type and amount as RaiseSkill
            // and multiplies the amount by PerfectDodgeXp.
            return Transpile.ReplaceCall(instructions, "RaiseSkill", Replacement, nameof(Player_RPC_HitWhileDodging_XpPatch));
        }
    }
}
