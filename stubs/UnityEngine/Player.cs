// Stand-in for Unity's player services, written for this project: Time, Input, Debug,
// Application, PlayerPrefs (kept in a file), Screen, SystemInfo, Resources and SceneManager.
// Settings come from environment variables (README): PLAYER_DATA is persistentDataPath,
// PLAYER_ASSETS the folder holding Resources/ and StreamingAssets/, PLAYER_VERSION the version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// The step is fixed and anyone may set it, and time and frameCount move only through
        /// Advance; Unity measures deltaTime each frame and exposes it read-only.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 30f;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        internal static void Advance() { time += deltaTime; frameCount++; }
    }

    public enum KeyCode { None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305, LeftAlt = 308, Mouse0 = 323, Mouse1, Mouse2 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    /// <summary>Keys, buttons and the pointer as the start's typed commands set them, for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static void Press(KeyCode key) { down.Add(key); held.Add(key); }
        public static void Release(KeyCode key) { held.Remove(key); up.Add(key); }
        /// <summary>Keeps a key down across frames (a long press), until Release.</summary>
        public static void Hold(KeyCode key) { held.Add(key); up.Remove(key); }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        internal static void EndFrame()
        {
            up.Clear();
            // A key given by Press counts as down for one frame and up the next, unless Hold keeps
            // it held.
            foreach (var k in down) { held.Remove(k); up.Add(k); }
            down.Clear();
            axes.Clear(); mouseScrollDelta = Vector2.zero; touches = new Touch[0];
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An axis reads 0 unless SetAxis gave it a value this frame, and unknown names also give
        /// 0; Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0; }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where the log goes; the start prints it, tests may read it.</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.Error.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
        public static void Log(object message) { Sink(LogType.Log, message?.ToString()); }
        public static void LogWarning(object message) { Sink(LogType.Warning, message?.ToString()); }
        public static void LogError(object message) { Sink(LogType.Error, message?.ToString()); }
        public static void LogException(Exception e) { Sink(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
    }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        static string Setting(string name, string fallback) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
        static string Assets { get { return Path.GetFullPath(Setting("PLAYER_ASSETS", AppContext.BaseDirectory)); } }

        public static string persistentDataPath { get { var p = Path.GetFullPath(Setting("PLAYER_DATA", Path.Combine(Environment.CurrentDirectory, "data"))).TrimEnd('/'); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath { get { return Path.Combine(Assets, "StreamingAssets"); } }
        public static string dataPath { get { return Assets; } }
        public static string version { get { return Setting("PLAYER_VERSION", "5.1.0"); } }
        public static string identifier { get { return "com.pelvania.app"; } }
        /// <summary>
        /// This is always English here, whereas Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        /// <summary>Set by the start: ends the player.</summary>
        public static Action OnQuit = () => Environment.Exit(0);
        /// <summary>
        /// The URL is only printed, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        public static void Quit() { Console.WriteLine("Quit"); OnQuit(); }
        /// <summary>
        /// The exit code is ignored, unlike Unity, which passes it to the ending process.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;
        static Dictionary<string, string> Values
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (values == null || file != f)
                {
                    file = f;
                    values = File.Exists(f) ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(f)) : new Dictionary<string, string>();
                }
                return values;
            }
        }
        /// <summary>
        /// Every Set writes the whole file at once, while Unity keeps changes in memory until Save
        /// or quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        /// <summary>Drops what is held in memory, so the next read comes from the file.</summary>
        internal static void Forget() { values = null; }
        public static void Save() { File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(Values)); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }
    public static class SystemInfo
    {
        /// <summary>
        /// This is the machine name here, not the device-derived identifier Unity gives.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
    }

    /// <summary>Loads from Resources/ beside the player, and prefabs from the start's table.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Func<Object>> Table = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var o) && type.IsInstanceOfType(o)) return o;
            if (Table.TryGetValue(path, out var make))
            {
                bool was = Runtime.BuildingAssets;
                Runtime.BuildingAssets = true;
                try { o = make(); } finally { Runtime.BuildingAssets = was; }
            }
            else
            {
                var file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Folder, path)))
                    ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Folder, path)), Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                if (file == null) return null;
                // Only textures and sprites are decoded from files, and any other file becomes a
                // TextAsset of its bytes.
                if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    o = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                }
                else o = new TextAsset(File.ReadAllBytes(file));
            }
            if (o != null) { o.name = Path.GetFileName(path); loaded[path] = o; }
            return type.IsInstanceOfType(o) ? o : null;
        }
        /// <summary>
        /// This frees nothing, and the loaded cache keeps every asset; Unity's version unloads
        /// unreferenced assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    /// <summary>Loads the scenes of the start's table by build index, at the end of the frame.</summary>
    public static class SceneManager
    {
        public static readonly Dictionary<int, (string name, Action build)> Table = new Dictionary<int, (string, Action)>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        static Scene active = new Scene { buildIndex = -1, name = "" };
        static int pending = -1;
        internal static bool loadPending { get { return pending >= 0; } }

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(int buildIndex)
        {
            if (Table.ContainsKey(buildIndex)) pending = buildIndex;
            else Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
        }
        /// <summary>
        /// The mode is ignored, so Additive still unloads the active scene, unlike Unity, which
        /// keeps it.
        /// </summary>
        public static void LoadScene(int buildIndex, LoadSceneMode mode) { LoadScene(buildIndex); }
        /// <summary>
        /// An unknown name throws InvalidOperationException from First here, whereas Unity only
        /// logs an error.
        /// </summary>
        public static void LoadScene(string name) { pending = Table.First(t => t.Value.name == name).Key; }

        internal static void LoadPendingScene()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            Runtime.UnloadScene();
            active = new Scene { buildIndex = index, name = Table[index].name };
            Runtime.Build(Table[index].build);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset() { active = new Scene { buildIndex = -1, name = "" }; pending = -1; sceneLoaded = null; }
    }
}

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }
}

namespace UnityEngine
{
    /// <summary>Android's Java bridge: there is no Java here, so calls do nothing and return defaults.</summary>
    public class AndroidJavaObject : System.IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
}
