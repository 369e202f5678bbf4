// Stand-in for Unity's UnityEngine.SceneManagement: a loaded scene is recorded at once and completes
// at the next frame, when sceneLoaded is raised; a listener (the host) creates the scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        SceneManager.SceneData Data { get { return SceneManager.Data(handle); } }
        public string name { get { return Data != null ? Data.Name : null; } }
        /// <summary>
        /// Unity gives the asset path of the scene here, not its name.
        /// </summary>
        public string path { get { return name; } }
        /// <summary>
        /// This is the scene's order of loading, starting at 0 for the first scene, not its place
        /// in the build settings.
        /// </summary>
        public int buildIndex { get { return handle - 1; } }
        public bool isLoaded { get { return Data != null && Data.Loaded; } }
        public bool IsValid() { return Data != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects() {
            var h = handle;
            return Engine_SceneObjects().Where(g => g.transform.parent == null && SceneManager.HandleOf(g) == h).ToArray();
        }
        static IEnumerable<GameObject> Engine_SceneObjects() { return Engine.SceneObjects(); }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
    }

    public static class SceneManager {
        internal class SceneData { public int Handle; public string Name; public bool Loaded; public AsyncOperation Operation; public LoadSceneMode Mode; }
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Dictionary<GameObject, int> rootScenes = new Dictionary<GameObject, int>();
        static int nextHandle;
        static int activeHandle;
        static int loadingHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData Data(int handle) { return scenes.FirstOrDefault(s => s.Handle == handle); }
        internal static void Assign(GameObject go) { rootScenes[go] = loadingHandle != 0 ? loadingHandle : activeHandle; }
        internal static int HandleOf(GameObject go) {
            return rootScenes.TryGetValue(go.transform.root.gameObject, out var h) ? h : activeHandle;
        }
        internal static Scene SceneOf(GameObject go) { return new Scene(HandleOf(go)); }

        internal static void Clear() {
            scenes.Clear(); rootScenes.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            nextHandle = 0; loadingHandle = 0;
            activeHandle = Add("Main", LoadSceneMode.Single).Handle;
            scenes[0].Loaded = true;
        }
        static SceneManager() { Clear(); }

        static SceneData Add(string name, LoadSceneMode mode) {
            var s = new SceneData { Handle = ++nextHandle, Name = name, Mode = mode, Operation = new AsyncOperation() };
            scenes.Add(s);
            return s;
        }

        public static int sceneCount { get { return scenes.Count; } }
        /// <summary>
        /// This counts the scenes recorded so far, not the scenes in the build settings as in
        /// Unity.
        /// </summary>
        public static int sceneCountInBuildSettings { get { return scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index].Handle); }
        public static Scene GetSceneByName(string name) { var s = scenes.FirstOrDefault(x => x.Name == name); return new Scene(s != null ? s.Handle : 0); }
        public static Scene GetActiveScene() { return new Scene(activeHandle); }
        public static bool SetActiveScene(Scene scene) {
            if (!scene.isLoaded) return false;
            var old = activeHandle; activeHandle = scene.handle;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
            // Any name is accepted and recorded, while Unity rejects a scene not in the build
            // settings with an error.
            return Add(sceneName, mode).Operation;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) {
            var s = scenes.FirstOrDefault(x => x.Name == sceneName);
            var op = new AsyncOperation();
            // The scene is removed and the operation completed at once, even for the last loaded
            // scene, which Unity refuses to unload.
            if (s != null) Unload(s);
            op.Complete();
            return op;
        }
        static void Unload(SceneData s) {
            foreach (var root in new Scene(s.Handle).GetRootGameObjects()) Engine.DestroyNow(root);
            scenes.Remove(s);
            sceneUnloaded?.Invoke(new Scene(s.Handle));
        }

        /// <summary>Called by the stand-in's frame: loads that were asked for complete now.</summary>
        internal static void CompletePendingLoads() {
            foreach (var s in scenes.Where(x => !x.Loaded).ToArray()) {
                if (s.Mode == LoadSceneMode.Single)
                    foreach (var other in scenes.Where(x => x != s).ToArray()) Unload(other);
                s.Loaded = true;
                if (s.Mode == LoadSceneMode.Single) activeHandle = s.Handle;
                loadingHandle = s.Handle;
                try { sceneLoaded?.Invoke(new Scene(s.Handle), s.Mode); }
                finally { loadingHandle = 0; }
                s.Operation.Complete();
            }
        }
    }
}
