using System;
using System.Collections.Generic;
using HarmonyLib;
using ActiveCombat.Core;

namespace ActiveCombat.Patches
{
    // Each Actions multiplier scales the game's own time or drain where the game reads it, so the
    // game's rules stay as they are around the changed value.

    [HarmonyPatch(typeof(Player), nameof(Player.ToggleEquipped))]
    internal static class Player_ToggleEquipped_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
            ActionScale.Field(instructions, typeof(ItemDrop.ItemData.SharedData), nameof(ItemDrop.ItemData.SharedData.m_equipDuration), nameof(ActionScale.Equip), nameof(Player_ToggleEquipped_Patch));
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartSheathe))]
    internal static class Humanoid_StartSheathe_Patch
    {
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
            ActionScale.Field(instructions, typeof(Humanoid), nameof(Humanoid.m_sheatheDuration), nameof(ActionScale.Sheathe), nameof(Humanoid_StartSheathe_Patch));
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdateWeaponLoading))]
    internal static class Player_UpdateWeaponLoading_Patch
    {
        // The reload time is read before the skill bonus is taken off, and scaling either factor
        // of that product gives the same time.
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
            ActionScale.Field(ActionScale.Field(instructions, typeof(Attack), nameof(Attack.m_reloadTime), nameof(ActionScale.Reload), nameof(Player_UpdateWeaponLoading_Patch)),
                typeof(Attack), nameof(Attack.m_reloadStaminaDrain), nameof(ActionScale.ReloadStamina), nameof(Player_UpdateWeaponLoading_Patch));
    }

    [HarmonyPatch(typeof(Player), nameof(Player.StopActions))]
    internal static class Player_StopActions_Patch
    {
        /// <summary>
        /// Running, jumping and dodging are what call StopActions, so skipping it keeps the queued
        /// equips and a weapon's loading going through them.
        /// </summary>
        static bool Prefix() => !CombatConfig.MovementKeepsActions.Value;
    }

    internal static class ActionScale
    {
        public static float Equip(float time) => time * CombatConfig.EquipTimeMultiplier.Value;
        public static float Sheathe(float time) => time * CombatConfig.SheatheTimeMultiplier.Value;
        public static float Reload(float time) => time * CombatConfig.ReloadTimeMultiplier.Value;
        public static float ReloadStamina(float drain) => drain * CombatConfig.ReloadStaminaMultiplier.Value;

        public static IEnumerable<CodeInstruction> Field(IEnumerable<CodeInstruction> instructions, Type type, string field, string scale, string patchName) =>
            Transpile.ScaleField(instructions, AccessTools.Field(type, field), AccessTools.Method(typeof(ActionScale), scale), patchName);
    }
}
