// Stand-in for the game's Player: the local player's stamina, eitr and adrenaline with their regen,
// food, skills, dodging, jumping, the equip queue and crossbow loading.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Player : Humanoid
{
    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time, m_health, m_stamina, m_eitr;
    }

    /// <summary>A queued equip or unequip, done once its equip time has passed.</summary>
    public class EquipAction
    {
        public ItemDrop.ItemData m_item;
        public float m_duration, m_time;
    }

    public static Player m_localPlayer;

    public Skills m_skills;
    public float m_baseHP = 25f, m_baseStamina = 50f, m_baseEitr;
    public float m_stamina, m_eitr, m_adrenaline;
    public float m_staminaRegen = 6f, m_staminaRegenDelay = 1f, m_staminaRegenTimeMultiplier = 1f, m_staminaRegenTimer;
    public float m_eitrRegen = 2f, m_eitrRegenDelay = 1f, m_eitrRegenTimer;
    public float m_runStaminaDrain = 10f, m_jumpStaminaUsage = 10f, m_dodgeStaminaUsage = 10f;
    /// <summary>How fast the bar drains, read at the bar's fill (0 to 1), per second.</summary>
    public AnimationCurve m_adrenalineDegen = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 5f));
    public float m_adrenalineDegenTimer;
    public float m_maxCarryWeight = 300f;
    public bool m_wallRunning, m_intro, m_teleporting;

    public float m_queuedDodgeTimer;
    public Vector3 m_queuedDodgeDir, m_dodgeDir;
    public bool m_dodgeInvincible;
    public float m_dodgeInvincibleTime = 0.4f, m_dodgeTimer;

    public List<Food> m_foods = new List<Food>();
    public int m_maxFoods = 3;
    public float m_foodRegenTimer;

    public List<EquipAction> m_actionQueue = new List<EquipAction>();
    public bool m_weaponLoaded, m_reloading;
    public float m_reloadTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLocalPlayer() => m_localPlayer = this;

    protected override void AwakeParts()
    {
        base.AwakeParts();
        m_skills = gameObject.AddComponent<Skills>();
        m_visEquipment.m_isPlayer = true;
        m_faction = Faction.Players;
        m_name = "Player";
        m_health = GetMaxHealth();
        m_stamina = GetMaxStamina();
    }

    protected override void CustomFixedUpdate(float dt)
    {
        base.CustomFixedUpdate(dt);
        UpdateStats(dt);
        UpdateDodge(dt);
        UpdateFood(dt, false);
        UpdateActionQueue(dt);
        UpdateWeaponLoading(dt);
    }

    /// <summary>Running drains stamina; once its delay has run out stamina regenerates (faster when lower), likewise eitr (gear regen added); adrenaline drains after its delay.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStats(float dt)
    {
        if (InIntro() || IsTeleporting()) return;
        if (IsRunning()) UseStamina(m_runStaminaDrain * dt);
        float maxStamina = GetMaxStamina();
        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_stamina < maxStamina && !InAttack() && !InDodge() && !IsSwimming() && !IsEncumbered())
        {
            float regen = m_staminaRegen + (1f - m_stamina / maxStamina) * m_staminaRegen * m_staminaRegenTimeMultiplier;
            if (IsBlocking()) regen *= 0.8f;
            float multiplier = 1f;
            m_seman.ModifyStaminaRegen(ref multiplier);
            m_stamina = Mathf.Min(maxStamina, m_stamina + regen * multiplier * dt * Game.m_staminaRegenRate);
        }
        float maxEitr = GetMaxEitr();
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f && m_eitr < maxEitr && !InAttack() && !InDodge())
        {
            float regen = m_eitrRegen + (1f - m_eitr / maxEitr) * m_eitrRegen;
            float multiplier = 1f;
            m_seman.ModifyEitrRegen(ref multiplier);
            multiplier += GetEquipmentEitrRegenModifier();
            m_eitr = Mathf.Min(maxEitr, m_eitr + regen * multiplier * dt * Game.m_eitrRate);
        }
        float maxAdrenaline = GetMaxAdrenaline();
        if (m_adrenalineDegenTimer > 0f) m_adrenalineDegenTimer -= dt;
        else if (m_adrenaline > 0f && maxAdrenaline > 0f)
            m_adrenaline = Mathf.Max(0f, m_adrenaline - m_adrenalineDegen.Evaluate(m_adrenaline / maxAdrenaline) * dt);
    }

    /// <summary>Adds to the bar and waits 10 s (6 s when full) before it drains; a full bar fires the trinket's effect and empties.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void AddAdrenaline(float v)
    {
        float max = GetMaxAdrenaline();
        if (max <= 0f) return;
        m_adrenaline = Mathf.Clamp(m_adrenaline + v, 0f, max);
        m_adrenalineDegenTimer = Mathf.Lerp(10f, 6f, m_adrenaline / max);
        if (m_adrenaline < max) return;
        Message(MessageHud.MessageType.TopLeft, m_trinketItem.m_shared.m_fullAdrenalineEffect + " fires");
        m_adrenaline = 0f;
    }

    public float GetMaxAdrenaline() => m_trinketItem != null ? m_trinketItem.m_shared.m_maxAdrenaline : 0f;

    /// <summary>A queued dodge fires on the ground, out of an attack and with the stamina for it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDodge(float dt)
    {
        m_queuedDodgeTimer -= dt;
        if (m_queuedDodgeTimer > 0f && IsOnGround() && !IsDead() && !InAttack() && !InDodge() && HaveStamina(m_dodgeStaminaUsage))
        {
            m_queuedDodgeTimer = 0f;
            Dodge(m_queuedDodgeDir);
        }
        if (m_dodgeInvincible && (m_dodgeTimer += dt) >= m_dodgeInvincibleTime) m_dodgeInvincible = false;
    }

    /// <summary>Rolls that way, invincible for the roll's first part, for stamina; the dodge skill rises.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dodge(Vector3 dodgeDir)
    {
        StopActions();
        m_dodgeDir = dodgeDir;
        m_dodgeInvincible = true;
        m_dodgeTimer = 0f;
        m_zanim.SetTrigger("dodge");
        UseStamina(m_dodgeStaminaUsage);
        m_skills.RaiseSkill(Skills.SkillType.Dodge, 0.1f);
    }

    /// <summary>A hit that found the player dodge-invincible missed: a perfect dodge.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_HitWhileDodging(long sender) => m_skills.RaiseSkill(Skills.SkillType.Dodge, 1f);

    protected override bool IsDodgeInvincible() => m_dodgeInvincible;
    protected override void OnHitWhileDodging() => RPC_HitWhileDodging(0L);

    protected override Vector3 GetMoveVelocity() => InDodge() ? m_dodgeDir * 6f : base.GetMoveVelocity();
    protected override bool CanRun() => HaveStamina(1f) && !IsEncumbered() && !InSheathe();

    public void SetRun(bool run)
    {
        if (run && !m_run) StopActions();
        m_run = run;
    }

    public void Jump()
    {
        if (!IsOnGround() || InAttack() || InDodge() || !HaveStamina(m_jumpStaminaUsage)) return;
        StopActions();
        m_body.linearVelocity = new Vector3(m_body.linearVelocity.x, m_jumpForce, m_body.linearVelocity.z);
        UseStamina(m_jumpStaminaUsage);
        RaiseSkill(Skills.SkillType.Jump, 1f);
        m_zanim.SetTrigger("jump");
    }

    /// <summary>Running, jumping and dodging drop the queued equips and stop loading.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopActions()
    {
        m_actionQueue.Clear();
        m_reloading = false;
        m_reloadTimer = 0f;
    }

    /// <summary>Gear with an equip time goes on or off once that time has passed; the rest at once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ToggleEquipped(ItemDrop.ItemData item)
    {
        if (item == null || !item.IsEquipable()) return false;
        float duration = item.m_shared.m_equipDuration;
        if (duration <= 0f) Toggle(item);
        else if (!m_actionQueue.Exists(action => action.m_item == item)) m_actionQueue.Add(new EquipAction { m_item = item, m_duration = duration });
        return true;
    }

    private void Toggle(ItemDrop.ItemData item)
    {
        if (IsItemEquiped(item)) UnequipItem(item);
        else EquipItem(item);
    }

    private void UpdateActionQueue(float dt)
    {
        if (m_actionQueue.Count == 0 || (m_actionQueue[0].m_time += dt) < m_actionQueue[0].m_duration) return;
        ItemDrop.ItemData item = m_actionQueue[0].m_item;
        m_actionQueue.RemoveAt(0);
        Toggle(item);
    }

    /// <summary>A weapon that needs loading loads while no attack runs: its reload time less half of it at full skill, using stamina as it goes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWeaponLoading(float dt)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack attack = weapon?.m_shared.m_attack;
        if (attack == null || !attack.m_requiresReload || m_weaponLoaded)
        {
            m_reloading = false;
            m_reloadTimer = 0f;
            return;
        }
        if (m_currentAttack != null) return;
        if (!m_reloading) m_zanim.SetTrigger("reload_crossbow");
        m_reloading = true;
        UseStamina(attack.m_reloadStaminaDrain * dt);
        if ((m_reloadTimer += dt) < attack.m_reloadTime * (1f - 0.5f * GetSkillFactor(weapon.m_shared.m_skillType))) return;
        m_weaponLoaded = true;
        m_reloading = false;
        m_reloadTimer = 0f;
    }

    public override bool IsWeaponLoaded() => m_weaponLoaded;
    public override void ResetLoadedWeapon() => m_weaponLoaded = false;

    /// <summary>Eats a food unless three are eaten already or the same one still is; its values add to the maxima.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.SharedData food = item.m_shared;
        if (food.m_itemType != ItemDrop.ItemData.ItemType.Consumable || m_foods.Count >= m_maxFoods || m_foods.Exists(eaten => eaten.m_item.m_shared == food))
        {
            Message(MessageHud.MessageType.Center, "You can't eat " + food.m_name + " now");
            return false;
        }
        m_foods.Add(new Food { m_name = item.m_dropPrefab?.name, m_item = item, m_time = food.m_foodBurnTime, m_health = food.m_food, m_stamina = food.m_foodStamina, m_eitr = food.m_foodEitr });
        Message(MessageHud.MessageType.TopLeft, "Ate " + food.m_name);
        return true;
    }

    /// <summary>Counts the foods down and every 10 s heals the sum of their regen, times the status effects' health regen.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFood(float dt, bool forceUpdate)
    {
        foreach (Food food in m_foods) food.m_time -= dt;
        m_foods.RemoveAll(food => food.m_time <= 0f);
        m_foodRegenTimer += dt;
        if (m_foodRegenTimer < 10f && !forceUpdate) return;
        m_foodRegenTimer = 0f;
        float regen = 0f;
        foreach (Food food in m_foods) regen += food.m_item.m_shared.m_foodRegen;
        if (regen <= 0f) return;
        float regenMultiplier = 1f;
        m_seman.ModifyHealthRegen(ref regenMultiplier);
        Heal(regen * regenMultiplier);
    }

    private float FoodSum(System.Func<Food, float> value)
    {
        float sum = 0f;
        foreach (Food food in m_foods) sum += value(food);
        return sum;
    }

    public override float GetMaxHealth() => m_baseHP + FoodSum(food => food.m_health);
    public float GetMaxStamina() => m_baseStamina + FoodSum(food => food.m_stamina);
    public float GetMaxEitr() => m_baseEitr + FoodSum(food => food.m_eitr);

    public float GetStamina() => m_stamina;
    public float GetEitr() => m_eitr;
    public override bool HaveStamina(float amount = 0f) => m_stamina >= amount;
    public override bool HaveEitr(float amount = 0f) => m_eitr >= amount;
    public void AddStamina(float v) => m_stamina = Mathf.Min(m_stamina + v, GetMaxStamina());
    public void AddEitr(float v) => m_eitr = Mathf.Min(m_eitr + v, GetMaxEitr());

    /// <summary>Uses stamina and holds its regen off for m_staminaRegenDelay.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UseStamina(float v)
    {
        if (v <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = m_staminaRegenDelay;
        m_nview.GetZDO().Set(ZDOVars.s_stamina, m_stamina);
    }

    public override void UseEitr(float v)
    {
        if (v <= 0f) return;
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    public Skills GetSkills() => m_skills;
    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    public override void Message(MessageHud.MessageType type, string msg)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    /// <summary>Death costs skills and the foods eaten; the player comes back at once with full bars.</summary>
    public override void OnDeath()
    {
        base.OnDeath();
        m_skills.OnDeath();
        m_foods.Clear();
        m_adrenaline = 0f;
        m_health = GetMaxHealth();
        m_stamina = GetMaxStamina();
        m_eitr = GetMaxEitr();
    }

    public override bool IsEncumbered() => m_inventory.GetTotalWeight() > m_maxCarryWeight;
    public bool InIntro() => m_intro;
    public bool IsTeleporting() => m_teleporting;
    public long GetPlayerID() => GetZDOID().m_id;
    public string GetPlayerName() => m_name;
    public Inventory GetInventory() => m_inventory;
}
