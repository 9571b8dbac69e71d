/*
 * Runs one shop slot. Initialize binds a purchasable item and the ShopManager, and fills the
 * image, price and a randomly tilted background. Gold add and remove events re-check
 * affordability, which tints the price and greys out the slot. Hover or controller selection
 * raises the static OnShopItemHover event, which drives the preview, and shows a tooltip. Opening
 * details subscribes to the shared confirmation panel's events. Any option clicked there, or a
 * direct call, runs PurchaseItem, which unsubscribes, charges through ShopManager and marks the
 * slot purchased.
 */
using System;
using Battle;
using DG.Tweening;
using PeglinUI;
using PeglinUI.PostBattle;
using PeglinUI.UI;
using PeglinUI.ShopUI;
using PeglinUI.UIUtils;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Scenarios.Shop
{
    public class ShopItem : MonoBehaviour
    {
        [Header("Parameters")]
        public Color affordableColor = Color.white;
        [FormerlySerializedAs("unaffodableColor")] public Color unaffordableColor = Color.red;

        #region PROPERTIES
        [HideInInspector] public Selectable selectable;
        [Header("Scene Refs")] 
        public Image itemImage;
        public GameObject itemObject;
        public GameObject itemBackground;
        public float itemBackgroundAngleRange;

        public TextMeshProUGUI goldText;
        public GameObject outOfStockOverlay;
        public GameObject priceDisplay;

        public Button button;
        public AudioClip purchaseSfx;

        public delegate void ShopItemHoverEvent(IPurchasableItem item);

        /// <summary>
        /// Static so a preview object can listen to every slot without holding a reference to each
        /// one.
        /// </summary>
        public static ShopItemHoverEvent OnShopItemHover;
        
        private IPurchasableItem _item;

        private Button _button;
        private ShopManager _sm;
        /// <summary>
        /// Once set, this blocks further purchases, hover events and affordability updates.
        /// </summary>
        private bool _purchased;
        /// <summary>
        /// Cached so PurchaseItem can refuse without asking the currency manager again.
        /// </summary>
        private bool _affordable;
        
        private Coffee.UIEffects.UIEffect _grayscaleEffect;
        private Coffee.UIEffects.UIShadow _shadowEffect;
        private Coffee.UIEffects.UIFlip _flipEffect;
        
        #endregion

        private void OnEnable()
        {
            // Every gold change re-checks this slot, so its price colour follows the player's
            // balance while the slot is enabled.
            Currency.CurrencyManager.OnGoldAdded += CheckItemOnCurrencyChange;
            Currency.CurrencyManager.OnGoldRemoved += CheckItemOnCurrencyChange;
        }

        private void OnDisable()
        {
            Currency.CurrencyManager.OnGoldAdded -= CheckItemOnCurrencyChange;
            Currency.CurrencyManager.OnGoldRemoved -= CheckItemOnCurrencyChange;
        }

        private void CheckItemOnCurrencyChange(int originalAmount, int currencyChange, bool silent)
        {
            // Gold can change before Initialize has bound an item; GetCost would then have nothing
            // to call.
            if (_item == null)
            {
                return;
            }
            ValidateItemIsAffordable();
        }

        private void ValidateItemIsAffordable()
        {
            // After a purchase the price display is hidden, so affordability styling no longer
            // matters.
            if (_purchased)
            {
                return;
            }
            // The item's cost already holds the doubled-prices relic's multiplier.
            int cost = _item.GetCost();
            // Equal gold counts as affordable: cost 50 with 50 gold passes.
            bool affordable = Currency.CurrencyManager.Instance.GoldAmount >= cost;
            goldText.color = affordable ? affordableColor : unaffordableColor;
            // The greyscale effect marks items the player cannot afford.
            _grayscaleEffect.enabled = !affordable;
            _affordable = affordable;
        }

        public void Initialize(IPurchasableItem item, ShopManager sm)
        {
            // Effects are looked up once and reused if Initialize runs again; inactive children
            // are included.
            if (_grayscaleEffect == null)
            {
                _grayscaleEffect = GetComponentInChildren<Coffee.UIEffects.UIEffect>(true);
            }
            if (_flipEffect == null)
            {
                _flipEffect = GetComponentInChildren<Coffee.UIEffects.UIFlip>(true);
            }
            
            _item = item;

            itemImage.sprite = item.GetPurchasableImage();
            itemImage.rectTransform.localScale = item.GetSpriteLocalScale();
            
            // Moves the pivot to the sprite's own pivot, so the scale set just above grows the
            // image about that point.
            itemImage.rectTransform.pivot = OrbUIUtils.GetSpritePivotPointRelative(itemImage.sprite);

            // background a little random
            float rotVariation = UnityEngine.Random.value * itemBackgroundAngleRange - itemBackgroundAngleRange/2;
            // Rotate is relative, so the offset adds to the current angle. Example: with a range
            // of 10 and a random value of 0.3 the angle changes by 3 − 5 = −2 degrees; the spread
            // is −5 to just under +5.
            itemBackground.GetComponent<RectTransform>().Rotate(0, 0, rotVariation);

            int cost = item.GetCost();
            // Invariant culture keeps the digits the same in every locale.
            goldText.text = cost.ToString(System.Globalization.CultureInfo.InvariantCulture);

            _button = GetComponentInChildren<Button>();
            _sm = sm;
            selectable = _button;
            
            // Sets the first colour and greyscale state before any gold event arrives.
            ValidateItemIsAffordable();
            
            MouseOverDetectorPointerHandler pointerHandler = GetComponent<MouseOverDetectorPointerHandler>();
            SelectionEventListener listener = GetComponentInChildren<SelectionEventListener>(true);
            
            // Mouse hover raises the preview event and shows a tooltip that follows the pointer,
            // shifted 0.25 to the right of the default offset.
            pointerHandler.OnPointerEntered += _ => {
                if (!_purchased)
                {
                    OnShopItemHover?.Invoke(_item);
                    item.ShowTooltip(transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET + 0.25f*Vector2.right, true);
                }
            };

            pointerHandler.OnPointerExited += _ =>
            {
                TooltipManager.Instance.HideTooltip();
            };

            listener.OnSelectionEvent += () =>
            {
                // Selection also fires for mouse users, so this runs only when input is not
                // pointer-based; that stops the event and tooltip firing twice.
                if (!ControllerInputManager.IsPointerBased && !_purchased)
                {
                    OnShopItemHover?.Invoke(_item);
                    item.ShowTooltip(transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET);
                }
            };

            listener.OnDeselectionEvent += () =>
            {
                TooltipManager.Instance.HideTooltip();
            };
        }

        public void ShowUpgradeInformation()
        {
            if (_purchased)
            {
                return;
            }
            // The confirmation panel belongs to ShopManager and every slot shares it, which is why
            // this slot subscribes only while it owns the panel.
            _sm.upgradeConfirmationPanel.gameObject.SetActive(true);
            _item.ShowUpgradeDetailsPanel(_sm.upgradeConfirmationPanel);

            // These subscriptions stay until a purchase or a close press removes them.
            UpgradeOption.OnUpgradeOptionClicked += OnUpgradeOptionClicked;
            UIControlsSelf.OnClosePressed += RemoveUpgradeCallback;
        }

        private void RemoveUpgradeCallback()
        {
            UpgradeOption.OnUpgradeOptionClicked -= OnUpgradeOptionClicked;
            UIControlsSelf.OnClosePressed -= RemoveUpgradeCallback;
            
            _sm.upgradeConfirmationPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Every option type on the panel counts as confirming the purchase.
        /// </summary>
        void OnUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedbutton = null, GameObject chosen = null)
        {
            PurchaseItem();
        }

        public void PurchaseItem()
        {
            // An already bought or unaffordable item gives only the invalid-selection sound.
            if (_purchased || !_affordable)
            {
                UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                return;
            }
            // Unsubscribes before charging, so later clicks on the shared panel cannot buy this
            // slot again.
            UIControlsSelf.OnClosePressed -= RemoveUpgradeCallback;
            UpgradeOption.OnUpgradeOptionClicked -= OnUpgradeOptionClicked;
            _sm.upgradeConfirmationPanel.gameObject.SetActive(false);

            _sm.PurchaseItem(_item);
            // Set after ShopManager takes the item, so hover and affordability updates stop from
            // here on.
            _purchased = true;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx(purchaseSfx);

            TooltipManager.Instance.HideTooltip();
            GetComponentInChildren<ButtonHandleHover>().enabled = false;
            DoPurchaseAnimation();

            priceDisplay.SetActive(false);
        }

        void DoPurchaseAnimation()
        {
            // The image rises one world unit above the slot while fading from opaque to clear,
            // both over half a second.
            itemImage.transform.DOMoveY(transform.position.y + 1f, .5f).SetEase(Ease.OutSine);
            itemImage.DOFade(0, .5f).SetEase(Ease.OutCubic).From(1);
        }

        public void SetInteractable(bool value)
        {
            // Before Initialize there is no cached button, so the call does nothing.
            if (_button != null)
            {
                _button.enabled = value;
            }
        }
    }
}
