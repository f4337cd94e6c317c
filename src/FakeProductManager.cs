/*
 * Stands in for a store. Init only marks it ready. RequestPurchase waits five seconds, applies the
 * product through the Monetization object's spec, then raises OnPurchaseComplete with success set
 * by ForceFailure. The info getters return text built from the id.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using IAP;

public class FakeProductManager : MonoBehaviour, IProductManager
{
	public bool ForceFailure;

	public bool IsReady { get; protected set; }
	
	public event OnPurchaseCompleteDelegate OnPurchaseComplete;

	public void Init(string[] productIds)
	{
		IsReady = true;
	}
	
	public void RequestPurchase(string productId)
	{
		StartCoroutine(RequestPurchaseImpl(productId));
	}
	
	IEnumerator RequestPurchaseImpl(string productId)
	{
		yield return new WaitForSeconds(5.0f);

		// The product is applied before the event fires, even when ForceFailure reports a failure.
		GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>().ApplyProduct(productId, null, false, true);

		if ( OnPurchaseComplete != null )
			OnPurchaseComplete(!ForceFailure, productId, "FakeProductManager used");
	}

	#region IProductManager implementation
	public string GetProductName(string productId)
	{
		return "FPM " + productId;
	}
	public string GetProductDesc(string productId)
	{
		return "FPM " + productId + " description";
	}
	public string GetProductPrice(string productId)
	{ 
		return "$2+3i";
	}
	#endregion
}
