// Stand-in for the engine's scenes (UnityEngine.SceneManagement): LoadScene and LoadSceneAsync unload
// what DontDestroyOnLoad does not keep, run the builder the host registered under the scene's name
// (the host also registers the build order) and raise sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    public partial struct Scene : IEquatable<Scene>
    {
        internal readonly SceneManager.SceneData data;
        internal Scene(SceneManager.SceneData data) { this.data = data; }

        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public bool IsValid() => data != null;
        public LocalPhysicsMode localPhysicsMode => data?.physicsMode ?? LocalPhysicsMode.None;

        /// <summary>
        /// Returns the roots with no check for an invalid or unloaded scene, whereas Unity throws
        /// an ArgumentException in those cases.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            SceneManager.SceneData d = data;
            return GameObject.AllLive().FindAll(go => go.sceneData == d && go.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public bool Equals(Scene other) => this == other;
        public override bool Equals(object obj) => obj is Scene s && this == s;
        public override int GetHashCode() => handle;
    }

    public static partial class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public int buildIndex = -1;
            public int handle;
            public bool loaded = true;
            public LocalPhysicsMode physicsMode;
        }

        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static readonly List<string> _buildOrder = new List<string>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> _pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static int _nextHandle = 1;
        private static SceneData _active;
        private static SceneData _dontDestroy;

        internal static bool DeferLifecycle;
        internal static readonly List<GameObject> Deferred = new List<GameObject>();
        internal static readonly List<Behaviour> DeferredComponents = new List<Behaviour>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The host registers the builder of each scene, as the engine's scene files would hold them.</summary>
        public static void RegisterScene(string name, Action builder) => _builders[name] = builder;

        /// <summary>The host registers the build order, as the engine's build settings would.</summary>
        public static void SetBuildOrder(params string[] names) { _buildOrder.Clear(); _buildOrder.AddRange(names); }

        public static int sceneCount => _loaded.Count;
        public static int sceneCountInBuildSettings => _buildOrder.Count;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (_active == null)
                {
                    _active = NewScene("Untitled", LocalPhysicsMode.None);
                }
                return _active;
            }
        }

        internal static SceneData DontDestroyScene => _dontDestroy ?? (_dontDestroy = new SceneData { name = "DontDestroyOnLoad", handle = -1 });

        private static SceneData NewScene(string name, LocalPhysicsMode mode)
        {
            var data = new SceneData { name = name, handle = _nextHandle++, physicsMode = mode, buildIndex = _buildOrder.IndexOf(name) };
            _loaded.Add(data);
            return data;
        }

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static Scene CreateScene(string name) => CreateScene(name, new CreateSceneParameters(LocalPhysicsMode.None));
        public static Scene CreateScene(string name, CreateSceneParameters parameters) => new Scene(NewScene(name, parameters.localPhysicsMode));

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.MoveToScene(scene.data);

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(int buildIndex) => LoadScene(NameOf(buildIndex), LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => Queue(name, mode);
        public static void LoadScene(int buildIndex, LoadSceneMode mode) => Queue(NameOf(buildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string name) => Queue(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => Queue(name, mode);
        public static AsyncOperation LoadSceneAsync(int buildIndex) => Queue(NameOf(buildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode) => Queue(NameOf(buildIndex), mode);


        /// <summary>
        /// An index outside the build order throws here, while Unity logs an error instead of
        /// throwing.
        /// </summary>
        private static string NameOf(int buildIndex) =>
            buildIndex >= 0 && buildIndex < _buildOrder.Count ? _buildOrder[buildIndex] : throw new ArgumentException("Scene with build index " + buildIndex + " is not in the build order");

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            // A name with no registered builder throws here, whereas Unity logs the error and goes
            // on, and its LoadSceneAsync returns null.
            if (!_builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            var op = new AsyncOperation();
            _pending.Add((name, mode, op));
            return op;
        }

        /// <summary>Loads the scenes asked for during the frame (the frame loop calls it last).</summary>
        internal static void ProcessPending()
        {
            // A load asked for while a scene is being loaded (by its Awake or OnEnable) waits for the
            // next frame, so the loaded scene runs at least one frame.
            for (int count = _pending.Count; count > 0 && _pending.Count > 0; count--)
            {
                var (name, mode, op) = _pending[0];
                _pending.RemoveAt(0);
                if (!op.allowSceneActivation) { _pending.Add((name, mode, op)); return; }
                Load(name, mode);
                op.Complete();
            }
        }

        /// <summary>Loads a scene now: the host uses it for the first scene.</summary>
        public static void LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single) => Load(name, mode);

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in _loaded.ToArray()) Unload(s);
                EngineLoop.FlushDestroys();
            }
            SceneData data = NewScene(name, LocalPhysicsMode.None);
            Scene old = new Scene(_active);
            _active = data;
            Time.timeSinceLevelLoad = 0;
            // Objects built by the scene get Awake and OnEnable once the whole scene is wired, as a
            // loaded scene file would.
            DeferLifecycle = true;
            try { _builders[name](); }
            finally { DeferLifecycle = false; }
            var objects = new List<GameObject>(Deferred);
            var components = new List<Behaviour>(DeferredComponents);
            Deferred.Clear();
            DeferredComponents.Clear();
            foreach (GameObject go in GameObject.AllLive())
                if (go.sceneData == data && go.transform.parent == null) go.ActivateHierarchy();
            // The scene's own objects came awake with their roots above; enabling them again would
            // send a second OnEnable.
            foreach (GameObject go in objects) if (go.sceneData != data) go.ActivateHierarchy();
            foreach (Behaviour b in components) if (!b.awoken && b.gameObject.activeInHierarchy) b.AwakeAndEnable();
            activeSceneChanged?.Invoke(old, new Scene(data));
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        private static void Unload(SceneData s)
        {
            foreach (GameObject go in GameObject.AllLive())
                if (go.sceneData == s && go.transform.parent == null) go.DestroyHierarchy();
            s.loaded = false;
            _loaded.Remove(s);
            if (_active == s) _active = null;
            sceneUnloaded?.Invoke(new Scene(s));
        }

        internal static void Reset()
        {
            _loaded.Clear();
            _pending.Clear();
            _active = null;
            _dontDestroy = null;
            DeferLifecycle = false;
            Deferred.Clear();
            DeferredComponents.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}

