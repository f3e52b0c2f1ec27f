// Stand-in for the game's Humanoid: a character with an inventory, equipment slots (hand items by
// type, armour, a trinket), visible equipment, blocking, and attacks with the weapon in hand.
using System.Runtime.CompilerServices;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

public partial class Humanoid : Character
{
    /// <summary>
    /// Hand items decide what attacks and blocks. StartAttack clones the current weapon's attack,
    /// and UpdateAttack advances that clone on every fixed step until it is done. BlockAttack uses
    /// the left item or else the weapon and times a perfect block from the moment blocking was
    /// raised. Equipping clears the other hand when a two-handed item is involved, writes the slot
    /// by ref and then refreshes the visible items and the pose. For example, a perfect block with
    /// the 30-power buckler at skill factor 0 absorbs 30 × 2 = 60.
    /// </summary>
    public Inventory m_inventory = new Inventory();
    public VisEquipment m_visEquipment;
    public ItemDrop m_unarmedWeapon;
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem;
    public ItemDrop.ItemData m_hiddenRightItem, m_hiddenLeftItem;
    public ItemDrop.ItemData.AnimationState m_animationState;

    public Attack m_currentAttack;
    public Attack m_previousAttack;
    public float m_timeSinceLastAttack = 999f;

    public bool m_blocking;
    public float m_blockTimer = 999f;
    public float m_blockStaminaDrain = 10f;
    public const float PerfectBlockTime = 0.25f;

    protected ItemDrop.ItemData[] EquippedItems => new[]
        { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem };

    protected override void AwakeParts()
    {
        m_visEquipment = gameObject.AddComponent<VisEquipment>();
        m_unarmedWeapon = Content.Item("PlayerUnarmed").GetComponent<ItemDrop>();
    }

    protected override void CustomFixedUpdate(float dt)
    {
        base.CustomFixedUpdate(dt);
        UpdateAttack(dt);
        m_blockTimer += dt;
    }

    protected void UpdateAttack(float dt)
    {
        m_timeSinceLastAttack += dt;
        if (m_currentAttack == null) return;
        m_currentAttack.Update(dt);
        if (!m_currentAttack.IsDone()) return;
        m_previousAttack = m_currentAttack;
        m_currentAttack = null;
        m_timeSinceLastAttack = 0f;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemType.Torch) return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    /// <summary>
    /// Here the left item counts only if it has block power, whereas the game returns any left-hand
    /// item before falling back to the weapon.
    /// </summary>
    public ItemDrop.ItemData GetCurrentBlocker() =>
        m_leftItem != null && m_leftItem.m_shared.m_blockPower > 0f ? m_leftItem : GetCurrentWeapon();

