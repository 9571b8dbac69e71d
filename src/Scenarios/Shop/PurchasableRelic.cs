/*
 * Wraps a relic as a shop item at a flat price of 50 times the multiplier given at construction.
 * Buying hands the relic to the RelicManager. Display uses the relic's own sprite at unit scale
 * and a white tint, so it needs none of the orb placement adjustments.
 */
using Relics;
using UnityEngine;
using PeglinUI.PostBattle;

namespace Scenarios.Shop
{
    public class PurchasableRelic : IPurchasableItem
    {
        private Relic _relic;
        private RelicManager _relicManager;
        private int _costMultiplier;
        public PurchasableRelic(Relic relic, RelicManager rm, int costMultiplier)
        {
            _costMultiplier = costMultiplier;
            this._relic = relic;
            _relicManager = rm;
        }
        public void PurchaseItem()
        {
            Debug.Log("Purchased relic " + _relic);
            _relicManager.AddRelic(_relic);
        }

        public Sprite GetPurchasableImage()
        {
            return _relic.sprite;
        }

        public Vector3 GetSpriteLocalScale()
        {
            // Unit scale, so the shop image and the hover preview show the relic at its native
            // size.
            return Vector3.one;
        }

        public Color GetSpriteColor()
        {
            return Color.white;
        }

        public int GetCost()
        {
            // Example: with a multiplier of 2 the relic costs 100.
            return 50 * _costMultiplier;
        }

        public void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false)
        {
            TooltipManager.Instance.ShowTooltipRelic(_relic, position, offset, followMousePosition);
        }

        public void ShowUpgradeDetailsPanel(UpgradeConfirmationPanel panel)
        {
            panel.PopulateDataForRelic(_relic);
            // Keeps the panel's price in step with the shop slot; skipped if the panel has no cost
            // text.
            panel.GetComponentInChildren<Currency.SimpleCostText>()?.SetGold(GetCost());
        }
    }
}
