using System.Collections.Generic;
using Currency;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// The post-battle row of orbs offered for adding to the deck. Each is an INSPECT_NEW_ORB
    /// option showing the base add cost; clicking one opens its details in the confirmation panel.
    /// </summary>
    public class PopulateSuggestionOrbs : MonoBehaviour
    {
        [SerializeField] DeckManager _deckManager;
        /// <summary>
        /// An UpgradeOption button holding a SimpleCostText for its price.
        /// </summary>
        [SerializeField] GameObject _suggestionOrbPrefab;
        [SerializeField] int _numberOfSuggestions = 3;

        private readonly List<UpgradeOption> _options = new List<UpgradeOption>();

        /// <summary>
        /// Replaces the row with new suggestions. Each comes from a rarity pool rolled as the shop
        /// rolls it (60% common, 30% uncommon, 10% rare) and repeats an orb already offered only
        /// when the pool has no other; an empty pool offers nothing for that slot.
        /// </summary>
        public void Initialize(int addOrbCost)
        {
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            _options.Clear();

            List<GameObject> offered = new List<GameObject>();
            for (int i = 0; i < _numberOfSuggestions; i++)
            {
                List<GameObject> pool = _deckManager.GetRandomOrbPool();
                if (pool == null || pool.Count == 0)
                {
                    continue;
                }
                List<GameObject> fresh = pool.FindAll(candidate => !offered.Contains(candidate));
                List<GameObject> choices = fresh.Count > 0 ? fresh : pool;
                GameObject orb = choices[Random.Range(0, choices.Count)];
                offered.Add(orb);

                UpgradeOption option = Instantiate(_suggestionOrbPrefab, transform).GetComponent<UpgradeOption>();
                option.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
                option.SpecifiedOrb = orb;
                _options.Add(option);
            }

            UpdateOrbAdditionCosts(addOrbCost);
        }

        /// <summary>
        /// Every suggestion shows the base cost; an orb's own level cost is added when inspected.
        /// </summary>
        public void UpdateOrbAdditionCosts(int addOrbCost)
        {
            foreach (UpgradeOption option in _options)
            {
                SimpleCostText costText = option.GetComponentInChildren<SimpleCostText>(true);
                if (costText != null)
                {
                    costText.SetGold(addOrbCost);
                }
            }
        }

        /// <summary>
        /// Stops the suggestion of this orb from being clicked again once it has been added.
        /// </summary>
        public void DisableAddButton(GameObject orb)
        {
            foreach (UpgradeOption option in _options)
            {
                if (option.SpecifiedOrb != orb)
                {
                    continue;
                }
                Button button = option.GetComponent<Button>();
                if (button != null)
                {
                    button.interactable = false;
                }
            }
        }
    }
}
