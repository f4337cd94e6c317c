/*
 * Holds a trade's id and two card-name-to-count dictionaries: the cards wanted from the taker and
 * the cards offered. Each dictionary sits inside a CardDictWrapper that Serialize writes as a
 * nested object. ReturnCards and ReturnDesiredCards give one of the dictionaries to the Player's
 * CardInventory, skipping names that don't resolve to a card. TradeDataItem adds item bookkeeping
 * and can be built from an existing TradeData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using UberHash;

public class TradeData : ISerializable
{
    public string TradeId;

    public CardDictWrapper DesiredCardWrapper;
    public CardDictWrapper OfferedCardWrapper;

    public Dictionary<string, int> DesiredCards { get { return DesiredCardWrapper.Cards; } }
    public Dictionary<string, int> OfferedCards { get { return OfferedCardWrapper.Cards; } }

    /// <summary>
    /// Starts with empty wrappers and an empty id, so the card dictionaries and Serialize work
    /// before any data is loaded.
    /// </summary>
    public TradeData()
    {
        DesiredCardWrapper = new CardDictWrapper();
        OfferedCardWrapper = new CardDictWrapper();
        TradeId = String.Empty;
    }

    /// <summary>
    /// Gives the offered cards to the player. This is used when a trade the player took completes.
    /// </summary>
    public void ReturnCards()
    {
        var cardInv = GameObject.Find("Player").GetComponent<CardInventory>();
        foreach (var card in OfferedCards)
        {
            var card2 = CardLibrary.StringToCardChecked(card.Key);
            if (card2 != null)
            {
                cardInv.GiveCard(card2, card.Value);
            }
        }
    }

    /// <summary>
    /// Gives back the desired cards, undoing the payment taken when a trade is started.
    /// </summary>
    public void ReturnDesiredCards()
    {
        var cardInv = GameObject.Find("Player").GetComponent<CardInventory>();
        foreach (var card in DesiredCards)
        {
            var card2 = CardLibrary.StringToCardChecked(card.Key);
            if (card2 != null)
            {
                cardInv.GiveCard(card2, card.Value);
            }
        }
    }

    public bool Serialize(ISerializeContext ctx)
    {
        bool success = true;
        success = ctx.SerializeValue<string>("TradeId", ref TradeId, missingIsError: true) && success;
        success = ctx.SerializeObject("DesiredCards", DesiredCardWrapper, missingIsError: true) && success;

        success = ctx.SerializeObject("OfferedCards", OfferedCardWrapper, missingIsError: true) && success;

        return success;
    }

    public string SerializedName
    {
        get { return "TradeData"; }
    }

    public bool SerializedDataMissingIsError
    {
        get { return true; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }
}

public class TradeDataItem : TradeData
{
    public string ItemId;

    public string DeletionHandle;

    public bool bCompleted;

    public TradeDataItem()
    {

    }

    /// <summary>
    /// The base constructor's empty wrappers are replaced by new wrappers built from data's
    /// dictionaries.
    /// </summary>
    public TradeDataItem(TradeData data)
    {
        DesiredCardWrapper = new CardDictWrapper(data.DesiredCards);
        OfferedCardWrapper = new CardDictWrapper(data.OfferedCards);
        TradeId = data.TradeId;
    }
}
