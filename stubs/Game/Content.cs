// Stand-in for the game's content: the item prefabs, creatures, effect prefabs, animation clips (with
// placeholder lengths and event times) and the game's own words, as a plain table.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;
using Pose = ItemDrop.ItemData.AnimationState;
using Skill = Skills.SkillType;

public static partial class Content
{
    /// <summary>
    /// Items are built once, on first use, from a table of shared data, and the attack clips are
    /// then derived from those items, so every trigger an item's attack can fire has a clip. A
    /// chained attack gives one trigger per level: swing_longsword with three levels gives
    /// swing_longsword0, swing_longsword1 and swing_longsword2, and its secondary gives
    /// swing_longsword_secondary. Clip length comes from the name, so greatsword0 runs 1.4 s and
    /// hits at 0.63 s, while a name with none of the listed words runs 1 s.
    /// </summary>
    private static List<GameObject> s_items, s_effects;
    private static List<AnimationClip> s_clips;

    public static List<GameObject> Items => s_items ??= BuildItems();
    public static List<GameObject> Effects => s_effects ??= new[] { "fx_StaffShield_Hit", "fx_StaffShield_Break", "staff_projectile", "crossbow_bolt" }
        .Select(name => new GameObject(name)).ToList();

    public static GameObject Item(string name) => Items.Find(item => item.name == name);

    private static Attack Melee(string animation, int chain = 1, float stamina = 10f, float range = 1.5f) =>
        new Attack { m_attackAnimation = animation, m_attackChainLevels = chain, m_attackStamina = stamina, m_attackRange = range };

    private static Attack Shot(string animation, string projectile) => new Attack
        { m_attackType = Attack.AttackType.Projectile, m_attackAnimation = animation, m_attackStamina = 0f, m_attackProjectile = Effects.Find(e => e.name == projectile) };

    private static HitData.DamageTypes Damage(string type, float amount)
    {
        HitData.DamageTypes damage = default;
        damage.Set(type, amount);
        return damage;
    }

    /// <summary>A weapon; its secondary attack is its animation's "_secondary" clip (without "_attack") at twice the stamina.</summary>
    private static ItemDrop.ItemData.SharedData Weapon(ItemType type, Skill skill, Pose pose, Attack attack, string damageType, float damage, float movement = 0f) => new()
    {
        m_itemType = type, m_skillType = skill, m_animationState = pose, m_attack = attack, m_movementModifier = movement, m_weight = 2f, m_blockPower = 10f,
        m_secondaryAttack = Melee(attack.m_attackAnimation.Replace("_attack", "") + "_secondary", 1, attack.m_attackStamina * 2f, attack.m_attackRange),
        m_damages = Damage(damageType, damage), m_damagesPerLevel = Damage(damageType, damage / 10f),
    };

    private static ItemDrop.ItemData.SharedData Gear(ItemType type, float movement, float equipDuration = 1f) =>
        new() { m_itemType = type, m_movementModifier = movement, m_equipDuration = equipDuration, m_weight = 5f, m_armor = 10f };

    private static ItemDrop.ItemData.SharedData Food(float health, float stamina, float eitr, float regen) => new()
        { m_itemType = ItemType.Consumable, m_food = health, m_foodStamina = stamina, m_foodEitr = eitr, m_foodRegen = regen, m_foodBurnTime = 1200f, m_maxStackSize = 20, m_maxQuality = 1 };

