// Stand-in for UnityEngine's physics: gravity, bodies and colliders (with their instance ids), and the
// contact-modification event that a physics step raises with the pairs it is about to resolve.
using System;
using Unity.Collections;

namespace Unity.Collections
{
    public struct NativeArray<T>
    {
        private readonly T[] _items;

        public NativeArray(T[] items) { _items = items; }

        public int Length => _items.Length;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
    }
}

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static event Action<PhysicsScene, NativeArray<ModifiableContactPair>> ContactModifyEvent;

        /// <summary>Raised by a physics step before it resolves these contacts.</summary>
        public static void ModifyContacts(ModifiableContactPair[] pairs) =>
            ContactModifyEvent?.Invoke(default, new NativeArray<ModifiableContactPair>(pairs));
    }

    public struct PhysicsScene { }

    /// <summary>Two colliders in contact. A copy writes through to the same contacts, as in Unity.</summary>
    public struct ModifiableContactPair
    {
        public int colliderInstanceID, otherColliderInstanceID, bodyInstanceID, otherBodyInstanceID;
        private readonly Vector3[] _normals;
        private readonly float[] _staticFriction, _dynamicFriction;

        public ModifiableContactPair(Collider collider, Collider other, Vector3[] normals, float friction)
        {
            colliderInstanceID = collider.GetInstanceID();
            otherColliderInstanceID = other.GetInstanceID();
            bodyInstanceID = collider.attachedRigidbody?.GetInstanceID() ?? 0;
            otherBodyInstanceID = other.attachedRigidbody?.GetInstanceID() ?? 0;
            _normals = normals;
            _staticFriction = Array.ConvertAll(normals, _ => friction);
            _dynamicFriction = Array.ConvertAll(normals, _ => friction);
        }

        public int contactCount => _normals.Length;
        public float GetStaticFriction(int i) => _staticFriction[i];
        public float GetDynamicFriction(int i) => _dynamicFriction[i];
        public void SetStaticFriction(int i, float friction) => _staticFriction[i] = friction;
        public void SetDynamicFriction(int i, float friction) => _dynamicFriction[i] = friction;
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
    }

    public class Collider : Component
    {
        public bool hasModifiableContacts;
        public float radius = 0.5f;
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
    }
}
