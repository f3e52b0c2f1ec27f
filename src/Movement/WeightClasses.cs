using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using ActiveCombat.Core;
using ActiveCombat.Movesets;

namespace ActiveCombat.Movement
{
    /// <summary>
    /// Keeps the movement-speed change a weight class recommends in force over
    /// what each weapon's item config gives it: two-handers slow you more, a
    /// buckler less. Turned off, each item's own value is put back.
    /// </summary>
    internal static class WeightClasses
    {
        private const float Greatsword = -0.1f;
        private const float Massive = -0.15f;
        private const float Buckler = -0.02f;

        // Each changed item's own modifier, for putting back.
        private static readonly Dictionary<ItemDrop.ItemData.SharedData, float> Vanilla
            = new Dictionary<ItemDrop.ItemData.SharedData, float>();

        public static void Subscribe()
        {
            // Apply can run on both events. The stored original is reused rather than re-read, so
            // repeats do no harm.
            ItemManager.OnItemsRegisteredFejd += ApplyToCurrent;
            ItemManager.OnItemsRegistered += ApplyToCurrent;
        }

        public static void Unsubscribe()
        {
            ItemManager.OnItemsRegisteredFejd -= ApplyToCurrent;
            ItemManager.OnItemsRegistered -= ApplyToCurrent;
        }

        private static void ApplyToCurrent() => Apply(ObjectDB.instance);

        public static void Apply(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;

            bool on = CombatConfig.WeightClasses.Value;

            foreach (GameObject item in db.m_items)
            {
                ItemDrop.ItemData data = item != null ? item.GetComponent<ItemDrop>()?.m_itemData : null;
                ItemDrop.ItemData.SharedData shared = data?.m_shared;

                if (shared == null) continue;

                // The item's own value, even where it's already been changed.
                if (!Vanilla.TryGetValue(shared, out float vanilla))
                    vanilla = shared.m_movementModifier;

                // When turned off, target is null for every item, so each stored item is put back
                // below.
                float? target = on ? Target(item.name, data, vanilla) : null;

                // A target equal to the original counts as no change. The entry is dropped and the
                // original restored.
                if (target != null && target.Value != vanilla)
                {
                    Vanilla[shared] = vanilla;
                    shared.m_movementModifier = target.Value;
                }
                else if (Vanilla.Remove(shared))
                {
                    shared.m_movementModifier = vanilla;
                }
            }
        }

        /// <summary>
        /// The speed change the weight class recommends for an item, or
        /// <c>null</c> for none. <paramref name="vanilla"/> is the item's own:
        /// a buckler that slows by at least 0.05 gets the buckler's allowance.
        /// </summary>
        private static float? Target(string prefab, ItemDrop.ItemData item, float vanilla)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;

            if (shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                return prefab.Contains("Buckler") && vanilla <= -0.05f ? Buckler : null;

            WeaponClass weaponClass = WeaponClasses.Of(item, prefab);

            // A class's own recommendation comes first.
            if (weaponClass.MovementModifier != null)
                return weaponClass.MovementModifier;

            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon
                    when weaponClass == WeaponClass.Greatswords:
                    return Greatsword;

                case ItemDrop.ItemData.ItemType.TwoHandedWeapon
                    when weaponClass == WeaponClass.Battleaxes || weaponClass == WeaponClass.Sledges:
                    return Massive;

                default:
                    return null;
            }
        }
    }
}
