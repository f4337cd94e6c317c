/*
 * Lets the player browse trades other users have published on their pubsub trade nodes and accept
 * them, moving cards in and out of the local CardInventory. Trade lists are fetched per user with
 * a throttle, and every incoming TRADE item is parsed into AllAvailableTrades. Accepting a trade
 * runs a chain: consume the desired cards and save, delete the item from the owner's node, post a
 * COMPLETED message there, then give the offered cards and save again. A failed save or delete
 * gives the desired cards back. In-progress trades are persisted through Serialize, and
 * OnTradeDataReceived fires with the owner's id whenever that owner's trades change.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using static PriteRen.LanritroXMPP;
using PriteRen.Pubsub;
using PriteRen.JabberStanza.IQ;
using MiniJSON;
using UberHash;

public class BrowseTradeData : TradeData, ISerializable
{
    /// <summary>
    /// Id of the user who published the trade. It also selects the node the trade lives on.
    /// </summary>
    public string UberId;
    public string ItemId;
    public string UserName;

    public string DeletionHandle;

    public string Node
    {
        get { return TradeBrowsingManager.GetUserTradeNode(UberId); }
    }

    /// <summary>
    /// True only if the inventory holds at least the requested count of every desired card. It is
    /// also true when nothing is desired.
    /// </summary>
    public bool LocalPlayerHasDesiredCards
    {
        get
        {
            var inv = GameObject.Find("Player").GetComponent<CardInventory>();
            foreach (var card in DesiredCards)
            {
                if (inv.GetCardCount(CardLibrary.StringToCardChecked(card.Key)) < card.Value)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Only the base trade fields plus UberId and ItemId are written; UserName and DeletionHandle
    /// are not. Each context call runs before success is tested, so every field is attempted even
    /// after a failure.
    /// </summary>
    public bool Serialize(ISerializeContext ctx)
    {
        bool success = true;

        success = base.Serialize(ctx) && success;
        success = ctx.SerializeValue<string>("UberId", ref UberId, missingIsError: true) && success;
        success = ctx.SerializeValue<string>("ItemId", ref ItemId, missingIsError: true) && success;

        return success;
    }

    public string SerializedName
    {
        get { return "BrowseTradeData"; }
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

public class TradeBrowsingManager : MonoBehaviour, ISerializable
{
    static readonly bool bDebugMode = false;

    public static string tradeNode
    {
        get
        {
            return GetUserTradeNode(UberNet.GetUberId());
        }
    }

    public static string GetUserTradeNode(string id)
    {
        // Example: id "42" gives "/Toybots/Users/42/Trades".
        return "/Toybots/Users/" + id + "/Trades";
    }

    /// <summary>
    /// Trades the player has accepted and paid for but not finished. This is the list Serialize
    /// persists.
    /// </summary>
    List<BrowseTradeData> InProgressTrades;
    /// <summary>
    /// Trades parsed from other users' nodes, holding at most one entry per node and item id.
    /// </summary>
    List<BrowseTradeData> AllAvailableTrades;

    /// <summary>
    /// Set when a trade's save is requested and cleared by Serialize. This is how StartTrade learns
    /// that the save reached this component.
    /// </summary>
    bool bWaitingForSave = false;

    /// <summary>
    /// Set by Serialize. WaitForLoad holds off fetching until then.
    /// </summary>
    bool bLoaded;

    /// <summary>
    /// Time of the last fetch. DateTime.MinValue lets the next request through immediately.
    /// </summary>
    DateTime LastUpdated;

    static void dprint(object message)
    {
        if (bDebugMode)
        {
            print("TradeBrowsingManager: " + message);
        }
    }

    void Awake()
    {
        InProgressTrades = new List<BrowseTradeData>();
        AllAvailableTrades = new List<BrowseTradeData>();
        LastUpdated = DateTime.MinValue;
    }

    /// <summary>
    /// Clears browse state for a new session and restarts the wait for save data. StopAllCoroutines
    /// also ends any deferred fetch or trade chain still running.
    /// </summary>
    void OnLoginAndLoad()
    {
        AllAvailableTrades = new List<BrowseTradeData>();
        LastUpdated = DateTime.MinValue;
        bWaitingForSave = false;

        bLoaded = false;

        StopAllCoroutines();
        StartCoroutine(WaitForLoad());
    }

    IEnumerator WaitForLoad()
    {
        // Waits at least one frame, then waits until Serialize has run. It then fetches the node
        // of every user with an in-progress trade, so their items arrive and can resume those
        // trades.
        yield return 0;

        while (!bLoaded)
        {
            yield return 0;
        }

        List<string> ids = new List<string>();
        foreach (var data in InProgressTrades)
        {
            ids.Add(data.UberId);
        }
        RequestTradeData(ids);
        // Reset after the fetch so the next RequestTradeData is not blocked by the two-minute
        // throttle.
        LastUpdated = DateTime.MinValue;
    }

    public List<BrowseTradeData> GetTrades(string UberId)
    {
        return AllAvailableTrades.FindAll(t => (t.UberId == UberId));
    }

    public bool HasTrade(string UberId)
    {
        return AllAvailableTrades.Exists(t => (t.UberId == UberId));
    }

    public void RequestTradeData(List<string> UberIds)
    {
        // The request is deferred until pubsub is ready. Stopping the named coroutine first keeps
        // only the latest deferred list pending.
        if (!UberNet.newxmpp.PubSubManager.Initialized)
        {
            StopCoroutine("DelayedRequestTradeData");
            StartCoroutine("DelayedRequestTradeData", UberIds);
        }
        else
        {
            FinishRequestTradeData(UberIds);
        }
    }

    /// <summary>
    /// Bypasses the throttle and does nothing if pubsub is not ready. Items also reach
    /// OnOtherTradeMessage through the subscribed update event.
    /// </summary>
    public void RequestTradeDataImmediate(string id, PubsubNode.OnItemListDelegate callback)
    {
        if (UberNet.newxmpp.PubSubManager.Initialized)
        {
            PubsubNode node = UberNet.newxmpp.PubSubManager.GetNode(GetUserTradeNode(id));
            node.ItemUpdateEvent += OnOtherTradeMessage;
            node.GetItemList(callback);
        }
    }

    IEnumerator DelayedRequestTradeData(List<string> Uberids)
    {
        do
        {
            // Polls every two seconds and always waits at least once.
            yield return new WaitForSeconds(2.0f);
        } while (!UberNet.newxmpp.PubSubManager.Initialized);

        FinishRequestTradeData(Uberids);
    }

    void FinishRequestTradeData(List<string> Uberids)
    {
        // Throttle: a request within two minutes of the last fetch is dropped. For example, one
        // made 90 seconds after the previous fetch does nothing.
        var timeSpan = UberNet.UtcNow - LastUpdated;
        if (timeSpan.TotalMinutes > 2.0)
        {
            dprint("Requesting trade data update");
            LastUpdated = UberNet.UtcNow;

            if (!UberNet.newxmpp.PubSubManager.Initialized)
            {
                StartCoroutine(DelayedRequestTradeData(Uberids));
            }
            else
            {
                foreach (var id in Uberids)
                {
                    // The local user's own node is skipped.
                    if (id != UberNet.GetUberId())
                    {
                        PubsubNode node = UberNet.newxmpp.PubSubManager.GetNode(GetUserTradeNode(id));
                        node.ItemUpdateEvent += OnOtherTradeMessage;
                        node.GetItemList(null);
                    }
                }
            }
        }
    }

    public void StartTrade(string tradeId, string uberId)
    {
        // The call is ignored if the trade is already in progress, is not in the browse list, or
        // the player lacks the desired cards.
        if (!InProgressTrades.Exists(t => ((t.TradeId == tradeId) && (t.UberId == uberId))))
        {
            var trade = AllAvailableTrades.Find(t => ((t.TradeId == tradeId) && (t.UberId == uberId)));
            if (trade != null)
            {
                if (trade.LocalPlayerHasDesiredCards)
                {
                    StartCoroutine(StartTrade(trade));
                }
            }
        }
    }

    IEnumerator StartTrade(BrowseTradeData td)
    {
        // The desired cards are taken and the trade recorded before saving, so the saved state
        // already reflects the payment.
        var cardInv = GameObject.Find("Player").GetComponent<CardInventory>();
        foreach (var card in td.DesiredCards)
        {
            cardInv.ConsumeCard(CardLibrary.StringToCardChecked(card.Key), card.Value);
        }

        cardInv.SendMessage("ApplyCardLostStr", td.DesiredCards);

        InProgressTrades.Add(td);

        bWaitingForSave = true;

        cardInv.GetComponent<PlayerManager>().AutoSave();
        dprint("StartTrade wait for save");

        StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);

        // The trade first waits for Serialize to clear the flag, then for all pending saves to
        // finish, before reading the save result.
        while (bWaitingForSave)
        {
            yield return 0;
        }

        while (UberNet.performingSaveCount > 0)
        {
            yield return 0;
        }

        // When the save fails, the cards go back, the trade is dropped and listeners are told to
        // refresh.
        if (!UberNet.saveSucceeded)
        {
            dprint("StartTrade save failed, returning cards");
            StatusPanel.BroadcastMessage("RemoveStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);
            td.ReturnDesiredCards();
            InProgressTrades.Remove(td);
            if (OnTradeDataReceived != null)
                OnTradeDataReceived(td.UberId);
            yield break;
        }

        PostSaveTrade(td.Node, td.ItemId, td);
    }

    void OnOtherTradeMessage(PubsubNode node, PubsubItem item, bool isNew)
    {
        // Only TRADE items from other users are handled. Any older entry for the same node and
        // item id is removed first, so an update replaces it.
        if ((item.subject == "TRADE") && (item.fromUberId != UberNet.GetUberId()))
        {
            AllAvailableTrades.RemoveAll(t => ((t.Node == node.path) && (t.ItemId == item.ID)));

            try
            {
                var data = new BrowseTradeData();
                data.ItemId = item.ID;
                data.UberId = item.fromUberId;
                data.UserName = item.fromNick;

                // The body is JSON with TradeId, Offered and Desired keys. A missing key or a
                // wrong type throws, and the trade is logged and left out of the list.
                Dictionary<string, object> dict = Json.Deserialize(item.body) as Dictionary<string, object>;
                data.TradeId = (string)dict["TradeId"];
                data.OfferedCardWrapper = new CardDictWrapper(dict["Offered"] as Dictionary<string, object>);
                data.DesiredCardWrapper = new CardDictWrapper(dict["Desired"] as Dictionary<string, object>);
                AllAvailableTrades.Add(data);
            }
            catch (Exception e)
            {
                print("TBM: Failed to deserialize trade " + e.Message);
            }

            // An item that matches an in-progress trade means its chain stopped before the delete
            // succeeded, for example after a restart. The chain resumes from the delete.
            var inProg = InProgressTrades.Find(t => ((t.Node == node.path) && (t.ItemId == item.ID)));
            if (inProg != null)
            {
                StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);
                PostSaveTrade(node.path, item.ID, inProg);
            }
            else
            {
                dprint("Notifying trade data update " + item.fromUberId);
                if (OnTradeDataReceived != null)
                    OnTradeDataReceived(item.fromUberId);
            }
        }
    }

    void PostSaveTrade(string node, string itemId, BrowseTradeData data)
    {
        dprint("PostSaveTrade");
        var delNode = UberNet.newxmpp.PubSubManager.GetNode(node);
        StartCoroutine(PostSaveDelete(delNode, itemId, data));
    }

    public delegate void NotifyTradeReceived(string uberId);
    public event NotifyTradeReceived OnTradeDataReceived;

    /// <summary>
    /// Deleting the item from the owner's node claims the trade. Success leads to the completion
    /// notice, and failure gives back the desired cards.
    /// </summary>
    IEnumerator PostSaveDelete(PubsubNode delNode, string itemId, BrowseTradeData data)
    {
        var outputContext = new SendRequestCoroutineContext();
        yield return StartCoroutine(delNode.DeleteItemCoroutine(this, itemId, outputContext));

        if (data != null)
        {
            if (IQ.IsSuccess(outputContext.response))
            {
                dprint("delete successful, posting completion notice");
                StartCoroutine(PostCompletion(data));
            }
            else
            {
                dprint("delete failed, returning cards");
                StatusPanel.BroadcastMessage("RemoveStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);
                data.ReturnDesiredCards();
                InProgressTrades.Remove(data);
                AllAvailableTrades.RemoveAll(t => ((t.UberId == data.UberId) && (t.ItemId == data.ItemId)));
                if (OnTradeDataReceived != null)
                    OnTradeDataReceived(data.UberId);
            }
        }
    }

    IEnumerator PostCompletion(BrowseTradeData data)
    {
        var outputContext = new SendRequestCoroutineContext();
                
        // The notice is posted to the trade owner's node, carrying the TradeId and ItemId.
        string nodePath = GetUserTradeNode(data.UberId);

        yield return StartCoroutine(UberNet.newxmpp.PubSubManager.GetNode(nodePath).PostMessageCoroutine(this, UberNet.DisplayName, UberNet.GetUberId(), "COMPLETED", data.TradeId, data.ItemId, outputContext));
        // The player receives the offered cards, through FinishTrade, only after the notice posts
        // successfully.
        if (IQ.IsSuccess(outputContext.response))
        {
            var inProgressIndex = InProgressTrades.FindIndex(t => ((t.Node == nodePath) && (t.ItemId == data.ItemId)));
            if (inProgressIndex != -1)
            {
                FinishTrade(nodePath, data.ItemId);
            }

            if (AllAvailableTrades.RemoveAll(t => ((t.Node == nodePath) && (t.ItemId == data.ItemId))) > 0)
            {
                if (OnTradeDataReceived != null)
                    OnTradeDataReceived(data.UberId);
            }
        }
    }

    /// <summary>
    /// Gives the player the offered cards, drops the trade from both lists and saves, which records
    /// the received cards.
    /// </summary>
    void FinishTrade(string node, string itemId)
    {
        var data = InProgressTrades.Find(t => ((t.ItemId == itemId) && (t.Node == node)));
        if (data != null)
        {
            StatusPanel.BroadcastMessage("RemoveStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);

            data.ReturnCards();
            InProgressTrades.Remove(data);
            AllAvailableTrades.RemoveAll(t => ((t.UberId == data.UberId) && (t.ItemId == data.ItemId)));
            GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

            if (OnTradeDataReceived != null)
                OnTradeDataReceived(data.UberId);
        }
    }

    GameObject StatusPanel;

    /// <summary>
    /// Receives the panel that gets the AddStatus and RemoveStatus broadcasts for the sending
    /// status.
    /// </summary>
    void SetStatusPanel(GameObject obj)
    {
        StatusPanel = obj;
    }

    public bool IsTradeInProgress(BrowseTradeData data)
    {
        // Matches on TradeId and UberId, unlike the node and item id lookups used while a trade
        // completes.
        return InProgressTrades.Exists(t => ((t.TradeId == data.TradeId) && (t.UberId == data.UberId)));
    }

    public bool Serialize(ISerializeContext ctx)
    {
        bool success = true;

        // Any call marks save data as present and ends StartTrade's wait for its save.
        bLoaded = true;
        bWaitingForSave = false;

        IList<BrowseTradeData> dataList = InProgressTrades;
        success = ctx.SerializeObjectList<BrowseTradeData>("InProgressTrades", ref dataList, CreateInProgressTradeData, missingIsError: true) && success;

        return success;
    }

    public string SerializedName
    {
        get { return "TradeBrowse"; }
    }

    public bool SerializedDataMissingIsError
    {
        get { return true; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }

    /// <summary>
    /// Factory used while the list is read. It pads InProgressTrades with new entries up to index
    /// and returns the entry there, so existing objects are filled in place.
    /// </summary>
    ISerializable CreateInProgressTradeData(int index)
    {
        while (index >= InProgressTrades.Count)
        {
            InProgressTrades.Add(new BrowseTradeData());
        }

        return InProgressTrades[index];
    }
}
