/*
 * Wraps Google Play in-app billing for crystal packs. Init subscribes to billing events and
 * connects. A successful connection requests product details, and once those arrive the state
 * becomes Inited and every owned purchase is processed. Processing a crystal purchase reports it
 * to analytics, shows a status message and asks the store to consume it. The consume callback then
 * grants the crystals and closes the message. Init state is static and shared. FixedUpdate, Init
 * and resuming the app each restart the parts of this chain that have not finished.
 */
using UnityEngine;
using System.Collections;
using System;
using GameAnalyticsSDK;

public class PaymentsController : MonoBehaviour
{
	/// <summary>
	/// None means the handlers are not subscribed yet. Init moves to Initing. A failed connection
	/// or product retrieval sets NotInited, which Init and FixedUpdate treat as a cue to retry.
	/// Inited is set only after product details load successfully.
	/// </summary>
	private enum State
	{
		None,
		NotInited,
		Initing,
		Inited
	}

	/// <summary>
	/// A failed purchase or consume result with this response code shows no error window.
	/// </summary>
	const int UserCanceledResponse = -1005;

	static PaymentsController _instance = null;
	/// <summary>
	/// If no instance is registered, creates a GameObject hosting a new controller and marks it
	/// DontDestroyOnLoad so it survives scene loads.
	/// </summary>
	public static PaymentsController Instance
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = new GameObject("PaymentsController").AddComponent<PaymentsController>();
				DontDestroyOnLoad(_instance.gameObject);
			}

			return _instance;
		}
	}

	public static bool IsInited
	{
		get
		{
			return initState == State.Inited;
		}
	}

	public Action<bool> onPurchasingFinished = null;

	/// <summary>
	/// Time.time of the last reprocessing triggered by a resume; it starts at 0.
	/// </summary>
	float lastTimeProcessingPurchasedProducts;

	private SimpleMessageBox purchasingMessage = null;
	private Coroutine closePurchasingMessageCo;

	static State initState = State.None;
	static Window errorWindow = null;

	/// <summary>
	/// A second controller finds _instance already taken and destroys only this component, leaving
	/// its GameObject alive.
	/// </summary>
	void Start()
	{
		if (_instance == null)
		{
			_instance = this;
		}

		if (this != _instance)
		{
			Debug.LogError("[PaymentsController] Duplicated PaymentsController instance! Destroing.");
			Destroy(this);
			return;
		}
	}

	void OnDestroy()
	{
		if (this == Instance)
		{
			// Handlers were added only if Init ran, which moved the state away from None.
			if (initState != State.None)
			{
				AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
				AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;
				AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
			}

			_instance = null;
		}
	}

	/// <summary>
	/// Retry path, checked every physics step: after a failure leaves NotInited, product retrieval
	/// starts again once the client is connected, idle and has no inventory loaded.
	/// </summary>
	void FixedUpdate()
	{
		if (initState == State.NotInited)
		{
			if (AndroidInAppPurchaseManager.Client.IsConnected && 
				!AndroidInAppPurchaseManager.Client.IsProductRetrievingInProcess && 
				!AndroidInAppPurchaseManager.Client.IsInventoryLoaded)
			{
				initState = State.Initing;
				RetrieveProducDetails ();
			}
		}
	}
	
	/// <summary>
	/// On resume, owned purchases are reprocessed at most once per 5 seconds of game time. For
	/// example, resuming at Time.time 3 with the last run at 0 gives a delta of 3, so it is
	/// skipped.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		float deltaTime = Time.time - lastTimeProcessingPurchasedProducts;
		if (!pause && deltaTime > 5f)
		{
			ProcessPurchasedProducts();
			lastTimeProcessingPurchasedProducts = Time.time;
		}
	}


	/// <summary>
	/// Waits TO seconds only if a message is showing. If the consume callback has not cleared the
	/// message by then, it is swapped for a timeout error box whose OK button clears
	/// purchasingMessage.
	/// </summary>
	IEnumerator ClosePurchasingMessageCo(int TO)
	{
		if (purchasingMessage != null)
		{
			yield return new WaitForSeconds (TO);
		}

		if (purchasingMessage != null)
		{
			purchasingMessage.Close ();
			purchasingMessage = SimpleMessageBox.Create (I2.Loc.ScriptLocalization.Get ("[ErrorHeader]"),
			                                             I2.Loc.ScriptLocalization.Get ("[PurchasingTOMessage]"), 
			                                             I2.Loc.ScriptLocalization.Get ("[OK]"),
			                                             (x) => {x.Close(); purchasingMessage = null;});
		}
		closePurchasingMessageCo = null;
	}

	/// <summary>
	/// Handlers are added only on the first call, so repeated calls do not double them. Connect
	/// runs on the first call or whenever the client is neither connected nor connecting.
	/// </summary>
	public void Init()
	{
		if (initState == State.None)
		{
			AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
			AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
			AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
		}

		if (initState == State.None || (!AndroidInAppPurchaseManager.Client.IsConnected && !AndroidInAppPurchaseManager.Client.IsConnectingToServiceInProcess))
		{
			initState = State.Initing;
			AndroidInAppPurchaseManager.Client.Connect ();
		}
	}

	internal void ShowBuyCrystalsDialog()
	{
		GameObject buyCrystalsDialogGO = Instantiate (Resources.Load<GameObject> ("UI/BuyCrystalsDialog"));
		buyCrystalsDialogGO.GetComponent<WindowBase>().Show ();
	}

	/// <summary>
	/// Returns an empty string before init completes or when the product has an empty description.
	/// Otherwise it returns the store's localized price text.
	/// </summary>
	public string GetItemPriceStr(string itemID)
	{
		if (!IsInited) {
			return string.Empty;
		}

		GoogleProductTemplate details = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails (itemID);

		Debug.Log ("Item price str. ID: " + itemID + " Price: " + details.Price + " Loc.price: " + details.LocalizedPrice + " PriceAmountMicros: " 
			+ details.PriceAmountMicros + " PriceCurrencyCode: " + details.PriceCurrencyCode + " Desc: " + details.Description + " Title: " + details.Title);

		if (string.IsNullOrEmpty(details.Description))
		{
			return string.Empty;
		}
		else
		{
			return details.LocalizedPrice;
		}
	}
		
	#region Purchasing

	public void PurchaseItem(string itemID)
	{
		if (!IsInited)
		{
			Debug.LogError("Couldn't purchase item - PaymentsController is not inited!");
			GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "Couldn't purchase item - PaymentsController is not inited!");
			return;
		}

		Debug.Log("[PaymentsController] Trying to purchase item ID: " + itemID);

		// The outcome arrives later through OnProductPurchased.
		AndroidInAppPurchaseManager.Client.Purchase(itemID);
	}

	/// <summary>
	/// For a known SKU, the price goes to analytics in hundredths, so Price 1.5 becomes 150. It
	/// then shows an in-progress message and requests consumption. Crystals are granted only in the
	/// consume callback. Unknown SKUs are logged and never consumed.
	/// </summary>
	static void OnProcessingPurchasedProduct(GooglePurchaseTemplate purchase)
	{
		switch (purchase.SKU)
		{
		case "crystals_pack_1":
		case "crystals_pack_2":
		case "crystals_pack_3":
		case "crystals_pack_4":
		case "crystals_pack_5":
		case "crystals_pack_6":
		case "android.test.purchased":
			GoogleProductTemplate details = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails(purchase.SKU);
			GameAnalytics.NewBusinessEventGooglePlay(details.PriceCurrencyCode, (int)(details.Price * 100f), "Crystals", purchase.SKU, "Shop", purchase.OriginalJson, purchase.Signature);


			Instance.ShowPurchasingStatusMessage(I2.Loc.ScriptLocalization.Get("[PurchasingInProgressMessage]"));
			AndroidInAppPurchaseManager.Client.Consume(purchase.SKU);
			break;
		default:
			Debug.LogError("[PaymentsController] Unknown purchase SKU: " + purchase.SKU);
			break;
		}
	}

	static void OnProcessingConsumeProduct(GooglePurchaseTemplate purchase)
	{
		// An unknown SKU leaves the amount at 0, so nothing is granted, but the status message is
		// still closed below.
		int crystalsAmount = 0;
		switch (purchase.SKU)
		{
		case "crystals_pack_1":
			crystalsAmount = 10;
			break;
		case "crystals_pack_2":
			crystalsAmount = 55;
			break;
		case "crystals_pack_3":
			crystalsAmount = 120;
			break;
		case "crystals_pack_4":
			crystalsAmount = 250;
			break;
		case "crystals_pack_5":
			crystalsAmount = 530;
			break;
		case "crystals_pack_6":
			crystalsAmount = 1500;
			break;
		case "android.test.purchased":
			crystalsAmount = 1;
			break;
		default:
			string msg = "[PaymentsController] Unknown consume product SKU: " + purchase.SKU;
			Debug.LogError(msg);
			GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, msg);
			break;
			
		}
		if (crystalsAmount > 0)
		{
			OnCrystalsConsumed(crystalsAmount);
			GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Crystals", crystalsAmount, "Purchase", purchase.SKU);
		}

		Instance.ClosePurchasingStatusMessage();
	}

	static void OnCrystalsConsumed(int amount)
	{
		GameData.instance.AddCrystals(amount);
	}

	#endregion

	#region Billing callbacks

	/// <summary>
	/// A success is processed. Any other failure except the cancel code opens an error window. The
	/// purchase details are logged in both cases.
	/// </summary>
	static void OnProductPurchased(BillingResult result) 
	{
		if (result.IsSuccess) 
		{
			Debug.Log("[PaymentsController] Product Purchased: " + result.Purchase.SKU);
			OnProcessingPurchasedProduct(result.Purchase);
		} else if (result.Response != UserCanceledResponse) {
			ShowError("Product Purchase Failed.\nMessage:" + result.Message);
		}
		

		Debug.Log("[PaymentsController] Purchased Responce: " + result.Message + 
		          "Payload: " + result.Purchase.DeveloperPayload +
		          "Json: " + result.Purchase.OriginalJson +
		          "State: " + result.Purchase.State.ToString() +
		          "Signature: " + result.Purchase.Signature);
	}
	
	static void OnProductConsumed(BillingResult result) 
	{
		if (result.IsSuccess) 
		{
			Debug.Log("[PaymentsController] Product Consumed: " + result.Purchase.SKU);
			OnProcessingConsumeProduct(result.Purchase);
		} else if (result.Response != UserCanceledResponse) {
			ShowError("Product Cousume Failed.\nMessage: " + result.Message);
		}
		

		Debug.Log("[PaymentsController] Cousume Responce: " + result.Message + 
		          "Payload: " + result.Purchase.DeveloperPayload +
		          "Json: " + result.Purchase.OriginalJson +
		          "State: " + result.Purchase.State.ToString() +
		          "Signature: " + result.Purchase.Signature);
	}
	
	/// <summary>
	/// On success, continues to product retrieval. On failure, sets NotInited so a later Init call
	/// can reconnect.
	/// </summary>
	static void OnBillingConnected(BillingResult result) 
	{
		if (result.IsSuccess) 
		{
			Debug.Log("[PaymentsController] Store connection is Successful");
			RetrieveProducDetails();
		} 
		else 
		{
			initState = State.NotInited;
			Debug.LogError("[PaymentsController] Store connection failed!");
		}
		
		Debug.Log("[PaymentsController] Connection Responce: " + result.Message);
	}

	/// <summary>
	/// The completion handler is added on every request and removes itself when it fires, so each
	/// request leaves at most one subscription.
	/// </summary>
	static void RetrieveProducDetails()
	{
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
		AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
	}
	
	static void OnRetrieveProductsFinised (BillingResult result) 
	{
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
		
		// Inited is set before ProcessPurchasedProducts, because that method does nothing unless
		// IsInited is true. This lets purchases left unconsumed in the inventory be consumed now.
		if (result.IsSuccess) {
			initState = State.Inited;
			
			Debug.Log("[PaymentsController] Billing init complete inventory contains: " + AndroidInAppPurchaseManager.Client.Inventory.Purchases.Count + " products");
			ProcessPurchasedProducts();

			foreach (GoogleProductTemplate item in AndroidInAppPurchaseManager.Client.Inventory.Products)
			{
				Debug.Log(item.Title);
				Debug.Log(item.OriginalJson);
			}
		} 
		else 
		{
			initState = State.NotInited;
			string msg = "[PaymentsController] Billing init failed!";
			Debug.LogError(msg);
			GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, msg);
		}
		
		
		Debug.Log("[PaymentsController] Connection Response: " + result.Response.ToString() + " " + result.Message);
	}

	/// <summary>
	/// Only purchases in the purchased state are sent to consumption. Nothing happens before init
	/// completes.
	/// </summary>
	static void ProcessPurchasedProducts()
	{
		if (IsInited)
		{
			foreach (GooglePurchaseTemplate purchase in AndroidInAppPurchaseManager.Client.Inventory.Purchases)
			{
				if (purchase.State == GooglePurchaseState.purchased) // Can be consumed. Не компенсируемые продукты должны быть обязательно consumed
				{
					OnProcessingPurchasedProduct(purchase);
				}
			}
		}
	}

	/// <summary>
	/// Keeps a single error window by closing the previous one before opening the next.
	/// </summary>
	static void ShowError(string message)
	{
		if (errorWindow != null)
		{
			errorWindow.Close();
		}

		errorWindow = Window.ShowMessage(I2.Loc.ScriptLocalization.Get ("[ErrorHeader]"), 
		                                                   message);
	}

	#endregion

	#region Purchasing in process messaging
	/// <summary>
	/// Replaces any current message and its timer, then starts a 10-second timeout for the new
	/// message.
	/// </summary>
	public void ShowPurchasingStatusMessage(string message)
	{
		ClosePurchasingStatusMessage ();

		purchasingMessage = SimpleMessageBox.Create (string.Empty, message);
		closePurchasingMessageCo = StartCoroutine (Instance.ClosePurchasingMessageCo (10));
	}

	/// <summary>
	/// Clears both fields so that a timeout coroutine checking later finds no message to replace.
	/// </summary>
	public void ClosePurchasingStatusMessage()
	{
		if (purchasingMessage != null)
		{
			purchasingMessage.Close ();
		}

		if (closePurchasingMessageCo != null)
		{
			StopCoroutine (closePurchasingMessageCo);
		}

		purchasingMessage = null;
		closePurchasingMessageCo = null;
	}
	#endregion
}
