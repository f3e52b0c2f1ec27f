// Stand-in for the game's ObjectDB: the item prefabs, each with its ItemDrop. Filling it fires
// Jotunn's item-registered events.
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;

    /// <summary>Fills the item list; at the main menu the Fejd event fires, in a world the other.</summary>
    public void UpdateRegisters(List<GameObject> items, bool inWorld)
    {
        m_items = items;
        if (inWorld) Jotunn.Managers.ItemManager.InvokeItemsRegistered();
        else Jotunn.Managers.ItemManager.InvokeItemsRegisteredFejd();
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.Find(item => item.name.GetStableHashCode() == hash);
}