    private static List<GameObject> BuildItems()
    {
        ItemType one = ItemType.OneHandedWeapon, two = ItemType.TwoHandedWeapon;
        Attack sledge = Melee("swing_sledge", 1, 20f);
        sledge.m_attackType = Attack.AttackType.Area;
        sledge.m_attackRadius = 4f;
        Attack staff = Shot("staff_cast", "staff_projectile");
        staff.m_attackHealthPercentage = 10f;
        Attack crossbow = Shot("crossbow_fire", "crossbow_bolt");
        crossbow.m_requiresReload = true;
        crossbow.m_reloadTime = 3.2f;
        crossbow.m_reloadStaminaDrain = 3f;
        var table = new (string Prefab, ItemDrop.ItemData.SharedData Shared)[]
        {
            ("PlayerUnarmed", Weapon(one, Skill.Unarmed, Pose.Unarmed, Melee("unarmed_attack", 2, 6f), "blunt", 8f)),
            ("FistFenrirClaw", Weapon(two, Skill.Unarmed, Pose.Unarmed, Melee("unarmed_attack", 2, 8f), "slash", 40f)),
            ("KnifeSilver", Weapon(one, Skill.Knives, Pose.OneHanded, Melee("knife_stab", 3, 8f, 1.2f), "pierce", 30f)),
            ("KnifeCopper", Weapon(one, Skill.Knives, Pose.OneHanded, Melee("knife_stab", 3, 8f, 1.2f), "pierce", 14f)),
            ("KnifeSkollAndHati", Weapon(two, Skill.Knives, Pose.Knives, Melee("dual_knives", 3, 8f), "pierce", 40f)),
            ("SwordIron", Weapon(one, Skill.Swords, Pose.OneHanded, Melee("swing_longsword", 3), "slash", 55f)),
            ("SwordBronze", Weapon(one, Skill.Swords, Pose.OneHanded, Melee("swing_longsword", 3), "slash", 35f)),
            ("THSwordKrom", Weapon(two, Skill.Swords, Pose.Greatsword, Melee("greatsword", 3, 16f, 2.2f), "slash", 100f, -0.05f)),
            ("AxeIron", Weapon(one, Skill.Axes, Pose.OneHanded, Melee("swing_axe", 3), "slash", 45f)),
            ("AxeBronze", Weapon(one, Skill.Axes, Pose.OneHanded, Melee("swing_axe", 3), "slash", 30f)),
            ("AxeBerzerkr", Weapon(two, Skill.Axes, Pose.DualAxes, Melee("dualaxes", 4, 12f), "slash", 80f)),
            ("Battleaxe", Weapon(two, Skill.Axes, Pose.TwoHandedAxe, Melee("battleaxe_attack", 3, 16f, 2.2f), "slash", 70f, -0.05f)),
            ("MaceIron", Weapon(one, Skill.Clubs, Pose.OneHanded, Melee("swing_longsword", 3), "blunt", 55f)),
            ("MaceBronze", Weapon(one, Skill.Clubs, Pose.OneHanded, Melee("swing_longsword", 3), "blunt", 35f)),
            ("SledgeIron", Weapon(two, Skill.Clubs, Pose.TwoHandedClub, sledge, "blunt", 80f, -0.1f)),
            ("SpearBronze", Weapon(one, Skill.Spears, Pose.OneHanded, Melee("spear_poke", 1, 10f, 2f), "pierce", 35f)),
            ("AtgeirIron", Weapon(two, Skill.Polearms, Pose.Atgeir, Melee("atgeir_attack", 3, 14f, 2.5f), "pierce", 60f, -0.05f)),
            ("StaffBlood", Weapon(two, Skill.BloodMagic, Pose.Staves, staff, "spirit", 40f)),
            ("Crossbow", Weapon(ItemType.Bow, Skill.Crossbows, Pose.Crossbow, crossbow, "pierce", 90f, -0.05f)),
            ("ShieldBronzeBuckler", new() { m_itemType = ItemType.Shield, m_skillType = Skill.Blocking, m_animationState = Pose.Shield, m_blockPower = 30f, m_movementModifier = -0.05f }),
            ("ShieldBanded", new() { m_itemType = ItemType.Shield, m_skillType = Skill.Blocking, m_animationState = Pose.Shield, m_blockPower = 50f, m_movementModifier = -0.05f }),
            ("TrinketAdrenaline", new() { m_itemType = ItemType.Trinket, m_maxAdrenaline = 30f, m_fullAdrenalineEffect = "Battle fury" }),
            ("ArmorIronChest", Gear(ItemType.Chest, -0.05f)),
            ("ArmorIronLegs", Gear(ItemType.Legs, -0.05f)),
            ("HelmetIron", Gear(ItemType.Helmet, -0.02f)),
            ("ArmorLeatherChest", Gear(ItemType.Chest, 0f)),
            ("CapeWool", Gear(ItemType.Shoulder, 0f, 0.5f)),
            ("CookedMeat", Food(30f, 10f, 0f, 2f)),
            ("Honey", Food(8f, 35f, 0f, 1f)),
            ("MagicJam", Food(18f, 18f, 40f, 2f)),
            ("ArmorMageChest", new() { m_itemType = ItemType.Chest, m_eitrRegenModifier = 0.5f, m_weight = 5f, m_armor = 4f }),
            ("Boulder", new() { m_itemType = ItemType.Material, m_weight = 400f }),
            ("Scythe", Weapon(one, Skill.Polearms, Pose.OneHanded, Melee("scythe_swing", 1, 12f, 2f), "slash", 50f)),
        };
        return table.Select(entry =>
        {
            GameObject prefab = new GameObject(entry.Prefab);
            ItemDrop drop = prefab.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = entry.Shared;
            // Item names here are their prefab names, which the tooltip shows as they are, whereas
            // the game's items carry a $ token for their name.
            entry.Shared.m_name = entry.Prefab;
            drop.m_itemData.m_dropPrefab = prefab;
            drop.m_itemData.m_durability = entry.Shared.m_maxDurability;
            return prefab;
        }).ToList();
    }

