// Stand-in for the Unity engine, written for this project: Debug, Application, Screen, Cursor,
// PlayerPrefs (in the data folder), Resources (text files shipped under src/Resources, prefabs the host
// registered, blank placeholders for missing art), SceneManager and the attributes. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Logging reaches the host through EngineHost.Log, PlayerPrefs rereads and rewrites its whole
    /// file on each call, and Resources caches by path the assets the host registers and the
    /// placeholders it makes.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { EngineHost.Log?.Invoke(message == null ? "Null" : message.ToString()); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogError(object message) { Log("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string dataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string version = "1.0";
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate = -1;
        /// <summary>
        /// Only logs, where Unity closes the running player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    // A key and its value a line, in a file in the data folder (not a .txt, which the save list would
    // show), so they outlast the run.
    public static class PlayerPrefs
    {
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs"); } }
        static Dictionary<string, string> Values()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath)) foreach (string line in File.ReadAllLines(FilePath)) values[line.Split('\t')[0]] = line.Split('\t')[1];
            return values;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values().TryGetValue(key, out string s) ? s : defaultValue; }
        public static void SetString(string key, string value)
        {
            Dictionary<string, string> values = Values();
            values[key] = value;
            File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "\t" + pair.Value));
        }
        public static void Save() { }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        // Paths are matched without regard to case.
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        // The folder that holds src/Resources at run time.
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Register(string path, Object asset) { loaded[path] = asset; }
        internal static Object Registered(string path) { return loaded.TryGetValue(path, out Object found) ? found : null; }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out Object found) && type.IsInstanceOfType(found)) return found;
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (Directory.Exists(dir) && type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }))
                    return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            // Missing art: a blank placeholder that stays the same for the same path.
            Object blank;
            // Where Unity gives null for a path it cannot find, this stub gives an object from
            // EngineHost.Prefab or a new instance of the asked type.
            if (type == typeof(Object) || type == typeof(GameObject)) blank = EngineHost.Prefab(path);
            else if (type.IsAbstract || type == typeof(TextAsset)) return null;
            else blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            loaded[path] = blank;
            return blank;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        // The scene is cleared and built again at the end of the frame.
        public static void LoadScene(int buildIndex) { Engine.sceneToLoad = new Scene { name = "Scene" + buildIndex, buildIndex = buildIndex }; }
        public static void LoadScene(string name) { Engine.sceneToLoad = new Scene { name = name }; }
    }
}
