/*
 * Drives the booted game scene through friends, gifts and trades end to end against the live game
 * server and chat server. Each test boots this device's player, often as leader of a fresh public
 * clan through ClanLeader, and creates other players over the server's HTTP endpoints with Call.
 * Connect puts those players on chat so their pubsub nodes can post or watch items. UI steps go
 * through Click and the Scenes helpers, and every wait goes through Servers.RunUntil with the
 * shared log as its failure message. Pubsub coroutines are awaited with Done, and every chat
 * connection opened is kept in others so Dispose closes it after the test.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using PriteRen;
using PriteRen.JabberStanza.IQ;
using PriteRen.Pubsub;
using UnityEngine;
using Xunit;

// Friends, gifts and trades, from the start's scene.
public class FriendsJobTests : IDisposable
{
    /// <summary>
    /// Root of the dynamic panel hierarchy, e.g. Panels + "ButtonFriends" gives
    /// "PANEL_DYNAMIC/ButtonFriends".
    /// </summary>
    const string Panels = "PANEL_DYNAMIC/";

    /// <summary>
    /// Empty behaviour that lets a bare GameObject host coroutines and the chat client.
    /// </summary>
    public class Host : MonoBehaviour { }

    /// <summary>
    /// xUnit makes a new instance per test, so this list holds only the current test's connections.
    /// </summary>
    readonly List<LanritroXMPP> others = new List<LanritroXMPP>();

    public void Dispose()
    {
        foreach (LanritroXMPP x in others)
            x.Disconnect();
    }

    // Another device's player on the game server: its id, login ticket and (unique) display name.
    static string[] OtherPlayer(string name)
    {
        // Six hex characters of a fresh Guid make the name unique per run, e.g. "Friend B 3fa2c1";
        // tests compare UI labels against this full name, element 2 of the result.
        name += " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        // A random device id logs in as a brand-new account. The returned array is ordered id,
        // ticket, name, and Connect and RequestJoin rely on indices 0 and 1.
        string ticket = (string)Call("/GameClient/LoginFromAndroidDevice", null, "{\"AndroidDeviceId\":\"" + Guid.NewGuid().ToString("N") + "\"}")["SessionTicket"];
        Call("/GameClient/UpdateUserTitleDisplayName", ticket, "{\"DisplayName\":\"" + name + "\"}");
        return new[] { (string)Call("/GC/UserInfo", ticket, null)["UberIdString"], ticket, name };
    }

    /// <summary>
    /// Blocks on each task's Result, so tests stay synchronous. An empty response body yields null,
    /// and callers that index the result would then throw.
    /// </summary>
    static JsonNode Call(string path, string ticket, string body)
    {
        using (var http = new HttpClient())
        {
            // The separator depends on whether the path already has a query, e.g.
            // "/GameClient/RegisterGameCenter?GameCenterId=gc-x" gets "&ticket=", while
            // "/GC/UserInfo" gets "?ticket=".
            string url = Servers.GameServerUrl + path + (ticket != null ? (path.Contains("?") ? "&" : "?") + "ticket=" + ticket : "");
            // A null body means GET; any other body, including the empty string Befriend passes,
            // means a JSON POST.
            HttpResponseMessage r = body == null ? http.GetAsync(url).Result : http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            string text = r.Content.ReadAsStringAsync().Result;
            // The status code is not checked, so an error reply that parses as JSON is returned
            // like a success.
            return text.Length > 0 ? JsonNode.Parse(text) : null;
        }
    }

    // That player's device on chat, connected as its XMPPManager does (UberNet.StartNewXMPP).
    LanritroXMPP Connect(string[] player)
    {
        // Each connection gets its own host object for the client's coroutines.
        var xmpp = new LanritroXMPP(new GameObject("Other").AddComponent<Host>());
        // Added before connecting, so Dispose still disconnects it if the readiness assertion
        // below fails.
        others.Add(xmpp);
        xmpp.Connect(UberNet.xmppHost, 5222, player[0], player[1]);
        // Callers use PubSubManager right away, so both the session and the pubsub manager must
        // report ready first.
        Assert.True(Servers.RunUntil(() => xmpp.IsReady && xmpp.PubSubManager.Initialized), Servers.LogText);
        return xmpp;
    }

    // An open node of that player's, made and subscribed as its gift and trade managers do.
    static PubsubNode OwnNode(LanritroXMPP xmpp, string path)
    {
        PubsubNode node = xmpp.PubSubManager.GetNode(path);
        var config = new PubsubConfig(null, path, new JID("none@none"));
        // Open access and publish models let this device's player post to another player's node.
        config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
        config.ePublishModel = PubsubConfig.ENodePublishModel.OPEN;
        node.Create(config);
        // The subscription makes ItemUpdateEvent fire for items anyone posts, which the gift and
        // trade tests record.
        Assert.True(Done(node.SubscribeCoroutine(xmpp.CoroutineHost)), Servers.LogText);
        return node;
    }

    static PlayerManager Boot(string prefix)
    {
        Servers.Fresh(prefix);
        Servers.NewProcess();
        // Boot and ClanLeader both reset in the same order: fresh data, new process, empty stored
        // live ticket.
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    // A named player in a clan (gift and trade nodes are set up only then), booted on this device.
    static PlayerManager BootInClan(string prefix, params string[][] members)
    {
        // ClanLeader's ticket is not needed here; the boot loads a player whose clan already
        // exists on the server.
        ClanLeader(prefix, members);
        return Servers.Boot();
    }

    // This device's player, named and leading a public clan that the members join; its login ticket.
    static string ClanLeader(string prefix, params string[][] members)
    {
        Servers.Fresh(prefix);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        // Uses the device id from UNITY_DEVICE_ID instead of a random one, so the account named
        // and given a clan here is this device's player.
        string ticket = (string)Call("/GameClient/LoginFromAndroidDevice", null, "{\"AndroidDeviceId\":\"" + Environment.GetEnvironmentVariable("UNITY_DEVICE_ID") + "\"}")["SessionTicket"];
        Call("/GameClient/UpdateUserTitleDisplayName", ticket, "{\"DisplayName\":\"" + prefix + Guid.NewGuid().ToString("N").Substring(0, 6) + "\"}");
        // The clan name takes eight hex characters and the display name six, keeping both unique
        // per run.
        string clan = (string)Call("/Clan/Create", ticket, "{\"ClanName\":\"" + prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + "\",\"InviteMode\":\"Public\"}")["ClanId"];
        foreach (string[] m in members)
            Call("/Clan/RequestJoin", m[1], "{\"ClanId\":\"" + clan + "\"}");
        return ticket;
    }

    static void Click(string path)
    {
        // A missing path fails here with a clear assertion instead of inside the scene runner.
        Assert.NotNull(GameObject.Find(path));
        Scenes.Run("click " + path);
    }

    /// <summary>
    /// Returns false if RunUntil times out before Wrap sets the flag.
    /// </summary>
    static bool Done(System.Collections.IEnumerator routine)
    {
        bool done = false;
        new GameObject("Routine").AddComponent<Host>().StartCoroutine(Wrap(routine, () => done = true));
        return Servers.RunUntil(() => done);
    }

    static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, Action done)
    {
        // Yielding a started Coroutine waits for it to finish. Each Done call leaves two host
        // objects behind.
        yield return new GameObject("Inner").AddComponent<Host>().StartCoroutine(routine);
        done();
    }

    static CardInfo Card(string name)
    {
        // Inventory counts are compared through these CardInfo objects, and one test edits a gift
        // cost on one and restores it.
        return CardLibrary.StringToCardChecked(name);
    }

    // A's friend B: both have Game Center ids; A's Game Center friends name B's (as OnLoadFriends reports them).
    static string[] Befriend(string name)
    {
        string[] b = OtherPlayer(name);
        // Registers B under "gc-" plus B's id through an empty-body POST. The next line reports
        // that same id as this player's friend, so the two ids match.
        Call("/GameClient/RegisterGameCenter?GameCenterId=gc-" + b[0], b[1], "");
        Assert.True(Done(UberNet.UpdateGameCenterFriends(new[] { "gc-" + b[0] })), Servers.LogText);
        return b;
    }

    [Fact]
    public void FriendsButtonListsTheServersFriends()
    {
        Boot("friends");
        string[] b = Befriend("Friend B");
        Click(Panels + "ButtonFriends");
        GameObject grid = GameObject.Find("Player").GetComponent<UIPanelReferences>().FriendsPanel.FriendGrid.gameObject;
        // The new player's only friend is B, so exactly one row is expected.
        Assert.True(Servers.RunUntil(() => grid.transform.childCount == 1), Servers.LogText);
        FriendElement row = grid.GetComponentInChildren<FriendElement>();
        Assert.Equal(b[2], row.nameLabel.text);
        // Both the observe button and the network indicator show for a server friend; the other
        // indicator stays hidden.
        Assert.True(row.ObserveButton.activeSelf && row.UberNetIndicator.activeSelf);
        Assert.False(row.FacebookIndicator.activeSelf);
        // Closed and opened again, its search still filters the list.
        Click(Panels + "FriendsPanel/ButtonDone");
        Click(Panels + "ButtonFriends");
        Assert.True(Servers.RunUntil(() => grid.transform.childCount == 1), Servers.LogText);
        // No friend's name contains "nobody", so the filtered grid must empty.
        Scenes.Run("type " + Panels + "FriendsPanel/Search nobody");
        Assert.True(Servers.RunUntil(() => grid.transform.childCount == 0), Servers.LogText);
    }

    [Fact]
    public void FacebookInviteEndsAtTheLoginPanelWhenNotSignedIn()
    {
        Boot("friends-fb");
        UIPanelReferences refs = GameObject.Find("Player").GetComponent<UIPanelReferences>();
        Click(Panels + "ButtonFriends");
        // Waits for loading to end, so the invite button acts on a loaded panel.
        Assert.True(Servers.RunUntil(() => !refs.FriendsPanel.LoadingIndicator.activeSelf), Servers.LogText);
        Click(Panels + "FriendsPanel/ButtonInviteFacebook");
        // With no sign-in, the invite closes the friends panel and the login panel opens.
        Assert.False(refs.FriendsPanel.gameObject.activeSelf, Servers.LogText);
        Assert.True(refs.LoginPanel.activeSelf);
    }

    // The card inventory (the catalogue), opened from the booster shop's inventory button (CardInventory.DisplayCardInventoryUI).
    static PanelCardCatalog OpenCatalog()
    {
        Click(Panels + "ButtonShop");
        // A short frame lets the shop open before its inventory button is looked up.
        Engine.Frame(0.05f);
        Click(Panels + "BuyBoosterUI/ButtonInventory");
        Engine.Frame(0.05f);
        return GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelCardInventoryUI.GetComponent<PanelCardCatalog>();
    }

    // The catalogue's slot showing a card (its image is named after the card).
    static CatalogCardSlot Slot(PanelCardCatalog catalog, string card)
    {
        // Returns null when no slot shows the card, and the caller's .gameObject then throws.
        return Array.Find(catalog.GetComponentsInChildren<CatalogCardSlot>(), s => s.CardImage.spriteName == card);
    }

    // From the catalogue: the gun's slot, Gift, then the clan mate's row.
    static void GiftFromCatalog()
    {
        OutgoingGiftManager outgoing = GameObject.Find("GiftManager").GetComponent<OutgoingGiftManager>();
        // The outgoing gift node must be ready before the flow can reach a recipient.
        Assert.True(Servers.RunUntil(() => outgoing.GiftNodeReady), Servers.LogText);
        Assert.True(Scenes.Tap(Slot(OpenCatalog(), "CardStructGun1").gameObject));
        Click(Panels + "PanelCardCatalog/ButtonGift");
        // The first recipient row is the single clan mate.
        Click(Panels + "GiveGiftPanel/List/Grid/GiftRecipient(Clone)/ButtonGift");
    }

    [Fact]
    public void CatalogGiftReachesTheClanMatesNodeAfterItsPendingEntry()
    {
        string[] b = OtherPlayer("Mate B");
        PlayerManager pm = BootInClan("gift-out", b);
        GameCurrencyComponent caps = pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS);
        int before = caps.Amount;
        // B's own gift node, opened and subscribed by B, so A's posts reach seen.
        PubsubNode node = OwnNode(Connect(b), IncomingGiftManager.GetUserGiftNode(b[0]));
        var seen = new List<string>();
        // Each entry is "subject:fromUberId:body".
        node.ItemUpdateEvent += (n, item, isNew) => seen.Add(item.subject + ":" + item.fromUberId + ":" + item.body);
        GiftFromCatalog();
        Assert.True(Servers.RunUntil(() => seen.Exists(x => x.StartsWith("GIFT:" + UberNet.GetUberId()) && x.Contains("\"CardStructGun1\":1"))), Servers.LogText);
        // The first item B saw is the pending entry, proving it was posted before the gift itself.
        Assert.StartsWith("PENDING:", seen[0]);
        // Ten caps are charged, the same cost GiftIsRefused restores.
        Assert.Equal(before - 10, caps.Amount);
    }

    [Fact]
    public void GiftIsRefusedWithoutTheCapsOrTheMatesGiftNode()
    {
        // This member never connects to chat, so its gift node is never made.
        BootInClan("gift-refused", OtherPlayer("Nobody"));
        UIPanelReferences refs = GameObject.Find("Player").GetComponent<UIPanelReferences>();
        CardInfo gun = Card("CardStructGun1");
        // A cost no new player can pay. The finally block restores 10 even if a tap fails, because
        // later steps in this test use the same card.
        gun.GiftPurchaseCost.DeltaAmount = 1000000;
        try
        {
            Assert.True(Scenes.Tap(Slot(OpenCatalog(), "CardStructGun1").gameObject));
            Click(Panels + "PanelCardCatalog/ButtonGift");
        }
        finally { gun.GiftPurchaseCost.DeltaAmount = 10; }
        // Unaffordable, so the buy-credits panel opens instead of the recipient list.
        Assert.True(refs.PanelBuyCredits.activeSelf);
        Assert.False(refs.GiveGiftPanel.gameObject.activeSelf);
        // At the normal cost the flow reaches the recipient, but the mate has no node, so a
        // confirm dialog appears.
        GiftFromCatalog();
        Assert.True(Servers.RunUntil(() => refs.ConfirmDialog.activeSelf), Servers.LogText);
    }

    [Fact]
    public void ReceivedGiftBecomesABoxThatOpensTheGiftPanel()
    {
        BootInClan("gift-in");
        IncomingGiftManager incoming = GameObject.Find("GiftManager").GetComponent<IncomingGiftManager>();
        Assert.True(Servers.RunUntil(() => incoming.GiftNodeReady), Servers.LogText);
        // A later login in the session sets the manager up again, as PlayerManager does at each login.
        GameObject.Find("GiftManager").BroadcastMessage("OnLoginAndLoad");
        Assert.True(Servers.RunUntil(() => incoming.GiftNodeReady), Servers.LogText);
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1"));
        string[] b = OtherPlayer("Giver B");
        // B only posts to A's node, so it does not subscribe.
        PubsubNode target = Connect(b).PubSubManager.GetNode(IncomingGiftManager.GetUserGiftNode(UberNet.GetUberId()));
        // Item id "g1" plus B's id, with one gun in the body.
        target.PostMessage(b[2], b[0], "GIFT", "{\"GiftId\":\"g1\",\"Cards\":{\"CardStructGun1\":1}}", "g1" + b[0]);

        // Allows a longer wait of 40, since the box appears only after the gift item arrives and
        // is processed.
        Assert.True(Servers.RunUntil(() => GameObject.Find("GiftBoxManager/GiftBox(Clone)") != null, 40f), Servers.LogText);
        Assert.Equal(guns + 1, CardInventory.instance.GetCardCount(Card("CardStructGun1")));
        // The gift's item is retracted from the node once.
        lock (Servers.Log) Assert.Single(Servers.Log.FindAll(l => l.Contains("SendRequest") && l.Contains("<retract")));
        Click("GiftBoxManager/GiftBox(Clone)");
        PanelReceiveGift panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().ReceiveGiftPanel;
        Assert.True(Servers.RunUntil(() => panel.gameObject.activeSelf), Servers.LogText);
        // The panel text ends with the giver's display name.
        Assert.EndsWith(b[2], panel.MainTextContent.text);
    }

    // B's trade t1 on its own node: a gun offered for a house; A owns a house.
    PubsubNode OfferTrade(string[] b, List<string> posts)
    {
        // B's own trade node, with item id "t1" plus B's id.
        PubsubNode node = OwnNode(Connect(b), TradePublishManager.GetUserTradeNode(b[0]));
        node.ItemUpdateEvent += (n, item, isNew) => posts.Add(item.subject + ":" + item.body);
        node.PostMessage(b[2], b[0], "TRADE", "{\"TradeId\":\"t1\",\"Offered\":{\"CardStructGun1\":1},\"Desired\":{\"CardStructHouseTech1\":1}}", "t1" + b[0]);
        // Waits until B itself sees the trade, so A's later browse can find it.
        Assert.True(Servers.RunUntil(() => posts.Exists(p => p.StartsWith("TRADE:"))), Servers.LogText);
        // Gives A the house the trade asks for, so Accept can be enabled.
        CardInventory.instance.GiveCard(Card("CardStructHouseTech1"));
        return node;
    }

    // From the friends list: B's row, its trade button, then Accept on B's trade.
    static void AcceptFromFriends(string[] b)
    {
        Click(Panels + "ButtonFriends");
        Assert.True(Servers.RunUntil(() => GameObject.Find(Panels + "FriendsPanel/Grid/FriendElement(Clone)") != null), Servers.LogText);
        Click(Panels + "FriendsPanel/Grid/FriendElement(Clone)/ButtonTrade");
        PanelBrowseTrade panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().TradeBrowsePanel;
        // Accept enables only once B's trade has loaded into the panel.
        Assert.True(Servers.RunUntil(() => panel.AcceptButton.isEnabled), Servers.LogText);
        Assert.Equal(b[2], panel.FromLabel.text);
        Click(Panels + "TradeBrowsePanel/ButtonAccept");
    }

    [Fact]
    public void AcceptingAFriendsTradeSwapsTheCards()
    {
        BootInClan("trade-accept");
        string[] b = Befriend("Trader B");
        var posts = new List<string>();
        OfferTrade(b, posts);
        // Counts are taken after OfferTrade's extra house.
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1")), houses = CardInventory.instance.GetCardCount(Card("CardStructHouseTech1"));
        AcceptFromFriends(b);
        Assert.True(Servers.RunUntil(() => CardInventory.instance.GetCardCount(Card("CardStructGun1")) == guns + 1), Servers.LogText);
        Assert.Equal(houses - 1, CardInventory.instance.GetCardCount(Card("CardStructHouseTech1")));
        // B's node receives a completion whose body is the trade id.
        Assert.True(Servers.RunUntil(() => posts.Contains("COMPLETED:t1")), Servers.LogText);
    }

    [Fact]
    public void TradeGoneBeforeTheAcceptGivesTheCardsBack()
    {
        // Booted without a clan; the friendship alone lets the trade be browsed.
        Boot("trade-gone");
        string[] b = Befriend("Trader C");
        var posts = new List<string>();
        PubsubNode node = OfferTrade(b, posts);
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1")), houses = CardInventory.instance.GetCardCount(Card("CardStructHouseTech1"));
        TradeBrowsingManager browsing = GameObject.Find("TradeManager").GetComponent<TradeBrowsingManager>();
        AcceptFromFriends(b);
        // The item is deleted right after Accept, so the trade is gone while the accept is
        // handled.
        node.DeleteItem("t1" + b[0]);
        Assert.True(Servers.RunUntil(() => !browsing.HasTrade(b[0])), Servers.LogText);
        // Both counts are back to where they were before the accept, and no completion was posted.
        Assert.Equal(houses, CardInventory.instance.GetCardCount(Card("CardStructHouseTech1")));
        Assert.Equal(guns, CardInventory.instance.GetCardCount(Card("CardStructGun1")));
        Assert.DoesNotContain("COMPLETED:t1", posts);
    }

    // From the command center's trade button: the one gun owned offered (at most once) for a house, then Publish.
    static PanelTradePublish Publish()
    {
        Scenes.Pie("CommandCenter(Clone)", "PieTrade(Clone)");
        PanelTradePublish panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().TradePublishPanel;
        Assert.True(Servers.RunUntil(() => panel.OfferButton.isEnabled), Servers.LogText);
        // Played twice, but only one gun is owned, so the count of 1 confirms the second play is
        // refused.
        Scenes.PlayFromHand("CardStructGun1", panel.OfferList.gameObject);
        Scenes.PlayFromHand("CardStructGun1", panel.OfferList.gameObject);
        Assert.Equal(1, panel.OfferList.NumCard(Card("CardStructGun1")));
        // An offer with nothing requested cannot be sent.
        Assert.False(panel.SendButton.isEnabled);
        Click(Panels + "TradePublishPanel/ButtonRequest");
        Scenes.PlayFromHand("CardStructHouseTech1", panel.RequestList.gameObject);
        Assert.True(panel.SendButton.isEnabled);
        Click(Panels + "TradePublishPanel/ButtonSend");
        return panel;
    }

    [Fact]
    public void PublishedTradeCompletedByAnotherPlayerGrantsTheDesiredCards()
    {
        BootInClan("trade-publish");
        TradePublishManager trades = GameObject.Find("TradeManager").GetComponent<TradePublishManager>();
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1")), houses = CardInventory.instance.GetCardCount(Card("CardStructHouseTech1"));
        Publish();
        // The log must not show that message after the publish flow.
        Assert.DoesNotContain("CheckParent has no receiver", Servers.LogText);
        Assert.Equal(1, trades.NumOfferedTrades);
        // The offered gun leaves the inventory as soon as the trade is published.
        Assert.Equal(guns - 1, CardInventory.instance.GetCardCount(Card("CardStructGun1")));
        // The last gun, offered, leaves the hand's list; the cards left keep their faces' parts.
        Engine.Frame(0.05f);
        Assert.True(GameObject.Find("PanelCardHandUI/CardList").GetComponent<FastDragList>().GetItems().TrueForAll(c => c.GetComponentInChildren<CardUIPartsReference>() != null), Servers.LogText);

        // B sees it on A's node, then posts the completion as TradeBrowsingManager.PostCompletion does.
        string[] b = OtherPlayer("Taker B");
        LanritroXMPP other = Connect(b);
        PubsubNode node = other.PubSubManager.GetNode(TradePublishManager.GetUserTradeNode(UberNet.GetUberId()));
        var seen = new List<string>();
        node.ItemUpdateEvent += (n, item, isNew) => seen.Add(item.subject + ":" + item.body);
        // The trade was posted before B subscribed, so GetItemList fetches the items already on
        // the node.
        Assert.True(Done(node.SubscribeCoroutine(other.CoroutineHost)), Servers.LogText);
        node.GetItemList();
        Assert.True(Servers.RunUntil(() => seen.Exists(x => x.StartsWith("TRADE:"))), Servers.LogText);
        Assert.Contains("\"Desired\":{\"CardStructHouseTech1\":1}", seen.Find(x => x.StartsWith("TRADE:")));
        // The completion body is A's trade id, with B's own item id.
        node.PostMessage(b[2], b[0], "COMPLETED", trades.GetTrade(0).TradeId, "done" + b[0]);

        // A gains the desired house, and the completed trade is dropped from its offered list.
        Assert.True(Servers.RunUntil(() => CardInventory.instance.GetCardCount(Card("CardStructHouseTech1")) == houses + 1), Servers.LogText);
        Assert.Equal(0, trades.NumOfferedTrades);
    }

    [Fact]
    public void CancelledTradeReturnsTheOfferedCards()
    {
        BootInClan("trade-cancel");
        TradePublishManager trades = GameObject.Find("TradeManager").GetComponent<TradePublishManager>();
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1"));
        PanelTradePublish panel = Publish();
        // Cancel (the same button, now on the published trade) takes once the trade is back from the node.
        Assert.True(Servers.RunUntil(() => { Scenes.Run("click " + Panels + "TradePublishPanel/ButtonSend"); return !panel.SendButton.isEnabled; }), Servers.LogText);
        Assert.True(Servers.RunUntil(() => trades.NumOfferedTrades == 0), Servers.LogText);
        // Cancelling returns the gun held by the trade.
        Assert.Equal(guns, CardInventory.instance.GetCardCount(Card("CardStructGun1")));
    }

    // A clan leader's save holding published trades (each a gun for a house, with these ids) whose items are not on
    // the player's trade node, booted.
    static void BootWithSavedTrades(string device, params string[] ids)
    {
        string ticket = ClanLeader(device);
        // Each id becomes one trade object, e.g. ids "t1","t2" give two objects joined by ", ".
        string trades = string.Join(", ", Array.ConvertAll(ids, id => "{ \"TradeId\": \"" + id + "\", \"DesiredCards\": { \"CardStructHouseTech1\": 1 }, \"OfferedCards\": { \"CardStructGun1\": 1 } }"));
        // Swaps the empty list in the starting save for these trades. If that exact text is
        // missing, Replace changes nothing and the save holds no trades.
        Call("/GameClient/UserCustomData", ticket, Prefabs.StartingBase.Replace("\"PublishedTradeData\": []", "\"PublishedTradeData\": [ " + trades + " ]"));
        Servers.Boot();
    }

    [Fact]
    public void SavedTradeMissingFromTheNodeIsCancelledBeforeItsRepublish()
    {
        BootWithSavedTrades("trade-republish", "t9");
        TradePublishManager trades = GameObject.Find("TradeManager").GetComponent<TradePublishManager>();
        int guns = CardInventory.instance.GetCardCount(Card("CardStructGun1"));
        Scenes.Pie("CommandCenter(Clone)", "PieTrade(Clone)");
        PanelTradePublish panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().TradePublishPanel;
        // Send turns enabled once the saved trade has loaded into the panel.
        Assert.True(Servers.RunUntil(() => panel.SendButton.isEnabled), Servers.LogText);
        Assert.Equal("t9", trades.GetTrade(0).TradeId);
        // The saved trade has no node item, so Send cancels it instead of publishing.
        Click(Panels + "TradePublishPanel/ButtonSend");
        Assert.Equal(0, trades.NumOfferedTrades);
        // Plus one because the saved trade's gun was held outside the inventory until the cancel.
        Assert.Equal(guns + 1, CardInventory.instance.GetCardCount(Card("CardStructGun1")));
    }

    // Three published trades fill the slots: Next stops at the third, and no fourth can be composed.
    [Fact]
    public void ThreePublishedTradesLeaveNoSlotForAFourth()
    {
        BootWithSavedTrades("trade-cap", "t1", "t2", "t3");
        Scenes.Pie("CommandCenter(Clone)", "PieTrade(Clone)");
        PanelTradePublish panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().TradePublishPanel;
        Assert.True(Servers.RunUntil(() => panel.SendButton.isEnabled), Servers.LogText);
        // Two Next clicks move from the first published trade to the third.
        Click(Panels + "TradePublishPanel/ButtonNext");
        Click(Panels + "TradePublishPanel/ButtonNext");
        Assert.False(panel.NextButton.isEnabled);
        // With Next disabled, this click must leave the panel on the third trade.
        Click(Panels + "TradePublishPanel/ButtonNext");
        // The label still reads CANCEL, so the panel still shows a published trade rather than a
        // new one to compose.
        Assert.Equal("CANCEL", panel.SendButton.GetComponentInChildren<UILabel>().text);
    }

    // The next start finds the nodes the first one made among the player's own (owner affiliations).
    [Fact]
    public void GiftAndTradeNodesAreFoundAgainAtTheNextStart()
    {
        BootInClan("nodes-again");
        Assert.True(Servers.RunUntil(() => GameObject.Find("TradeManager").GetComponent<TradePublishManager>().TradeNodeReady), Servers.LogText);
        // Without Servers.Fresh, the reset and new process boot the same server account again.
        Engine.Reset();
        Servers.NewProcess();
        Servers.Boot();
        Assert.True(Servers.RunUntil(() => GameObject.Find("TradeManager").GetComponent<TradePublishManager>().TradeNodeReady
            && GameObject.Find("GiftManager").GetComponent<IncomingGiftManager>().GiftNodeReady), Servers.LogText);
    }

    [Fact]
    public void GiftAndTradeNodesWaitForAClan()
    {
        Boot("no-clan");
        GameObject gifts = GameObject.Find("GiftManager");
        // Without a clan, both gift managers report that they are not set up.
        Assert.True(Servers.RunUntil(() => gifts.GetComponent<IncomingGiftManager>().GiftNotSetup && gifts.GetComponent<OutgoingGiftManager>().GiftNotSetup), Servers.LogText);
        TradePublishManager trades = GameObject.Find("TradeManager").GetComponent<TradePublishManager>();
        Assert.True(Servers.RunUntil(() => trades.TradeNotSetup), Servers.LogText);
        // The trade node must also not be ready while setup waits for a clan.
        Assert.False(trades.TradeNodeReady);
    }
}
