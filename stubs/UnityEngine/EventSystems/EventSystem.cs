// Stand-in for the engine's EventSystem (UnityEngine.EventSystems): the current event system and its
// selection, sending deselect/select handlers as the selection changes.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        static EventSystem()
        {
            EngineLoop.ResetAll += () => s_EventSystems.Clear();
        }

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current
        {
            get => s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            set
            {
                if (value == null || !s_EventSystems.Remove(value)) return;
                s_EventSystems.Insert(0, value);
            }
        }

        [SerializeField] private GameObject m_FirstSelected;
        private GameObject m_CurrentSelected;
        private bool m_Activated;

        /// <summary>Selected when the event system starts running, unless something is selected already.</summary>
        public GameObject firstSelectedGameObject
        {
            get => m_FirstSelected;
            set => m_FirstSelected = value;
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            if (selected == m_CurrentSelected)
            {
                alreadySelecting = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }

        protected virtual void OnEnable()
        {
            s_EventSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_EventSystems.Remove(this);
        }

        /// <summary>On its first frame as the current system (as its input module starts), it selects the
        /// first selected object if nothing is selected.</summary>
        protected virtual void Update()
        {
            if (current != this || m_Activated) return;
            m_Activated = true;
            GameObject toSelect = m_CurrentSelected != null ? m_CurrentSelected : m_FirstSelected;
            SetSelectedGameObject(toSelect);
        }
    }
}
