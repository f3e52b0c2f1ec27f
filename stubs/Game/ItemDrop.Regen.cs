// Stand-in for the game's ItemDrop, the eitr regen an item adds while equipped (0.5 is +50%).
public partial class ItemDrop
{
    public partial class ItemData
    {
        public partial class SharedData
        {
            public float m_eitrRegenModifier;
        }
    }
}
