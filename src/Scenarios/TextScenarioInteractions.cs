/*
 * Drives the relic-offer panel shown inside a text scenario. Enabling hides the main text and sets
 * the static isOpen flag. The offer methods fill relic icons and select the first one for
 * controller input. Clicks from the static UpgradeOption event then run in order: inspecting a
 * relic opens the confirmation panel and stages that relic, and accepting adds the staged relic.
 * Accepting or skipping ends the interaction, which raises OnInteractionComplete and deactivates
 * this object. OnDisable then restores the text and records the closing frame for
 * wasOpenThisFrame.
 */
using System.Collections;
using PeglinUI.PostBattle;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Scenarios
{
    public class TextScenarioInteractions : MonoBehaviour
    {
        public Relics.RelicManager relicManager;
        public GameObject mainText;
        public GameObject relicPanel;
        public Button skipRelicButton;
        public GameObject orbListPanel;
        public UpgradeConfirmationPanel upgradeConfirmationPanel;
        private RewiredEventSystem _eventSystem;
        /// <summary>
        /// Starts as an empty action, so invoking it is harmless when nothing has subscribed.
        /// </summary>
        public static System.Action OnInteractionComplete = () => { };

        public static bool isOpen = false;
        /// <summary>
        /// Also true for the whole frame the panel closes in, so the click that closed it is not
        /// also handled by the game.
        /// </summary>
        public static bool wasOpenThisFrame => isOpen || _closedFrame == Time.frameCount;
        /// <summary>
        /// Starts at −1, which Time.frameCount never equals, so wasOpenThisFrame is false until a
        /// real close.
        /// </summary>
        private static int _closedFrame = -1;
        private void Awake()
        {
            // Needs an object tagged InputSystem that carries a RewiredEventSystem; that event
            // system is used to move controller focus.
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        }

        void OnEnable()
        {
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            mainText.SetActive(false);
            isOpen = true;
        }
        private void OnDisable()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
            // The isOpen check makes only the first disable after an open restore the text and
            // stamp the frame. The null check covers a main text that has already been destroyed.
            if (mainText != null && isOpen) {
                mainText.SetActive(true);
                isOpen = false;
                _closedFrame = Time.frameCount;
            }
        }

        public void OfferRelic(Relics.RelicRarity rarity, int numChoices = 1)
        {
            relicPanel.SetActive(true);

            RelicIcon[] relicIcons = relicPanel.GetComponentsInChildren<RelicIcon>();
            // Icons are paired with relics by index. Example: with 3 icons and 2 relics, the third
            // icon's parent button is hidden.
            Relics.Relic[] offerRelics = relicManager.GetMultipleRelicsOfRarity(numChoices, rarity, true);

            int i = 0;
            foreach (RelicIcon icon in relicIcons)
            {
                if (i < offerRelics.Length)
                {
                    icon.SetRelic(offerRelics[i]);
                }
                else
                {
                    icon.transform.parent.gameObject.SetActive(false);
                }
                i++;
            }

            Button b = relicIcons[0].GetComponentInParent<Button>();
            // Selects the first relic button, so a controller starts on an offer; the coroutine
            // defers this by one frame.
            StartCoroutine(SetSelectedButton(b.gameObject));

            // Shown even if it was hidden by an earlier non-skippable offer.
            skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelic(Relics.Relic relic)
        {
            relicPanel.SetActive(true);

            RelicIcon[] relicIcons = relicPanel.GetComponentsInChildren<RelicIcon>();
            int i = 0;
            foreach (RelicIcon icon in relicIcons)
            {
                if (i == 0)
                {
                    // Only the first icon holds the relic, and it takes focus; every other icon's
                    // parent is hidden.
                    icon.SetRelic(relic);
                    Button b = icon.GetComponentInParent<Button>();
                    StartCoroutine(SetSelectedButton(b.gameObject));
                }
                else
                {
                    icon.transform.parent.gameObject.SetActive(false);
                }
                i++;
            }

            skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelicNonSkippable(Relics.Relic relic)
        {
            mainText.gameObject.SetActive(false);
            OfferSpecificRelic(relic);
            // Must come after OfferSpecificRelic, which turns the skip button back on.
            skipRelicButton.gameObject.SetActive(false);
        }

        public void ShowRelicDetails(GameObject clickedButton, Relics.Relic relic)
        {
            upgradeConfirmationPanel.gameObject.SetActive(true);
            upgradeConfirmationPanel.PopulateDataForRelic(relic);
            // Tells the controller submenu which button to refocus when the panel is left.
            upgradeConfirmationPanel.GetComponent<PeglinUI.ControllerSupport.SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
            // Only the most recently inspected relic is staged, and ACCEPT_RELIC adds that one.
            _stagedRelic = relic;
        }

        public IEnumerator SetSelectedButton(GameObject button)
        {
            // Waits one frame before handing focus to the event system.
            yield return null;
            _eventSystem.SetSelectedGameObject(button);
        }

        private Relics.Relic _stagedRelic;
        void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // The same static event also fires from other UI, so clicks are ignored while paused
            // or while the inventory is open.
            if (PauseMenu.Paused || PeglinUI.InventoryViewController.isOpen)
            {
                // If we are viewing the deck, don't allow the player to click on the upgrade option
                return;
            }
            switch (type)
            {
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                    Debug.Log("Remove orb confirmed!! " + chosen);
                    break;
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                    Debug.Log("Upgrade orb confirmed!! " + chosen);
                    break;
                case UpgradeOption.UpgradeType.INSPECT_RELIC:
                    RelicIcon.HideTooltip?.Invoke(false);
                    ShowRelicDetails(clickedButton, clickedButton.GetComponentInChildren<RelicIcon>().relic);
                    break;
                case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                    RelicIcon.HideTooltip?.Invoke(false);
                    upgradeConfirmationPanel.gameObject.SetActive(false);
                    // Adds whichever relic ShowRelicDetails staged last, not the button that
                    // raised ACCEPT.
                    relicManager.AddRelic(_stagedRelic);

                    EndInteraction();
                    break;
                case UpgradeOption.UpgradeType.SKIP:
                    EndInteraction();
                    break;
                case UpgradeOption.UpgradeType.INSPECT_NEW_ORB:
                case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED:
                case UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED:
                    // Orb upgrade results need no handling in this panel.
                    break;
            }
        }

        private void EndInteraction()
        {
            OnInteractionComplete?.Invoke();
            // Deactivating runs OnDisable, which restores the text and records the close frame
            // while isOpen is still set.
            gameObject.SetActive(false);
            mainText.SetActive(true);
        }
    }
}
