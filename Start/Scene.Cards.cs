// Scene "Base", currency and cards: ticket generator, card vault, tap bonuses, bullseye, card inventory, booster shop and opened pack, super unit home and panel, in their plainest working form.
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    static partial void Cards()
    {
        // Prefabs are assets: made once per process.
        if (cdGenerator == null)
        {
            cdGenerator = CdGenerator("TicketGenerator1");
            cdVault = CdCardVault("CardVault1");
            cdMasteryBuilding = CdMasteryBuilding("TechLab1");
            cdBottle = CdBottle();
            cdMonkey = CdMonkey();
            CdTicketDrop();
            cdExpEvent = Engine.NewPrefab("ExpEvent");
            cdExpEvent.AddComponent<ExpEvent>().amountLabel = Label(cdExpEvent, "Amount");
        }
        PlayerManager pm = PlayerObject.GetComponent<PlayerManager>();
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        // Buildings that can be hit carry a combat text; experience needs a level table (another area may set a fuller one).
        if (refs.CombatTextPrefab.GetComponent<HUDText>() == null)
            refs.CombatTextPrefab.AddComponent<HUDText>();
        if (refs.CombatTextPrefab.GetComponent<UIFollowTarget>() == null)
            refs.CombatTextPrefab.AddComponent<UIFollowTarget>();
        ExperienceManager xp = PlayerObject.GetComponent<ExperienceManager>();
        if (xp.ExpNextLevelRequirements == null)
            xp.ExpNextLevelRequirements = new[] { 100, 250, 450, 700, 1000 };
        if (xp.ExpEventPrefab == null)
        {
            xp.ExpEventPrefab = cdExpEvent;
            xp.ExpEventParent = PanelRoot;
        }
        pm.AllSaveableBuildingPrefabs = CdAppend(CdAppend(CdAppend(pm.AllSaveableBuildingPrefabs, cdGenerator), cdVault), cdMasteryBuilding);
        BuildGrid grid = CdFindRoot("BuildGrids").transform.Find("BuildGridMain").GetComponent<BuildGrid>();
        grid.BuildingTypes = CdAppend(CdAppend(CdAppend(grid.BuildingTypes, cdGenerator), cdVault), cdMasteryBuilding);

        // Tap bonuses: bottles and the bad monkey spawn on the main grid's free spots.
        GameObject bottles = CdFindRoot("BottleGenerator");
        BottleGenerator bottleGenerator = bottles.GetComponent<BottleGenerator>();
        bottleGenerator.MaxBottles = 3;
        bottleGenerator.BottlePrefab = cdBottle;
        // The bottles are kept in the save under the generator (PlayerManager.SerializeRemovables).
        pm.RemovableContainer = bottles;
        pm.AllSaveableRemovablePrefabs = CdAppend(pm.AllSaveableRemovablePrefabs, cdBottle);
        BadMonkeyManager monkeys = bottles.GetComponent<BadMonkeyManager>();
        monkeys.MaxMonkeys = 1;
        monkeys.BadMonkeyPrefab = cdMonkey;
        monkeys.ValidBuildGrids = new List<GameObject> { grid.gameObject };

        CdHand(refs);
        // They are built, upgraded, selected and repaired as the building area's buildings are.
        foreach (GameObject b in new[] { cdGenerator, cdVault, cdMasteryBuilding, cdSuperHome })
            BldParts(b);
        pm.AllSaveableBuildingPrefabs = CdAppend(pm.AllSaveableBuildingPrefabs, cdSuperHome);
        grid.BuildingTypes = CdAppend(grid.BuildingTypes, cdSuperHome);
        CdSuperUnitPanel(refs.SuperUnitManagerUI);
        CdCardFace();
        CdMasteryPanel(refs.MasteryPanel);
        CdBullseyePanel(refs.PanelBullseye.GetComponent<PanelBullseye>());
        CdBoosterPanel(refs.BuyBoosterUI.GetComponent<PanelBuyBoosters>());
        CdOpenBoosterPanel(refs.PanelOpenBoosterUI);
        // The shop button opens the booster shop through BuildCards on Player (the card catalogue sends it the same message).
        if (PlayerObject.GetComponent<BuildCards>() == null)
            PlayerObject.AddComponent<BuildCards>();
        Button(Child(PanelRoot, "ButtonShop"), PlayerObject, "DisplayBuyBoosterUI");
        GameObject camera = CdFindRoot("MainCamera");
        if (camera.GetComponent<UIDraggableCamera>() == null)
            camera.AddComponent<UIDraggableCamera>();
    }

    // The bullseye mini-game: reward buttons pop up for 20 s, then a one-card pack is won.
    static void CdBullseyePanel(PanelBullseye bullseye)
    {
        if (cdBullseye == null)
        {
            // The card that opens the mini-game where it is played.
            GameObject opener = CdCard("CardOpenBullseye1", CardInfo.eCardCategory.C_ECON).gameObject;
            opener.AddComponent<CardOpenBullseyeUI>();
            Inspector.Defaults(opener);
            cdBullseye = Engine.NewPrefab("Bullseye");
            cdBullseye.AddComponent<Animator>();
            cdTicketsButton = CdRewardButton("BullseyeTickets", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 25, "Bullseye"));
            cdCapsButton = CdRewardButton("BullseyeCaps", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 1, "Bullseye"));
        }
        GameObject go = bullseye.gameObject;
        bullseye.BullseyePrefab = cdBullseye;
        bullseye.TicketsButtonPrefab = cdTicketsButton;
        bullseye.CapsButtonPrefab = cdCapsButton;
        bullseye.MiniGame = Child(go, "MiniGame");
        bullseye.MiniGameTimerObj = Child(go, "Timer");
        bullseye.MiniGameTimer = Label(bullseye.MiniGameTimerObj, "Label");
        bullseye.Countdown = Child(go, "Countdown");
        bullseye.Countdown.AddComponent<TweenScale>();
        bullseye.CountdownLabel = Label(bullseye.Countdown, "Label");
        bullseye.TicketsWonLabel = Label(go, "TicketsWon");
        bullseye.CapsWonLabel = Label(go, "CapsWon");
        bullseye.RewardParentObj = Child(bullseye.MiniGame, "Rewards");
        bullseye.RewardStartPos = Child(go, "RewardStart").transform;
        bullseye.CardFoundObj = Child(go, "CardFound");
        CardPackCard card = bullseye.CardFoundObj.AddComponent<CardPackCard>();
        card.CardName = Label(bullseye.CardFoundObj, "CardName");
        card.CardsOwned = Label(bullseye.CardFoundObj, "CardsOwned");
        card.BlockerSprite = Child(bullseye.CardFoundObj, "Blocker");
        bullseye.CardFXObj = Child(go, "CardFX");
        bullseye.CardFXPS = bullseye.CardFXObj.AddComponent<ParticleSystem>();
        CardPackInfo pack = Child(go, "FinalReward").AddComponent<CardPackInfo>();
        pack.Cards = new[] { new CardPackInfo.CardSlot { Count = 1, options = new[] { new CardPackInfo.CardSlot.CardOption { Rarity = CardInfo.eCardRarity.R_UNIT1, Weight = 1 } } } };
        bullseye.CardPackFinalReward = pack;
        bullseye.TicketsCollectSound = CdCue(go, "TicketsCue");
        bullseye.CapsCollectSound = CdCue(go, "CapsCue");
        bullseye.CountdownCue = CdCue(go, "CountdownCue");
        bullseye.GoCue = CdCue(go, "GoCue");
        bullseye.PrizeCue = CdCue(go, "PrizeCue");
    }

    // The booster shop: three packs sold from the server's catalogue (a ticket pack, a caps pack, and a caps bundle whose
    // contents the server's ApplyProduct grants), a price button each, and the fake pack the player taps to buy and open.
    static void CdBoosterPanel(PanelBuyBoosters shop)
    {
        if (cdPacks == null)
        {
            cdPacks = new[]
            {
                CdPack("CARDSUNITS01", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 500, "Booster"), 3),
                CdPack("CARDSUNITS02", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 25, "Booster"), 6),
                CdPack("BUNDLE02", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 40, "Booster"), 0),
            };
        }
        GameObject go = shop.gameObject;
        shop.Boosters = new PanelBuyBoosters.BoosterElement[cdPacks.Length];
        for (int i = 0; i < cdPacks.Length; i++)
        {
            shop.Boosters[i] = new PanelBuyBoosters.BoosterElement { PackInfo = cdPacks[i], ProductId = cdPacks[i].ProductId };
            ButtonCardPrices price = Button(Child(go, "ButtonBooster" + i), go, "BoosterClicked").AddComponent<ButtonCardPrices>();
            price.ProductIndex = i;
            price.PriceLabel = Label(price.gameObject, "Price");
            price.PriceIcon = Child(price.gameObject, "Icon").AddComponent<UISprite>();
        }
        shop.BoosterSelector = Child(go, "BoosterSelector");
        shop.BoosterOptionUIPanel = shop.BoosterSelector.AddComponent<UIPanel>();
        GameObject pack = Child(Child(shop.BoosterSelector, "Slot0"), "Pack");
        pack.AddComponent<BoxCollider>();
        pack.AddComponent<TweenAlpha>();
        pack.AddComponent<Animator>();
        pack.AddComponent<AnimatorEvents>();
        BoosterPackSelector selector = pack.AddComponent<BoosterPackSelector>();
        selector.WholePack = Child(pack, "Whole").AddComponent<SkinnedMeshRenderer>();
        selector.TornPack = Child(pack, "Torn").AddComponent<SkinnedMeshRenderer>();
        selector.BoostFX = CdFx(pack, "BoostFX");
        selector.UltraBoostFX = CdFx(pack, "UltraBoostFX");
        CurrencyButton cost = Child(pack, "Cost").AddComponent<CurrencyButton>();
        cost.costLabel = Label(cost.gameObject, "Label");
        cost.costSprite = Child(cost.gameObject, "Icon").AddComponent<UISprite>();
        shop.CardDetailObj = Child(go, "CardDetail");
        shop.CardPackDetailObj = Child(go, "PackDetail");
        CardPackDetailUI detail = shop.CardPackDetailObj.AddComponent<CardPackDetailUI>();
        detail.Title = Label(shop.CardPackDetailObj, "Title");
        detail.UpsellObj = Child(shop.CardPackDetailObj, "Upsell");
        detail.UpsellLabel = Label(detail.UpsellObj, "Label");
        shop.OpenPositionObject = Child(go, "OpenPosition");
        shop.ExpSpawnLoc = Child(go, "ExpSpawn").transform;
        shop.BankUpgradeHint = Child(go, "BankUpgradeHint");
        shop.BoostParent0 = Child(go, "Boost0");
        shop.BoostParent0.AddComponent<TweenScale>();
        shop.BoostParent1 = Child(go, "Boost1");
        shop.BoostParent1.AddComponent<TweenScale>();
        shop.TitleField = Label(go, "Title");
        shop.DisableIfTitleTooLong = Child(go, "Chiron");
        shop.OpenBoosterSoundFlash = CdCue(go, "FlashCue");
        shop.SpecialCardReveal = CdCue(go, "SpecialCue");
        shop.PacksFalling = CdCue(go, "FallingCue");
        shop.PreopenPack = CdCue(go, "PreopenCue");
        // The shop's own card row (emptied when a pack is chosen) and where revealed cards fly from.
        go.AddComponent<PanelOpenBooster>().CardPrefab = cdCardFace;
        Child(go, "CardRow").AddComponent<UIGrid>();
        Button(Child(go, "ButtonClose"), go, "ClosePanel");
        // The player's card inventory (CardInventory on Player opens it and closes the shop).
        Button(Child(go, "ButtonInventory"), PlayerObject, "DisplayCardInventoryUI");
    }

    // A booster pack sold under a catalogue product: count cards of rarity R_UNIT2 (the ticket card's).
    static CardPackInfo CdPack(string productId, ModifyCurrencyParam cost, int count)
    {
        GameObject go = Engine.NewPrefab("Pack" + productId);
        CardPackInfo pack = go.AddComponent<CardPackInfo>();
        pack.ProductId = productId;
        pack.Cost = cost;
        pack.SecondaryCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 0, "Booster");
        pack.ExperienceValue = 10;
        pack.Cards = new CardPackInfo.CardSlot[count == 0 ? 0 : 1];
        if (count > 0)
            pack.Cards[0] = new CardPackInfo.CardSlot { Count = count, options = new[] { new CardPackInfo.CardSlot.CardOption { Rarity = CardInfo.eCardRarity.R_UNIT2, Weight = 1 } } };
        Inspector.Defaults(go);
        return pack;
    }

    // The opened pack: its cards in a drag list, face down until centred, with the card detail.
    static void CdOpenBoosterPanel(GameObject panel)
    {
        PanelOpenBoosterFast reveal = panel.AddComponent<PanelOpenBoosterFast>();
        reveal.CardDetailObj = CdCenteredCards(panel);
        reveal.CardPrefab = cdCardFace;
        Button(Child(panel, "ButtonClose"), panel, "ClosePanel");
    }

    // A drag list of cards, each shown when centred, and the card detail (returned): the opened pack's, the credits'.
    static GameObject CdCenteredCards(GameObject panel)
    {
        GameObject list = Child(panel, "CardList");
        FastDragList drag = list.AddComponent<FastDragList>();
        drag.CellSize = 100;
        drag.TotalWidth = 600;
        list.AddComponent<DragListCenterOnChild>();
        return CardDetail(panel, "CardDetail").gameObject;
    }

    static CardPackInfo[] cdPacks;

    static ParticleSystemAutoDeactivate CdFx(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<ParticleSystem>();
        return go.AddComponent<ParticleSystemAutoDeactivate>();
    }

    // A reward the player taps in the mini-game (its button sends TestPress).
    static GameObject CdRewardButton(string name, ModifyCurrencyParam reward)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<TweenScale>();
        ButtonBullseyeReward button = go.AddComponent<ButtonBullseyeReward>();
        button.RewardAmount = Label(go, "Amount");
        button.Rewards = new[] { reward };
        go.AddComponent<UIButtonMessage>().functionName = "TestPress";
        Inspector.Defaults(go);
        return go;
    }

    // A card face with its name and count (the booster panels show their cards with it).
    static void CdCardFace()
    {
        if (cdCardFace != null)
            return;
        cdCardFace = Engine.NewPrefab("InventoryCard");
        cdCardFace.AddComponent<BoxCollider>();
        cdCardFace.AddComponent<DragListContents>();
        // Centred in a drag list it grows.
        cdCardFace.AddComponent<TweenScale>();
        CardPackCard face = cdCardFace.AddComponent<CardPackCard>();
        face.CardName = Label(cdCardFace, "CardName");
        face.CardsOwned = Label(cdCardFace, "CardsOwned");
        face.CardsOwnedBG = Child(cdCardFace, "CardsOwnedBG");
        face.BlockerSprite = Child(cdCardFace, "Blocker");
        Inspector.Defaults(cdCardFace);
    }

    // The card hand (built once; other areas' cards join it through CdHandCard): DraggableCardHandUI on Player
    // over the PanelCardHandUI tree, category tabs, the owned cards in a drag list, the card detail.
    static void CdHand(UIPanelReferences refs)
    {
        if (cdHandCategory == null)
        {
            cdHandCategory = Engine.NewPrefab("HandCategory");
            cdHandCategory.AddComponent<BoxCollider>();
            cdHandCategory.AddComponent<UIButton>();
            cdHandCategory.AddComponent<UICheckbox>();
            cdHandCategory.AddComponent<NotifyCentered>();
            cdHandCategory.AddComponent<UIButtonMessage>().functionName = "CreateCardsInCategory";
            CardUICategoryReference cat = cdHandCategory.AddComponent<CardUICategoryReference>();
            cat.CatIcon = Child(cdHandCategory, "Icon").AddComponent<UISprite>();
            cat.SpriteBackground = Child(cdHandCategory, "Background").AddComponent<UISprite>();
            Inspector.Defaults(cdHandCategory);
            foreach (CardInfo card in Prefabs.Cards)
                HandCard(card);
            cdTicketCard = CdCard("CardGrantTickets1", CardInfo.eCardCategory.C_ECON);
            cdTicketCard.CardRarity = CardInfo.eCardRarity.R_UNIT2;
            CardGrantResources grant = cdTicketCard.gameObject.AddComponent<CardGrantResources>();
            grant.CurrencyAward = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 500, "Card");
            grant.bActivatesAnywhere = true;
            grant.ExpPlayValue = 5;
            Inspector.Defaults(cdTicketCard.gameObject);
            CdSuperUnit("SuperTechBot1");
        }
        // Category colours, rarity backgrounds and colours, one per enum value (blank art).
        CardInventory inventory = PlayerObject.GetComponent<CardInventory>();
        inventory.CardCategoryColor = new Color[(int)CardInfo.eCardCategory.C_COUNT + 1];
        for (int i = 0; i < inventory.CardCategoryColor.Length; i++)
            inventory.CardCategoryColor[i] = Color.white;
        inventory.CardRarityBGSpriteName = new string[System.Enum.GetValues(typeof(CardInfo.eCardRarity)).Length];
        for (int i = 0; i < inventory.CardRarityBGSpriteName.Length; i++)
            inventory.CardRarityBGSpriteName[i] = "RarityBG" + i;
        Color[] rarityColors = new Color[inventory.CardRarityBGSpriteName.Length];
        for (int i = 0; i < rarityColors.Length; i++)
            rarityColors[i] = Color.white;
        inventory.RarityColor = inventory.CardBGColor = inventory.CardTextColor = inventory.CardRarityTextColor = inventory.CardFoilColor = rarityColors;
        GameObject hand = refs.PanelCardHandUI;
        hand.SetActive(true);
        hand.AddComponent<AudioSource>();
        CardUIReference r = hand.GetComponent<CardUIReference>();
        // The cards take the touches through the UI camera (their layer is the list's).
        GameObject list = Child(hand, "CardList");
        list.layer = LayerMask.NameToLayer("UI");
        r.CardDragList = list.AddComponent<FastDragList>();
        r.CardDragList.CellSize = 100;
        r.CardGrid = list;
        r.CategoryGrid = Child(hand, "Categories");
        r.CategoryGrid.AddComponent<UITable>();
        r.CategoryPrefab = cdHandCategory;
        r.CardDetail = CardDetail(hand, "CardDetail");
        r.IdleInstanceContainer = Child(hand, "Idle");
        r.CategoryPopup = Child(hand, "CategoryPopup");
        r.CategoryLabel = Label(r.CategoryPopup, "Label");
        r.CategoryPopup.AddComponent<TweenScale>();
        PlayerObject.AddComponent<DraggableCardHandUI>();
        // At the bottom of the screen, below the base: a card is lifted out of it onto its target.
        hand.transform.localPosition = new Vector3(0f, -300f, 0f);
    }

    // A card that can be played from the hand, registered as a Resource under its name (CardLibrary finds it there).
    static CardInfo CdCard(string name, CardInfo.eCardCategory category)
    {
        GameObject go = Engine.NewPrefab(name);
        CardInfo info = go.AddComponent<CardInfo>();
        info.CardNameLocKey = name;
        info.CardImageName = name;
        info.CardCategory = category;
        HandCard(info);
        Resources.Register(name, go);
        return info;
    }

    static GameObject cdHandCategory, cdMasteryBuilding;

    // A super unit: the card that grants it (CardGrant<name>), its spawn card (Card<name>) with the wake UI
    // shown on it while it is fatigued, and the unit with three ability slots.
    static void CdSuperUnit(string name)
    {
        GameObject unit = CdPrefab(name);
        UnitInfo info = unit.AddComponent<UnitInfo>();
        info.UnitCategory = UnitInfo.eUnitCategory.CAT_TECH;
        info.SpawnStat = GameStat.EStats.TechUnitsSpawned;
        SuperUnitComponent component = unit.AddComponent<SuperUnitComponent>();
        component.AvailableAbilities = new SuperUnitAbilitySpec[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject ability = Engine.NewPrefab("SuperUnitAbilityUselesslyDoNothing");
            component.AvailableAbilities[i] = new SuperUnitAbilitySpec { AbilityPrefab = ability.AddComponent<SuperUnitAbilityUselesslyDoNothing>() };
        }
        GameObject wake = Engine.NewPrefab("CardWakeUI");
        Label(wake, "Costlabel");
        Button(Child(wake, "WakeButton"), null, "OnWakeClick");
        // The spawn card stands for one owned unit in an attack (transient: gone when it ends): it cannot be traded, and no
        // pack holds it (nor the grant).
        CardInfo spawn = CdCard("Card" + name, CardInfo.eCardCategory.C_TECH);
        spawn.bIsTransient = true;
        spawn.bCannotTrade = true;
        spawn.CardRarity = CardInfo.eCardRarity.R_SUPERUNIT;
        CardSpawnSuperUnit spawnCard = spawn.gameObject.AddComponent<CardSpawnSuperUnit>();
        spawnCard.SpawnPrefab = unit;
        spawnCard.CardWakeUIPrefab = wake;
        Inspector.Defaults(spawn.gameObject);
        CardInfo grant = CdCard("CardGrant" + name, CardInfo.eCardCategory.C_STRUCTURE);
        grant.CardRarity = CardInfo.eCardRarity.R_SUPERTOYGRANT;
        CardGrantSuperUnit grantCard = grant.gameObject.AddComponent<CardGrantSuperUnit>();
        grantCard.SuperUnitCardPrefabSpawn = spawn;
        grantCard.SpawnPrefab = cdSuperHome = CdSuperUnitHome(name + "Home");
        Inspector.Defaults(grant.gameObject);
        Inspector.Defaults(unit);
    }

    // A super unit's home: its unit loiters there; the pie offers the unit's panel and, while it rests, the paid wake.
    static GameObject CdSuperUnitHome(string name)
    {
        GameObject go = CdBuilding(name);
        go.GetComponent<BuildingInfo>().bDisallowInfoButton = true;
        go.AddComponent<BuildingPieMenu>();
        BuildingSuperUnitManager home = go.AddComponent<BuildingSuperUnitManager>();
        home.LoiterPrefab = Engine.NewPrefab(name + "Loiter");
        home.LoiterPrefab.AddComponent<Animator>();
        home.LoiterPrefab.AddComponent<LoiterAI>();
        home.LoiterPrefab.AddComponent<UnitInfo>();
        // It walks about its home (a body pushed by its rigidbody).
        home.LoiterPrefab.AddComponent<CapsuleCollider>();
        home.LoiterPrefab.AddComponent<Rigidbody>().useGravity = false;
        MoveDirectlyToPos walk = home.LoiterPrefab.AddComponent<MoveDirectlyToPos>();
        walk.speed = 10;
        walk.turnSpeed = 10;
        Inspector.Defaults(home.LoiterPrefab);
        home.ButtonPrefab = PieButton("PieSuperUnit", "DisplaySuperUnitManagerUI", 1);
        home.FeedMeVO = CdCue(go, "FeedMe");
        home.ChompVO = CdCue(go, "Chomp");
        home.LevelUpCue = CdCue(go, "LevelUp");
        home.WakeUpCue = CdCue(go, "WakeUp");
        home.UIBarPrefab = Engine.NewPrefab("SuperUnitTimeBar");
        Label(home.UIBarPrefab, "Time");
        Child(home.UIBarPrefab, "Bar").AddComponent<UISlider>();
        home.SuperToyUIPrefab = Engine.NewPrefab(name + "Toy");
        home.SuperToyUIPrefab.AddComponent<Animator>();
        go.AddComponent<FinishNow>().ButtonPrefab = PieButton("PieWakeUp", "OnWakeUp", 2);
        Inspector.Defaults(go);
        return go;
    }

    // The super unit panel: stats, experience and abilities, the target cards are fed to, the name field
    // (submitting it keeps the name: PanelSuperUnitManager on the same panel) and the close button.
    static void CdSuperUnitPanel(PanelSuperUnitInfo info)
    {
        if (cdAbilityInfo == null)
        {
            cdAbilityInfo = Engine.NewPrefab("AbilityInfo");
            SuperUnitAbilityInfo a = cdAbilityInfo.AddComponent<SuperUnitAbilityInfo>();
            a.NameLabel = Label(cdAbilityInfo, "Name");
            a.DescLabel = Label(cdAbilityInfo, "Desc");
            a.LevelLabel = Label(cdAbilityInfo, "Level");
            a.AbilitySprite = Child(cdAbilityInfo, "Icon").AddComponent<UISprite>();
            a.LevelUpButton = Button(Child(cdAbilityInfo, "LevelUp"), cdAbilityInfo, "LevelUpClick");
        }
        GameObject go = info.gameObject;
        InfoStats(info);
        info.ExperienceLabel = Label(go, "Experience");
        info.ExperienceSlider = Child(go, "ExperienceBar").AddComponent<UISlider>();
        info.AbilityInfos = new AbilityStatus[3];
        for (int i = 0; i < 3; i++)
        {
            AbilityStatus a = info.AbilityInfos[i] = Child(go, "Ability" + i).AddComponent<AbilityStatus>();
            a.NameLabel = Label(a.gameObject, "Name");
            a.StatLabel = Label(a.gameObject, "Stat");
            a.BarContainer = Child(a.gameObject, "Bar");
            a.CurrentSlider = Child(a.BarContainer, "Current").AddComponent<UISlider>();
            a.CurrentSlider.foreground = Child(a.CurrentSlider.gameObject, "Foreground").transform;
            a.NextSlider = Child(a.BarContainer, "Next").AddComponent<UISlider>();
        }
        // The target cards are dropped on, above the hand: a collider on the layer the hand's drop looks for.
        GameObject eat = Child(go, "EatTarget");
        eat.layer = LayerMask.NameToLayer("UberUI");
        eat.transform.localPosition = new Vector3(0f, 250f, 0f);
        eat.AddComponent<BoxCollider>().size = new Vector3(500f, 300f, 1f);
        info.eatCardTarget = eat.AddComponent<EatCardTarget>();
        info.FeedToTitle = Label(go, "FeedTitle");
        info.FeedUIHover = Child(go, "FeedHover");
        info.FeedToXPAmount = Label(info.FeedUIHover, "Amount");
        info.LevelUpObj = Child(go, "LevelUp");
        info.LevelUpLevel = Label(info.LevelUpObj, "Level");
        info.SuperToyLoc = Child(go, "SuperToy");
        info.ExitButton = Button(Child(go, "ButtonClose"), go, "ClosePanel").GetComponent<UIButton>();
        GameObject field = Child(go, "Name");
        field.AddComponent<BoxCollider>();
        UIInput input = field.AddComponent<UIInput>();
        input.label = info.LabelName = Label(field, "Label");
        input.eventReceiver = go;
        input.functionName = "SaveChanges";
        PanelSuperUnitManager manager = go.AddComponent<PanelSuperUnitManager>();
        manager.LabelExp = Label(go, "Exp");
        manager.LabelNumUnits = Label(go, "NumUnits");
        manager.AbilityUIContainer = Child(go, "Abilities");
        manager.AbilityGrid = Child(manager.AbilityUIContainer, "Grid").AddComponent<UIGrid>();
        manager.AbilityPrefab = cdAbilityInfo;
        manager.InfoUIContainer = Child(go, "Info");
    }

    static GameObject cdSuperHome, cdAbilityInfo;

    // A tech unit and its card, free at attack start once mastered (tech units spawned: 0 for the first card, 10 for the second).
    static GameObject CdMasteryBuilding(string name)
    {
        GameObject unit = CdPrefab("TechSoldier1");
        UnitInfo info = unit.AddComponent<UnitInfo>();
        info.UnitCategory = UnitInfo.eUnitCategory.CAT_TECH;
        info.SpawnStat = GameStat.EStats.TechUnitsSpawned;
        unit.AddComponent<Animator>();
        // The panel shows the unit's model, not the unit itself (which would walk a path).
        GameObject model = Engine.NewPrefab("TechSoldier1Model");
        model.AddComponent<Animator>();
        BuildingMastery.MasteryInfo mastery = new BuildingMastery.MasteryInfo { levels = new List<BuildingMastery.MasteryInfo.LevelInfo>(), ModelPrefab = model };
        foreach (int required in new[] { 0, 10 })
        {
            // Given by mastery only, for one attack (transient; no pack holds it).
            CardInfo card = CdCard("CardTechSoldier1Mastered" + required, CardInfo.eCardCategory.C_TECH);
            card.bIsTransient = true;
            card.CardRarity = required == 0 ? CardInfo.eCardRarity.R_MASTERY1 : CardInfo.eCardRarity.R_MASTERY2;
            CardSpawnUnit spawn = card.gameObject.AddComponent<CardSpawnUnit>();
            spawn.SpawnPrefab = unit;
            Inspector.Defaults(card.gameObject);
            mastery.levels.Add(new BuildingMastery.MasteryInfo.LevelInfo { FreeUnitCard = spawn, RequiredStatVal = required });
        }
        // The unit's own card, which the player owns and plays.
        CardInfo soldier = CdCard("CardTechSoldier1", CardInfo.eCardCategory.C_TECH);
        soldier.gameObject.AddComponent<CardSpawnUnit>().SpawnPrefab = unit;
        Inspector.Defaults(soldier.gameObject);
        GameObject go = CdBuilding(name);
        BuildingMastery b = go.AddComponent<BuildingMastery>();
        b.UnitCategory = UnitInfo.eUnitCategory.CAT_TECH;
        b.MasteryUnits = new List<BuildingMastery.MasteryInfo> { mastery };
        b.ButtonPrefabShowUI = PieButton("PieMastery", "OnOpenMasteryUI", 3);
        go.AddComponent<BuildingPieMenu>();
        Inspector.Defaults(go);
        return go;
    }

    // The mastery panel: one element per unit with its progress, badge, model and next free card.
    static void CdMasteryPanel(PanelMastery panel)
    {
        GameObject go = panel.gameObject;
        panel.TitleLabel = Label(go, "Title");
        panel.BadgeSpriteStrings = new[] { "Badge1", "Badge2" };
        panel.ThemeObjects = new[] { Child(go, "ThemeTech"), Child(go, "ThemePlush"), Child(go, "ThemeBeast") };
        GameObject e = Child(go, "Element0");
        MasteryElement element = e.AddComponent<MasteryElement>();
        element.ProgressBar = Child(e, "Progress").AddComponent<UISlider>();
        element.ProgressLabel = Label(e, "ProgressLabel");
        element.UnitParent = Child(e, "Unit");
        element.Badge = Child(e, "Badge").AddComponent<UISprite>();
        element.MasteryCardObj = Child(e, "Card");
        CardPackCard card = element.MasteryCardObj.AddComponent<CardPackCard>();
        card.CardName = Label(element.MasteryCardObj, "CardName");
        element.MasteryDetailObj = CardDetail(e, "Detail").gameObject;
        panel.Elements = new[] { element };
        Button(Child(go, "ButtonClose"), go, "OnClose");
    }
    static CardInfo cdTicketCard;

    static GameObject cdGenerator, cdBottle, cdMonkey, cdExpEvent, cdVault, cdCardFace, cdBullseye, cdTicketsButton, cdCapsButton;

    static GameObject CdFindRoot(string name)
    {
        return roots.Find(r => r.name == name);
    }

    static T[] CdAppend<T>(T[] items, T item)
    {
        List<T> list = new List<T>(items);
        list.Add(item);
        return list.ToArray();
    }

    // Floating "+N" text, as the HUD prefabs carry it.
    static GameObject CdHudText(string name)
    {
        GameObject go = CdPrefab(name);
        go.AddComponent<HUDText>();
        go.AddComponent<UIFollowTarget>();
        return go;
    }

    static GameObject CdPrefab(string name)
    {
        GameObject go = Engine.NewPrefab(name);
        Resources.Register(name, go);
        return go;
    }

    static GameObject CdParticles(string name)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<ParticleSystem>();
        return go;
    }

    static AudioCue CdCue(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<AudioSource>();
        return go.AddComponent<AudioCue>();
    }

    // A plain 2x2 building, registered under its name (its health and the other building parts come from BldParts).
    static GameObject CdBuilding(string name)
    {
        GameObject go = Prefabs.Building(name, 2, 2);
        go.GetComponent<BuildingPlacement>().CanRotate = false;
        return go;
    }

    // A card vault: raises the card limit to 40 at level 0; its pie offers the card inventory (the catalogue panel).
    static GameObject CdCardVault(string name)
    {
        GameObject go = CdBuilding(name);
        go.AddComponent<CardStorage>().Amount = new[] { 40, 60 };
        go.GetComponent<BuildingInfo>().bDisallowInfoButton = true;
        go.AddComponent<BuildingPieMenu>();
        go.AddComponent<BuildingCardInventory>().ButtonPrefab = PieButton("PieCardInventory", "DisplayCardInventoryUI", 3);
        Inspector.Defaults(go);
        return go;
    }

    // A ticket generator: 1000 tickets per level-0 store, filling at 500 a second (more at levels 1 and 2).
    static GameObject CdGenerator(string name)
    {
        GameObject go = CdBuilding(name);
        CurrencyGenerator gen = go.AddComponent<CurrencyGenerator>();
        gen.GeneratesType = GameCurrencyComponent.CurrencyTypes.WOOD;
        gen.GenerationInfo = new[]
        {
            new CurrencyGenerator.LevelGenerationInfo { MaximumCapacity = 1000, GenerationRate = 500 },
            new CurrencyGenerator.LevelGenerationInfo { MaximumCapacity = 2000, GenerationRate = 600 },
            new CurrencyGenerator.LevelGenerationInfo { MaximumCapacity = 3000, GenerationRate = 700 },
        };
        gen.ShowIconMult = 0.1f;
        gen.FloatingTextDuration = 0.5f;
        gen.IconLocObj = Child(go, "IconLoc");
        gen.FXRetrieve = Child(go, "FXRetrieve");
        gen.FXRetrieve.AddComponent<ParticleSystem>();
        gen.SoundCues = new[] { CdCue(go, "Collect") };
        gen.HUDTextPrefab = CdHudText("GeneratorHUDText");
        gen.ButtonCollect = PieButton("PieCollect", "OnCollectResources", 2);
        GameObject ready = CdPrefab("UIEconReady");
        ready.AddComponent<UISprite>();
        ready.AddComponent<UIFollowTarget>();
        ready.AddComponent<UIButtonMessage>().functionName = "OnCollectResources";
        ready.AddComponent<UIForwardEvents>();
        ready.AddComponent<BoxCollider>();
        gen.UIEconReadyPrefab = ready;
        Inspector.Defaults(go);
        return go;
    }

    // A bottle: a removable on a free grid spot, cleared from its pie for 10 tickets and 1 s of a builder's time.
    static GameObject CdBottle()
    {
        GameObject go = CdPrefab("Bottle");
        go.AddComponent<BoxCollider>();
        Child(go, "Mesh").AddComponent<MeshRenderer>();
        Removable removable = go.AddComponent<Removable>();
        removable.RemoveCost = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 10, "Bottle") };
        removable.RemoveTime = 1;
        removable.RemoveButtonPrefab = PieButton("PieRemove", "RemoveRemovable", 0);
        go.AddComponent<BuildingPieMenu>();
        go.AddComponent<BuildGridBlocker>().enabled = false;
        Inspector.Defaults(go);
        return go;
    }

    // The sleeping monkey: tickets (kept in the save) or caps (applied on the server).
    static GameObject CdMonkey()
    {
        GameObject go = CdPrefab("BadMonkey");
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<Animator>();
        BadMonkey monkey = go.AddComponent<BadMonkey>();
        monkey.RewardTickets = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 50, "BadMonkey") };
        monkey.RewardCaps = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 5, "BadMonkey", true) };
        monkey.TicketsFXPrefab = CdParticles("TicketsFX");
        monkey.CapsFXPrefab = CdParticles("CapsFX");
        monkey.SleepingFX = Child(go, "SleepingFX");
        monkey.PanicFX = Child(go, "PanicFX");
        monkey.PanicFX.AddComponent<ParticleSystem>();
        monkey.PanicFX.SetActive(false);
        monkey.HUDTextPrefab = CdHudText("MonkeyHUDText");
        monkey.WakeUpCue = CdCue(go, "WakeUp");
        // Woken, it runs to the command center (a body pushed by its rigidbody); its mover is off while it sleeps.
        go.AddComponent<Rigidbody>().useGravity = false;
        MoveDirectlyToPos run = go.AddComponent<MoveDirectlyToPos>();
        run.speed = 20;
        run.turnSpeed = 10;
        run.enabled = false;
        Inspector.Defaults(go);
        return go;
    }

    // A ticket that a defeated unit drops.
    static void CdTicketDrop()
    {
        GameObject go = CdPrefab("TicketDrop");
        go.AddComponent<BoxCollider>();
        TicketDropRewards drop = go.AddComponent<TicketDropRewards>();
        drop.effectPrefab = CdParticles("TicketDropFX");
        drop.HUDTextPrefab = CdHudText("TicketDropHUDText");
        Inspector.Defaults(go);
    }
}
