/*
 * Drives the booted game scene through clicks, typed text and sent UI messages, and checks clan
 * and chat behaviour against live game and chat servers. Helpers build second players over HTTP
 * (device login, id lookup, display name) and can connect each one to chat. They can also
 * subscribe a player to a clan's pubsub node so that its new items collect in that player's Seen
 * list, and they poll server state through the game server's clan endpoints. Every wait goes
 * through Servers.RunUntil, whose result is asserted with Servers.LogText as the failure message.
 * Chat clients made here are kept in clients and disconnected in Dispose, which xUnit calls after
 * each test on its own instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;
using PriteRen.MUC;
using PriteRen.Pubsub;
using UnityEngine;
using Xunit;

// Clans and chat from the start's scene: the player's clicks and typing, other players through the servers.
public class ClansJobTests : IDisposable
{
    /// <summary>
    /// Empty component that gives a GameObject somewhere to run coroutines, and that LanritroXMPP
    /// is handed as its host.
    /// </summary>
    public class Host : MonoBehaviour { }

    // Another player: an account on the game server, and a chat connection as the game makes one.
    class Other
    {
        /// <summary>
        /// Id comes from UserInfo's UberIdString and Ticket from the device login's SessionTicket.
        /// Name is the requested base name plus six hex characters of a new Guid.
        /// </summary>
        public string Id, Ticket, Name;
        /// <summary>
        /// Null when NewOther was called with chat false. Node, Join and Say use it, so such
        /// players can only act through HTTP calls.
        /// </summary>
        public LanritroXMPP Xmpp;
        /// <summary>
        /// Holds invite messages as "invite:&lt;content&gt;" and new clan-node items as
        /// "SUBJECT:body". Tests only poll it with Contains, so order and repeats do not matter.
        /// </summary>
        public readonly List<string> Seen = new List<string>();
    }

    /// <summary>
    /// Every chat connection NewOther opens, so that Dispose can close them.
    /// </summary>
    readonly List<LanritroXMPP> clients = new List<LanritroXMPP>();
    /// <summary>
    /// One client shared by all tests, since HttpClient is meant to be reused rather than made per
    /// request.
    /// </summary>
    static readonly HttpClient http = new HttpClient();

    /// <summary>
    /// Disconnects only the other players' clients. The game's own UberNet.newxmpp is never added
    /// to the list.
    /// </summary>
    public void Dispose()
    {
        foreach (LanritroXMPP x in clients)
            x.Disconnect();
    }

    /// <summary>
    /// Sends a blocking request to the game server: GET when body is null, otherwise POST with a
    /// JSON body, and the ticket in the x-authorization header. Returns parsed JSON only on a
    /// success status and null otherwise. Tests use the null to prove a clan is gone, while helpers
    /// that index the result end the test with an exception.
    /// </summary>
    static JsonNode Call(string path, string ticket, string body = null)
    {
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Servers.GameServerUrl + path);
        request.Headers.Add("x-authorization", ticket);
        if (body != null)
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        // .Result blocks the test thread until the response arrives, limited only by HttpClient's
        // default timeout.
        HttpResponseMessage response = http.SendAsync(request).Result;
        return response.IsSuccessStatusCode ? JsonNode.Parse(response.Content.ReadAsStringAsync().Result) : null;
    }

    // Newest first in the server's name order (its find lists 50), so a run's clans are always listed.
    static string ClanName()
    {
        // Ticks grow over time, so long.MaxValue minus them shrinks. With ticks near 6.4e17 the
        // difference is about 8.58e18, a 19-digit number, and each later call yields a smaller
        // number of the same length, so later names compare earlier as text.
        return "0" + (long.MaxValue - DateTime.UtcNow.Ticks);
    }

    /// <summary>
    /// Read on each use, so it gives whatever ticket the game stored after Boot cleared it.
    /// </summary>
    static string MyTicket { get { return PlayerPrefs.GetString("ticket_live"); } }

    /// <summary>
    /// Logs in with the unique name as device id, reads the uber id, then sets the display name to
    /// the same name. With chat, it also connects a LanritroXMPP client, waits for readiness and
    /// pubsub initialization, and records clan-invite elements in Seen.
    /// </summary>
    Other NewOther(string name, bool chat = true)
    {
        var o = new Other { Name = name + Guid.NewGuid().ToString("N").Substring(0, 6) };
        // The Guid suffix means each call logs in with a device id not used before.
        o.Ticket = (string)Call("/GameClient/LoginFromAndroidDevice", null, "{\"AndroidDeviceId\":\"" + o.Name + "\"}")["SessionTicket"];
        o.Id = (string)Call("/GC/UserInfo?ticket=" + o.Ticket, o.Ticket)["UberIdString"];
        Call("/GameClient/UpdateUserTitleDisplayName", o.Ticket, "{\"DisplayName\":\"" + o.Name + "\"}");
        if (chat)
        {
            o.Xmpp = new LanritroXMPP(new GameObject(o.Name).AddComponent<Host>());
            // Added to clients before connecting, so Dispose disconnects it even if the readiness
            // assertion below fails.
            clients.Add(o.Xmpp);
            o.Xmpp.Connect(UberNet.xmppHost, 5222, o.Id, o.Ticket);
            Assert.True(Servers.RunUntil(() => o.Xmpp.IsReady && o.Xmpp.PubSubManager.Initialized), Servers.LogText);
            o.Xmpp.BindNamespace("http://jabber.studio.example/protocol/clan#invite", e => o.Seen.Add("invite:" + e.contentStr));
        }
        return o;
    }

    // The other player's clan node, subscribed as ClanManager does; new items land in Seen as "SUBJECT:body".
    static PubsubNode Node(Other o, string clanId, bool create = false)
    {
        string path = "/Toybots/Clans/" + clanId;
        PubsubNode node = o.Xmpp.PubSubManager.GetNode(path);
        // Items reported with isNew false are left out of Seen.
        node.ItemUpdateEvent += (n, item, isNew) => { if (isNew) o.Seen.Add(item.subject + ":" + item.body); };
        if (create)
        {
            var config = new PubsubConfig(null, path, new JID("none@none"));
            config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
            node.Create(config);
            Assert.True(Servers.RunUntil(() => node.exists), Servers.LogText);
        }
        // Runs the subscription coroutine to its end on a temporary host before the node is
        // returned.
        Run(node.SubscribeCoroutine(o.Xmpp.CoroutineHost));
        return node;
    }

    // The other player joins a public clan (as RequestJoinClan) and announces it on the node.
    static void Join(Other o, string clanId)
    {
        // Asserted non-null, so a refused join fails here rather than later as a missing JOIN
        // item.
        Assert.NotNull(Call("/Clan/RequestJoin", o.Ticket, "{\"ClanId\":\"" + clanId + "\"}"));
        Node(o, clanId).PostMessage(o.Name, o.Id, "JOIN", "unused");
    }

    /// <summary>
    /// Creates a clan owned by the given player over HTTP and returns its id. mode goes in as
    /// InviteMode and is Public unless a test asks for RequireInvitation. No node is made here, so
    /// tests call Node with create where the game needs one.
    /// </summary>
    static string Clan(Other o, string name, string mode = "Public")
    {
        return (string)Call("/Clan/Create", o.Ticket, "{\"ClanName\":\"" + name + "\",\"InviteMode\":\"" + mode + "\"}")["ClanId"];
    }

    /// <summary>
    /// Runs a coroutine to its end from plain test code. It starts a wrapper on a new GameObject,
    /// then waits through RunUntil for the wrapper's callback. Each call leaves a Routine object
    /// behind.
    /// </summary>
    static void Run(IEnumerator routine)
    {
        bool done = false;
        var host = new GameObject("Routine").AddComponent<Host>();
        host.StartCoroutine(Then(host, routine, () => done = true));
        Assert.True(Servers.RunUntil(() => done), Servers.LogText);
    }

    static IEnumerator Then(MonoBehaviour host, IEnumerator routine, Action done)
    {
        // Yielding the started coroutine resumes this one only after routine finishes, so done
        // runs once, at the end. If routine never finishes, done is never set and Run's assertion
        // fails.
        yield return host.StartCoroutine(routine);
        done();
    }

    // The start's scene booted to the base, with a display name and chat connected.
    static ClanManager Boot(string prefix, bool named = true)
    {
        Servers.Fresh(prefix);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        PlayerManager pm = Servers.Boot();
        if (named)
            Run(UberNet.UpdateDisplayName(prefix + Guid.NewGuid().ToString("N").Substring(0, 6), false));
        // Waits for the game's own chat client and its pubsub manager, since clan nodes need both.
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.IsReady && UberNet.newxmpp.PubSubManager.Initialized), Servers.LogText);
        return pm.GetComponent<ClanManager>();
    }

    /// <summary>
    /// The condition is never true, so RunUntil keeps stepping for the full time and its false
    /// result is ignored.
    /// </summary>
    static void Wait(float seconds)
    {
        Servers.RunUntil(() => false, seconds);
    }

    // A clan created through the club screen: the club button, the create group, a name; the clan's node gets its CREATE entry.
    static string CreateClan(ClanManager clans, string name, bool isPrivate = false)
    {
        Scenes.Run("click ButtonClan");
        // The find group only opens for a named player. Otherwise the click shows the login panel,
        // as the rules test checks.
        Assert.True(GameObject.Find("PanelClanUI/GroupFindClan") != null, Servers.LogText);
        Scenes.Run("click ButtonOpenCreate");
        // A short pause lets the create group appear before its input is typed into.
        Wait(0.1f);
        Commands.Run("type InputName " + name);
        if (isPrivate)
            Scenes.Run("click CheckPrivate");
        Scenes.Run("click ButtonCreate");
        // Done once member data has arrived and the node's CREATE entry has been read back into
        // ClanMessages.
        Assert.True(Servers.RunUntil(() => clans.MyMemberData != null && clans.ClanMessages.Exists(m => m.subject == "CREATE")), Servers.LogText);
        Wait(3.2f); // past ClanManager's first-updates window, so later posts count as recent
        return clans.MyClan.clanId;
    }

    /// <summary>
    /// Looks up one member in the clan's details using the game's own ticket. Returns null when the
    /// id is not listed, so callers that index Rank need the member to be present.
    /// </summary>
    static JsonNode Member(string clanId, string id)
    {
        return ((JsonArray)Call("/Clan/Details?ClanId=" + clanId, MyTicket)["Members"]).FirstOrDefault(m => (string)m["MemberId"] == id);
    }

    /// <summary>
    /// Reads the player's membership in one clan from their own view. It is null when there is no
    /// entry, such as after a kick, a rejection, an unban or a disband. Otherwise it is the State
    /// string, such as Active, Banned or ClanToUserJoin in these tests.
    /// </summary>
    static string State(Other o, string clanId)
    {
        JsonNode m = ((JsonArray)Call("/Clan/MembershipInfo?UberId=" + o.Id, o.Ticket)["Membership"]).FirstOrDefault(x => (string)x["ClanId"] == clanId);
        return m == null ? null : (string)m["State"];
    }

    // A row the game built under the named object whose label shows text.
    static GameObject Row(string list, string text)
    {
        GameObject row = null;
        // The search repeats on every RunUntil step because rows appear only after server replies.
        // The row is the label's parent, so callers find its buttons as children.
        Assert.True(Servers.RunUntil(() => (row = GameObject.Find(list).GetComponentsInChildren<UILabel>()
            .Where(l => l.text == text).Select(l => l.transform.parent.gameObject).FirstOrDefault()) != null), Servers.LogText);
        return row;
    }

    // A row of a list the game builds again on each change (a join, a kick), once the list has stood still for half a second:
    // a tap lasts a frame, and a row built again under the finger takes no click.
    static GameObject SteadyRow(string list, string text)
    {
        GameObject row = Row(list, text), now;
        var still = System.Diagnostics.Stopwatch.StartNew();
        // Each time a different row object is found, the clock restarts. The loop ends only after
        // 0.5 s in which the same object was found every time.
        while (still.Elapsed.TotalSeconds < 0.5)
        {
            // Steps the engine 0.05 s and sleeps 5 ms of real time, so server replies can arrive
            // between frames.
            Engine.Frame(0.05f);
            System.Threading.Thread.Sleep(5);
            // Row waits again if the list is mid-rebuild and holds no match yet.
            if ((now = Row(list, text)) != row)
            {
                row = now;
                still.Restart();
            }
        }
        return row;
    }

    /// <summary>
    /// An empty button name taps the row itself, which opens a chat entry's menu. Otherwise the
    /// named child must exist, and Tap must report that it took the tap.
    /// </summary>
    static void Click(GameObject row, string button)
    {
        Assert.True(Scenes.Tap(button == "" ? row : row.transform.Find(button).gameObject), Servers.LogText);
    }

    // A global-room chat line from the other player, as PanelChatWindow sends one (with its uberid node).
    static void Say(Other o, string text)
    {
        // Waits until the game has joined every room it knows, so the game is in the room before
        // the line is sent.
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.MucManager.rooms.Count > 0 && UberNet.newxmpp.MucManager.rooms.All(r => r.IsJoined)), Servers.LogText);
        // Joins the same room under the player's name, which is the text that Entry then looks
        // for.
        MUC room = o.Xmpp.MucManager.JoinRoom(PanelChatWindow.MUCRoom, o.Name);
        Assert.True(Servers.RunUntil(() => room.IsJoined), Servers.LogText);
        // The sender's id rides along in this element, and the global chat test checks that the
        // entry's sourceUberId matches it.
        var id = new XMLElement(null) { name = "uberid", contentStr = o.Id };
        id.attributes.Add("xmlns", "http://jabber.studio.example/protocol/uberid");
        room.SendChat(text, new List<XMLElement> { id });
    }

    // The chat window opened on the global tab, and the entry showing the other player's line.
    static GameObject Entry(string from)
    {
        Scenes.Run("click ButtonMaximize");
        // Lets the maximized window build its tabs before the global tab is clicked.
        Wait(0.1f);
        Scenes.Run("click TabGlobal");
        return Row("PanelChatWindow/Window", from);
    }

    /// <summary>
    /// Opens the clan screen from the pie menu of the command centre, creates a clan, then checks
    /// the title, the nav group, the leader rank on the server, the Ban permission and the clan
    /// name shown on the main screen.
    /// </summary>
    [Fact]
    public void ClubButtonCreatesAClanWithItsNode()
    {
        ClanManager clans = Boot("clan-create");
        Scenes.Pie("CommandCenter(Clone)", "PieClan(Clone)");
        Assert.NotNull(GameObject.Find("PanelClanUI/GroupFindClan"));
        string name = ClanName();
        string id = CreateClan(clans, name);

        Assert.Equal(name, GameObject.Find("PanelClanUI/Title").GetComponent<UILabel>().text);
        Assert.NotNull(GameObject.Find("PanelClanUI/GroupClanNav"));
        Assert.Equal("Leader", (string)Member(id, UberNet.GetUberId())["Rank"]);
        Assert.True(clans.HasPermission(UberNet.ClanPermissions.Ban));
        Assert.Equal(name, GameObject.Find("ClanName").GetComponent<UILabel>().text);
        // The close button closes the screen, and so does the back key from the own clan (with no offer to quit, once
        // the first load's league panel is closed).
        Click(GameObject.Find("PanelClanUI"), "ButtonClose");
        Assert.Null(GameObject.Find("PanelClanUI"));
        Assert.True(Servers.RunUntil(() => GameObject.Find("LeaguePanel") != null), Servers.LogText);
        Scenes.Run("click LeaguePanel/ButtonClose");
        Assert.True(Servers.RunUntil(() => GameObject.Find("LeaguePanel") == null), Servers.LogText);
        Scenes.Run("click ButtonClan");
        Commands.Run("key Escape");
        Assert.True(Servers.RunUntil(() => GameObject.Find("PanelClanUI") == null), Servers.LogText);
        Assert.Null(GameObject.Find("ExitPanel"));
    }

    /// <summary>
    /// Another player makes a public clan with a node; the game finds it by name and joins, and
    /// then that leader kicks it over HTTP and announces this on the node.
    /// </summary>
    [Fact]
    public void SearchFindsAPublicClanAndJoinsIt()
    {
        ClanManager clans = Boot("clan-search");
        Other b = NewOther("clanb");
        string name = ClanName(), id = Clan(b, name);
        PubsubNode node = Node(b, id, true);

        Scenes.Run("click ButtonClan");
        Commands.Run("type InputSearch " + name);
        // The search list is filled from the server, so Row waits for the clan's row.
        Click(Row("GroupFindClan/List", name), "ButtonJoin");

        // Checks both sides: the game holds the clan, and the game's JOIN post reached the other
        // player through the node.
        Assert.True(Servers.RunUntil(() => clans.HasMyClan && b.Seen.Contains("JOIN:unused")), Servers.LogText);
        Assert.Equal(name, clans.MyClan.name);
        Assert.Equal("Member", (string)Member(id, UberNet.GetUberId())["Rank"]);

        // Kicked by the leader: the clan and its screen go.
        Wait(3.2f);
        Call("/Clan/Admin/Kick", b.Ticket, "{\"ClanId\":\"" + id + "\",\"UberId\":\"" + UberNet.GetUberId() + "\"}");
        // The body is the kicked id and display name joined by a comma, the same shape the game
        // posts when it kicks.
        node.PostMessage(b.Name, b.Id, "KICK", UberNet.GetUberId() + "," + UberNet.DisplayName);
        Assert.True(Servers.RunUntil(() => clans.MyClan == null && GameObject.Find("PanelClanUI") == null), Servers.LogText);
        // An empty label shows the main screen dropped the clan name.
        Assert.Equal("", GameObject.Find("ClanName").GetComponent<UILabel>().text);
    }

    /// <summary>
    /// The game already leads its own clan, so joining another asks for confirmation, and accepting
    /// disbands the old clan.
    /// </summary>
    [Fact]
    public void JoiningAnotherClanDisbandsTheOwnOneAfterConfirming()
    {
        ClanManager clans = Boot("clan-switch");
        string own = CreateClan(clans, ClanName());
        Other b = NewOther("clanb");
        string name = ClanName(), other = Clan(b, name);
        Node(b, other, true);

        Scenes.Run("click ButtonClubList");
        Commands.Run("type InputSearch " + name);
        Click(Row("GroupFindClan/List", name), "ButtonJoin");
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen()), Servers.LogText);
        Commands.Run("send PanelConfirmDialog OnAccept");

        Assert.True(Servers.RunUntil(() => clans.HasMyClan && clans.MyClan.clanId == other), Servers.LogText);
        // Call gives null for a failed request, so a null here shows the old clan no longer exists
        // on the server.
        Assert.Null(Call("/Clan/Details?ClanId=" + own, MyTicket));
        Assert.True(Servers.RunUntil(() => b.Seen.Contains("JOIN:unused")), Servers.LogText);
    }

    /// <summary>
    /// As sole leader, leaving posts DISBAND with the leader's id and ends the clan for its member
    /// too.
    /// </summary>
    [Fact]
    public void LeaderLeavingEndsTheClanForItsMembers()
    {
        ClanManager clans = Boot("clan-leave");
        string id = CreateClan(clans, ClanName());
        Other b = NewOther("leftb");
        Join(b, id);

        Scenes.Run("click GroupClanNav/ButtonLeave");
        Assert.True(Servers.RunUntil(() => !clans.HasMyClan && b.Seen.Contains("DISBAND:" + UberNet.GetUberId())), Servers.LogText);
        Assert.Null(State(b, id));
        Assert.Null(Call("/Clan/Details?ClanId=" + id, b.Ticket));
    }

    /// <summary>
    /// The first tap kicks b, who simply loses membership. After the ban toggle, the same button
    /// bans c, and c is then unbanned from the admin bans list.
    /// </summary>
    [Fact]
    public void AdminKicksBansAndUnbans()
    {
        ClanManager clans = Boot("clan-kick");
        string id = CreateClan(clans, ClanName());
        Other b = NewOther("kickb"), c = NewOther("banc");
        Join(b, id);
        Join(c, id);

        Click(SteadyRow("GroupClanMembers/Scroll/Grid", b.Name), "ButtonKick");
        // c is still subscribed, so c sees the game's KICK post carrying b's id and name.
        Assert.True(Servers.RunUntil(() => State(b, id) == null && c.Seen.Contains("KICK:" + b.Id + "," + b.Name)), Servers.LogText);
        Scenes.Run("click ButtonToggleBan");
        Click(SteadyRow("GroupClanMembers/Scroll/Grid", c.Name), "ButtonKick");
        Assert.True(Servers.RunUntil(() => State(c, id) == "Banned"), Servers.LogText);

        Scenes.Run("click ButtonAdmin");
        Scenes.Run("click ButtonBans");
        // Unbanning removes c's entry completely, so State goes back to null.
        Click(Row("GroupBans/Grid", c.Name), "ButtonUnban");
        Assert.True(Servers.RunUntil(() => State(c, id) == null), Servers.LogText);
    }

    /// <summary>
    /// The private checkbox makes both RequestJoin calls pending requests, which the game lists,
    /// accepts and rejects through messages sent to Player.
    /// </summary>
    [Fact]
    public void AdminApprovesJoinsSetsRanksAndTheMessageOfTheDay()
    {
        ClanManager clans = Boot("clan-approve");
        string id = CreateClan(clans, ClanName(), true);
        Other b = NewOther("rankb"), c = NewOther("rejc", false);
        Call("/Clan/RequestJoin", b.Ticket, "{\"ClanId\":\"" + id + "\"}");
        Call("/Clan/RequestJoin", c.Ticket, "{\"ClanId\":\"" + id + "\"}");
        // No panel lists join requests: the README's messages to Player do, as a UI message would.
        Commands.Run("send Player GetJoinList");
        Assert.True(Servers.RunUntil(() => clans.JoinList != null && clans.JoinList.IsDone), Servers.LogText);
        // The requests are expected in the order they were made.
        Assert.Equal(new[] { b.Id, c.Id }, clans.JoinList.Requests.Select(r => r.UberId));
        Commands.Run("send Player ClanAcceptJoin " + b.Id);
        Commands.Run("send Player ClanRejectJoin " + c.Id);
        Assert.True(Servers.RunUntil(() => State(b, id) == "Active" && State(c, id) == null), Servers.LogText);

        Node(b, id).PostMessage(b.Name, b.Id, "JOIN", "unused");
        GameObject popup = Row("GroupClanMembers/Scroll/Grid", b.Name).transform.Find("PopupRank").gameObject;
        // The popup is tapped open before its selection is set. The rank is checked only after
        // leaving the screen through ButtonClubList.
        Scenes.Tap(popup);
        popup.GetComponent<UIPopupList>().selection = "Officer";
        Scenes.Run("click ButtonClubList");
        Assert.True(Servers.RunUntil(() => (string)Member(id, b.Id)["Rank"] == "Officer" && b.Seen.Contains("SETRANK:" + b.Id + ",Officer")), Servers.LogText);

        Scenes.Run("click ButtonClan");
        Scenes.Run("click ButtonAdmin");
        Commands.Run("type InputMOTD Raid at noon");
        Scenes.Run("click ButtonSetMOTD");
        // The message of the day must reach both the node and the server's clan details.
        Assert.True(Servers.RunUntil(() => b.Seen.Contains("MOTD:Raid at noon")), Servers.LogText);
        Assert.Equal("Raid at noon", (string)Call("/Clan/Details?ClanId=" + id, b.Ticket)["MOTD"]);
    }

    /// <summary>
    /// A leader's clan invite arrives over the server and over chat and is accepted from the
    /// invites list, after a second invite is rejected there. The game then makes its own clan and
    /// invites a player from their global chat line.
    /// </summary>
    [Fact]
    public void InviteFromChatAndAcceptAReceivedInvite()
    {
        ClanManager clans = Boot("clan-invite");
        Other leader = NewOther("lead");
        string name = ClanName(), theirs = Clan(leader, name, "RequireInvitation");
        Node(leader, theirs, true);

        // Received: the server invite and the chat message, as ChatPopupMenu.OnClanInvite sends them.
        Call("/Clan/Admin/Invite", leader.Ticket, "{\"ClanId\":\"" + theirs + "\",\"UberId\":\"" + UberNet.GetUberId() + "\"}");
        // Addressed to the game's own JID from the leader. The claninvite child carries the clan
        // id in the clan invite namespace.
        var msg = new Message("invite", Message.MessageTypes.NORMAL, new JID(UberNet.GetUberId(), UberNet.xmppHost), leader.Xmpp.jid);
        XMLElement invite = msg.AddChild(new XMLElement(msg));
        invite.name = "claninvite";
        invite.contentStr = theirs;
        invite.attributes["xmlns"] = "http://jabber.studio.example/protocol/clan#invite";
        leader.Xmpp.SendRequest(msg, null, null);
        UILabel bubble = GameObject.Find("ClanEventBubble").GetComponent<UILabel>();
        // A SYSTEM line in the event bubble shows the game took in the chat invite.
        Assert.True(Servers.RunUntil(() => bubble.text.Contains("SYSTEM")), Servers.LogText);

        Other other = NewOther("lead2", false);
        string declined = ClanName(), declinedId = Clan(other, declined, "RequireInvitation");
        Call("/Clan/Admin/Invite", other.Ticket, "{\"ClanId\":\"" + declinedId + "\",\"UberId\":\"" + UberNet.GetUberId() + "\"}");
        Scenes.Run("click ButtonClan");
        Scenes.Run("click ButtonInvites");
        Click(Row("GroupInvites/Grid", declined), "ButtonReject");
        // The rejected invite must leave no entry for that clan in the game's own membership info.
        Assert.True(Servers.RunUntil(() => !((JsonArray)Call("/Clan/MembershipInfo", MyTicket)["Membership"]).Any(m => (string)m["ClanId"] == declinedId)), Servers.LogText);
        Click(Row("GroupInvites/Grid", name), "ButtonAccept");
        Assert.True(Servers.RunUntil(() => clans.HasMyClan && clans.MyClan.clanId == theirs), Servers.LogText);

        // Sent: a leader's popup on another player's chat line.
        Run(clans.LeaveClan());
        string own = CreateClan(clans, ClanName());
        Other b = NewOther("invb");
        Say(b, "anyone?");
        Click(Entry(b.Name), "");
        Scenes.Run("click Table/ButtonInvite");
        // ClanToUserJoin is the pending state the invite leaves, and the chat invite reaches b's
        // Seen through the binding made in NewOther.
        Assert.True(Servers.RunUntil(() => State(b, own) == "ClanToUserJoin" && b.Seen.Contains("invite:" + own)), Servers.LogText);
    }

    [Fact]
    public void ClanChatGoesToTheNodeAndBack()
    {
        ClanManager clans = Boot("clan-chat");
        string id = CreateClan(clans, ClanName());
        Other b = NewOther("chatb");
        Join(b, id);

        Scenes.Run("click ButtonMaximize");
        Scenes.Run("click TabClan");
        // Typing into the clan tab's input posts a MESSAGE item on the node.
        Commands.Run("type Window/Input hello clan");
        Assert.True(Servers.RunUntil(() => b.Seen.Contains("MESSAGE:hello clan")), Servers.LogText);

        Node(b, id).PostMessage(b.Name, b.Id, "MESSAGE", "heck yes");
        // The chat window shows the filtered text, while the bubble keeps the raw body after the
        // sender's name.
        Row("PanelChatWindow/Window", "**** yes");
        Assert.Equal(b.Name + ": heck yes", GameObject.Find("ClanEventBubble").GetComponent<UILabel>().text);
    }

    [Fact]
    public void GlobalChatIsFilteredAndCompletesTheQuest()
    {
        ClanManager clans = Boot("clan-global");
        Other b = NewOther("roomb");
        Say(b, "darn it");
        GameObject line = Entry(b.Name);
        // The line is shown filtered, and the entry keeps the sender id from the uberid element.
        Assert.Equal("**** it", line.GetComponent<ChatEntry>().BodyLabel.text);
        Assert.Equal(b.Id, line.GetComponent<ChatEntry>().sourceUberId);

        MUC room = b.Xmpp.MucManager.rooms[0];
        var heard = new List<string>();
        room.MessageEvent += (r, nick, text, id, stamp, delayed, extra) => heard.Add(id + ":" + text);
        Commands.Run("type Window/Input hi all");
        // The id given to MessageEvent is matched against the game's uber id in lower case.
        Assert.True(Servers.RunUntil(() => heard.Contains(UberNet.GetUberId().ToLowerInvariant() + ":hi all")), Servers.LogText);
        QuestManager quests = clans.GetComponent<QuestManager>();
        // Sending a global line completes the SentChat quest.
        Assert.Equal(QuestManager.QuestData.ECompletionState.COMPLETE, quests.quests.Find(q => q.InternalName == "SentChat").CompletionState);
    }

    [Fact]
    public void ReportAPlayerFromTheirChatLine()
    {
        Boot("clan-report");
        Other b = NewOther("rudeb");
        Say(b, "rude words");
        Click(Entry(b.Name), "");
        Scenes.Run("click ButtonReport");
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen()), Servers.LogText);
        Commands.Run("send PanelConfirmDialog OnAccept");
        UILabel title = GameObject.Find("PanelConfirmDialog/Title").GetComponent<UILabel>();
        // The second dialog is told apart from the first by its localized title.
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen() && title.text == Localization.instance.Get("ReportOptionConfirmTitle")), Servers.LogText);
        Commands.Run("send PanelConfirmDialog OnAccept");
        Wait(1f);
        // Success is judged from the log and the dialog: no protocol failure for the feedback
        // submission, and no dialog left open.
        Assert.DoesNotContain("SubmitUserFeedback protocol failure", Servers.LogText);
        Assert.False(PanelConfirmDialog.IsOpen());
    }

    [Fact]
    public void ClansNeedADisplayNameAndAFreeName()
    {
        ClanManager clans = Boot("clan-rules", false);
        Scenes.Run("click ButtonClan");
        // Without a display name, the clan button opens the login panel instead of the clan
        // screen.
        Assert.Null(GameObject.Find("PanelClanUI"));
        Assert.True(Refs().LoginPanel.activeSelf);

        Run(UberNet.UpdateDisplayName("rules" + Guid.NewGuid().ToString("N").Substring(0, 6), false));
        Other b = NewOther("taken", false);
        string name = ClanName();
        Clan(b, name);
        Refs().LoginPanel.SetActive(false);
        Scenes.Run("click ButtonClan");
        Scenes.Run("click ButtonOpenCreate");
        // Creating with the untouched input keeps the default text in the input, and no clan is
        // made.
        Scenes.Run("click ButtonCreate");
        UIInput input = GameObject.Find("InputName").GetComponent<UIInput>();
        Assert.Equal(Localization.instance.Get("ClanNameInputDefault"), input.text);
        // Cleared before the taken name is typed.
        input.text = "";
        Commands.Run("type InputName " + name);
        Scenes.Run("click ButtonCreate");
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen()), Servers.LogText);
        // A name already used by another clan is refused with the name-exists dialog, and the game
        // stays without a clan.
        Assert.Equal(Localization.instance.Get("CreateClanNameExists"), GameObject.Find("PanelConfirmDialog/Description").GetComponent<UILabel>().text);
        Assert.False(clans.HasMyClan);
    }

    /// <summary>
    /// The panel references on the Player object, used here to see and hide the login panel.
    /// </summary>
    static UIPanelReferences Refs()
    {
        return GameObject.Find("Player").GetComponent<UIPanelReferences>();
    }

    [Fact]
    public void FilterReplacesWholeWordsAndTheirDisguises()
    {
        ProfanityFilter filter = new GameObject("Filter").AddComponent<ProfanityFilter>();
        // The flags combine by OR. ALLOWINMIDDLE and ALLOWATEND let the word stand inside "class"
        // and at the end of "bass", while whole words and the disguised "A$S" are replaced.
        var word = new ProfanityFilter.Filter { BaseWord = "ass", ReplacementWord = "***", Type = (int)ProfanityFilter.FilterType.ALLOWINMIDDLE | (int)ProfanityFilter.FilterType.ALLOWATEND };
        filter.FiltersForLanguages = new List<ProfanityFilter.LanguageFilter> { new ProfanityFilter.LanguageFilter { Language = "English", Filters = new List<ProfanityFilter.Filter> { word } } };
        // A Localization object is made before FilterTextInternal runs, and the filter list is
        // keyed by the language name "English".
        new GameObject("Localization").AddComponent<Localization>();
        Assert.Equal("*** and ***, class, bass", filter.FilterTextInternal("ass and A$S, class, bass"));
        // "assets" starts with the word, and no flag allows that, so its first three letters are
        // replaced.
        Assert.Equal("***ets", filter.FilterTextInternal("assets"));
    }
}
