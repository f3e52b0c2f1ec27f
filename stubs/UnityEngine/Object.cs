// Stand-in for UnityEngine: the object model, GameObject, Component, Transform and the
// MonoBehaviour life cycle (Awake, Start, FixedUpdate, Update, OnDestroy) that the plug-in and the
// stand-in game use. Written from their callers; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public string name { get; set; } = "";

        public int GetInstanceID() => _id;

        public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;

        /// <summary>
        /// The copy goes to the origin with no rotation here. Unity's one-argument Instantiate
        /// keeps the original's position and rotation.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, Vector3.zero, Quaternion.identity);

        /// <summary>Spawns a copy of a prefab: a new GameObject of the same name, printed.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The copy is a bare GameObject of the same name with only a Transform, so a component
            // T comes back null unless it is a Transform. Unity clones every component and child
            // and adds "(Clone)" to the name.
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            GameObject copy = new GameObject(source?.name ?? original.name);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            System.Console.WriteLine("[Spawn] " + copy.name + " at " + position);
            return copy as T ?? copy.GetComponent(typeof(T)) as T;
        }

        /// <summary>
        /// Destroys at once and runs OnDestroy within this call. Unity delays destruction until
        /// after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.Components.ToList())
                    Destroy(component);
                foreach (Transform child in gameObject.transform.Children.ToList())
                    Destroy(child.gameObject);
            }
            else if (obj is MonoBehaviour behaviour && !behaviour._destroyed)
            {
                PlayerLoop.Remove(behaviour);
                behaviour.Call("OnDestroy");
            }
            obj._destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform(this);
            Components.Add(transform);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and runs its Awake at once, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true)!;
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Call("Awake");
                PlayerLoop.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponentInChildren<T>() => GetComponent<T>() ?? transform.Children.Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        /// <summary>Runs a life-cycle method by name, whatever its access, as the engine does.</summary>
        internal void Call(string method)
        {
            for (Type type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    found.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;

        internal Transform(GameObject owner) { gameObject = owner; name = owner.name; }

        /// <summary>
        /// position and localPosition are stored apart here. Unity derives each from the other
        /// through the parents.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent
        {
            get => _parent;
            set { _parent?.Children.Remove(this); _parent = value; _parent?.Children.Add(this); }
        }

        public void SetParent(Transform parent, bool worldPositionStays = true) => this.parent = parent;

        public Transform Find(string name) => Children.FirstOrDefault(child => child.name == name);
    }

    /// <summary>
    /// The engine's player loop, stepped by the host in fixed 0.02 s frames: Start for components
    /// not yet started, then FixedUpdate, then Update, with Time advanced.
    /// </summary>
    public static class PlayerLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        internal static void Add(MonoBehaviour behaviour) => Behaviours.Add(behaviour);
        internal static void Remove(MonoBehaviour behaviour) => Behaviours.Remove(behaviour);

        /// <summary>Runs Start on every component that hasn't had it yet.</summary>
        public static void StartPending()
        {
            foreach (MonoBehaviour behaviour in Behaviours.ToList())
            {
                if (behaviour.Started || !behaviour) continue;
                behaviour.Started = true;
                behaviour.Call("Start");
            }
        }

        /// <summary>One frame of Time.fixedDeltaTime.</summary>
        public static void Step()
        {
            StartPending();
            Time.Advance();
            foreach (MonoBehaviour behaviour in Behaviours.ToList())
                if (behaviour && behaviour.enabled) behaviour.Call("FixedUpdate");
            foreach (MonoBehaviour behaviour in Behaviours.ToList())
                if (behaviour && behaviour.enabled) behaviour.Call("Update");
        }

        /// <summary>Runs whole frames until that many seconds have passed.</summary>
        public static void Run(float seconds)
        {
            for (int frames = (int)Math.Round(seconds / Time.fixedDeltaTime); frames > 0; frames--)
                Step();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// Always the fixed step here. Unity gives the fixed step only inside FixedUpdate, and the
        /// real frame time in Update.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time += fixedDeltaTime;
        }
    }
}
