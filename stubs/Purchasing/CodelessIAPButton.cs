// Stand-in for Unity Purchasing's purchase button (UnityEngine.Purchasing.CodelessIAPButton): a click of
// the Button on its object asks the store for its product; the store stand-in declines (PaymentDeclined)
// unless a test has set StoreStandIn.TestAnswersPaid, and the answer raises onPurchaseFailed or
// onPurchaseComplete with the product.
using System;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace UnityEngine.Purchasing
{
    public class CodelessIAPButton : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product> { }

        [Serializable]
        public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureDescription> { }

        public string productId;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(PurchaseProduct);
        }

        private void PurchaseProduct()
        {
            Product product = new Product(new ProductDefinition(productId, ProductType.NonConsumable)) { availableToPurchase = true };
            if (!StoreStandIn.TestAnswersPaid)
            {
                onPurchaseFailed.Invoke(product, new PurchaseFailureDescription(productId, PurchaseFailureReason.PaymentDeclined, "The payment was declined."));
                return;
            }
            product.hasReceipt = true;
            onPurchaseComplete.Invoke(product);
        }
    }
}
