// Stand-in for the Unity engine: legacy Animation that samples its clips' curves onto transforms each frame,
// AnimationClip, AnimationCurve (Hermite keys), Keyframe, and Animator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => (Keyframe[])m_keys.Clone(); set => m_keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }
        public int length => m_keys.Length;

        /// <summary>Hermite interpolation between the keys by their tangents; clamped before the first and after the last key.</summary>
        public float Evaluate(float time)
        {
            if (m_keys.Length == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            Keyframe last = m_keys[m_keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 0;
            while (m_keys[i + 1].time < time) i++;
            Keyframe a = m_keys[i], b = m_keys[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public sealed class AnimationClip : Object
    {
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> m_curves = new List<(string, Type, string, AnimationCurve)>();
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => m_curves.Count == 0 ? 0f : m_curves.Max(c => c.curve.length > 0 ? c.curve.keys[c.curve.length - 1].time : 0f);

        /// <summary>Binds a curve to a float of a component below the animated object (a null curve removes the binding).</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_curves.RemoveAll(c => c.path == relativePath && c.type == type && c.property == propertyName);
            if (curve != null) m_curves.Add((relativePath ?? "", type, propertyName, curve));
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; }
        public string name { get; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length => clip.length;
        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        static readonly List<Animation> s_all = new List<Animation>();
        [NonSerialized] readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();

        /// <summary>
        /// Instances are collected here only to be ticked each frame; nothing starts playing on its
        /// own in this stub, unlike Unity's Animation, which plays its default clip on start when
        /// playAutomatically is set.
        /// </summary>
        public Animation() { s_all.Add(this); }

        public AnimationState this[string name] => m_states.TryGetValue(name, out var s) ? s : null;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip != null && !clip.legacy) { Debug.LogError("The AnimationClip '" + clip.name + "' used by the Animation component '" + name + "' must be marked as Legacy."); return; }
            m_states[newName] = new AnimationState(clip, newName) { wrapMode = clip.wrapMode };
        }
        public void RemoveClip(string clipName) => m_states.Remove(clipName);

        /// <summary>Plays the named state and stops the others; a state already playing is not rewound.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (var s in m_states.Values) if (s != state) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            return true;
        }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }

        // Advances the playing states and writes their curves to the bound Transform values.
        void Tick(float dt)
        {
            foreach (var s in m_states.Values.ToArray())
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                float len = s.length, t = s.time;
                if (s.wrapMode == WrapMode.Loop && len > 0f) t = Mathf.Repeat(t, len);
                else if (s.wrapMode == WrapMode.PingPong && len > 0f) t = Mathf.PingPong(t, len);
                Sample(s.clip, Mathf.Clamp(t, 0f, len));
                if ((s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default) && s.speed != 0f && (s.time >= len || s.time < 0f)) { s.enabled = false; s.time = 0f; }
            }
        }
        void Sample(AnimationClip clip, float t)
        {
            // Only curves bound to Transform are applied in this stub; curves on any other type
            // are stored by SetCurve but never written, unlike Unity's legacy Animation, which
            // also animates float properties of other components.
            foreach (var group in clip.m_curves.Where(c => c.type == typeof(Transform)).GroupBy(c => c.path))
            {
                Transform target = group.Key == "" ? transform : transform.Find(group.Key);
                if (target == null) continue;
                Vector3 pos = target.localPosition, scale = target.localScale;
                Quaternion rot = target.localRotation;
                bool rotated = false;
                foreach (var c in group)
                {
                    float v = c.curve.Evaluate(t);
                    string[] p = c.property.Split('.');
                    int i = p.Length > 1 ? "xyzw".IndexOf(p[1][0]) : -1;
                    if (i < 0) continue;
                    if (p[0] == "localRotation" || p[0] == "m_LocalRotation")
                    {
                        if (i == 0) rot.x = v; else if (i == 1) rot.y = v; else if (i == 2) rot.z = v; else rot.w = v;
                        rotated = true;
                    }
                    else if (i > 2) continue;
                    else if (p[0] == "localPosition" || p[0] == "m_LocalPosition") pos[i] = v;
                    else if (p[0] == "localScale" || p[0] == "m_LocalScale") scale[i] = v;
                }
                target.localPosition = pos; target.localScale = scale;
                if (rotated) target.localRotation = rot;
            }
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            // Animations advance after LateUpdate here, so a script's LateUpdate sees the previous
            // frame's pose; in Unity the animation update runs between Update and LateUpdate, so
            // LateUpdate sees this frame's animated values.
            Engine.AfterLateUpdate += () =>
            {
                s_all.RemoveAll(a => a.m_destroyed);
                foreach (var a in s_all.ToArray()) if (a.isActiveAndEnabled && !a.transform.root.gameObject.m_isAsset) a.Tick(Time.deltaTime);
            };
            Engine.OnReset += () => s_all.Clear();
        }
    }

    /// <summary>
    /// Animator has no members in this stub, unlike Unity's, which runs animator controllers and
    /// exposes their parameters and states.
    /// </summary>
    public sealed class Animator : Behaviour { }
}
