// Stand-in for the engine's GameObject: components, active state, tags and layers, lookups by name
// and tag, messages, and the lifecycle (Awake, OnEnable, OnDisable, OnDestroy) the engine drives.
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        private static readonly List<GameObject> _all = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;
        internal SceneManager.SceneData sceneData;
        /// <summary>A prefab or other asset object: not in any scene, gets no messages.</summary>
        internal bool isAsset;

        /// <summary>
        /// Any string is accepted as a tag here, so CompareTag and the tag lookups just compare
        /// strings, unlike Unity, which rejects tags not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is accepted as a layer here, unlike Unity, which allows only layers 0 to 31.
        /// </summary>
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        private GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            transform.Attach(this);
            _components.Add(transform);
            if (!asset)
            {
                sceneData = SceneManager.ActiveSceneData;
                _all.Add(this);
            }
        }

        /// <summary>A prefab made by the host's assets: Instantiate copies it into the scene.</summary>
        public static GameObject CreateAsset(string name) => new GameObject(name, true);

        /// <summary>A child object of this one (of the same asset, when this is an asset).</summary>
        public GameObject CreateChild(string name)
        {
            var child = new GameObject(name, isAsset);
            if (!isAsset) child.sceneData = sceneData;
            child.transform.SetParent(transform, false);
            return child;
        }

        internal static List<GameObject> AllLive() => new List<GameObject>(_all);
        internal IReadOnlyList<Component> ComponentsSnapshot() => _components.ToArray();
        internal bool InScene => !isAsset && !destroyed;

        public GameObject gameObject => this;
        public Scene scene => new Scene(sceneData);
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value || destroyed) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive && !nowActive) ForHierarchyWasActive(go => go.SendDisable());
            else if (!wasActive && nowActive) ActivateHierarchy();
        }

        // Walks the objects under this one that are active now (children under an inactive child are skipped).
        private void ForHierarchyWasActive(Action<GameObject> action)
        {
            action(this);
            foreach (Transform child in transform.ChildrenSnapshot())
                if (child.gameObject._activeSelf) child.gameObject.ForHierarchyWasActive(action);
        }

        internal void SendDisableHierarchy() => ForHierarchyWasActive(go => go.SendDisable());

        internal void ActivateHierarchy()
        {
            if (isAsset || !activeInHierarchy) return;
            if (SceneManager.DeferLifecycle) { SceneManager.Deferred.Add(this); return; }
            var order = new List<GameObject>();
            CollectActive(order);
            foreach (GameObject go in order) go.SendAwakeAndEnable();
        }

        private void CollectActive(List<GameObject> order)
        {
            if (!_activeSelf) return;
            order.Add(this);
            foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.CollectActive(order);
        }

        internal void SendAwakeAndEnable()
        {
            foreach (Component c in _components.ToArray())
                if (c is Behaviour b && !b.destroyed) b.AwakeAndEnable();
        }

        private void SendDisable()
        {
            EngineLoop.StopCoroutinesOf(this);
            foreach (Component c in _components.ToArray())
                if (c is Behaviour b && b.enabled && b.awoken && !b.destroyed) b.Disabled();
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private readonly List<Type> _adding = new List<Type>();

        /// <summary>
        /// No DisallowMultipleComponent check is made, so a second such component is added, unlike
        /// Unity, which refuses it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            _adding.Add(type);
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in req.Types)
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null && !_adding.Exists(t => needed.IsAssignableFrom(t)))
                        AddComponent(needed);
            _adding.Remove(type);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t)
            {
                // A RectTransform (or other Transform kind) takes the place of the plain one.
                t.ReplaceOf(transform);
                _components[_components.IndexOf(transform)] = t;
                transform = t;
                t.Attach(this);
                return t;
            }
            c.Attach(this);
            _components.Add(c);
            if (c is Behaviour b && activeInHierarchy && !isAsset)
            {
                if (SceneManager.DeferLifecycle) SceneManager.DeferredComponents.Add(b);
                else b.AwakeAndEnable();
            }
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform) return;
            if (c is Behaviour b && b.awoken && b.enabled && activeInHierarchy) b.Disabled();
            if (c is Behaviour b2 && b2.awoken) Messages.Call(b2, "OnDestroy");
            c.destroyed = true;
            _components.Remove(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
                if (c.GetType().Name == type && !c.destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.Count > 0 ? list[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list);
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        private void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components) if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null) return found;
                }
            return default;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // ---- Messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
                if (c is Behaviour b && !c.destroyed) received |= Messages.Call(b, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }


        // ---- Lookups ----

        public static GameObject Find(string name)
        {
            foreach (GameObject go in _all)
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    if (go.transform.parent == null && go.name == name.Split('/')[0])
                    {
                        Transform found = go.transform.Find(name.Substring(name.IndexOf('/') + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in _all) if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => _all.FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray();

        // ---- Scenes and destruction ----

        internal void MoveToScene(SceneManager.SceneData target)
        {
            if (isAsset) return;
            sceneData = target;
            foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.MoveToScene(target);
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            if (activeInHierarchy && !isAsset) ForHierarchyWasActive(go => go.SendDisable());
            DestroyTree();
            transform.SetParentRaw(null);
        }

        private void DestroyTree()
        {
            foreach (Transform child in transform.ChildrenSnapshot()) child.gameObject.DestroyTree();
            foreach (Component c in _components.ToArray())
            {
                if (c is Behaviour b && b.awoken) Messages.Call(b, "OnDestroy");
                c.destroyed = true;
            }
            EngineLoop.StopCoroutinesOf(this);
            destroyed = true;
            _all.Remove(this);
        }

        // ---- Instantiate support ----

        internal GameObject CloneStructure(Dictionary<object, object> map)
        {
            var copy = new GameObject(name, false) { tag = tag, layer = layer, _activeSelf = _activeSelf };
            map[this] = copy;
            if (transform.GetType() != typeof(Transform)) copy.AddComponent(transform.GetType());
            map[transform] = copy.transform;
            foreach (Component c in _components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy._components.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledRaw(b.enabled);
                map[c] = cc;
            }
            foreach (Transform child in transform.ChildrenSnapshot())
            {
                GameObject childCopy = child.gameObject.CloneStructure(map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        internal void ActivateClone() => ActivateHierarchy();

        internal static void ResetAll()
        {
            foreach (GameObject go in _all.ToArray()) { go.destroyed = true; foreach (Component c in go._components) c.destroyed = true; }
            _all.Clear();
        }
    }
}
