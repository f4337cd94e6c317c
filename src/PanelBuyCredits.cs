/*
 * Runs the credit store panel. On start it finds the product specs, subscribes to purchase
 * completion and sends the specs to child widgets through UpdateFromSpecs, either at once or after
 * a coroutine polls until the product manager is ready. A buy click is refused when it would push
 * the player's credits past their maximum; otherwise it shows a blocking dialog and requests the
 * store purchase. bWaitingForPurchase links that request to OnPurchaseComplete, which closes the
 * dialog, and stops OnClose from hiding the panel while a purchase is pending.
 */
using System.Collections;
using IAP;
using UnityEngine;

public class PanelBuyCredits : MonoBehaviour
{
	private PurchaseableProductSpec ProductSpecs;
	private IProductManager manager;
	/// <summary>
	/// Set when a purchase is requested and cleared on completion; while it is set, OnClose does
	/// nothing.
	/// </summary>
	private bool bWaitingForPurchase;

	private void Start()
	{
		ProductSpecs = GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>();
		manager = ProductSpecs.ProductManager;
		manager.OnPurchaseComplete += OnPurchaseComplete;
		if (manager.IsReady)
		{
			BroadcastMessage("UpdateFromSpecs", ProductSpecs);
		}
		else
		{
			StartCoroutine(WaitForManager());
		}
	}

	public void Open(string source = "other")
	{
		UberNet.PutEventExternal("UI.Caps.Open." + source, string.Empty);
		PlayHavenEventHandler.PlayHavenPlacement("rm_store_open");
		gameObject.SetActive(true);
		if (ProductSpecs != null)
		{
			// The bonus refresh runs 0.1 s after the panel is activated, and is skipped if Start
			// has not yet found the specs.
			Invoke("OnBottlecapModifier", 0.1f);
		}
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
	}

	private void OnOpenSessionWait()
	{
		OnClose();
	}

	private IEnumerator WaitForManager()
	{
		BroadcastMessage("WaitingForManager");
		while (!manager.IsReady)
		{
			// Checks readiness once per frame.
			yield return 0;
		}
		BroadcastMessage("UpdateFromSpecs", ProductSpecs);
	}

	private void BuyClicked(GameObject btn)
	{
		if (manager.IsReady)
		{
			CreditBuy creditBuy = btn.GetComponent<CreditBuy>();
			GameCurrencyComponent currencyComponent = GameObject.Find("Player").GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS);
			// Example: 500 credits held, a maximum of 1000 and a 600-credit pack give 1100 > 1000,
			// so the purchase is refused.
			if (creditBuy.CreditValue + currencyComponent.Amount > currencyComponent.Maximum)
			{
				StartCoroutine(PanelConfirmDialog.OpenLocalized("BuyCreditFailMaximum", null));
				return;
			}
			PanelBlockingDialog.OpenLocalized("BlockingPurchaseInit");
			bWaitingForPurchase = true;
			manager.RequestPurchase(ProductSpecs.GetSpec(creditBuy.product).ProductID);
		}
	}

	private void OnPurchaseComplete(bool succeeded, string productId, string message)
	{
		// Completion events that arrive when no purchase was started here are ignored; the dialog
		// closes whether or not the purchase succeeded.
		if (bWaitingForPurchase)
		{
			bWaitingForPurchase = false;
			PanelBlockingDialog.Close();
		}
	}

	private void OnClose()
	{
		if (!bWaitingForPurchase)
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
			gameObject.SetActive(false);
		}
	}

	public void OnBottlecapModifier()
	{
		BroadcastMessage("UpdateBonus", SendMessageOptions.DontRequireReceiver);
	}
}
