// Stand-in for the game's VisEquipment: the items a character shows, attached to its attach points
// (the hands, and on the back by kind of item: melee, two-handed, shield, tool, bow).
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class VisEquipment : MonoBehaviour
{
    public bool m_isPlayer;
    public Transform m_rightHand, m_leftHand;
    public Transform m_backMelee, m_backTwohandedMelee, m_backShield, m_backTool, m_backBow;

    public string m_rightItem = "", m_leftItem = "", m_rightBackItem = "", m_leftBackItem = "";
    public int m_leftBackItemVariant;
    public GameObject m_rightItemInstance, m_leftItemInstance, m_rightBackItemInstance, m_leftBackItemInstance;
    private int m_currentLeftBackItemHash, m_currentRightBackItemHash;

    /// <summary>
    /// Awake builds its own attach points at fixed offsets. In the game's VisEquipment these
    /// transforms are assigned on the character's prefab.
    /// </summary>
    private void Awake()
    {
        m_rightHand = Joint(transform, "RightHand", Vector3.zero);
        m_leftHand = Joint(transform, "LeftHand", Vector3.zero);
        Transform spine = Joint(transform, "Spine", new Vector3(0f, 1.2f, 0f));
        m_backMelee = Joint(spine, "BackOneHanded_attach", new Vector3(0.2f, 0.1f, -0.15f));
        m_backTwohandedMelee = Joint(spine, "BackTwohanded_attach", new Vector3(0f, 0.2f, -0.2f));
        m_backShield = Joint(spine, "BackShield_attach", new Vector3(0f, 0f, -0.25f));
        m_backTool = Joint(spine, "BackTool_attach", new Vector3(-0.2f, -0.3f, -0.1f));
        m_backBow = Joint(spine, "BackBow_attach", new Vector3(0f, 0.1f, -0.2f));
    }

    private static Transform Joint(Transform parent, string name, Vector3 localPosition)
    {
        Transform joint = new GameObject(name).transform;
        joint.SetParent(parent, false);
        joint.localPosition = localPosition;
        return joint;
    }

    public void SetRightItem(string name) => m_rightItem = name;
    public void SetLeftItem(string name) => m_leftItem = name;
    public void SetRightBackItem(string name) => m_rightBackItem = name;
    public void SetLeftBackItem(string name, int variant) { m_leftBackItem = name; m_leftBackItemVariant = variant; }

    /// <summary>Attaches what changed: the hand items, then the back items.</summary>
    public void UpdateEquipmentVisuals()
    {
        if ((m_rightItemInstance?.name ?? "") != m_rightItem) m_rightItemInstance = Replace(m_rightItemInstance, m_rightItem, m_rightHand);
        if ((m_leftItemInstance?.name ?? "") != m_leftItem) m_leftItemInstance = Replace(m_leftItemInstance, m_leftItem, m_leftHand);
        SetBackEquipped(Hash(m_leftBackItem), Hash(m_rightBackItem), m_leftBackItemVariant);
    }

    private GameObject Replace(GameObject old, string item, Transform joint)
    {
        if (old != null) Detach(old);
        return item.Length > 0 ? AttachItem(item.GetStableHashCode(), 0, joint) : null;
    }

    private static int Hash(string name) => name.Length > 0 ? name.GetStableHashCode() : 0;

    private static void Detach(GameObject instance)
    {
        instance.transform.parent = null;
        Destroy(instance);
    }

    /// <summary>Rebuilds the back items when they changed; true when it did.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool SetBackEquipped(int leftItem, int rightItem, int leftVariant)
    {
        if (m_currentLeftBackItemHash == leftItem && m_currentRightBackItemHash == rightItem) return false;
        if (m_leftBackItemInstance != null) Detach(m_leftBackItemInstance);
        if (m_rightBackItemInstance != null) Detach(m_rightBackItemInstance);
        m_leftBackItemInstance = leftItem != 0 ? AttachBackItem(leftItem, leftVariant, false, 1) : null;
        m_rightBackItemInstance = rightItem != 0 ? AttachBackItem(rightItem, 0, true, 1) : null;
        m_currentLeftBackItemHash = leftItem;
        m_currentRightBackItemHash = rightItem;
        return true;
    }

    /// <summary>Hangs an item on the back point for its kind.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AttachBackItem(int hash, int variant, bool rightHand, int quality)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(hash);
        if (prefab == null) return null;
        Transform joint = prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType switch
        {
            ItemDrop.ItemData.ItemType.Shield => m_backShield,
            ItemDrop.ItemData.ItemType.TwoHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft => m_backTwohandedMelee,
            ItemDrop.ItemData.ItemType.Bow => m_backBow,
            ItemDrop.ItemData.ItemType.Tool or ItemDrop.ItemData.ItemType.Torch => m_backTool,
            _ => m_backMelee,
        };
        return AttachItem(hash, variant, joint, true, true, quality);
    }

    public GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects = true, bool backAttach = false, int quality = 1)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(itemHash);
        if (prefab == null || joint == null) return null;
        // This makes only an empty GameObject named after the prefab and ignores variant, equip
        // effects, back attach and quality. The game's VisEquipment instantiates the prefab's
        // attach model on the joint.
        GameObject instance = new GameObject(prefab.name);
        instance.transform.SetParent(joint, false);
        return instance;
    }
}
