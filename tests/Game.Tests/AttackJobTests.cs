/*
 * Plays attack and shield flows from the battle and shield buttons of a booted game. Click sends a
 * scene command and runs three short frames, and Until waits on a condition with the server log as
 * its failure message. Shield calls to the server are coroutines; Then chains each one to a
 * callback that sets a flag, and the test waits on that flag. Run also waits until no save is in
 * progress. Player amounts are read from currency components, with CREDITS as caps and WOOD as
 * tickets.
 */
using UnityEngine;
using Xunit;

// Attacking and shields, from the player's input in the start's scene.
public class AttackJobTests
{
    /// <summary>
    /// The references are looked up on every read, so they follow the scene of the latest boot.
    /// </summary>
    static UIPanelReferences Refs { get { return GameObject.Find("Player").GetComponent<UIPanelReferences>(); } }

    // The player's click, then a few frames as the player looks at the result.
    static void Click(string path)
    {
        Scenes.Run("click " + path);
        // Three frames of 0.05 seconds each, 0.15 seconds in all.
        for (int i = 0; i < 3; i++)
            Engine.Frame(0.05f);
    }

    static void Until(System.Func<bool> done)
    {
        Assert.True(Servers.RunUntil(done), Servers.LogText);
    }

    // A new device's player, its starting base loaded.
    static PlayerManager NewPlayer(string device)
    {
        // Unlike AccountJobTests.Boot, this does not reset the static flags first.
        Servers.Fresh(device);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    // Boots a new player and starts the campaign attack on NPCBase0 from the battle menu.
    static PlayerManager NpcAttack(string device)
    {
        PlayerManager pm = NewPlayer(device);
        Click("ButtonBattle");
        Click("ButtonAttackNPC");
        // The game mode alone is not enough; the attack panel must also be showing.
        Until((() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf));
        return pm;
    }

    [Fact]
    public void EndedAttackShowsTheSummaryAndReturnsHome()
    {
        PlayerManager pm = NpcAttack("end-attack");
        Click("ButtonEndAttack");
        Click("ButtonEndAttackConfirm");
        Until((() => Refs.CombatSummary.activeSelf));
        // While the summary is open the game is still in attacking mode; only closing the summary
        // returns home.
        Assert.Equal(PlayerManager.EGameMode.ATTACKING, PlayerManager.CurrentGameMode);
        Click("ButtonSummaryClose");
        Until((() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen()));
        // One completed attack is counted, and the home base's 8 buildings are back in place of
        // the NPC base's 4.
        Assert.Equal(1, StatManager.GetStatValueStatic(GameStat.EStats.CompletedAttacks));
        Assert.Equal(8, pm.Buildings.Count);
    }

    [Fact]
    public void BattleMenuThenCampaignAttackLoadsTheNpcBase()
    {
        PlayerManager pm = NewPlayer("campaign");
        Click("ButtonBattle");
        Assert.True(Refs.AttackUI.activeSelf);
        // A new player's campaign starts at base 1.
        Assert.Equal("1", Refs.AttackUI.GetComponent<AttackUI>().BaseNumLabel.text);
        // Testing one's own base is a debug build's button, hidden in this release build.
        Assert.False(Refs.AttackUI.GetComponent<AttackUI>().AttackSelfButton.activeSelf);
        // The menu closes by the back key (not opening the exit panel) and by its close button.
        Commands.Run("key Escape");
        Engine.Frame(0.05f);
        // The back key closed the menu without opening the exit panel.
        Assert.False(Refs.AttackUI.activeSelf);
        Assert.False(Refs.ExitPanel.activeSelf);
        Click("ButtonBattle");
        Click("AttackUI/ButtonClose");
        Assert.False(Refs.AttackUI.activeSelf);
        Click("ButtonBattle");
        // Multiplayer needs a display name: without one the login panel opens instead.
        Click("MultiPlayerButton");
        Assert.True(Refs.LoginPanel.activeSelf);
        Assert.False(Refs.AttackUI.activeSelf);
        Click("ButtonBattle");
        Click("ButtonAttackNPC");
        Until((() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf));
        Assert.False(Refs.AttackUI.activeSelf);
        // The NPC base replaces the home base: four buildings instead of eight.
        Assert.Equal(4, pm.Buildings.Count);
    }

    static int Caps(PlayerManager pm) { return pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount; }

    static System.Collections.Generic.List<UberNet.ShieldInfo> ServerShields()
    {
        var shields = new System.Collections.Generic.List<UberNet.ShieldInfo>();
        bool done = false;
        // Passes null as the id, where ClearShields passes a player's id. The coroutine fills the
        // list, which is read only after done is set.
        UberNet.CoroutineHost.StartCoroutine(Then(UberNet.GetShields(shields, null), () => done = true));
        Until(() => done);
        return shields;
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, System.Action next)
    {
        // Yielding the Coroutine returned by StartCoroutine makes this routine wait until first
        // has finished, so next runs after first ends rather than when it starts.
        yield return UberNet.CoroutineHost.StartCoroutine(first);
        next();
    }

    [Fact]
    public void BuyShieldPaysCapsAddsTheShieldAndStartsTheCooldown()
    {
        PlayerManager pm = NewPlayer("buy-shield");
        ShieldManager shields = pm.GetComponent<ShieldManager>();
        Click("ShieldButton");
        Assert.True(Refs.ShieldBuyPanel.gameObject.activeSelf);
        Click("ButtonShield1Day");
        Until(() => shields.ShieldExpiration != null && !PanelBlockingDialog.IsOpen());
        // A one-day shield expires between 23.9 and 24 hours from the server clock, which allows
        // for the time passed since the purchase.
        Assert.InRange((shields.ShieldExpiration.Value - UberNet.UtcNow).TotalHours, 23.9, 24);
        // Caps end at 900, and the cooldown is keyed by the shield's length in seconds, 86400 (24
        // × 3600).
        Assert.Equal(900, Caps(pm));
        Assert.True(shields.Cooldowns.ContainsKey("86400"));
        Assert.Single(ServerShields());
        // A shield up (and the cooldown) refuses a second purchase.
        Click("ButtonShield1Day");
        // The second click gets a full second of frames. Caps and the single shield on the server
        // stay unchanged.
        Servers.RunUntil(() => false, 1f);
        Assert.Equal(900, Caps(pm));
        Assert.Single(ServerShields());
        // The shop closes by the back key and by its button.
        Commands.Run("key Escape");
        Until(() => !Refs.ShieldBuyPanel.gameObject.activeSelf);
        Click("ShieldButton");
        Assert.True(Refs.ShieldBuyPanel.gameObject.activeSelf);
        Click("ShieldBuyPanel/ButtonClose");
        Assert.False(Refs.ShieldBuyPanel.gameObject.activeSelf);
    }

    [Fact]
    public void ShieldCheckAtLoadKeepsOnlyTheLongestShield()
    {
        NewPlayer("shield-check");
        // Four shields are added one after another, each awaited before the next starts.
        foreach (int seconds in new[] { 3600, 7200, -1, 1800 })
        {
            bool added = false;
            UberNet.CoroutineHost.StartCoroutine(Then(UberNet.AddShield(seconds), () => added = true));
            Until(() => added);
        }
        Assert.Equal(4, ServerShields().Count);
        // Reset and NewProcess are followed by a boot with no Fresh call in between, and that load
        // runs the shield check.
        Engine.Reset();
        Servers.NewProcess();
        PlayerManager pm = Servers.Boot();
        ShieldManager manager = pm.GetComponent<ShieldManager>();
        // Only one of the four shields may remain on the server, with its expiry 110 to 120
        // minutes ahead. The 7200-second shield is 120 minutes long, less the time the test has
        // spent since adding it.
        Until(() => manager.ShieldExpiration != null && ServerShields().Count == 1);
        Assert.InRange((manager.ShieldExpiration.Value - UberNet.UtcNow).TotalMinutes, 110, 120);
        Until(() => Refs.ShieldButton.GetComponent<ButtonShield>().TimerLabel.text.Length > 0);
    }

    static void Run(System.Collections.IEnumerator routine)
    {
        bool done = false;
        UberNet.CoroutineHost.StartCoroutine(Then(routine, () => done = true));
        // Does not return while UberNet still counts a save in progress, as well as waiting for
        // the routine itself.
        Until(() => done && UberNet.performingSaveCount == 0);
    }

    // A player with a saved base on the server, then a new attacker with a display name; returns the first one's id.
    static string DefenderThenAttacker(string device, out PlayerManager attacker)
    {
        NewPlayer(device + "def");
        string defender = UberNet.GetUberId();
        // Display names are built from the first six characters of the id, so they change from run
        // to run.
        Run(UberNet.UpdateDisplayName("Def" + defender.Substring(0, 6)));
        attacker = NewPlayer(device + "att");
        Run(UberNet.UpdateDisplayName("Atk" + UberNet.GetUberId().Substring(0, 6)));
        return defender;
    }

    static int Tickets(PlayerManager pm) { return pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount; }

    [Fact]
    public void MatchmadeAttackNextOpponentThenEndReachesTheDefender()
    {
        PlayerManager pm;
        // Waiting for "Save complete" in the log puts this base on the server before matchmaking
        // starts.
        NewPlayer("other-target"); // another target for the next opponent, once its base is saved
        Until(() => Servers.LogText.Contains("Save complete"));
        DefenderThenAttacker("matchmade", out pm);
        // The attacker's tickets: what its full generator holds.
        Scenes.Collect();
        // After Collect the attacker holds 1000 tickets.
        Assert.Equal(1000, Tickets(pm));
        Click("ButtonBattle");
        Click("MultiPlayerButton");
        Click("AttackEnemyButton");
        AttackingArmyManager army = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf);
        Assert.False(string.IsNullOrEmpty(army.AttackData.BaseUberId));
        Assert.NotEqual(UberNet.GetUberId(), army.AttackData.BaseUberId);
        // Each opponent costs 50 tickets on the server: 1000 after collecting, 950 for the first
        // match and 900 after Next.
        Assert.Equal(950, UberNet.GetServerCurrency("TK"));
        // The next opponent, paid again, before any card is played.
        string first = army.AttackData.BaseUberId;
        Click("NextAttackButton");
        Until(() => UberNet.GetServerCurrency("TK") == 900 && Refs.PanelAttack.activeSelf && army.AttackData.BaseUberId != first);
        // Escape asks to end; the summary, then home.
        Commands.Run("key Escape");
        Engine.Frame(0.05f);
        Click("ButtonEndAttackConfirm");
        Until(() => Refs.CombatSummary.activeSelf);
        Click("ButtonSummaryClose");
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen());
        // Back home, the local ticket count matches the server's 900.
        Assert.Equal(900, Tickets(pm));
    }

    [Fact]
    public void RevengeOnAShieldedPlayerShowsItsDialogElseAttacksFree()
    {
        PlayerManager pm;
        string defender = DefenderThenAttacker("revenge", out pm);
        // LanritroId carries the defender's id; the display name here is a fixed value.
        var revenge = new SavedDefenseData.DefenseData { LanritroId = defender, DisplayName = "Def" };
        // A 600-second shield on the defender makes the first revenge attempt fail.
        Run(UberNet.AddShield(600, defender));
        Refs.AttackList.RevengeAttack(revenge);
        PanelConfirmDialog dialog = Refs.ConfirmDialog.GetComponent<PanelConfirmDialog>();
        Until(() => dialog.TitleLabel.text == "AttackErrorPlayerIsShieldedTitle");
        // The refusal leaves the game in normal mode.
        Assert.Equal(PlayerManager.EGameMode.NORMAL, PlayerManager.CurrentGameMode);
        Click("ButtonConfirm");
        Until(() => !PanelConfirmDialog.IsOpen());
        Run(ClearShields(defender));
        Refs.AttackList.RevengeAttack(revenge);
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf);
        Assert.Equal(defender, GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().AttackData.BaseUberId);
        // No Collect runs in this test, yet the attack is under way while the server's TK is 0, so
        // the revenge attack took no tickets.
        Assert.Equal(0, UberNet.GetServerCurrency("TK"));
    }

    static System.Collections.IEnumerator ClearShields(string id)
    {
        var shields = new System.Collections.Generic.List<UberNet.ShieldInfo>();
        yield return UberNet.CoroutineHost.StartCoroutine(UberNet.GetShields(shields, id));
        // Shields are listed first and then removed one at a time, each removal awaited before the
        // next.
        foreach (UberNet.ShieldInfo s in shields)
            yield return UberNet.CoroutineHost.StartCoroutine(UberNet.RemoveShield(s.ID));
    }

    [Fact]
    public void InterruptedAttackIsSettledAtTheNextLoad()
    {
        PlayerManager pm = NpcAttack("interrupted");
        CardInfo gun = CardLibrary.StringToCardChecked("CardStructGun1");
        // What the live upload (UpdateAttackImpl) leaves in the player's save, then the app dies mid-attack.
        IncrementalAttackData iad = new IncrementalAttackData("AttackData");
        iad.tickets = 25;
        iad.usedCards.Cards.Add("CardStructGun1", 1);
        JSONSerializeOut json = new JSONSerializeOut();
        json.BeginSerializeOut();
        iad.Serialize(json);
        string data;
        json.EndSerializeOut(out data);
        bool sent = false;
        UberNet.CoroutineHost.StartCoroutine(Then(UberNet.UpdateCurrentPlayerData("{ \"Data\": { \"AttackData\": " + data + "} }"), () => sent = true));
        Until(() => sent);
        // The player's process restarts while the attack was never ended.
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        // At the next load the saved attack is settled: the player has 25 tickets and no gun card
        // in the inventory.
        Assert.Equal(25, Tickets(pm));
        Assert.Equal(0, CardInventory.instance.GetCardCount(gun));
    }
}
