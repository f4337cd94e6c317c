using System;
using System.Collections.Generic;
using PriteRen;
using PriteRen.MUC;
using UnityEngine;
using Xunit;

// Defence, replays and visits, through the start's scene and the shared game server.
public class DefenceJobTests
{
    const string List = "AttackList/Grid/DefenseListElement(Clone)9999";

    // Boots the start as the player of this device id (a new one when not stored yet), until its base is shown.
    static PlayerManager BootAs(string device)
    {
        Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
        PlayerPrefs.SetString("ticket_live", "");
        Engine.Reset();
        Servers.NewProcess();
        PlayerManager pm = Servers.Boot();
        // A display name (multiplayer, the defence list and chat need one).
        if (!UberNet.HasDisplayName)
            Run(UberNet.UpdateDisplayName("P" + Guid.NewGuid().ToString("N").Substring(0, 8), false));
        Save(pm);
        return pm;
    }

    static void Run(System.Collections.IEnumerator routine)
    {
        bool done = false;
        UberNet.CoroutineHost.StartCoroutine(Then(routine, () => done = true));
        Assert.True(Servers.RunUntil(() => done), Servers.LogText);
    }

    static int Saves()
    {
        lock (Servers.Log)
            return Servers.Log.FindAll(l => l.StartsWith("Save complete")).Count;
    }

    static void Save(PlayerManager pm)
    {
        int saves = Saves();
        pm.Save();
        Assert.True(Servers.RunUntil(() => Saves() > saves && UberNet.performingSaveCount == 0), Servers.LogText);
    }

    static GameObject Center(PlayerManager pm)
    {
        return pm.Buildings.Find(b => b.name == "CommandCenter(Clone)");
    }

