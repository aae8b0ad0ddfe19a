// Stand-in for the Unity engine: Time, Application, Debug, Screen, SystemInfo, scenes, attributes and enums.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        static float s_time, s_delta, s_unscaledTime;
        static int s_frame;
        internal static float s_levelLoadTime;
        public static float deltaTime => s_delta * timeScale;
        public static float unscaledDeltaTime => s_delta;
        public static float time => s_time;
        public static float unscaledTime => s_unscaledTime;
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        public static float realtimeSinceStartup => (float)Engine.Now;
        public static int frameCount => s_frame;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        internal static void BeginFrame(float delta) { s_delta = delta; s_time += delta * timeScale; s_unscaledTime += delta; s_frame++; }
        internal static void Reset() { s_time = s_delta = s_unscaledTime = s_levelLoadTime = 0f; s_frame = 0; timeScale = 1f; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        internal static string s_persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin");
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static string persistentDataPath => s_persistentDataPath;
        /// <summary>The player points this at src/StreamingAssets (absent there: a folder with nothing in it).</summary>
        public static string streamingAssetsPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string absoluteURL { get; set; } = "";
        public static string identifier { get; set; } = "com.standin.app";
        public static string version { get; set; } = "1.0.0";
        public static bool isFocused { get; set; } = true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The URLs the app asked the system to open, in order (the stand-in opens nothing).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("[Application] OpenURL " + url); }
        public static void Quit() => Quit(0);
        /// <summary>
        /// The exit code is ignored in this stub: a quit broadcasts OnApplicationQuit once and sets
        /// a flag, while Unity ends the player process with that code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.Broadcast("OnApplicationQuit");
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        /// <summary>Set by the player or a test; a development build logs more.</summary>
        public static bool isDebugBuild { get; set; }
        static readonly object s_lock = new object();
        static void Write(LogType type, string text, string trace)
        {
            lock (s_lock) Console.Out.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.RaiseLog(text, trace ?? "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", null);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", null);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", null);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 96f;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fresh random value on each run in this stub, while Unity returns an identifier that
        /// stays the same for the device across runs.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; } = Guid.NewGuid().ToString("N");
        public static int processorCount => Environment.ProcessorCount;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    /// <summary>
    /// These constructors keep nothing in this stub, while Unity's versions store their arguments
    /// in public fields (header, height, tooltip, min and max).
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int m_handle;
        readonly string m_name;
        readonly int m_buildIndex;
        internal Scene(int handle, string name, int buildIndex) { m_handle = handle; m_name = name; m_buildIndex = buildIndex; }
        public string name => m_name;
        public int buildIndex => m_buildIndex;
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        // As Unity: an exception in one listener is logged and the others still run.
        internal static void RaiseLoaded(Scene s) => Raise(sceneLoaded, s, LoadSceneMode.Single);
        internal static void RaiseUnloaded(Scene s) => Raise(sceneUnloaded, s);
        static void Raise(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (var listener in d.GetInvocationList())
            {
                try { listener.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
        internal static void ResetEvents() { sceneLoaded = null; sceneUnloaded = null; }
        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle, Engine.ActiveSceneName, Engine.ActiveSceneIndex);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored in this stub, so an additive load is requested just as a single one
        /// is, while Unity keeps the loaded scenes for Additive.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Engine.RequestLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestLoad(Engine.SceneIndexOf(sceneName));
    }
}
