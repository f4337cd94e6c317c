/*
 * Drives the game's economy through the booted start scene against the test servers: generator
 * collection, the monkey, ticket drops and bottles, card storage, the card catalogue, the bullseye
 * mini-game, card play, mastery, super-unit feeding and waking, and booster and bundle purchases.
 * Each test first calls Boot with its own name and then works the scene by clicking object paths,
 * tapping, or broadcasting messages. The local currency amount is checked at once. The server
 * balance is polled with Servers.RunUntil, which gets the server log as its failure message.
 * Deployed calls Attack and returns home, so callers that need a second attack must call Attack
 * again.
 */
using UnityEngine;
using Xunit;

// Currency, cards and super units, and the catalogue's items, from the start's scene.
public class CardsJobTests
{
    /// <summary>
    /// Integer indices of the WOOD and CREDITS currency types; the asserts pair them with the
    /// server currencies "TK" and "BC".
    /// </summary>
    const int TK = (int)GameCurrencyComponent.CurrencyTypes.WOOD, BC = (int)GameCurrencyComponent.CurrencyTypes.CREDITS;

    /// <summary>
    /// Servers.Fresh is called with the test's name, then a new process is started, and the
    /// returned PlayerManager is the booted player's.
    /// </summary>
    static PlayerManager Boot(string name)
    {
        Servers.Fresh(name);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    /// <summary>
    /// Reads the current amount of the currency whose type index is given.
    /// </summary>
    static int Amount(PlayerManager pm, int type) { return pm.getCurrencyComponent(type).Amount; }


    [Fact]
    public void CollectFromGeneratorGivesTicketsAndXPAndSaves()
    {
        // The starting base's generator.
        PlayerManager pm = Boot("collect");
        // The starting total is captured so that only the gain is compared, here 20 XP for one
        // collect.
        long xp = ExperienceManager.TotalExperience;
        Scenes.Collect();
        // The starting generator pays 1000 tickets into an empty balance, so one collect gives
        // exactly 1000.
        Assert.Equal(1000, Amount(pm, TK));
        Assert.Equal(xp + 20, ExperienceManager.TotalExperience);
        // The local amount changes at once, but the server balance only after the client talks to
        // it, so the check polls.
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 1000), Servers.LogText);
    }

    [Fact]
    public void CollectIsCappedByStorageAndKeepsTheRest()
    {
        PlayerManager pm = Boot("collect-cap");
        GameObject gen = GameObject.Find("TicketGenerator1(Clone)");
        // A 300 storage cap is below the generator's 1000, which forces a partial collect.
        pm.getCurrencyComponent(TK).Maximum = 300;
        // Away from home a click collects nothing.
        System.Threading.Thread.Sleep(2100);
        // The click in VISITING mode must add nothing, and NORMAL mode is restored before the
        // clicks that should pay.
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.VISITING;
        gen.SendMessage("OnClick");
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        Assert.Equal(0, Amount(pm, TK));
        gen.SendMessage("OnClick");
        // The first click at home fills storage to its 300 cap and leaves 700 in the generator.
        Assert.Equal(300, Amount(pm, TK));
        // Full storage: nothing moves, the stored 700 stay for later.
        gen.SendMessage("OnClick");
        Assert.Equal(300, Amount(pm, TK));
        // With the cap raised, the next click moves the remaining 700: 300 + 700 = 1000.
        pm.getCurrencyComponent(TK).Maximum = 100000;
        gen.SendMessage("OnClick");
        Assert.Equal(1000, Amount(pm, TK));
    }

    [Fact]
    public void TappingTheMonkeyGivesCapsOnTheServerOnce()
    {
        PlayerManager pm = Boot("monkey");
        // The manager's task completion is called directly, and the test then expects a BadMonkey
        // clone under BottleGenerator.
        BadMonkeyManager.instance.TaskComplete(null);
        GameObject monkey = GameObject.Find("BottleGenerator/BadMonkey(Clone)");
        // With the ticket weight at zero, the reward checked below is in caps (BC) only.
        monkey.GetComponent<BadMonkey>().TicketWeight = 0;
        // The command center position and the monkey's starting spot are kept for the run-off
        // check.
        Vector3 center = GameObject.Find("CommandCenter(Clone)").transform.position, spot = monkey.transform.position;
        Scenes.Run("click BottleGenerator/BadMonkey(Clone)");
        // Two clicks give 1000 + 5 = 1005, not 1010, so the second click pays nothing.
        Scenes.Run("click BottleGenerator/BadMonkey(Clone)");
        Assert.Equal(1005, Amount(pm, BC));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1005), Servers.LogText);
        // It runs off to the command center and is gone when there or after its lifetime.
        Assert.True(Servers.RunUntil(() => Vector3.Distance(monkey.transform.position, center) < Vector3.Distance(spot, center) - 1f, 1f), Servers.LogText);
        // Unity's overloaded == makes a destroyed GameObject compare equal to null, so this waits
        // up to 12 s for removal.
        Assert.True(Servers.RunUntil(() => monkey == null, 12f));
    }

    [Fact]
    public void TicketDropsAndBottlesOnFreeSpots()
    {
        PlayerManager pm = Boot("ticket-drop");
        // NGUITools.AddChild instantiates the TicketDrop prefab under FXContainer, which the click
        // path below relies on.
        GameObject drop = NGUITools.AddChild(GameObject.Find("FXContainer"), (GameObject)Resources.Load("TicketDrop"));
        // Init(7) sets the drop's value, and tapping it should add exactly 7 tickets.
        drop.GetComponent<TicketDropRewards>().Init(7);
        Scenes.Run("click FXContainer/TicketDrop(Clone)");
        Assert.Equal(7, Amount(pm, TK));
        BottleGenerator bottles = GameObject.Find("BottleGenerator").GetComponent<BottleGenerator>();
        // Five completions are made, but only three bottles are expected: spawning stops once the
        // free spots are taken.
        for (int i = 0; i < 5; i++)
            bottles.TaskComplete(null);
        Assert.Equal(3, bottles.transform.childCount);
    }

    [Fact]
    public void UnappliedDeltasTravelInTheSaveAndTheServerWinsOnLoad()
    {
        PlayerManager pm = Boot("deltas");
        Scenes.Collect();
        // Collected tickets stay pending as an unapplied delta until a save sends them.
        Assert.Equal(1000, pm.getCurrencyComponent(TK).UbernetUnappliedDelta);
        pm.Save();
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 1000), Servers.LogText);
        // Once the server shows 1000, the pending delta must be zero, so the amount is not sent
        // twice.
        Assert.Equal(0, pm.getCurrencyComponent(TK).UbernetUnappliedDelta);
        // The server's balance changes elsewhere; the next load takes it over the saved amount.
        UberNet.CoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("TK", 100));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 1100));
        // There is no Fresh call here, so the same player loads again, and its server balance of
        // 1100 beats the saved 1000.
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        Assert.Equal(1100, Amount(pm, TK));
    }

    [Fact]
    public void CardStorageSetsTheCardLimitInNormalModeOnly()
    {
        // The starting base's vault.
        PlayerManager pm = Boot("card-storage");
        // The starting vault sets the limit to 40.
        Assert.Equal(40, CardInventory.instance.CardMaximum);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.ATTACKING;
        // A storage change of 60 broadcast in ATTACKING mode must leave the limit at 40.
        pm.BroadcastMessage("ModifyCardStorage", 60);
        PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        Assert.Equal(40, CardInventory.instance.CardMaximum);
    }

    // The vault's pie opens the card inventory, which is the catalogue: the whole library with the owned counts.
    [Fact]
    public void VaultOpensTheCatalogWithTheOwnedCounts()
    {
        PlayerManager pm = Boot("vault");
        // The card is looked up first so its "new" flag can be checked after the tap.
        CardInfo gun = CardLibrary.StringToCardChecked("CardStructGun1");
        Pie("PieCardInventory", "CardVault1");
        // One 0.05 s frame lets the catalogue panel fill its slots before they are read.
        Engine.Frame(0.05f);
        PanelCardCatalog catalog = pm.GetComponent<UIPanelReferences>().PanelCardInventoryUI.GetComponent<PanelCardCatalog>();
        CatalogCardSlot[] slots = catalog.GetComponentsInChildren<CatalogCardSlot>();
        // Slots are matched by the sprite name of their card image.
        CatalogCardSlot gunSlot = System.Array.Find(slots, s => s.CardImage.spriteName == "CardStructGun1");
        Assert.Equal("1", gunSlot.CountLabel.text);
        // A card the starting base does not own shows its slot's blocker.
        Assert.True(System.Array.Find(slots, s => s.CardImage.spriteName == "CardStructHouseTech1").Blocker.activeSelf);
        Assert.Equal(CardInventory.instance.NumberOfCards().ToString(), catalog.LabelNumCards.text);
        // Tapping an owned card offers the gift button, priced 10, instead of buy now.
        Assert.True(Scenes.Tap(gunSlot.gameObject));
        Assert.True(catalog.GiftButton.activeSelf && !catalog.BuyNowButton.activeSelf);
        Assert.Equal("10", catalog.GiftButtonLabel.text);
        Assert.False(CardInventory.instance.CardIsNew(gun));
        Scenes.Run("click PanelCardCatalog/ButtonClose");
        Assert.False(catalog.gameObject.activeSelf);
    }

    [Fact]
    public void BullseyeGivesTappedRewardsAndACard()
    {
        PlayerManager pm = Boot("bullseye");
        PanelBullseye bullseye = pm.GetComponent<UIPanelReferences>().PanelBullseye.GetComponent<PanelBullseye>();
        // A ticket weight of zero again means every reward button pays caps.
        bullseye.TicketWeight = 0;
        // Each cue gets a silent clip of 22050 samples at 44100 Hz, so half a second, so its
        // source can report isPlaying.
        bullseye.CountdownCue.Clips.Add(AudioClip.Create("Countdown", 22050, 1, 44100, false, false));
        bullseye.GoCue.Clips.Add(AudioClip.Create("Go", 22050, 1, 44100, false, false));
        // The starting hand's bullseye card, played over the base, opens the mini-game.
        Scenes.PlayFromHand("CardOpenBullseye1");
        Assert.True(bullseye.gameObject.activeSelf);
        // The countdown's numbers play the countdown cue, its "Go" the go cue.
        Assert.True(Servers.RunUntil(() => bullseye.CountdownLabel.text == "3"), Servers.LogText);
        Assert.True(bullseye.CountdownCue.Source.isPlaying && !bullseye.GoCue.Source.isPlaying);
        Assert.True(Servers.RunUntil(() => bullseye.CountdownLabel.text == "Go"), Servers.LogText);
        Assert.True(bullseye.GoCue.Source.isPlaying && !bullseye.CountdownCue.Source.isPlaying);
        int cards = CardInventory.instance.NumberOfCards();
        // Counts the reward taps, since how many buttons appear is not fixed.
        int taps = 0;
        // Each reward button is tapped as soon as it shows.
        Assert.True(Servers.RunUntil(() =>
        {
            // A click is made only while a reward button exists; each click is counted as one tap.
            if (bullseye.GetComponentInChildren<ButtonBullseyeReward>() != null)
            {
                Scenes.Run("click PanelBullseye/MiniGame/Rewards/BullseyeCaps(Clone)");
                taps++;
            }
            // The loop ends when the panel closes, or fails after 40 s.
            return !bullseye.gameObject.activeSelf;
        }, 40f), Servers.LogText);
        Assert.True(taps > 0);
        // Each tap is worth one cap: for example, 12 taps give 1012 and a label of "12".
        Assert.Equal(1000 + taps, Amount(pm, BC));
        Assert.Equal(taps.ToString(), bullseye.CapsWonLabel.text);
        // Besides the caps, the mini-game grants exactly one card.
        Assert.Equal(cards + 1, CardInventory.instance.NumberOfCards());
    }

    [Fact]
    public void PlayingACardFromTheHandUsesItUp()
    {
        PlayerManager pm = Boot("play-card");
        long xp = ExperienceManager.TotalExperience;
        Scenes.PlayFromHand("CardGrantTickets1");
        // One CardGrantTickets1 gives 500 tickets, applied some frames after the play, so the
        // check polls.
        Assert.True(Servers.RunUntil(() => Amount(pm, TK) == 500), Servers.LogText);
        // Three are in the starting hand (the feeding test eats all three), so one play leaves 2.
        Assert.Equal(2, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardGrantTickets1")));
        // Card play gives experience in scarecrow mode only.
        Assert.Equal(xp, ExperienceManager.TotalExperience);
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("TK") == 500), Servers.LogText);
    }

    [Fact]
    public void UnitCardsAreNotPlayedAtHome()
    {
        PlayerManager pm = Boot("unit-home");
        Scenes.PlayFromHand("CardTechSoldier1");
        // A condition that is never true turns RunUntil into a 0.5 s wait; its false result is not
        // asserted.
        Servers.RunUntil(() => false, 0.5f);
        // The soldier count stays at its starting 3 because the play at home is refused.
        Assert.Equal(3, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1")));
    }

    [Fact]
    public void MasteryShowsProgressAndGivesFreeCardsAtAttackStart()
    {
        PlayerManager pm = Boot("mastery");
        Pie("PieMastery", "TechLab1");
        PanelMastery panel = pm.GetComponent<UIPanelReferences>().MasteryPanel;
        Assert.True(panel.gameObject.activeSelf);
        // Level 1 (0 tech units) is reached: its badge shows, and the progress runs to the next level's 10.
        Assert.Equal("0 / 10", panel.Elements[0].ProgressLabel.text);
        Assert.Equal("Badge1", panel.Elements[0].Badge.spriteName);
        Scenes.Run("click MasteryPanel/ButtonClose");
        Assert.False(panel.gameObject.activeSelf);
        Scenes.Run("click ButtonBattle");
        Engine.Frame(0.05f);
        Scenes.Run("click ButtonAttackNPC");
        // The free mastery card is granted when attack mode begins, so the check waits for
        // ATTACKING.
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING), Servers.LogText);
        Assert.Equal(1, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1Mastered0")));
        // Mastered10 belongs to a level not reached yet, so none is given.
        Assert.Equal(0, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardTechSoldier1Mastered10")));
    }

    [Fact]
    public void WakingAFatiguedSuperUnitInAttackPaysCapsOnTheServer()
    {
        PlayerManager pm = Boot("wake-attack");
        // Deployed leaves the unit fatigued at home, and the new attack shows it in the hand with
        // a wake control.
        SuperUnit unit = Deployed(pm);
        Attack(pm.GetComponent<UIPanelReferences>());
        string wake = "PanelCardHandUI/CardList/CardSuperTechBot1/CardFace(Clone)/Custom/CardWakeUI";
        // The cost is parsed from the wake label's text, which must equal the unit's
        // AttackWakeCost.
        int cost = int.Parse(GameObject.Find(wake + "/Costlabel").GetComponent<UILabel>().text);
        Assert.Equal(unit.AttackWakeCost, cost);
        Scenes.Run("click " + wake + "/WakeButton");
        Assert.False(unit.IsFatigued);
        // The caps start at 1000, so the server must end at 1000 minus the shown cost.
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1000 - cost), Servers.LogText);
    }

    /// <summary>
    /// True when an inventory item with this product name has an UBER-platform transaction for its
    /// unit id; false when none matches, including an empty inventory.
    /// </summary>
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
        Scenes.Run("click ButtonShop");
        // A 0.05 s frame between clicks lets each opened panel show its buttons before the next
        // path is clicked.
        Engine.Frame(0.05f);
        // The index picks ButtonBooster0, ButtonBooster1 and so on; the tests use 0 (tickets), 1
        // (caps) and 2 (the bundle).
        Scenes.Run("click BuyBoosterUI/ButtonBooster" + index);
        Engine.Frame(0.05f);
        Scenes.Run("click BuyBoosterUI/BoosterSelector/Slot0/Pack");
    }

    [Fact]
    public void BuyingABoosterPaysTheCartAndRevealsTheCards()
    {
        PlayerManager pm = Boot("booster");
        int cards = CardInventory.instance.NumberOfCards();
        // Unsent tickets (collected) are saved before the cart is paid.
        Scenes.Collect();
        BuyPack(0);
        Assert.Equal("500", GameObject.Find("BuyBoosterUI/ButtonBooster0/Price").GetComponent<UILabel>().text);
        // A pack adds three cards.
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
    public void WithoutTheCurrencyTheCapsShopOpensAndOverTheCardLimitThePlayerIsAsked()
    {
        PlayerManager pm = Boot("no-currency");
        UIPanelReferences refs = pm.GetComponent<UIPanelReferences>();
        int cards = CardInventory.instance.NumberOfCards();
        // No tickets for the ticket pack: nothing is bought, the caps shop opens.
        BuyPack(0);
        Assert.True(Servers.RunUntil(() => refs.PanelBuyCredits.activeSelf), Servers.LogText);
        Assert.Equal(cards, CardInventory.instance.NumberOfCards());
        // With the inventory limit on (off in this scene) and a pack past the card limit: the player is asked, accepts,
        // and the cart is paid in caps.
        CardInventory.instance.bEnableInventoryLimit = true;
        // Setting the maximum to the current count makes any pack exceed the limit.
        CardInventory.instance.CardMaximum = cards;
        BuyPack(1);
        TaskExceptionUI ask = refs.TaskException.GetComponent<TaskExceptionUI>();
        Assert.True(Servers.RunUntil(() => refs.TaskException.activeSelf), Servers.LogText);
        Assert.Equal("TaskExceptionExceedLimitTitle", ask.TitleLabel.text);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        // After the player accepts, six cards are added and 25 caps are paid: 1000 - 25 = 975.
        Assert.Equal(cards + 6, CardInventory.instance.NumberOfCards());
        Assert.Equal(975, Amount(pm, BC));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 975 && Recorded("CARDSUNITS02")), Servers.LogText);
    }

    [Fact]
    public void CatalogueItemsAreAppliedWhenBoughtAndUnconsumedOnesAtStart()
    {
        PlayerManager pm = Boot("catalogue");
        int cards = CardInventory.instance.NumberOfCards();
        // A pack paid on the server whose grant never ran (the game stopped there).
        UberNet.CreateCartResult cart = new UberNet.CreateCartResult();
        // Cart creation, payment in BC and completion are called directly, so the client never
        // runs the grant.
        UberNet.CoroutineHost.StartCoroutine(UberNet.CreateCart(new System.Collections.Generic.List<UberNet.CartItem> { new UberNet.CartItem { Name = "CARDSUNITS02", Quantity = 1 } }, cart));
        Assert.True(Servers.RunUntil(() => cart.bSucceeded), Servers.LogText);
        UberNet.BoolWrapper paid = new UberNet.BoolWrapper(), completed = new UberNet.BoolWrapper();
        UberNet.CoroutineHost.StartCoroutine(UberNet.InitiatePurchase(cart.OrderId, "BC", paid, "VirtualCurrency"));
        Assert.True(Servers.RunUntil(() => paid.val));
        UberNet.CoroutineHost.StartCoroutine(UberNet.CompletePurchase(cart.OrderId, completed, new UberNet.CompletePurchaseResult()));
        Assert.True(Servers.RunUntil(() => completed.val));
        Engine.Reset();
        Servers.NewProcess();
        // The new process's start finds the paid but unconsumed item and grants its six cards.
        pm = Servers.Boot();
        Assert.True(Servers.RunUntil(() => CardInventory.instance.NumberOfCards() == cards + 6 && Recorded("CARDSUNITS02")), Servers.LogText);
        // The bundle: its card list and XP boost are applied from the server's catalogue.
        int gun = CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardStructGun1"));
        // The startup grant leaves the booster panel open, so it is closed before the shop is
        // used.
        Scenes.Run("click PanelOpenBoosterUI/ButtonClose");
        BuyPack(2);
        // The bundle's XP boost sets the multiplier to 1.5.
        Assert.True(Servers.RunUntil(() => ExperienceManager.CurrentMultiplier == 1.5f), Servers.LogText);
        Assert.Equal(gun + 1, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardStructGun1")));
        // Six from the recovered pack and two from the bundle: cards + 8.
        Assert.Equal(cards + 8, CardInventory.instance.NumberOfCards());
        // Caps are 1000 - 25 for pack 1 and - 40 for the bundle, which is 935.
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 1000 - 25 - 40 && Recorded("BUNDLE02")), Servers.LogText);
    }

    /// <summary>
    /// Opens a building's pie button by path; without a building it uses the super unit's home.
    /// </summary>
    static void Pie(string button, string building = "SuperTechBot1Home")
    {
        Scenes.Pie("BuildingContainer/" + building + "(Clone)", button + "(Clone)");
    }

    [Fact]
    public void FeedingCardsLevelsTheSuperUnitAndItsAbilitiesAndItCanBeRenamed()
    {
        // The starting base's super unit in its home, fed the starting hand's three ticket cards.
        PlayerManager pm = Boot("feeding");
        SuperUnit unit = pm.GetComponent<ArmyManager>().SuperUnits[0];
        CardInfo tickets = CardLibrary.StringToCardChecked("CardGrantTickets1");
        Pie("PieSuperUnit");
        PanelSuperUnitInfo panel = pm.GetComponent<UIPanelReferences>().SuperUnitManagerUI;
        Assert.True(panel.gameObject.activeSelf);
        // Each card dragged from the hand onto the panel's target is eaten: 10 XP a card, level 1 at 25.
        for (int i = 0; i < 3; i++)
            Scenes.PlayFromHand("CardGrantTickets1", GameObject.Find("SuperUnitManagerUI/EatTarget"));
        Assert.Equal(0, CardInventory.instance.GetCardCount(tickets));
        // Three cards at 10 XP each give 30, past level 1 at 25 but short of level 2.
        Assert.Equal(30.0, unit.TotalExperience);
        Assert.Equal(1, unit.CurrentLevel);
        Assert.All(unit.Abilities, a => Assert.Equal(1, a.Level));
        // The level-up label shows the next level, 2.
        Assert.Equal("2", panel.LevelUpLevel.text);
        // The name field shows its own text when typed into: an empty name keeps the unit's, a typed one is kept.
        Commands.Run("type SuperUnitManagerUI/Name");
        Assert.Equal("", unit.PlayerSpecifiedName);
        Commands.Run("type SuperUnitManagerUI/Name Rex");
        Assert.Equal("Rex", unit.PlayerSpecifiedName);
        // The level-up show keeps the panel open for a while.
        Assert.False(panel.ExitButton.isEnabled);
        Assert.True(Servers.RunUntil(() => panel.ExitButton.isEnabled, 5f));
        Scenes.Run("click SuperUnitManagerUI/ButtonClose");
        Assert.False(panel.gameObject.activeSelf);
    }

    // The starting super unit played in a campaign attack, which the player then ends: back home (the base loaded
    // again) it rests.
    static SuperUnit Deployed(PlayerManager pm)
    {
        UIPanelReferences refs = pm.GetComponent<UIPanelReferences>();
        Attack(refs);
        Scenes.Run("click PanelCardHandUI/CardList/CardSuperTechBot1");
        AttackingArmyManager army = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        // Ending before the unit is on the field would skip the deploy, so the check waits for
        // exactly one active unit.
        Assert.True(Servers.RunUntil(() => army.ActiveDeployedUnits.Count == 1), Servers.LogText);
        Scenes.Run("click ButtonEndAttack");
        Engine.Frame(0.05f);
        Scenes.Run("click ButtonEndAttackConfirm");
        Assert.True(Servers.RunUntil(() => refs.CombatSummary.activeSelf), Servers.LogText);
        Scenes.Run("click ButtonSummaryClose");
        // All of home mode, loading done and no blocking dialog are required before the home base
        // is read.
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !PlayerManager.IsLoading && !PanelBlockingDialog.IsOpen()), Servers.LogText);
        // The unit is read only after returning home, so it is the reloaded base's unit that holds
        // the fatigue task.
        SuperUnit unit = pm.GetComponent<ArmyManager>().SuperUnits[0];
        Assert.NotNull(unit.GetFatigueTask());
        return unit;
    }

    static void Attack(UIPanelReferences refs)
    {
        Scenes.Run("click ButtonBattle");
        Engine.Frame(0.05f);
        Scenes.Run("click ButtonAttackNPC");
        // The check waits for both ATTACKING mode and the attack panel; the extra frame lets the
        // hand fill.
        Assert.True(Servers.RunUntil(() => PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && refs.PanelAttack.activeSelf), Servers.LogText);
        Engine.Frame(0.05f);
    }

    [Fact]
    public void AtHomeTheRestingSuperUnitIsWokenForCapsWhenThePlayerHasThem()
    {
        PlayerManager pm = Boot("wake-home");
        SuperUnit unit = Deployed(pm);
        // The remaining rest time is read before waking, since the caps cost is derived from it.
        double rest = unit.GetFatigueTask().TimeLeft;
        Pie("PieWakeUp");
        TaskExceptionUI ask = pm.GetComponent<UIPanelReferences>().TaskException.GetComponent<TaskExceptionUI>();
        Assert.True(Servers.RunUntil(() => ask.gameObject.activeSelf), Servers.LogText);
        Assert.Equal("TaskExceptionWakeUpTitle", ask.TitleLabel.text);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.False(unit.IsFatigued);
        int cost = CurrencyToSpeedUpInfo.GenericSpeedUpCapsCost((float)rest);
        // A difference of one cap is allowed between the expected and actual amount.
        Assert.True(System.Math.Abs(1000 - cost - Amount(pm, BC)) <= 1, Servers.LogText);
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == Amount(pm, BC)), Servers.LogText);
        // Resting again with too few caps: the wake is refused.
        unit = Deployed(pm);
        // Spending all but 5 caps leaves too few for a wake.
        pm.BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, Amount(pm, BC) - 5, "Test"));
        Pie("PieWakeUp");
        Assert.True(Servers.RunUntil(() => ask.gameObject.activeSelf), Servers.LogText);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.True(unit.IsFatigued);
        // The refused wake spends nothing, so the 5 caps remain.
        Assert.Equal(5, Amount(pm, BC));
    }
}
