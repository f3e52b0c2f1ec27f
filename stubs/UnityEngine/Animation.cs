// Stand-in for UnityEngine's animation: AnimationCurve (linear between its keys), AnimationClip with
// its events, and an Animator that plays clips by trigger, crossfading into each over a short
// transition, and sends each clip event it passes to the components on its GameObject by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time <= b.time) return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
        public float floatParameter;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        /// <summary>The tag of the animator state that plays this clip.</summary>
        public string tag = "";
        public bool isLooping;
        public AnimationEvent[] events = Array.Empty<AnimationEvent>();
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        public int tagHash, shortNameHash;
        public float normalizedTime, length, speed;
        public bool IsTag(string tag) => tagHash == Animator.StringToHash(tag);
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip;
        public float weight;
    }

    public class Animator : MonoBehaviour
    {
        public const float TransitionTime = 0.1f;

        private sealed class State
        {
            public AnimationClip Clip;
            public float Time;
        }

        private readonly Dictionary<int, AnimationClip> _clips = new Dictionary<int, AnimationClip>();
        private State _current, _next;
        private float _transition;

        public float speed { get; set; } = 1f;
        /// <summary>The looping state the animator rests in; the first clip added that loops.</summary>
        public AnimationClip idle { get; private set; }

        public AnimatorControllerParameter[] parameters => _clips.Values
            .Select(clip => new AnimatorControllerParameter { name = clip.name, type = AnimatorControllerParameterType.Trigger }).ToArray();

        /// <summary>A clip and the trigger of its own name that plays it.</summary>
        public void AddClip(AnimationClip clip)
        {
            _clips[StringToHash(clip.name)] = clip;
            if (idle == null && clip.isLooping) _current = new State { Clip = idle = clip };
        }

        /// <summary>FNV-1a of the name, so equal names always give equal hashes.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        /// <summary>Starts the transition into the trigger's clip; a trigger with no clip does nothing.</summary>
        public void SetTrigger(string name)
        {
            if (!_clips.TryGetValue(StringToHash(name), out AnimationClip clip)) return;
            _next = new State { Clip = clip };
            _transition = 0f;
        }

        public bool IsInTransition(int layer) => _next != null;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => Info(_current);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => Info(_next);
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) => ClipInfo(_current);
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layer) => ClipInfo(_next);

        private static AnimatorStateInfo Info(State state) => state == null ? default : new AnimatorStateInfo
        {
            tagHash = StringToHash(state.Clip.tag), shortNameHash = StringToHash(state.Clip.name),
            normalizedTime = state.Time / state.Clip.length, length = state.Clip.length, speed = 1f,
        };

        /// <summary>A state plays one clip, so that clip has the state's whole weight.</summary>
        private static AnimatorClipInfo[] ClipInfo(State state) =>
            state == null ? Array.Empty<AnimatorClipInfo>() : new[] { new AnimatorClipInfo { clip = state.Clip, weight = 1f } };

        private void Update() => Advance(Time.deltaTime * speed);

        /// <summary>Plays the heading state on by that much clip time, sending the events it passes.</summary>
        public void Advance(float step)
        {
            if (_current == null || step <= 0f) return;
            State playing = _next ?? _current;
            float from = playing.Time;
            playing.Time += step;
            foreach (AnimationEvent clipEvent in playing.Clip.events)
                if (clipEvent.time >= from && clipEvent.time < playing.Time && (_next ?? _current) == playing)
                    Send(clipEvent);
            if (_next != null && (_transition += step) >= TransitionTime)
            {
                _current = _next;
                _next = null;
            }
            if (playing.Time < playing.Clip.length) return;
            if (playing.Clip.isLooping) playing.Time %= playing.Clip.length;
            else if (playing == _current) _current = new State { Clip = idle };
        }

        /// <summary>Calls the method of the event's name on each component of this GameObject, as Unity does.</summary>
        private void Send(AnimationEvent clipEvent)
        {
            foreach (Component component in gameObject.Components.ToList())
            {
                MethodInfo method = component.GetType().GetMethod(clipEvent.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null || component == this) continue;
                ParameterInfo[] parameters = method.GetParameters();
                method.Invoke(component, parameters.Length == 0 ? null
                    : new object[] { parameters[0].ParameterType == typeof(float) ? clipEvent.floatParameter : clipEvent });
            }
        }
    }
}
