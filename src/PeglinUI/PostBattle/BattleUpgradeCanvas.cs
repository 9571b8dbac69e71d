/*
 * Runs the post-battle reward screen, where the player pays gold to heal, add an orb or upgrade an
 * orb, and then may be offered a choice of relics. Callers first hand over the deck and health
 * controller through ConfigureForPostBattleRewards, or switch to relic-only mode through
 * ConfigureForRelicGrantOnly, before Start runs. Button clicks arrive through the static
 * UpgradeOption.OnUpgradeOptionClicked event and go to one handler, which switches on the option
 * type. That handler uses the running costs and the one staged GameObject that the inspect and
 * confirm steps share. Leaving the screen first goes through FinishUpgradeStep, which may switch
 * to the RELIC state. It then goes through CloseAndMoveOn, whose outro tween fires
 * OnBattleUpgradeOver and deactivates the object.
 */
using Battle;
using Battle.Attacks;
using Currency;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Relics;
using System.Globalization;
using System.Linq;
using Worldmap;
using I2.Loc;
using Cruciball;
using TMPro;
using Battle.StatusEffects;
using Coffee.UIEffects;
using PeglinUI.ControllerSupport;
using Data;

namespace PeglinUI.PostBattle
{
    public class BattleUpgradeCanvas : MonoBehaviour
    {
        /// <summary>
        /// Listeners are told when the screen has finished its closing animation, just before the
        /// object is deactivated.
        /// </summary>
        public delegate void BattleUpgradeOver();

        /// <summary>
        /// Starting gold prices. The relic that doubles coins and prices doubles them once during
        /// setup, so 25 becomes 50.
        /// </summary>
        private const int DEFAULT_ADD_COST = 25;
        private const int DEFAULT_HEAL_COST = 25;
        private const int DEFAULT_UPGRADE_COST = 25;
        /// <summary>
        /// Added to the add-orb price after each purchase. Under doubled prices the upgrade step of
        /// 10 is used instead.
        /// </summary>
        private const int ADD_ORB_PRICE_INCREASE = 5;
        private const int UPGRADE_ORB_PRICE_INCREASE = 10;
        /// <summary>
        /// Starts as an empty delegate, so invoking it with no subscribers does nothing.
        /// </summary>
        public static BattleUpgradeOver OnBattleUpgradeOver = delegate { };

        [Header("External Panels")]
        [SerializeField] CanvasGroup _mainCanvasGroup;
        [SerializeField] UpgradeConfirmationPanel _upgradeConfirmationPanel;
        [SerializeField] RectTransform _panelToScale;
        [SerializeField] GameObject _ballInventoryPanel;
        [SerializeField] GameObject _mainOptionsPanel;
        [SerializeField] GameObject _relicPanel;
        [Header("Panel Elements")]
        [SerializeField] PopulateSuggestionOrbs _suggestionOrbs;
        [SerializeField] Button _upgradeButton;
        [SerializeField] Button _healButton;
        [SerializeField] Button _skipButton;
        [Header("Managers")]
        DeckManager _deckManager;
        [SerializeField] Cruciball.CruciballManager _cruciballManager;
        [SerializeField] Relics.RelicManager _relicManager;
        PlayerHealthController _playerHealthController; //set externally, after battle

        [Header("Variables")]
        [SerializeField] float _minPanelWidth = 42;
        int _currentHealCost = DEFAULT_HEAL_COST;
        int _currentAddOrbCost = DEFAULT_ADD_COST;
        int _currentUpgradeOrbCost = DEFAULT_UPGRADE_COST;
        /// <summary>
        /// Holds whatever the last inspect step picked: an orb for the orb cases, or the clicked
        /// relic button for INSPECT_RELIC. The matching confirm case reads it back.
        /// </summary>
        GameObject _stagedUpgrade;

        /// <summary>
        /// MAIN shows the heal, add and upgrade options. RELIC shows the relic choice, and in this
        /// state SKIP closes the screen directly.
        /// </summary>
        public enum State
        {
            MAIN, RELIC
        }
        State _state = State.MAIN;

        bool _hasHealed;
        
        Color _upgradeButtonDefaultColor;

        /// <summary>
        /// The handler is subscribed while the object is enabled. Clicks on any UpgradeOption reach
        /// it through the static event.
        /// </summary>
        private void OnEnable()
        {
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
        }

