// Stand-in for the game's world as the host drives it: the game's start, entering the world (the local
// player on flat ground at the origin facing +Z, one creature two metres ahead) and one public method
// per host line, so that the host example and the tests play the game the same way.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using UnityEngine;

public static partial class World
{
    private static Player Me => Player.m_localPlayer;

    /// <summary>The game starts: its managers, its words and, at the main menu, the item database.</summary>
    public static void Start()
    {
        GameObject main = new GameObject("_GameMain");
        foreach (Type manager in new[] { typeof(Game), typeof(ObjectDB), typeof(ZNetScene), typeof(Hud), typeof(MessageHud), typeof(Console) })
            main.AddComponent(manager);
        ZNetScene.instance.m_prefabs.AddRange(Content.Effects);
        Content.AddWords(Localization.instance);
        ObjectDB.instance.UpdateRegisters(Content.Items, false);
    }

    /// <summary>Entering the world: the item database registered again, the local player and one creature.</summary>
    public static void Enter()
    {
        ObjectDB.instance.UpdateRegisters(Content.Items, true);
        new GameObject("Player").AddComponent<Player>().SetLocalPlayer();
        Content.Creature("Boar", new Vector3(0f, 0f, 2f), Quaternion.LookRotation(Vector3.back));
        PlayerLoop.StartPending();
    }

    public static void Wait(float seconds) => PlayerLoop.Run(seconds);

    public static void Attack(bool secondary) =>
        Print("attack: " + (Me.StartAttack(null, secondary) ? Me.m_currentAttack.m_trigger : "refused"));

    /// <summary>Queues a roll the way the player moves (ahead when standing).</summary>
    public static void Dodge()
    {
        Me.m_queuedDodgeTimer = 0.5f;
        Me.m_queuedDodgeDir = Me.m_moveDir.sqrMagnitude > 0f ? Me.m_moveDir : Me.transform.forward;
    }

    public static void Jump() => Me.Jump();
    public static void Run(bool on) => Me.SetRun(on);
    public static void Block(bool on) => Me.SetBlocking(on);

    public static void Move(float x, float z)
    {
        Vector3 direction = new Vector3(x, 0f, z);
        Me.m_moveDir = direction.magnitude > 1f ? direction.normalized : direction;
        if (direction.sqrMagnitude > 0f) Me.transform.rotation = Quaternion.LookRotation(direction);
    }

    /// <summary>The nearest creature hits the player for that damage of that type (blunt when none).</summary>
    public static void Hit(float damage, string type)
    {
        Character attacker = Creatures().Where(c => !c.IsDead()).OrderBy(c => Vector3.Distance(c.transform.position, Me.transform.position)).FirstOrDefault();
        HitData hit = new HitData { m_point = Me.GetCenterPoint() };
        hit.m_damage.Set(type ?? "blunt", damage);
        if (attacker != null)
        {
            hit.m_dir = (Me.transform.position - attacker.transform.position).normalized;
            hit.SetAttacker(attacker);
        }
        Me.Damage(hit);
    }

    /// <summary>The player stands on a ledge that high for a moment, then steps (or jumps) off it.</summary>
    public static void Fall(float metres, bool jump)
    {
        Vector3 at = Me.transform.position;
        ZoneSystem.instance.m_ledgeHeight = metres;
        ZoneSystem.instance.m_ledgeCentre = at;
        Me.transform.position = new Vector3(at.x, metres, at.z);
        Me.m_body.linearVelocity = Vector3.zero;
        PlayerLoop.Run(0.1f);
        ZoneSystem.instance.m_ledgeHeight = 0f;
        if (jump) Me.Jump();
    }

    /// <summary>Gives the item if missing and toggles it as a hotbar key would, with shift, ctrl or alt held.</summary>
    public static void Equip(string prefab, string key)
    {
        ItemDrop.ItemData item = Give(prefab);
        if (item == null) return;
        KeyCode? held = key switch { "shift" => KeyCode.LeftShift, "ctrl" => KeyCode.LeftControl, "alt" => KeyCode.LeftAlt, _ => null };
        if (held != null) UnityInput.Current.HeldKeys.Add(held.Value);
        Me.ToggleEquipped(item);
        if (held != null) UnityInput.Current.HeldKeys.Remove(held.Value);
    }

    public static void Eat(string prefab)
    {
        ItemDrop.ItemData item = Give(prefab);
        if (item != null && Me.EatFood(item)) Me.m_inventory.RemoveOneItem(item);
    }

    public static void Sheathe()
    {
        if (Me.m_rightItem != null || Me.m_leftItem != null) Me.HideHandItems();
        else Me.ShowHandItems();
    }

    public static void Tooltip(string prefab, int quality)
    {
        ItemDrop.ItemData item = ObjectDB.instance.GetItemPrefab(prefab)?.GetComponent<ItemDrop>().m_itemData;
        Print(item == null ? "tooltip: no item " + prefab : Localization.instance.Localize(ItemDrop.ItemData.GetTooltip(item, quality, false, 1f, -1, false)));
    }

