using System.Collections.Generic;
using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Progression
{
    // The skills this mod's progression applies to: the vanilla combat and movement skills plus any added ones.

    internal static class CombatSkills
    {
        /// <summary>
        /// Only ever grows. Contains also accepts the vanilla list, so adding a vanilla skill
        /// changes nothing.
        /// </summary>
        private static readonly HashSet<Skills.SkillType> Added = new HashSet<Skills.SkillType>();

        public static void Add(Skills.SkillType skill)
        {
            Added.Add(skill);
        }

        public static bool Contains(Skills.SkillType skill)
        {
            return Added.Contains(skill) || IsVanillaCombat(skill);
        }

        private static bool IsVanillaCombat(Skills.SkillType skill)
        {
            switch (skill)
            {
                case Skills.SkillType.Swords:
                case Skills.SkillType.Knives:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.Spears:
                case Skills.SkillType.Blocking:
                case Skills.SkillType.Axes:
                case Skills.SkillType.Bows:
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:
                case Skills.SkillType.Unarmed:
                case Skills.SkillType.Crossbows:
                case Skills.SkillType.Jump:
                case Skills.SkillType.Sneak:
                case Skills.SkillType.Run:
                case Skills.SkillType.Swim:
                case Skills.SkillType.Dodge:
                    return true;
            }

            return false;
        }
    }

    // On death the progression skills lose part of the progress toward their next level; every other skill keeps vanilla's level loss.

    internal static class DeathPenalty
    {
        public const string Feature = "Death penalty";

        private const float HardestRate = 1.5f;

        public static void LowerAllSkills(Skills skills, float factor)
        {
            float progressLoss = ProgressLoss(skills, factor);

            foreach (KeyValuePair<Skills.SkillType, Skills.Skill> pair in skills.m_skillData)
            {
                Skills.Skill data = pair.Value;

                if (CombatSkills.Contains(pair.Key))
                {
                    // The loss is a share of the next level's requirement. Share 0.3, requirement
                    // 20: loss 6. An accumulator of 4 clamps to 0, so a progression skill never
                    // loses a level.
                    float loss = progressLoss * data.GetNextLevelRequirement();
                    data.m_accumulator = Mathf.Max(0f, data.m_accumulator - loss);
                }
                else
                {
                    // Other skills lose the factor's fraction of their level and all their
                    // progress.
                    data.m_level -= data.m_level * factor;
                    data.m_accumulator = 0f;
                }
            }
        }

        // Scaled by the given factor over the normal death factor, so a larger lowering takes more progress.

        private static float ProgressLoss(Skills skills, float factor)
        {
            // Guards the division below. A zero or negative death factor takes no progress.
            if (skills.m_DeathLowerFactor <= 0f) { return 0f; }

            float scale = factor / skills.m_DeathLowerFactor;
            // Loss 0.75 at the normal factor: 0.75 / 1.5 = 0.5 of the requirement. At twice the
            // normal factor, 1.0, which is the whole requirement.
            return Mathf.Clamp01(CombatConfig.DeathProgressLoss.Value * scale / HardestRate);
        }
    }

    // Dodging near an alerted enemy earns more dodge experience; perfect dodges are scaled separately.

    internal static class DodgeXp
    {
        public const string Feature = "Dodge experience";
        private const float VanillaDodgeRaise = 0.1f;
        private const float CombatRange = 15f;          // Distance at which an alerted creature counts as nearby

        public static void OnDodgeStarted(Player player)
        {
            // Away from alerted enemies the raise stays at vanilla's 0.1.
            float factor = NearAlertedEnemy(player) ? CombatConfig.DodgeCombatXp.Value : 1f;
            player.GetSkills().RaiseSkill(Skills.SkillType.Dodge, VanillaDodgeRaise * factor);
        }

        public static void RaisePerfect(Skills skills, Skills.SkillType skill, float value)
        {
            skills.RaiseSkill(skill, value * CombatConfig.PerfectDodgeXp.Value);
        }

        private static bool NearAlertedEnemy(Player player)
        {
            Vector3 origin = player.transform.position;

            foreach (Character character in Character.GetAllCharacters())
            {
                if (character == player || character.IsDead()) { continue; }

                Vector3 delta = character.transform.position - origin;
                // Compared squared to avoid a root: 15 m is 225.
                if (delta.sqrMagnitude > CombatRange * CombatRange) { continue; }

                BaseAI ai = character.GetBaseAI();
                // Creatures without a BaseAI never count.
                if (ai != null && ai.IsAlerted() && BaseAI.IsEnemy(player, character))
                {
                    return true;
                }
            }

            return false;
        }
    }

    // Requirement for the next level of a progression skill:
    //
    //   scale * floor(level + 1)^p + 0.5        p = LevelCurveExponent

    internal static class LevelCurve
    {
        public const string Feature = "Level curve";

        public static bool TryGetRequirement(Skills.Skill skill, out float requirement)
        {
            requirement = 0f;

            // False for a null skill or info and for skills outside CombatSkills; requirement is
            // then 0.
            if (skill?.m_info == null || !CombatSkills.Contains(skill.m_info.m_skill)) { return false; }

            // Level 9.7 gives next 10. With exponent 1.5 and scale 2: 10^1.5 * 2 + 0.5 ≈ 63.75.
            float next = Mathf.Floor(skill.m_level + 1f);
            requirement = Mathf.Pow(next, CombatConfig.LevelCurveExponent.Value) * CombatConfig.LevelCurveScale.Value + 0.5f;
            return true;
        }
    }

    // Each hit is recorded with a weight from the damage it landed and how tough the target is. The skill raise in the same frame
    // takes the recorded weights of that attacker and skill: the highest in full, the others at the extra target share.

    internal static class SkillXp
    {
        public const string Feature = "Damage-based experience";

        public static void OnHit(Character target, HitData hit)
        {
            Character attacker = hit.GetAttacker();
            // Self-inflicted damage earns nothing.
            if (attacker == null || attacker == target)     { return; }
            if (!EarnsForLocalPlayer(attacker))             { return; }

            // Damage counts no further than the health the target had left.

            float taken = Mathf.Min(Adrenaline.HitDamage.LandedDamage(target, hit), target.GetHealth());

            // Stamped with the frame so TakeWeight drops hits from any other frame.
            Pending.Add(new Hit
            {
                Attacker = attacker,
                Skill = hit.m_skill,
                Weight = DamageFactor(taken) * Toughness(target),
                Frame = Time.frameCount,
            });
        }

        public static void Raise(Character character, Skills.SkillType skill, float value)
        {
            // The weight is 1 when no hit of this attacker and skill was recorded this frame.
            character.RaiseSkill(skill, value * TakeWeight(character, skill));
        }

        // While the local player blocks, the block skill raise is weighted by the blocked damage and the attacker's toughness.

        private static bool _blocking;
        private static float _blockFactor = 1f;

        public static void BeginBlock(Character blocker, HitData hit, Character attacker)
        {
            // Only the local player's block is weighted. EndBlock must follow, or later block
            // raises keep this factor.
            _blocking    = blocker == Player.m_localPlayer;
            _blockFactor = _blocking ? DamageFactor(hit.GetTotalBlockableDamage()) * Toughness(attacker) : 1f;
        }

        public static void EndBlock()
        {
            _blocking    = false;
            _blockFactor = 1f;
        }

        public static void RaiseBlock(Character character, Skills.SkillType skill, float value)
        {
            character.RaiseSkill(skill, _blocking ? value * _blockFactor : value);
        }

        // The local player earns for their own hits and for those of a tame following them that levels an owner skill.

        private static bool EarnsForLocalPlayer(Character attacker)
        {
            Player player = Player.m_localPlayer;
            if (player == null) { return false; }
            if (attacker == player) { return true; }

            // A tame counts only while following the local player and only if its Tameable levels
            // an owner skill.
            if (attacker.IsTamed() && attacker.GetBaseAI() is MonsterAI ai && ai.GetFollowTarget() == player.gameObject)
            {
                Tameable tameable = attacker.GetComponent<Tameable>();
                return tameable != null && tameable.m_levelUpOwnerSkill != Skills.SkillType.None;
            }

            return false;
        }

        private static readonly List<Hit> Pending  = new List<Hit>();
        private static readonly List<float> Weights = new List<float>();

        private static float TakeWeight(Character character, Skills.SkillType skill)
        {
            int frame = Time.frameCount;
            Weights.Clear();

            // Iterates backwards so RemoveAt does not skip entries. Matching hits are consumed.
            // Same-frame hits for other attackers or skills stay for their own raise.
            for (int i = Pending.Count - 1; i >= 0; i--)
            {
                Hit hit = Pending[i];

                if (hit.Frame != frame) { Pending.RemoveAt(i); continue; }
                if (hit.Attacker != character || hit.Skill != skill) { continue; }

                Weights.Add(hit.Weight);
                Pending.RemoveAt(i);
            }

            // Players are weighted only on progression skills; anything else lands unweighted.

            bool shares = !(character is Player) || CombatSkills.Contains(skill);

            if (Weights.Count == 0 || !shares)
            {
                return 1f;
            }

            // Ascending, so the last weight is the highest. Weights 2, 1 and 0.5 with share 0.25:
            // 2 + 0.25 + 0.125 = 2.375.
            Weights.Sort();

            float share       = CombatConfig.XpExtraTargetShare.Value;
            float weight      = Weights[Weights.Count - 1];
            for (int i = 0; i < Weights.Count - 1; i++) { weight += Weights[i] * share; }

            return weight;
        }

        // (damage / reference)^exponent, clamped; a zero exponent or reference turns the scaling off.

        private static float DamageFactor(float damage)
        {
            float exponent  = CombatConfig.XpDamageScaling.Value;
            float reference = CombatConfig.XpDamageReference.Value;

            if (exponent <= 0f || reference <= 0f) { return 1f; }

            // Damage 60, reference 30, exponent 0.5: √2 ≈ 1.41. Zero damage gives 0, which clamps
            // up to 0.5, so every hit earns at least half.
            return Mathf.Clamp(damage > 0f ? Mathf.Pow(damage / reference, exponent) : 0f, FactorLowest, FactorHighest);
        }

        private const float FactorLowest  = 0.5f;
        private const float FactorHighest = 3f;

        // Each star above the first adds the star bonus; bosses are multiplied on top.

        private static float Toughness(Character character)
        {
            if (character == null) { return 1f; }

            // Level 3 with star bonus 0.5: 1 + 0.5 * 2 = 2. Level 1 or lower stays at 1.
            float stars = 1f + CombatConfig.XpStarBonus.Value * Mathf.Max(0, character.GetLevel() - 1);
            return character.IsBoss() ? stars * CombatConfig.XpBossMultiplier.Value : stars;
        }

        private struct Hit
        {
            public Character Attacker;
            public Skills.SkillType Skill;
            public float Weight;
            public int Frame;
        }
    }
}
