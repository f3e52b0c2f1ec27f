// Stand-in for the game's Skills: a player's skill of each type, gaining experience (m_increseStep ×
// the raise) and a level at each next-level requirement, and lowered on death.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic, Unarmed,
        Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Cooking, Dodge,
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public float m_increseStep = 1f;
    }

    public partial class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;

        public Skill(SkillDef info) { m_info = info; }

        /// <summary>0.5 × (next level)^1.5 + 0.5.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetNextLevelRequirement() => Mathf.Pow(Mathf.Floor(m_level + 1f), 1.5f) * 0.5f + 0.5f;

        /// <summary>Adds the experience; true when it made a level.</summary>
        public bool Raise(float factor)
        {
            if (m_level >= 100f) return false;
            m_accumulator += m_info.m_increseStep * factor;
            if (m_accumulator < GetNextLevelRequirement()) return false;
            m_level = Mathf.Min(m_level + 1f, 100f);
            m_accumulator = 0f;
            return true;
        }

    }

    public Player m_player;
    public float m_DeathLowerFactor = 0.25f;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    private void Awake()
    {
        m_player = GetComponent<Player>();
        foreach (SkillType type in Enum.GetValues(typeof(SkillType)))
            if (type != SkillType.None)
                m_skillData[type] = new Skill(new SkillDef { m_skill = type, m_increseStep = type == SkillType.Dodge ? 0.25f : 1f });
    }

    public Skill GetSkill(SkillType skillType) => m_skillData[skillType];

    public float GetSkillFactor(SkillType skillType) =>
        m_skillData.TryGetValue(skillType, out Skill skill) ? Mathf.Clamp01(skill.m_level / 100f) : 0f;

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill skill) || !skill.Raise(factor)) return;
        m_player.Message(MessageHud.MessageType.TopLeft, "Skill improved " + skillType + ": " + skill.m_level);
    }

    /// <summary>Each skill loses that share of its level and all its progress.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LowerAllSkills(float factor)
    {
        foreach (Skill skill in m_skillData.Values)
        {
            skill.m_level -= skill.m_level * factor;
            skill.m_accumulator = 0f;
        }
    }

    /// <summary>Death costs the world's penalty; in hardcore every skill starts over.</summary>
    public void OnDeath()
    {
        if (!Game.m_hardcore)
        {
            LowerAllSkills(m_DeathLowerFactor * Game.m_skillReductionRate);
            return;
        }
        foreach (Skill skill in m_skillData.Values) skill.m_level = skill.m_accumulator = 0f;
    }
}
