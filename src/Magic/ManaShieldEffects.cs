/*
 * Spawns visuals for a mana-shield absorb. Running out of eitr spawns a break effect sized to the
 * player; otherwise a hit effect spawns at the impact. Hit effects are rate-limited through one
 * shared timestamp.
 */
using ActiveCombat.Core;
using UnityEngine;

namespace ActiveCombat.Magic
{
    internal static class ManaShieldEffects
    {
        private const string HitPrefab = "fx_StaffShield_Hit";
        private const string BreakPrefab = "fx_StaffShield_Break";
        private const float HitCooldown = 0.5f;

        private static float _lastHitTime = float.NegativeInfinity;

        public static void Play(Player player, HitData hit, bool drained)
        {
            if (!CombatConfig.ManaShieldEffects.Value || ZNetScene.instance == null)
                return;

            if (drained)
            {
                Spawn(BreakPrefab, player.GetCenterPoint(), player.transform.rotation, player.GetRadius() * 2f);
                // A break also restarts the cooldown, so no hit effect follows it within half a
                // second.
                _lastHitTime = Time.time;
                return;
            }

            if (Time.time - _lastHitTime < HitCooldown)
                return;

            _lastHitTime = Time.time;

            // A zero hit point falls back to the player's centre, and a near-zero direction falls
            // back to the player's facing. Otherwise the effect faces back along the hit.
            Vector3 position = hit.m_point != Vector3.zero ? hit.m_point : player.GetCenterPoint();
            Quaternion rotation = hit.m_dir.sqrMagnitude > 0.001f
                ? Quaternion.LookRotation(-hit.m_dir)
                : player.transform.rotation;

            Spawn(HitPrefab, position, rotation, 1f);
        }

        private static void Spawn(string prefabName, Vector3 position, Quaternion rotation, float scale)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);

            // A prefab the scene doesn't know skips the effect without an error.
            if (prefab == null)
                return;

            GameObject effect = Object.Instantiate(prefab, position, rotation);
            effect.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