    /// <summary>The creatures: health, resistances; the mage holds a blood-magic staff.</summary>
    public static Character Creature(string name, Vector3 position, Quaternion rotation)
    {
        (float health, HitData.DamageModifiers modifiers)? creature = name switch
        {
            "Boar" => (300f, new HitData.DamageModifiers()),
            "Skeleton" => (200f, new HitData.DamageModifiers { m_slash = HitData.DamageModifier.Resistant, m_pierce = HitData.DamageModifier.VeryResistant, m_blunt = HitData.DamageModifier.Weak }),
            "Troll" => (800f, new HitData.DamageModifiers { m_pierce = HitData.DamageModifier.Resistant }),
            "BloodMage" => (200f, new HitData.DamageModifiers()),
            _ => null,
        };
        if (creature == null) return null;
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.AddComponent<MonsterAI>();
        Character character = name == "BloodMage" ? go.AddComponent<Humanoid>() : go.AddComponent<Character>();
        if (character is Humanoid mage) mage.EquipItem(mage.m_inventory.AddItem("StaffBlood", 1, 1, 0, 0L, ""));
        character.m_name = name;
        character.m_maxHealth = character.m_health = creature.Value.health;
        character.m_damageModifiers = creature.Value.modifiers;
        return character;
    }

    /// <summary>Every clip a character's animator plays: rest, roll, stagger, jump, loading, and each weapon's attacks by trigger.</summary>
    public static void SetupAnimator(Animator animator)
    {
        s_clips ??= BuildClips();
        foreach (AnimationClip clip in s_clips) animator.AddClip(clip);
    }

    private static List<AnimationClip> BuildClips()
    {
        List<AnimationClip> clips = new List<AnimationClip>
        {
            new AnimationClip { name = "idle", isLooping = true },
            new AnimationClip { name = "dodge", tag = "dodge", length = 0.8823529f },
            new AnimationClip { name = "stagger", tag = "stagger", length = 1f },
            new AnimationClip { name = "jump", length = 0.6f },
            new AnimationClip { name = "reload_crossbow", tag = "reload", length = 1f },
        };
        IEnumerable<string> triggers = Items.SelectMany(item => new[] { item.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack, item.GetComponent<ItemDrop>().m_itemData.m_shared.m_secondaryAttack })
            .SelectMany(attack => attack.m_attackChainLevels > 1 ? Enumerable.Range(0, attack.m_attackChainLevels).Select(level => attack.m_attackAnimation + level) : new[] { attack.m_attackAnimation });
        foreach (string trigger in triggers.Distinct()) clips.Add(AttackClip(trigger));
        return clips;
    }

    /// <summary>An attack clip: its speed set at the start, the trail and the hit a little before half way (twice for the two-hit ones).</summary>
    private static AnimationClip AttackClip(string name)
    {
        float length = new[] { "greatsword", "battleaxe", "sledge", "atgeir" }.Any(name.Contains) ? 1.4f
            : new[] { "knife", "unarmed", "dual_knives" }.Any(name.Contains) ? 0.8f
            : new[] { "staff", "crossbow" }.Any(name.Contains) ? 0.6f : 1f;
        List<AnimationEvent> events = new List<AnimationEvent>
        {
            new AnimationEvent { functionName = "Speed", time = 0f, floatParameter = 1f },
            new AnimationEvent { functionName = "TrailOn", time = 0.35f * length },
            new AnimationEvent { functionName = "OnAttackTrigger", time = 0.45f * length },
            new AnimationEvent { functionName = "TrailOff", time = 0.6f * length },
        };
        if (name is "dualaxes2" or "dualaxes3" or "dual_knives2")
            events.Add(new AnimationEvent { functionName = "OnAttackTrigger", time = 0.7f * length });
        return new AnimationClip { name = name, tag = "attack", length = length, events = events.ToArray() };
    }

    /// <summary>The game's own words for the $tokens of its texts.</summary>
    public static void AddWords(Localization localization)
    {
        foreach ((string key, string word) in new[]
        {
            ("item_weight", "Weight"), ("item_movement_modifier", "Movement"), ("item_food_health", "Health"),
            ("item_food_stamina", "Stamina"), ("item_food_eitr", "Eitr"), ("item_food_duration", "Duration"),
            ("item_food_regen", "Health regen"), ("item_damage", "Damage"), ("item_blockpower", "Block power"),
            ("item_maxadrenaline", "Adrenaline"), ("item_staminause", "Stamina use"), ("item_eitruse", "Eitr use"),
            ("item_healthuse", "Health use"),
        })
            localization.AddWord(key, word);
    }
}
