// Stand-in for Unity's UnityEngine.ParticleSystem: state only — its settings, its texture-sheet sprites, whether it plays, and how many particles it emitted live, on the simulated clock; nothing is simulated or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class ParticleSystem : Component {
        [Serializable]
        public struct MinMaxCurve {
            float m_ConstantMin, m_ConstantMax;
            public MinMaxCurve(float constant) { m_ConstantMin = m_ConstantMax = constant; }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // ---- settings (as the modules show them) ----
        float m_Duration = 5f;
        bool m_Looping = true;
        MinMaxCurve m_StartLifetime = 5f, m_StartDelay = 0f;
        int m_MaxParticles = 1000;
        float m_SimulationSpeed = 1f;
        MinMaxCurve m_RateOverTime = 10f;
        List<Sprite> m_Sprites = new List<Sprite>();

        // ---- what it is doing ----
        [NonSerialized] bool playing;
        [NonSerialized] float playStart, particlesUntil;
        [NonSerialized] int emitted;

        public struct TextureSheetAnimationModule {
            readonly ParticleSystem s;
            internal TextureSheetAnimationModule(ParticleSystem s) { this.s = s; }
            public void SetSprite(int index, Sprite sprite) { if (index == s.m_Sprites.Count) s.m_Sprites.Add(sprite); else s.m_Sprites[index] = sprite; }
        }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }

        [Obsolete] public float emissionRate { get { return m_RateOverTime.constant; } set { var r = m_RateOverTime; r.constant = value; m_RateOverTime = r; } }

        // ---- the clock ----
        float Lifetime { get { return Math.Max(m_StartLifetime.constantMin, m_StartLifetime.constantMax); } }
        float Elapsed { get { return (Time.time - playStart) * m_SimulationSpeed; } }
        /// <summary>Emitting: playing, within its duration unless it loops.</summary>
        public bool isEmitting { get { return playing && (m_Looping || Elapsed < m_Duration + m_StartDelay.constant); } }
        /// <summary>Playing until stopped, or (not looping) until its duration is over and its particles have died.</summary>
        public bool isPlaying { get { return playing && (m_Looping || Elapsed < m_StartDelay.constant + m_Duration + Lifetime); } }
        /// <summary>The particles emitted by Emit that are still alive.</summary>
        public int particleCount { get { return Time.time < particlesUntil ? emitted : 0; } }

        IEnumerable<ParticleSystem> With(bool withChildren) {
            yield return this;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }
        /// <summary>Plays it and the systems below it; one already playing goes on.</summary>
        public void Play() {
            foreach (var s in With(true)) {
                if (!s.isPlaying) s.playStart = Time.time;
                s.playing = true;
            }
        }
        /// <summary>Stops emitting, with the systems below it; the particles already out live on.</summary>
        public void Stop() {
            foreach (var s in With(true)) {
                if (s.playing) {
                    float emittingUntil = s.m_Looping || s.isEmitting ? Time.time : s.playStart + (s.m_StartDelay.constant + s.m_Duration) / Math.Max(s.m_SimulationSpeed, 1e-6f);
                    s.particlesUntil = Math.Max(s.particlesUntil, emittingUntil + s.Lifetime);
                }
                s.playing = false;
            }
        }
        public void Clear(bool withChildren) { foreach (var s in With(withChildren)) { s.particlesUntil = 0f; s.emitted = 0; } }
        public void Emit(int count) {
            emitted = Math.Min(m_MaxParticles, particleCount + Math.Max(0, count));
            particlesUntil = Time.time + Lifetime;
        }
        /// <summary>Whether it (or, withChildren, any system below it) still plays or has live particles.</summary>
        public bool IsAlive(bool withChildren) { return With(withChildren).Any(s => s.isPlaying || Time.time < s.particlesUntil); }
    }
}
