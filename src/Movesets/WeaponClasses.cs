using System.Collections.Generic;
using UnityEngine;
using ActiveCombat.Core;

namespace ActiveCombat.Movesets
{
    /// <summary>
    /// Maps a weapon to its <see cref="WeaponClass"/>: first by its prefab
    /// name, as set from config and from other mods, then a vanilla weapon by
    /// its skill type, attack animation and whether it's two-handed.
    /// </summary>
    internal static class WeaponClasses
    {
        /// <summary>
        /// Maps a prefab name to a class name. The name is only resolved at lookup, so a prefab can
        /// be mapped before its class is added. Setting the same prefab again replaces the earlier
        /// name.
        /// </summary>
        private static readonly Dictionary<string, string> ByPrefab = new Dictionary<string, string>();
        /// <summary>
        /// Class names already warned about, so each unknown name is logged once rather than on
        /// every lookup.
        /// </summary>
        private static readonly HashSet<string> Unknown = new HashSet<string>();

        public static void Set(string prefab, string className) => ByPrefab[prefab] = className;

        /// <summary>
        /// The weapon's class, or <see cref="WeaponClass.None"/>.
        /// </summary>
        /// <param name="prefab">
        /// The weapon's prefab name, when the caller already has it; otherwise
        /// it's taken from the weapon's drop prefab.
        /// </param>
        public static WeaponClass Of(ItemDrop.ItemData weapon, string prefab = null)
        {
            if (weapon == null) return WeaponClass.None;
            // An item without a drop prefab skips the prefab map and goes straight to the vanilla
            // rules.
            if (prefab == null) prefab = weapon.m_dropPrefab != null ? weapon.m_dropPrefab.name : null;

            // Anything a mod or the config names by prefab.
            if (prefab != null && ByPrefab.TryGetValue(prefab, out string name))
            {
                WeaponClass weaponClass = WeaponClass.Named(name);

                if (weaponClass != null) return weaponClass;

                // An unknown class name falls through to the vanilla rules below.
                if (Unknown.Add(name))
                    ActiveCombatPlugin.Log.LogWarning($"{prefab} was given the weapon class {name}, which no mod has added.");
            }

            ItemDrop.ItemData.SharedData shared = weapon.m_shared;

            // Torches and tools are never a moveset class, whatever their skill.
            switch (shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Tool:
                    return WeaponClass.None;
            }

            bool twoHanded = shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                          || shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
            // A missing attack gives "", which matches no animation below, so those skills end in
            // None.
            string attack = shared.m_attack?.m_attackAnimation ?? "";

            switch (shared.m_skillType)
            {
                case Skills.SkillType.Unarmed:
                    return WeaponClass.Fists;

                case Skills.SkillType.Knives:
                    return twoHanded ? WeaponClass.DualKnives : WeaponClass.Knives;

                case Skills.SkillType.Swords:
                    if (attack == "greatsword") return WeaponClass.Greatswords;
                    if (attack == "swing_longsword") return WeaponClass.Swords;
                    break;

                case Skills.SkillType.Axes:
                    if (attack == "dualaxes") return WeaponClass.DualAxes;
                    if (attack == "battleaxe_attack") return WeaponClass.Battleaxes;
                    if (attack == "swing_axe") return WeaponClass.Axes;
                    break;

                case Skills.SkillType.Clubs:
                    if (attack == "swing_sledge") return WeaponClass.Sledges;
                    // A club with the sword's swing animation counts as a mace.
                    if (attack == "swing_longsword") return WeaponClass.Maces;
                    break;

                case Skills.SkillType.Spears:
                    if (attack == "spear_poke") return WeaponClass.Spears;
                    break;

                case Skills.SkillType.Polearms:
                    // Every polearm is an atgeir, whatever its animation.
                    return WeaponClass.Atgeirs;
            }

            return WeaponClass.None;
        }

        /// <summary>
        /// The class <paramref name="item"/> becomes when dual wielded, or
        /// <c>null</c> if its class has none.
        /// </summary>
        public static WeaponClass DualWieldAs(ItemDrop.ItemData item) => Of(item).DualWieldAs;
    }
}
