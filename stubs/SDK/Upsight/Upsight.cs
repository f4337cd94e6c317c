// Stand-in for the Upsight (PlayHaven) SDK and its placement glue (PlayHavenEventHandler, Upsight): no ads, no content.
using System.Collections.Generic;

public enum UpsightAndroidPurchaseResolution
{
    Purchased
}

/// <summary>A purchase that a placement's content asked for, waiting for the store.</summary>
public class UpsightPurchase
{
    public string productIdentifier;
}

/// <summary>
/// Placements ask the ad service for content; here there is none, so a placement shows nothing,
/// delivers no rewards and asks for no purchases. instance is never null.
/// </summary>
public class PlayHavenEventHandler
{
    private static readonly PlayHavenEventHandler _instance = new PlayHavenEventHandler();

    public static PlayHavenEventHandler instance
    {
        get { return _instance; }
    }

    public List<UpsightPurchase> PendingPurchases = new List<UpsightPurchase>();

    public static void PlayHavenPlacement(string placement)
    {
    }

    // No placement ever delivered a reward, so none is saved.
    public void ProcessSavedRewards()
    {
    }
}

/// <summary>Purchase analytics: nothing is sent.</summary>
public static class Upsight
{
    public static void trackInAppPurchase(string sku, int quantity, UpsightAndroidPurchaseResolution resolution, double price, string orderId, string store)
    {
    }
}
