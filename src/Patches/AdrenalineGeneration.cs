/*
 * Sends adrenaline gain and decay through AdrenalineFlow. Transpilers swap the AddAdrenaline call
 * in melee, area and projectile hits for AddHitAdrenaline. Damage is reported to HitDamage.OnHit
 * before Character.Damage runs. Each Player.AddAdrenaline call has its before-value captured so
 * AfterAdd can compare it with the amount added. The decay value read from the degen curve in
 * UpdateStats is passed through ScaleDecay.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using static ActiveCombat.Core.Transpile;

namespace ActiveCombat.Patches
{
    internal static class HitAdrenaline
    {
        /// <summary>
        /// Resolved once; ReplaceCall puts it in place of the named call, so it must take the same
        /// stack arguments.
        /// </summary>
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(Adrenaline.AdrenalineFlow), nameof(Adrenaline.AdrenalineFlow.AddHitAdrenaline));

        public static IEnumerable<CodeInstruction> Patch(IEnumerable<CodeInstruction> instructions, string patchName)
        {
            return ReplaceCall(instructions, "AddAdrenaline", Replacement, patchName);
        }
    }

    // Adrenaline from landed hits goes through AdrenalineFlow.AddHitAdrenaline instead of vanilla's AddAdrenaline.

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack))]
    [Core.Feature("Adrenaline")]
    internal static class Attack_DoMeleeAttack_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitAdrenaline.Patch(instructions, nameof(Attack_DoMeleeAttack_Patch));
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoAreaAttack))]
    [Core.Feature("Adrenaline")]
    internal static class Attack_DoAreaAttack_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitAdrenaline.Patch(instructions, nameof(Attack_DoAreaAttack_Patch));
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    [Core.Feature("Adrenaline")]
    internal static class Projectile_OnHit_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitAdrenaline.Patch(instructions, nameof(Projectile_OnHit_Patch));
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    [Core.Feature("Adrenaline")]
    internal static class Character_Damage_Patch
    {
        /// <summary>
        /// As a prefix it sees the hit before vanilla Damage runs; null hits are skipped.
        /// </summary>
        static void Prefix(Character __instance, HitData hit)
        {
            if (hit != null) { Adrenaline.HitDamage.OnHit(__instance, hit); }
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.AddAdrenaline))]
    [Core.Feature("Adrenaline")]
    internal static class Player_AddAdrenaline_Patch
    {
        /// <summary>
        /// Harmony hands __state from Prefix to Postfix, so AfterAdd receives the adrenaline from
        /// before the add along with v, the requested amount.
        /// </summary>
        static void Prefix(Player __instance, out float __state) => __state = __instance.m_adrenaline;

        static void Postfix(Player __instance, float v, float __state) => Adrenaline.AdrenalineFlow.AfterAdd(__instance, v, __state);
    }

    // The value read from the adrenaline degen curve is passed through AdrenalineFlow.ScaleDecay.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateStats), new Type[] { typeof(float) })]
    [Core.Feature("Adrenaline")]
    internal static class Player_UpdateStats_Patch
    {
        private static readonly FieldInfo     DegenCurve = AccessTools.Field(typeof(Player), nameof(Player.m_adrenalineDegen));
        private static readonly MethodInfo    Evaluate   = AccessTools.Method(typeof(AnimationCurve), nameof(AnimationCurve.Evaluate));
        private static readonly MethodInfo    Scale      = AccessTools.Method(typeof(Adrenaline.AdrenalineFlow), nameof(Adrenaline.AdrenalineFlow.ScaleDecay));


        // Passes every instruction through unchanged. After the first Evaluate call that follows a
        // load of m_adrenalineDegen, it inserts a call to ScaleDecay, whose argument is the float
        // Evaluate left on the stack and whose return takes its place. Example: ldfld
        // m_adrenalineDegen, then callvirt Evaluate, then the inserted call ScaleDecay.
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            bool   afterCurve = false;
            int    count = 0;

            foreach (CodeInstruction instruction in instructions)
            {
                yield return instruction;

                // The flag resets after each insertion, so each curve load pairs with at most one
                // Evaluate; an Evaluate not preceded by the field load is left alone.
                if (instruction.LoadsField(DegenCurve)) { afterCurve = true; }
                else if (afterCurve && instruction.Calls(Evaluate))
                {
                    yield return new CodeInstruction(OpCodes.Call, Scale);
                    afterCurve = false;
                    count++;
                }
            }

            // This check runs only after the whole sequence has been enumerated, so a missing
            // match shows up as an exception while the transpiler output is consumed rather than
            // passing silently.
            if (count == 0) { throw new InvalidOperationException($"{nameof(Player_UpdateStats_Patch)} found nothing to patch"); }
        }
    }
}
