using UnityEngine;
using Xunit;

// Issue 12: currency, cards and super units (jobs D1-D4, E1-E6), and issue 18 M2 (catalogue items), from the start's scene.
public class CardsJobTests
{
    const int TK = (int)GameCurrencyComponent.CurrencyTypes.WOOD, BC = (int)GameCurrencyComponent.CurrencyTypes.CREDITS;

    static PlayerManager Boot(string name)
    {
        Servers.Fresh(name);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    static int Amount(PlayerManager pm, int type) { return pm.getCurrencyComponent(type).Amount; }

    static void Load(ISerializable part, string json)
    {
        JSONSerializeIn ctx = new JSONSerializeIn();
        ctx.BeginSerializeIn(json);
        part.Serialize(ctx);
    }

    // A built building on the main grid, read in as PlayerManager loads one, then brought online.
    static GameObject Place(PlayerManager pm, string name, int x = 2)
    {
        GameObject prefab = (GameObject)Resources.Load(name);
        GameObject go = NGUITools.AddChild(GameObject.Find("BuildingContainer"), prefab);
        go.GetComponent<BuildingInfo>().Prefab = prefab;
        pm.BroadcastMessage("AddBuilding", go);
        Load(go.GetComponent<BuildingInfo>(), "{ \"bIsBuilt\": true, \"bHealthDepleted\": false, \"position\": { \"px\": 0, \"py\": 0, \"pz\": 0, \"rx\": 0, \"ry\": 0, \"rz\": 0, \"rw\": 1 } }");
        Load(go.GetComponent<BuildingPlacement>(), "{ \"GridX\": " + x + ", \"GridZ\": 2, \"rotations\": 0, \"GridName\": \"BuildGridMain\" }");
        go.BroadcastMessage("PostLoadBuilding", go);
        go.BroadcastMessage("SetBuildingOnline", true);
        return go;
    }

    [Fact]
    public void D1_CollectFromGeneratorGivesTicketsAndXPAndSaves()
    {
        PlayerManager pm = Boot("d1");
        Place(pm, "TicketGenerator1");
        long xp = ExperienceManager.TotalExperience;
        System.Threading.Thread.Sleep(2100);
        Engine.Frame(0.05f);
        Commands.Run("click BuildingContainer/TicketGenerator1(Clone)");
        Assert.Equal(1000, Amount(pm, TK));
        Assert.Equal(xp + 20, ExperienceManager.TotalExperience);
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 1000), Servers.LogText);
    }

    [Fact]
    public void D1_CollectIsCappedByStorageAndKeepsTheRest()
    {
        PlayerManager pm = Boot("d1cap");
        GameObject gen = Place(pm, "TicketGenerator1");
        pm.getCurrencyComponent(TK).Maximum = 300;
        // Too little stored yet, then away from home: a click collects nothing.
        gen.SendMessage("OnClick");
        System.Threading.Thread.Sleep(2100);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.VISITING;
        gen.SendMessage("OnClick");
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        Assert.Equal(0, Amount(pm, TK));
        gen.SendMessage("OnClick");
        Assert.Equal(300, Amount(pm, TK));
        // Full storage: nothing moves, the stored 700 stay for later.
        gen.SendMessage("OnClick");
        Assert.Equal(300, Amount(pm, TK));
        pm.getCurrencyComponent(TK).Maximum = 100000;
        gen.SendMessage("OnClick");
        Assert.Equal(1000, Amount(pm, TK));
    }

    [Fact]
    public void D2_TappingTheMonkeyGivesCapsOnTheServerOnce()
    {
        PlayerManager pm = Boot("d2");
        BadMonkeyManager.instance.TaskComplete(null);
        GameObject monkey = GameObject.Find("BottleGenerator/BadMonkey(Clone)");
        monkey.GetComponent<BadMonkey>().TicketWeight = 0;
        Commands.Run("click BottleGenerator/BadMonkey(Clone)");
        Commands.Run("click BottleGenerator/BadMonkey(Clone)");
        Assert.Equal(1005, Amount(pm, BC));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1005), Servers.LogText);
        // It runs off and is gone after its lifetime.
        Assert.True(Servers.RunUntil(() => monkey == null, 12f));
    }

    [Fact]
    public void D2_TicketDropsAndBottlesOnFreeSpots()
    {
        PlayerManager pm = Boot("d2t");
        GameObject drop = NGUITools.AddChild(GameObject.Find("FXContainer"), (GameObject)Resources.Load("TicketDrop"));
        drop.GetComponent<TicketDropRewards>().Init(7);
        Commands.Run("click FXContainer/TicketDrop(Clone)");
        Assert.Equal(7, Amount(pm, TK));
        BottleGenerator bottles = GameObject.Find("BottleGenerator").GetComponent<BottleGenerator>();
        for (int i = 0; i < 5; i++)
            bottles.TaskComplete(null);
        Assert.Equal(3, bottles.transform.childCount);
    }

    [Fact]
    public void D4_UnappliedDeltasTravelInTheSaveAndTheServerWinsOnLoad()
    {
        PlayerManager pm = Boot("d4");
        pm.BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 250, "Test"));
        Assert.Equal(250, pm.getCurrencyComponent(TK).UbernetUnappliedDelta);
        pm.Save();
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 250), Servers.LogText);
        Assert.Equal(0, pm.getCurrencyComponent(TK).UbernetUnappliedDelta);
        // The server's balance changes elsewhere; the next load takes it over the saved amount.
        UberNet.CoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("TK", 100));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 350));
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        Assert.Equal(350, Amount(pm, TK));
    }

    [Fact]
    public void E6_CardStorageSetsTheCardLimitInNormalModeOnly()
    {
        PlayerManager pm = Boot("e6");
        Place(pm, "CardVault1");
        Engine.Frame(0.05f);
        Assert.Equal(40, CardInventory.instance.CardMaximum);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.ATTACKING;
        pm.BroadcastMessage("ModifyCardStorage", 60);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        Assert.Equal(40, CardInventory.instance.CardMaximum);
    }

    // The vault's pie opens the card inventory, which is the catalogue: the whole library with the owned counts.
    [Fact]
    public void E2_VaultOpensTheCatalogWithTheOwnedCounts()
    {
        PlayerManager pm = Boot("e2");
        CardInfo gun = CardLibrary.StringToCardChecked("CardStructGun1");
        CardInventory.instance.GiveCard(gun, 2);
        Place(pm, "CardVault1");
        Pie("PieCardInventory", "CardVault1");
        Engine.Frame(0.05f);
        PanelCardCatalog catalog = pm.GetComponent<UIPanelReferences>().PanelCardInventoryUI.GetComponent<PanelCardCatalog>();
        CatalogCardSlot[] slots = catalog.GetComponentsInChildren<CatalogCardSlot>();
        CatalogCardSlot gunSlot = System.Array.Find(slots, s => s.CardImage.spriteName == "CardStructGun1");
        Assert.Equal("3", gunSlot.CountLabel.text);
        Assert.True(System.Array.Find(slots, s => s.CardImage.spriteName == "CardStructHouseTech1").Blocker.activeSelf);
        Assert.Equal(CardInventory.instance.NumberOfCards().ToString(), catalog.LabelNumCards.text);
        Assert.True(UICamera.Click(gunSlot.gameObject));
        Assert.True(catalog.GiftButton.activeSelf && !catalog.BuyNowButton.activeSelf);
        Assert.Equal("10", catalog.GiftButtonLabel.text);
        Assert.False(CardInventory.instance.CardIsNew(gun));
        Commands.Run("click PanelCardCatalog/ButtonClose");
        Assert.False(catalog.gameObject.activeSelf);
    }

    [Fact]
    public void D3_BullseyeGivesTappedRewardsAndACard()
    {
        PlayerManager pm = Boot("d3");
        int cards = CardInventory.instance.NumberOfCards();
        PanelBullseye bullseye = pm.GetComponent<UIPanelReferences>().PanelBullseye.GetComponent<PanelBullseye>();
        bullseye.TicketWeight = 0;
        bullseye.Open(Vector3.zero);
        int taps = 0;
        Assert.True(Servers.RunUntil(() =>
        {
            ButtonBullseyeReward b = bullseye.GetComponentInChildren<ButtonBullseyeReward>();
            if (b != null && b.RewardAmount.text != "" && UICamera.Click(b.gameObject))
                taps++;
            return !bullseye.gameObject.activeSelf;
        }, 40f), Servers.LogText);
        Assert.True(taps > 0);
        Assert.Equal(1000 + taps, Amount(pm, BC));
        Assert.Equal(taps.ToString(), bullseye.CapsWonLabel.text);
        Assert.Equal(cards + 1, CardInventory.instance.NumberOfCards());
    }

    [Fact]
    public void E1_PlayingACardFromTheHandUsesItUp()
    {
        PlayerManager pm = Boot("e1");
        Place(pm, "CardVault1");
        CardInventory.instance.GiveCard(CardLibrary.StringToCardChecked("CardGrantTickets1"), 1);
        long xp = ExperienceManager.TotalExperience;
        Scenes.PlayFromHand("CardGrantTickets1");
        Assert.True(Servers.RunUntil(() => Amount(pm, TK) == 500), Servers.LogText);
        Assert.Equal(0, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardGrantTickets1")));
        // Card play gives experience in scarecrow mode only.
        Assert.Equal(xp, ExperienceManager.TotalExperience);
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 500), Servers.LogText);
    }

    [Fact]
    public void E1_CardsOverTheLimitOrNotForHomeStayInTheHand()
    {
        PlayerManager pm = Boot("e1no");
        CardInfo card = CardLibrary.StringToCardChecked("CardGrantTickets1");
        CardInventory.instance.GiveCard(card, 1);
        // No card vault: the card limit is 0, the card is held at the hand's edge.
        Scenes.PlayFromHand("CardGrantTickets1");
        Place(pm, "CardVault1");
        // Tech cards are not played at home.
        card.CardCategory = CardInfo.eCardCategory.C_TECH;
        try { pm.BroadcastMessage("RefreshCardUI"); Scenes.PlayFromHand("CardGrantTickets1"); }
        finally { card.CardCategory = CardInfo.eCardCategory.C_ECON; }
        Servers.RunUntil(() => false, 0.5f);
        Assert.Equal(0, Amount(pm, TK));
        Assert.Equal(1, CardInventory.instance.GetCardCount(card));
    }

    [Fact]
    public void E6_MasteryShowsProgressAndGivesFreeCardsAtAttackStart()
    {
        PlayerManager pm = Boot("e6m");
        Place(pm, "TechLab1");
        Commands.Run("send BuildingContainer/TechLab1(Clone) OnOpenMasteryUI");
        PanelMastery panel = pm.GetComponent<UIPanelReferences>().MasteryPanel;
        Assert.True(panel.gameObject.activeSelf);
        // Level 1 (0 tech units) is reached: its badge shows, and the progress runs to the next level's 10.
        Assert.Equal("0 / 10", panel.Elements[0].ProgressLabel.text);
        Assert.Equal("Badge1", panel.Elements[0].Badge.spriteName);
        Commands.Run("click MasteryPanel/ButtonClose");
        Assert.False(panel.gameObject.activeSelf);
        Commands.Run("click ButtonBattle");
        Engine.Frame(0.05f);
        Commands.Run("click ButtonAttackNPC");
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING), Servers.LogText);
        Assert.Equal(1, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1Mastered0")));
        Assert.Equal(0, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1Mastered10")));
    }

    [Fact]
    public void E5_WakingAFatiguedSuperUnitInAttackPaysCapsOnTheServer()
    {
        PlayerManager pm = Boot("e5");
        Place(pm, "CardVault1");
        SuperUnit unit = new SuperUnit(CardLibrary.StringToCardChecked("CardGrantSuperTechBot1"));
        pm.GetComponent<ArmyManager>().AddSuperUnit(unit);
        unit.SetFatigueTask(UberNet.UtcNow.AddHours(1));
        Commands.Run("click ButtonBattle");
        Engine.Frame(0.05f);
        Commands.Run("click ButtonAttackNPC");
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING), Servers.LogText);
        Engine.Frame(0.05f);
        string wake = "PanelCardHandUI/CardList/CardSuperTechBot1/CardFace(Clone)/Custom/CardWakeUI";
        int cost = int.Parse(GameObject.Find(wake + "/Costlabel").GetComponent<UILabel>().text);
        Assert.Equal(unit.AttackWakeCost, cost);
        Commands.Run("click " + wake + "/WakeButton");
        Assert.False(unit.IsFatigued);
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1000 - cost), Servers.LogText);
    }

    static bool Recorded(string product)
    {
        TransactionHistoryManager history = GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>();
        foreach (UberNet.ItemUnitSummary item in UberNet.InventoryItems.Values)
            if (item.ObjectName == product && history.HasTransaction(TransactionHistoryManager.TransactionPlatform.UBER, item.ItemUnitId))
                return true;
        return false;
    }

    // The shop button, a pack's button, then the fake pack the player taps: the cart is paid on the server.
    static void BuyPack(int index)
    {
        Commands.Run("click ButtonShop");
        Engine.Frame(0.05f);
        Commands.Run("click BuyBoosterUI/ButtonBooster" + index);
        Engine.Frame(0.05f);
        Commands.Run("click BuyBoosterUI/BoosterSelector/Slot0/Pack");
    }

    [Fact]
    public void E3_BuyingABoosterPaysTheCartAndRevealsTheCards()
    {
        PlayerManager pm = Boot("e3");
        int cards = CardInventory.instance.NumberOfCards();
        // Unsent tickets are saved before the cart is paid.
        pm.BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 1000, "Test"));
        BuyPack(0);
        Assert.Equal("500", GameObject.Find("BuyBoosterUI/ButtonBooster0/Price").GetComponent<UILabel>().text);
        Assert.True(Servers.RunUntil(() => CardInventory.instance.NumberOfCards() == cards + 3), Servers.LogText);
        Assert.Equal(500, Amount(pm, TK));
        // Paid from the server balance; the bought item is recorded as granted (then consumed).
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 500 && Recorded("CARDSUNITS01")), Servers.LogText);
        // The pack animation's event opens it (no animation plays here); the three cards are shown.
        Commands.Run("send BuyBoosterUI OpenTrigger");
        Assert.True(Servers.RunUntil(() => pm.GetComponent<UIPanelReferences>().PanelOpenBoosterUI.activeSelf), Servers.LogText);
        Assert.Equal(3, GameObject.Find("PanelOpenBoosterUI/CardList").GetComponentsInChildren<CardPackCard>().Length);
    }

    [Fact]
    public void E3_WithoutTheCurrencyTheCapsShopOpensAndOverTheCardLimitThePlayerIsAsked()
    {
        PlayerManager pm = Boot("e3no");
        UIPanelReferences refs = pm.GetComponent<UIPanelReferences>();
        int cards = CardInventory.instance.NumberOfCards();
        // No tickets for the ticket pack: nothing is bought, the caps shop opens.
        BuyPack(0);
        Assert.True(Servers.RunUntil(() => refs.PanelBuyCredits.activeSelf), Servers.LogText);
        Assert.Equal(cards, CardInventory.instance.NumberOfCards());
        // Six cards over the limit (no vault): the player is asked, accepts, and the cart is paid in caps.
        CardInventory.instance.bEnableInventoryLimit = true;
        BuyPack(1);
        TaskExceptionUI ask = refs.TaskException.GetComponent<TaskExceptionUI>();
        Assert.True(Servers.RunUntil(() => refs.TaskException.activeSelf), Servers.LogText);
        Assert.Equal("TaskExceptionExceedLimitTitle", ask.TitleLabel.text);
        Commands.Run("click PanelTaskException/ButtonFinish");
        Assert.Equal(cards + 6, CardInventory.instance.NumberOfCards());
        Assert.Equal(975, Amount(pm, BC));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 975 && Recorded("CARDSUNITS02")), Servers.LogText);
    }

    [Fact]
    public void M2_CatalogueItemsAreAppliedWhenBoughtAndUnconsumedOnesAtStart()
    {
        PlayerManager pm = Boot("m2");
        int cards = CardInventory.instance.NumberOfCards();
        // A pack paid on the server whose grant never ran (the game stopped there).
        UberNet.CreateCartResult cart = new UberNet.CreateCartResult();
        UberNet.CoroutineHost.StartCoroutine(UberNet.CreateCart(new System.Collections.Generic.List<UberNet.CartItem> { new UberNet.CartItem { Name = "CARDSUNITS02", Quantity = 1 } }, cart));
        Assert.True(Servers.RunUntil(() => cart.bSucceeded), Servers.LogText);
        UberNet.BoolWrapper paid = new UberNet.BoolWrapper(), completed = new UberNet.BoolWrapper();
        UberNet.CoroutineHost.StartCoroutine(UberNet.InitiatePurchase(cart.OrderId, "BC", paid, "VirtualCurrency"));
        Assert.True(Servers.RunUntil(() => paid.val));
        UberNet.CoroutineHost.StartCoroutine(UberNet.CompletePurchase(cart.OrderId, completed, new UberNet.CompletePurchaseResult()));
        Assert.True(Servers.RunUntil(() => completed.val));
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        Assert.True(Servers.RunUntil(() => CardInventory.instance.NumberOfCards() == cards + 6 && Recorded("CARDSUNITS02")), Servers.LogText);
        // The bundle: its card list and XP boost are applied from the server's catalogue.
        int gun = CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardStructGun1"));
        Commands.Run("click PanelOpenBoosterUI/ButtonClose");
        BuyPack(2);
        Assert.True(Servers.RunUntil(() => ExperienceManager.CurrentMultiplier == 1.5f), Servers.LogText);
        Assert.Equal(gun + 1, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardStructGun1")));
        Assert.Equal(cards + 8, CardInventory.instance.NumberOfCards());
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1000 - 25 - 40 && Recorded("BUNDLE02")), Servers.LogText);
    }

    // A super unit living in its home building (as a load sets its id).
    static SuperUnit Home(PlayerManager pm)
    {
        SuperUnit unit = new SuperUnit(CardLibrary.StringToCardChecked("CardGrantSuperTechBot1"));
        pm.GetComponent<ArmyManager>().AddSuperUnit(unit);
        Place(pm, "SuperTechBot1Home").SendMessage("SetSuperUnitId", unit.UnitId);
        return unit;
    }

    static void Pie(string button, string building = "SuperTechBot1Home")
    {
        Commands.Run("click BuildingContainer/" + building + "(Clone)");
        Assert.True(Servers.RunUntil(() => GameObject.Find(button + "(Clone)") != null, 2), Servers.LogText);
        Commands.Run("click " + button + "(Clone)");
    }

    [Fact]
    public void E4_FeedingCardsLevelsTheSuperUnitAndItsAbilitiesAndItCanBeRenamed()
    {
        PlayerManager pm = Boot("e4");
        SuperUnit unit = Home(pm);
        CardInfo tickets = CardLibrary.StringToCardChecked("CardGrantTickets1");
        CardInventory.instance.GiveCard(tickets, 3);
        Pie("PieSuperUnit");
        PanelSuperUnitInfo panel = pm.GetComponent<UIPanelReferences>().SuperUnitManagerUI;
        Assert.True(panel.gameObject.activeSelf);
        // Each card dragged from the hand onto the panel's target is eaten: 10 XP a card, level 1 at 25.
        for (int i = 0; i < 3; i++)
            Scenes.PlayFromHand("CardGrantTickets1", GameObject.Find("SuperUnitManagerUI/EatTarget"));
        Assert.Equal(0, CardInventory.instance.GetCardCount(tickets));
        Assert.Equal(30.0, unit.TotalExperience);
        Assert.Equal(1, unit.CurrentLevel);
        Assert.All(unit.Abilities, a => Assert.Equal(1, a.Level));
        Assert.Equal("2", panel.LevelUpLevel.text);
        Commands.Run("type SuperUnitManagerUI/Name Rex");
        Assert.Equal("Rex", unit.PlayerSpecifiedName);
        // The level-up show keeps the panel open for a while.
        Assert.False(panel.ExitButton.isEnabled);
        Assert.True(Servers.RunUntil(() => panel.ExitButton.isEnabled, 5f));
        Commands.Run("click SuperUnitManagerUI/ButtonClose");
        Assert.False(panel.gameObject.activeSelf);
    }

    [Fact]
    public void E5_AtHomeTheRestingSuperUnitIsWokenForCapsWhenThePlayerHasThem()
    {
        PlayerManager pm = Boot("e5h");
        SuperUnit unit = Home(pm);
        unit.SetFatigueTask(UberNet.UtcNow.AddHours(1));
        Pie("PieWakeUp");
        TaskExceptionUI ask = pm.GetComponent<UIPanelReferences>().TaskException.GetComponent<TaskExceptionUI>();
        Assert.True(Servers.RunUntil(() => ask.gameObject.activeSelf), Servers.LogText);
        Assert.Equal("TaskExceptionWakeUpTitle", ask.TitleLabel.text);
        Commands.Run("click PanelTaskException/ButtonFinish");
        Assert.False(unit.IsFatigued);
        int cost = CurrencyToSpeedUpInfo.GenericSpeedUpCapsCost(3600);
        Assert.Equal(1000 - cost, Amount(pm, BC));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1000 - cost), Servers.LogText);
        // Resting again with too few caps: the wake is refused.
        unit.SetFatigueTask(UberNet.UtcNow.AddHours(1));
        pm.BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 1000 - cost - 5, "Test"));
        Pie("PieWakeUp");
        Assert.True(Servers.RunUntil(() => ask.gameObject.activeSelf), Servers.LogText);
        Commands.Run("click PanelTaskException/ButtonFinish");
        Assert.True(unit.IsFatigued);
        Assert.Equal(5, Amount(pm, BC));
    }
}
