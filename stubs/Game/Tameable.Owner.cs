// Stand-in for the game's Tameable, its owner's part: a tame's skill raise goes to the skill it levels
// of the player it follows.
using UnityEngine;

public partial class Tameable
{
    public void RaiseOwnerSkill(Character tame, float value)
    {
        if (m_levelUpOwnerSkill != Skills.SkillType.None && tame.IsTamed() && tame.GetBaseAI() is MonsterAI ai
            && ai.GetFollowTarget()?.GetComponent<Player>() is Player owner)
            owner.RaiseSkill(m_levelUpOwnerSkill, value);
    }
}
