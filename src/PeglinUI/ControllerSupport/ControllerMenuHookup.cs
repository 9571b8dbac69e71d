/*
 * Tracks the last UI object selected on the Rewired event system and selects it again when the
 * player navigates while nothing is selected. In Start, when the primary input is not a controller
 * and firstSelectedWithMouse is off, it stores the first selected object and clears the selection.
 * LateUpdate records the last input every frame, copies any current selection into _lastSelected,
 * and re-selects it on navigation axis input.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    public class ControllerMenuHookup : MonoBehaviour
    {
        private const int REWIRED_PLAYER_ID = 0;

        private Player _player;
        private GameObject _lastSelected;
        private bool _lastSelectedChangedThisTurn;

        private RewiredEventSystem _rewired;

        /// <summary>
        /// Setting this raises a flag, so the next LateUpdate keeps this value instead of
        /// overwriting it with the event system's current selection.
        /// </summary>
        public GameObject LastSelected
        {
            set
            {
                _lastSelected = value;
                _lastSelectedChangedThisTurn = true;
            }
        }

        public bool firstSelectedWithMouse = false;

        private void Start()
        {
            _rewired = GetComponent<RewiredEventSystem>();
            _player = ReInput.players.GetPlayer(REWIRED_PLAYER_ID);
        
            if (ControllerInputManager.primaryInputType != InputType.Controller && !firstSelectedWithMouse)
            {
                _lastSelected = _rewired.firstSelectedGameObject;
                _rewired.firstSelectedGameObject = null;
                _rewired.SetSelectedGameObject(null);
            }
        }

        private void LateUpdate()
        {
            // This runs before the early return, so input tracking happens every frame, including
            // the frame after LastSelected was set.
            ControllerInputManager.TrackLastInput(_player);
            if (_lastSelectedChangedThisTurn)
            {
                _lastSelectedChangedThisTurn = false;
                return;
            }

            if (_rewired.currentSelectedGameObject != null)
            {
                _lastSelected = _rewired.currentSelectedGameObject;
            }

            // Because && binds tighter than ||, any horizontal input re-selects _lastSelected.
            // Vertical input does so only when nothing is selected.
            if (!Mathf.Approximately(_player.GetAxis("UIHorizontal"), 0f) ||
                !Mathf.Approximately(_player.GetAxis("UIVertical"), 0f) &&
                _rewired.currentSelectedGameObject == null)
            {
                _rewired.SetSelectedGameObject(_lastSelected);
            }
        }
    }
}
