// Stand-in for the game's SEMan: a character's status effects, which multiply its regeneration.
using System.Collections.Generic;

public partial class SEMan
{
    public Character m_character;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    public StatusEffect AddStatusEffect(StatusEffect effect)
    {
        // The game keeps an effect that is already on and adds a clone; this stub puts the given
        // object in its place.
        RemoveStatusEffect(effect.m_name);
        m_statusEffects.Add(effect);
        return effect;
    }

    public bool RemoveStatusEffect(string name) => m_statusEffects.RemoveAll(effect => effect.m_name == name) > 0;

    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.m_time += dt;
        m_statusEffects.RemoveAll(effect => effect.IsDone());
    }

    public void ModifyHealthRegen(ref float regenMultiplier) { foreach (StatusEffect effect in m_statusEffects) regenMultiplier *= effect.m_healthRegenMultiplier; }
    public void ModifyStaminaRegen(ref float staminaMultiplier) { foreach (StatusEffect effect in m_statusEffects) staminaMultiplier *= effect.m_staminaRegenMultiplier; }
    public void ModifyEitrRegen(ref float eitrMultiplier) { foreach (StatusEffect effect in m_statusEffects) eitrMultiplier *= effect.m_eitrRegenMultiplier; }
}
