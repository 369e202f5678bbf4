using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: creates the first scene's GameLoader, creates each loaded scene's root objects
/// from their views, runs frames and hands typed commands to the engine stand-in as a player's input.
/// </summary>
public class GameHost {
    /// <summary>The views under Resources that make each scene's root objects, in the order they are created.</summary>
    public static readonly Dictionary<string, string[]> SceneRoots = new Dictionary<string, string[]> {
        { "DevelopUI", new[] { "Scenes/DataManager", "Scenes/Player", "Scenes/Social", "UI/GUIManager", "UI/HUD", "UI/UIMainInterface", "UI/SoaringText", "Scenes/Tutorial", "Scenes/SpecialOffers", "Scenes/Store" } },
        { "main decor", new[] { "Scenes/GameCamera", "Scenes/Map" } },
    };

    /// <summary>The project's Script Execution Order: the map's cells are laid out before the player's save applies the areas;
    /// the achievements listen before the player's first load.</summary>
    public static readonly Dictionary<string, int> ScriptOrder = new Dictionary<string, int> {
        { "MapSimple", -100 },
        { "AchievementManager", -50 },
    };

    /// <summary>What the editor's tools made in a scene's views before the scene was saved, by view: run in edit mode on the
    /// view, handed over inactive, which the tool opens.</summary>
    public static readonly Dictionary<string, Action<GameObject>> EditorTools = new Dictionary<string, Action<GameObject>> {
        { "Scenes/Map", map => {
            // Open in the editor, the areas know their transforms before the manager's OnEnable looks at them.
            foreach (var area in map.GetComponentsInChildren<Area>(true)) area.Transform = area.transform;
            map.SetActive(true);
            map.GetComponentInChildren<AreaManager>().GenerateBorders();
        } },
    };

    readonly TextWriter output;

    public GameHost(TextWriter output) { this.output = output; }

    /// <summary>A fresh start: the game's servers come up on this machine, the first scene holds GameLoader; one frame lets the scenes it asks for load.</summary>
    public void Start() {
        Engine.Reset();
        DropStaleHandlers();
        foreach (var order in ScriptOrder) Engine.ScriptOrder[order.Key] = order.Value;
        PlayerPrefs.Reload();
        RuntimeInitialize();
        ProfileServer.Listen();
        BannerServer.Listen();
        SceneManager.sceneLoaded += OnSceneLoaded;
        new GameObject("GameLoader").AddComponent<GameLoader>();
        Engine.Step();
    }

    /// <summary>
    /// A start after another in the same program (the tests'): the handlers that the objects the reset
    /// destroyed left on the scripts' static events go, as a fresh program has none.
    /// </summary>
    static void DropStaleHandlers() {
        foreach (var type in typeof(GameLoader).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && field.GetValue(null) is Delegate handlers)
                    field.SetValue(null, Delegate.Combine(handlers.GetInvocationList()
                        .Where(h => !IsStale(h.Target)).ToArray()));
    }

