// Stand-in for UnityEngine.Time, Debug, Application, Cursor and Screen (the engine is not available here).
// The frame loop in Engine.cs advances the clock; persistentDataPath comes from the GAME_DATA_PATH setting.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// These are writable fields here; in Unity they are properties, and time, deltaTime and
        /// frameCount are read-only.
        /// </summary>
        public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f, fixedTime, timeScale = 1f;
        public static float unscaledTime, unscaledDeltaTime = 0.02f, realtimeSinceStartup, maximumDeltaTime = 0.3333333f;
        public static int frameCount;
        public static bool inFixedTimeStep;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static float levelLoadTime;
        /// <summary>
        /// Returns deltaTime unchanged; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        internal static void Reset()
        {
            time = fixedTime = unscaledTime = realtimeSinceStartup = levelLoadTime = 0; frameCount = 0;
            deltaTime = fixedDeltaTime = unscaledDeltaTime = 0.02f; timeScale = 1f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild = true;
        public static event Action<string, LogType> LogWritten;
        static void Write(object m, LogType t)
        {
            string s = m == null ? "Null" : m.ToString();
            LogWritten?.Invoke(s, t);
            if (t == LogType.Log) Console.Out.WriteLine(s); else Console.Out.WriteLine(t + ": " + s);
        }
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
        public static void LogException(Exception e) { StandIn.Engine.LogException(e); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, OSXPlayer, WindowsEditor, LinuxEditor }

    public static class Application
    {
        static string DataRoot
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".airships");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string persistentDataPath { get { return DataRoot; } }
        public static string dataPath { get { string p = Path.Combine(DataRoot, "Assets"); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string version = "1.0";
        public static string productName = "airships";
        public static bool isEditor = false, isPlaying = true, runInBackground;
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always LinuxPlayer whatever the host system; Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool quitRequested;
        /// <summary>
        /// Only sets quitRequested; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
        /// <summary>
        /// Only logs the URL; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }
    public static class Screen
    {
        /// <summary>
        /// Fixed, writable values; Unity reports the real display size and keeps width and height
        /// read-only.
        /// </summary>
        public static int width = 1280, height = 720;
        public static bool fullScreen;
        public static float dpi = 96f;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public int value;
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        /// <summary>
        /// A name not in the table is parsed as "layerN" or a bare number, e.g. "layer9" gives 9;
        /// Unity returns -1 for any layer name it has not defined.
        /// </summary>
        public static int NameToLayer(string n) { int i = Array.IndexOf(names, n); if (i >= 0) return i; return int.TryParse(n.Replace("layer", ""), out int k) ? k : -1; }
        /// <summary>
        /// A layer past the table gives "layer" plus its number, e.g. 9 gives "layer9"; Unity gives
        /// an empty string for an unnamed layer.
        /// </summary>
        public static string LayerToName(int l) { return l >= 0 && l < names.Length ? names[l] : "layer" + l; }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    /// <summary>
    /// The constructor arguments are dropped; Unity's RangeAttribute keeps them in its min and max
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int l) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string n) { } }
}
