/*
 * Defines what every shop item must supply: the purchase action, its sprite with scale and color,
 * an integer cost, a tooltip, and filling an upgrade confirmation panel.
 */
using PeglinUI.PostBattle;
using UnityEngine;

namespace Scenarios.Shop
{
    public interface IPurchasableItem
    {
        public abstract void PurchaseItem();
        public abstract Sprite GetPurchasableImage();
        public abstract Vector3 GetSpriteLocalScale();
        public abstract Color GetSpriteColor();
        
        public abstract int GetCost();

        /// <summary>
        /// Callers may omit followMousePosition, which then defaults to false.
        /// </summary>
        public abstract void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false);
        public abstract void ShowUpgradeDetailsPanel(UpgradeConfirmationPanel panel);
    }
}
