// Stand-in for the game's Player, its gear's eitr regen: each equipped item's modifier added up.
public partial class Player
{
    public float GetEquipmentEitrRegenModifier()
    {
        float modifier = 0f;
        foreach (ItemDrop.ItemData item in EquippedItems)
            if (item != null) modifier += item.m_shared.m_eitrRegenModifier;
        return modifier;
    }
}
