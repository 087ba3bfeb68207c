// Stand-in for the engine's player loop (the engine is not available here). The host program and the
// tests drive it: Frame() runs fixed steps, Update, coroutines, Invoke, LateUpdate, OnGUI, the end of
// the frame and the destroy queue, as the engine does. Lifecycle messages are found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static int buildingAssets;
        static int deferDepth;
        static readonly List<GameObject> deferred = new List<GameObject>();
        static float fixedAccumulator;
        static bool updating;   // Update calls are running: a yield null made in them waits for the next frame

        /// <summary>Runs after each fixed step's FixedUpdate calls (physics).</summary>
        public static event Action PhysicsStep;
        /// <summary>Runs at the start of each frame, before Update (network message pump).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Exceptions that the engine caught and logged, as the engine does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static float FrameTime = 0.02f;
        /// <summary>
        /// Marks the code run for this process's own player (its input, its client's network callbacks) where a server
        /// of another copy of the game shares the world (stubs/Networking/OtherGame.cs). Coroutines started in it keep
        /// it, unless KeepPlayerCode says no.
        /// </summary>
        public static bool PlayerCode;
        public static Func<bool> KeepPlayerCode;
        public static void AsPlayer(Action a) { bool was = PlayerCode; PlayerCode = true; try { a(); } finally { PlayerCode = was; } }

        class InvokeEntry { public MonoBehaviour mb; public string name; public float time; public float repeat; }

        internal static void Register(GameObject g) { objects.Add(g); if (deferDepth > 0) deferred.Add(g); }

        public static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.isAsset).ToArray(); }
        public static IEnumerable<GameObject> Roots() { return SceneObjects().Where(g => g.transform.parent == null); }
        internal static IEnumerable<Object> FindObjects(Type t)
        {
            return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => !c.destroyed && t.IsInstanceOfType(c)).Cast<Object>()
                .Concat(t.IsAssignableFrom(typeof(GameObject)) ? SceneObjects().Where(g => g.activeInHierarchy) : Enumerable.Empty<Object>());
        }

        /// <summary>Builds scene objects or prefab assets: Awake/OnEnable wait until the builder returns, as for a loaded scene.</summary>
        public static void Build(Action builder)
        {
            deferDepth++;
            try { builder(); }
            finally
            {
                if (--deferDepth == 0)
                {
                    var list = deferred.ToList(); deferred.Clear();
                    foreach (var g in list) if (!g.destroyed && g.activeInHierarchy) Activate(g);
                }
            }
        }
        /// <summary>Marks a hierarchy as a prefab asset: not in the scene, never updated, only instantiated.</summary>
        public static T Asset<T>(T obj) where T : Object
        {
            GameObject g = obj as GameObject ?? (obj as Component)?.gameObject;
            foreach (var t in g.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true;
            return obj;
        }
        /// <summary>Builds an object as a prefab asset: AddComponent wakes nothing inside.</summary>
        public static T BuildAsset<T>(Func<T> builder) where T : Object
        {
            buildingAssets++;
            try { return Asset(builder()); } finally { buildingAssets--; }
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            string key = t.FullName + "::" + name;
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
            {
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(mi => mi.Name == name).OrderBy(mi => mi.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                object r = m.Invoke(mb, ps.Length == 0 ? null : ps.Select((p, i) => i < args.Length ? args[i] : null).ToArray());
                // Any message that returns an IEnumerator is started as a coroutine here, Update
                // included; Unity does so only for messages such as Start or the collision ones,
                // and reports an error for a coroutine Update.
                if (r is IEnumerator it && mb.isActiveAndEnabled) StartCoroutine(mb, it);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            return true;
        }
        internal static bool CallMessage(MonoBehaviour mb, string name, object value) { return value == null ? Call(mb, name) : Call(mb, name, value); }
        public static void LogException(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (deferDepth > 0 || c.go.isAsset) return;
            if (c.go.activeInHierarchy) Wake(c);
        }
        static void Wake(Component c)
        {
            if (c.destroyed || c.go.isAsset) return;
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (mb.enabledFlag && !mb.onEnabled && !mb.destroyed && mb.go.activeInHierarchy) { mb.onEnabled = true; Call(mb, "OnEnable"); }
            }
            else if (c is IEngineHooks h) h.OnActivated();
        }
        static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                StopAllCoroutines(mb);
            }
            else if (c is IEngineHooks h) h.OnDeactivated();
        }
        static void Activate(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Wake(c);
            foreach (var t in g.transform.children.ToArray()) if (t.gameObject.activeFlag) Activate(t.gameObject);
        }
        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Sleep(c);
            foreach (var t in g.transform.children.ToArray()) if (t.gameObject.activeFlag) Deactivate(t.gameObject);
        }
        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (deferDepth > 0 || g.isAsset) return;
            bool now = g.activeInHierarchy;
            if (now && !was) Activate(g);
            else if (!now && was) Deactivate(g);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || deferDepth > 0 || b.go.isAsset || !b.go.activeInHierarchy) return;
            if (mb.enabledFlag) Wake(mb);
            else if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
        }

        // ---------- destroy ----------
        internal static void Destroy(Object o, float t)
        {
            if (ReferenceEquals(o, null)) return;
            destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Deactivate(g);
                DestroyTree(g);
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
            }
            else if (o is Transform tr) DestroyNow(tr.gameObject);
            else if (o is Component c)
            {
                if (c.go.activeInHierarchy) Sleep(c);
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                c.destroyed = true;
                c.go.components.Remove(c);
                if (c is MonoBehaviour m2) behaviours.Remove(m2);
            }
            else o.destroyed = true;
        }
        static void DestroyTree(GameObject g)
        {
            foreach (var t in g.transform.children.ToArray()) DestroyTree(t.gameObject);
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb) { if (mb.awoken) Call(mb, "OnDestroy"); behaviours.Remove(mb); StopAllCoroutines(mb); CancelInvoke(mb, null); }
                c.destroyed = true;
            }
            g.destroyed = true;
            objects.Remove(g);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!mb.go.activeInHierarchy && deferDepth == 0)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, playerCode = PlayerCode && (KeepPlayerCode == null || KeepPlayerCode()) };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutine(MonoBehaviour mb, Coroutine c, IEnumerator it, string name)
        {
            foreach (var x in coroutines.ToArray())
                if (x.owner == (object)mb && (x == (object)c || (it != null && x.routine == it) || (name != null && x.methodName == name))) { x.done = true; coroutines.Remove(x); }
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (var x in coroutines.ToArray()) if (x.owner == (object)mb) { x.done = true; coroutines.Remove(x); }
        }
        enum Phase { Update, Fixed, EndOfFrame }
        static bool Ready(Coroutine c, Phase phase)
        {
            object w = c.waitFor;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update) return false;
            if (w is WaitForSeconds ws) return Time.time >= c.resumeAt;
            if (w is WaitForSecondsRealtime) return Time.unscaledTime >= c.resumeAt;
            if (w is Coroutine other) return other.done;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is AsyncOperation op) return op.isDone;
            return Time.frameCount > c.frame;
        }
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.frame = updating ? Time.frameCount : 0;
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) c.resumeAt = Time.unscaledTime + wr.waitTime;
                return;
            }
        }
        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }
        static void RunCoroutines(Phase phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed || !Ready(c, phase)) continue;
                c.waitFor = null;
                bool was = PlayerCode;
                PlayerCode = c.playerCode;
                try { Step(c); } finally { PlayerCode = was; }
            }
        }

        // ---------- Invoke ----------
        internal static void AddInvoke(MonoBehaviour mb, string name, float t, float repeat)
        {
            invokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.time + t, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string name) { invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name)); }
        internal static bool IsInvoking(MonoBehaviour mb, string name) { return invokes.Any(i => i.mb == (object)mb && (name == null || i.name == name)); }
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.mb.destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.time) continue;
                if (i.repeat < 0) invokes.Remove(i); else i.time += Mathf.Max(i.repeat, 0.0001f);
                if (i.mb.go.activeInHierarchy || i.repeat < 0) Call(i.mb, i.name);
            }
        }

        // ---------- the frame ----------
        static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled && mb.awoken)
                { mb.started = true; Call(mb, "Start"); }
        }
        static void CallAll(string name)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Call(mb, name);
        }
        /// <summary>Calls a lifecycle message on every live behaviour (OnGUI-like hooks of other stand-ins).</summary>
        public static void Broadcast(string name) { CallAll(name); }
        public static IEnumerable<MonoBehaviour> Behaviours() { return behaviours.Where(b => !b.destroyed && b.isActiveAndEnabled).ToArray(); }

        /// <summary>One frame: fixed steps, Update, coroutines, Invoke, LateUpdate, OnGUI, end of frame, destroys, scene loads.</summary>
        public static void Frame()
        {
            // A scene load the host's input asked for between frames completes before this frame, as the engine
            // completes a LoadScene of one frame at the start of the next (after that frame's destroys).
            if (SceneManagement.SceneManager.LoadRequested) { DestroyDue(); SceneManagement.SceneManager.LoadPending(); }
            // Every frame advances the clocks by the fixed FrameTime (game time scaled by
            // timeScale), not by the real time that passed as in Unity.
            float dt = FrameTime * Time.timeScale;
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            RunStarts();
            fixedAccumulator += dt;
            while (fixedAccumulator >= Time.fixedDeltaTime * 0.999f && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                RunStarts();
                CallAll("FixedUpdate");
                PhysicsStep?.Invoke();
                RunCoroutines(Phase.Fixed);
                Time.inFixedTimeStep = false;
            }
            Time.deltaTime = dt;
            Time.time += dt;
            BeforeUpdate?.Invoke();
            RunStarts();
            updating = true;
            CallAll("Update");
            updating = false;
            RunCoroutines(Phase.Update);
            RunInvokes();
            CallAll("LateUpdate");
            // OnGUI is called once per frame here, whereas Unity calls it several times per frame,
            // once per GUI event such as layout and repaint.
            CallAll("OnGUI");
            RunCoroutines(Phase.EndOfFrame);
            DestroyDue();
            Input.EndFrame();
            SceneManagement.SceneManager.LoadPending();
        }
        static void DestroyDue()
        {
            foreach (var d in destroyQueue.ToArray())
                if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
        }
        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad (a scene change).</summary>
        internal static void UnloadScene()
        {
            foreach (var g in Roots().ToArray()) if (!g.keepOnLoad) DestroyNow(g);
            destroyQueue.RemoveAll(d => d.Key.destroyed);
        }
        /// <summary>Forgets everything: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (var g in Roots().ToArray()) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); Errors.Clear();
            PhysicsStep = null; BeforeUpdate = null; PlayerCode = false;
            Time.Reset(); Input.Reset(); fixedAccumulator = 0;
            SceneManagement.SceneManager.Reset();
        }
    }

    /// <summary>Activation hooks for the stand-ins' own components (colliders, UI, network identities).</summary>
    public interface IEngineHooks { void OnActivated(); void OnDeactivated(); }
}

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int frame;
        internal bool done, playerCode;
        internal string methodName;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime; float until;
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.unscaledTime + time; }
        public override bool keepWaiting { get { return Time.unscaledTime < until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting { get { return !p(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting { get { return p(); } }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress here is only ever 0 or 1, whereas Unity reports values between them while the
        /// operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation = true;
    }
}
