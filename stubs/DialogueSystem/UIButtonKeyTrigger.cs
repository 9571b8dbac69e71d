// Stand-in for the Dialogue System's UIButtonKeyTrigger (PixelCrushers.DialogueSystem): the base of a
// component that clicks the Selectable on its GameObject when an input fires (the subclass reads the input).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public class UIButtonKeyTrigger : MonoBehaviour
    {
        /// <summary>Off, no trigger clicks anything.</summary>
        public static bool monitorInput = true;

        public string buttonName = string.Empty;
        public bool anyKeyOrButton;
        public bool skipIfBeingClickedBySubmit = true;

        protected Selectable selectable { get; set; }

        protected virtual void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        /// <summary>True when this object is selected and the UI submit action went down this frame.</summary>
        protected bool IsBeingClickedBySubmit()
        {
            EventSystem eventSystem = EventSystem.current;
            return eventSystem != null && eventSystem.currentSelectedGameObject == gameObject && HostInput.Pressed.Contains("UISubmit");
        }

        /// <summary>Clicks the button: its onClick listeners run.</summary>
        protected void Click()
        {
            if (selectable is Button button) button.onClick.Invoke();
        }
    }
}
