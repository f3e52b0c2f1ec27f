using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Progression;

namespace ActiveCombat.Patches
{
    // Combat skills take their requirement from LevelCurve; for the others the game's runs.

    [HarmonyPatch(typeof(Skills.Skill), nameof(Skills.Skill.GetNextLevelRequirement))]
    [Feature("Level curve")]
    internal static class Skill_GetNextLevelRequirement_Patch
    {
        static bool Prefix(Skills.Skill __instance, ref float __result) => !LevelCurve.TryGetRequirement(__instance, out __result);
    }

    // DeathPenalty lowers every skill in place of the game.

    [HarmonyPatch(typeof(Skills), nameof(Skills.LowerAllSkills))]
    [Feature("Death penalty")]
    internal static class Skills_LowerAllSkills_Patch
    {
        static bool Prefix(Skills __instance, float factor)
        {
            DeathPenalty.LowerAllSkills(__instance, factor);
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    [Feature("Damage-based experience")]
    internal static class Character_Damage_XpPatch
    {
        /// <summary>
        /// Prefix, so the hit is weighed before the game's Damage changes it.
        /// </summary>
        static void Prefix(Character __instance, HitData hit) => SkillXp.OnHit(__instance, hit);
    }

    // The skill raise of a swing or shot goes through SkillXp.Raise, weighted by the hits it landed.

    internal static class HitXp
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(SkillXp), nameof(SkillXp.Raise));

        public static IEnumerable<CodeInstruction> Patch(IEnumerable<CodeInstruction> instructions, string patchName)
        {
            return Transpile.ReplaceCall(instructions, "RaiseSkill", Replacement, patchName);
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoMeleeAttack))]
    [Feature("Damage-based experience")]
    internal static class Attack_DoMeleeAttack_XpPatch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitXp.Patch(instructions, nameof(Attack_DoMeleeAttack_XpPatch));
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.DoAreaAttack))]
    [Feature("Damage-based experience")]
    internal static class Attack_DoAreaAttack_XpPatch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitXp.Patch(instructions, nameof(Attack_DoAreaAttack_XpPatch));
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    [Feature("Damage-based experience")]
    internal static class Projectile_OnHit_XpPatch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) => HitXp.Patch(instructions, nameof(Projectile_OnHit_XpPatch));
    }

    // The Blocking raise of a block is weighted by the blocked damage; EndBlock in a finalizer, so
    // the weight never outlives the block.

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    [Feature("Damage-based experience")]
    internal static class Humanoid_BlockAttack_XpPatch
    {
        private static readonly MethodInfo Replacement = AccessTools.Method(typeof(SkillXp), nameof(SkillXp.RaiseBlock));

        static void Prefix(Humanoid __instance, HitData hit, Character attacker) => SkillXp.BeginBlock(__instance, hit, attacker);

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return Transpile.ReplaceCall(instructions, "RaiseSkill", Replacement, nameof(Humanoid_BlockAttack_XpPatch));
        }

        static void Finalizer() => SkillXp.EndBlock();
    }
}
