// The stand-in's own driver, in place of Unity's player loop: it keeps the scene's objects, calls the
// MonoBehaviour messages in Unity's order, runs coroutines, Invoke and delayed Destroy, and advances
// the simulated time by a fixed step each frame. The host and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn {
    public static class Engine {
        /// <summary>Simulated seconds per frame.</summary>
        public const float FrameStep = 1f / 32f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static bool LoadingAsset;
        /// <summary>Exceptions thrown by the scripts' messages and coroutines, logged as Unity logs them.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>False plays the editor: only [ExecuteInEditMode] scripts run, Reset is called on AddComponent.</summary>
        public static bool EditMode { get; set; }
        /// <summary>
        /// Unity's Script Execution Order settings, by script name: among the scripts that start in
        /// one frame, a lower number starts first; the rest count as 0 and keep their order.
        /// </summary>
        public static readonly Dictionary<string, int> ScriptOrder = new Dictionary<string, int>();
        /// <summary>Raised at the end of each frame, after Destroy.</summary>
        public static event Action FrameEnded;

        /// <summary>Forgets every object, coroutine and scene, and rewinds the time: a fresh start.</summary>
        public static void Reset() {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null && !go.destroyed) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); awoken.Clear(); started.Clear();
            coroutines.Clear(); invocations.Clear(); pendingDestroys.Clear(); Exceptions.Clear();
            FrameEnded = null;
            EditMode = false;
            Time.Rewind();
            SceneManager.Clear();
            Resources.ClearCache();
            Application.ResetState();
            InputSimulator.Reset();
            Pointer.Reset();
        }

        internal static void Register(GameObject go) { objects.Add(go); SceneManager.Assign(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name) {
            var key = (type, name);
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[key] = m;
            return m;
        }

        /// <summary>Calls a message such as Awake or Update if the script has it; an exception is logged, as Unity does.</summary>
        internal static object Call(object target, string name, object arg = null) {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            } catch (TargetInvocationException e) {
                LogException(e.InnerException);
                return null;
            }
        }
        internal static void LogException(Exception e) {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static bool SendMessage(GameObject go, string name, object arg) {
            bool any = false;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (FindMethod(b.GetType(), name) != null) { any = true; Call(b, name, arg); }
            return any;
        }

        /// <summary>
        /// Scripts marked ExecuteInEditMode or ExecuteAlways get every message on each Step here,
        /// while Unity's editor calls their Update only when something in the scene changes.
        /// </summary>
        static bool RunsNow(MonoBehaviour b) {
            return !EditMode || b.GetType().IsDefined(typeof(ExecuteInEditMode), true) || b.GetType().IsDefined(typeof(ExecuteAlways), true);
        }

        // ---- components and activation ----
        internal static Component AddComponent(GameObject go, Type type) {
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) {
                if (!(go.transform is RectTransform)) go.ReplaceTransform(new RectTransform());
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && go.GetComponent(t) == null) AddComponent(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (!go.isAsset) {
                if (EditMode && c is MonoBehaviour) Call(c, "Reset");
                Awaken(c as MonoBehaviour);
            }
            return c;
        }

        static void Awaken(MonoBehaviour b) {
            if (b == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy || !RunsNow(b)) return;
            if (awoken.Add(b)) { behaviours.Add(b); Call(b, "Awake"); }
            if (b.isActiveAndEnabled && !b.destroyed) Call(b, "OnEnable");
        }

        internal static HashSet<Behaviour> ActiveBehaviours(GameObject go) {
            return new HashSet<Behaviour>(go.SelfAndDescendants().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => awoken.Contains(b) && b.isActiveAndEnabled));
        }

        internal static void ActivationChanged(GameObject go, HashSet<Behaviour> before) {
            if (go.isAsset) return;
            foreach (var g in go.SelfAndDescendants().ToArray())
                foreach (var b in g.components.OfType<MonoBehaviour>().ToArray()) {
                    if (b.destroyed || !RunsNow(b)) continue;
                    if (before.Contains(b)) {
                        if (!b.isActiveAndEnabled) { Call(b, "OnDisable"); }
                    } else if (g.activeInHierarchy) {
                        if (!awoken.Contains(b)) Awaken(b);
                        else if (b.isActiveAndEnabled) Call(b, "OnEnable");
                    }
                    if (!g.activeInHierarchy) StopCoroutines(b, c => true);
                }
        }

        internal static void EnabledChanged(Behaviour b, bool wasActive) {
            var mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject == null || mb.gameObject.isAsset || !RunsNow(mb)) return;
            if (!awoken.Contains(mb)) { Awaken(mb); return; }
            if (wasActive && !b.isActiveAndEnabled) Call(b, "OnDisable");
            else if (!wasActive && b.isActiveAndEnabled) Call(b, "OnEnable");
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) {
            if (EditMode) { Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead."); return; }
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            if (obj is Transform t && !t.gameObject.destroyed) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            if (obj is GameObject go) {
                foreach (var g in go.SelfAndDescendants().Reverse().ToArray())
                    foreach (var c in g.components.ToArray()) DestroyComponent(c);
                foreach (var g in go.SelfAndDescendants().ToArray()) { g.destroyed = true; objects.Remove(g); }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            } else if (obj is Component c) {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            } else {
                if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c) {
            if (c is MonoBehaviour b) {
                if (awoken.Contains(b)) {
                    if (b.isActiveAndEnabled) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                StopCoroutines(b, x => true);
                CancelInvoke(b, null);
                awoken.Remove(b); started.Remove(b); behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // ---- coroutines and Invoke ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName };
            c.Stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner && which(c)).ToArray()) { c.Done = true; coroutines.Remove(c); }
        }

        /// <summary>Runs the coroutine until its next yield and records what it waits for.</summary>
        static void Advance(Coroutine c) {
            while (!c.Done) {
                var top = c.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { LogException(e); more = false; c.Stack.Clear(); }
                if (c.Done) return;
                if (!more) {
                    if (c.Stack.Count > 0) c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                c.Waiting = y;
                c.ResumeAt = y is WaitForSeconds w ? Time.time + w.m_Seconds : 0f;
                c.WaitFrame = Time.frameCount;
                return;
            }
        }
        static void Finish(Coroutine c) { c.Done = true; coroutines.Remove(c); }

        static bool Ready(Coroutine c, bool endOfFrame) {
            var y = c.Waiting;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (y is WaitForSeconds) return Time.time >= c.ResumeAt;
            if (y is CustomYieldInstruction custom) return !custom.keepWaiting;
            if (y is Coroutine other) return other.Done;
            if (y is AsyncOperation op) return op.isDone;
            return Time.frameCount > c.WaitFrame;
        }

        static void ResumeCoroutines(bool endOfFrame) {
            foreach (var c in coroutines.ToArray())
                if (!c.Done && Ready(c, endOfFrame)) Advance(c);
        }

        class Invocation { public MonoBehaviour Owner; public string Method; public float Due; public float Repeat; }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat) {
            invocations.Add(new Invocation { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) {
            invocations.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }
        internal static bool IsInvoking(MonoBehaviour owner, string method) {
            return invocations.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        // ---- frames ----
        /// <summary>One frame: time advances, Start, Update, Invoke, coroutines, LateUpdate, end of frame, Destroy.</summary>
        public static void Step() {
            // Step calls no FixedUpdate and runs no physics step, both of which Unity's player
            // loop runs on its fixed timestep.
            Time.Advance(FrameStep);
            SceneManager.CompletePendingLoads();
            // Only Start is sorted by ScriptOrder; the Update and LateUpdate loops below follow
            // the order in which scripts woke, whereas Unity's Script Execution Order also orders
            // Update and LateUpdate.
            foreach (var b in behaviours.OrderBy(x => ScriptOrder.TryGetValue(x.GetType().Name, out var order) ? order : 0).ToArray())
                if (!b.destroyed && b.isActiveAndEnabled && RunsNow(b) && started.Add(b) && Call(b, "Start") is IEnumerator routine)
                    StartCoroutine(b, routine, "Start"); // a Start that yields runs as a coroutine, as in Unity
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled && started.Contains(b)) Call(b, "Update");
            foreach (var i in invocations.Where(i => Time.time >= i.Due).ToArray()) {
                if (i.Owner.destroyed) { invocations.Remove(i); continue; }
                if (i.Repeat > 0) i.Due += i.Repeat; else invocations.Remove(i);
                // A method name the script lacks is skipped here without a message, where Unity's
                // Invoke logs an error that the method couldn't be called.
                Call(i.Owner, i.Method);
            }
            ResumeCoroutines(false);
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled && started.Contains(b)) Call(b, "LateUpdate");
            // End-of-frame coroutines resume before the due Destroy calls below, so they still
            // find objects destroyed this frame; in Unity that destruction comes before rendering
            // and WaitForEndOfFrame after it.
            ResumeCoroutines(true);
            foreach (var d in pendingDestroys.Where(d => Time.time >= d.Value).ToArray()) {
                pendingDestroys.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
            FrameEnded?.Invoke();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Step(); }
        /// <summary>Runs frames until the given simulated seconds have passed.</summary>
        public static void Wait(float seconds) {
            var end = Time.time + seconds;
            do Step(); while (Time.time < end);
        }

        /// <summary>The editor's call of OnValidate after a value is changed in the inspector.</summary>
        public static void Validate(Object target) { Call(target, "OnValidate"); }
    }
}
