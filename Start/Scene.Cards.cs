// Scene "Base", currency and cards (issue 12): ticket generator, card vault, tap bonuses, bullseye and card inventory panels, in their plainest working form.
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
        pm.AllSaveableBuildingPrefabs = CdAppend(CdAppend(pm.AllSaveableBuildingPrefabs, cdGenerator), cdVault);
        BuildGrid grid = CdFindRoot("BuildGrids").transform.Find("BuildGridMain").GetComponent<BuildGrid>();
        grid.BuildingTypes = CdAppend(CdAppend(grid.BuildingTypes, cdGenerator), cdVault);

        // Tap bonuses: bottles and the bad monkey spawn on the main grid's free spots.
        GameObject bottles = CdFindRoot("BottleGenerator");
        BottleGenerator bottleGenerator = bottles.GetComponent<BottleGenerator>();
        bottleGenerator.MaxBottles = 3;
        bottleGenerator.BottlePrefab = cdBottle;
        BadMonkeyManager monkeys = bottles.GetComponent<BadMonkeyManager>();
        monkeys.MaxMonkeys = 1;
        monkeys.BadMonkeyPrefab = cdMonkey;
        monkeys.ValidBuildGrids = new List<GameObject> { grid.gameObject };

        CdInventoryPanel(refs.PanelCardInventoryUI);
        CdBullseyePanel(refs.PanelBullseye.GetComponent<PanelBullseye>());
        GameObject camera = CdFindRoot("MainCamera");
        if (camera.GetComponent<UIDraggableCamera>() == null)
            camera.AddComponent<UIDraggableCamera>();
    }

    // The bullseye mini-game: reward buttons pop up for 20 s, then a one-card pack is won.
    static void CdBullseyePanel(PanelBullseye bullseye)
    {
        if (cdBullseye == null)
        {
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

    // The card inventory: a drag list of owned cards with counts, category buttons and the total.
    static void CdInventoryPanel(GameObject panel)
    {
        if (cdCategoryButton == null)
        {
            cdCategoryButton = Engine.NewPrefab("InventoryCategory");
            cdCategoryButton.AddComponent<BoxCollider>();
            cdCategoryButton.AddComponent<UIButton>();
            cdCategoryButton.AddComponent<UIButtonMessage>().functionName = "OnClickCategory";
            cdCategoryButton.AddComponent<CardUICategoryReference>().CatIcon = Child(cdCategoryButton, "Icon").AddComponent<UISprite>();
            cdCardFace = Engine.NewPrefab("InventoryCard");
            cdCardFace.AddComponent<BoxCollider>();
            cdCardFace.AddComponent<DragListContents>();
            CardPackCard face = cdCardFace.AddComponent<CardPackCard>();
            face.CardName = Label(cdCardFace, "CardName");
            face.CardsOwned = Label(cdCardFace, "CardsOwned");
            face.BlockerSprite = Child(cdCardFace, "Blocker");
            Inspector.Defaults(cdCategoryButton);
            Inspector.Defaults(cdCardFace);
        }
        PanelCardInventory inventory = panel.AddComponent<PanelCardInventory>();
        GameObject list = Child(panel, "CardList");
        FastDragList drag = list.AddComponent<FastDragList>();
        drag.CellSize = 100;
        drag.TotalWidth = 600;
        list.AddComponent<DragListCenterOnChild>();
        inventory.CardPrefab = cdCardFace;
        inventory.CategoryGrid = Child(panel, "Categories").AddComponent<UIGrid>();
        inventory.CategoryPrefab = cdCategoryButton;
        inventory.LabelNumCards = Label(panel, "NumCards");
        GameObject close = Child(panel, "ButtonClose");
        close.AddComponent<BoxCollider>();
        UIButtonMessage message = close.AddComponent<UIButtonMessage>();
        message.target = panel;
        message.functionName = "OnClose";
    }

    static GameObject cdGenerator, cdBottle, cdMonkey, cdExpEvent, cdVault, cdCategoryButton, cdCardFace, cdBullseye, cdTicketsButton, cdCapsButton;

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

    // A plain 2x2 building that can be hit, registered under its name.
    static GameObject CdBuilding(string name)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<BuildingInfo>().DisplayName = name;
        BuildingPlacement placement = go.AddComponent<BuildingPlacement>();
        placement.Width = 2;
        placement.Height = 2;
        GameObject mesh = Child(go, "PlacementMesh");
        mesh.AddComponent<MeshRenderer>();
        placement.PlacementMeshObject = mesh;
        go.GetComponent<BuildingData>().DataInfo = new[] { new BuildingData.UpgradeData() };
        go.AddComponent<Attackable>();
        Resources.Register(name, go);
        return go;
    }

    // A card vault: raises the card limit to 40 at level 0.
    static GameObject CdCardVault(string name)
    {
        GameObject go = CdBuilding(name);
        go.AddComponent<CardStorage>().Amount = new[] { 40, 60 };
        go.AddComponent<BuildingCardInventory>();
        Inspector.Defaults(go);
        return go;
    }

    // A ticket generator: 1000 tickets per level-0 store, filling at 500 a second.
    static GameObject CdGenerator(string name)
    {
        GameObject go = CdBuilding(name);
        CurrencyGenerator gen = go.AddComponent<CurrencyGenerator>();
        gen.GeneratesType = GameCurrencyComponent.CurrencyTypes.WOOD;
        gen.GenerationInfo = new[] { new CurrencyGenerator.LevelGenerationInfo { MaximumCapacity = 1000, GenerationRate = 500 } };
        gen.ShowIconMult = 0.1f;
        gen.FloatingTextDuration = 0.5f;
        gen.IconLocObj = Child(go, "IconLoc");
        gen.FXRetrieve = Child(go, "FXRetrieve");
        gen.FXRetrieve.AddComponent<ParticleSystem>();
        gen.SoundCues = new[] { CdCue(go, "Collect") };
        gen.HUDTextPrefab = CdHudText("GeneratorHUDText");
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

    // A bottle: a removable on a free grid spot.
    static GameObject CdBottle()
    {
        GameObject go = CdPrefab("Bottle");
        go.AddComponent<BoxCollider>();
        Child(go, "Mesh").AddComponent<MeshRenderer>();
        Removable removable = go.AddComponent<Removable>();
        removable.RemoveCost = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 10, "Bottle") };
        removable.RemoveTime = 1;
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
