using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Falling
{
    /// <summary>
    /// On each landing of the local player, the fall the game measures from
    /// <c>m_maxAirAltitude</c> is clamped to how far below its take-off height
    /// the player actually is and to the height the fastest fall speed could
    /// reach, then reshaped by <see cref="CombatConfig.FallDamageCurve"/>.
    /// </summary>
    internal static class FallHeight
    {
        /// <summary>
        /// Falls up to this height are left as they are.
        /// </summary>
        private const float SafeHeight = 4f;

        /// <summary>
        /// SafeHeight + DamageRange = 20, the top of the range Curve reshapes.
        /// </summary>
        private const float DamageRange = 16f;

        /// <summary>
        /// Until a landing sets this, the take-off clamp gives 0. So with fair falls on, the first
        /// landing counts as no fall.
        /// </summary>
        private static float _takeOffHeight = float.NegativeInfinity;

        private static float _fastestFall;

        public static void Update(Character character)
        {
            if (character != Player.m_localPlayer)
                return;

            float footY = character.transform.position.y;

            if (!character.m_groundContact)
            {
                // Downward speed is positive. The peak is kept over the whole airtime.
                _fastestFall = Mathf.Max(_fastestFall, -character.m_body.linearVelocity.y);
                return;
            }

            // This runs on every grounded frame, so the take-off height is always the last height
            // at which the player stood.
            float fall = Mathf.Max(0f, character.m_maxAirAltitude - footY);

            if (CombatConfig.FairFallDamage.Value)
                fall = Mathf.Min(
                    fall,
                    Mathf.Max(0f, _takeOffHeight - footY),
                    FreeFallHeight(_fastestFall));

            // Writing the reshaped fall into m_maxAirAltitude lets the game's own fall damage use
            // it.
            character.m_maxAirAltitude = footY + Curve(fall);
            _takeOffHeight = footY;
            _fastestFall = 0f;
        }

        /// <summary>
        /// Reshapes falls between <see cref="SafeHeight"/> and 20 by the
        /// configured exponent; others are left as they are.
        /// </summary>
        private static float Curve(float fall)
        {
            float e = CombatConfig.FallDamageCurve.Value;

            if (fall <= SafeHeight || fall >= SafeHeight + DamageRange || Mathf.Approximately(e, 1f))
                return fall;

            // Example: e = 2 turns a 12 fall into 4 + 16 × 0.5² = 8. e = 0.5 turns it into about
            // 15.3. The result meets the raw value at 4 and at 20.
            return SafeHeight + DamageRange * Mathf.Pow((fall - SafeHeight) / DamageRange, e);
        }

        private static float FreeFallHeight(float speed)
        {
            float gravity = Mathf.Abs(Physics.gravity.y);

            // v² / 2g: a speed of 15 under gravity 9.81 gives about 11.5. Zero gravity gives
            // infinity, so this clamp does nothing.
            return gravity > 0f ? speed * speed / (2f * gravity) : float.PositiveInfinity;
        }
    }
}
