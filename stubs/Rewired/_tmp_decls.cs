// TEMPORARY: stand-ins owned by other developers, declared only so this folder builds; delete before the final commit.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject firstSelectedGameObject;
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _l = new List<Action>();
        public void AddListener(Action a) => _l.Add(a);
        public void RemoveListener(Action a) => _l.Remove(a);
        public void Invoke() { foreach (Action a in _l.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> _l = new List<Action<T0>>();
        public void AddListener(Action<T0> a) => _l.Add(a);
        public void RemoveListener(Action<T0> a) => _l.Remove(a);
        public void Invoke(T0 v) { foreach (Action<T0> a in _l.ToArray()) a(v); }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
