// Stand-in for Unity's UnityEngine.ParticleSystem: state only — its main, emission and texture-sheet settings, whether it plays, and how many particles it emitted live, on the simulated clock; nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public sealed class ParticleSystem : Component {
        [Serializable]
        public struct MinMaxCurve {
            ParticleSystemCurveMode m_Mode;
            float m_ConstantMin, m_ConstantMax;
            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }
            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float Evaluate(float time, float lerpFactor = 1f) { return m_Mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor) : m_ConstantMax; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient {
            ParticleSystemGradientMode m_Mode;
            Color m_ColorMin, m_ColorMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = m_ColorMax = color; }
            public MinMaxGradient(Color min, Color max) { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }
            public ParticleSystemGradientMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public Color color { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public Color colorMin { get { return m_ColorMin; } set { m_ColorMin = value; } }
            public Color colorMax { get { return m_ColorMax; } set { m_ColorMax = value; } }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // ---- settings (as the modules show them) ----
        float m_Duration = 5f;
        bool m_Looping = true;
        bool m_PlayOnAwake = true;
        MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartDelay = 0f;
        MinMaxGradient m_StartColor = Color.white;
        int m_MaxParticles = 1000;
        float m_SimulationSpeed = 1f;
        ParticleSystemSimulationSpace m_SimulationSpace;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        bool m_TextureSheetEnabled;
        List<Sprite> m_Sprites = new List<Sprite>();

        // ---- what it is doing ----
        [NonSerialized] bool playing, paused;
        [NonSerialized] float playStart, particlesUntil;
        [NonSerialized] int emitted;
        [NonSerialized] float pausedAt;

        public struct MainModule {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get { return s.m_Duration; } set { s.m_Duration = value; } }
            public bool loop { get { return s.m_Looping; } set { s.m_Looping = value; } }
            public bool playOnAwake { get { return s.m_PlayOnAwake; } set { s.m_PlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return s.m_StartLifetime; } set { s.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return s.m_StartSpeed; } set { s.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return s.m_StartSize; } set { s.m_StartSize = value; } }
            public MinMaxCurve startDelay { get { return s.m_StartDelay; } set { s.m_StartDelay = value; } }
            public MinMaxGradient startColor { get { return s.m_StartColor; } set { s.m_StartColor = value; } }
            public int maxParticles { get { return s.m_MaxParticles; } set { s.m_MaxParticles = value; } }
            public float simulationSpeed { get { return s.m_SimulationSpeed; } set { s.m_SimulationSpeed = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.m_SimulationSpace; } set { s.m_SimulationSpace = value; } }
        }
        public struct EmissionModule {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.m_EmissionEnabled; } set { s.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.m_RateOverTime; } set { s.m_RateOverTime = value; } }
            public float rateOverTimeMultiplier { get { return s.m_RateOverTime.constant; } set { var r = s.m_RateOverTime; r.constant = value; s.m_RateOverTime = r; } }
            [Obsolete] public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
        }
        public struct TextureSheetAnimationModule {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get { return s.m_TextureSheetEnabled; } set { s.m_TextureSheetEnabled = value; } }
            public int spriteCount { get { return s.m_Sprites.Count; } }
            public void AddSprite(Sprite sprite) { s.m_Sprites.Add(sprite); }
            public void RemoveSprite(int index) { s.m_Sprites.RemoveAt(index); }
            public Sprite GetSprite(int index) { return s.m_Sprites[index]; }
            public void SetSprite(int index, Sprite sprite) { if (index == s.m_Sprites.Count) s.m_Sprites.Add(sprite); else s.m_Sprites[index] = sprite; }
        }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }

        [Obsolete] public float emissionRate { get { return m_RateOverTime.constant; } set { var r = m_RateOverTime; r.constant = value; m_RateOverTime = r; } }
        [Obsolete] public bool enableEmission { get { return m_EmissionEnabled; } set { m_EmissionEnabled = value; } }
        [Obsolete] public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
        [Obsolete] public float startSpeed { get { return m_StartSpeed.constant; } set { m_StartSpeed = value; } }
        [Obsolete] public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
        [Obsolete] public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
        [Obsolete] public bool loop { get { return m_Looping; } set { m_Looping = value; } }
        [Obsolete] public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        [Obsolete] public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
        [Obsolete] public float playbackSpeed { get { return m_SimulationSpeed; } set { m_SimulationSpeed = value; } }
        [Obsolete] public float duration { get { return m_Duration; } }

        // ---- the clock ----
        float Lifetime { get { return Math.Max(m_StartLifetime.constantMin, m_StartLifetime.constantMax); } }
        float Elapsed { get { return (Time.time - playStart) * m_SimulationSpeed; } }
        /// <summary>Emitting: playing, not paused, within its duration unless it loops.</summary>
        public bool isEmitting { get { return playing && !paused && (m_Looping || Elapsed < m_Duration + m_StartDelay.constant); } }
        /// <summary>Playing until stopped, or (not looping) until its duration is over and its particles have died.</summary>
        public bool isPlaying { get { return playing && !paused && (m_Looping || Elapsed < m_StartDelay.constant + m_Duration + Lifetime); } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !isPlaying && !paused; } }
        public float time { get { return playing ? (m_Looping && m_Duration > 0 ? Elapsed % m_Duration : Math.Min(Elapsed, m_Duration)) : 0f; } set { playStart = Time.time - value / Math.Max(m_SimulationSpeed, 1e-6f); } }
        /// <summary>The particles emitted by Emit that are still alive.</summary>
        public int particleCount { get { return Time.time < particlesUntil ? emitted : 0; } }

        IEnumerable<ParticleSystem> With(bool withChildren) {
            yield return this;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) {
            foreach (var s in With(withChildren)) {
                if (s.paused) { s.playStart = Time.time - s.pausedAt; s.paused = false; }
                else if (!s.isPlaying) s.playStart = Time.time;
                s.playing = true;
            }
        }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var s in With(withChildren)) if (s.playing && !s.paused) { s.pausedAt = Time.time - s.playStart; s.paused = true; } }
        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>Stops emitting; the particles already out live on unless cleared.</summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
            foreach (var s in With(withChildren)) {
                if (s.playing) {
                    float emittingUntil = s.m_Looping || s.isEmitting ? Time.time : s.playStart + (s.m_StartDelay.constant + s.m_Duration) / Math.Max(s.m_SimulationSpeed, 1e-6f);
                    s.particlesUntil = Math.Max(s.particlesUntil, emittingUntil + s.Lifetime);
                }
                s.playing = false; s.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.ClearOwn();
            }
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var s in With(withChildren)) s.ClearOwn(); }
        void ClearOwn() { particlesUntil = 0f; emitted = 0; }
        public void Emit(int count) {
            emitted = Math.Min(m_MaxParticles, particleCount + Math.Max(0, count));
            particlesUntil = Time.time + Lifetime;
        }
        public void Simulate(float t, bool withChildren = true, bool restart = true) {
            foreach (var s in With(withChildren)) { if (restart) { s.playStart = Time.time; } s.playStart -= t / Math.Max(s.m_SimulationSpeed, 1e-6f); s.playing = true; s.paused = true; s.pausedAt = Time.time - s.playStart; }
        }
        /// <summary>Whether it (or, withChildren, any system below it) still plays or has live particles.</summary>
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { return With(withChildren).Any(s => s.isPlaying || s.paused || Time.time < s.particlesUntil); }
    }
}
