/*
 * Runs chat, clan and gift traffic against a real XMPP server, with players created through the
 * game server's HTTP login. Each test resets the servers with Servers.Fresh, connects one or more
 * LanritroXMPP clients, then pumps frames with Servers.RunUntil until a condition holds, passing
 * the server log as the failure message. Library coroutines are driven to completion by Run. Every
 * client is tracked so Dispose can disconnect it and clear the stored login ticket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using PriteRen;
using PriteRen.JabberStanza.IQ;
using PriteRen.MUC;
using PriteRen.Pubsub;
using UnityEngine;
using Xunit;

// Chat, clans and gifts over XMPP against Prosody (stubs/prosody/run.sh; the process needs SSL_CERT_FILE=stubs/prosody/localhost.crt).
public class XmppTests : IDisposable
{
    /// <summary>
    /// Empty component that gives clients and coroutines a GameObject to live on.
    /// </summary>
    public class Host : MonoBehaviour { }

    public class Requester : MonoBehaviour
    {
        void LanritroNetLoginSucceeded() { }
    }

    /// <summary>
    /// Connect adds every client here, so Dispose, which xUnit calls after each test, disconnects
    /// it even when an assertion failed partway through.
    /// </summary>
    readonly List<LanritroXMPP> clients = new List<LanritroXMPP>();

    public void Dispose()
    {
        foreach (LanritroXMPP x in clients)
            x.Disconnect();
        PlayerPrefs.SetString("ticket" + UberNet.playerPrefTicketKeyExtra, ""); // a later test's game server would not know it
        PlayerPrefs.Save();
    }

    // A new player of the game server: its id and login ticket (the XMPP user and password).
    static string[] NewPlayer(string device)
    {
        using (var http = new HttpClient())
        {
            // The fresh GUID in "N" form (32 hex digits, no hyphens) after the device name makes
            // each call a new player rather than a returning one.
            var body = new StringContent("{\"AndroidDeviceId\":\"" + device + Guid.NewGuid().ToString("N") + "\"}", Encoding.UTF8, "application/json");
            // Blocking on .Result keeps the helper synchronous; the SessionTicket from the login
            // response is then used to look up the player's UberIdString.
            string ticket = (string)JsonNode.Parse(http.PostAsync(Servers.GameServerUrl + "/GameClient/LoginFromAndroidDevice", body).Result.Content.ReadAsStringAsync().Result)["SessionTicket"];
            string id = (string)JsonNode.Parse(http.GetStringAsync(Servers.GameServerUrl + "/GC/UserInfo?ticket=" + ticket).Result)["UberIdString"];
            // Index 0 is the id and index 1 the ticket; Connect uses them as the XMPP user and
            // password.
            return new[] { id, ticket };
        }
    }

    // A second connection as XMPPManager makes one (UberNet.StartNewXMPP), logged in as a new player.
    LanritroXMPP Connect(string name, out string id)
    {
        string[] player = NewPlayer(name);
        id = player[0];
        var xmpp = new LanritroXMPP(new GameObject(name).AddComponent<Host>());
        clients.Add(xmpp);
        xmpp.Connect(UberNet.xmppHost, 5222, player[0], player[1]);
        // Waits for the pubsub manager as well as the stream, because the clan and gift tests use
        // PubSubManager right after connecting.
        Assert.True(Servers.RunUntil(() => xmpp.IsReady && xmpp.PubSubManager.Initialized), Servers.LogText);
        return xmpp;
    }

    /// <summary>
    /// Blocks the test until the routine ends; the flag is set only by Wrap, after the nested
    /// coroutine has finished.
    /// </summary>
    static void Run(IEnumerator routine)
    {
        bool done = false;
        new GameObject("Routine").AddComponent<Host>().StartCoroutine(Wrap(routine, () => done = true));
        Assert.True(Servers.RunUntil(() => done), Servers.LogText);
    }

    static IEnumerator Wrap(IEnumerator routine, Action done)
    {
        // Yielding on the started coroutine waits through all of the inner routine's own yields
        // before done runs.
        yield return new GameObject("Inner").AddComponent<Host>().StartCoroutine(routine);
        done();
    }

    // PanelChatWindow's room name prefix (set in its Awake).
    static string RoomBase()
    {
        var window = new GameObject("Chat").AddComponent<PanelChatWindow>();
        // AddComponent has already run Awake, which sets the field; disabling afterwards keeps
        // Start and Update from running in the test.
        window.enabled = false;
        // The field is private, so it is read by reflection on the instance.
        return (string)typeof(PanelChatWindow).GetField("MUCRoomBaseName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }

    static MUC Join(LanritroXMPP xmpp, string room, string nick)
    {
        MUC muc = xmpp.MucManager.JoinRoom(room, nick);
        // Waiting on either flag lets a rejected join fail at the next assert instead of running
        // out the wait.
        Assert.True(Servers.RunUntil(() => muc.IsJoined || muc.JoinError), Servers.LogText);
        Assert.True(muc.IsJoined, Servers.LogText);
        return muc;
    }

    [Fact]
    public void LoggedInClientConnectsAndGetsItsPresence()
    {
        Servers.Fresh("xmpp-login");
        new GameObject("XMPPManager").AddComponent<XMPPManager>();
        // Logged in before: AutoLogin checks the stored ticket, then connects to chat with it.
        PlayerPrefs.SetString("ticket" + UberNet.playerPrefTicketKeyExtra, NewPlayer("xmpp-login")[1]);
        var requester = new GameObject("Requester").AddComponent<Requester>();
        requester.StartCoroutine(UberNet.AutoLogin(requester));
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.IsReady), Servers.LogText);
        // The connection's JID user name is the lower-cased uber id, so the comparison lower-cases
        // the id first.
        Assert.Equal(UberNet.GetUberId().ToLowerInvariant(), UberNet.newxmpp.jid.userName);
    }

    [Fact]
    public void ClientJoinsTheGlobalRoom()
    {
        Servers.Fresh("xmpp-room");
        string idA, idB, roomBase = RoomBase();
        LanritroXMPP a = Connect("room-a", out idA), b = Connect("room-b", out idB);
        // Range's upper bound is exclusive, so suffixes run from 0 to 999999998, which keeps room
        // names apart between runs on the same server.
        string room = roomBase + UnityEngine.Random.Range(0, 999999999);
        Join(a, room, "A");

        // B finds the room as PanelChatWindow.FindAndJoinRoom does: listed, one occupant, then joined.
        Run(b.MucManager.RefreshServerList());
        // FindRooms filters the list that RefreshServerList just fetched; exactly one match is
        // required.
        List<MUCManager.ServerRoom> rooms = b.MucManager.FindRooms(r => r.jid.userName == room);
        Assert.Single(rooms);
        Run(b.MucManager.UpdateRoomData(rooms));
        // UpdateRoomData fills in member counts, and only A has joined so far, so the count is 1.
        Assert.Equal(1, rooms[0].currentMemberCount);
        Join(b, room, "B");
    }

    [Fact]
    public void ChatLineReachesASecondClient()
    {
        Servers.Fresh("xmpp-chat");
        string idA, idB, room = RoomBase() + UnityEngine.Random.Range(0, 999999999);
        LanritroXMPP a = Connect("chat-a", out idA), b = Connect("chat-b", out idB);
        MUC roomA = Join(a, room, "A");
        MUC roomB = b.MucManager.JoinRoom(room, "B");
        var lines = new List<string>();
        // Packs nick, sender id, text and whether extra elements arrived into one string, so a
        // single Equal checks all four.
        roomB.MessageEvent += (name, nick, text, lanritroId, stamp, delayed, extra) => lines.Add(nick + "|" + lanritroId + "|" + text + "|" + (extra != null));
        Assert.True(Servers.RunUntil(() => roomB.IsJoined), Servers.LogText);
        // The condition is never true, so this pumps for the fixed 0.5 and its result is ignored.
        Servers.RunUntil(() => false, 0.5f);

        // An empty "share" element travels as extra payload; the trailing "True" in the expected
        // line shows it reached B.
        var share = new XMLElement(null) { name = "share" };
        roomA.SendChat("hello", new List<XMLElement> { share });
        Assert.True(Servers.RunUntil(() => lines.Count > 0), Servers.LogText);
        Assert.Equal("A|" + idA.ToLowerInvariant() + "|hello|True", lines[0]);
    }

    [Fact]
    public void ClientCreatesAndPublishesToItsClanNode()
    {
        Servers.Fresh("xmpp-clan");
        string idA, idB;
        LanritroXMPP a = Connect("clan-a", out idA), b = Connect("clan-b", out idB);
        var clans = new GameObject("Clans").AddComponent<ClanManager>();
        // Disabled so its Update does not run; only clanNode is needed, and it is read after
        // MyClan is set.
        clans.enabled = false;
        clans.MyClan = new UberNet.ClanData { clanId = Guid.NewGuid().ToString("N") };

        // As UberNet.CreateClan and InitialClanMessage: an open node, then the CREATE entry.
        var config = new PubsubConfig(null, clans.clanNode, new JID("none@none"));
        config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
        PubsubNode created = a.PubSubManager.CreateNode(clans.clanNode, config);
        Assert.True(Servers.RunUntil(() => created.exists), Servers.LogText);
        created.PostMessage("A", idA, "CREATE", "unused", null);
        // A count of 1 confirms the CREATE entry was stored on the new node.
        Assert.True(Servers.RunUntil(() => created.items.Count == 1), Servers.LogText);

        // As ClanManager.SubscribeToClanChat and PostMessage: a member subscribes, lists, and gets new posts.
        PubsubNode member = b.PubSubManager.GetNode(clans.clanNode);
        var seen = new List<string>();
        member.ItemUpdateEvent += (node, item, isNew) => { if (isNew) seen.Add(item.subject + ":" + item.body); };
        Run(member.SubscribeCoroutine(b.CoroutineHost));
        // Subscribing to A's open node leaves B in the UNCONFIGURED state.
        Assert.Equal(PubsubNode.NodeSubscriptionType.UNCONFIGURED, member.status);
        // The fetched CREATE item must reach the handler with isNew set, or seen would never
        // contain it.
        member.GetItemList();
        Assert.True(Servers.RunUntil(() => seen.Contains("CREATE:unused")), Servers.LogText);
        member.PostMessage("B", idB, "MESSAGE", "hi clan");
        Assert.True(Servers.RunUntil(() => seen.Contains("MESSAGE:hi clan")), Servers.LogText);
    }

    [Fact]
    public void GiftPublishedToAPlayersNodeReachesThatPlayer()
    {
        Servers.Fresh("xmpp-gift");
        string idA, idB;
        LanritroXMPP a = Connect("gift-a", out idA), b = Connect("gift-b", out idB);

        // B sets up its gift node as IncomingGiftManager.CheckGiftNodeExistence does.
        string giftNode = IncomingGiftManager.GetUserGiftNode(idB);
        PubsubNode mine = b.PubSubManager.GetNode(giftNode);
        var gifts = new List<PubsubItem>();
        mine.ItemUpdateEvent += (node, item, isNew) => { if (item.subject == "GIFT") gifts.Add(item); };
        var config = new PubsubConfig(null, giftNode, new JID("none@none"));
        // Open access and publish models let A, who does not own B's node, publish to it.
        config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
        config.ePublishModel = PubsubConfig.ENodePublishModel.OPEN;
        mine.Create(config);
        Run(mine.SubscribeCoroutine(b.CoroutineHost));
        // B must own the node and have a known subscription state before A sends.
        Assert.True(mine.isOwned && mine.status != PubsubNode.NodeSubscriptionType.UNKNOWN, Servers.LogText);

        // A sends as OutgoingGiftManager.SendGifts does: check the target node, then publish.
        PubsubNode target = a.PubSubManager.GetNode(giftNode);
        var context = new LanritroXMPP.SendRequestCoroutineContext();
        Run(target.GetItemListCoroutine(a.CoroutineHost, context));
        // A publishes only after its item-list request on B's node succeeds and shows the node
        // exists.
        Assert.True(target.exists && IQ.IsSuccess(context.response), Servers.LogText);
        target.PostMessage("A", idA, "GIFT", "{\"GiftId\":\"g1\"}");
        Assert.True(Servers.RunUntil(() => gifts.Count > 0), Servers.LogText);
        Assert.Equal("{\"GiftId\":\"g1\"}", gifts[0].body);
        // fromUberId matches the id unchanged, unlike the lower-cased lanritroId in the chat test.
        Assert.Equal(idA, gifts[0].fromUberId);
    }
}
