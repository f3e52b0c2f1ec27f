using ActiveCombat.Core;
using ActiveCombat.Movesets;
using BepInEx;
using ItemDataType = ItemDrop.ItemData.ItemType;
using AnimationState = ItemDrop.ItemData.AnimationState;

namespace ActiveCombat.DualWield;

/// Equipping a second weapon of a pairable class in the off hand of a dual-wield pair.
internal static class OffHand
{
    /// <summary>
    /// Shown as this feature's name wherever the feature is reported or gated.
    /// </summary>
    public const string Feature = "Dual wield";
    private const string MarkKey = "activecombat_offhand";

    /// Whether <paramref name="item"/> may go into the off hand at all.
    public static bool IsEligible(ItemDrop.ItemData item)
    {
        // A null slot yields false, so callers may pass empty hands directly. Only one-handed
        // weapons that have a dual-wield class qualify.
        return item != null && item.m_shared.m_itemType == ItemDataType.OneHandedWeapon &&
               WeaponClasses.DualWieldAs(item) != null;
    }

    /// Whether <paramref name="item"/> was put in the off hand on purpose (via the modifier-toggle).
    /// The flag lives in the item's own data; it is dropped as soon as the item is toggled without
    /// the modifier.
    public static bool IsMarked(ItemDrop.ItemData item) => item?.m_customData != null && item.m_customData.ContainsKey(MarkKey);

    private static bool Enabled => CombatConfig.DualWield.Value;

    private static bool ModifierHeld()
    {
        // Any setting other than Shift or Ctrl falls back to Alt.
        return CombatConfig.OffHandModifier.Value switch
        {
            OffHandModifier.Shift => UnityInput.Current.GetKey(UnityEngine.KeyCode.LeftShift) ||
                                     UnityInput.Current.GetKey(UnityEngine.KeyCode.RightShift),
            OffHandModifier.Ctrl => UnityInput.Current.GetKey(UnityEngine.KeyCode.LeftControl) ||
                                    UnityInput.Current.GetKey(UnityEngine.KeyCode.RightControl),
            _ => UnityInput.Current.GetKey(UnityEngine.KeyCode.LeftAlt) ||
                 UnityInput.Current.GetKey(UnityEngine.KeyCode.RightAlt)
        };
    }

    /// Whether the humanoid is actually fighting with two weapons of pairable classes.
    public static bool IsDualWielding(Humanoid humanoid)
    {
        // Both hands must hold eligible weapons and the humanoid must be a player. Turning the
        // option off ends dual wielding even while marked items stay equipped.
        return Enabled && humanoid is Player && IsEligible(humanoid.m_rightItem) && IsEligible(humanoid.m_leftItem);
    }

    /// The weapon pose while dual wielding: the knives' pose when either hand holds knives, the dual
    /// axes' pose otherwise.
    public static AnimationState Pose(Humanoid humanoid)
    {
        // Knives win as soon as either hand holds them. An axe plus a knife takes the knives'
        // pose.
        return WeaponClasses.DualWieldAs(humanoid.m_rightItem) == WeaponClass.Knives ||
               WeaponClasses.DualWieldAs(humanoid.m_leftItem) == WeaponClass.Knives
            ? AnimationState.Knives
            : AnimationState.DualAxes;
    }

    /// A weapon toggled while the modifier is held and a weapon is already in the main hand goes into
    /// the off hand instead; a modifier-less toggle brings it back to the main hand. Decided before
    /// the game tries to equip it.
    public static void BeforeToggle(Player player, ItemDrop.ItemData item)
    {
        // Only an item about to be equipped is decided here. Toggling an equipped item off leaves
        // its mark as it is.
        if (!IsEligible(item) || player.IsItemEquiped(item))
        {
            return;
        }

        var main = player.m_rightItem;
        // The mark is set only when the main hand already holds a different eligible weapon.
        // Otherwise it is cleared, so the toggle lands in the main hand.
        if (Enabled && ModifierHeld() && IsEligible(main) && !ReferenceEquals(main, item))
        {
            item.m_customData[MarkKey] = "1";
        }
        else
        {
            item.m_customData.Remove(MarkKey);
        }
    }

    /// Puts the marked weapon in the off hand instead of the game's plain toggle. Returns false when
    /// the game should handle the equip as usual.
    public static bool TryEquipLeft(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects,
        out bool result)
    {
        result = false;
        // Returning false hands the equip back to the game's own toggle.
        if (!Enabled || humanoid is not Player || !IsMarked(item) || !IsEligible(item))
        {
            return false;
        }

        var main = humanoid.m_rightItem;
        if (ReferenceEquals(main, item))
        {
            return false; // The item is in the main hand itself; the game's plain toggle puts it back.
        }

        // An empty main hand still allows the off-hand equip. The mark is dropped only when the
        // main hand holds something that cannot pair.
        if (main != null && !IsEligible(main))
        {
            item.m_customData.Remove(MarkKey); // Nothing pairable to dual-wield with.
            return false;
        }

        // Under these conditions the equip is refused. Returning true with result false keeps the
        // game's toggle from putting the item in the main hand instead.
        if (humanoid.IsItemEquiped(item) || !humanoid.m_inventory.ContainsItem(item) || humanoid.InAttack() ||
            humanoid.InDodge() ||
            (!humanoid.IsDead() && humanoid.IsSwimming() && !humanoid.IsOnGround()) ||
            (item.m_shared.m_useDurability && item.m_durability <= 0f))
        {
            return true; // Deliberately nothing; the mark stays for the next try.
        }

        // Whatever held the off hand is unequipped before the slot is assigned directly.
        humanoid.UnequipItem(humanoid.m_leftItem, triggerEquipEffects);
        humanoid.m_leftItem = item;
        var vis = humanoid.m_visEquipment;
        // The effect plays only for a player's visuals, and only while FejdStartup has no
        // instance.
        if (vis != null && vis.m_isPlayer && FejdStartup.instance == null)
        {
            item.m_shared.m_equipEffect.Create(vis.m_leftHand.position, vis.m_leftHand.rotation, null, 1f, -1,
                humanoid.GetZDOID());
        }

        // The remembered hidden hand items are dropped because the hands now hold a fresh pairing.
        humanoid.m_hiddenRightItem = null;
        humanoid.m_hiddenLeftItem = null;
        item.m_equipped = true;
        // Runs after the slot and the equipped flag are set, so the rebuilt equipment sees the new
        // off-hand weapon.
        humanoid.SetupEquipment();
        if (triggerEquipEffects)
        {
            humanoid.TriggerEquipEffect(item);
        }

        result = true;
        return true;
    }

