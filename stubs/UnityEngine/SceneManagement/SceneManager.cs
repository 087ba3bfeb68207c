// Stand-in for UnityEngine.SceneManagement (the engine is not available here): a scene is a builder that
// the host program registers by name and build index; loading destroys what is not kept and builds it.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string sceneName; readonly int index;
        internal Scene(string name, int buildIndex) { sceneName = name; index = buildIndex; }
        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }
        public bool isLoaded { get { return sceneName != null; } }
        public bool IsValid() { return sceneName != null; }
        public static bool operator ==(Scene a, Scene b) { return a.sceneName == b.sceneName && a.index == b.index; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return index; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly SortedDictionary<int, KeyValuePair<string, Action>> builders = new SortedDictionary<int, KeyValuePair<string, Action>>();
        static Scene active = new Scene("", -1);
        static Scene? pending;
        static AsyncOperation pendingOp;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCountInBuildSettings { get { return builders.Count; } }

        /// <summary>Stand-in: the host program registers each scene's builder under its build index.</summary>
        public static void Register(int buildIndex, string name, Action builder) { builders[buildIndex] = new KeyValuePair<string, Action>(name, builder); }
        public static Scene GetActiveScene() { return active; }

        static Scene Find(string name)
        {
            // Only the registered name matches; the engine also accepts a scene's path. For an
            // unknown scene the engine logs this message as an error instead of throwing.
            foreach (var b in builders) if (b.Value.Key == name) return new Scene(name, b.Key);
            throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }
        static Scene Find(int index)
        {
            if (!builders.ContainsKey(index)) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded");
            return new Scene(builders[index].Key, index);
        }
        public static void LoadScene(string name) { pending = Find(name); }
        public static void LoadScene(int index) { pending = Find(index); }
        /// <summary>
        /// The mode is ignored, so an Additive load replaces the current scene like a Single one,
        /// and sceneLoaded reports Single.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode) { LoadScene(name); }
        public static AsyncOperation LoadSceneAsync(string name) { LoadScene(name); return pendingOp = new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int index) { LoadScene(index); return pendingOp = new AsyncOperation(); }

        /// <summary>Stand-in: loads a scene now (the host's start and the tests).</summary>
        public static void LoadNow(string name) { pending = Find(name); LoadPending(); }
        public static void LoadNow(int index) { pending = Find(index); LoadPending(); }

        internal static bool LoadRequested { get { return pending.HasValue && pendingOp == null; } }   // LoadScene, not LoadSceneAsync
        internal static void LoadPending()
        {
            while (pending.HasValue)
            {
                Scene next = pending.Value, old = active;
                pending = null;
                var op = pendingOp; pendingOp = null;
                Engine.UnloadScene();
                active = next;
                Time.levelLoadTime = Time.time;
                Engine.Build(builders[next.buildIndex].Value);
                if (op != null) op.isDone = true;
                activeSceneChanged?.Invoke(old, next);
                sceneLoaded?.Invoke(next, LoadSceneMode.Single);
            }
        }
        internal static void Reset() { active = new Scene("", -1); pending = null; activeSceneChanged = null; sceneLoaded = null; }
        /// <summary>Stand-in: forgets the registered scenes (a fresh host for the next test).</summary>
        public static void ClearRegistry() { builders.Clear(); }
    }
}