    /// <summary>Refused while dodging, already attacking, sheathing or out of breath; otherwise a clone of the weapon's attack starts.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InDodge() || InAttack() || IsDead() || (m_currentAttack != null && !m_currentAttack.IsDone()) || InSheathe()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null) return false;
        Attack attack = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (attack == null || attack.m_attackAnimation.Length == 0) return false;
        Attack clone = attack.Clone();
        if (!clone.Start(this, weapon, m_previousAttack, m_timeSinceLastAttack)) return false;
        m_currentAttack = clone;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        if (m_currentAttack != null) m_currentAttack.OnAttackTrigger();
    }

    public virtual bool IsWeaponLoaded() => true;
    public virtual void ResetLoadedWeapon() { }

    public void SetBlocking(bool blocking)
    {
        if (blocking && !m_blocking) m_blockTimer = 0f;
        m_blocking = blocking;
    }

    public override bool IsBlocking() => m_blocking && !InAttack() && GetCurrentBlocker() != null;

    /// <summary>A block takes up to the block power off a hit from the front; raised within 0.25 s it is perfect and the attacker staggers.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        if (!hit.m_blockable || !IsBlocking() || Vector3.Dot(hit.m_dir, transform.forward) > 0f) return false;
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        bool perfect = m_blockTimer < PerfectBlockTime;
        float power = blocker.GetBlockPower(GetSkillFactor(Skills.SkillType.Blocking)) * (perfect ? blocker.m_shared.m_timedBlockBonus : 1f);
        hit.BlockDamage(power);
        UseStamina(m_blockStaminaDrain);
        RaiseSkill(Skills.SkillType.Blocking, perfect ? 2f : 1f);
        if (perfect && attacker != null) attacker.Stagger(-hit.m_dir);
        return true;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && System.Array.IndexOf(EquippedItems, item) >= 0;

    /// <summary>Puts the item where its type goes: a one-handed weapon or tool right, a shield or torch left, a bow or two-handed weapon in both hands, armour and trinket in their slots.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.IsEquipable() || IsItemEquiped(item)) return false;
        ItemType type = item.m_shared.m_itemType;
        bool right = type is ItemType.OneHandedWeapon or ItemType.Tool or ItemType.TwoHandedWeapon;
        if (right || type is ItemType.Shield or ItemType.Torch or ItemType.Bow or ItemType.TwoHandedWeaponLeft)
        {
            bool both = IsTwoHanded(item);
            if (right || both || IsTwoHanded(m_rightItem)) UnequipItem(m_rightItem, triggerEquipEffects);
            if (!right || both || IsTwoHanded(m_leftItem)) UnequipItem(m_leftItem, triggerEquipEffects);
            m_hiddenRightItem = m_hiddenLeftItem = null;
        }
        ref ItemDrop.ItemData slot = ref Slot(type);
        UnequipItem(slot, triggerEquipEffects);
        slot = item;
        item.m_equipped = true;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
        return true;
    }

    private ref ItemDrop.ItemData Slot(ItemType type)
    {
        switch (type)
        {
            case ItemType.OneHandedWeapon: case ItemType.Tool: case ItemType.TwoHandedWeapon: return ref m_rightItem;
            case ItemType.Chest: return ref m_chestItem;
            case ItemType.Legs: return ref m_legItem;
            case ItemType.Helmet: return ref m_helmetItem;
            case ItemType.Shoulder: return ref m_shoulderItem;
            case ItemType.Utility: return ref m_utilityItem;
            case ItemType.Trinket: return ref m_trinketItem;
            default: return ref m_leftItem;
        }
    }

    private static bool IsTwoHanded(ItemDrop.ItemData item) => item != null
        && item.m_shared.m_itemType is ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft or ItemType.Bow;

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !IsItemEquiped(item)) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (Slot(item.m_shared.m_itemType) == item) Slot(item.m_shared.m_itemType) = null;
        item.m_equipped = false;
        SetupEquipment();
    }

    public void TriggerEquipEffect(ItemDrop.ItemData item) =>
        item.m_shared.m_equipEffect.Create(transform.position + Vector3.up, transform.rotation, null, 1f, -1, GetZDOID());

    /// <summary>Puts the hand items away on the back, or back into the hands.</summary>
    public void HideHandItems()
    {
        if (m_rightItem == null && m_leftItem == null) return;
        StartSheathe();
        ItemDrop.ItemData right = m_rightItem, left = m_leftItem;
        UnequipItem(right, false);
        UnequipItem(left, false);
        m_hiddenRightItem = right;
        m_hiddenLeftItem = left;
        SetupEquipment();
    }

    public void ShowHandItems()
    {
        ItemDrop.ItemData right = m_hiddenRightItem, left = m_hiddenLeftItem;
        m_hiddenRightItem = m_hiddenLeftItem = null;
        if (left != null || right != null) StartSheathe();
        if (left != null) EquipItem(left, false);
        if (right != null) EquipItem(right, false);
    }

    public void SetupEquipment()
    {
        if (m_visEquipment != null) SetupVisEquipment(m_visEquipment);
        SetupAnimationState();
    }

    public void SetupVisEquipment(VisEquipment visEq)
    {
        visEq.SetRightItem(m_rightItem?.m_dropPrefab?.name ?? "");
        visEq.SetLeftItem(m_leftItem?.m_dropPrefab?.name ?? "");
        visEq.SetRightBackItem(m_hiddenRightItem?.m_dropPrefab?.name ?? "");
        visEq.SetLeftBackItem(m_hiddenLeftItem?.m_dropPrefab?.name ?? "", m_hiddenLeftItem?.m_variant ?? 0);
        visEq.UpdateEquipmentVisuals();
    }

    /// <summary>The pose of the weapon in hand (the left hand's when the right is empty), unarmed without one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupAnimationState()
    {
        ItemDrop.ItemData item = m_rightItem ?? m_leftItem;
        SetAnimationState(item != null ? item.m_shared.m_animationState : ItemDrop.ItemData.AnimationState.Unarmed);
    }

    public void SetAnimationState(ItemDrop.ItemData.AnimationState state) => m_animationState = state;

    public override float GetEquipmentMovementModifier() => EquippedSum(shared => shared.m_movementModifier);

    /// <summary>A value of the equipped items' shared data, added up.</summary>
    protected float EquippedSum(System.Func<ItemDrop.ItemData.SharedData, float> value)
    {
        float sum = 0f;
        foreach (ItemDrop.ItemData item in EquippedItems)
            if (item != null) sum += value(item.m_shared);
        return sum;
    }
}