    /// A weapon equipped into the main hand while its partner still sits in the off hand temporarily
    /// sets the partner aside, so the main hand's pairing is left alone. Returns what was set aside
    /// (for <see cref="AfterEquip"/>), or null.
    public static ItemDrop.ItemData SetAsideOffHand(Humanoid humanoid, ItemDrop.ItemData item)
    {
        var left = humanoid.m_leftItem;
        // Only an unmarked eligible weapon entering the main hand, while a marked eligible weapon
        // sits in the off hand, sets the partner aside.
        if (!Enabled || humanoid is not Player || !IsEligible(item) || IsMarked(item) || !IsMarked(left) ||
            !IsEligible(left))
        {
            return null;
        }

        // The slot is emptied, but the item keeps its equipped flag. AfterEquip either puts it
        // back or clears that flag.
        humanoid.m_leftItem = null;
        return left;
    }

    /// After a main-hand equip: if the pairing then stands, the set-aside weapon goes back into the off
    /// hand; otherwise it stays unequipped.
    public static void AfterEquip(Humanoid humanoid, ItemDrop.ItemData setAside)
    {
        // Something else now fills the off hand. The set-aside weapon stays out and loses its
        // equipped flag, unless it is that very item.
        if (setAside == null || humanoid.m_leftItem != null)
        {
            if (setAside != null && !ReferenceEquals(humanoid.m_leftItem, setAside))
            {
                setAside.m_equipped = false;
            }

            return;
        }

        var main = humanoid.m_rightItem;
        // An empty or eligible main hand keeps the pairing. The weapon returns unless it became
        // the main-hand weapon itself or left the inventory.
        if (main == null || IsEligible(main))
        {
            if (!ReferenceEquals(main, setAside) && humanoid.m_inventory.ContainsItem(setAside))
            {
                humanoid.m_leftItem = setAside;
            }
            else
            {
                setAside.m_equipped = false;
            }
        }
        else
        {
            setAside.m_equipped = false;
        }

        humanoid.SetupEquipment();
    }
}

/// Sheathes the off-hand weapon on a slot mirrored to the other hip.
internal static class OffHandSheath
{
    private const string LeftBackSlot = "activecombat_BackOneHandedLeft_attach";

    /// Run after the back items are rebuilt: when the left back item hangs on the mirrored slot, the
    /// right back item is turned half around the forward axis.
    public static void AfterBackRebuilt(VisEquipment vis)
    {
        var left = vis.m_leftBackItemInstance;
        var right = vis.m_rightBackItemInstance;
        // Only acts when the off-hand item hangs on the mirrored slot. Knives use the tool slot,
        // so they are left untouched.
        if (left == null || right == null || left.transform.parent == null ||
            left.transform.parent.name != LeftBackSlot)
        {
            return;
        }

        // A half turn about local forward negates x and y. A position of (0.1, 0.2, 0.3) becomes
        // (-0.1, -0.2, 0.3).
        var turn = UnityEngine.Quaternion.AngleAxis(180f, UnityEngine.Vector3.forward);
        var transform = right.transform;
        transform.localPosition = turn * transform.localPosition;
        transform.localRotation = turn * transform.localRotation;
    }

    /// The sheath point for the item: the tool slot for knives, the mirrored melee slot otherwise.
    public static UnityEngine.Transform Joint(VisEquipment vis, ItemDrop.ItemData item)
    {
        return WeaponClasses.DualWieldAs(item) == WeaponClass.Knives ? vis.m_backTool : LeftBack(vis);
    }

    private static UnityEngine.Transform LeftBack(VisEquipment vis)
    {
        var melee = vis.m_backMelee;
        // Without a melee back slot or its parent there is no sheath point, and null is returned.
        if (melee == null || melee.parent == null)
        {
            return null;
        }

        // The mirrored slot is created once under the parent and found by name afterwards.
        var existing = melee.parent.Find(LeftBackSlot);
        if (existing != null)
        {
            return existing;
        }

        var copy = new UnityEngine.GameObject(LeftBackSlot).transform;
        copy.SetParent(melee.parent, false);
        var position = melee.localPosition;
        var rotation = melee.localRotation;
        // Mirrors across the parent's YZ plane. x is negated for the position, and y and z for the
        // rotation. (0.2, 1.1, -0.15) becomes (-0.2, 1.1, -0.15).
        copy.localPosition = new UnityEngine.Vector3(-position.x, position.y, position.z);
        copy.localRotation = new UnityEngine.Quaternion(rotation.x, -rotation.y, -rotation.z, rotation.w);
        copy.localScale = melee.localScale;
        return copy;
    }

}
