// Stand-in for Unity's UnityEngine.Animator, AnimatorStateInfo and AnimatorControllerParameter: state only — the parameters by name hash and, per layer, the current state and its time; no pose is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter {
        string m_Name = "";
        AnimatorControllerParameterType m_Type = AnimatorControllerParameterType.Float;
        float m_DefaultFloat;
        int m_DefaultInt;
        bool m_DefaultBool;

        public string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public int nameHash { get { return Animator.StringToHash(m_Name); } }
        public AnimatorControllerParameterType type { get { return m_Type; } set { m_Type = value; } }
        public float defaultFloat { get { return m_DefaultFloat; } set { m_DefaultFloat = value; } }
        public int defaultInt { get { return m_DefaultInt; } set { m_DefaultInt = value; } }
        public bool defaultBool { get { return m_DefaultBool; } set { m_DefaultBool = value; } }
        public override bool Equals(object o) { return o is AnimatorControllerParameter p && p.m_Name == m_Name && p.m_Type == m_Type && p.m_DefaultFloat == m_DefaultFloat && p.m_DefaultInt == m_DefaultInt && p.m_DefaultBool == m_DefaultBool; }
        public override int GetHashCode() { return m_Name.GetHashCode(); }
    }

    public struct AnimatorStateInfo {
        internal int m_FullPath, m_ShortName;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;

        /// <summary>Whether the name (a state's short name, or "Layer.State") is this state's.</summary>
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_ShortName; }
        public int shortNameHash { get { return m_ShortName; } }
        /// <summary>Loops so far in the integer part, progress in the current loop in the fraction.</summary>
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>Seconds of one loop.</summary>
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }
    }

    /// <summary>
    /// Keeps the parameters and, per layer, the current state and its time, which runs with the simulated time while
    /// the animator is active and enabled. As in Unity, Play and CrossFade take effect at the animator's next update:
    /// the next frame, or a call of Update. A view may declare the controller's parameters ("m_Parameters") and states
    /// ("m_States": name, length, loop, tag, speed); with none declared, every state and parameter is taken as it comes.
    /// </summary>
    public class Animator : Behaviour {
        [Serializable]
        class StateDeclaration { public string name = ""; public float length = 1f; public bool loop = false; public string tag = ""; public float speed = 1f; }

        class Parameter { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; }

        class Layer {
            public int hash; public float time; public float lastSample;
            public bool pending; public int pendingHash; public float pendingNormalized; public int pendingFrame; public float pendingClock;
        }

        RuntimeAnimatorController m_Controller;
        AnimatorControllerParameter[] m_Parameters = new AnimatorControllerParameter[0];
        StateDeclaration[] m_States = new StateDeclaration[0];

        [NonSerialized] Dictionary<int, Parameter> values;
        [NonSerialized] List<int> valueOrder = new List<int>();
        [NonSerialized] Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
        [NonSerialized] float speedValue = 1f;

        // ---- names and hashes ----
        static readonly uint[] crcTable = MakeCrcTable();
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        static uint[] MakeCrcTable() {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        /// <summary>The CRC-32 of the name's UTF-8 bytes, as Unity hashes names.</summary>
        public static int StringToHash(string name) {
            uint crc = 0xFFFFFFFFu;
            foreach (var b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int h = (int)(crc ^ 0xFFFFFFFFu);
            lock (hashNames) hashNames[h] = name ?? "";
            return h;
        }
        static string NameOf(int hash) { lock (hashNames) return hashNames.TryGetValue(hash, out var n) ? n : null; }

        // ---- settings ----
        public bool isInitialized { get { return isActiveAndEnabled; } }
        public float speed { get { return speedValue; } set { foreach (var l in layers.Values) Sync(l); speedValue = value; } }
        /// <summary>
        /// Always 1 here, while Unity gives the controller's layer count; layers past 0 are still
        /// created on demand by Play and GetCurrentAnimatorStateInfo.
        /// </summary>
        public int layerCount { get { return 1; } }
        /// <summary>
        /// Layers past 0 get a made-up name here rather than the controller's layer name, as Unity
        /// gives.
        /// </summary>
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        // ---- parameters ----
        Dictionary<int, Parameter> Values {
            get {
                if (values == null) {
                    values = new Dictionary<int, Parameter>();
                    foreach (var p in m_Parameters) Reset(Declare(p.nameHash, p.name, p.type), p);
                }
                return values;
            }
        }
        Parameter Declare(int hash, string name, AnimatorControllerParameterType type) {
            if (!values.TryGetValue(hash, out var p)) { values[hash] = p = new Parameter { name = name ?? NameOf(hash) ?? "", type = type }; valueOrder.Add(hash); }
            return p;
        }
        static void Reset(Parameter p, AnimatorControllerParameter declared) {
            p.f = declared != null ? declared.defaultFloat : 0f;
            p.i = declared != null ? declared.defaultInt : 0;
            p.b = declared != null && declared.defaultBool;
        }
        Parameter Find(int hash, string name, AnimatorControllerParameterType type, bool forWrite) {
            if (Values.TryGetValue(hash, out var p)) return p;
            if (m_Parameters.Length > 0) { Debug.LogWarning("Parameter '" + (name ?? NameOf(hash) ?? hash.ToString()) + "' does not exist."); return null; }
            return forWrite ? Declare(hash, name, type) : null;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), name, value); }
        public void SetFloat(int id, float value) { SetFloat(id, null, value); }
        void SetFloat(int id, string name, float value) { var p = Find(id, name, AnimatorControllerParameterType.Float, true); if (p != null) { p.f = value; p.i = (int)value; } }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { var p = Find(id, null, AnimatorControllerParameterType.Float, false); return p == null ? 0f : p.type == AnimatorControllerParameterType.Int ? p.i : p.f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), name, value); }
        public void SetInteger(int id, int value) { SetInteger(id, null, value); }
        void SetInteger(int id, string name, int value) { var p = Find(id, name, AnimatorControllerParameterType.Int, true); if (p != null) { p.i = value; p.f = value; } }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { var p = Find(id, null, AnimatorControllerParameterType.Int, false); return p == null ? 0 : p.type == AnimatorControllerParameterType.Float ? (int)p.f : p.i; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), name, value); }
        public void SetBool(int id, bool value) { SetBool(id, null, value); }
        void SetBool(int id, string name, bool value) { var p = Find(id, name, AnimatorControllerParameterType.Bool, true); if (p != null) p.b = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { var p = Find(id, null, AnimatorControllerParameterType.Bool, false); return p != null && p.b; }
        /// <summary>A trigger stays set until ResetTrigger (no transition consumes it here).</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name), name, true); }
        public void SetTrigger(int id) { SetTrigger(id, null, true); }
        public void ResetTrigger(string name) { SetTrigger(StringToHash(name), name, false); }
        public void ResetTrigger(int id) { SetTrigger(id, null, false); }
        void SetTrigger(int id, string name, bool value) { var p = Find(id, name, AnimatorControllerParameterType.Trigger, true); if (p != null) p.b = value; }

        /// <summary>Every parameter declared or set so far, with its default.</summary>
        public AnimatorControllerParameter[] parameters {
            get {
                var v = Values;
                return valueOrder.Select(h => {
                    var declared = m_Parameters.FirstOrDefault(d => d.nameHash == h);
                    return declared != null
                        ? new AnimatorControllerParameter { name = declared.name, type = declared.type, defaultFloat = declared.defaultFloat, defaultInt = declared.defaultInt, defaultBool = declared.defaultBool }
                        : new AnimatorControllerParameter { name = v[h].name, type = v[h].type };
                }).ToArray();
            }
        }

        // ---- states ----
        StateDeclaration Declared(int hash) {
            foreach (var s in m_States)
                if (StringToHash(s.name) == hash || StringToHash("Base Layer." + s.name) == hash) return s;
            return null;
        }
        /// <summary>A declared state's hash is its short name's; with no states declared, every state counts as there.</summary>
        public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && (m_States.Length == 0 || Declared(stateID) != null); }
        float LengthOf(int hash) {
            var d = Declared(hash);
            if (d != null) return d.length;
            var name = NameOf(hash);
            var clip = m_Controller != null && name != null ? m_Controller.animationClips.FirstOrDefault(c => c != null && c.name == name && c.length > 0) : null;
            return clip != null ? clip.length : 1f;
        }
        int DefaultState { get { return m_States.Length > 0 ? StringToHash(m_States[0].name) : 0; } }

        Layer GetLayer(int index) {
            if (index < 0) index = 0;
            if (!layers.TryGetValue(index, out var l)) layers[index] = l = new Layer { hash = index == 0 ? DefaultState : 0, lastSample = Time.time };
            return l;
        }
        /// <summary>Runs the state's time up to now, after taking in a Play from an earlier frame.</summary>
        void Sync(Layer l, bool applyNow = false) {
            if (l.pending && (applyNow || l.pendingFrame < Time.frameCount)) {
                Advance(l, l.pendingClock);
                l.pending = false;
                if (float.IsNegativeInfinity(l.pendingNormalized)) { if (l.hash != l.pendingHash) l.time = 0f; }
                else l.time = l.pendingNormalized * LengthOf(l.pendingHash);
                l.hash = l.pendingHash;
            }
            Advance(l, Time.time);
        }
        void Advance(Layer l, float clock) {
            if (clock < l.lastSample) return;
            if (isActiveAndEnabled) l.time += (clock - l.lastSample) * speedValue * (Declared(l.hash)?.speed ?? 1f);
            l.lastSample = clock;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
            if (m_States.Length > 0 && Declared(stateNameHash) == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            var l = GetLayer(layer);
            Sync(l);
            l.pending = true; l.pendingHash = stateNameHash; l.pendingNormalized = normalizedTime;
            l.pendingFrame = Time.frameCount; l.pendingClock = Time.time;
        }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) { PlayInFixedTime(StringToHash(stateName), layer, fixedTime); }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) {
            float length = LengthOf(stateNameHash);
            Play(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : length > 0 ? fixedTime / length : 0f);
        }
        /// <summary>As Play: the stand-in has no blending, so the new state is current from the next update.</summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateName, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateNameHash, layer, normalizedTime); }
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1, float fixedTime = 0f) { PlayInFixedTime(stateName, layer, fixedTime); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            var l = GetLayer(layerIndex);
            Sync(l);
            return Info(l.hash, l.time, layerIndex);
        }
        AnimatorStateInfo Info(int hash, float time, int layerIndex) {
            var d = Declared(hash);
            var name = d != null ? d.name : NameOf(hash);
            float length = LengthOf(hash);
            return new AnimatorStateInfo {
                m_ShortName = d != null ? StringToHash(d.name) : hash,
                m_FullPath = name != null ? StringToHash(GetLayerName(Math.Max(0, layerIndex)) + "." + name) : hash,
                m_Length = length, m_NormalizedTime = length > 0 ? time / length : 0f,
                m_Speed = d?.speed ?? 1f, m_Loop = d != null && d.loop,
            };
        }

        /// <summary>Takes in pending plays and runs the states' time on by deltaTime (times speed).</summary>
        public void Update(float deltaTime) {
            foreach (var l in layers.Values.ToArray()) {
                Sync(l, true);
                l.time += deltaTime * speedValue * (Declared(l.hash)?.speed ?? 1f);
            }
        }
        /// <summary>Back to the start: parameters to their defaults, each layer in its default state at time 0.</summary>
        public void Rebind() {
            if (values != null)
                foreach (var pair in values) Reset(pair.Value, m_Parameters.FirstOrDefault(d => d.nameHash == pair.Key));
            layers.Clear();
        }
    }
}
