using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.ShopUI
{
    /// <summary>
    /// Passes this object being selected and deselected (controller focus) on to its listeners.
    /// </summary>
    public class SelectionEventListener : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public event Action OnSelectionEvent;
        public event Action OnDeselectionEvent;

        public void OnSelect(BaseEventData eventData)
        {
            OnSelectionEvent?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnDeselectionEvent?.Invoke();
        }
    }
}
