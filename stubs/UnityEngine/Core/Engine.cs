// Stand-in for the Unity engine: the frame loop, scenes, object lifecycle and messages. Engine is not a Unity API;
// the player and the tests drive the app through it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const int DontDestroyScene = -1;
        static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Transform> s_roots = new List<Transform>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> s_destroyQueue = new List<(Object, double)>();
        static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static int s_activeScene, s_activeIndex = -1, s_nextSceneHandle = 1, s_suspend;
        static int? s_loadingScene, s_pendingLoad;
        static bool s_buildingAssets;
        static double s_lastFrame, s_fixedAccumulator;

        internal static double Now => s_clock.Elapsed.TotalSeconds;
        internal static int SceneForNewObjects => s_loadingScene ?? s_activeScene;
        internal static bool BuildingAssets => s_buildingAssets;
        internal static string ActiveSceneName => s_activeIndex >= 0 ? s_scenes[s_activeIndex].name : "";
        internal static int ActiveSceneIndex => s_activeIndex;
        internal static int ActiveSceneHandle => s_activeScene;

        /// <summary>Hooks of the other stand-in parts into the frame; register them once from a [ModuleInitializer] (Reset keeps them).</summary>
        public static event Action BeforeUpdate, FixedStep, AfterLateUpdate, EndOfFrame, OnReset;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action build) => s_scenes.Add((name, build));

        /// <summary>Objects made inside build are assets (prefabs): outside every scene, never awake, copied by Instantiate.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            bool was = s_buildingAssets;
            s_buildingAssets = true;
            try { return build(); } finally { s_buildingAssets = was; }
        }

        /// <summary>Queues an action to run on the main thread at the start of the next frame (SDK callbacks).</summary>
        public static void Post(Action action) => s_posted.Enqueue(action);

        public static void SetPersistentDataPath(string path) { System.IO.Directory.CreateDirectory(path); Application.s_persistentDataPath = path; PlayerPrefs.Load(); }

        /// <summary>Forgets every object, scene, hook and setting: a fresh player for the next test.</summary>
        public static void Reset()
        {
            foreach (var root in s_roots.ToArray()) if (!root.gameObject.m_destroyed) DestroyGameObject(root.gameObject);
            s_objects.Clear(); s_roots.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear(); s_scenes.Clear();
            while (s_posted.TryDequeue(out _)) { }
            s_activeScene = 0; s_activeIndex = -1; s_loadingScene = null; s_pendingLoad = null; s_suspend = 0;
            QuitRequested = false;
            SceneManager.ResetEvents();
            Application.OpenedURLs.Clear();
            Resources.Reset();
            OnReset?.Invoke();
            Time.Reset();
            s_lastFrame = Now;
        }

        /// <summary>Loads a scene at once (as the player does for the first scene), then runs to its first frame.</summary>
        public static void LoadScene(int buildIndex) { s_pendingLoad = buildIndex; ProcessSceneLoad(); }
        static AsyncOperation s_loadOperation;
        internal static int SceneIndexOf(string name) => s_scenes.FindIndex(s => s.name == name || s.name.EndsWith("/" + name));
        internal static AsyncOperation RequestLoad(int index)
        {
            if (index < 0 || index >= s_scenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded: not in the build settings."); return new AsyncOperation(); }
            s_pendingLoad = index;
            return s_loadOperation = new AsyncOperation();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count && !QuitRequested; i++) Frame(); }
        public static void RunSeconds(float seconds) { double end = Now + seconds; while (Now < end && !QuitRequested) Frame(); }
        /// <summary>Runs frames until the condition holds; false if it does not within the timeout.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            double end = Now + timeoutSeconds;
            while (!condition())
            {
                if (Now > end || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        public static void Frame()
        {
            // With no positive targetFrameRate, frames here are paced at 60 per second, whereas
            // Unity then runs at the platform's default rate.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = s_lastFrame + 1.0 / rate - Now;
            if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = Now;
            Time.BeginFrame((float)Math.Min(now - s_lastFrame, Time.maximumDeltaTime));
            s_lastFrame = now;
            while (s_posted.TryDequeue(out var a)) Guard(a);
            BeforeUpdate?.Invoke();
            s_fixedAccumulator += Time.deltaTime;
            // At most five fixed steps run in one frame here, and leftover time waits in the
            // accumulator; Unity limits catch-up only through maximumDeltaTime.
            for (int n = 0; s_fixedAccumulator >= Time.fixedDeltaTime && n < 5; n++)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                FixedStep?.Invoke();
                // Only started behaviours get FixedUpdate, and Start runs after the fixed steps,
                // so a behaviour's first frame has no FixedUpdate here; Unity calls Start before
                // the first FixedUpdate.
                foreach (var mb in Behaviours()) if (mb.m_started && mb.isActiveAndEnabled) SendMessageTo(mb, "FixedUpdate");
            }
            foreach (var mb in Behaviours())
                if (!mb.m_started && mb.isActiveAndEnabled && !mb.m_destroyed)
                {
                    mb.m_started = true;
                    if (SendMessageTo(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine);
                }
            foreach (var mb in Behaviours()) if (mb.m_started && mb.isActiveAndEnabled) SendMessageTo(mb, "Update");
            ResumeCoroutines(false);
            foreach (var mb in Behaviours()) if (mb.m_started && mb.isActiveAndEnabled) SendMessageTo(mb, "LateUpdate");
            AfterLateUpdate?.Invoke();
            ResumeCoroutines(true);
            EndOfFrame?.Invoke();
            FlushDestroys();
            if (s_pendingLoad.HasValue) ProcessSceneLoad();
        }

        static void FlushDestroys()
        {
            foreach (var d in s_destroyQueue.ToArray())
                if (d.due <= Time.time) { s_destroyQueue.Remove(d); if (!d.obj.m_destroyed) d.obj.DestroyNow(); }
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void ProcessSceneLoad()
        {
            int index = s_pendingLoad.Value;
            s_pendingLoad = null;
            if (index < 0 || index >= s_scenes.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded."); return; }
            Scene old = SceneManager.GetActiveScene();
            foreach (var root in s_roots.ToArray())
                if (root.gameObject.m_scene == s_activeScene && !root.gameObject.m_destroyed) DestroyGameObject(root.gameObject);
            s_destroyQueue.RemoveAll(d => d.obj.m_destroyed);
            if (s_activeIndex >= 0) SceneManager.RaiseUnloaded(old);
            s_activeScene = s_nextSceneHandle++;
            s_activeIndex = index;
            s_loadingScene = s_activeScene;
            Time.s_levelLoadTime = Time.time;
            try { s_scenes[index].build(); }
            finally { s_loadingScene = null; }
            foreach (var root in s_roots.ToArray())
                if (root.gameObject.m_scene == s_activeScene && !root.gameObject.m_isAsset) ActivateNew(root.gameObject);
            // Duplicates that destroyed themselves while the scene woke up are gone before its first frame.
            FlushDestroys();
            SceneManager.RaiseLoaded(SceneManager.GetActiveScene());
            // The operation from RequestLoad completes at the end of the same frame that asked for
            // it, whereas Unity's asynchronous scene loads take further frames.
            s_loadOperation?.Complete();
            s_loadOperation = null;
        }

        internal static void Register(GameObject go) { s_objects.Add(go); s_roots.Add(go.transform); }
        internal static void AddRoot(Transform t) { if (!s_roots.Contains(t)) s_roots.Add(t); }
        internal static void RemoveRoot(Transform t) => s_roots.Remove(t);
        internal static void ReplaceRoot(Transform old, Transform t) { int i = s_roots.IndexOf(old); if (i >= 0) s_roots[i] = t; }
        internal static int RootIndex(Transform t) => s_roots.Where(r => r.gameObject.m_scene == t.gameObject.m_scene).ToList().IndexOf(t);

        static bool IsAsset(GameObject go) => go.transform.root.gameObject.m_isAsset;
        internal static IEnumerable<GameObject> LiveGameObjects() => s_objects.Where(g => !g.m_destroyed && !IsAsset(g)).ToArray();
        static IEnumerable<MonoBehaviour> Behaviours() => LiveGameObjects().SelectMany(g => g.m_components.OfType<MonoBehaviour>().ToArray()).ToArray();

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (var root in s_roots.ToArray())
                {
                    if (root.gameObject.m_destroyed || root.gameObject.m_isAsset || root.name != first) continue;
                    Transform t = slash < 0 ? root : root.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                if (name.StartsWith("/")) return null;
            }
            return LiveGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy)
                ?? (name.Contains("/") ? LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && PathEndsWith(g.transform, name)) : null);
        }
        static bool PathEndsWith(Transform t, string path)
        {
            var parts = path.Split('/');
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent) if (t == null || t.name != parts[i]) return false;
            return true;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            var live = LiveGameObjects().Where(g => g.activeInHierarchy);
            if (type == typeof(GameObject)) return live.ToList<Object>();
            return live.SelectMany(g => g.m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c))).ToList<Object>();
        }

        internal sealed class Suspension : IDisposable { public void Dispose() => s_suspend--; }
        internal static IDisposable SuspendAwake() { s_suspend++; return new Suspension(); }

        static bool Dormant(GameObject go) => s_suspend > 0 || s_loadingScene.HasValue || IsAsset(go);

        internal static void ComponentAdded(Component c)
        {
            if (Dormant(c.gameObject) || !c.gameObject.activeInHierarchy || !(c is MonoBehaviour mb)) return;
            Wake(mb);
        }

        internal static void ActivateNew(GameObject go)
        {
            if (!IsAsset(go) && go.activeInHierarchy) OnHierarchyActiveChanged(go, true);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            if (!mb.m_awoken) { mb.m_awoken = true; SendMessageTo(mb, "Awake"); }
            if (mb.enabled && !mb.m_enabledCalled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) { mb.m_enabledCalled = true; SendMessageTo(mb, "OnEnable"); }
        }
        static void Sleep(MonoBehaviour mb)
        {
            if (mb.m_enabledCalled) { mb.m_enabledCalled = false; SendMessageTo(mb, "OnDisable"); }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (Dormant(go)) return;
            if (active)
            {
                if (!go.activeInHierarchy) return;
                foreach (var c in go.m_components.ToArray()) if (c is MonoBehaviour mb) Wake(mb);
                foreach (Transform child in go.transform.m_children.ToArray()) if (child.gameObject.m_activeSelf) OnHierarchyActiveChanged(child.gameObject, true);
            }
            else
            {
                foreach (Transform child in go.transform.m_children.ToArray()) if (child.gameObject.m_activeSelf) OnHierarchyActiveChanged(child.gameObject, false);
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb) { Sleep(mb); StopAllCoroutines(mb); }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb) || Dormant(b.gameObject)) return;
            if (enabled) Wake(mb); else Sleep(mb);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj.m_destroyQueued && t <= 0f) return;
            obj.m_destroyQueued = true;
            s_destroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            bool wasActive = go.activeInHierarchy && !Dormant(go);
            foreach (Transform child in go.transform.m_children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (var c in go.m_components.ToArray().Reverse()) DestroyComponentCore(c, wasActive);
            go.m_destroyed = true;
            if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
            s_roots.Remove(go.transform);
            s_objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            DestroyComponentCore(c, c.gameObject.activeInHierarchy && !Dormant(c.gameObject));
            c.gameObject.m_components.Remove(c);
        }

        static void DestroyComponentCore(Component c, bool active)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (active) Sleep(mb);
                StopAllCoroutines(mb);
                if (mb.m_awoken) SendMessageTo(mb, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_methods)
            {
                if (s_methods.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return s_methods[(type, name)] = m;
            }
        }

        /// <summary>Calls a message method by name (any access level), as Unity does; exceptions are logged.</summary>
        public static object SendMessageTo(object target, string method, object arg = null)
        {
            var m = FindMethod(target.GetType(), method);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationPause, OnApplicationQuit, ...).</summary>
        public static void Broadcast(string method, object arg = null)
        {
            foreach (var mb in Behaviours()) if (!mb.m_destroyed) SendMessageTo(mb, method, arg);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = owner };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_wait = cur;
                if (cur is WaitForSeconds w) co.m_waitUntil = Time.time + w.m_seconds;
                return;
            }
        }

        static void Finish(Coroutine co) { co.m_done = true; s_coroutines.Remove(co); }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                object w = co.m_wait;
                // Any value not checked here, null included, resumes after Update of the next
                // frame, so a yielded WaitForFixedUpdate resumes here after Update rather than
                // after the fixed step as in Unity.
                bool ready = endOfFrame ? w is WaitForEndOfFrame
                    : !(w is WaitForEndOfFrame) && (w is WaitForSeconds ? Time.time >= co.m_waitUntil
                        : w is Coroutine c ? c.m_done
                        : w is AsyncOperation op ? op.isDone
                        : true);
                if (ready) { co.m_wait = null; Advance(co); }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in s_coroutines.ToArray()) if (ReferenceEquals(c.m_owner, owner)) Finish(c);
        }
    }
}
