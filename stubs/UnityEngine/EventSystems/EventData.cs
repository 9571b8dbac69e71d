// Stand-in for the engine's event data (UnityEngine.EventSystems): BaseEventData, PointerEventData, AxisEventData.
namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public bool used { get; private set; }
        public void Use() { used = true; }

        /// <summary>Setting it selects through the event system, as a move or a press does.</summary>
        public GameObject selectedObject
        {
            // With no event system, the getter gives null and the setter does nothing in this
            // stub; Unity uses its event system without a check, so it throws.
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button;
        public Vector2 position;
        public Vector2 pressPosition;
        public Vector2 delta;
        public bool eligibleForClick;
        public bool dragging;
        public GameObject pointerPress;
        public GameObject rawPointerPress;
        public GameObject pointerClick;
        public GameObject pointerDrag;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public MoveDirection moveDir;
    }
}
