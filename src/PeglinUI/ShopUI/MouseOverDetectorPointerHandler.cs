using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.ShopUI
{
    /// <summary>
    /// Passes the pointer entering and leaving this UI object on to its listeners.
    /// </summary>
    public class MouseOverDetectorPointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action<PointerEventData> OnPointerEntered;
        public event Action<PointerEventData> OnPointerExited;

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnPointerEntered?.Invoke(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnPointerExited?.Invoke(eventData);
        }
    }
}
