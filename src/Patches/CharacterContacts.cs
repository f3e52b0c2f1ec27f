/*
 * Keeps CharacterContacts' registry in step with the game: characters are registered after Awake
 * and removed after OnDestroy, and the local player is handed over whenever SetLocalPlayer runs.
 */
using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.Movement;
using UnityEngine;

namespace ActiveCombat.Patches
{
    [HarmonyPatch(typeof(Character), nameof(Character.Awake))]
    [Feature("Sliding past creatures")]
    internal static class Character_Awake_ContactsPatch
    {
        /// <summary>
        /// As a postfix, registration happens after the character's own Awake has finished.
        /// </summary>
        static void Postfix(Character __instance) => CharacterContacts.Register(__instance);
    }

    [HarmonyPatch(typeof(Character), nameof(Character.OnDestroy))]
    [Feature("Sliding past creatures")]
    internal static class Character_OnDestroy_ContactsPatch
    {
        static void Postfix(Character __instance) => CharacterContacts.Unregister(__instance);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetLocalPlayer))]
    [Feature("Sliding past creatures")]
    internal static class Player_SetLocalPlayer_ContactsPatch
    {
        static void Postfix(Player __instance) => CharacterContacts.SetLocalPlayer(__instance);
    }
}
