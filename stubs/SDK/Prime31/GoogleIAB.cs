// Stand-in for Prime31's Google Play In-App Billing plugin (GoogleIAB, GoogleIABManager): a store where nothing is paid.
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

/// <summary>
/// Billing answers as supported and lists the products asked for (no prices), but every
/// purchaseProduct fails with "unpaid", so nothing is ever bought. Only a test's own call to
/// TestCompletePurchase makes a purchase complete. Answers arrive as GoogleIABManager events.
/// </summary>
public static class GoogleIAB
{
    // Purchases completed through TestCompletePurchase and not consumed yet, by product id.
    private static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();

    public static void init(string publicKey)
    {
        AbstractManager.Post(delegate { GoogleIABManager.RaiseBillingSupported(); });
    }

    // Nothing is ever paid, so there is no signature to check either way.
    public static void setAutoVerifySignatures(bool shouldVerify)
    {
    }

    public static void queryInventory(string[] skus)
    {
        var details = new List<GoogleSkuInfo>();
        foreach (string sku in skus)
            details.Add(new GoogleSkuInfo { productId = sku, title = sku, description = string.Empty, price = string.Empty });
        AbstractManager.Post(delegate { GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(owned.Values), details); });
    }

    public static void purchaseProduct(string sku)
    {
        AbstractManager.Post(delegate { GoogleIABManager.RaisePurchaseFailed("unpaid"); });
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase;
        if (sku != null && owned.TryGetValue(sku, out purchase))
        {
            owned.Remove(sku);
            AbstractManager.Post(delegate { GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase); });
        }
        else
            AbstractManager.Post(delegate { GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku); });
    }

    /// <summary>
    /// Test hook (not part of Prime31): completes a purchase of productId as the store would after a
    /// payment, raising purchaseCompleteAwaitingVerificationEvent (purchase JSON, signature) and then
    /// purchaseSucceededEvent on the next frame. The purchase stays owned until consumeProduct.
    /// </summary>
    public static void TestCompletePurchase(string productId, string orderId, string purchaseToken, string signature)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["orderId"] = orderId;
        data["productId"] = productId;
        data["purchaseTime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        data["purchaseState"] = 0L;
        data["purchaseToken"] = purchaseToken;
        GooglePurchase purchase = new GooglePurchase(data);
        owned[productId] = purchase;

        string purchaseData = MiniJSON.Json.Serialize(data);
        AbstractManager.Post(delegate
        {
            GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchaseData, signature);
            GoogleIABManager.RaisePurchaseSucceeded(purchase);
        });
    }
}

public class GoogleIABManager : AbstractManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static event Action<string> consumePurchaseFailedEvent;

    internal static void RaiseBillingSupported()
    {
        if (billingSupportedEvent != null)
            billingSupportedEvent();
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (queryInventorySucceededEvent != null)
            queryInventorySucceededEvent(purchases, skus);
    }

    internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {
        if (purchaseCompleteAwaitingVerificationEvent != null)
            purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        if (purchaseSucceededEvent != null)
            purchaseSucceededEvent(purchase);
    }

    internal static void RaisePurchaseFailed(string error)
    {
        if (purchaseFailedEvent != null)
            purchaseFailedEvent(error);
    }

    internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        if (consumePurchaseSucceededEvent != null)
            consumePurchaseSucceededEvent(purchase);
    }

    internal static void RaiseConsumePurchaseFailed(string error)
    {
        if (consumePurchaseFailedEvent != null)
            consumePurchaseFailedEvent(error);
    }
}

/// <summary>Prime31's listener component only logs the manager's events.</summary>
public class GoogleIABEventListener : MonoBehaviour
{
}

public class GooglePurchase
{
    public string orderId;
    public string productId;
    public string purchaseToken;

    public GooglePurchase(Dictionary<string, object> dict)
    {
        object value;
        if (dict.TryGetValue("orderId", out value) && value != null)
            orderId = value.ToString();
        if (dict.TryGetValue("productId", out value))
            productId = value as string;
        if (dict.TryGetValue("purchaseToken", out value))
            purchaseToken = value as string;
    }
}

public class GoogleSkuInfo
{
    public string title;
    public string price;
    public string description;
    public string productId;
}
