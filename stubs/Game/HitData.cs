// Stand-in for the game's HitData: one hit's damage per type, where it struck, who dealt it, and the
// per-type damage modifiers (resistances) that scale it.
using UnityEngine;

public partial class HitData
{
    /// <summary>
    /// Damage is kept per type, scaled by one factor per type for resistance and cut in proportion
    /// when blocked. This stub's modifiers have no Ignore value, and its modifiers and damage have
    /// no chop or pickaxe type, though the game has all three.
    /// </summary>
    public enum DamageModifier { Normal, Resistant, Weak, Immune, VeryResistant, VeryWeak }

    public class DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public static float Factor(DamageModifier modifier) => modifier switch
        {
            DamageModifier.Resistant => 0.5f,
            DamageModifier.VeryResistant => 0.25f,
            DamageModifier.Weak => 1.5f,
            DamageModifier.VeryWeak => 2f,
            DamageModifier.Immune => 0f,
            _ => 1f,
        };
    }

    /// <summary>Damage per type; m_damage is true damage, which nothing resists.</summary>
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageTypes Clone() => this;
        public float GetTotalPhysicalDamage() => m_blunt + m_slash + m_pierce;
        public float GetTotalElementalDamage() => m_fire + m_frost + m_lightning;
        public float GetTotalBlockableDamage() => GetTotalPhysicalDamage() + GetTotalElementalDamage() + m_poison + m_spirit;
        public float GetTotalDamage() => m_damage + GetTotalBlockableDamage();

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            ModifyBlockable(multiplier);
        }

        public void ModifyBlockable(float multiplier)
        {
            m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier;
            m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier;
            m_poison *= multiplier; m_spirit *= multiplier;
        }

        public void Add(DamageTypes other, float times = 1f)
        {
            m_damage += other.m_damage * times; m_blunt += other.m_blunt * times; m_slash += other.m_slash * times;
            m_pierce += other.m_pierce * times;
            m_fire += other.m_fire * times; m_frost += other.m_frost * times; m_lightning += other.m_lightning * times;
            m_poison += other.m_poison * times; m_spirit += other.m_spirit * times;
        }

        public void ApplyResistance(DamageModifiers modifiers)
        {
            m_blunt *= DamageModifiers.Factor(modifiers.m_blunt);
            m_slash *= DamageModifiers.Factor(modifiers.m_slash);
            m_pierce *= DamageModifiers.Factor(modifiers.m_pierce);
            m_fire *= DamageModifiers.Factor(modifiers.m_fire);
            m_frost *= DamageModifiers.Factor(modifiers.m_frost);
            m_lightning *= DamageModifiers.Factor(modifiers.m_lightning);
            m_poison *= DamageModifiers.Factor(modifiers.m_poison);
            m_spirit *= DamageModifiers.Factor(modifiers.m_spirit);
        }

        /// <summary>Sets one type by its name (blunt, slash, pierce, fire, frost, lightning, poison, spirit; anything else is true damage).</summary>
        public void Set(string type, float value)
        {
            switch (type)
            {
                case "blunt": m_blunt = value; break;
                case "slash": m_slash = value; break;
                case "pierce": m_pierce = value; break;
                case "fire": m_fire = value; break;
                case "frost": m_frost = value; break;
                case "lightning": m_lightning = value; break;
                case "poison": m_poison = value; break;
                case "spirit": m_spirit = value; break;
                default: m_damage = value; break;
            }
        }
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public float m_backstabBonus = 1f;
    public short m_weakSpot = -1;
    public bool m_blockable = true;
    public bool m_dodgeable = true;
    public bool m_ranged;
    public Skills.SkillType m_skill;
    public float m_skillRaiseAmount = 1f;
    private Character m_attacker;

    public Character GetAttacker() => m_attacker;
    public void SetAttacker(Character attacker) => m_attacker = attacker;
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public float GetTotalBlockableDamage() => m_damage.GetTotalBlockableDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);

    /// <summary>Takes the blocked amount off the blockable types, in proportion.</summary>
    public void BlockDamage(float blocked)
    {
        float blockable = GetTotalBlockableDamage();
        if (blockable > 0f) m_damage.ModifyBlockable(Mathf.Max(0f, blockable - blocked) / blockable);
    }
}
