/*
 * Tracks card gifts this player sends to other users over XMPP pubsub nodes, and keeps a saved
 * list of gifts whose cards are already spent but not yet confirmed. After the clan join event,
 * CheckGiftNodeExistence finds or creates the player's own response node and subscribes to it.
 * OnLoadChecks then reconciles the saved pending gifts against recipients' nodes and any PENDING
 * items seen, and starts ProcessLists, which every two seconds applies the COMPLETED and FAILED
 * notices queued by OnGiftMessage. SendGifts posts a PENDING item, spends currency, saves, then
 * posts the GIFT item, which OnItemPublished clears from the pending list. Each save sets
 * bWaitingForSave, which Serialize clears, and the coroutines wait on that flag and then on
 * UberNet.performingSaveCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriteRen.Pubsub;
using PriteRen.JabberStanza.IQ;
using MiniJSON;

public class OutgoingGiftManager : MonoBehaviour,ISerializable
{
    /// <summary>
    /// The player's own response node, assigned in CheckGiftNodeExistence and null before that;
    /// OnLoadChecks deletes recovered items through it.
    /// </summary>
    PubsubNode node = null;
    /// <summary>
    /// Set true just before AutoSave and cleared by Serialize once the save has captured this
    /// component, so coroutines can tell when their data has been written out.
    /// </summary>
    bool bWaitingForSave = false;

    /// <summary>
    /// Rebuilt from the current uber id on every read, so it follows whichever user is logged in.
    /// </summary>
    public static string giftNode
    {
        get { return GetUserGiftNode(UberNet.GetUberId()); }
    }

    public static string GetUserGiftNode(string id)
    {
        // For id "abc" this gives "/Toybots/Users/abc/GiftResponses".
        return "/Toybots/Users/"+id+"/GiftResponses";
    }

    /// <summary>
    /// Becomes true only at the end of OnLoadChecks; SendGifts will not post until it is set.
    /// </summary>
    public bool GiftNodeReady { get; protected set; }
    /// <summary>
    /// Set when the node is not owned and there is no clan id yet; OnJoinClan uses it to rerun
    /// setup.
    /// </summary>
    public bool GiftNotSetup { get; protected set; }

    /// <summary>
    /// Gifts whose cards have been taken from the player but not confirmed delivered; this is the
    /// only list that is saved.
    /// </summary>
    List<PendingGift> PendingGifts;
    /// <summary>
    /// PENDING items this player posted on other users' Gifts nodes, as reported to OnGiftMessage;
    /// matched and then cleared in OnLoadChecks.
    /// </summary>
    List<PendingGiftItem> PendingGiftItems;
    /// <summary>
    /// Queued by OnGiftMessage and drained by ProcessLists, so network callbacks never touch
    /// PendingGifts directly.
    /// </summary>
    List<GiftNotice> CompletionNotices;
    List<GiftNotice> FailureNotices;

    /// <summary>
    /// Holds an item id from just before its PENDING post until that post succeeds, so a failed
    /// post leaves its entry here.
    /// </summary>
    Dictionary<string,bool> SendingPendingGifts;

    /// <summary>
    /// Keeps ProcessLists from being started twice; its loop runs while this stays true.
    /// </summary>
    bool bProcessingLists = false;

    /// <summary>
    /// Null until SetStatusPanel is called; every BroadcastMessage on it depends on that call.
    /// </summary>
    GameObject StatusPanel;

    static readonly bool bDebugMode = false;

    // Use this for initialization
    void Awake()
    {
        // PendingGifts is created only here and is not recreated in OnLoginAndLoad, so gifts
        // loaded through Serialize survive a later login reset.
        PendingGifts = new List<PendingGift>();
        PendingGiftItems = new List<PendingGiftItem>();
        CompletionNotices = new List<GiftNotice>();
        FailureNotices = new List<GiftNotice>();

        SendingPendingGifts = new Dictionary<string,bool>();
    }

    void Start()
    {
        // Needs a "Player" object with a ClanManager in the scene when Start runs.
        var p = GameObject.Find("Player").GetComponent<ClanManager>();
        p.OnSelfJoinComplete += OnJoinClan;
    }

    void OnJoinClan()
    {
        // Reruns setup only if the last attempt stopped for lack of a clan id.
        if (GiftNotSetup)
        {
            OnLoginAndLoad();
        }
    }

    void OnLoginAndLoad()
    {
        // Resets everything except PendingGifts, which holds saved data.
        PendingGiftItems = new List<PendingGiftItem>();
        CompletionNotices = new List<GiftNotice>();
        FailureNotices = new List<GiftNotice>();
        SendingPendingGifts = new Dictionary<string,bool>();

        GiftNodeReady = false;
        GiftNotSetup = false;
        bProcessingLists = false;
        bWaitingForSave = false;

        node = null;

        // Ends any earlier setup, load checks or ProcessLists loop on this behaviour before
        // starting again.
        StopAllCoroutines();

        StartCoroutine(CheckGiftNodeExistence());
    }

	static void dprint(object message)
	{
		// bDebugMode is a static readonly false, so nothing prints unless that value is changed.
		if (OutgoingGiftManager.bDebugMode)
		{
			MonoBehaviour.print("OutgoingGiftManager: " + message.ToString());
		}
	}

    public IEnumerator CheckGiftNodeExistence()
    {
        yield return 0; //do this in a new call stack or XMPP callbacks receive bad STA WebRequest.Score from subscribe calls

        // Polls every half second until pubsub is initialized and a session exists.
        while(!UberNet.newxmpp.PubSubManager.Initialized || !UberNet.HasSession)
        {
            yield return new WaitForSeconds(.5f);
        }
        node = UberNet.newxmpp.PubSubManager.GetNode(giftNode);
        dprint("PubSub ready "+node.isOwned);

        // A node that is not owned can only be created once the player has a clan id; without one,
        // setup waits for OnJoinClan.
        if (!node.isOwned)
        {
            if (UberNet.clanId != string.Empty)
            {
                dprint("Node not owned, attempting creation");
                PubsubConfig config = new PubsubConfig(null, giftNode, new PriteRen.JID("none@none"));
                // Open access and publish models let other users post responses on this node;
                // 2419200 seconds is 28 days of item life.
                config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
                config.ePublishModel = PubsubConfig.ENodePublishModel.OPEN;
                config.nMaxPayloadSize = 2048;
                config.nItemExpireSeconds = 2419200;

                dprint("Calling Create");
                node.Create(config);
                // The result is only logged; control falls through to the owned check below either
                // way.
                yield return StartCoroutine(node.SubscribeCoroutine(this));

                if (!node.isOwned || node.status == PubsubNode.NodeSubscriptionType.UNKNOWN)
                {
                    dprint("Gift node creation failed");
                }
                else
                {
                    dprint("done waiting");
                }
            }
            else
            {
                GiftNotSetup = true;
                yield break;
            }
        }

        // When the node is owned, it subscribes if the status is still unknown and then fetches
        // the item list. If that fetch fails, nothing starts OnLoadChecks, so GiftNodeReady stays
        // false.
        if (node.isOwned)
        {
            if (node.status == PubsubNode.NodeSubscriptionType.UNKNOWN)
            {
                yield return StartCoroutine(node.SubscribeCoroutine(this));
            }
            dprint("Gift node is ready, waiting for items");

            var context = new PriteRen.LanritroXMPP.SendRequestCoroutineContext();
            yield return StartCoroutine(node.GetItemListCoroutine(this, context));
            if (IQ.IsSuccess(context.response))
            {
                dprint("Items retrieved");
                // Started without yield, so this coroutine ends while the load checks run.
                StartCoroutine(OnLoadChecks());
                yield break;
            }
            else
            {
                dprint("GetItems request failed");
                yield break;
            }
        }
    }

    IEnumerator OnLoadChecks()
    {

        // Checks once a second until the game mode is NORMAL.
        while (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
        {
            yield return new WaitForSeconds(1);
        }

        dprint("Starting load checks");

        // Keyed by node path, so several pending gifts to the same user share one request and one
        // entry.
        Dictionary<string,KeyValuePair<PubsubNode,PriteRen.LanritroXMPP.SendRequestCoroutineContext>> itemChecks =
            new Dictionary<string, KeyValuePair<PubsubNode,PriteRen.LanritroXMPP.SendRequestCoroutineContext>>();
        foreach (var gift in PendingGifts)
        {
            dprint("Requesting gift info "+gift.TargetUser+" "+gift.GiftId);
            var giftNode = GetUserGiftNode(gift.TargetUser);
            var giftIdNode = UberNet.newxmpp.PubSubManager.GetNode(giftNode);
            var context = new PriteRen.LanritroXMPP.SendRequestCoroutineContext();
            itemChecks[giftNode] = new KeyValuePair<PubsubNode,PriteRen.LanritroXMPP.SendRequestCoroutineContext>( giftIdNode, context);
            StartCoroutine(giftIdNode.GetItemListCoroutine(this, context));
        }

        GameObject PlayerObj = GameObject.Find("Player");
        PlayerManager PManager = PlayerObj.GetComponent<PlayerManager>();
        CardInventory cardInventory = PlayerObj.GetComponent<CardInventory>();

        bool bRequiresSave = false;
        bool bCardsRecovered = false;

        // The pre-decrement means at most 11 passes of five seconds each (12 to 11 on the first
        // pass, down to 1 on the last), so about 55 seconds before it gives up.
        int retryCount = 12;
        while(itemChecks.Count > 0 && --retryCount > 0)
        {
            yield return new WaitForSeconds(5);

            List<PendingGift> removes = new List<PendingGift>();
            List<string> doneChecks = new List<string>();
            foreach (var gift in PendingGifts)
            {
                var giftNode = GetUserGiftNode(gift.TargetUser);
                if (itemChecks.ContainsKey(giftNode))
                {
                    var check = itemChecks[giftNode];
                    if (check.Value.IsDone)
                    {
                        var pgiftNode = itemChecks[giftNode];
                        // A finished check on a node that does not exist is not added to
                        // doneChecks, so it stays queued until the retries run out.
                        if (!pgiftNode.Key.exists)
                        {
                            continue;
                        }
                        dprint("Node data for gift "+gift.TargetUser+" "+gift.GiftId);
                        // A PENDING item still present for this gift means it never completed: its
                        // cards are returned and the gift is dropped.
                        int pindex = PendingGiftItems.FindIndex(gi => gi.GiftId == gift.GiftId);

                        doneChecks.Add(giftNode);

                        if (pindex >= 0)
                        {
                            bCardsRecovered = true;
                            dprint("Removing related item, returning cards");
                            node.DeleteItem(gift.ItemId);
                            // Removing the match keeps the orphan sweep below from deleting this
                            // item as well.
                            PendingGiftItems.RemoveAt(pindex);

                            foreach (var pair in gift.Cards)
                            {
                                // Cards whose names no longer resolve through CardLibrary are
                                // skipped, not returned.
                                var card = CardLibrary.StringToCardChecked(pair.Key);
                                if (card != null)
                                {
                                    cardInventory.GiveCard(card, pair.Value);
                                }
                            }

                            removes.Add(gift);
                        }
                        else
                        {
                            dprint("No related item, ignoring");
                        }
                        // Set whenever a check finishes, even when no PENDING item matched.
                        bRequiresSave = true;
                    }
                }
            }

            foreach (var gift in removes)
            {
                PendingGifts.Remove(gift);
            }
            foreach (var key in doneChecks)
            {
                itemChecks.Remove(key);
            }
        }

        // PENDING items that matched no saved gift are deleted from the nodes they were seen on.
        foreach (var item in PendingGiftItems)
        {
            dprint("Orphaned item "+item.Node+" "+item.GiftId);
            var giftnode = UberNet.newxmpp.PubSubManager.GetNode(item.Node);
            giftnode.DeleteItem(item.ItemId);
        }

        PendingGiftItems.Clear();

        var currentTime = UberNet.UtcNow;
        for (int i = 0; i < PendingGifts.Count; i++)
        {
            // TimeSpan.Days counts whole days, so a gift 33 days and 23 hours old is kept and one
            // 34 days old is dropped; its cards are not returned. The i-- offsets RemoveAt so the
            // next entry is not skipped.
            if ((currentTime - PendingGifts[i].TimeStamp).Days > 33)
            {
                dprint("Old item "+PendingGifts[i].TargetUser+" "+PendingGifts[i].GiftId);
                bRequiresSave = true;

                PendingGifts.RemoveAt(i);
                i--;
            }
        }

        if (bRequiresSave)
        {
            dprint("Saving");
            // Save handshake: set the flag, request AutoSave, wait until Serialize clears the
            // flag, then wait for every save in flight to finish.
            bWaitingForSave = true;
            PManager.AutoSave();
            while (bWaitingForSave)
            {
                yield return 0;
            }

            dprint("Save in progress");
            while(UberNet.performingSaveCount > 0)
            {
                yield return 0;
            }
            if (!UberNet.saveSucceeded)
            {
                // The exception ends this coroutine, so GiftNodeReady stays false and SendGifts
                // keeps waiting.
                throw new System.Exception("OutgoingGiftManager: Save failed.  OGM cannot initialize");
            }
            if (bCardsRecovered)
            {
                bCardsRecovered = false;
                // The recovery notice is shown only after the returned cards have been saved.
                StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Recovered);
            }
            dprint("SaveComplete");
        }

        GiftNodeReady = true;
        // Skips the start if a ProcessLists loop is already running.
        if (!bProcessingLists)
        {
            StartCoroutine(ProcessLists());
        }
    }

    IEnumerator ProcessLists()
    {
        // Set before the first yield so a second caller sees it at once.
        bProcessingLists = true;

        yield return 0;

        if (GiftNodeReady)
        {
            dprint("Starting list processing");

            GameObject PlayerObj = GameObject.Find("Player");
            PlayerManager PManager = PlayerObj.GetComponent<PlayerManager>();
            CardInventory cardInventory = PlayerObj.GetComponent<CardInventory>();

            while (bProcessingLists)
            {
                bool bRequiresSave = false;

                foreach (var notice in CompletionNotices)
                {
                    // Completed gifts need no card changes; the notice item is deleted from the
                    // own node whether or not a pending gift matched.
                    int pindex = PendingGifts.FindIndex(g => g.GiftId == notice.GiftId);
                    if (pindex >= 0)
                    {
                        bRequiresSave = true;
                        PendingGifts.RemoveAt(pindex);
                    }
                    UberNet.newxmpp.PubSubManager.GetNode(giftNode).DeleteItem(notice.ItemId);
                }
                CompletionNotices.Clear();

                var recoveredGifts = new List<PanelGiftStatus.GiftCards>();
                // A copy is taken because OnGiftMessage can append notices while this loop yields
                // during the save; RemoveRange below drops only the copied ones from the front.
                var failures = new List<GiftNotice>(FailureNotices);
                foreach (var notice in failures)
                {
                    int pindex = PendingGifts.FindIndex(g => g.GiftId == notice.GiftId);
                    if (pindex >= 0)
                    {
                        bRequiresSave = true;
                        foreach (var pair in PendingGifts[pindex].Cards)
                        {
                            var card = CardLibrary.StringToCardChecked(pair.Key);
                            if (card != null)
                            {
                                cardInventory.GiveCard(card, pair.Value);
                            }
                        }
                        // Pairs the notice's user name with the returned cards for the recovery
                        // panel.
                        recoveredGifts.Add(new PanelGiftStatus.GiftCards(notice.UserName, PendingGifts[pindex].Cards));
                        PendingGifts.RemoveAt(pindex);
                    }
                }

                if (bRequiresSave)
                {
                    bWaitingForSave = true;
                    PManager.AutoSave();
                    while (bWaitingForSave)
                    {
                        yield return 0;
                    }

                    while (UberNet.performingSaveCount > 0)
                    {
                        yield return 0;
                    }

                    if (!UberNet.saveSucceeded)
                    {
                        // Throwing here leaves the failure items on the node and bProcessingLists
                        // true, so OnLoadChecks will not restart this loop until OnLoginAndLoad
                        // resets it.
                        throw new System.Exception("OutgoingGiftManager: Save failed.  OGM cannot initialize");
                    }

                    if (recoveredGifts.Count > 0)
                    {
                        StatusPanel.BroadcastMessage("OnRecoveredCards", recoveredGifts);
                    }
                }

                //delete after save succeeds
                foreach (var notice in failures)
                {
                    UberNet.newxmpp.PubSubManager.GetNode(giftNode).DeleteItem(notice.ItemId);
                }
                FailureNotices.RemoveRange(0, failures.Count);

                // Polls the queues every two seconds.
                yield return new WaitForSeconds(2);
            }
        }
    }

    void OnGiftMessage(string node, string fromUser, string fromUberId, string subject, string body, System.DateTime timeStamp, string itemId)
    {
        // COMPLETED and FAILED responses arrive on the player's own node, and the body carries the
        // gift id.
        if (node == giftNode)
        {
            if (subject == "COMPLETED")
            {
                dprint("received completed "+body);
                GiftNotice gi = new GiftNotice();
                gi.UserName = fromUser;
                gi.GiftId = body;
                gi.ItemId = itemId;
                CompletionNotices.Add(gi);
            }
            else if (subject == "FAILED")
            {
                dprint("received failed "+body);
                GiftNotice gi = new GiftNotice();
                gi.UserName = fromUser;
                gi.GiftId = body;
                gi.ItemId = itemId;
                FailureNotices.Add(gi);
            }

        }
        else if (node != IncomingGiftManager.giftNode && subject == "PENDING" &&
            fromUberId == UberNet.GetUberId() && node.EndsWith("/Gifts"))
        {
            dprint("received pending "+body+" "+fromUberId+itemId);
            PendingGiftItem i = new PendingGiftItem();
            i.GiftId = body;
            i.ItemId = itemId;
            i.Node = node;

            PendingGiftItems.Add(i);
        }

    }

    public IEnumerator SendGifts(string user, Dictionary<CardInfo,int> cards)
    {
        // Posts go to the recipient's incoming node from IncomingGiftManager, not to their
        // response node.
        string giftNode = IncomingGiftManager.GetUserGiftNode(user);
        var targetNode = UberNet.newxmpp.PubSubManager.GetNode(giftNode);

        StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);

        var context = new PriteRen.LanritroXMPP.SendRequestCoroutineContext();
        yield return StartCoroutine(targetNode.GetItemListCoroutine(this, context));

        // exists is read after the item list fetch has run.
        if (!targetNode.exists)
        {
            dprint("SendGift node missing");
            StartCoroutine(PanelConfirmDialog.OpenLocalized("CannotGiftTargetSetup"));
        }
        else
        {
            // Waits for this player's own setup and stops with a dialog if setup is blocked by a
            // missing clan.
            while (!GiftNodeReady)
            {
                if (GiftNotSetup)
                {
                    StartCoroutine(PanelConfirmDialog.OpenLocalized("CannotGiftSourceSetup"));
                    break;
                }
                yield return 0;
            }
            if (GiftNodeReady)
            {
                if (!IQ.IsSuccess(context.response))
                {
                    dprint("SendGift itemCount failed!");
                }
                else if (targetNode.items.Count > 6)
                {
                    dprint("SendGift destination has more than 6 items!");
                }
                else
                {
                    //post pending item
                    string GiftID = UberNet.UtcNow.Ticks.ToString("X") + Random.Range(0, 65535).ToString("X");
                    // GiftID is the tick count in hex followed by a random value in 0 to 65534 in
                    // hex (for example, 255 adds "FF").
                    dprint("Setting pending item "+GiftID);
                    // The PENDING and GIFT posts share this item id, and OnItemPublished and the
                    // load checks find the gift by it.
                    string itemId = GiftID+UberNet.GetUberId();
                    SendingPendingGifts.Add(itemId, true);
                    // Taken before posting; this is the time OnLoadChecks measures the 33-day
                    // expiry from.
                    System.DateTime initialTime = UberNet.UtcNow;
                    // The same context is reused, so the check below reads this post's response.
                    yield return StartCoroutine(targetNode.PostMessageCoroutine(this,
                        UberNet.DisplayName, UberNet.GetUberId(), "PENDING", GiftID, itemId, context));

                    if (!IQ.IsSuccess(context.response))
                    {
                        dprint("Failed to create PENDING gift entry");
                    }
                    else
                    {
                        SendingPendingGifts.Remove(itemId);
                        dprint("Pending entry created");

                        bool allCardsOk = true;

                        CardInventory cardInventory = GameObject.Find("Player").GetComponent<CardInventory>();

                        if (!allCardsOk)
                        {
                            dprint("Card count error!");
                        }
                        else
                        {
                            PendingGift gift = new PendingGift();
                            var PlayerObject = GameObject.Find("Player");
                            // Records each card's count by name and spends its GiftPurchaseCost
                            // from the currency component indexed by the cost's currency type.
                            foreach (var card in cards)
                            {
                                gift.Cards.Add(card.Key.name, card.Value);
                                var currency = PlayerObject.GetComponent<PlayerManager>().CurrencyComponents[(int)card.Key.GiftPurchaseCost.CurrencyType];
                                currency.SpendCurrency(card.Key.GiftPurchaseCost);
                            }
                            GameObject.Find("Player").SendMessage("ApplyCardLostInfo", cards);
                            gift.GiftId = GiftID;
                            gift.ItemId = itemId;
                            gift.TargetUser = user;
                            gift.TimeStamp = initialTime;

                            // The gift is saved before the GIFT item is posted, so an interruption
                            // in between leaves a saved record that OnLoadChecks can reconcile.
                            PendingGifts.Add(gift);

                            bWaitingForSave = true;
                            cardInventory.GetComponent<PlayerManager>().AutoSave();
                            dprint("Waiting for save");
                            while (bWaitingForSave)
                            {
                                yield return 0;
                            }
                            dprint("Save in progress");

                            while(UberNet.performingSaveCount > 0)
                            {
                                yield return 0;
                            }

                            if (!UberNet.saveSucceeded)
                            {
                                // Throwing here ends the coroutine before the GIFT post and before
                                // GS_Sending is removed.
                                throw new System.Exception("OutgoingGiftManager: Save failed.  OGM cannot initialize");
                            }

                            dprint("Save complete");

                            bool bSerializationSucceeded = true;
                            string outStr = string.Empty;
                            try
                            {
                                var dict = new Dictionary<string, object>();
                                dict["GiftId"] = GiftID;
                                // MiniJSON writes these counts as numbers and reads them back as
                                // long, which is what SendFacebookFriendGiftRequest relies on.
                                dict["Cards"] = gift.Cards;

                                outStr = Json.Serialize(dict);
                            }
                            catch (System.Exception e)
                            {
                                dprint("Serialization failed "+e.Message);
                                bSerializationSucceeded = false;
                            }

                            if (bSerializationSucceeded)
                            {
                                dprint("Posting final message");
                                // Removing before adding keeps exactly one handler on the node,
                                // even after repeated sends to the same user.
                                targetNode.ItemUpdateEvent -= OnItemPublished;
                                targetNode.ItemUpdateEvent += OnItemPublished;
                                // Fire-and-forget post; success is seen only through
                                // ItemUpdateEvent and OnItemPublished.
                                targetNode.PostMessage(UberNet.DisplayName, UberNet.GetUberId(), "GIFT", outStr, itemId);
                            }
                        }
                    }
                }
            }
        }

        // Reached on every path that does not throw, including the early failures above.
        StatusPanel.BroadcastMessage("RemoveStatus", PanelGiftStatus.GiftStatusTypes.GS_Sending);
    }

    void OnItemPublished(PubsubNode node, PubsubItem item, bool isNew)
    {
        dprint("OnItemPublished "+node.path+" "+item.subject);
        // Only GIFT items count as delivery; the Facebook request runs even when no pending gift
        // matched the item id.
        if (item.subject == "GIFT")
        {
            dprint("Gift published successfully");
            var gift = PendingGifts.Find(g => g.ItemId == item.ID);
            if (gift != null)
            {
                PendingGifts.Remove(gift);
                // Saves without setting bWaitingForSave, so nothing here waits for the save to
                // complete.
                GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
            }

            SendFacebookFriendGiftRequest(item);
        }
    }

    void SendFacebookFriendGiftRequest(PubsubItem item)
    {
        dprint("SendFacebookFriendGiftRequest");
        // Quietly does nothing unless a Facebook login is active.
        if (UberNet.fb == null || !UberNet.fb.IsLoggedIn)
        {
            dprint("No fb login");
            return;
        }

        var friendList = UberNet.GetFriendList();

        if (friendList != null)
        {
            // For "/Toybots/Users/abc/Gifts", splitting with empty entries removed gives Toybots,
            // Users, abc, Gifts, and index 2 is the recipient's uber id "abc".
            var uberId = item.parent.path.Split(new char[]{'/'}, System.StringSplitOptions.RemoveEmptyEntries)[2];
            dprint("Looking for "+uberId);
            var friend = friendList.Find(f => f.UberId == uberId);

            if (friend != null && friend.FacebookId != null && friend.FacebookId != string.Empty)
            {
                dprint("Friend found");
                int cardCount = 0;
                // MiniJSON returns integers as long, hence the casts; counts {"a":2,"b":3} give 5,
                // which replaces "%d" in the message.
                var dict = Json.Deserialize(item.body) as System.Collections.IDictionary;
                var cards = (System.Collections.IDictionary)dict["Cards"];
                foreach (string key in cards.Keys)
                {
                    long count = (long) cards[key];
                    cardCount += (int)count;
                }

                Dictionary<string, string> request = new Dictionary<string,string>();
                request["message"] = Localization.instance.Get("FacebookFriendGift").Replace("%d", cardCount.ToString());
                request["to"] = friend.FacebookId;
                request["data"] = "GIFT";
                request["title"] = Localization.instance.Get("FacebookFriendGiftTitle");

                dprint("opening UI");
                UberNet.fb.OpenFacebookUI("apprequests", request);
            }
        }

    }

    void SetStatusPanel(GameObject obj)
    {
        // Must be called before any send or status broadcast, since StatusPanel is used without a
        // null check.
        StatusPanel = obj;
    }

    #region SERIALIZATION

    public bool SerializeAllIn(string dataStr)
    {
        // Returns false when the "OutgoingGiftData" section cannot be opened; any exception is
        // caught, logged by dprint and turned into false.
        try
        {
            JSONSerializeIn s = new JSONSerializeIn();
            if (!s.BeginSerializeIn(dataStr, "OutgoingGiftData"))
            {
                return false;
            }
            return Serialize(s);
        }
        catch (System.Exception e)
        {
            dprint("OutgoingGiftData SerializeAllIn exception: " + e.Message);
        }

        return false;
    }

    /// <summary>
    /// Returns true with the JSON text only when EndSerializeOut succeeds; otherwise retStr stays
    /// empty.
    /// </summary>
    public bool SerializeAllOut(out string retStr)
    {
        retStr = string.Empty;
        try
        {
            JSONSerializeOut s = new JSONSerializeOut();
            if (!s.BeginSerializeOut())
            {
                return false;
            }

            Serialize(s);

            if (s.EndSerializeOut(out retStr))
            {
                bWaitingForSave = false;
                return true;
            }
        }
        catch (System.Exception e)
        {
            dprint("OutgoingGiftData SerializeAllOut exception: " + e.Message);
        }

        return false;
    }

    public bool Serialize(ISerializeContext ctx)
    {
        bool success = true;

        // Clearing the flag here is what releases the coroutines waiting on bWaitingForSave, for
        // loads as well as saves.
        bWaitingForSave = false;

        // SerializeObjectList takes the list by ref as an IList, so the list is passed through
        // this variable.
        var list = PendingGifts as IList<PendingGift>;

        // On load, the serializer asks CreatePendingGiftsSaveDel for the object at each index and
        // fills it.
        success &= ctx.SerializeObjectList<PendingGift>("PendingGiftsSaved", ref list, CreatePendingGiftsSaveDel);

        return success;
    }

    ISerializable CreatePendingGiftsSaveDel(int index)
    {
        // Pads PendingGifts with empty gifts until the index exists and reuses any entry already
        // there; on an empty list, index 2 adds three gifts and returns the third.
        while (PendingGifts.Count <= index)
        {
            PendingGifts.Add(new PendingGift());
        }
        return PendingGifts[index];
    }

    public string SerializedName
    {
        // Throws on any read; this component is meant to be saved only through SerializeAllIn and
        // SerializeAllOut.
        get { throw new System.Exception("OutgoingGiftManager serialization not intended for this type of usage!"); }
    }

    public bool SerializedDataMissingIsError
    {
        // Missing saved data is not treated as an error, so a save without gift data still loads.
        get { return false; }
    }

    public bool CanSerializeOut
    {
        // True only between a save request made by this class and the Serialize call that captures
        // it.
        get { return bWaitingForSave; }
    }

    #endregion
}
