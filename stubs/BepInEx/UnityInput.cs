// Stand-in for BepInEx's UnityInput (the keys held down, set by the host) and ThreadingHelper
// (actions run on the game's next frame).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BepInEx
{
    public class UnityInput
    {
        public static UnityInput Current { get; } = new UnityInput();

        /// <summary>The keys the host holds down.</summary>
        public HashSet<KeyCode> HeldKeys { get; } = new HashSet<KeyCode>();

        public bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    /// <summary>A behaviour on its own GameObject, made when first needed, whose Update runs the actions queued before that frame.</summary>
    public class ThreadingHelper : MonoBehaviour
    {
        private static ThreadingHelper _instance;
        private readonly List<(int Frame, Action Action)> _queue = new List<(int, Action)>();

        public static ThreadingHelper Instance => _instance ??= new GameObject("ThreadingHelper").AddComponent<ThreadingHelper>();

        public void StartSyncInvoke(Action action) => _queue.Add((Time.frameCount, action));

        private void Update()
        {
            List<(int Frame, Action Action)> due = _queue.FindAll(queued => queued.Frame < Time.frameCount);
            _queue.RemoveAll(queued => queued.Frame < Time.frameCount);
            foreach ((int _, Action action) in due) action();
        }
    }
}