    /// <summary>A handler's target is stale when it is a destroyed object, or a closure (a lambda's captured
    /// variables) that holds one.</summary>
    static bool IsStale(object target) {
        if (target is UnityEngine.Object o) return o == null;
        if (target == null || !target.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return false;
        return target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Any(f => IsStale(f.GetValue(target)));
    }

    static bool initialized;

    /// <summary>As Unity does once when the game loads: the scripts' [RuntimeInitializeOnLoadMethod] methods.</summary>
    static void RuntimeInitialize() {
        if (initialized) return;
        initialized = true;
        foreach (var type in typeof(GameLoader).Assembly.GetTypes())
            foreach (var method in type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) method.Invoke(null, null);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        if (!SceneRoots.TryGetValue(scene.name, out var views)) return;
        foreach (var view in views) {
            var prefab = Resources.Load<GameObject>(view);
            if (prefab == null) { Debug.LogError("No view " + view); continue; }
            if (!EditorTools.TryGetValue(view, out var tool)) { UnityEngine.Object.Instantiate(prefab).name = prefab.name; continue; }
            // As the editor: the view opened in edit mode, the tool run on it, the result saved and played.
            Engine.EditMode = true;
            prefab.SetActive(false);
            var edited = UnityEngine.Object.Instantiate(prefab);
            prefab.SetActive(true);
            tool(edited);
            Engine.EditMode = false;
            UnityEngine.Object.Instantiate(edited).name = prefab.name;
            UnityEngine.Object.DestroyImmediate(edited);
        }
    }

    /// <summary>Runs one typed command; false once the game should end.</summary>
    public bool Execute(string line) {
        var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0]) {
            case "tap":
                if (!Pointer.Tap(Find(arg))) output.WriteLine("can't tap " + arg);
                Engine.Step();
                break;
            case "drag":
                var paths = arg.Split(' ');
                if (paths.Length != 2 || !Pointer.Drag(Find(paths[0]), Find(paths[1]))) output.WriteLine("can't drag " + arg);
                Engine.Step();
                break;
            case "wait":
                if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Engine.Wait(seconds);
                else output.WriteLine("wait SECONDS");
                break;
            case "screen":
                PrintScreen();
                break;
            case "turn":
                // The device turned between landscape and portrait.
                int width = Screen.width;
                Screen.width = Screen.height;
                Screen.height = width;
                Engine.Step();
                break;
            case "quit":
                Quit();
                return false;
            default:
                output.WriteLine("commands: tap PATH, drag PATH PATH, wait SECONDS, screen, turn, quit");
                break;
        }
        if (Application.hasQuit) Quit();
        return !Application.hasQuit;
    }

    /// <summary>As Unity quits: every script hears OnApplicationQuit.</summary>
    static void Quit() {
        for (int i = 0; i < SceneManager.sceneCount; i++)
            foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                root.BroadcastMessage("OnApplicationQuit", SendMessageOptions.DontRequireReceiver);
    }

    static GameObject Find(string path) {
        if (path.Length == 0) return null;
        // NAME#N: the N-th of the active objects that `screen` lists under the same path (list entries share a name).
        var parts = path.Split('/');
        int first = Array.FindIndex(parts, p => p.Contains('#'));
        if (first < 0) return GameObject.Find(path);
        // At the path's start, the scenes' root objects are the ones that share the name.
        var t = first > 0 ? GameObject.Find(string.Join("/", parts, 0, first))?.transform : null;
        for (int i = first; i < parts.Length && (t != null || i == 0); i++) {
            int hash = parts[i].LastIndexOf('#');
            if (hash < 0 || !int.TryParse(parts[i].Substring(hash + 1), out var n)) { t = t == null ? GameObject.Find(parts[i])?.transform : t.Find(parts[i]); continue; }
            var siblings = t != null ? Enumerable.Cast<Transform>(t) : Enumerable.Range(0, SceneManager.sceneCount)
                .SelectMany(s => SceneManager.GetSceneAt(s).GetRootGameObjects()).Select(g => g.transform);
            t = null;
            foreach (var child in siblings)
                if (child.name == parts[i].Substring(0, hash) && child.gameObject.activeInHierarchy && --n == 0) { t = child; break; }
        }
        return t?.gameObject;
    }

    public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>What a player would see: each active object that shows a text or takes a tap, by path.</summary>
    public void PrintScreen() {
        output.WriteLine("== screen at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s");
        for (int i = 0; i < SceneManager.sceneCount; i++) {
            var scene = SceneManager.GetSceneAt(i);
            output.WriteLine("scene " + scene.name + (scene.isLoaded ? "" : " (loading)"));
            foreach (var root in scene.GetRootGameObjects().Where(g => g.activeInHierarchy))
                foreach (var line in Describe(root.transform)) output.WriteLine("  " + line);
        }
        if (Camera.main != null) output.WriteLine("camera at " + Camera.main.transform.position);
    }

    static IEnumerable<string> Describe(Transform t) {
        if (!t.gameObject.activeInHierarchy) yield break;
        var shown = new List<string>();
        var text = t.GetComponent<Text>();
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) shown.Add("\"" + text.text.Replace("\n", " ") + "\"");
        var button = t.GetComponent<Button>();
        if (button != null && button.enabled) shown.Add(button.interactable ? "[button]" : "[button, off]");
        var toggle = t.GetComponent<Toggle>();
        if (toggle != null) shown.Add(toggle.isOn ? "[on]" : "[off]");
        var collider = t.GetComponent<Collider>();
        if (collider != null && collider.enabled) shown.Add("[on the map at " + t.position + "]");
        if (t.parent == null || shown.Count > 0) yield return PathOf(t) + (shown.Count > 0 ? " " + string.Join(" ", shown) : "");
        foreach (Transform child in t)
            foreach (var line in Describe(child)) yield return line;
    }
}
