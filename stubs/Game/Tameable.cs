// Stand-in for the game's Tameable: a tame creature, and the skill of its owner it levels when it fights.
using UnityEngine;

public partial class Tameable : MonoBehaviour
{
    public Skills.SkillType m_levelUpOwnerSkill = Skills.SkillType.None;
}
