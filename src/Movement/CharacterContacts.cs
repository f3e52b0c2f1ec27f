/*
 * Subscribe hooks the physics contact callback. Register and Unregister keep a set of character
 * rigidbody IDs. SetLocalPlayer records the player's collider ID and makes its contacts
 * modifiable. The callback reads that shared state and changes only the pairs joining the player's
 * collider to a registered body.
 */
using System.Collections.Generic;
using UnityEngine;
using ActiveCombat.Core;

namespace ActiveCombat.Movement
{
    /// <summary>
    /// Lets the local player slide past creatures: contacts between the
    /// player's collider and a registered creature's body get their friction
    /// zeroed, via <c>Physics.ContactModifyEvent</c>.
    /// </summary>
    internal static class CharacterContacts
    {
        public const string Feature = "Sliding past creatures";

        /// <summary>
        /// Keys are Rigidbody instance IDs, matched against the body IDs in each contact pair. A
        /// character with no body is never added, and adding one twice keeps a single entry.
        /// </summary>
        private static readonly HashSet<int> CharacterBodies = new HashSet<int>();
        private static int _playerCollider;

        public static void Subscribe() => Physics.ContactModifyEvent += OnContactModify;

        public static void Unsubscribe() => Physics.ContactModifyEvent -= OnContactModify;

        public static void Register(Character character)
        {
            if (character.m_body != null)
                CharacterBodies.Add(character.m_body.GetInstanceID());
        }

        public static void Unregister(Character character)
        {
            if (character.m_body != null)
                CharacterBodies.Remove(character.m_body.GetInstanceID());
        }

        /// <summary>
        /// Enables contact modifying on the player's own collider, which is not
        /// set up by default.
        /// </summary>
        public static void SetLocalPlayer(Player player)
        {
            if (player.m_collider == null) return;

            // Without this flag the player's collider raises no modifiable contacts, so the
            // callback would never see its pairs.
            player.m_collider.hasModifiableContacts = true;
            _playerCollider = player.m_collider.GetInstanceID();
        }

        private static void OnContactModify(PhysicsScene scene, Unity.Collections.NativeArray<ModifiableContactPair> pairs)
        {
            // The setting is read on every callback, so toggling it takes effect at once without
            // resubscribing.
            if (!CombatConfig.SlidePastCharacters.Value) return;

            for (int i = 0; i < pairs.Length; i++)
            {
                ModifiableContactPair pair = pairs[i];

                int otherBody;

                // The player can be on either side of a pair, so the other side's body is taken.
                // Pairs without the player are skipped.
                if (pair.colliderInstanceID == _playerCollider)
                    otherBody = pair.otherBodyInstanceID;
                else if (pair.otherColliderInstanceID == _playerCollider)
                    otherBody = pair.bodyInstanceID;
                else
                    continue;

                if (!CharacterBodies.Contains(otherBody)) continue;

                // Only friction changes, on every contact point of the pair. The player slides
                // along the creature instead of being held by it.
                for (int c = 0; c < pair.contactCount; c++)
                {
                    pair.SetStaticFriction(c, 0f);
                    pair.SetDynamicFriction(c, 0f);
                }
            }
        }
    }
}
