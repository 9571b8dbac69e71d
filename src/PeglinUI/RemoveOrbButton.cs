using Scenarios.Shop;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    /// <summary>
    /// The shop's paid orb removal: when affordable, a click opens the deck view to pick the orb,
    /// and the price is paid once the removal is confirmed there.
    /// </summary>
    public class RemoveOrbButton : MonoBehaviour
    {
        public Selectable selectable;
        [SerializeField] private TextMeshProUGUI _costText;

        private ShopManager _shopManager;
        private int _cost;

        public void Initialize(ShopManager shopManager, int cost)
        {
            _shopManager = shopManager;
            _cost = cost;
            if (_costText != null)
            {
                _costText.text = cost.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            selectable.interactable = Currency.CurrencyManager.Instance.CanAfford(cost);
        }

        /// <summary>
        /// The button's click.
        /// </summary>
        public void RequestRemoval()
        {
            if (!selectable.interactable || !Currency.CurrencyManager.Instance.CanAfford(_cost))
            {
                return;
            }
            FindObjectOfType<InventoryViewController>().ShowInventoryForOrbRemovalShop();
        }

        public void OrbRemoved()
        {
            Currency.CurrencyManager.Instance.RemoveGold(_cost, false);
            _shopManager.OrbRemoved();
            DisablePurchase();
        }

        public void DisablePurchase()
        {
            selectable.interactable = false;
        }
    }
}
