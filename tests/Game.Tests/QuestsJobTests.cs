/*
 * Drives the booted game end to end through quests, challenges, the daily reward, leagues and
 * leaderboards, against the servers that Servers starts. Each test makes a new player with
 * NewPlayer, which gives a fresh world and a new process and then boots. It then acts through
 * click commands or direct calls and waits with Servers.RunUntil, passing the log as the failure
 * message. Saving is checked by counting "Save complete" log lines before an action and calling
 * Reboot, which waits for a later save, resets the engine and boots again on the same PlayerPrefs.
 * Run and Wrap run one of the game's coroutines on PlayerManager and spin frames until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Quests, challenges, daily reward, leaderboards.
public class QuestsJobTests
{
    /// <summary>
    /// The path prefix under which the click commands find the dynamic panels' buttons.
    /// </summary>
    const string Panels = "PANEL_DYNAMIC/";

    /// <summary>
    /// Looked up by name on every access, so after a Reboot it finds the newly built Player and not
    /// the one the reset removed.
    /// </summary>
    static GameObject Player { get { return GameObject.Find("Player"); } }
    static UIPanelReferences Refs { get { return Player.GetComponent<UIPanelReferences>(); } }

    static QuestManager.QuestData Quest(string name)
    {
        // List.Find gives null when no quest has that internal name, so a wrong name fails with a
        // null reference rather than an assertion.
        return Player.GetComponent<QuestManager>().quests.Find(q => q.InternalName == name);
    }

    static int Saves()
    {
        // Locked because Fresh's log sink can add lines from other threads. Callers take this
        // count before an action so that Reboot accepts only a later save.
        lock (Servers.Log)
            return Servers.Log.FindAll(l => l.StartsWith("Save complete")).Count;
    }

    // A new process once the game has saved (again) since the given count.
    static PlayerManager Reboot(int saves = -1)
    {
        // Also waiting for performingSaveCount to reach zero keeps the reset from cutting off a
        // save still in flight. With the default of -1, Saves() > -1 holds at once, so only the
        // in-flight saves are waited for.
        Assert.True(Servers.RunUntil(() => Saves() > saves && UberNet.performingSaveCount == 0, 30f), Servers.LogText);
        // The order matters: the scene is dropped, then the static net state is cleared, then the
        // scene is built again, with PlayerPrefs carrying the saved state across.
        Engine.Reset();
        Servers.NewProcess();
        return Servers.Boot();
    }

    static PlayerManager NewPlayer(string prefix)
    {
        Servers.Fresh(prefix);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    // Runs one of the game's coroutines to its end.
    static void Run(IEnumerator routine)
    {
        // A one-element array, so that the iterator Wrap can set a flag that the RunUntil lambda
        // reads; an iterator cannot take a ref parameter.
        bool[] done = { false };
        Player.GetComponent<PlayerManager>().StartCoroutine(Wrap(routine, done));
        Assert.True(Servers.RunUntil(() => done[0]), Servers.LogText);
    }

    static IEnumerator Wrap(IEnumerator routine, bool[] done)
    {
        // Yielding the nested coroutine resumes only after routine has finished, nested yields
        // included. If it never finishes, done stays false and the assertion fails after
        // RunUntil's 20 s default.
        yield return Player.GetComponent<PlayerManager>().StartCoroutine(routine);
        done[0] = true;
    }

    static int Tickets()
    {
        // Ticket amounts are read as the currency component at the index of CurrencyTypes.WOOD.
        return Player.GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount;
    }

    [Fact]
    public void TowerBuiltCompletesTheQuestWhichIsClaimedFromTheQuestList()
    {
        NewPlayer("quest");
        int before = Tickets();

        // What Construction reports when a tower is finished.
        int saves = Saves();
        // Reports one TowersBuilt stat directly in NORMAL mode. The quest must be COMPLETE
        // straight away, with no frame run, and the mini quest badge must show 1.
        StatManager.StatEventStatic(GameStat.EStats.TowersBuilt, 1, PlayerManager.EGameMode.NORMAL);
        Assert.Equal(QuestManager.QuestData.ECompletionState.COMPLETE, Quest("BuildTower").CompletionState);
        Assert.Equal("1", Refs.MiniQuestUI.GetComponent<PanelMiniQuest>().NotificationLabel.text);

        // Completion is saved: a new process loads it back.
        Reboot(saves);
        Assert.Equal(QuestManager.QuestData.ECompletionState.COMPLETE, Quest("BuildTower").CompletionState);

        // Opens the quest list from the mini quest button, and the whole log so far must not
        // mention QuestPercentComplete.
        Scenes.Run("click " + Panels + "MiniQuestUI");
        Assert.True(Refs.QuestUI.activeSelf, Servers.LogText);
        Assert.DoesNotContain("QuestPercentComplete", Servers.LogText);
        // The collect button sits in a cloned list entry, which only exists after frames have run.
        Assert.True(Servers.RunUntil(() => GameObject.Find("QuestUI/List/QuestListEntry(Clone)/ButtonCollect") != null), Servers.LogText);
        Scenes.Run("click QuestUI/List/QuestListEntry(Clone)/ButtonCollect");

        Assert.Equal(QuestManager.QuestData.ECompletionState.AWARDED, Quest("BuildTower").CompletionState);
        // Claiming adds exactly 100 to the amount read before the stat was reported.
        Assert.Equal(before + 100, Tickets());
        Assert.False(Refs.MiniQuestUI.GetComponent<PanelMiniQuest>().NotificationObj.activeSelf);
        // A claimed quest cannot be claimed again.
        Assert.False(Player.GetComponent<QuestManager>().ClaimQuest(Quest("BuildTower")));
        // The refused second claim leaves the amount at +100.
        Assert.Equal(before + 100, Tickets());
    }

    [Fact]
    public void ChallengeButtonCountsTheServersChallengesAndOpensTheirList()
    {
        NewPlayer("challenge");
        // The challenge list arrives from the server after the boot; only once both keys are
        // loaded does the button's count label read 2.
        Assert.True(Servers.RunUntil(() => ChallengeManager.instance.AllChallengeKeys.Count == 2), Servers.LogText);
        Assert.Equal("2", GameObject.Find("ButtonChallenges/Notification/Count").GetComponent<UILabel>().text);

        Scenes.Run("click " + Panels + "ButtonChallenges");
        GameObject panel = Refs.ChallengePanel.gameObject;
        Assert.True(Servers.RunUntil(() => panel.GetComponentsInChildren<ChallengeListEntry>().Length == 2), Servers.LogText);
        // Entries are picked by their displayed name, so the test does not rest on the order they
        // were made in.
        ChallengeListEntry first = System.Array.Find(panel.GetComponentsInChildren<ChallengeListEntry>(), e => e.nameLabel.text == "First Strike");
        Assert.NotNull(first);
        // No star yet: each rating shows its rewards (250 tickets at one star, 5 caps at three).
        Assert.Equal("+250", first.rewardBlocks[0].labels[0].text);
        // The two-star block has no reward, so its first label is hidden.
        Assert.False(first.rewardBlocks[1].labels[0].gameObject.activeSelf);
        Assert.Equal("+5", first.rewardBlocks[2].labels[0].text);
    }

    [Fact]
    public void AttemptLoadsTheChallengesRulesAndStartsTheAttackOnItsBase()
    {
        NewPlayer("chalplay");
        Assert.True(Servers.RunUntil(() => ChallengeManager.instance.AllChallengeKeys.Count == 2), Servers.LogText);
        Scenes.Run("click " + Panels + "ButtonChallenges");
        GameObject panel = Refs.ChallengePanel.gameObject;
        Assert.True(Servers.RunUntil(() => panel.GetComponentsInChildren<ChallengeListEntry>().Length == 2), Servers.LogText);
        ChallengeListEntry quick = System.Array.Find(panel.GetComponentsInChildren<ChallengeListEntry>(), e => e.nameLabel.text == "Quick Win");

        // Tap reports whether UICamera.Click accepted the attempt button.
        Assert.True(Scenes.Tap(quick.transform.Find("ButtonAttempt").gameObject));
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING), Servers.LogText);
        Assert.Equal("Challenge_0002", ChallengeManager.CurrentChallengeKey);
        Assert.False(panel.activeSelf);
        // Its rules (win; fail past two minutes) are in force for this battle.
        Assert.True(ActiveChallengeManager.instance.IsActive);
        Assert.Equal(2, ActiveChallengeManager.instance.ChallengeEvaluators[0].currentRules.Count);
        // An absolute TimeUsed of 121 is one second past the two-minute limit of 120 s, and it
        // sets the evaluator's failed flag at once.
        ActiveChallengeManager.ChallengeEventAbsolute(ChallengeRule.RuleValueTypes.TimeUsed, string.Empty, 121);
        Assert.True(ActiveChallengeManager.instance.ChallengeEvaluators[0].failed);

        // Failing ends the battle; home again (from the summary), the attempt's stars are rated and rewarded.
        int tickets = Tickets();
        // The ticket amount is taken before returning home, so the +500 counts only what the
        // rating awards.
        Assert.True(Servers.RunUntil(() => Refs.CombatSummary.activeSelf), Servers.LogText);
        Scenes.Run("click ButtonSummaryClose");
        // The longer 40 s limit covers the whole trip back to the base.
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !ActiveChallengeManager.instance.IsActive, 40f), Servers.LogText);
        // Even after failing, the attempt is saved with a rating of 2.
        Assert.Equal(2, ChallengeManager.instance.GetChallengeData("Challenge_0002").SaveData.rating);
        Assert.Equal(tickets + 500, Tickets());
    }

    [Fact]
    public void StarsBeyondTheSavedRatingGrantTheirRewardsOnce()
    {
        NewPlayer("chalstars");
        Assert.True(Servers.RunUntil(() => ChallengeManager.instance.AllChallengeKeys.Count == 2), Servers.LogText);
        ChallengeManager.ChallengeData cd = ChallengeManager.instance.GetChallengeData("Challenge_0001");
        ActiveChallengeManager active = ActiveChallengeManager.instance;
        int tickets = Tickets();

        // One rule set, lost: a single set counts two stars anyway (250 tickets for the first).
        active.Init(new List<ChallengeRuleSet> { new ChallengeRuleSet() }, cd);
        active.FinishReturnFromAttack();
        Assert.Equal(2, cd.SaveData.rating);
        Assert.Equal(tickets + 250, Tickets());
        Assert.False(active.IsActive);

        // The same two stars again give nothing more.
        active.Init(new List<ChallengeRuleSet> { new ChallengeRuleSet() }, cd);
        // The saved rating is already 2, so no new star is earned and the amount stays at +250.
        active.FinishReturnFromAttack();
        Assert.Equal(tickets + 250, Tickets());
    }

    static DailyRewardManager Daily { get { return Player.GetComponent<DailyRewardManager>(); } }

    static Task DailyTask()
    {
        List<Task> tasks = new List<Task>();
        Daily.ReportPendingTasks(tasks);
        // Null unless exactly one pending task is reported, so none or two tasks fail the later
        // NotNull checks.
        return tasks.Count == 1 ? tasks[0] : null;
    }

    [Fact]
    public void DailyRewardPopsUpAtLoadAndComesBackADayLater()
    {
        NewPlayer("daily");
        DailyRewardUI ui = Daily.DRUI;
        CardInfo card = Daily.CardToGive;
        Assert.True(Servers.RunUntil(() => ui.gameObject.activeSelf), Servers.LogText);
        // The new player already holds MaxCards of that card: the panel says so and gives none.
        Assert.True(ui.ExceptionText.activeSelf);
        Assert.Equal(1, CardInventory.instance.GetCardCount(card));
        // The next reward is due 24 hours from now, checked within 0.1 h, which is six minutes,
        // either side.
        Assert.InRange((DailyTask().CompletesAtWhatTime - System.DateTime.UtcNow).TotalHours, 23.9, 24.1);

        Scenes.Run("click " + Panels + "PanelDailyReward/ButtonClose");
        Assert.True(Servers.RunUntil(() => !ui.gameObject.activeSelf), Servers.LogText);

        // A day later (the task done) with the card used up, the next load gives the card.
        CardInventory.instance.ConsumeCard(card);
        int saves = Saves();
        // Marking the task complete stands in for the day passing; the LoadComplete message then
        // repeats what a load sends.
        Daily.TaskComplete(DailyTask());
        Daily.SendMessage("LoadComplete");
        Assert.True(Servers.RunUntil(() => ui.gameObject.activeSelf), Servers.LogText);
        Assert.True(ui.MainText.activeSelf);
        Assert.Equal(1, CardInventory.instance.GetCardCount(card));
        Assert.NotNull(DailyTask());

        // The task is saved: the next process does not pop the reward up again.
        Reboot(saves);
        Assert.NotNull(DailyTask());
        // The condition never holds, so this just runs half a second of frames to give a wrongly
        // shown popup time to appear; the result is ignored.
        Servers.RunUntil(() => false, 0.5f);
        Assert.False(Daily.DRUI.gameObject.activeSelf);
    }

    static LeaderboardElement Row(string name)
    {
        // Null until the board has a row whose display name matches.
        return System.Array.Find(Refs.Leaderboard.GetComponentsInChildren<LeaderboardElement>(), r => r.DisplayNameLabel.text == name);
    }

    [Fact]
    public void LeaderboardShowsThePlayerTheClanMembersAndTheClans()
    {
        NewPlayer("board");
        // A name puts the player on the boards by name.
        Run(UberNet.UpdateDisplayName("Board"));
        // Read only after UpdateDisplayName has run to its end, so it holds the name just set.
        string me = UberNet.DisplayName;
        // The medals an attack writes, and a clan of one.
        Run(MedalManager.WriteMedalStats());
        ClanManager clans = Player.GetComponent<ClanManager>();
        // Six random hex characters keep the clan name unique even when the server was already
        // running with earlier data.
        string clanName = "Board" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
        Run(clans.CreateClan(clanName, ClanInviteMode.Public, new UberNet.StringWrapper()));
        Assert.True(clans.HasMyClan, Servers.LogText);
        // The next launch finds the player's rank.
        Reboot();
        Assert.True(Servers.RunUntil(() => LeaderboardDivisionManager.GetRankIndex() >= 0), Servers.LogText);

        Scenes.Run("click ButtonBattle");
        Scenes.Run("click AttackUI/ButtonLeaderboard");
        Assert.True(Servers.RunUntil(() => Row(me) != null), Servers.LogText);
        Assert.Equal(MedalManager.CurrentPlayerMedals.ToString(), Row(me).ValueLabel.text);

        Scenes.Run("click Leaderboard/Tabs/TabMYCLAN");
        // As the clan's only member, the player must rank first.
        Assert.True(Servers.RunUntil(() => Row(me) != null && Row(me).RankLabel[0].text == "1"), Servers.LogText);

        Scenes.Run("click Leaderboard/Tabs/TabGLOBALCLANS");
        Assert.True(Servers.RunUntil(() => Row(clanName) != null), Servers.LogText);
        // A clan of one shows its single member's medals as its value.
        Assert.Equal(MedalManager.CurrentPlayerMedals.ToString(), Row(clanName).ValueLabel.text);
    }

    [Fact]
    public void FirstRankedLoadOpensTheLeaguePanelOnceAndSavesTheDivision()
    {
        // A new player is ranked (at 0 medals on the server's board) from its first load.
        NewPlayer("league");
        PanelLeague league = Refs.LeaguePanel;
        Assert.True(Servers.RunUntil(() => league.gameObject.activeSelf), Servers.LogText);
        int rank = LeaderboardDivisionManager.GetRankIndex();
        Assert.True(rank >= 0);
        Assert.Equal(LeaderboardDivisionManager.GetDivisionString(rank), league.LeagueLoc.GetComponentInChildren<LeagueIcon>().LeagueNumberLabel.text);
        Assert.Equal(MedalManager.CurrentPlayerMedals.ToString(), league.MedalLabel.text);
        Scenes.Run("click LeaguePanel/ButtonClose");
        Assert.True(Servers.RunUntil(() => !league.gameObject.activeSelf), Servers.LogText);

        // The division goes with the next save: the same division on the next load opens nothing.
        int saves = Saves();
        // The division is stored only by this explicit save, taken after the panel closed.
        Player.GetComponent<PlayerManager>().Save();
        Reboot(saves);
        Assert.True(Servers.RunUntil(() => LeaderboardDivisionManager.GetRankIndex() >= 0), Servers.LogText);
        // One second of frames gives the panel time to open if it wrongly would.
        Servers.RunUntil(() => false, 1f);
        Assert.False(Refs.LeaguePanel.gameObject.activeSelf);
    }
}
