/*
 * Tracks whether the full game must be bought and whether it has been, using static flags that
 * other code reads through IsFullGameLocked. On mobile and WebGL builds, Awake starts Unity
 * Purchasing with one non-consumable product. The store then calls OnInitialized, where an
 * existing receipt unlocks the game. After a purchase it calls ProcessPurchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener
{
	public static bool PlatformRequiresIAPUnlock;
	public static bool FullGamePurchased;

	/// <summary>
	/// This is true only where the platform needs the unlock and no receipt has been seen. On any
	/// other platform it is false.
	/// </summary>
	public static bool IsFullGameLocked => PlatformRequiresIAPUnlock && !FullGamePurchased;
	
	private const string FULL_GAME_PRODUCT_ID = "peglin_full_game";

	private IStoreController _storeController;

	private void Awake()
	{
		PlatformRequiresIAPUnlock = Application.isMobilePlatform || Application.platform == RuntimePlatform.WebGLPlayer;
		// This object is the store's listener: where the unlock is needed, the store is started with the full game product.
		if (PlatformRequiresIAPUnlock)
			UnityPurchasing.Initialize(this, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(FULL_GAME_PRODUCT_ID, ProductType.NonConsumable));
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.LogWarning("Unity Purchasing Initialization Failed.");
	}

	public void OnInitializeFailed(InitializationFailureReason error, string message)
	{
		Debug.LogWarning($"Unity Purchasing Initialization Failed with message: {message}");
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
	{
		// The purchase is reported complete to the store even without a receipt, but only a
		// receipt unlocks the game.
		if (purchaseEvent.purchasedProduct.hasReceipt)
		{
			Debug.Log("Purchase Processed!");
			FullGamePurchased = true;
		}

		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// Sets the same flag as ProcessPurchase when given a product that carries a receipt.
	/// </summary>
	public void HandlePuchaseComplete(Product product)
	{
		if (product.hasReceipt)
		{
			Debug.Log("Full Game granted from Existing purchase!");
			FullGamePurchased = true;
		}
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.LogWarning("Unity Purchase Failed. " + failureReason);
	}
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		_storeController = controller;
		if (PlatformRequiresIAPUnlock)
		{
			// A missing product, or one without a receipt, leaves the game locked through the
			// null-conditional and the false fallback.
			FullGamePurchased = controller.products.WithID(FULL_GAME_PRODUCT_ID)?.hasReceipt ?? false;
			Debug.Log("Store Initialized. Full Game Purchase Owned? " + FullGamePurchased);
		}
	}
}
