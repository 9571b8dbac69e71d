/*
 * Opens and closes the deck inventory overlay and routes a clicked orb into one of five modes:
 * viewing, upgrading, removing, shop removing or duplicating. A Show method sets the mode, saves
 * and clears the UI selection, turns off the playfield mouse detector, and raises the static open
 * flags and the toggle delegate. A clicked orb fills the confirmation panel for the mode, and in
 * the editing modes a one-shot handler waits for the confirm click before changing the deck.
 * Closing reports the chosen orb to the dialogue system's Lua variables when a mode needs it. It
 * restores the saved selection and detector state, and clears wasOpenThisFrame only at end of
 * frame.
 */
using Battle.Attacks;
using DG.Tweening;
using Currency;
using Map.MinimapView;
using PeglinUI.PostBattle;
using DialogueSystem = PixelCrushers.DialogueSystem;
using Rewired.Integration.UnityUI;
using LORVENEX.Scenarios;
using Saving;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PeglinUI
{
    public class InventoryViewController : MonoBehaviour
    {
        public delegate void InventoryViewToggle(bool open);
        /// <summary>
        /// Starts as an empty lambda, so ShowInventory and Close can invoke it without a null
        /// check.
        /// </summary>
        public static InventoryViewToggle onInventoryViewToggled = (bool open) => { };
        public static bool isOpen = false;
        /// <summary>
        /// Set on open and cleared by a coroutine at the end of the frame in which the inventory
        /// closes. Input handled later in that same frame still sees the inventory as just open.
        /// </summary>
        public static bool wasOpenThisFrame = false;

        public DeckManager deckManager;
        [Header("Internal References")]
        [SerializeField] GameObject _mainContainer;
        public InventoryGridPopulator inventoryGridPopulator;
        public UpgradeConfirmationPanel upgradeConfirmationPanel;
        public Button backButton;
        private ControllerSupport.SubMenuControllerConnection _subMenuControllerConnection;

        [Header("External References")]
        public GameObject playfieldMouseDetector;
        RewiredEventSystem _rewiredEventSystem;
        /// <summary>
        /// Holds the detector's active state from the last open, so Close can put it back. It
        /// defaults to true, and the dialogue curtain removal event forces it back to true.
        /// </summary>
        private bool _wasPlayfieldDetectorActive = true;
        GameObject _previouslySelected;
        private enum InventoryViewState
        {
            Viewing,
            Upgrading,
            Removing,
            Duplicating,
            RemovingShop,//RemovingShop is basically a special type of "Removing," which also gives specific dialogue
        }
        /// <summary>
        /// Set by each ShowInventoryFor method before it opens the view, and reset to Viewing on
        /// every close. It chooses how a clicked orb is shown and whether the dialogue system hears
        /// the result.
        /// </summary>
        private InventoryViewState _state;

        private void Awake()
        {
            // Cached so a click can tell the panel which object to reselect when it closes.
            _subMenuControllerConnection = upgradeConfirmationPanel.GetComponent<ControllerSupport.SubMenuControllerConnection>();
            _state = InventoryViewState.Viewing;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so a disabled controller reacts to no curtain or orb
            // events.
            DialogueSystemScenario.DialogueCurtainRemoved += SetCurtainInactive;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
        }

        private void OnDisable()
        {
            // Clears both flags here, so a controller disabled while open does not leave
            // GameBlockingWindow reporting an open window.
            isOpen = false;
            wasOpenThisFrame = false;

            DialogueSystemScenario.DialogueCurtainRemoved -= SetCurtainInactive;

            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // Only inspect clicks made while open are handled here; confirm clicks reach
            // ConfirmationButtonClicked instead.
            if (isOpen && type == UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE)
            {
                // _rewiredEventSystem is first assigned in ShowInventory. Until then the grid's
                // first object is used as the return target for the panel.
                GameObject currSelected = _rewiredEventSystem != null ? _rewiredEventSystem.currentSelectedGameObject : inventoryGridPopulator.firstObject;
                _subMenuControllerConnection.setActiveOnReturn = currSelected;

                upgradeConfirmationPanel.gameObject.SetActive(true);
                switch (_state)
                {
                    // Viewing only shows the orb; no confirmation handler is added, so nothing in
                    // the deck changes.
                    case InventoryViewState.Viewing:
                        upgradeConfirmationPanel.PopulateDataForInspectOrb(chosen);
                        break;
                    case InventoryViewState.Upgrading:
                        upgradeConfirmationPanel.PopulateDataForOrbUpgrade(chosen);
                        // Waits for one more UpgradeOption click, and ConfirmationButtonClicked
                        // removes itself on that click.
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                    case InventoryViewState.Removing:
                    case InventoryViewState.RemovingShop:
                        upgradeConfirmationPanel.PopulateDataForRemoveOrb(chosen);
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                    case InventoryViewState.Duplicating:
                        upgradeConfirmationPanel.PopulateDataForDuplication(chosen);
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                }
            }
        }

        private void ConfirmationButtonClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen)
        {
            // Unsubscribes first, so each subscription handles only one click. A type other than
            // the three confirmations skips the switch and only ends the wait.
            UpgradeOption.OnUpgradeOptionClicked -= ConfirmationButtonClicked;
            switch (type)
            {
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                    // The upgraded orb is returned separately, so the names before and after the
                    // upgrade can both be passed to the dialogue.
                    var upgradedOrb = deckManager.UpgradeSpecificOrb(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel(), upgradedOrb.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                    deckManager.RemoveSpecifiedOrbFromDeck(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
                case UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED:
                    deckManager.AddOrbToDeck(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    break;
            }
        }

        public void DeckButtonPressed()
        {
            // Ignores the button entirely while the pause menu is open or blocking.
            if(PauseMenu.Paused || PauseMenu.PauseBlock)
            {
                return;
            }

            if (isOpen)
            {
                HideInventory();
            }
            else
            {
                // Opens only when no other blocking window is up. This class's own isOpen is
                // already false on this branch.
                if (!GameBlockingWindow.windowOpen)
                {
                    inventoryGridPopulator.onlyShowUpgrades = false;
                    ShowInventory();
                }
            }
        }
        
        public void ShowAllInventory()
        {
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
        }
        
        public void ShowInventoryUpgradeOnly()
        {
            inventoryGridPopulator.onlyShowUpgrades = true;
            ShowInventory();
        }

        public void ShowInventory()
        {
            // Looks up the event system by the InputSystem tag on every open, so Close uses the
            // one found at the latest open.
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
            // Clears the selection so controller navigation starts fresh inside the grid; Close
            // restores the saved object.
            _rewiredEventSystem.SetSelectedGameObject(null);

            if (playfieldMouseDetector != null)
            {
                // Records the state before turning the detector off. This way a detector that was
                // already off stays off after Close.
                _wasPlayfieldDetectorActive = playfieldMouseDetector.activeSelf;
                playfieldMouseDetector.SetActive(false);
            }
            isOpen = true;
            wasOpenThisFrame = true;
            onInventoryViewToggled(true);
            _mainContainer.SetActive(true);
            upgradeConfirmationPanel.gameObject.SetActive(false);
        }

        public void HideInventory()
        {
            // Upgrading, Removing and Duplicating leave the dialogue waiting for a choice. Backing
            // out sets chosenOrb to the string "nil", refreshes responses and sends the MenuClosed
            // message.
            if (_state != InventoryViewState.Viewing && _state != InventoryViewState.RemovingShop)
            {
                DialogueSystem.DialogueLua.SetVariable("chosenOrb", "nil");
                DialogueSystem.DialogueManager.UpdateResponses();
                DialogueSystem.Sequencer.Message("MenuClosed");
            }
            _state = InventoryViewState.Viewing;
            Close();
        }

        public void OrbSelected(string chosenOrb, string upgradedOrb = "")
        {
            //If we're in Upgrading mode, the scenario dialogue needs the chosenOrb variable
            //In Viewing mode, we don't need the scenario dialogue to make a call
            if (_state != InventoryViewState.Viewing && _state != InventoryViewState.RemovingShop)
            {
                // For removal and duplication, upgradedOrb gets its empty-string default.
                DialogueSystem.DialogueLua.SetVariable("chosenOrb", chosenOrb);
                DialogueSystem.DialogueLua.SetVariable("upgradedOrb", upgradedOrb);
                DialogueSystem.DialogueManager.UpdateResponses();
                DialogueSystem.Sequencer.Message("MenuClosed");
            }
            // Shop removal skips the dialogue and instead tells the RemoveOrbButton in the scene
            // that an orb was removed. If no such button is found, it only logs an error.
            if(_state == InventoryViewState.RemovingShop)
            {
                RemoveOrbButton removalButton = FindObjectOfType<RemoveOrbButton>(); 
                if (removalButton == null)
                {
                    Debug.LogError("Cannot find RemoveOrbButton!");
                }
                else
                {
                    removalButton.OrbRemoved();
                }
            }

            //Default state when we're back in the Inventory
            _state = InventoryViewState.Viewing;

            Close();
        }

        private void Close()
        {
            // isOpen drops at once, while wasOpenThisFrame stays true until the coroutine reaches
            // the end of the frame.
            isOpen = false;
            StartCoroutine(MarkClosedAtEndOfFrame());
            onInventoryViewToggled(false);

            // Each reference is null-checked because Close also runs on paths where objects may be
            // gone, such as after scene teardown.
            if (_mainContainer != null)
            {
                _mainContainer.SetActive(false);
            }
            if (upgradeConfirmationPanel != null)
            {
                upgradeConfirmationPanel.gameObject.SetActive(false);
            }
            if (playfieldMouseDetector != null)
            {
                playfieldMouseDetector.SetActive(_wasPlayfieldDetectorActive);
            }
            // If nothing was selected when the view opened, the selection is left as it is.
            if (_previouslySelected != null)
            {
                _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
            }
        }
        private IEnumerator MarkClosedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            wasOpenThisFrame = false;
        }

        /// <summary>
        /// When skippable is false, the back button is hidden, so the player must pick an orb to
        /// leave.
        /// </summary>
        public void ShowInventoryForOrbRemoval(bool skippable = true)
        {
            _state = InventoryViewState.Removing;
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ShowInventoryForOrbRemovalShop()
        {
            // Shop removal always shows the back button, and selecting an orb here never sets the
            // dialogue variables.
            _state = InventoryViewState.RemovingShop;
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            ToggleBackButton(true);
        }

        public void ShowInventoryForOrbUpgrade(bool skippable = true)
        {
            _state = InventoryViewState.Upgrading;
            // Upgrading is the only mode that limits the grid to orbs that can be upgraded.
            inventoryGridPopulator.onlyShowUpgrades = true;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ShowInventoryForOrbDuplication(bool skippable = true)
        {
            _state = InventoryViewState.Duplicating;
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ToggleBackButton(bool showButton)
        {
            backButton.gameObject.SetActive(showButton);
        }

        void SetCurtainInactive()
        {
            // After the dialogue curtain is removed, the next Close turns the playfield detector
            // on even if it was off when the view opened.
            _wasPlayfieldDetectorActive = true;
        }
    }
}
