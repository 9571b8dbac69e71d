/*
 * Shows a fire button's canvas only when ControllerInputManager requires confirmation to fire and
 * the playfield mouse detector is active and enabled. The check runs on Awake, when the detector
 * toggles, when the input type changes and when the game is unpaused.
 */
using Battle;
using UI;
using UnityEngine;

namespace PeglinUI.ControllerSupport
{
    public class ConditionalFireButton : MonoBehaviour
    {
        [SerializeField] private PlayfieldMouseDetector _mouseDetector;

        private Canvas _canvas;

        private void Awake()
        {
            _canvas = GetComponent<Canvas>();
            UpdateInputType();
        }

        private void OnEnable()
        {
            _mouseDetector.OnPlayfieldMouseDetectorToggled += UpdateInputType;
            ControllerInputManager.OnInputTypeChanged += UpdateInputType;
            PauseMenu.OnPauseToggled += UpdateStatusOnUnpause;
        }

        private void OnDisable()
        {
            _mouseDetector.OnPlayfieldMouseDetectorToggled -= UpdateInputType;
            ControllerInputManager.OnInputTypeChanged -= UpdateInputType;
            PauseMenu.OnPauseToggled -= UpdateStatusOnUnpause;
        }

        private void UpdateInputType()
        {
            UpdateFireButtonVisibility();
        }

        private void UpdateFireButtonVisibility()
        {
            // _canvas is null when this object has no Canvas component, and then visibility is
            // never changed.
            if (_canvas != null)
            {
                _canvas.enabled = ControllerInputManager.RequireConfirmationToFire &&
                                  _mouseDetector.isActiveAndEnabled;
            }
        }

        private void UpdateStatusOnUnpause(bool pause)
        {
            // Pausing leaves the canvas as it is; only unpausing re-evaluates it.
            if (pause)
            {
                return;
            }

            UpdateFireButtonVisibility();
        }
    }
}
