using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Regen;

namespace ActiveCombat.Patches
{
    // Using stamina holds its regen off for StaminaTiming.RegenDelay instead of the game's delay.

    [HarmonyPatch(typeof(Player), nameof(Player.UseStamina))]
    internal static class Player_UseStamina_Patch
    {
        private static readonly FieldInfo  Delay      = AccessTools.Field(typeof(Player), nameof(Player.m_staminaRegenDelay));
        private static readonly MethodInfo RegenDelay = AccessTools.Method(typeof(StaminaTiming), nameof(StaminaTiming.RegenDelay));

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            int count = 0;
            foreach (CodeInstruction instruction in instructions)
            {
                // The field read takes the player and leaves a float, and so does RegenDelay.
                if (instruction.LoadsField(Delay))
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = RegenDelay;
                    count++;
                }
                yield return instruction;
            }
            if (count == 0) { throw new InvalidOperationException($"{nameof(Player_UseStamina_Patch)} found nothing to patch"); }
        }
    }

    // After the game's own regen, stamina comes back during attacks and dodges by skill.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateStats), new Type[] { typeof(float) })]
    internal static class Player_UpdateStats_ActionRegenPatch
    {
        static void Postfix(Player __instance, float dt) => ActionRegen.Apply(__instance, dt);
    }

    // The status effects' stamina and eitr regen multipliers are combined with the skill bonus
    // where UpdateStats takes them; what is added after them (gear) stays in full.

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateStats), new Type[] { typeof(float) })]
    [Feature(SkillRegen.Feature)]
    internal static class Player_UpdateStats_SkillRegenPatch
    {
        private static readonly MethodInfo Stamina = AccessTools.Method(typeof(Player_UpdateStats_SkillRegenPatch), nameof(StaminaRegen));
        private static readonly MethodInfo Eitr    = AccessTools.Method(typeof(Player_UpdateStats_SkillRegenPatch), nameof(EitrRegen));

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            const string name = nameof(Player_UpdateStats_SkillRegenPatch);
            return Transpile.ReplaceCall(Transpile.ReplaceCall(instructions, nameof(SEMan.ModifyStaminaRegen), Stamina, name), nameof(SEMan.ModifyEitrRegen), Eitr, name);
        }

        static void StaminaRegen(SEMan seman, ref float multiplier)
        {
            seman.ModifyStaminaRegen(ref multiplier);
            multiplier = SkillRegen.Combine(multiplier, SkillRegen.StaminaBonus((Player)seman.m_character));
        }

        static void EitrRegen(SEMan seman, ref float multiplier)
        {
            seman.ModifyEitrRegen(ref multiplier);
            multiplier = SkillRegen.Combine(multiplier, SkillRegen.EitrBonus((Player)seman.m_character));
        }
    }
}
