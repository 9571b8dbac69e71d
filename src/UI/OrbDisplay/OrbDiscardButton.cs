using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.OrbDisplay
{
    /// <summary>
    /// The discard button by the orb display. Pressing it asks the battle to discard the orb being
    /// aimed; releasing it ends the discard, so the playfield takes clicks again.
    /// </summary>
    public class OrbDiscardButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public static Action OnOrbDiscardButtonClicked = () => { };
        public static Action OnDiscardFinished = () => { };

        public void OnPointerDown(PointerEventData eventData)
        {
            OnOrbDiscardButtonClicked?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            OnDiscardFinished?.Invoke();
        }
    }
}
