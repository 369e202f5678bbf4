// Stand-in for Unity's UnityEngine.Application, Screen, SystemInfo and PlayerPrefs. The player's data
// folder and the PlayerPrefs file lie in the working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10, Russian = 30, German = 15, French = 14, Spanish = 34, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application {
        static bool quit;
        public static bool isPlaying { get { return !StandIn.Engine.EditMode; } }
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Always true here, whatever platform is set to; Unity reports true only on mobile
        /// platforms.
        /// </summary>
        public static bool isMobilePlatform { get { return true; } }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); } }
        public static string persistentDataPath {
            get { var p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"); Directory.CreateDirectory(p); return p; }
        }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string identifier { get; set; } = "com.mimenia.port";
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Port";
        public static string companyName { get; set; } = "Mimenia";
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Always NotReachable here; Unity reports the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        /// <summary>True once a script has asked to quit; the host ends then.</summary>
        public static bool hasQuit { get { return quit; } }
        public static string lastOpenedURL { get; private set; }
        public static void Quit() { quit = true; }
        /// <summary>
        /// Nothing is opened here: the URL is only recorded and logged, where Unity hands it to the
        /// system to open.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL " + url); }
        internal static void ResetState() { quit = false; lastOpenedURL = null; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        /// <summary>
        /// A fixed 160 here, unlike Unity, which reports the device's screen density.
        /// </summary>
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class SystemInfo {
        public static string deviceUniqueIdentifier { get; set; } = "standin-device";
        public static string deviceModel { get { return "Stand-in"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return 2048; } }
    }

    /// <summary>Kept in PlayerPrefs.json in the working folder.</summary>
    public static class PlayerPrefs {
        public static string FilePath = "PlayerPrefs.json";
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values {
            get {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        static void Put(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static void SetString(string key, string value) { Put(key, value); }
        public static void SetInt(string key, int value) { Put(key, value); }
        public static void SetFloat(string key, float value) { Put(key, value); }
        public static string GetString(string key, string defaultValue = "") {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static int GetInt(string key, int defaultValue = 0) {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f) {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// Only this call writes the file here; Unity also writes PlayerPrefs when the application
        /// quits.
        /// </summary>
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
        /// <summary>Forgets what is in memory, so the next read comes from the file, as at a new start.</summary>
        public static void Reload() { values = null; }
    }
}
