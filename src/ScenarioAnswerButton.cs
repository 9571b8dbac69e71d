/*
 * Keeps an answer button's two highlight images matched to the input type and the UI selection.
 * The pointer image shows under mouse-style input, and the controller image shows while the button
 * is selected under other input. OnEnable caches the Button and the RewiredEventSystem on the
 * "InputSystem"-tagged object, subscribes to input-type changes and applies the current state at
 * once, while OnSelect and OnDeselect refresh both images.
 */
using PeglinUI.ControllerSupport;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenarioAnswerButton : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public TextMeshProUGUI buttonTextContainer;
    public Image pointerImage;
    public Image controllerButtonImage;
    
    /// <summary>
    /// Starts at -1 and is hidden from the Inspector; nothing in this class assigns or reads it.
    /// </summary>
    [HideInInspector]
    public int index = -1;
    
    private Button _button;
    private RewiredEventSystem _rewiredEventSystem;
    
    private void OnEnable()
    {
        _button = GetComponent<Button>();
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        
        ControllerInputManager.OnInputTypeChanged += HandleInputTypeChange;
        HandleInputTypeChange();
    }

    private void OnDisable()
    {
        ControllerInputManager.OnInputTypeChanged -= HandleInputTypeChange;
    }

    private void HandleInputTypeChange()
    {
        if (!ControllerInputManager.IsPointerBased)
        {
            // A switch to non-pointer input only turns the controller image on, and only for the
            // button the event system currently selects; hiding it is left to OnDeselect.
            if (_rewiredEventSystem.currentSelectedGameObject == gameObject)
            {
                // Assume that if the pointer isn't a factor, we should move the joystick highlight

                controllerButtonImage.gameObject.SetActive(true);
            }
        }

        pointerImage.enabled = ControllerInputManager.IsPointerBased;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Assume that if we have selected this button, we should move the joystick highlight
        controllerButtonImage.gameObject.SetActive(ControllerInputManager.primaryInputType != InputType.Mouse);
        pointerImage.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        controllerButtonImage.gameObject.SetActive(false);
        pointerImage.enabled = ControllerInputManager.primaryInputType == InputType.Mouse;
    }
}
