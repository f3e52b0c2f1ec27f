// Stand-in for the game's StatusEffect: a named effect on a character for a while, with its regen multipliers.
public partial class StatusEffect
{
    public string m_name = "";
    public float m_ttl;
    public float m_time;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;

    public bool IsDone() => m_ttl > 0f && m_time >= m_ttl;
}
