// Stand-in for the game's Player, its gear's eitr regen: each equipped item's modifier added up.
public partial class Player
{
    public float GetEquipmentEitrRegenModifier() => EquippedSum(shared => shared.m_eitrRegenModifier);
}
