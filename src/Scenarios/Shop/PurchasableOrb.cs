/*
 * Wraps an orb prefab as a shop item for the shop UI. The constructor reads the prefab's sprite
 * renderer, its Attack and its rarity. The rarity sets a base price of 25 (common or unknown), 35
 * (uncommon) or 45 (rare), and GetCost multiplies that by the given multiplier. Buying adds the
 * prefab to the deck through the DeckManager. Tooltips and the confirmation panel are filled from
 * the same prefab.
 */
using Battle.Attacks;
using PeglinUI.PostBattle;
using UI;
using UnityEngine;

namespace Scenarios.Shop
{
    public class PurchasableOrb : IPurchasableItem
    {
        #region PROPERTIES
        
        private GameObject _orbPrefab;
        private DeckManager _deckManager;
        private SpriteRenderer _sr;
        private Attack _attack;

        private int _cost;
        private int _costMultiplier;
        #endregion

        #region CONSTRUCTOR
        
        public PurchasableOrb(GameObject orbPrefab, DeckManager dm, int costMultiplier)
        {
            _orbPrefab = orbPrefab;
            _deckManager = dm;

            // Finds the first SpriteRenderer on the prefab or its children; the image, scale and
            // colour getters all read from it.
            _sr = _orbPrefab.GetComponentInChildren<SpriteRenderer>();
            _attack = _orbPrefab.GetComponent<Attack>();
            // Stored rather than applied, so GetCost always returns base times multiplier.
            _costMultiplier = costMultiplier;

            switch (_orbPrefab.GetComponent<PachinkoBall>().orbRarity)
            {
                case PachinkoBall.OrbRarity.COMMON: _cost = 25; break;
                case PachinkoBall.OrbRarity.UNCOMMON: _cost = 35; break;
                case PachinkoBall.OrbRarity.RARE: _cost = 45; break;
                // Any rarity not listed falls back to the common price.
                default: _cost = 25; break;
            }
        }

        #endregion

        #region METHODS
        
        public void PurchaseItem()
        {
            _deckManager.AddOrbToDeck(_orbPrefab);
        }

        public Sprite GetPurchasableImage()
        {
            return _sr.sprite;
        }
        public Vector3 GetSpriteLocalScale()
        {
            // The 1.5 factor enlarges the orb in the shop grid; the hover preview halves this
            // value again.
            return _sr.transform.localScale * 1.5f;

        }

        public Color GetSpriteColor()
        {
            return _sr.color;
        }

        public int GetCost()
        {
            // Example: a rare orb with multiplier 2 costs 45 × 2 = 90.
            return _cost*_costMultiplier;
        }

        public void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false)
        {
            TooltipManager.Instance.ShowTooltipOrb(_attack, position, offset, followMousePosition);
        }

        public void ShowUpgradeDetailsPanel(UpgradeConfirmationPanel panel)
        {
            panel.PopulateDataForNewOrb(_orbPrefab);
            // Shows the same multiplied price as the shop slot. The null-conditional skips this
            // when the panel has no cost text.
            panel.GetComponentInChildren<Currency.SimpleCostText>()?.SetGold(GetCost());
        }
        #endregion
    }
}
