// Stand-in for the game's ItemDrop: an item prefab's component holding its ItemData (one item: its
// quality and state) and the SharedData that every item of the prefab shares, with the item tooltip.
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    /// <summary>
    /// Each prefab's ItemDrop holds one ItemData, which points to a SharedData that every copy of
    /// the item shares. Clone is shallow, so a copy keeps the same shared data but gets its own
    /// custom data. For damage, the tooltip clones the item at the requested quality, so SwordIron
    /// at quality 3 shows 55 + 5.5 × 2 = 66.
    /// </summary>
    public ItemData m_itemData = new ItemData();

    public partial class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Legs, Ammo, Torch,
            Shoulder, Utility, Tool, TwoHandedWeapon, TwoHandedWeaponLeft, Trinket,
        }

        public enum AnimationState
        {
            Unarmed, OneHanded, TwoHandedClub, Bow, Shield, Torch, LeftTorch, Atgeir, TwoHandedAxe,
            Crossbow, Knives, Staves, Greatsword, DualAxes,
        }

        public partial class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public AnimationState m_animationState;
            public Skills.SkillType m_skillType;
            public int m_maxStackSize = 1;
            public int m_maxQuality = 4;
            public float m_weight = 1f;
            public float m_movementModifier;
            public float m_equipDuration;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 20f;
            public float m_backstabBonus = 3f;
            public float m_blockPower;
            public float m_timedBlockBonus = 2f;
            public float m_armor;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public EffectList m_equipEffect = new EffectList();
            public float m_food, m_foodStamina, m_foodEitr, m_foodRegen, m_foodBurnTime;
            public float m_maxAdrenaline;
            public string m_fullAdrenalineEffect = "";
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public bool m_equipped;
        public long m_crafterID;
        public string m_crafterName = "";
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.TwoHandedWeapon
            or ItemType.TwoHandedWeaponLeft or ItemType.Bow or ItemType.Torch;

        public bool IsEquipable() => IsWeapon() || m_shared.m_itemType is ItemType.Shield or ItemType.Helmet or ItemType.Chest
            or ItemType.Legs or ItemType.Shoulder or ItemType.Utility or ItemType.Tool or ItemType.Trinket;

        /// <summary>The damage of a normal hit at the item's quality, before the attack's multipliers.</summary>
        public HitData.DamageTypes GetDamage()
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            damage.Add(m_shared.m_damagesPerLevel, m_quality - 1);
            return damage;
        }

        /// <summary>
        /// Quality never raises block power here, whereas the game adds the item's per-level block
        /// power for each quality above one.
        /// </summary>
        public float GetBlockPower(float skillFactor) => m_shared.m_blockPower * (1f + skillFactor * 0.5f);

        /// <summary>The tooltip in the game's $tokens: weight, movement, food values, damage and what an attack uses.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool useStackOverride)
        {
            SharedData shared = item.m_shared;
            StringBuilder text = new StringBuilder(shared.m_name);
            Line(text, "$item_weight", N(shared.m_weight));
            if (shared.m_movementModifier != 0f) Line(text, "$item_movement_modifier", N(shared.m_movementModifier * 100f) + "%");
            if (shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f)
            {
                Line(text, "$item_food_health", N(shared.m_food));
                Line(text, "$item_food_stamina", N(shared.m_foodStamina));
                if (shared.m_foodEitr > 0f) Line(text, "$item_food_eitr", N(shared.m_foodEitr));
                Line(text, "$item_food_duration", N(shared.m_foodBurnTime) + "s");
                Line(text, "$item_food_regen", N(shared.m_foodRegen) + " hp/tick");
            }
            ItemData atQuality = item.Clone();
            atQuality.m_quality = qualityLevel;
            float damage = atQuality.GetDamage().GetTotalDamage();
            if (damage > 0f) Line(text, "$item_damage", N(damage));
            if (shared.m_blockPower > 0f) Line(text, "$item_blockpower", N(shared.m_blockPower));
            if (shared.m_maxAdrenaline > 0f) Line(text, "$item_maxadrenaline", N(shared.m_maxAdrenaline));
            Attack attack = item.IsWeapon() ? shared.m_attack : new Attack { m_attackStamina = 0f };
            if (attack.m_attackStamina > 0f) Line(text, "$item_staminause", N(attack.m_attackStamina));
            if (attack.m_attackEitr > 0f) Line(text, "$item_eitruse", N(attack.m_attackEitr));
            if (attack.m_attackHealth > 0f) Line(text, "$item_healthuse", N(attack.m_attackHealth));
            if (attack.m_attackHealthPercentage > 0f) Line(text, "$item_healthuse", attack.m_attackHealthPercentage.ToString("0.0", CultureInfo.InvariantCulture) + "%");
            return text.ToString();
        }

        private static void Line(StringBuilder text, string token, string value) => text.Append("\n" + token + ": <color=orange>" + value + "</color>");
        private static string N(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
