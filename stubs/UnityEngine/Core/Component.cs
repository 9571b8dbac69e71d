// Stand-in for the engine's Component, Behaviour and MonoBehaviour: the lifecycle messages called
// by reflection whatever their access, coroutines, Invoke and SendMessage.
using System;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        private GameObject _gameObject;

        internal void Attach(GameObject go) { _gameObject = go; }

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject != null ? _gameObject.name : ""; set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.tag == t;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => _gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => _gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);
    }

    public partial class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool awoken;
        internal bool started;

        internal void SetEnabledRaw(bool value) { _enabled = value; }

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (destroyed || gameObject == null || !gameObject.activeInHierarchy || gameObject.isAsset) return;
                if (value)
                {
                    if (!awoken) AwakeAndEnable();
                    else
                    {
                        Messages.Call(this, "OnEnable");
                        // One that woke disabled starts (and then updates) once it is enabled.
                        if (!started) EngineLoop.PendingStart(this);
                    }
                }
                else if (awoken) Messages.Call(this, "OnDisable");
            }
        }

        public bool isActiveAndEnabled => !destroyed && _enabled && gameObject != null && gameObject.activeInHierarchy;

        internal void AwakeAndEnable()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Messages.Call(this, "Awake");
            }
            if (_enabled && !destroyed && gameObject.activeInHierarchy)
            {
                Messages.Call(this, "OnEnable");
                if (!started) EngineLoop.PendingStart(this);
            }
        }

        internal void Disabled() => Messages.Call(this, "OnDisable");
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, 0);
            return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutine(this, routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutinesOf(this);

        public void Invoke(string methodName, float time) => EngineLoop.Invoke(this, methodName, time, -1f);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>Calls the engine's messages by name, whatever their access, as the engine does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue((type, name, argCount), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { found = m; break; }
                _cache[(type, name, argCount)] = found;
                return found;
            }
        }

        /// <summary>Calls the message (with the argument when the method takes one); true when a method received it.</summary>
        internal static bool Call(object target, string name, object arg = null)
        {
            MethodInfo m = arg != null ? Find(target.GetType(), name, 1) : null;
            object[] args = null;
            if (m != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) args = new[] { arg };
            else
            {
                m = Find(target.GetType(), name, 0);
                if (m == null)
                {
                    // With no value sent and only a one-parameter method present, this calls it
                    // with null or the parameter type's default, where the engine instead logs
                    // that the function requires a parameter and calls nothing.
                    m = Find(target.GetType(), name, 1);
                    if (m == null) return false;
                    Type p = m.GetParameters()[0].ParameterType;
                    args = new[] { arg ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
                }
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }
    }
}