    /// <summary>A creature that far in front of the player, facing it; a level of n has n times the health.</summary>
    public static void Spawn(string prefab, float distance, int level, bool boss, bool alerted)
    {
        Vector3 position = Me.transform.position + Me.transform.forward * distance;
        Character creature = Content.Creature(prefab, position, Quaternion.LookRotation(-Me.transform.forward));
        if (creature == null)
        {
            Print("spawn: no creature " + prefab);
            return;
        }
        creature.m_level = level;
        creature.m_maxHealth = creature.m_health *= level;
        creature.m_boss = boss;
        creature.m_baseAI.SetAlerted(alerted);
        PlayerLoop.StartPending();
    }

    public static void Skill(string name, float level)
    {
        if (!Enum.TryParse(name, true, out Skills.SkillType type) || type == Skills.SkillType.None)
        {
            Print("skill: no skill " + name);
            return;
        }
        Skills.Skill skill = Me.m_skills.GetSkill(type);
        skill.m_level = Mathf.Clamp(level, 0f, 100f);
        skill.m_accumulator = 0f;
    }

    /// <summary>The player dies under that death penalty (normal when none).</summary>
    public static void Die(string penalty)
    {
        Game.m_hardcore = penalty == "hardcore";
        Game.m_skillReductionRate = penalty switch { "casual" or "veryeasy" => 0.15f, "easy" => 0.5f, "hard" => 1.5f, _ => 1f };
        Me.OnDeath();
        Game.m_hardcore = false;
        Game.m_skillReductionRate = 1f;
    }

    /// <summary>Anything else goes to the game console.</summary>
    public static void Command(string line) => Console.instance.TryRunCommand(line);

    public static void Stats()
    {
        Player me = Me;
        Print($"position {me.transform.position} ground {(me.IsOnGround() ? "yes" : "no")}");
        Print($"health {F(me.GetHealth())}/{F(me.GetMaxHealth())} stamina {F(me.GetStamina())}/{F(me.GetMaxStamina())} eitr {F(me.GetEitr())}/{F(me.GetMaxEitr())} adrenaline {F(me.m_adrenaline)}/{F(me.GetMaxAdrenaline())}");
        Print("skills " + string.Join(", ", me.m_skills.m_skillData.Values.Select(s => $"{s.m_info.m_skill} {F(s.m_level)} ({F(s.m_accumulator)}/{F(s.GetNextLevelRequirement())})")));
        Print($"hands right {Name(me.m_rightItem)} left {Name(me.m_leftItem)} pose {me.m_animationState}");
        Print($"back right {Back(me.m_visEquipment.m_rightBackItemInstance)} left {Back(me.m_visEquipment.m_leftBackItemInstance)}");
        Print($"armour chest {Name(me.m_chestItem)} legs {Name(me.m_legItem)} helmet {Name(me.m_helmetItem)} shoulder {Name(me.m_shoulderItem)} utility {Name(me.m_utilityItem)} trinket {Name(me.m_trinketItem)} movement {F(me.GetEquipmentMovementModifier())}");
        AnimatorClipInfo[] current = me.m_animator.GetCurrentAnimatorClipInfo(0), next = me.m_animator.GetNextAnimatorClipInfo(0);
        Print($"animation {current[0].clip.name} {F(me.m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime)} speed {F(me.m_animator.speed)}"
            + (next.Length > 0 ? $" -> {next[0].clip.name}" : ""));
        Attack attack = me.m_currentAttack;
        Print(attack == null ? "attack none" : $"attack {attack.m_trigger} damage x{F(attack.m_damageMultiplier)} stamina x{F(attack.m_staminaMultiplier)} ({F(attack.GetAttackStamina())})");
        if (me.m_actionQueue.Count > 0) Print("pending " + string.Join(", ", me.m_actionQueue.Select(a => $"{Name(a.m_item)} {F(a.m_time)}/{F(a.m_duration)}")));
        if (me.m_reloading) Print($"pending reload {F(me.m_reloadTimer)}");
        Print($"hud health {F(Hud.instance.m_healthBarSlow.GetValue())} fast {F(Hud.instance.m_healthBarFast.GetValue())}");
        Print($"inventory {me.m_inventory.NrOfItems()}/{me.m_inventory.m_width * me.m_inventory.m_height}");
        foreach (Character creature in Creatures())
            Print($"creature {creature.m_name} health {F(creature.GetHealth())}/{F(creature.GetMaxHealth())} at {creature.transform.position} level {creature.m_level}{(creature.IsBoss() ? " boss" : "")}");
    }

    private static ItemDrop.ItemData Give(string prefab)
    {
        ItemDrop.ItemData item = Me.m_inventory.GetItem(prefab) ?? Me.m_inventory.AddItem(prefab, 1, 1, 0, Me.GetPlayerID(), Me.GetPlayerName());
        if (item == null) Print("no item " + prefab);
        return item;
    }

    private static System.Collections.Generic.IEnumerable<Character> Creatures() => Character.GetAllCharacters().Where(c => c != Me).ToList();
    private static string Name(ItemDrop.ItemData item) => item == null ? "-" : $"{item.m_dropPrefab?.name} ({F(item.m_shared.m_movementModifier)})";
    private static string Back(GameObject instance) => instance == null ? "-" : $"{instance.name} on {instance.transform.parent?.name} {instance.transform.parent?.localPosition}";
    private static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    private static void Print(string text) => System.Console.WriteLine(text);
}