        private void OnDisable()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        // Start is called before the first frame update
        void Start()
        {
            // The default colour is captured before SetUpPostBattleOptions runs, because
            // CheckForUpgradeButtonEnabled tweens back to this value.
            _upgradeButtonDefaultColor = _upgradeButton.GetComponent<Image>().color;
            // If SetupRelicGrant already ran through ConfigureForRelicGrantOnly, the state is
            // RELIC and the orb and heal options are never set up.
            if(_state == State.MAIN)
                SetUpPostBattleOptions();

            // animate panel scaling
            Vector2 currentSizeDelta = _panelToScale.sizeDelta;
            // The tween runs from the minimum width to the panel's authored size, so the panel
            // grows sideways, for example from 42 to its full width over 0.65 s. SetUpdate(true)
            // makes it ignore Time.timeScale.
            currentSizeDelta.x = _minPanelWidth;
            _panelToScale.DOSizeDelta(_panelToScale.sizeDelta, 0.65f).From(currentSizeDelta, true).SetUpdate(true).onComplete += FinishIntroLerp;

            GetComponent<Canvas>().worldCamera = Camera.main;

            // In relic mode the selection arrow is hidden during the intro. FinishIntroLerp shows
            // it again once the panel has reached its full size.
            if (_state == State.RELIC)
            {
                var relicButton = GetComponentInChildren<RelicButtonHandleInput>();
                if (relicButton != null && relicButton.selectionArrow != null)
                {
                    relicButton.selectionArrow.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs when the intro tween completes. It puts the arrow on the first relic button and
        /// asks each relic button to realign now that the layout has its final width.
        /// </summary>
        void FinishIntroLerp()
        {
            if (_state == State.RELIC)
            {
                var relicButtons = GetComponentsInChildren<RelicButtonHandleInput>();
                if (relicButtons != null && relicButtons.Length > 0)
                {
                    relicButtons[0].selectionArrow.gameObject.SetActive(true);
                    foreach(var relicButton in relicButtons)
                    {
                        relicButton.StartFixAlignmentRoutine();
                    }
                }
            }
        }

        /// <summary>
        /// Must be called before Start. Otherwise SetUpPostBattleOptions finds no DeckManager and
        /// deactivates the screen.
        /// </summary>
        public void ConfigureForPostBattleRewards(DeckManager deckManager, PlayerHealthController playerHealthController)
        {
            _deckManager = deckManager;
            _playerHealthController = playerHealthController;
        }

        /// <summary>
        /// Enters the RELIC state right away with a single relic offered. Called before Start, this
        /// skips the orb and heal setup.
        /// </summary>
        public void ConfigureForRelicGrantOnly(RelicRarity rarity)
        {
            SetupRelicGrant(rarity, true);
        }

        public void SetUpPostBattleOptions()
        {
            if (_deckManager == null)
            {
                Debug.LogWarning("BattleUpgradeCanvas::OnEnable(): No DeckManager set. Did you leave this enabled when it shouldn't be?");
                gameObject.SetActive(false);
                return;
            }
            if (_playerHealthController == null)
            {
                Debug.LogError("BattleUpgradeCanvas::OnEnable(): No PlayerHealthController set");
                return;
            }
            
            {
                // The boss and Ballwark heals go to the Player-tagged object found here, not to
                // the controller passed in through ConfigureForPostBattleRewards.
                var playerHealthController = GameObject.FindWithTag("Player")?.GetComponent<PlayerHealthController>();
                if (playerHealthController != null)
                {
                    //  check for status effects on player that might alter healing
                    if (_relicManager.AttemptUseRelic(RelicEffect.HEAL_WITH_BALLWARK))
                    {
                        var statusEffectController = playerHealthController.GetComponentInChildren<PlayerStatusEffectController>();
                        // Heals 4 only when the relic check passes and the player currently has
                        // the Ballwark status effect.
                        if (statusEffectController != null && statusEffectController.HasEffect(StatusEffectType.Ballwark))
                            playerHealthController.Heal(4);
                    }
                    //  heal logic
                    if (StaticGameData.currentNode != null && StaticGameData.currentNode.RoomType == RoomType.BOSS)
                    {
                        if (_cruciballManager.LessHealingFromBosses())
                        {
                            // Rounds half of max health up, so a maximum of 75 heals 38.
                            playerHealthController.Heal(Mathf.Ceil(playerHealthController.MaxHealth / 2f));
                        }
                        else
                        {
                            playerHealthController.HealToFull();
                        }
                    }
                }
                else
                    Debug.LogError("PlayerHealthController reference missing after battle!");
            }

            // Doubles the stored costs in place, so each call doubles them again. With the
            // defaults, every price goes from 25 to 50.
            if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES))
            {
                _currentHealCost *= 2;
                _currentAddOrbCost *= 2;
                _currentUpgradeOrbCost *= 2;
            }

            _suggestionOrbs.Initialize(_currentAddOrbCost);

            var upgradeCostText = _upgradeButton.GetComponentInChildren<SimpleCostText>();
            upgradeCostText.SetGold(_currentUpgradeOrbCost);

            CheckForUpgradeButtonEnabled();

            // The skip button is turned on here.
            _skipButton.gameObject.SetActive(true); //premptively check it (this can change environments)

            // Runs after any boss or Ballwark healing above, so the heal button reflects the
            // health the player has after those heals.
            CheckIfHealthChanged();
        }

        /// <summary>
        /// updates the heal button for the player's current health
        /// </summary>  
        void CheckIfHealthChanged()
        {
            // At full health, the relic check either relabels the heal button to offer a max-HP
            // increase at the same price, or hides the button.
            if (_playerHealthController.CurrentHealth >= _playerHealthController.MaxHealth)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.INC_MAX_HP_IF_FULL_HP))
                {
                    _healButton.GetComponentInChildren<Localize>().Term = "Menu/post_battle_increase_max_hp";
                    _healButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentHealCost);
                }
                else
                    _healButton.gameObject.SetActive(false);
            }
            else
            {
                _healButton.gameObject.SetActive(true);
                _healButton.GetComponentInChildren<Localize>().Term = "Menu/post_battle_heal_percent";
                _healButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentHealCost);
                LocalizationParamsManager paramsManager = _healButton.GetComponentInChildren<LocalizationParamsManager>();
                // The percent is shown as a rounded whole number with invariant formatting, so a
                // value of 0.2 shows as "20".
                paramsManager.SetParameterValue("POST_BATTLE_HEAL_PERCENT", Mathf.RoundToInt(_playerHealthController.endOfBattleHealPercent * 100).ToString(CultureInfo.InvariantCulture), true);
                paramsManager.SetParameterValue("POST_BATTLE_HEAL_AMOUNT", _playerHealthController.endOfBattleHealAmount.ToString(), true);
                _healButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentHealCost);
            }
        }
        /// <summary>
        /// With no upgradeable orbs, the button's UIEffect factor tweens to 1 and its tint to
        /// white. Otherwise the factor goes back to 0 and the tint to the colour captured in Start.
        /// </summary>
        void CheckForUpgradeButtonEnabled()
        {
            var buttonUIEffect = _upgradeButton.GetComponent<UIEffect>();
            var buttonImg = _upgradeButton.GetComponent<Image>();
            float animDuration = 0.35f;
            if (_deckManager.GetUpgradeableOrbs().Count <= 0)
            {
                DOTween.To(() => buttonUIEffect.effectFactor, x => buttonUIEffect.effectFactor = x, 1, animDuration);

                buttonImg.DOColor(Color.white, animDuration);
            }
            else
            {
                DOTween.To(() => buttonUIEffect.effectFactor, x => buttonUIEffect.effectFactor = x, 0, animDuration);

                buttonImg.DOColor(_upgradeButtonDefaultColor, animDuration);
            }
        }

        /// <summary>
        /// Opens the inventory filtered to upgradeable orbs, but only when there is something to
        /// upgrade and the player can afford the current upgrade price. Otherwise it plays invalid
        /// feedback.
        /// </summary>
        public void ShowInventoryForUpgrade()
        {
            if (_deckManager.GetUpgradeableOrbs().Count <= 0)
            {
                UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                return;
            }

            if (CurrencyManager.Instance.CanAfford(_currentUpgradeOrbCost))
            {
                _mainOptionsPanel.SetActive(false);
                _ballInventoryPanel.GetComponentInChildren<InventoryGridPopulator>(true).onlyShowUpgrades = true;
                _ballInventoryPanel.SetActive(true);
            }
            else
            {
                _upgradeButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
            }
        }

        public void BackFromInventory()
        {
            _mainOptionsPanel.gameObject.SetActive(true);
            _ballInventoryPanel.SetActive(false);
        }

        /// <summary>
        /// Hides the confirmation panel and the inventory. Every successful purchase calls this
        /// before showing the main options again.
        /// </summary>
        void CloseAdditionalWindows()
        {
            _upgradeConfirmationPanel.gameObject.SetActive(false);
            _ballInventoryPanel.SetActive(false);
        }

        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // Guard against incorrect input
            if (PauseMenu.Paused || InventoryViewController.isOpen)
            {
                return;
            }

            switch (type)
            {
                case UpgradeOption.UpgradeType.HEALTH_HEAL:
                    // Affordability is checked before the once-only flag, so a player who cannot
                    // afford the heal gets the cost feedback rather than the invalid sound.
                    if (!CurrencyManager.Instance.CanAfford(_currentHealCost))
                    {
                        _healButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                    }
                    else
                    {
                        if (_hasHealed)
                        {
                            UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                            return;
                        }
                        // The flag allows only one heal purchase per screen. Later clicks play the
                        // invalid sound and cost nothing.
                        _hasHealed = true;

                        // The max-HP increase of 4 applies only when the relic check passes and
                        // the player is at full health. In every other case the usual
                        // end-of-battle heal amount is applied.
                        if(_relicManager.AttemptUseRelic(RelicEffect.INC_MAX_HP_IF_FULL_HP) && _playerHealthController.CurrentHealth >= _playerHealthController.MaxHealth)
                        {
                            _playerHealthController.AdjustMaxHealth(4);
                        }
                        else
                        {
                            _playerHealthController.HealEndOfBattleAmount();
                        }
                        
                        CurrencyManager.Instance.RemoveGold(_currentHealCost);
                        CloseAdditionalWindows();

                        float animDuration = 0.35f;
                        var buttonUIEffect = _healButton.GetComponent<UIEffect>();
                        // Fades the heal button and its contents after the purchase, in the same
                        // way the upgrade button is shown when nothing can be upgraded.
                        DOTween.To(() => buttonUIEffect.effectFactor, x => buttonUIEffect.effectFactor = x, 1, animDuration);

                        _healButton.GetComponent<Image>().DOColor(Color.white, animDuration);
                        _healButton.GetComponentInChildren<CanvasGroup>().DOFade(0, animDuration);
                    }
                    break;
                case UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE:
                    if (_deckManager.GetUpgradeableOrbs().Count <= 0)
                    {
                        UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                        break;
                    }
                    // Stages the orb that was chosen. clickedButton is stored so that controller
                    // focus returns to it when the panel closes.
                    _stagedUpgrade = chosen;
                    _upgradeConfirmationPanel.gameObject.SetActive(true);
                    _upgradeConfirmationPanel.PopulateDataForOrbUpgrade(_stagedUpgrade);
                    _upgradeConfirmationPanel.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                    _upgradeConfirmationPanel.GetComponentInChildren<SimpleCostText>()?.SetGold(_currentUpgradeOrbCost);
                    break;
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                    // Upgrades the orb staged by INSPECT_ORB_FOR_UPGRADE. This case does not check
                    // affordability itself.
                    _deckManager.UpgradeSpecificOrb(_stagedUpgrade);
                    CloseAdditionalWindows();
                    CurrencyManager.Instance.RemoveGold(_currentUpgradeOrbCost);
                    // The price rises by 10, or by 20 under doubled prices. For example, 25
                    // becomes 35, and a doubled 50 becomes 70.
                    _currentUpgradeOrbCost += _relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? 20 : UPGRADE_ORB_PRICE_INCREASE;
                    _upgradeButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentUpgradeOrbCost);
                    CheckForUpgradeButtonEnabled();
                    _mainOptionsPanel.SetActive(true);
                    break;
                case UpgradeOption.UpgradeType.INSPECT_NEW_ORB:
                    _stagedUpgrade = chosen;
                    _upgradeConfirmationPanel.gameObject.SetActive(true);
                    _upgradeConfirmationPanel.PopulateDataForNewOrb(_stagedUpgrade);
                    _upgradeConfirmationPanel.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                    // The displayed price counts the orb's modifier twice under doubled prices,
                    // as NEW_ORB_CONFIRMED charges it.
                    _upgradeConfirmationPanel.GetComponentInChildren<SimpleCostText>()?.SetGold(_currentAddOrbCost + _stagedUpgrade.GetComponent<Attack>().PostBattleAddLevelCostMod * (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 : 1));
                    break;
                case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED:
                    // The orb's own cost modifier is added once, or twice under doubled prices.
                    // With a modifier of 5, the total is 25 + 5 = 30, or 50 + 5 + 5 = 60 when
                    // doubled.
                    int orbBonus = _stagedUpgrade.GetComponent<Attack>().PostBattleAddLevelCostMod;
                    int orbTotal = _currentAddOrbCost + orbBonus;
                    if (_relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES))
                    {
                        orbTotal += orbBonus;
                    }
                    if(CurrencyManager.Instance.CanAfford(orbTotal))
                    {
                        // The staged orb is added before the gold is removed. Both happen only
                        // after the affordability check above.
                        _deckManager.AddOrbToDeck(_stagedUpgrade);
                        CloseAdditionalWindows();
                        if (_relicManager.RelicEffectActive(RelicEffect.UPGRADE_ADDED_ORBS))
                        {
                            CheckIfHealthChanged();
                        }
                        // Re-evaluates the upgrade button, because the added orb may now be
                        // upgradeable.
                        CheckForUpgradeButtonEnabled();
                        CurrencyManager.Instance.RemoveGold(orbTotal);
                        // Under doubled prices the increase is 10 instead of 5, so 50 becomes 60.
                        // The suggestion row then shows the new base price and turns off the
                        // button for the orb that was just bought.
                        _currentAddOrbCost += _relicManager.RelicEffectActive(RelicEffect.DOUBLE_COINS_AND_PRICES) ? UPGRADE_ORB_PRICE_INCREASE : ADD_ORB_PRICE_INCREASE;
                        _suggestionOrbs.UpdateOrbAdditionCosts(_currentAddOrbCost);
                        _suggestionOrbs.DisableAddButton(_stagedUpgrade);
                        _mainOptionsPanel.SetActive(true);
                    }
                    else
                    {
                        // The unaffordable feedback goes to the button that was clicked, and only
                        // if one was passed.
                        if(clickedButton)
                            clickedButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                    }
                    break;
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                    break;
                case UpgradeOption.UpgradeType.RANDOM_ORB:
                    break;
                case UpgradeOption.UpgradeType.SKIP:
                    // From the relic choice, skipping leaves the screen directly. From the main
                    // options, skipping goes through FinishUpgradeStep, which may still offer
                    // relics.
                    if (_state == State.RELIC)
                    {
                        CloseAndMoveOn();
                    }
                    else
                        FinishUpgradeStep();
                    break;
                case UpgradeOption.UpgradeType.INSPECT_RELIC:
                    // Only handled during the relic choice and when a button was clicked.
                    if (_state != State.RELIC || !clickedButton)
                        break;
                    // The button itself is staged, not the relic. ACCEPT_RELIC reads the relic
                    // back from the staged button's RelicIcon.
                    _stagedUpgrade = clickedButton;
                    var relic = clickedButton.GetComponentInChildren<RelicIcon>().relic;
                    RelicIcon.HideTooltip?.Invoke(false);
                    _upgradeConfirmationPanel.gameObject.SetActive(true);
                    _upgradeConfirmationPanel.PopulateDataForRelic(relic);
                    _upgradeConfirmationPanel.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                    // Relics are offered for free, so the confirmation shows a price of 0.
                    _upgradeConfirmationPanel.GetComponentInChildren<SimpleCostText>()?.SetGold(0);
                    break;
                case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                    if (_state != State.RELIC || !clickedButton)
                        break;
                    // Reads the relic from the staged button rather than from clickedButton.
                    // clickedButton only has to be non-null to pass the guard.
                    var r = _stagedUpgrade.GetComponentInChildren<RelicIcon>().relic;
                    RelicIcon.HideTooltip?.Invoke(false);
                    AcceptRelic(r);
                    break;

            }
        }

        /// <summary>
        /// Decides whether a relic choice follows the orb options. Only when no relic rarity is
        /// found does it close the screen.
        /// </summary>
        public void FinishUpgradeStep()
        {
            CloseAdditionalWindows();

            if(StaticGameData.dataToLoad != null)
            {
                // The cast yields null when the loaded data is not a MapDataBattle. In that case
                // only the override can grant a relic.
                var battleData = StaticGameData.dataToLoad as MapDataBattle;
                RelicRarity rarity = RelicRarity.NONE;

                // A pending rarity override wins over the battle's own granted rarity. It is reset
                // to NONE once used, so it applies only once.
                if (StaticGameData.relicRarityOverride != RelicRarity.NONE)
                {
                    rarity = StaticGameData.relicRarityOverride;
                    StaticGameData.relicRarityOverride = RelicRarity.NONE;
                }
                else if(battleData != null && battleData.grantedRelicRarity != RelicRarity.NONE)
                {
                    rarity = battleData.grantedRelicRarity;
                }

                if (rarity != RelicRarity.NONE)
                {
                    SetupRelicGrant(rarity);
                    return;
                }
            }


            CloseAndMoveOn();
        }

        /// <summary>
        /// Switches to the RELIC state, swaps the main options for the relic panel, and fills the
        /// relic icons with the relics drawn.
        /// </summary>
        void SetupRelicGrant(RelicRarity rarity, bool isTreasure = false)
        {
            _state = State.RELIC;
            _mainOptionsPanel.gameObject.SetActive(false);
            _relicPanel.SetActive(true);
            var relicIcons = _relicPanel.GetComponentsInChildren<RelicIcon>();

            // Number of relics to choose from
            int numRelics = 1;
            // A treasure offers 1 relic, a boss 3, a rare 2, and anything else 1. Each relic check
            // below can add one more, so a boss with both checks passing offers 5.
            if (isTreasure)
                numRelics = 1;
            else if (rarity == RelicRarity.BOSS)
                numRelics = 3; // If boss, there are at least 3 to choose from!
            else if (rarity == RelicRarity.RARE)
                numRelics = 2; // If rare, there are at least 2 relics to choose from!

            // The first extra relic option does not apply to treasure grants.
            if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS) && !isTreasure)
                numRelics++;

            if (_relicManager.AttemptUseRelic(RelicEffect.ADDITIONAL_PEGLIN_CHOICES))
                numRelics++;

            // Fewer relics may come back than were asked for. The loop below copes with any count.
            var multipleRelics = _relicManager.GetMultipleRelicsOfRarity(numRelics, rarity, true);

            int index = 0;
            // Icons beyond the number of relics drawn are hidden through their parent object.
            // Relics beyond the number of icons are never shown.
            foreach(var relicIcon in relicIcons)
            {
                if(index < multipleRelics.Length)
                {
                    relicIcon.SetRelic(multipleRelics[index]);
                    // Tooltips are turned off on the choice icons. INSPECT_RELIC shows the details
                    // in the confirmation panel instead.
                    relicIcon.shouldShowTooltip = false;
                }
                else
                {
                    relicIcons[index].transform.parent.gameObject.SetActive(false);
                }
                index++;
            }
        }

        void AcceptRelic(Relic relic)
        {
            _relicManager.AddRelic(relic);
            CloseAndMoveOn();
        }

        /// <summary>
        /// Unsubscribes and blocks interaction first, so no clicks are handled during the outro.
        /// </summary>
        void CloseAndMoveOn()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
            _mainCanvasGroup.interactable = false;

            Vector2 currentSizeDelta = _panelToScale.sizeDelta;
            currentSizeDelta.x = _minPanelWidth;
            Sequence sequence = DOTween.Sequence();
            // The panel shrinks back to the minimum width over 0.5 s while the fade runs from 0.2
            // s to 0.55 s. The sequence, and so SignalMoveOn, therefore finishes at 0.55 s,
            // ignoring Time.timeScale.
            sequence.Append(_panelToScale.DOSizeDelta(currentSizeDelta, 0.5f).SetUpdate(true));
            sequence.Insert(0.2f, _mainCanvasGroup.DOFade(0, 0.35f).SetUpdate(true));
            sequence.onComplete += SignalMoveOn;
            sequence.Play();
        }

        /// <summary>
        /// Notifies listeners and then deactivates the object, which also runs OnDisable.
        /// </summary>
        void SignalMoveOn()
        {
            OnBattleUpgradeOver?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
