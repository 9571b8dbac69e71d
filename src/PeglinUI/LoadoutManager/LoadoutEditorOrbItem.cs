/*
 * Shows one orb entry of a starting loadout, with its icon, name and amount, and keeps the amount
 * text in step with the LoadoutOrbData it was given. While it is selected under controller input,
 * it shows its context buttons and turns the add, remove and delete actions into amount changes or
 * a delete request. Deletion itself is left to whatever handles OnDeleteButtonClicked.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PeglinUI.UIUtils;
using Rewired;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutEditorOrbItem : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public delegate void DeleteButtonClicked(LoadoutEditorOrbItem item);

        public DeleteButtonClicked OnDeleteButtonClicked;
        
        public delegate void OrbItemSelected(LoadoutEditorOrbItem item);
        
        public OrbItemSelected OnOrbItemSelected;
        
        [Header("Scene refs")]
        public Image iconImage;
        [FormerlySerializedAs("orbNameText")] public TextMeshProUGUI nameText;
        public TextMeshProUGUI amountText;
        public GameObject[] contextButtons;

        public LoadoutOrbData OrbData => _orbData;

        private LoadoutOrbData _orbData;

        private bool _listeningForControllerInput;

        private Player _player;

        /// <summary>
        /// Must run before Update or the amount methods, since it sets the data and the player they
        /// use. The icon's scale is multiplied rather than assigned, so it compounds if this runs
        /// twice. The amount subscription made here is removed in OnDestroy.
        /// </summary>
        public void Initialize(LoadoutOrbData data)
        {
            _orbData = data;
            _player = ReInput.players.GetPlayer(0);

            var visualInfo = OrbUIUtils.GetOrbVisuals(data.orbPrefab);
            iconImage.sprite = visualInfo.sprite;
            iconImage.rectTransform.localScale *= visualInfo.scale;
            iconImage.rectTransform.pivot = visualInfo.pivot;
            iconImage.color = visualInfo.color;
            nameText.text = data.orbPrefab.GetComponent<Battle.Attacks.Attack>().Name;
            
            SetAmount(data.Amount);

            _orbData.OnAmountChanged += SetAmount;
        }

        private void OnEnable()
        {
            ControllerInputManager.OnInputTypeChanged += OnInputTypeChange;
        }

        private void Update()
        {
            // At most one action is handled per frame, checked in add, remove, delete order.
            if (_listeningForControllerInput)
            {
                if (_player.GetButtonDown("CatalogAddOrb"))
                {
                    AddOne();
                }
                else if (_player.GetButtonDown("CatalogRemoveOrb"))
                {
                    DeleteOne();
                }
                else if (_player.GetButtonDown("CatalogDeleteOrb"))
                {
                    // The delete request is raised from a coroutine at the end of the frame rather
                    // than from inside Update.
                    StartCoroutine(DeleteOrbNextFrame());
                }
            }
        }

        private void SetAmount(int amt)
        {
            amountText.text = $"x{amt}";
        }

        /// <summary>
        /// Amount stays within 0 to 99, so at 0 DeleteOne leaves the entry in place showing x0.
        /// </summary>
        public void AddOne()
        {
            _orbData.Amount = Mathf.Clamp(_orbData.Amount + 1, 0, 99);
        }

        public void DeleteOne()
        {
            _orbData.Amount = Mathf.Clamp(_orbData.Amount - 1, 0, 99);
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= OnInputTypeChange;
        }

        private void OnDestroy()
        {
            _orbData.OnAmountChanged -= SetAmount;
        }

        public void DeleteOrb()
        {
            OnDeleteButtonClicked?.Invoke(this);
        }

        private IEnumerator DeleteOrbNextFrame()
        {
            yield return new WaitForEndOfFrame();
            
            OnDeleteButtonClicked?.Invoke(this);
        }

        /// <summary>
        /// Applies only under controller input, and the item starts listening for actions and
        /// raises OnOrbItemSelected only when contextButtons is set.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (ControllerInputManager.IsPointerBased) return;

            if (contextButtons != null)
            {
                _listeningForControllerInput = true;

                foreach (var contextButton in contextButtons)
                {
                    contextButton.SetActive(true);
                }

                OnOrbItemSelected?.Invoke(this);
            }
        }

        /// <summary>
        /// Listening always stops on deselect, even under pointer input, but the buttons are only
        /// hidden here under controller input.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            _listeningForControllerInput = false;
            
            if (ControllerInputManager.IsPointerBased) return;

            if (contextButtons != null)
            {
                foreach (var contextButton in contextButtons)
                {
                    contextButton.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Switching to pointer input hides the context buttons; OnSelect never shows them under
        /// pointer input.
        /// </summary>
        private void OnInputTypeChange()
        {
            if (!ControllerInputManager.IsPointerBased) return;

            if (contextButtons != null)
            {
                foreach (var contextButton in contextButtons)
                {
                    contextButton.SetActive(false);
                }
            }
        }
    }
}
