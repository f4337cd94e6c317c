/*
 * Finds card prefabs in Unity Resources and serves them as CardInfo components. AllCards loads
 * every GameObject under Resources once, keeps those carrying a CardInfo, and caches the array in
 * a static field until ClearCache drops it. The rarity and non-transient filters run over that
 * cached array, so each call returns a new filtered array without reloading. Single-card lookups
 * either load one resource by exact path or search the cached array by lower-cased name.
 */
using UnityEngine;
using System;

public class CardLibrary
{
    public static void ClearCache()
    {
        AllCardsCached = null;
    }

    public static CardInfo[] AllCards
    {
        get
        {
            if (AllCardsCached != null)
            {
                return AllCardsCached;
            }

            // An empty path loads every GameObject in all Resources folders; this is the costly
            // step the cache avoids repeating.
            object[] allcardobjs = Resources.LoadAll(string.Empty, typeof(GameObject));
            // Assets without a CardInfo are dropped here so the conversion below never puts null
            // entries in the cache.
            allcardobjs = Array.FindAll(allcardobjs, delegate(object o) { return (GameObject)o != null && ((GameObject)o).GetComponent<CardInfo>() != null; });
            AllCardsCached = Array.ConvertAll<object, CardInfo>(allcardobjs, CardInfoUnboxer);

            return AllCardsCached;
        }
    }

    public static CardInfo[] GetAllCardsNonTransient()
    {
        return Array.FindAll(AllCards, delegate(CardInfo c) { return c.bIsTransient == false; });
    }

    public static CardInfo[] GetAllCardsWithRarity(CardInfo.eCardRarity rarity, bool bIncludeTransient = false)
    {
        return Array.FindAll(AllCards, delegate(CardInfo c) { return c.CardRarity == rarity && (bIncludeTransient || !c.bIsTransient); });
    }

    public static CardInfo[] GetAllCardsWithRarity(System.Collections.Generic.IList<CardInfo.eCardRarity> rarities, bool bIncludeTransient = false)
    {
        return Array.FindAll(AllCards, delegate(CardInfo c) { return rarities.Contains(c.CardRarity) && (bIncludeTransient || !c.bIsTransient); });
    }

    private static CardInfo CardInfoUnboxer(object src)
    {
        return ((GameObject)src).GetComponent<CardInfo>();
    }

    public static CardInfo StringToCardChecked(string cardName)
    {
        // This goes straight to Resources by path and not through the cache. A missing asset
        // prints a message and yields null, and an asset with no CardInfo also yields null.
        GameObject resolved = (GameObject)Resources.Load(cardName);

        if (resolved == null)
        {
            MonoBehaviour.print("Trying to resolve unknown card: " + cardName);
            return null;
        }
        else
        {
            CardInfo cardinfo = resolved.GetComponent<CardInfo>();

            if (cardinfo != null)
            {
                return cardinfo;
            }
        }

        return null;
    }

    public static CardInfo StringToCardCheckedCaseInsensitive(string cardName)
    {
        string lower = cardName.ToLower();
        // This is a linear search of the cached array and returns the first match, or null if
        // none. Two cards whose names differ only by case resolve to whichever comes first in the
        // array.
        return Array.Find(AllCards, delegate(CardInfo c) { return c.name.ToLower() == lower; });
    }

    private static CardInfo[] AllCardsCached;
}
