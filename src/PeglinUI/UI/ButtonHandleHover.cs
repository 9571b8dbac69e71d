using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.UI
{
    /// <summary>
    /// Asks for the hover note when the pointer enters the button or it is selected. noteOffset
    /// raises the note in semitones, so a grid of buttons can play a scale; disabling the component
    /// silences the button.
    /// </summary>
    public class ButtonHandleHover : MonoBehaviour, IPointerEnterHandler, ISelectHandler
    {
        public delegate void UIButtonHover(int noteOffset);
        public static UIButtonHover OnUIButtonHover;

        public int noteOffset;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnUIButtonHover?.Invoke(noteOffset);
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnUIButtonHover?.Invoke(noteOffset);
        }
    }
}
