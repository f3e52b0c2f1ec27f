using ActiveCombat.Core;
using HarmonyLib;
using UnityEngine;

namespace ActiveCombat.Movement
{
    /// <summary>
    /// Attacking out of a roll: once the local player's dodge animation has
    /// played through its tumble, the dodge no longer blocks an attack
    /// (<see cref="BlocksAttack"/>). Other characters keep the game's timing.
    /// </summary>
    internal static class DodgeRoll
    {
        public const string Feature = "Attack out of a roll";

        /// <summary>
        /// A roll can't start while an attack that has just been started is
        /// still winding up.
        /// </summary>
        public const string StartedAttackFeature = "Roll waits for a started attack";
        /// <summary>
        /// Measured in seconds of Attack.m_time.
        /// </summary>
        private const float StartedAttackWait = 0.5f;

        private static readonly int DodgeTag = Animator.StringToHash("dodge");

        // The tumble is over at normalized 0.53 of a 0.8823529 second clip.
        private const float TumbleEnd = 0.53f;
        private const float RollLength = 0.8823529f;

        /// <summary>
        /// Whether <paramref name="character"/>'s dodge is still blocking an
        /// attack: always while dodge-invincible.
        /// </summary>
        public static bool BlocksAttack(Character character)
        {
            if (!character.InDodge())
                return false;

            // Other characters, the setting or patch being off, and dodge invincibility all keep
            // the game's rule: the whole dodge blocks.
            if (!(character is Player player) || player != Player.m_localPlayer
                || !CombatConfig.AttackOutOfRoll.Value
                || !SafePatcher.IsOn(Feature)
                || player.m_dodgeInvincible)
                return true;

            Animator animator = player.m_animator;

            // During a transition the current state info may not be the dodge, so keep blocking.
            if (animator == null || animator.IsInTransition(0))
                return true;

            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

            // Only the dodge states tumble.
            if (state.tagHash != DodgeTag)
                return true;

            // In seconds. A higher dodge skill pulls the tumble end in.
            float tumbleEnd = TumbleEnd * RollLength + CombatConfig.RollAttackDelay.Value * (1f - player.GetSkillFactor(Skills.SkillType.Dodge));

            return state.normalizedTime * RollLength < tumbleEnd;
        }

        /// <summary>
        /// Whether <paramref name="character"/>'s attack is still blocking a
        /// roll: always while in the attack, and for a started attack that
        /// hasn't gone into its animation yet, during its first
        /// <see cref="StartedAttackWait"/> seconds.
        /// </summary>
        public static bool BlocksRoll(Character character)
        {
            if (!character.InAttack())
            {
                if (character is Humanoid humanoid
                    && SafePatcher.IsOn(StartedAttackFeature))
                {
                    Attack attack = humanoid.m_currentAttack;

                    // The attack has been started but hasn't entered its animation. After 0.5 s of
                    // m_time the roll is allowed anyway.
                    if (attack != null && !attack.IsDone() && !attack.m_wasInAttack)
                        return attack.m_time < StartedAttackWait;
                }

                return false;
            }

            return true;
        }
    }
}
