using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.ControllerSupport
{
    /// <summary>
    /// Hands controller focus to a sub-menu while it is open and back when it closes: on enable it
    /// selects its first object, and on disable it selects setActiveOnReturn, the control that
    /// opened it, which the opener sets.
    /// </summary>
    public class SubMenuControllerConnection : MonoBehaviour
    {
        public GameObject setActiveOnReturn;

        [SerializeField] private GameObject _firstSelected;

        private void OnEnable()
        {
            if (_firstSelected != null && _firstSelected.activeInHierarchy)
            {
                Select(_firstSelected);
            }
        }

        private void OnDisable()
        {
            // A control that was hidden in the meantime cannot take the focus.
            if (setActiveOnReturn != null && setActiveOnReturn.activeInHierarchy)
            {
                Select(setActiveOnReturn);
            }
        }

        private static void Select(GameObject target)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                eventSystem.SetSelectedGameObject(target);
            }
        }
    }
}
