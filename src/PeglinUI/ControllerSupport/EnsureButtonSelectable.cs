/*
 * Each frame outside the pause menu, if controller input is in use and the Rewired event system
 * has no selection, or only an inactive one, this object selects itself. It also becomes
 * ControllerMenuHookup's restore target. Both components are taken from the object tagged
 * "InputSystem".
 */
using Rewired;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    public class EnsureButtonSelectable : MonoBehaviour
    {
        private RewiredEventSystem _rewiredEventSystem;
        private ControllerMenuHookup _controllerMenuHookup;

        private void Awake()
        {
            GameObject inputHelperObject = GameObject.FindWithTag("InputSystem");
            _rewiredEventSystem = inputHelperObject.GetComponent<RewiredEventSystem>();
            _controllerMenuHookup = inputHelperObject.GetComponent<ControllerMenuHookup>();
        }

        private void Update()
        {
            // While paused, this object never takes the selection.
            if (PauseMenu.Paused)
            {
                return;
            }
            if (_rewiredEventSystem != null)
            {
                // EventSystem must have a selected object + it must be active
                if (_rewiredEventSystem.currentSelectedGameObject == null ||
                    !_rewiredEventSystem.currentSelectedGameObject.activeInHierarchy)
                {
                    // With pointer input the empty selection is left alone.
                    if (!ControllerInputManager.IsPointerBased)
                    {
                        _rewiredEventSystem.SetSelectedGameObject(gameObject);
                        // This also raises the hookup's changed flag, so its next LateUpdate keeps
                        // this object instead of reading the selection back.
                        _controllerMenuHookup.LastSelected = gameObject;
                    }
                }
            }
        }
    }
}
