// Stand-in for the engine's input module (UnityEngine.EventSystems): the entry points through which the
// host's click/select/aim commands reach the pointer (enter, exit, press, drag) and selection handlers, as
// the event system would.
namespace UnityEngine.EventSystems
{
    public static class HostEvents
    {
        private static PointerEventData s_Pointer;
        private static GameObject s_Entered;

        static HostEvents()
        {
            EngineLoop.ResetAll += () => { s_Pointer = null; s_Entered = null; };
        }

        /// <summary>A press and a release on the object: pointer down, up and click (Button.onClick, a toggle's
        /// flip). False when the pointer cannot reach the object.</summary>
        public static bool Click(GameObject go)
        {
            if (!Press(go)) return false;
            Release();
            return true;
        }

        /// <summary>Pointer down on the object (at Input.mousePosition), held until Release. A press on
        /// something other than the selection clears the selection first; a Selectable selects itself.</summary>
        public static bool Press(GameObject go)
        {
            if (s_Pointer != null) Release();
            if (!CanReach(go)) return false;
            EventSystem eventSystem = EventSystem.current;
            PointerEventData data = new PointerEventData(eventSystem)
            {
                button = PointerEventData.InputButton.Left,
                position = Input.mousePosition,
                pressPosition = Input.mousePosition,
                eligibleForClick = true,
            };
            if (eventSystem != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed != null ? pressed : click;
            data.rawPointerPress = go;
            data.pointerClick = click;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            s_Pointer = data;
            return true;
        }

        /// <summary>The pointer moved (the host's aim): pointer exit and enter as it leaves and reaches objects,
        /// and while pressed, begin drag once, then drag.</summary>
        public static void Aim()
        {
            Hover();
            PointerEventData data = s_Pointer;
            if (data == null || data.pointerDrag == null) return;
            Vector2 position = Input.mousePosition;
            data.delta = position - data.position;
            data.position = position;
            if (!data.dragging)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>As the graphic raycaster finds it, the object under the pointer is the last reachable UI graphic
        /// whose rectangle holds the pointer. The objects left get pointer exit and those reached pointer enter, up
        /// to the parent they share.</summary>
        private static void Hover()
        {
            GameObject over = null;
            foreach (UI.Graphic graphic in Object.FindObjectsOfType<UI.Graphic>())
                if (graphic.enabled && graphic.rectTransform.rect.Contains((Vector2)graphic.transform.InverseTransformPoint(Input.mousePosition)) && CanReach(graphic.gameObject))
                    over = graphic.gameObject;
            Transform shared = null;
            for (Transform t = s_Entered != null && over != null ? s_Entered.transform : null; t != null && shared == null; t = t.parent)
                if (over.transform.IsChildOf(t)) shared = t;
            PointerEventData data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            for (Transform t = s_Entered != null ? s_Entered.transform : null; t != null && t != shared; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            for (Transform t = over != null ? over.transform : null; t != null && t != shared; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            s_Entered = over;
        }

        /// <summary>Pointer up on the pressed object, the click if still eligible, and the end of a drag.</summary>
        public static void Release()
        {
            PointerEventData data = s_Pointer;
            if (data == null) return;
            s_Pointer = null;
            data.position = Input.mousePosition;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.eligibleForClick && data.pointerClick != null)
                ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
        }

        /// <summary>Selects the object in the current event system (deselect then select handlers).</summary>
        public static bool Select(GameObject go)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null) return false;
            eventSystem.SetSelectedGameObject(go);
            return true;
        }

        /// <summary>A submit on the current selection (a button's onClick, a toggle's flip).</summary>
        public static bool Submit()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null) return false;
            return ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }

        /// <summary>A navigation move from the current selection, along the Selectable's navigation.</summary>
        public static bool Move(MoveDirection direction)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null) return false;
            AxisEventData data = new AxisEventData(eventSystem) { moveDir = direction };
            return ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }

        /// <summary>Whether a pointer reaches the object: it is active, no canvas group above it blocks
        /// raycasts, and its canvas is enabled with its raycaster (if it has one) enabled.</summary>
        public static bool CanReach(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.blocksRaycasts) return false;
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                if (!canvas.enabled) return false;
                UnityEngine.UI.GraphicRaycaster raycaster = canvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();
                if (raycaster != null && !raycaster.enabled) return false;
            }
            return true;
        }
    }
}
