// Stand-in for Unity's UnityEngine.AnimationClip and RuntimeAnimatorController: a clip's name, length and wrap mode; a controller's clips. No curves are sampled.
using System;

namespace UnityEngine {
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object {
        float m_Length;
        WrapMode m_WrapMode;

        public AnimationClip() { }
        /// <summary>Seconds. Unity reads it from the curves; the stand-in has none, so it may be set (a placeholder clip is 0 long).</summary>
        public float length { get { return m_Length; } set { m_Length = Math.Max(0f, value); } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
    }

    public class RuntimeAnimatorController : Object {
        AnimationClip[] m_AnimationClips = new AnimationClip[0];
        public AnimationClip[] animationClips { get { return (AnimationClip[])m_AnimationClips.Clone(); } }
    }
}