    static string NewDevice(string prefix)
    {
        return prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    // As an attacker's client, a crafted result: an attack on the target through the server, the result written to the
    // target (a Damage task on its command center finishing the given seconds ahead, the defence record and a replay of
    // the base), then the attack ended.
    static string AttackAs(string device, string targetId, int buildingId, float seconds)
    {
        BootAs(device);
        var attack = new UberNet.AttackClosestMatchingPlayerResult();
        UberNet.CoroutineHost.StartCoroutine(UberNet.AttackPlayer(targetId, attack));
        Assert.True(Servers.RunUntil(() => !string.IsNullOrEmpty(attack.AttackId)), Servers.LogText);

        var result = new PlayerManager.ThirdPartySaveData("x");
        result.tasks = new List<Task> { Task.Create3rdPartySaveTask(seconds, buildingId, "Damage", "100") };
        result.defenseData.LanritroId = UberNet.GetUberId();
        result.defenseData.DisplayName = "Raider";
        result.defenseData.Tickets = 25;
        result.defenseData.Timestamp = UberNet.UtcNow;
        result.defenseData.AvatarImgAttacker = GameObject.Find("Player").GetComponent<AvatarManager>().CurrentAvatarImage;
        // The attacker's client is in ATTACKING mode, where the record is written with its replay.
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.ATTACKING;
        ReplayManager.instance.BeginRecording();
        new ReplayEventEnd(true, 25);
        ReplayManager.instance.StopRecording();
        ReplayManager.instance.CurrentReplay.timestamp = result.defenseData.Timestamp;
        result.defenseData.replay = ReplayManager.instance.CurrentReplay;
        JSONSerializeOut ctx = new JSONSerializeOut();
        ctx.BeginSerializeOut();
        result.Serialize(ctx);
        string data;
        ctx.EndSerializeOut(out data);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;

        Run(UberNet.FinalizeAttack(UberNet.CoroutineHost, data));
        return UberNet.GetUberId();
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, Action then)
    {
        yield return UberNet.CoroutineHost.StartCoroutine(first);
        then();
    }

    // A defender (one who has played the first six campaign missions, unless a newcomer) attacked while away: another new
    // player takes revenge on it with a soldier from its starting hand and wins; then the defender's next start.
    static PlayerManager DefenderAttackedWhileAway(string prefix, out string defender, out string attacker, bool newcomer = false)
    {
        Servers.Fresh(prefix);
        defender = NewDevice(prefix);
        PlayerManager pm = BootAs(defender);
        string target = UberNet.GetUberId();
        // The first six campaign missions, each won with the mastery's free soldier: the battle menu picks the first base not looted yet.
        for (int i = 0; i < (newcomer ? 0 : 6); i++)
        {
            Scenes.Run("click ButtonBattle");
            Engine.Frame(0.05f);
            Scenes.Run("click ButtonAttackNPC");
            WinWith(pm.GetComponent<UIPanelReferences>(), "CardTechSoldier1Mastered0");
        }
        UIPanelReferences refs = BootAs(NewDevice(prefix + "-raider")).GetComponent<UIPanelReferences>();
        attacker = UberNet.DisplayName;
        refs.AttackList.RevengeAttack(new SavedDefenseData.DefenseData { LanritroId = target, DisplayName = "Def" });
        WinWith(refs, "CardTechSoldier1");
        // The result's damage lands a second after the attack ends: the defender's next start comes after it.
        System.Threading.Thread.Sleep(3000);
        return BootAs(defender);
    }

    // The attack begun, the soldier card played until the summary, which is closed: home again.
    static void WinWith(UIPanelReferences refs, string card)
    {
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && refs.PanelAttack.activeSelf), Servers.LogText);
        Engine.Frame(0.05f);
        Scenes.Run("click PanelCardHandUI/CardList/" + card);
        Assert.True(Servers.RunUntil(() => refs.CombatSummary.activeSelf, 60f), Servers.LogText);
        Scenes.Run("click ButtonSummaryClose");
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen() && UberNet.performingSaveCount == 0), Servers.LogText);
    }

    [Fact]
    public void AttackWhileAwayIsShownAtLoad()
    {
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("away", out defender, out attacker);

        // The record is in the defence list, the damage reached the command center, the dialog asks.
        SavedDefenseData.DefenseData record = pm.GetComponent<SavedDefenseData>().DefenseList.Find(d => d.DisplayName == attacker);
        Assert.True(record != null, Servers.LogText);
        Attackable center = Center(pm).GetComponent<Attackable>();
        Assert.True(Servers.RunUntil(() => center.CurrentHealth < 500f), Servers.LogText);
        Assert.True(PanelConfirmDialog.IsOpen(), Servers.LogText);
        Assert.StartsWith("BaseWasAttackedPrompt", GameObject.Find("PanelConfirmDialog/Title").GetComponent<UILabel>().text);

        // The save that follows consumes the attacker's entry and stores the replay in a slot of its own.
        Assert.True(Servers.RunUntil(() => record.replayKey == "Replay_0" && UberNet.performingSaveCount == 0), Servers.LogText);
        var saved = new UberNet.LoadedGameData();
        UberNet.CoroutineHost.StartCoroutine(UberNet.GetCurrentPlayerData(UberNet.CoroutineHost, saved, null, null, new List<string>()));
        Assert.True(Servers.RunUntil(() => saved.SaveData != null), Servers.LogText);
        Assert.DoesNotContain("3rdParty_", saved.SaveData);
        Assert.Contains("\"Replay_0\"", saved.SaveData);

        // Accepting opens the defence list with the attacker's row.
        ConfirmOpensTheDefenceList();
        Assert.Equal(attacker, GameObject.Find(List + "/Name").GetComponent<UILabel>().text);
        // The back key closes the list, then the menu.
        Commands.Run("key Escape");
        Engine.Frame(0.05f);
        Assert.Null(GameObject.Find(List));
        Assert.NotNull(GameObject.Find("AttackUI"));
        Commands.Run("key Escape");
        Engine.Frame(0.05f);
        Assert.Null(GameObject.Find("AttackUI"));
        // A second tap on the multiplayer tab leaves it selected.
        Scenes.Run("click ButtonBattle");
        Scenes.Run("click AttackUI/MultiPlayerButton");
        Scenes.Run("click AttackUI/MultiPlayerButton");
        Assert.NotNull(GameObject.Find("AttackUI/MultiplayerContainer/AttackEnemyButton"));
    }

    // The "Base was attacked" dialog's Confirm: the battle menu, and 0.1 s later the defence list with the attacker's row.
    static void ConfirmOpensTheDefenceList()
    {
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");
        Assert.True(Servers.RunUntil(() => GameObject.Find(List) != null), Servers.LogText);
        for (int i = 0; i < 3; i++)
            Engine.Frame(0.05f);
    }

    // The replay plays in REPLAY mode over the base it recorded; its summary closed, the player is home again.
    static void WatchesReplayAndReturns(PlayerManager pm, string attacker)
    {
        Scenes.Run("click " + List + "/ButtonReplay");
        Assert.True(Servers.RunUntil(() => ReplayManager.instance.IsPlaying), Servers.LogText);
        Assert.Equal(PlayerManager.EGameMode.REPLAY, PlayerManager.CurrentGameMode);
        Assert.Equal(attacker, ReplayManager.instance.ReplayAttackerName);
        Assert.True(pm.GetComponent<UIPanelReferences>().ReplayUIPanel.gameObject.activeSelf);
        Assert.True(Servers.RunUntil(() =>
        {
            if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY && pm.GetComponent<UIPanelReferences>().CombatSummary.activeSelf)
                Scenes.Run("click ButtonSummaryClose");
            return PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading;
        }, 60f), Servers.LogText);
        Assert.True(ReplayManager.instance.AttackerWon);
        Assert.Equal(8, pm.Buildings.Count);
    }

    [Fact]
    public void StoredReplayFromTheDefenceList()
    {
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("stored-replay", out defender, out attacker);
        ConfirmOpensTheDefenceList();
        WatchesReplayAndReturns(pm, attacker);
    }

    [Fact]
    public void ReplayFetchedByKeyAfterTheNextLoad()
    {
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("replay-key", out defender, out attacker);
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0 && pm.GetComponent<SavedDefenseData>().DefenseList[0].replayKey != null), Servers.LogText);
        pm = BootAs(defender);
        Assert.True(pm.GetComponent<SavedDefenseData>().DefenseList[0].replay.IsEmpty);

        // The battle menu's multiplayer tab shows the defence list.
        Scenes.Run("click ButtonBattle");
        Scenes.Run("click AttackUI/MultiPlayerButton");
        Assert.True(Servers.RunUntil(() => GameObject.Find(List) != null), Servers.LogText);
        WatchesReplayAndReturns(pm, attacker);
    }

    [Fact]
    public void VisitAnotherBaseAndReturnHome()
    {
        Servers.Fresh("visit");
        BootAs(NewDevice("visit-host"));
        string host = UberNet.GetUberId();
        string hostTicket = PlayerPrefs.GetString("ticket_live");
        PlayerManager pm = BootAs(NewDevice("visit"));
        CardInfo house = CardLibrary.StringToCardChecked("CardStructHouseTech1");
        CardInventory.instance.GiveCard(house);
        Save(pm);

        // The host is the visitor's Game Center friend, so the friends list shows it with a visit button.
        using (var http = new System.Net.Http.HttpClient())
            http.PostAsync(Servers.GameServerUrl + "/GameClient/RegisterGameCenter?GameCenterId=gc-" + host + "&ticket=" + hostTicket,
                new System.Net.Http.StringContent("")).Result.EnsureSuccessStatusCode();
        Run(UberNet.UpdateGameCenterFriends(new[] { "gc-" + host }));
        Scenes.Run("click PANEL_DYNAMIC/ButtonFriends");
        const string Visit = "FriendsPanel/Grid/FriendElement(Clone)/ButtonObserve";
        Assert.True(Servers.RunUntil(() => GameObject.Find(Visit) != null), Servers.LogText);
        Scenes.Run("click " + Visit);
        Assert.True(Servers.RunUntil(() => GameObject.Find("PanelReturnHome/ButtonReturnHome") != null), Servers.LogText);
        Assert.Equal(PlayerManager.EGameMode.VISITING, PlayerManager.CurrentGameMode);
        Assert.Equal(host, GameObject.Find("ObservingPlayer").GetComponent<ObservingPlayer>().ObservedPlayerId);
        Assert.Equal(8, pm.Buildings.Count);

        Scenes.Run("click PanelReturnHome/ButtonReturnHome");
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading
            && pm.GetComponent<UIPanelReferences>().QuickButtons.activeSelf), Servers.LogText);
        Assert.Null(GameObject.Find("PanelReturnHome"));
        Assert.Equal(1, CardInventory.instance.GetCardCount(house));
    }

    [Fact]
    public void NewcomerKeepsTheRecordUnasked_AndDamageDatedAheadIsRefused()
    {
        // Before the first six campaign missions the dialog is not shown; the record and the damage still come.
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("newcomer", out defender, out attacker, newcomer: true);
        Assert.Single(pm.GetComponent<SavedDefenseData>().DefenseList);
        Assert.True(Servers.RunUntil(() => Center(pm).GetComponent<Attackable>().CurrentHealth < 500f), Servers.LogText);
        Assert.False(PanelConfirmDialog.IsOpen());
        // Repaired, the command center is tapped at once.
        Assert.True(Servers.RunUntil(() => Center(pm).GetComponent<Attackable>().CurrentHealth == 500f, 10f), Servers.LogText);
        Scenes.Run("click CommandCenter(Clone)");
        Assert.True(Servers.RunUntil(() => GameObject.Find("PieClan(Clone)") != null, 2f), Servers.LogText);

        // A result whose damage finishes more than 10 s ahead loses its damage (the record stays listed).
        Servers.Fresh("future");
        defender = NewDevice("future");
        pm = BootAs(defender);
        AttackAs(NewDevice("future-raider"), UberNet.GetUberId(), Center(pm).GetComponent<BuildingRepair>().SerializedReferenceId, 120f);
        pm = BootAs(defender);
        Assert.Single(pm.GetComponent<SavedDefenseData>().DefenseList);
        Assert.False(Servers.RunUntil(() => Center(pm).GetComponent<Attackable>().CurrentHealth < 500f, 2f));
    }

    [Fact]
    public void FailuresSaySoAndStayHome()
    {
        Servers.Fresh("failures");
        PlayerManager pm = BootAs(NewDevice("failures"));

        // A record whose replay slot holds nothing: the download fails, the dialog says so, the base comes back.
        var record = new SavedDefenseData.DefenseData { LanritroId = "gone", DisplayName = "Gone", Timestamp = UberNet.UtcNow, replayKey = "Replay_7" };
        pm.GetComponent<SavedDefenseData>().DefenseList.Add(record);
        Scenes.Run("click ButtonBattle");
        pm.GetComponent<UIPanelReferences>().AttackList.Show();
        Scenes.Run("click " + List + "/ButtonReplay");
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen()), Servers.LogText);
        Assert.Equal("ReplayLoadFailedTitle", GameObject.Find("PanelConfirmDialog/Title").GetComponent<UILabel>().text);
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");

        // Visiting a player without a base fails the same way, in NORMAL mode.
        pm.ObservePlayer("Nobody", "no-such-player");
        Assert.True(Servers.RunUntil(() => PanelConfirmDialog.IsOpen() && GameObject.Find("PanelConfirmDialog/Title").GetComponent<UILabel>().text == "ObserveFailedTitle"), Servers.LogText);
        Assert.Equal(PlayerManager.EGameMode.NORMAL, PlayerManager.CurrentGameMode);
        Assert.Equal(8, pm.Buildings.Count);
    }

    // The player moves its tower to where the attackers' path enters the base; with GAME_DEFENCE_MISSION=0 the next
    // start plays the NPC mission. The tower kills both soldiers, their tickets are tapped and the summary counts them;
    // back home the saved result (ActiveDefense) pays them, and the next start has the mission completed.
    [Fact]
    public void DefenceMissionFromTheSettingIsWonAndSaved()
    {
        Servers.Fresh("mission");
        BootAs(NewDevice("mission"));
        Scenes.Run("click ToggleIconEditMode(Clone)");
        Vector3 from = Camera.main.WorldToScreenPoint(GameObject.Find("TowerGun1(Clone)").collider.bounds.center), to = Camera.main.WorldToScreenPoint(new Vector3(-180f, 0f, 10f));
        Commands.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag TowerGun1(Clone) {0} {1}", to.x - from.x, to.y - from.y));
        Assert.True(Servers.RunUntil(() => UICamera.touchCount == 0), Servers.LogText);
        int saves = Saves();
        Scenes.Run("click ToggleIconNormal(Clone)");
        Assert.True(Servers.RunUntil(() => Saves() > saves && UberNet.performingSaveCount == 0), Servers.LogText);

        Environment.SetEnvironmentVariable("GAME_DEFENCE_MISSION", "0");
        PlayerManager pm;
        try { Engine.Reset(); Servers.NewProcess(); pm = Servers.Boot(); }
        finally { Environment.SetEnvironmentVariable("GAME_DEFENCE_MISSION", null); }
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING), Servers.LogText);
        PanelCombatSummary summary = pm.GetComponent<UIPanelReferences>().CombatSummary.GetComponent<PanelCombatSummary>();
        for (float t = 0f; !summary.gameObject.activeSelf; t += 0.1f)
        {
            Assert.True(t < 60f, Servers.LogText);
            if (GameObject.Find("TicketDrop(Clone)") != null)
                Scenes.Run("click TicketDrop(Clone)");
            Engine.Frame(0.1f);
        }
        Assert.Equal(20, GameObject.Find("NPCDefenseData").GetComponent<NPCDefensePlayer>().EarnedDefenseTickets);
        // The victory banner's tap shows the summary page, which counts the 20 tickets up onto the lootable ones
        // (none were taken: the bar ends full).
        Assert.True(Servers.RunUntil(() => summary.VictorySubObj.activeSelf), Servers.LogText);
        summary.TicketsSlider.sliderValue = 0f;
        Scenes.Run("click PanelCombatSummary/VictorySubObj");
        Assert.True(Servers.RunUntil(() => summary.TicketsSlider.sliderValue >= 0.99f), Servers.LogText);
        Scenes.Run("click ButtonSummaryClose");
        // Frames in real time, as the start runs them: the result's damage is due (on the clock) before the home load,
        // which starts the repair.
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount == 20, 20f, 50), Servers.LogText);
        // The tower's repair ends in a save, which keeps the completed mission and drops the applied result.
        Attackable tower = GameObject.Find("TowerGun1(Clone)").GetComponent<Attackable>();
        saves = Saves();
        Assert.True(Servers.RunUntil(() => tower.CurrentHealth == tower.MaxHealth && Saves() > saves && UberNet.performingSaveCount == 0), Servers.LogText);
        Engine.Reset(); Servers.NewProcess(); pm = Servers.Boot();
        Assert.Equal(20, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount);
        Assert.True(GameObject.Find("NPCDefenseData").GetComponent<NPCDefenseData>().Missions[0].bCompleted, Servers.LogText);
    }

    public class Host : MonoBehaviour { }

    [Fact]
    public void ReplaySharedInChatIsWatched()
    {
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("chat-share", out defender, out attacker);
        SavedDefenseData.DefenseData record = pm.GetComponent<SavedDefenseData>().DefenseList[0];
        Assert.True(Servers.RunUntil(() => record.replayKey != null && UberNet.performingSaveCount == 0), Servers.LogText);
        string[] sharer = { UberNet.GetUberId(), PlayerPrefs.GetString("ticket_live") };

        BootAs(NewDevice("chat-watch"));
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.MucManager.rooms.Count > 0 && UberNet.newxmpp.MucManager.rooms.TrueForAll(r => r.IsJoined), 60f), Servers.LogText);

        // The defender's client shares the replay in the global room, as PanelChatWindow.ShareReplay and OnSubmit send it.
        var xmpp = new LanritroXMPP(new GameObject("Sharer").AddComponent<Host>());
        xmpp.Connect(UberNet.xmppHost, 5222, sharer[0], sharer[1]);
        MUC room = null;
        Assert.True(Servers.RunUntil(() => xmpp.IsReady && (room = room ?? xmpp.MucManager.JoinRoom(PanelChatWindow.MUCRoom, "Defender")).IsJoined), Servers.LogText);
        var replay = new XMLElement(null) { name = "replay" };
        replay.attributes.Add("xmlns", "http://jabber.studio.example/protocol/replay");
        replay.attributes.Add("timestamp", record.Timestamp.ToString());
        replay.attributes.Add("key", record.replayKey);
        replay.attributes.Add("attackername", record.DisplayName);
        replay.attributes.Add("attackerImg", record.AvatarImgAttacker);
        replay.attributes.Add("uberid", sharer[0]);
        var id = new XMLElement(null) { name = "uberid", contentStr = sharer[0] };
        id.attributes.Add("xmlns", "http://jabber.studio.example/protocol/uberid");
        room.SendChat("watch this", new List<XMLElement> { replay, id });

        // The watcher's chat shows the line with its replay button; the button plays the defender's stored replay.
        Scenes.Run("click ButtonMaximize");
        Scenes.Run("click TabGlobal");
        ChatEntry entry = null;
        Assert.True(Servers.RunUntil(() => (entry = Array.Find(GameObject.Find("PanelChatWindow/Window").GetComponentsInChildren<ChatEntry>(), e => e.BodyLabel.text == "watch this")) != null), Servers.LogText);
        Assert.True(entry.ShareButton.activeSelf);
        Assert.True(Scenes.Tap(entry.ShareButton), Servers.LogText);
        Assert.True(Servers.RunUntil(() => ReplayManager.instance.IsPlaying), Servers.LogText);
        Assert.Equal(attacker, ReplayManager.instance.ReplayAttackerName);
        xmpp.Disconnect();
        Assert.True(Servers.RunUntil(() =>
        {
            if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY && GameObject.Find("Player").GetComponent<UIPanelReferences>().CombatSummary.activeSelf)
                Scenes.Run("click ButtonSummaryClose");
            return PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading;
        }, 60f), Servers.LogText);
    }

    // A replay shared from the defence list into the global chat, then watched from its chat line.
    [Fact]
    public void ShareFromTheDefenceListAndWatchIt()
    {
        string defender, attacker;
        PlayerManager pm = DefenderAttackedWhileAway("list-share", out defender, out attacker);
        SavedDefenseData.DefenseData record = pm.GetComponent<SavedDefenseData>().DefenseList[0];
        Assert.True(Servers.RunUntil(() => record.replayKey != null && UberNet.performingSaveCount == 0), Servers.LogText);
        Assert.True(Servers.RunUntil(() => UberNet.newxmpp.MucManager.rooms.Count > 0 && UberNet.newxmpp.MucManager.rooms.TrueForAll(r => r.IsJoined), 60f), Servers.LogText);
        ConfirmOpensTheDefenceList();
        Scenes.Run("click " + List + "/ButtonShare");
        Scenes.Run("click TabGlobal");
        Commands.Run("type PanelChatWindow/Window/Input watch mine");
        ChatEntry entry = null;
        Assert.True(Servers.RunUntil(() => (entry = Array.Find(GameObject.Find("PanelChatWindow/Window").GetComponentsInChildren<ChatEntry>(), e => e.BodyLabel.text == "watch mine")) != null), Servers.LogText);
        Assert.True(Scenes.Tap(entry.ShareButton), Servers.LogText);
        Assert.True(Servers.RunUntil(() => ReplayManager.instance.IsPlaying), Servers.LogText);
    }
}
