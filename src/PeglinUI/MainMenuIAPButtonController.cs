/*
 * Shows the full-game unlock button only while IAPManager reports the game locked. On platforms
 * that need an in-app unlock, it first merges the saved purchase flag into IAPManager.
 */
using Saving;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace PeglinUI
{
    public class MainMenuIAPButtonController : MonoBehaviour
    {
        public Button FullGameUnlockButton;
        public Button RestorePurchasesButton;

        private void OnEnable()
        {
            if (IAPManager.PlatformRequiresIAPUnlock)
            {
                // The OR keeps an unlock already set this session; the saved flag can only turn
                // the unlock on.
                IAPManager.FullGamePurchased = IAPManager.FullGamePurchased || PersistentPlayerData.Instance.HasPurchasedFullGameUnlock;
            }

            UpdatePurchaseButtonVisible();
        }

        void UpdatePurchaseButtonVisible()
        {
            FullGameUnlockButton.gameObject.SetActive(IAPManager.IsFullGameLocked);
            bool showRestore = false;
            // showRestore is never set to true, so the restore button is always hidden.
            RestorePurchasesButton.gameObject.SetActive(showRestore);
        }

        public void PurchaseSuccessful()
        {
            IAPManager.FullGamePurchased = true;
            UpdatePurchaseButtonVisible();
        }

        public void PurchaseFailed(Product product, PurchaseFailureDescription failureDescription)
        {
            // A DuplicateTransaction failure is handled the same as a successful purchase. Other
            // failure reasons leave the unlock state and buttons unchanged.
            if (failureDescription.reason == PurchaseFailureReason.DuplicateTransaction)
            {
                IAPManager.FullGamePurchased = true;
                UpdatePurchaseButtonVisible();
            }
        }
    }
}
