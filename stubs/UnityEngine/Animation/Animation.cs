// Stand-in for Unity's UnityEngine.Animation and AnimationState (legacy animation): the clips by name and which of them play, with their time running on the simulated clock; no curves are sampled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary>One clip's playing state. Its time runs while it is enabled and its Animation active; a clip that does not loop stops and rewinds at its end.</summary>
    public sealed class AnimationState {
        readonly Animation owner;
        bool enabledValue;
        float timeValue, clock, speedValue = 1f;

        internal AnimationState(Animation owner, AnimationClip clip, string name) {
            this.owner = owner; this.clip = clip; this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }
        public AnimationClip clip { get; }
        public string name { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public bool enabled { get { Run(); return enabledValue; } set { Run(); enabledValue = value; } }

        bool Loops {
            get {
                var w = wrapMode == WrapMode.Default ? owner.wrapMode : wrapMode;
                return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
            }
        }
        /// <summary>Runs the time up to the simulated clock.</summary>
        void Run() {
            float now = Time.time;
            if (enabledValue && owner.isActiveAndEnabled) {
                timeValue += (now - clock) * speedValue;
                if (!Loops && (speedValue >= 0 ? timeValue >= length : timeValue <= 0f)) { enabledValue = false; timeValue = 0f; }
            }
            clock = now;
        }
        internal void Start(bool rewind) { Run(); if (rewind || !enabledValue) timeValue = speedValue >= 0 ? 0f : length; enabledValue = true; }
        internal void Halt() { Run(); enabledValue = false; timeValue = 0f; }
    }

    public sealed class Animation : Behaviour {
        AnimationClip m_Animation;
        AnimationClip[] m_Animations = new AnimationClip[0];
        WrapMode m_WrapMode;
        bool m_PlayAutomatically = true;
        [NonSerialized] List<AnimationState> states;

        List<AnimationState> States {
            get {
                if (states == null) {
                    states = new List<AnimationState>();
                    foreach (var c in m_Animations.Concat(new[] { m_Animation }))
                        if (c != null && states.All(s => s.name != c.name)) states.Add(new AnimationState(this, c, c.name));
                }
                return states;
            }
        }

        /// <summary>Kept as a setting; the stand-in does not start the default clip by itself.</summary>
        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName) {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            var old = this[newName];
            if (old != null) States.Remove(old);
            States.Add(new AnimationState(this, clip, newName));
        }

        public bool isPlaying { get { return States.Any(s => s.enabled); } }

        /// <summary>Plays the named clip (a name with no clip gets an empty one, so what was played is kept); one already playing goes on without rewinding, as in Unity.</summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer) {
            var state = this[animation];
            if (state == null) { state = new AnimationState(this, new AnimationClip { name = animation }, animation); States.Add(state); }
            foreach (var s in States)
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) s.Halt();
            state.Start(false);
            return true;
        }
        public bool Play(PlayMode mode = PlayMode.StopSameLayer) { return m_Animation != null && Play(m_Animation.name, mode); }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public void Stop() { foreach (var s in States) s.Halt(); }
    }
}
