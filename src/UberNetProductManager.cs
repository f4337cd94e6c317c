/*
 * Drives purchases through UberNet and applies the bought products to the game. PostLoad starts
 * InitImpl once when logged in. InitImpl fetches purchasable items and the user's inventory. It
 * then handles every inventory item that has uses left and whose name appears in
 * relevantProductIds: already-recorded items, credit packs and conversion packs are consumed, and
 * the rest are applied through ProcessItem. ProcessItem applies the product, records its
 * transaction, saves, and consumes the item only after a successful save. Purchases go through
 * CreateCart and then FinishCartPurchase, while coupons go through RedeemCoupon, and both feed
 * their items to ProcessItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UberNetProductManager : MonoBehaviour {
    /// <summary>
    /// Stops PostLoad from starting the startup sequence more than once.
    /// </summary>
    bool StartedInit;
    public List<String> relevantProductIds;

    public event IAP.OnPurchaseCompleteDelegate OnPurchaseComplete;

    public bool IsReady { get; protected set; }
    
    /// <summary>
    /// InitImpl filters the inventory by this list, so Init must be called before InitImpl runs.
    /// </summary>
    public void Init(string[] productIds)
    {
        relevantProductIds = new List<string>(productIds);
    }

    void PostLoad()
    {
        // If the user is not logged in, StartedInit stays false, so a later PostLoad can still
        // start the sequence.
        if (!StartedInit && UberNet.IsLoggedIn) {
            StartedInit = true;
            StartCoroutine(InitImpl());
        }
    }

    IEnumerator InitImpl()
    {
        var res = new UberNet.BoolWrapper();
        yield return StartCoroutine(UberNet.GetPurchasableItems(this, res));
        // A true flag ends the coroutine early, and IsReady stays false.
        if (res.val)
            yield break;

        yield return StartCoroutine(UberNet.UserInventory(this, res));
        if (res.val)
            yield break;

        {
            var items = UberNet.InventoryItems;
            var edit = new List<UberNet.ItemUnitSummary>();
            foreach (var kvp in items)
            {
                // Keeps only items with a non-null, non-zero remaining-use count whose object name
                // is listed in relevantProductIds.
                if (kvp.Value.RemainingUses != null && kvp.Value.RemainingUses != 0 &&
                    relevantProductIds.Exists(s => s == kvp.Value.ObjectName))
                {
                    edit.Add(kvp.Value);
                }
            }

            var transactionManager = GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>();
            foreach (var item in edit)
            {
                // An item whose unit ID is already in the history was applied earlier, so only one
                // use is consumed.
                if (transactionManager.HasTransaction(TransactionHistoryManager.TransactionPlatform.UBER, item.ItemUnitId))
                {
                    var bw = new UberNet.BoolWrapper();
                    StartCoroutine(UberNet.ConsumeItem(this, item.ItemUnitId, bw, 1));
                }
                else if (item.ClassName != "CreditPack" && item.ObjectName != "CONVERSIONPACK01" && item.ObjectName != "CONVERSIONPACK02") {
                    // Process any items that don't have a transaction
                    UberNet.PutEventExternal("ProcessUnsavedTransaction." + item.ObjectName, item.ItemUnitId);
                    transactionManager.AddMissedTransaction();
                    // Applied with a null transaction ID and startup set, and marked as a missed
                    // transaction first.
                    StartCoroutine(ProcessItem(item, null, true));
                } else {
                    // Credit packs and conversion packs can just be deducted as they are consumable
                    var bw = new UberNet.BoolWrapper();
                    StartCoroutine(UberNet.ConsumeItem(this, item.ItemUnitId, bw, 1));
                }
            }
        }	
        // IsReady is set without waiting for the consume and process coroutines started above.
        IsReady = true;
    }

    IEnumerator ProcessItem(UberNet.ItemUnitSummary item, string transactionId, bool startup = false)
    {
        // The order here is to mark the product as purchased, apply it, record the unit ID, and
        // save, all before the item is consumed.
        TransactionHistoryManager.BoughtProduct(item.ObjectName);
        
        GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>().ApplyProduct(item.ObjectName, transactionId, startup, true);
        
        GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>().AddTransaction(TransactionHistoryManager.TransactionPlatform.UBER, item.ItemUnitId);
        
        // Serialize clears this flag, so the first loop below waits until a save pass has
        // serialized the transaction history.
        TransactionHistoryManager.bWaitingForSave = true;
        
        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
        
        while (TransactionHistoryManager.bWaitingForSave) {
            yield return 0;
        }
        
        while (UberNet.performingSaveCount > 0) {
            yield return 0;
        }
        
        // If the save does not succeed, the item is not consumed and OnPurchaseComplete is not
        // raised.
        if (UberNet.saveSucceeded)
        {
            // Now consume the item
            var bw = new UberNet.BoolWrapper();
            StartCoroutine(UberNet.ConsumeItem(this, item.ItemUnitId, bw, 1));

            if (OnPurchaseComplete != null)
                OnPurchaseComplete(true, item.ObjectName, String.Empty);
        }
    }

    public IEnumerator CreateCart(string productId, UberNet.CreateCartResult cartResult)
    {
        UberNet.PurchasableItem purItem;
        // For an unknown product, the method only logs a warning and leaves cartResult untouched.
        if (!UberNet.PurchasableItems.TryGetValue(productId, out purItem))
        {
            Debug.LogWarning("Could not create cart: unknown product ID " + productId);
        }
        else
        {
            var ci = new UberNet.CartItem();
            ci.Name = productId;
            ci.Quantity = 1;
            var items = new List<UberNet.CartItem>();
            items.Add(ci);

            yield return StartCoroutine(UberNet.CreateCart(items, cartResult));
        }
    }

    public void RequestPurchase(string productId) {}

    public IEnumerator FinishCartPurchase(UberNet.CreateCartResult cart, UberNet.PaymentOption paymentOption, UberNet.BoolWrapper succeeded, UberNet.BoolWrapper failed, UberNet.CompletePurchaseResult result)
    {
        // If either argument is null, nothing happens and neither flag is set.
        if (paymentOption != null && cart != null)
        {
            // When the server balance in this currency is below the price, the loop saves and
            // waits until no unapplied amount of that currency remains, so local changes reach the
            // server before the purchase.
            if (UberNet.GetServerCurrency(paymentOption.Currency) < paymentOption.Price)
            {
                do
                {
                    if (GameObject.Find("Player").GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.GetFromTwoCharCode(paymentOption.Currency)).UbernetUnappliedDelta > 0)
                    {
                        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
                    }
                    while (UberNet.ModifyVCBCount > 0)
                    {
                        yield return 0;
                    }
                    // Also waits while a Save call is still scheduled on the player.
                    while (UberNet.performingSaveCount > 0 || GameObject.Find("Player").GetComponent<PlayerManager>().IsInvoking("Save"))
                    {
                        yield return 0;
                    }
                    if (UberNet.GetUnappliedCurrency(paymentOption.Currency) > 0)
                    {
                        GameObject.Find("Player").GetComponent<PlayerManager>().Save();
                        yield return 0;
                    }
                }
                while (UberNet.GetUnappliedCurrency(paymentOption.Currency) > 0);
            }
            
            yield return StartCoroutine(UberNet.InitiatePurchase(cart.OrderId, paymentOption.Currency, succeeded, paymentOption.ProviderName));

            if (succeeded.val)
            {

                // The shared flag is reset so that it reflects only the result of
                // CompletePurchase.
                succeeded.val = false;

                yield return StartCoroutine(UberNet.CompletePurchase(cart.OrderId, succeeded, result));

                if (succeeded.val)
                {
                    var coroutines = new List<Coroutine>();                  
                    foreach (var item in result.Items)
                    {
                        // Each purchased unit is looked up in InventoryItems and processed at the
                        // same time as the others, with the order ID as its transaction ID.
                        coroutines.Add(StartCoroutine(ProcessItem(UberNet.InventoryItems[item.ItemUnitId], cart.OrderId)));
                    }
                    // Waits for every item to finish processing before ending the coroutine.
                    foreach (var cr in coroutines){
                        yield return cr;
                    }
                }
                else
                {
                    // failed is set when either step fails, and succeeded is then false.
                    failed.val = true;
                }
            }
            else
            {
                failed.val = true;
            }
            
            yield return 0;
        }
    }

    public string GetProductName(string productId)
    {
        return UberNet.PurchasableItems[productId].DisplayName;
    }

    public string GetProductDesc(string productId)
    {
        return UberNet.PurchasableItems[productId].Description;
    }

    public string GetProductPrice(string productId)
    {
        return "???";
    }
    
    public IEnumerator RedeemCoupon(string coupon)
    {
        var newIds = new List<string>();

        var isError = new UberNet.BoolWrapper();

        // The call fills newIds with the inventory unit IDs granted by the coupon.
        yield return StartCoroutine(UberNet.RedeemCoupon(this, coupon, newIds, isError));

        if (isError.val)
        {
            // On error, the method waits for the failure dialog and then closes any blocking
            // dialog.
            yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("RedeemCouponFail"));
            PanelBlockingDialog.Close();
        }
        else
        {
            // A blocking dialog stays open while all granted items are processed in parallel, and
            // closes after the last one finishes.
            PanelBlockingDialog.OpenLocalized("ProcessingCoupon", false);
            var coroutines = new List<Coroutine>();
            foreach (string id in newIds)
            {
                coroutines.Add(StartCoroutine(ProcessItem(UberNet.InventoryItems[id], null)));
            }
            foreach (var cr in coroutines)
            {
                yield return cr;
            }
            PanelBlockingDialog.Close();
        }
    }
}
