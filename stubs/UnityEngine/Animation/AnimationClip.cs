// Stand-in for Unity's UnityEngine.AnimationClip and RuntimeAnimatorController: a clip's name, length, frame rate and wrap mode; a controller's clips. No curves are sampled.
using System;

namespace UnityEngine {
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class Motion : Object {
        public bool isLooping { get { return this is AnimationClip c && (c.wrapMode == WrapMode.Loop || c.wrapMode == WrapMode.PingPong); } }
    }

    public sealed class AnimationClip : Motion {
        float m_Length;
        float m_FrameRate = 60f;
        WrapMode m_WrapMode;
        bool m_Legacy;

        public AnimationClip() { }
        /// <summary>Seconds. Unity reads it from the curves; the stand-in has none, so it may be set (a placeholder clip is 0 long).</summary>
        public float length { get { return m_Length; } set { m_Length = Math.Max(0f, value); } }
        public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
        public bool empty { get { return m_Length <= 0f; } }
        public bool humanMotion { get { return false; } }
        public void SampleAnimation(GameObject go, float time) { }
        public void EnsureQuaternionContinuity() { }
    }

    public class RuntimeAnimatorController : Object {
        AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return (AnimationClip[])m_AnimationClips.Clone(); } }
    }
}
