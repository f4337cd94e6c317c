/*
 * Keeps a count per gift status type and holds the card bundles given to the player, grouped as
 * recovered, received and trade cards. Start passes this GameObject to the GiftManager and
 * TradeManager objects through a SetStatusPanel message. Each card handler appends a bundle and
 * sets its status to 1, while AddStatus and RemoveStatus raise and lower a count that never drops
 * below zero. A click clears one pending category at a time, and every change to the counts goes
 * through StatusChanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelGiftStatus : MonoBehaviour
{
    public enum GiftStatusTypes
    {
        GS_Received,    // Received card from people
        GS_TradeReceived, // Received trade cards from people
        GS_Recovered,   // Recovered Cards from system
        GS_Receiving, // currently trying to receive
        GS_Sending    // currently sending
    }

    /// <summary>
    /// Count per status type; a missing key is read as 0.
    /// </summary>
    private Dictionary<GiftStatusTypes, int> ActiveStatuses;
    private List<GiftCards> RecoveredCards;
    private List<GiftCards> ReceivedCards;
    private List<GiftCards> TradeCards;

    private void Awake()
    {
        ActiveStatuses = new Dictionary<GiftStatusTypes, int>();
        RecoveredCards = new List<GiftCards>();
        ReceivedCards = new List<GiftCards>();
        TradeCards = new List<GiftCards>();
    }

    private void Start()
    {
        // BroadcastMessage delivers SetStatusPanel to every component on these objects and their
        // children.
        GameObject.Find("GiftManager").BroadcastMessage("SetStatusPanel", this.gameObject);
        GameObject.Find("TradeManager").BroadcastMessage("SetStatusPanel", this.gameObject);
    }

    private void AddStatus(GiftStatusTypes type)
    {
        int cnt = 0;
        // TryGetValue leaves cnt at 0 for a missing key, so the first AddStatus stores 1.
        ActiveStatuses.TryGetValue(type, out cnt);
        ActiveStatuses[type] = cnt + 1;
        StatusChanged();
    }

    private void RemoveStatus(GiftStatusTypes type)
    {
        int cnt = 0;
        ActiveStatuses.TryGetValue(type, out cnt);
        // Clamped at zero, so removing an absent or zero status stores 0 rather than -1.
        cnt = cnt > 0 ? cnt - 1 : 0;
        ActiveStatuses[type] = cnt;
        StatusChanged();
    }

    private void SetStatus(GiftStatusTypes type)
    {
        // Stores 1 rather than adding, so several bundles still count as one pending notice while
        // their cards pile up in the list.
        ActiveStatuses[type] = 1;
        StatusChanged();
    }

    private void OnRecoveredCards(List<GiftCards> cards)
    {
        RecoveredCards.AddRange(cards);
        SetStatus(GiftStatusTypes.GS_Recovered);
    }

    private void OnReceivedCards(List<GiftCards> cards)
    {
        ReceivedCards.AddRange(cards);
        SetStatus(GiftStatusTypes.GS_Received);
    }

    private void OnTradeCards(List<GiftCards> cards) {
        TradeCards.AddRange(cards);
        SetStatus(GiftStatusTypes.GS_TradeReceived);
    }

    /// <summary>
    /// Each click clears only the first pending category in the order recovered, trade, received;
    /// e.g. with recovered and received both pending, two clicks clear both.
    /// </summary>
    private void OnClick()
    {
        int count;
        if (ActiveStatuses.TryGetValue(GiftStatusTypes.GS_Recovered, out count) && count > 0)
        {
            // The list is replaced by a new empty one and the key is removed rather than set to 0.
            RecoveredCards = new List<GiftCards>();
            ActiveStatuses.Remove(GiftStatusTypes.GS_Recovered);
            StatusChanged();
        }
        else if (ActiveStatuses.TryGetValue(GiftStatusTypes.GS_TradeReceived, out count) && count > 0) 
        {
            TradeCards = new List<GiftCards>();
            ActiveStatuses.Remove(GiftStatusTypes.GS_TradeReceived);
            StatusChanged();
        }
        else if (ActiveStatuses.TryGetValue(GiftStatusTypes.GS_Received, out count) && count > 0)
        {
            ReceivedCards = new List<GiftCards>();
            ActiveStatuses.Remove(GiftStatusTypes.GS_Received);
            StatusChanged();
        }
    }

    private void StatusChanged()
    {
    }



    /// <summary>
    /// One bundle of cards: the sender's name and a map from string keys to int values.
    /// </summary>
    public class GiftCards
    {
        public string FromUserName;
        public Dictionary<string, int> Cards;
        public GiftCards(string userName, Dictionary<string, int> cards)
        {
            FromUserName = userName;
            Cards = cards;
        }
    }
}
