// Stand-in for the game's SEMan, the Rested effect it knows: +100% stamina and eitr regen.
public partial class SEMan
{
    public const string Rested = "Rested";

    public static StatusEffect NewRested() => new StatusEffect { m_name = Rested, m_staminaRegenMultiplier = 2f, m_eitrRegenMultiplier = 2f };
}
