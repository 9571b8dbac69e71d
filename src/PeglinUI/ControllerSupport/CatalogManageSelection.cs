/*
 * Lets a controller player switch focus between two catalog panels and remembers the last selected
 * object in each one. OnEnable gets Rewired player 0, selects leftPanel, subscribes to input-type
 * changes and runs InputTypeChanged at once; with controller input and no panel chosen yet, that
 * moves focus to the right panel. Update handles the tab-left and tab-right buttons only while
 * input is not pointer-based. Before a switch it stores the leaving panel's selectable, and
 * SetSelectedPanel then restores the entering panel's stored object. The two button images show
 * only the tab for the panel that is not focused.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.ControllerSupport
{
    using UI = global::UI;
    public class CatalogManageSelection : MonoBehaviour
    {
        [Header("Scene Refs")]
        public GameObject leftPanel;
        public GameObject rightPanel;
        public GameObject leftPanelButtonImage;
        public GameObject rightPanelButtonImage;

        /// <summary>
        /// Null means no panel has been chosen since the last enable. OnDisable clears it, so the
        /// next enable goes back through InputTypeChanged's first-time branch.
        /// </summary>
        private GameObject _selectedPanel;

        /// <summary>
        /// A null value means the panel has not been visited yet, so SetSelectedPanel falls back to
        /// the container's selectableObject.
        /// </summary>
        private GameObject _selectedGameObjectLeftPanel;
        private GameObject _selectedGameObjectRightPanel;
        
        private Player _player;

        private void OnEnable()
        {
            if (_player == null)
            {
                _player = ReInput.players.GetPlayer(0);
            }
            // InputTypeChanged just below can replace this selection with the right panel when
            // input is controller-based.
            EventSystem.current.SetSelectedGameObject(leftPanel);
            UI.ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
            
            InputTypeChanged();
        }

        private void OnDisable()
        {
            _selectedPanel = null;
            UI.ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
        }

        private void Update()
        {
            if (UI.ControllerInputManager.IsPointerBased)
            {
                return;
            }

            if (_player.GetButtonDown("CatalogPanelTabRight"))
            {
                // Stores the left container's selectableObject as the spot to come back to when
                // tabbing left again.
                _selectedGameObjectLeftPanel = leftPanel.GetComponent<SelectableObjectContainer>().selectableObject;
                SetSelectedPanel(rightPanel, ref _selectedGameObjectRightPanel);
                rightPanelButtonImage.SetActive(false);
                leftPanelButtonImage.SetActive(true);
            }
            else if (_player.GetButtonDown("CatalogPanelTabLeft"))
            {
                _selectedGameObjectRightPanel = rightPanel.GetComponent<SelectableObjectContainer>().selectableObject;
                SetSelectedPanel(leftPanel, ref _selectedGameObjectLeftPanel);
                rightPanelButtonImage.SetActive(true);
                leftPanelButtonImage.SetActive(false);
            }
        }

        /// <summary>
        /// The ref parameter lets the first visit write the container's selectableObject into the
        /// caller's per-panel field. Later visits reuse that stored object.
        /// </summary>
        private void SetSelectedPanel(GameObject panel, ref GameObject panelSelectedGameObject)
        {
            _selectedPanel = panel;
            if (panelSelectedGameObject == null)
            {
                GameObject newSelected = panel.GetComponent<SelectableObjectContainer>().selectableObject;
                EventSystem.current.SetSelectedGameObject(newSelected);
                panelSelectedGameObject = newSelected;
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(panelSelectedGameObject);
            }
        }

        private void InputTypeChanged()
        {
            if (UI.ControllerInputManager.IsPointerBased)
            {
                leftPanelButtonImage.SetActive(false);
                rightPanelButtonImage.SetActive(false);
            }
            else if (_selectedPanel == null)
            {
                rightPanelButtonImage.SetActive(false);
                leftPanelButtonImage.SetActive(true);
                SetSelectedPanel(rightPanel, ref _selectedGameObjectRightPanel);
            }
            else
            {
                // Shows the image for the other panel, as the tab handlers in Update do.
                leftPanelButtonImage.SetActive(_selectedPanel == rightPanel);
                rightPanelButtonImage.SetActive(_selectedPanel == leftPanel);
            }
        }
    }
}
