using HarmonyLib;
using ActiveCombat.Core;
using ActiveCombat.DualWield;
using UnityEngine;

namespace ActiveCombat.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.ToggleEquipped))]
    [Feature("Dual wield")]
    internal static class Player_ToggleEquipped_DualWieldPatch
    {
        static void Prefix(Player __instance, ItemDrop.ItemData item)
        {
            // Prefix, so OffHand sees the item before vanilla toggles it.
            OffHand.BeforeToggle(__instance, item);
        }
    }

    // An item that OffHand equips into the left hand skips vanilla entirely. Otherwise the off hand
    // item is set aside before vanilla equips and handed back to OffHand afterwards.

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    [Feature("Dual wield")]
    internal static class Humanoid_EquipItem_DualWieldPatch
    {
        /// <summary>
        /// Harmony runs the Postfix even when this returns false. __state is then null, so
        /// AfterEquip must accept null.
        /// </summary>
        static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects, ref bool __result, out ItemDrop.ItemData __state)
        {
            __state = null;

            if (OffHand.TryEquipLeft(__instance, item, triggerEquipEffects, out bool equipped))
            {
                __result = equipped;
                return false;
            }

            __state = OffHand.SetAsideOffHand(__instance, item);
            return true;
        }

        static void Postfix(Humanoid __instance, ItemDrop.ItemData __state)
        {
            OffHand.AfterEquip(__instance, __state);
        }
    }

    // A left hand back item that can be dual wielded is attached to the off hand sheath joint
    // instead; without a joint vanilla runs as usual.

    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.AttachBackItem))]
    [Feature("Dual wield")]
    internal static class VisEquipment_AttachBackItem_DualWieldPatch
    {
        static bool Prefix(VisEquipment __instance, int hash, int variant, bool rightHand, int quality, ref GameObject __result)
        {
            // Right hand items, and any call before ObjectDB exists, go to vanilla.
            if (rightHand || ObjectDB.instance == null) { return true; }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
            ItemDrop.ItemData item = prefab != null ? prefab.GetComponent<ItemDrop>()?.m_itemData : null;
            if (!OffHand.IsEligible(item)) { return true; }

            Transform sheath = OffHandSheath.Joint(__instance, item);
            if (sheath == null) { return true; }
            // The item is attached to the sheath joint instead of the back. Returning false skips
            // vanilla's attach.
            __result = __instance.AttachItem(hash, variant, sheath, false, true, quality);
            return false;
        }
    }

    [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.SetBackEquipped))]
    [Feature("Dual wield")]
    internal static class VisEquipment_SetBackEquipped_DualWieldPatch
    {
        // Runs only when vanilla rebuilt the back items.

        static void Postfix(VisEquipment __instance, bool __result)
        {
            if (__result) { OffHandSheath.AfterBackRebuilt(__instance); }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupAnimationState))]
    [Feature("Dual wield")]
    internal static class Humanoid_SetupAnimationState_DualWieldPatch
    {
        // While dual wielding, the animation state is replaced by the dual wield pose.

        static void Postfix(Humanoid __instance)
        {
            if (OffHand.IsDualWielding(__instance))
            {
                __instance.SetAnimationState(OffHand.Pose(__instance));
            }
        }
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.OnAttackTrigger))]
    [Feature("Dual wield")]
    [HarmonyPriority(Priority.Low)]
    internal static class Humanoid_OnAttackTrigger_DualWieldPatch
    {
        /// <summary>
        /// __runOriginal is false when an earlier prefix skipped the original. Low priority runs
        /// this after most prefixes, so that answer is settled.
        /// </summary>
        static void Prefix(Humanoid __instance, bool __runOriginal, out Stances.HitState __state)
        {
            __state = __runOriginal ? Stances.BeforeHit(__instance) : null;
        }

        /// <summary>
        /// A finalizer runs even if the original throws, so AfterHit always follows BeforeHit. It
        /// gets null when BeforeHit did not run.
        /// </summary>
        static void Finalizer(Stances.HitState __state) => Stances.AfterHit(__state);
    }
}
