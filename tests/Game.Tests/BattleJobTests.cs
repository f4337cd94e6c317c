using UnityEngine;
using Xunit;

// The path tiles, the battle and its live upload, from the player's input in the start's scene.
public class BattleJobTests
{
    static UIPanelReferences Refs { get { return GameObject.Find("Player").GetComponent<UIPanelReferences>(); } }

    static void Until(System.Func<bool> done, float seconds = 20f)
    {
        Assert.True(Servers.RunUntil(done, seconds), Servers.LogText);
    }

    static PlayerManager NewPlayer(string device)
    {
        Servers.Fresh(device);
        Servers.NewProcess();
        return Servers.Boot();
    }

    static ApproachTile Tile(int i) { return GameObject.Find("ApproachTiles/Tile" + i).GetComponent<ApproachTile>(); }

    // The player's own save as the server holds it.
    static string ServerSave()
    {
        UberNet.LoadedGameData data = new UberNet.LoadedGameData();
        UberNet.CoroutineHost.StartCoroutine(UberNet.LoadGame(data));
        Until(() => data.SaveData != null || data.bFailed);
        return data.SaveData.Replace(" ", "");
    }

    [Fact]
    public void EditModeTileClickExtendsThePathAndLeavingSavesIt()
    {
        NewPlayer("path-edit");
        // The starting path: the middle row from the edge (Tile4) to the base (Tile1), a spawner on Tile4.
        Assert.True(Tile(1).PathMode && Tile(4).PathMode && Tile(4).IsSpawner);
        Until(() => ServerSave().Contains("\"EncodedTiles\":\"0A20\""));
        // Outside edit mode a click does nothing.
        Scenes.Run("click ApproachTiles/Tile3");
        Assert.False(Tile(3).PathMode);
        Scenes.Run("click ToggleIconEditMode(Clone)");
        Scenes.Run("click ApproachTiles/Tile3");
        Assert.True(Tile(3).PathMode && Tile(3).IsSpawner && !Tile(4).IsSpawner);
        Scenes.Run("click ToggleIconNormal(Clone)");
        Until(() => ServerSave().Contains("\"EncodedTiles\":\"0A340\""));
        AttackerSpawnPoint spawner = GameObject.Find("ApproachTiles/Navigation").GetComponentInChildren<AttackerSpawnPoint>();
        Assert.Equal(Tile(3).gameObject, spawner.OwningTile);
        Assert.Equal(3, spawner.PathNodes.Count);
    }

    [Fact]
    public void CuttingThePathClearsTheCutOffPartAndAnOverlapKeepsEditMode()
    {
        NewPlayer("path-cut");
        ConstructionToggle toggle = GameObject.Find("ConstructionToggle").GetComponent<ConstructionToggle>();
        Scenes.Run("click ToggleIconEditMode(Clone)");
        Scenes.Run("click ApproachTiles/Tile3");
        // Taking out the middle tile leaves Tile3 cut off from the base: it goes too; Tile1 is the spawner now.
        Scenes.Run("click ApproachTiles/Tile4");
        Assert.False(Tile(4).PathMode || Tile(3).PathMode);
        Assert.True(Tile(1).IsSpawner);
        // A building left on another: leaving is refused with the reason shown, until it is moved back.
        GameObject storage = GameObject.Find("WoodStorage1(Clone)");
        Vector3 home = storage.transform.position;
        storage.transform.position = GameObject.Find("HouseTech1(Clone)").transform.position;
        Scenes.Run("click ToggleIconNormal(Clone)");
        Assert.True(toggle.IsEditMode());
        Assert.Equal("BuildingPlacementOverlap", Refs.ConstructionFailurePanel.labels[0].text);
        Assert.True(Refs.ConstructionFailurePanel.gameObject.activeSelf);
        storage.transform.position = home;
        Scenes.Run("click ToggleIconNormal(Clone)");
        Assert.False(toggle.IsEditMode() || Refs.ConstructionFailurePanel.gameObject.activeSelf);
    }

    // Frames of a tenth of a second (units walk 2 units a frame) until the condition holds.
    static void Battle(System.Func<bool> done, float seconds = 60f)
    {
        for (float t = 0f; !done(); t += 0.1f)
        {
            Assert.True(t < seconds, Servers.LogText);
            Engine.Frame(0.1f);
        }
    }

    static AttackingArmyManager Army { get { return GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>(); } }

