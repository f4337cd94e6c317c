/*
 * Wraps Google Play in-app billing behind IProductManager. Init records the ids, subscribes to the
 * billing events and starts billing. Once billing is supported, the inventory is queried, SKU
 * details fill the products table and IsReady turns true, with a retry after 20 seconds on
 * failure. Purchases that arrive from the store, whether owned ones found by the query or fresh
 * ones awaiting verification, skip orders already in the transaction history and go through
 * HandlePurchase. HandlePurchase verifies with the server, applies and saves the product, and only
 * then consumes it and raises OnPurchaseComplete.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GP;
using IAP;


public class GoogleProductManager : MonoBehaviour, IProductManager
{
	public bool IsReady { get; protected set; }

	/// <summary>
	/// Keyed by store product id; values stay null until a successful inventory query stores the
	/// SKU details.
	/// </summary>
	private Dictionary<string, GoogleSkuInfo> products;
	private int expectedProductCount;
	private bool IsBillingSupported;

	#region IProductManager implementation

	public event OnPurchaseCompleteDelegate OnPurchaseComplete;

	public void Init(string[] productIds)
	{
		products = new Dictionary<string, GoogleSkuInfo>();
		gameObject.AddComponent<GoogleIABEventListener>();

		for ( int i = 0; i < productIds.Length; ++i )
		{
			// Empty ids are skipped; a repeated id makes Dictionary.Add throw.
			if ( productIds[i] != string.Empty )
				products.Add(productIds[i], null);
		}

		expectedProductCount = products.Count;

		// Listen to all events for illustration purposes
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

		GoogleIAB.init(publicKey);
	}
	
	public void RequestPurchase(string productId)
	{
		// IsBillingSupported is only set true by billingSupportedEvent, so before that callback
		// every request shows the billing-not-supported dialog instead.
		if ( IsBillingSupported )
		{
			Debug.Log("Requesting purchase: " + productId);
			GoogleIAB.purchaseProduct(productId);
		}
		else
		{
			StartCoroutine(PanelConfirmDialog.OpenLocalized("BillingNotSupported",null,true,false));
		}
	}

	public string GetProductName(string productId)
	{
		// Unknown ids give null, but a known id whose entry is still null has no details yet, so
		// these getters need the inventory query to have succeeded.
		if ( products.ContainsKey(productId) )
			return products[productId].title;
		else
			return null;
	}

	public string GetProductDesc(string productId)
	{
		if ( products.ContainsKey(productId) )
			return products[productId].description;
		else
			return null;
	}

	public string GetProductPrice(string productId)
	{ 
		if ( products.ContainsKey(productId) )
			return products[productId].price;
		else
			return null;
	}
	
	#endregion

	#region Play Store Event Handlers

	private void billingSupportedEvent()
	{
		IsBillingSupported = true;
		GoogleIAB.setAutoVerifySignatures(true);
		
		QueryInventory();
	}

	private readonly string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	void QueryInventory()
	{
		string[] skus = new List<string>(products.Keys).ToArray();
		GoogleIAB.queryInventory(skus);
	}

	private void billingNotSupportedEvent(string error)
	{
		Debug.Log("Billing not supported: " + error);
		IsBillingSupported = false;
		IsReady = false;
	}

	private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		Debug.Log("queryInventorySucceededEvent " + purchases.Count);
		foreach ( GooglePurchase purchase in purchases )
		{
			// An owned purchase whose order id is already recorded was applied before, so it is
			// only consumed; any other is handed to HandlePurchase.
			if ( GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>()
			              .HasTransaction(TransactionHistoryManager.TransactionPlatform.ANDROID,purchase.orderId) )
			{
				GoogleIAB.consumeProduct(purchase.productId);
				continue;
			}

			StartCoroutine(HandlePurchase(purchase));
		}
		
		// Replaces the null placeholders with the returned SKU details, and IsReady is set only
		// after this.
		foreach ( GoogleSkuInfo sku in skus )
			products[sku.productId] = sku;
		
		IsReady = true;
	}
	
	private void queryInventoryFailedEvent(string error)
	{
		Debug.Log("Query inventory failed (?): " + error);
		// Marks the manager not ready and has Invoke call QueryInventory by name after 20 seconds,
		// so renaming that method breaks the retry; each further failure schedules another retry.
		IsReady = false;

		// RETRY!!
		Invoke("QueryInventory",20);
	}
	
	private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		object o = MiniJSON.Json.Deserialize(purchaseData);

		if ( o != null && o is System.Collections.IDictionary )
		{
			System.Collections.IDictionary dict = o as System.Collections.IDictionary;
			// The purchase data is JSON, and without both orderId and productId nothing happens.
			// Already-recorded orders are only consumed, and others go to HandlePurchase with the
			// signature for server verification.
			if ( dict.Contains("orderId") && dict.Contains("productId") )
			{
				string orderId = dict["orderId"].ToString();
				string productId = dict["productId"] as string;

				if ( GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>()
				               .HasTransaction(TransactionHistoryManager.TransactionPlatform.ANDROID,orderId) )
				{
					GoogleIAB.consumeProduct(productId);
					return;
				}
				
				StartCoroutine(HandlePurchase(new GooglePurchase((Dictionary<string, object>)dict),signature));
			}
		}
	}

	private void purchaseSucceededEvent(GooglePurchase purchase)
	{
		Debug.Log("purchaseSucceededEvent " + purchase.productId);

		if ( PlayHavenEventHandler.instance != null )
			PlayHavenEventHandler.instance.PendingPurchases.RemoveAll(p => p.productIdentifier == purchase.productId);


		// Price and currency fall back to "unknown". A price string with a currency symbol, such
		// as "$0.99", does not parse as a double, which leaves priceNum at 0 for tracking.
		string price = "unknown";
		GoogleSkuInfo skuInfo;
		string currency = "unknown";
		if ( purchase != null && products.TryGetValue(purchase.productId, out skuInfo) )
		{
			price = skuInfo.price;
		}

		double priceNum = 0;
		double.TryParse(price, out priceNum);

		// No currency code? :V
		Debug.Log("Attempting PlayHaven purchase tracking " + priceNum);
		try { Upsight.trackInAppPurchase(purchase.productId, 1, UpsightAndroidPurchaseResolution.Purchased, priceNum, purchase.orderId, "GooglePlay"); }
		catch(System.Exception e) { Debug.LogException(e); }

		// Sends an event named like "Purchase.Android.<productId>.unknown.<price>" with the order
		// id as payload, since currency is never filled in.
		UberNet.PutEventExternal("Purchase." + "Android." + purchase.productId + "." + currency + "." + price, purchase.orderId);
	}
	
	private void purchaseFailedEvent(string error)
	{
		Debug.Log("Purchase failed: " + error);
		
		// A failure drops every pending purchase, not just the failed one, and reports an empty
		// product id to listeners.
		PlayHavenEventHandler.instance.PendingPurchases.Clear();

		StartCoroutine(PanelConfirmDialog.Open(Localization.instance.Get("PurchaseFailedTitle"), error, Localization.instance.Get("OK"), null, null));

		if ( OnPurchaseComplete != null )
			OnPurchaseComplete(false, string.Empty, error);
	}
	
	private void consumePurchaseSucceededEvent(GooglePurchase purchase)
	{
		Debug.Log("Consume succeeded: " + purchase.orderId + " " + purchase.productId);
	}
	
	private void consumePurchaseFailedEvent(string error)
	{
		Debug.Log("Consume failed: " + error);
	}

#endregion

	IEnumerator HandlePurchase(GooglePurchase purchase, string signature = null)
	{
		// Waits until the UberNet product manager on the same object is ready before contacting
		// the server.
		while ( !GetComponent<UberNetProductManager>().IsReady )
			yield return 0;

		UberNet.BoolWrapper isVerified = new UberNet.BoolWrapper();

		// Each pass verifies, then applies and saves. A failed verification or save leads to the
		// retry dialog, where accepting runs another pass and declining ends with a failed
		// completion.
		while ( true )
		{
			isVerified.val = false;
			PanelBlockingDialog.OpenLocalized("BlockingPurchaseVerifying",false);
			yield return StartCoroutine(UberNet.ConfirmAndroidPurchase(purchase.productId, purchase.purchaseToken, signature, null, isVerified));

			if ( isVerified.val )
			{
				PanelBlockingDialog.OpenLocalized("BlockingPurchaseSaving",false);

				// Wait for the market items were retrieved
				while ( UberNet.PurchasableItems == null )
					yield return 0;
				
				TransactionHistoryManager.BoughtProduct(purchase.productId.ToUpper());
				GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>().ApplyProduct(purchase.productId.ToUpper(),null,false,true);
				GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>()
				          .AddTransaction(TransactionHistoryManager.TransactionPlatform.ANDROID, purchase.orderId);


				// The flag is set before AutoSave and then polled, so this coroutine waits until
				// the save path clears it and no UberNet saves are still running.
				TransactionHistoryManager.bWaitingForSave = true;

				GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

				while ( TransactionHistoryManager.bWaitingForSave )
					yield return 0;

				while ( UberNet.performingSaveCount > 0 )
					yield return 0;

				if ( !UberNet.saveSucceeded )
					isVerified.val = false;
				else 
				{
					PanelBlockingDialog.Close();

					// Consuming only after a successful save leaves the purchase owned in the
					// store until then, so a later inventory query can deliver it to
					// HandlePurchase again.
					GoogleIAB.consumeProduct(purchase.productId);
					
					if ( OnPurchaseComplete != null )
						OnPurchaseComplete(true, purchase.productId.ToUpper(), string.Empty);
					
					break;
				}
			}

			if ( !isVerified.val )
			{
				PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
				
				yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("ConfirmIOSPurchaseFailed", response, false, false));
				if ( !response.bAcceptClicked )
				{
					PanelBlockingDialog.Close();
					if ( OnPurchaseComplete != null )
						OnPurchaseComplete(false, purchase.productId.ToUpper(), string.Empty);

					break;
				}
			}
		}
		
	}
}
