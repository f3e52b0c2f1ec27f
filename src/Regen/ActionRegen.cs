/*
 * Stamina regen rules. ActionRegen adds regen while attacking or dodging, scaled by the matching
 * skill. SkillRegen turns agility and magic skills into regen bonuses and merges them with status
 * effect multipliers. StaminaTiming scales the vanilla regen delay. ActionRegen's rate follows the
 * vanilla shape, is cut while blocking, and is written to the ZDO.
 */
using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Regen
{
    // Stamina regen while attacking or dodging, once the regen timer has run out.

    internal static class ActionRegen
    {
        public static bool StaminaRegenBlocked(Player player)
        {
            return (player.IsSwimming() && !player.IsOnGround()) || player.m_wallRunning || player.IsEncumbered();
        }

        public static void Apply(Player player, float dt)
        {
            if (CombatConfig.StaminaRegenWhileActing.Value <= 0f) { return; }
            if (player.InIntro() || player.IsTeleporting()) { return; }
            if ((!player.InAttack() && !player.InDodge()) || StaminaRegenBlocked(player) || player.m_staminaRegenTimer > 0f) { return; }

            float share = Share(player);
            if (share <= 0f) { return; }

            float max = player.GetMaxStamina();
            if (max <= 0f || player.m_stamina >= max) { return; }

            // Base regen plus a part that grows as stamina empties. Example: regen 6, time
            // multiplier 1 and stamina 25 of 100 give 6 + 0.75 * 6 = 10.5 per second, before
            // blocking, status effects, share and the game rate are applied.
            float wanted = player.m_staminaRegen
                         + (1f - player.m_stamina / max) * player.m_staminaRegen * player.m_staminaRegenTimeMultiplier;
            if (player.IsBlocking()) { wanted *= 0.8f; }

            float multiplier = 1f;
            // Status effects adjust a multiplier that starts at 1.
            player.m_seman.ModifyStaminaRegen(ref multiplier);

            player.m_stamina = Mathf.Min(max, player.m_stamina + wanted * multiplier * share * dt * Game.m_staminaRegenRate);
            // The new stamina is stored on the ZDO as well as on the player.
            player.m_nview.GetZDO().Set(ZDOVars.s_stamina, player.m_stamina);
        }

        // A dodge uses the dodge skill, an attack the skill of the current weapon.

        private static float Share(Player player)
        {
            float factor;

            if (player.InDodge())
            {
                factor = player.GetSkillFactor(Skills.SkillType.Dodge);
            }
            else
            {
                ItemDrop.ItemData weapon = player.GetCurrentWeapon();
                // An attack with no current weapon gives a zero share, which Apply treats as no
                // regen.
                factor = weapon != null ? player.GetSkillFactor(weapon.m_shared.m_skillType) : 0f;
            }

            return CombatConfig.StaminaRegenWhileActing.Value * factor;
        }
    }

    // effects < 1       effects * (1 + skill)
    // effects >= 1      1 + max(effects - 1, skill) + s * min(effects - 1, skill)    s = stack share

    internal static class SkillRegen
    {
        public const string Feature = "Skill regen bonus";

        private static readonly Skills.SkillType[] AgilitySkills =
        {
            Skills.SkillType.Run, Skills.SkillType.Jump, Skills.SkillType.Swim,
            Skills.SkillType.Sneak, Skills.SkillType.Dodge,
        };

        public static float StaminaBonus(Player player)
        {
            float skills = 0f;
            foreach (Skills.SkillType skill in AgilitySkills) { skills += player.GetSkillFactor(skill); }
            // The average of the five agility skill factors times the configured bonus. Example:
            // factors 0.5, 0.5, 0.2, 0.3 and 0.5 with a bonus of 1 give 2.0 / 5 = 0.4.
            return CombatConfig.AgilityRegenBonus.Value * skills / AgilitySkills.Length;
        }

        public static float EitrBonus(Player player)
        {
            return CombatConfig.MagicRegenBonus.Value * Mathf.Max(player.GetSkillFactor(Skills.SkillType.ElementalMagic),
                                                                  player.GetSkillFactor(Skills.SkillType.BloodMagic));
        }

        /// <summary>
        /// Below 1, effects shrink regen and the skill bonus scales that lower value. From 1 up,
        /// the larger of the effect extra and the skill bonus counts in full and the smaller only
        /// at the stack share. Example: effects 1.5, bonus 0.3 and share 0.5 give 1 + 0.5 + 0.15 =
        /// 1.65; effects 0.5 with bonus 0.3 give 0.65.
        /// </summary>
        public static float Combine(float effectsMultiplier, float skillBonus)
        {
            if (effectsMultiplier < 1f) { return effectsMultiplier * (1f + skillBonus); }

            float extra = effectsMultiplier - 1f;
            return 1f + Mathf.Max(extra, skillBonus) + CombatConfig.SkillStackShare.Value * Mathf.Min(extra, skillBonus);
        }
    }

    internal static class StaminaTiming
    {
        public static float RegenDelay(Player player)
        {
            // The configured multiplier scales the vanilla delay directly; a multiplier of 0 gives
            // no delay.
            return player.m_staminaRegenDelay * CombatConfig.StaminaRegenDelayMultiplier.Value;
        }
    }
}