    // A new player (its starting hand has unit cards, its card vault the card limit) starts the campaign attack from the battle menu.
    static PlayerManager NpcAttackWithASoldier(string device)
    {
        PlayerManager pm = NewPlayer(device);
        Scenes.Run("click ButtonBattle");
        Engine.Frame(0.05f);
        Scenes.Run("click ButtonAttackNPC");
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf);
        Engine.Frame(0.05f);
        return pm;
    }

    [Fact]
    public void SoldierFromTheSpawnerWalksThePathDestroysTheBaseAndLoots()
    {
        PlayerManager pm = NpcAttackWithASoldier("soldier");
        AttackerSpawnPoint spawner = Army.SelectedSpawner.GetComponent<AttackerSpawnPoint>();
        Assert.Equal(new Vector3(-270f, 1f, 0f), spawner.transform.position);
        Scenes.Run("click PanelCardHandUI/CardList/CardTechSoldier1");
        Battle(() => Army.ActiveDeployedUnits.Count == 1);
        GameObject unit = Army.ActiveDeployedUnits[0];
        Assert.Equal(1, StatManager.GetStatValueStatic(GameStat.EStats.UnitsBuilt));
        // Past the path's last node (the base's edge) the unit's building AI takes over.
        Battle(() => unit.transform.position.x > -210f);
        Assert.True(unit.GetComponent<BuildingAttackerAI>().enabled);
        Battle(() => Refs.CombatSummary.activeSelf);
        Assert.True(Army.AttackData.AllCriticalBuildingsDestroyed);
        Assert.True(GameObject.Find("CommandCenter(Clone)").GetComponent<BuildingInfo>().IsDead());
        // The storage fell first (the nearest): its lost-and-found tickets are the loot, and the command center's card;
        // both are brought home.
        Assert.True(GameObject.Find("WoodStorage1(Clone)").GetComponent<BuildingInfo>().IsDead());
        int loot = pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).AttackResourcesGained;
        Assert.Equal(100, loot);
        Assert.Single(Army.AttackData.LootedBuilding);
        // The victory banner, tapped, goes on to the summary, which shows the card played.
        PanelCombatSummary summary = Refs.CombatSummary.GetComponent<PanelCombatSummary>();
        Battle(() => summary.VictorySubObj.activeSelf);
        Scenes.Run("click PanelCombatSummary/VictorySubObj");
        Assert.Equal("CardTechSoldier1", summary.CardsUsedGridObj.GetComponentInChildren<CardPackCard>().GetCardInfo().name);
        Scenes.Run("click ButtonSummaryClose");
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen());
        Assert.Equal(loot, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount);
        Assert.Equal(3 + 1, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardGrantTickets1")));
    }

    [Fact]
    public void AtTheBattlesCardLimitTheUnitCardStaysInTheHand()
    {
        NpcAttackWithASoldier("card-limit");
        CardInventory.instance.CardMaximum = 0;
        Scenes.Run("click PanelCardHandUI/CardList/CardTechSoldier1");
        for (int i = 0; i < 30; i++)
            Engine.Frame(0.1f);
        Assert.Empty(Army.ActiveDeployedUnits);
        Assert.Equal(3, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1")));
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, System.Action next)
    {
        yield return UberNet.CoroutineHost.StartCoroutine(first);
        next();
    }

    static void Run(System.Collections.IEnumerator routine)
    {
        bool done = false;
        UberNet.CoroutineHost.StartCoroutine(Then(routine, () => done = true));
        Until(() => done && UberNet.performingSaveCount == 0);
    }

    // What the server holds for another player, and that player's shields.
    static string ServerData(string id)
    {
        UberNet.LoadedGameData data = new UberNet.LoadedGameData();
        Run(UberNet.GetObservedPlayerData(id, data));
        return data.SaveData;
    }

    static int ServerShields(string id)
    {
        var shields = new System.Collections.Generic.List<UberNet.ShieldInfo>();
        Run(UberNet.GetShields(shields, id));
        return shields.Count;
    }

    [Fact]
    public void LiveUploadReachesTheDefenderAndLootGrantsItAShield()
    {
        // A defender with the tickets it collected from its generator, saved on the server.
        PlayerManager pm = NewPlayer("live-defender");
        string defender = UberNet.GetUberId();
        Scenes.Collect();
        pm.Save();
        Until(() => UberNet.performingSaveCount == 0 && ServerData(defender).Contains("\"Amount\":1000"));
        // Its attacker takes revenge, with a soldier card.
        pm = NewPlayer("live-attacker");
        string attacker = UberNet.GetUberId();
        Run(UberNet.UpdateDisplayName("Atk" + attacker.Substring(0, 6)));
        int medals = MedalManager.CurrentPlayerMedals;
        Until(() => LeaderboardDivisionManager.GetRankIndex() >= 0); // the division paying the reward
        Refs.AttackList.RevengeAttack(new SavedDefenseData.DefenseData { LanritroId = defender, DisplayName = "Def" });
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && Refs.PanelAttack.activeSelf);
        Engine.Frame(0.05f);
        Assert.Equal(0, ServerShields(defender));
        Scenes.Run("click PanelCardHandUI/CardList/CardTechSoldier1");
        // The card played is uploaded a second later: the attacker's AttackData and the defender's live entry.
        Battle(() => Army.ActiveDeployedUnits.Count == 1);
        Until(() => ServerData(attacker).Replace(" ", "").Contains("\"usedcards\":{\"CardTechSoldier1\":1}") && ServerData(defender).Contains("3rdParty_" + attacker));
        Assert.False(Army.AttackTerminationInProgress);
        // Hits on the storage and the generator take their tickets: the first loot threshold shields the defender.
        Attackable storage = GameObject.Find("WoodStorage1(Clone)").GetComponent<Attackable>();
        Battle(() => storage.CurrentHealth < storage.MaxHealth);
        Until(() => ServerShields(defender) > 0);
        Assert.False(Army.AttackTerminationInProgress);
        // The base falls; at home the division's reward is paid and both players' medals have moved.
        Battle(() => Refs.CombatSummary.activeSelf);
        int loot = pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).AttackResourcesGained;
        Scenes.Run("click ButtonSummaryClose");
        Until(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen());
        Assert.Equal(loot + 100, pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).Amount);
        int won = MedalManager.CurrentPlayerMedals - medals;
        var board = new System.Collections.Generic.List<UberNet.LeaderboardEntryData>();
        Run(UberNet.GetGlobalLeaderboard("Medals", board, 0, defender, 1));
        Assert.InRange(won, 20, 29);
        Assert.Equal(medals - won, board[0].Value); // both started with a new player's medals
    }
}
