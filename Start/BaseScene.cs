// Scene "Base", built in code: the named objects the scripts look up, with their components and inspector wiring.
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    // Loads scene "Base" as the engine would at launch; Application.LoadLevel("Base") builds it again.
    public static void Build()
    {
        Engine.LevelBuilder = Populate;
        Application.LoadLevel("Base");
    }

    // Scene objects are made inactive and woken together once wired, as Unity sets a scene's fields before Awake.
    static readonly List<GameObject> roots = new List<GameObject>();

    static void Populate(string level)
    {
        roots.Clear();
        Prefabs.Register();

        new GameObject("StartUp").AddComponent<StartUp>();
        Root("XMPPManager").AddComponent<XMPPManager>();
        AudioManager audio = Root("AudioManager").AddComponent<AudioManager>();
        audio.MaximumCueLimits = new int[(int)AudioManager.AudioCueCategories.MAX];
        for (int i = 0; i < audio.MaximumCueLimits.Length; i++)
            audio.MaximumCueLimits[i] = -1;
        AudioCue[] musicCues = Cues(audio.gameObject, "Music", (int)AudioMusicManager.MusicModes.MAX, AudioManager.AudioCueCategories.MUSIC);
        AudioCue[] ambientCues = Cues(audio.gameObject, "Ambient", (int)ThemeManager.eThemes.MAX, AudioManager.AudioCueCategories.NONE);

        // NGUI's 2D root with its own orthographic camera, one screen pixel to a unit, drawn over the world's camera (deeper),
        // so UICamera.mainCamera is it; it takes the touches on the UI layers, the world camera's UICamera the rest.
        int uiLayers = LayerMask.GetMask("UI", "UberUI");
        GameObject ui = Root("UI Root (2D)");
        Camera uiCamera = Child(ui, "Camera").AddComponent<Camera>();
        uiCamera.orthographic = true;
        uiCamera.orthographicSize = Screen.height / 2f;
        uiCamera.nearClipPlane = -1000f;
        uiCamera.farClipPlane = 1000f;
        uiCamera.depth = 1f;
        uiCamera.cullingMask = uiLayers;
        uiCamera.gameObject.AddComponent<UICamera>().eventReceiverMask = uiLayers;

        GameObject camera = Root("MainCamera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().cullingMask = ~uiLayers;
        camera.AddComponent<UICamera>().eventReceiverMask = ~uiLayers;

        GameObject anchor = Child(ui, "Anchor");
        Child(anchor, "Anchor - Left");
        Child(anchor, "Anchor - Center");
        Child(anchor, "Anchor - Right");
        GameObject panels = PanelRoot = Child(anchor, "PANEL_DYNAMIC");

        GameObject tutorial = new GameObject("Tutorial");
        tutorial.SetActive(false);
        // The tutorial's script is not part of this scene's data: steps 0..26 are blank, and a save at step 26 has finished it.
        TutorialManager tutorialManager = tutorial.AddComponent<TutorialManager>();
        tutorialManager.Steps = new TutorialManager.TutorialStep[27];
        for (int i = 0; i < tutorialManager.Steps.Length; i++)
            tutorialManager.Steps[i] = new TutorialManager.TutorialStep();

        Root("BuildingContainer");
        GameObject grids = Root("BuildGrids");
        BuildGrid grid = Child(grids, "BuildGridMain").AddComponent<BuildGrid>();
        grid.tag = "BuildGrid";
        grid.Width = 40;
        grid.Height = 40;
        grid.BuildingTypes = Prefabs.Buildings;
        grid.transform.localScale = new Vector3(40f, 1f, 40f);

        Player(panels, tutorial);
        roots.Add(tutorial);

        GameObject monetization = Root("Monetization");
        PurchaseableProductSpec spec = monetization.AddComponent<PurchaseableProductSpec>();
        spec.specs = new PurchaseableProductSpec.Spec[(int)PurchaseableProductSpec.ProductEnum.MAX];
        for (int i = 0; i < spec.specs.Length; i++)
        {
            string id = ((PurchaseableProductSpec.ProductEnum)i).ToString();
            spec.specs[i] = new PurchaseableProductSpec.Spec { AndroidProductID = id.ToLowerInvariant(), iOSProductID = id.ToLowerInvariant(), UberProductID = id };
        }
        monetization.AddComponent<TransactionHistoryManager>();
        monetization.AddComponent<PromotionManager>();

        GameObject gifts = Root("GiftManager");
        gifts.AddComponent<IncomingGiftManager>();
        gifts.AddComponent<OutgoingGiftManager>();
        GameObject trades = Root("TradeManager");
        trades.AddComponent<TradePublishManager>();
        trades.AddComponent<TradeBrowsingManager>();
        ThemeManager themes = Root("ThemeManager").AddComponent<ThemeManager>();
        themes.BaseBoard = Child(themes.gameObject, "BaseBoard");
        themes.BaseBoard.AddComponent<MeshRenderer>();
        // The ground under the base, where a card held over the base is placed (layer "Ground").
        themes.BaseBoard.layer = LayerMask.NameToLayer("Ground");
        themes.BaseBoard.AddComponent<BoxCollider>().size = new Vector3(400f, 0f, 400f);
        themes.Themes = new List<ThemeManager.ThemeEnvironment>
        {
            new ThemeManager.ThemeEnvironment { ThemeName = "Grassland", Theme = ThemeManager.eThemes.THEME_GRASSLAND, ThemeContainer = Child(themes.gameObject, "Grassland") },
        };
        GameObject bottles = Root("BottleGenerator");
        BottleGenerator bottleGenerator = bottles.AddComponent<BottleGenerator>();
        bottleGenerator.MinSeconds = 60;
        bottleGenerator.MaxSeconds = 120;
        BadMonkeyManager monkeys = bottles.AddComponent<BadMonkeyManager>();
        monkeys.MinSeconds = 600;
        monkeys.MaxSeconds = 1200;
        ConstructionToggle toggle = Root("ConstructionToggle").AddComponent<ConstructionToggle>();
        toggle.ToggleIconNormalPrefab = Prefabs.ToggleIconNormal;
        toggle.ToggleIconEditModePrefab = Prefabs.ToggleIconEditMode;
        Root("NPCDefenseData").AddComponent<NPCDefenseData>();
        // Off until an attack turns it on (EnablePlayer).
        Root("AttackingPlayer").AddComponent<AttackingArmyManager>().enabled = false;
        Root("ObservingPlayer").AddComponent<ObservingPlayer>();
        Root("ReplayPlayer");
        Root("FXContainer");

        // What each job area adds (Start/Scene.<Area>.cs).
        Account(); Building(); Cards(); Attack(); Defence(); Clans(); Friends(); Quests(); Shop(); Battle();

        foreach (GameObject root in roots)
            Inspector.Defaults(root);
        Engine.LoadScene(roots);
        // Added once the scene is awake, so its Start, which plays the base music and ambience, comes after its cues' Starts
        // (a cue that has not started does not play).
        AudioMusicManager music = audio.gameObject.AddComponent<AudioMusicManager>();
        music.MusicCues = musicCues;
        music.AmbientSounds = ambientCues;
    }

    // PANEL_DYNAMIC, where the panels stand, and the Player object, while the scene is built.
    static GameObject PanelRoot, PlayerObject;

    static partial void Account();
    static partial void Building();
    static partial void Cards();
    static partial void Attack();
    static partial void Defence();
    static partial void Clans();
    static partial void Friends();
    static partial void Quests();
    static partial void Shop();
    static partial void Battle();

    static void Player(GameObject panels, GameObject tutorial)
    {
        GameObject player = PlayerObject = Root("Player");
        PlayerManager pm = player.AddComponent<PlayerManager>();
        pm.AllSaveableBuildingPrefabs = Prefabs.Buildings;
        pm.AllSaveableRemovablePrefabs = new GameObject[0];
        pm.StartingBaseTemplate = new TextAsset(Prefabs.StartingBase);
        pm.TutorialMan = tutorial;
        pm.tileManagers = new ApproachTileManager[0];
        pm.otherTileManagers = new BaseTileManager[0];
        player.AddComponent<TaskManager>();
        Currency(player, GameCurrencyComponent.CurrencyTypes.WOOD, 100000, panels);
        Currency(player, GameCurrencyComponent.CurrencyTypes.CREDITS, 100000000, panels);
        player.AddComponent<CardInventory>();
        player.AddComponent<ArmyManager>();
        player.AddComponent<StatManager>().stats = Stats();
        player.AddComponent<QuestManager>().quests = new List<QuestManager.QuestData> { Quest("SentChat", GameStat.EStats.INVALID) };
        player.AddComponent<ExperienceManager>();
        player.AddComponent<ShieldManager>();
        player.AddComponent<AvatarManager>().defaultAvatarImage = Prefabs.NPCBases[0].AvatarImageString;
        player.AddComponent<ChallengeManager>();
        player.AddComponent<MedalManager>();
        DailyRewardManager daily = player.AddComponent<DailyRewardManager>();
        daily.CardToGive = Prefabs.Cards[0];
        daily.MaxCards = 1;
        daily.DRUI = DailyReward(panels);
        player.AddComponent<SavedDefenseData>();
        player.AddComponent<ClanManager>();
        player.AddComponent<BuilderManager>();
        player.AddComponent<NPCBaseManager>().Bases = Prefabs.NPCBases;
        player.AddComponent<LeaderboardDivisionManager>();
        player.AddComponent<GenericSelection>();
        player.AddComponent<BuildingConstructionUI>();

        UIPanelReferences refs = player.AddComponent<UIPanelReferences>();
        refs.ConfirmDialog = ConfirmDialog(panels);
        refs.BlockingDialog = BlockingDialog(panels);
        refs.FriendsButton = Child(panels, "ButtonFriends");
        refs.ClanButton = Child(panels, "ButtonClan");
        refs.ChallengeButton = Child(panels, "ButtonChallenges");
        refs.CombatTextPrefab = Engine.NewPrefab("CombatText");
        refs.CardLootDisplayPrefab = Engine.NewPrefab("CardLootDisplay");
        Panels(refs, panels);
    }

    // The script on each panel that UIPanelReferences holds as a plain GameObject.
    static readonly Dictionary<string, System.Type> panelScripts = new Dictionary<string, System.Type>
    {
        { "AttackUI", typeof(AttackUI) }, { "LoginPanel", typeof(LoginUI) }, { "BuyBoosterUI", typeof(PanelBuyBoosters) },
        { "PanelCardHandUI", typeof(CardUIReference) }, { "PanelSuperUnitIconsUI", typeof(PanelSuperUnitShortcuts) },
        { "PanelAttack", typeof(PanelAttack) }, { "PanelBuyCredits", typeof(PanelBuyCredits) }, { "EndAttackPanel", typeof(EndAttack) },
        { "Credits", typeof(CreditsUI) }, { "CombatSummary", typeof(PanelCombatSummary) }, { "ExpUI", typeof(AvatarWidget) },
        { "PanelBullseye", typeof(PanelBullseye) }, { "PanelDefender", typeof(PanelDefender) }, { "ExitPanel", typeof(PanelExit) },
        { "SessionWaitPanel", typeof(PanelSessionWait) }, { "MiniQuestUI", typeof(PanelMiniQuest) }, { "QuestUI", typeof(PanelMainQuest) },
    };

    // Every panel field not wired above: a closed panel with its script, named after the field.
    static void Panels(UIPanelReferences refs, GameObject parent)
    {
        foreach (System.Reflection.FieldInfo f in typeof(UIPanelReferences).GetFields())
        {
            if (f.GetValue(refs) != null)
                continue;
            System.Type script;
            if (f.FieldType == typeof(GameObject))
            {
                GameObject go = Panel(parent, f.Name);
                if (panelScripts.TryGetValue(f.Name, out script))
                    go.AddComponent(script);
                f.SetValue(refs, go);
            }
            else if (typeof(MonoBehaviour).IsAssignableFrom(f.FieldType))
            {
                f.SetValue(refs, Panel(parent, f.Name).AddComponent(f.FieldType));
            }
        }
    }

    static void Currency(GameObject player, GameCurrencyComponent.CurrencyTypes type, int maximum, GameObject panels)
    {
        GameCurrencyComponent c = player.AddComponent<GameCurrencyComponent>();
        c.CurrencyType = type;
        c.Maximum = maximum;
        GameObject ui = Child(panels, "PanelEconomy" + type);
        PanelEconomy economy = ui.AddComponent<PanelEconomy>();
        economy.UICompMax = Label(ui, "Max");
        economy.UICompAmount = Label(ui, "Amount");
        economy.IconObject = Child(ui, "Icon");
        economy.UISliderScript = Child(ui, "Slider").AddComponent<UISlider>();
        c.EconomyUI = economy;
    }

    // One stat per GameStat.EStats value, in enum order.
    static GameStat[] Stats()
    {
        GameStat[] stats = new GameStat[System.Enum.GetValues(typeof(GameStat.EStats)).Length];
        for (int i = 0; i < stats.Length; i++)
            stats[i] = new GameStat();
        return stats;
    }

    // A quest and its reward; its one requirement is a stat to reach 1 (no stat counts INVALID: such a quest is
    // completed by name, by its own event).
    static QuestManager.QuestData Quest(string name, GameStat.EStats stat)
    {
        QuestManager.QuestData quest = new QuestManager.QuestData();
        quest.InternalName = name;
        quest.Reward = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 100, "Quest" + name) };
        quest.requirements = new List<QuestManager.QuestData.QuestRequirement> { new QuestManager.QuestData.QuestRequirement { stat = stat, amount = 1 } };
        return quest;
    }

    // Looping cues under the AudioManager (its volume broadcast reaches them), each with a blank clip.
    static AudioCue[] Cues(GameObject parent, string name, int count, AudioManager.AudioCueCategories category)
    {
        AudioCue[] cues = new AudioCue[count];
        for (int i = 0; i < count; i++)
        {
            GameObject go = Child(parent, name + i);
            go.AddComponent<AudioSource>();
            AudioCueLooping cue = go.AddComponent<AudioCueLooping>();
            cue.Category = category;
            cue.Clips = new List<AudioClip> { AudioClip.Create(go.name, 44100, 1, 44100, false, false) };
            cues[i] = cue;
        }
        return cues;
    }

    static GameObject ConfirmDialog(GameObject panels)
    {
        GameObject go = Panel(panels, "PanelConfirmDialog");
        PanelConfirmDialog dialog = go.AddComponent<PanelConfirmDialog>();
        go.AddComponent<TweenScale>();
        dialog.TitleLabel = Label(go, "Title");
        dialog.DescriptionLabel = Label(go, "Description");
        GameObject confirm = Child(go, "ButtonConfirm");
        dialog.ConfirmButton = confirm.transform;
        dialog.ConfirmLabel = Label(confirm, "Label");
        dialog.CancelButton = Child(go, "ButtonCancel");
        dialog.CancelLabel = Label(dialog.CancelButton, "Label");
        return go;
    }

    static DailyRewardUI DailyReward(GameObject panels)
    {
        GameObject go = Panel(panels, "PanelDailyReward");
        DailyRewardUI ui = go.AddComponent<DailyRewardUI>();
        go.AddComponent<TweenScale>();
        ui.ExceptionText = Label(go, "ExceptionText").gameObject;
        ui.MainText = Label(go, "MainText").gameObject;
        GameObject card = Child(go, "Card");
        ui.CardUI = card.AddComponent<CardPackCard>();
        ui.CardUI.CardName = Label(card, "CardName");
        ui.CardUI.CardText = Label(card, "CardText");
        ui.CardUI.CardsOwned = Label(card, "CardsOwned");
        return ui;
    }

    static GameObject BlockingDialog(GameObject panels)
    {
        GameObject go = Panel(panels, "PanelBlockingDialog");
        PanelBlockingDialog dialog = go.AddComponent<PanelBlockingDialog>();
        dialog.TitleLabel = Label(go, "Title");
        dialog.DescriptionLabel = Label(go, "Description");
        dialog.TipsObj = Child(go, "Tips");
        dialog.LabelTip = Label(dialog.TipsObj, "Label");
        return go;
    }

    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // A closed panel: inactive until the game opens it.
    static GameObject Panel(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        go.SetActive(false);
        return go;
    }

    // A button: a collider for the touch, UIButton for isEnabled, UIButtonMessage sending function to target.
    static GameObject Button(GameObject go, GameObject target, string function)
    {
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>();
        UIButtonMessage message = go.AddComponent<UIButtonMessage>();
        message.target = target;
        message.functionName = function;
        return go;
    }

    // What a UIInfo panel shows of every card: its place, texts, and the current and next health and damage.
    static void InfoStats(UIInfo info)
    {
        GameObject go = info.gameObject;
        go.AddComponent<TweenScale>();
        info.CardLoc = Child(go, "CardLoc");
        info.LabelDesc = Label(go, "Desc");
        info.LabelLevel = Label(go, "Level");
        info.LabelHealth = Label(go, "Health");
        info.SliderHealthCurrent = Child(go, "HealthCurrent").AddComponent<UISlider>();
        info.SliderHealthNext = Child(go, "HealthNext").AddComponent<UISlider>();
        info.LabelDamage = Label(go, "Damage");
        info.SliderDamageCurrent = Child(go, "DamageCurrent").AddComponent<UISlider>();
        info.SliderDamageNext = Child(go, "DamageNext").AddComponent<UISlider>();
    }

    // A pie menu button prefab: the building's pie menu orders its buttons and they send function to the building.
    static GameObject PieButton(string name, string function, int order)
    {
        GameObject go = Engine.NewPrefab(name);
        go.AddComponent<UISprite>();
        go.AddComponent<BoxCollider>();
        go.AddComponent<ButtonSortOrder>().SortValue = order;
        // It acts on the press: the press takes the selection from the building, whose pie closes then.
        UIButtonMessage message = go.AddComponent<UIButtonMessage>();
        message.functionName = function;
        message.trigger = UIButtonMessage.Trigger.OnPress;
        return go;
    }

    static GameObject cardFace, placementFace;

    // A card's face in the hand and in panels, or the one shown where it is placed, with the parts the hand and the info
    // panel fill (each made once: prefabs outlive the scene; the hand keeps idle ones per prefab, so the two are apart).
    static GameObject CardFace(ref GameObject face, string name)
    {
        if (face == null)
        {
            face = Engine.NewPrefab(name);
            face.AddComponent<UIPanel>();
            CardPackCard parts = face.AddComponent<CardPackCard>();
            parts.CardName = Label(face, "CardName");
            parts.CardRarity = Label(face, "CardRarity");
            parts.CardsOwned = Label(face, "CardsOwned");
            parts.CardsOwnedBG = Child(face, "CardsOwnedBG");
            parts.CardValidPlacement = Child(face, "Valid");
            parts.CardInvalidPlacement = Child(face, "Invalid");
            parts.CustomUIContainer = Child(face, "Custom");
            Inspector.Defaults(face);
        }
        return face;
    }

    // What a card needs in the hand: its face, its placement marker (both with the parts the hand fills),
    // a collider for the touch and the drag that lifts it out of the hand.
    static void HandCard(CardInfo card)
    {
        if (card.HandUIPrefab == null || card.HandUIPrefab.GetComponent<CardPackCard>() == null)
            card.HandUIPrefab = CardFace(ref cardFace, "CardFace");
        if (card.PlacementUIPrefab == null || card.PlacementUIPrefab.GetComponent<UIPanel>() == null)
            card.PlacementUIPrefab = CardFace(ref placementFace, "CardPlacementFace");
        if (card.GetComponent<Collider>() == null)
            card.gameObject.AddComponent<BoxCollider>();
        UIDragObject drag = card.GetComponent<UIDragObject>() ?? card.gameObject.AddComponent<UIDragObject>();
        if (drag.target == null)
            drag.target = card.transform;
    }

    // A card's detail: attack, health, category and description.
    static CardDetailUI CardDetail(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        CardDetailUI detail = go.AddComponent<CardDetailUI>();
        detail.AttackInfoObj = Child(go, "Attack");
        detail.AttackLabel = Label(detail.AttackInfoObj, "Label");
        detail.HealthInfoObj = Child(go, "Health");
        detail.HealthLabel = Label(detail.HealthInfoObj, "Label");
        detail.CategorySprite = Child(go, "Category").AddComponent<UISprite>();
        detail.DescriptionLabel = Label(go, "Description");
        return detail;
    }

    static UILabel Label(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<UILabel>();
    }
}
