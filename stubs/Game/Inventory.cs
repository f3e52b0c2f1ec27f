// Stand-in for the game's Inventory: a grid of slots (8 × 4) holding items; stackable items of the
// same prefab and quality fill a stack before taking a new slot.
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    public int m_width = 8, m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>A new item of that prefab; null when the prefab is unknown or no slot is free.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false)
    {
        GameObject prefab = ObjectDB.instance?.GetItemPrefab(name);
        if (prefab == null) return null;
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_quality = Mathf.Clamp(quality, 1, item.m_shared.m_maxQuality);
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_durability = item.m_shared.m_maxDurability;
        return AddItem(item) ? item : null;
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData stack = m_inventory.Find(other => other.m_dropPrefab == item.m_dropPrefab && other.m_quality == item.m_quality
            && other.m_stack + item.m_stack <= item.m_shared.m_maxStackSize);
        if (stack != null) stack.m_stack += item.m_stack;
        else if (m_inventory.Count < m_width * m_height) m_inventory.Add(item);
        else return false;
        return true;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
    public ItemDrop.ItemData GetItem(string prefab) => m_inventory.Find(item => item.m_dropPrefab?.name == prefab);
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int NrOfItems() => m_inventory.Count;

    public void RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack <= 0) m_inventory.Remove(item);
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.m_shared.m_weight * item.m_stack;
        return weight;
    }
}
