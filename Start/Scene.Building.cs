// Scene "Base", building area: building components and pie buttons, the main grid's collider for dragged buildings, the task-exception, info and builder panels, upgrade/speed-up cards (blank art).
using UnityEngine;

public static partial class BaseScene
{
    static partial void Building()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        BldBuildingPrefabs();

        // The camera looks down on the base, so the icons and pie menus that follow buildings are on screen; it can be dragged.
        GameObject camera = roots.Find(r => r.name == "MainCamera");
        camera.transform.position = new Vector3(0f, 60f, -45f);
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -60f, 45f));
        if (camera.GetComponent<UIDraggableCamera>() == null)
            camera.AddComponent<UIDraggableCamera>();
        BldCombatText(refs.CombatTextPrefab);
        BldTaskExceptionPanel(refs);
        // Upgrades are gated by the player's level (another area may set a fuller table).
        ExperienceManager xp = PlayerObject.GetComponent<ExperienceManager>();
        if (xp.ExpNextLevelRequirements == null || xp.ExpNextLevelRequirements.Length < 2)
            xp.ExpNextLevelRequirements = new[] { 100, 250, 450, 700, 1000 };
        if (xp.ExpEventPrefab == null)
        {
            if (bldExpEvent == null)
            {
                bldExpEvent = Engine.NewPrefab("ExpEvent");
                bldExpEvent.AddComponent<ExpEvent>().amountLabel = Label(bldExpEvent, "Amount");
            }
            xp.ExpEventPrefab = bldExpEvent;
            xp.ExpEventParent = PanelRoot;
        }
        BldInfoPanel(refs);
        BldUpgradeInfoPanel(refs.UpgradeInfoPanel);
        BldConfirmButtons(refs.ConfirmDialog);

        BldEditMode();
        BldGridCollider();
        BldThemes();

        // Hiring builders: a button for BuilderManager.OnAddBuilderClick (found by name in its Awake).
        BuilderManager builders = PlayerObject.GetComponent<BuilderManager>();
        builders.MaximumPurchaseableBuilders = 4;
        Button(Child(PanelRoot, "AddBuilderButton"), PlayerObject, "OnAddBuilderClick");
    }

    // Edit mode: the toggle's icon sends OnClick to the toggle, which plays its animation and cues.
    static void BldEditMode()
    {
        foreach (GameObject icon in new[] { Prefabs.ToggleIconNormal, Prefabs.ToggleIconEditMode })
            if (string.IsNullOrEmpty(icon.GetComponent<UIButtonMessage>().functionName))
                icon.GetComponent<UIButtonMessage>().functionName = "OnClick";
        ConstructionToggle toggle = roots.Find(r => r.name == "ConstructionToggle").GetComponent<ConstructionToggle>();
        Child(toggle.gameObject, "Model").AddComponent<Animation>();
        toggle.ToggleOn = BldCue(toggle.gameObject, "ToggleOn");
        toggle.ToggleOff = BldCue(toggle.gameObject, "ToggleOff");
        PanelConstructionFailure failure = PlayerObject.GetComponent<UIPanelReferences>().ConstructionFailurePanel;
        failure.labels = new[] { Label(failure.gameObject, "Reason0"), Label(failure.gameObject, "Reason1") };
        if (bldFailureIndicator == null)
        {
            bldFailureIndicator = Engine.NewPrefab("ConstructionFailureIndicator");
            bldFailureIndicator.AddComponent<UIFollowTarget>();
        }
        toggle.ConstructionFailureIndicatorPrefab = bldFailureIndicator;
    }

    // The main grid takes the ray of a dragged building (BuildingPlacement.MoveBuilding): its plane spans -5..5 locally.
    static void BldGridCollider()
    {
        GameObject grid = roots.Find(r => r.name == "BuildGrids").transform.Find("BuildGridMain").gameObject;
        if (grid.GetComponent<Collider>() == null)
            grid.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f);
    }

    static AudioCue BldCue(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<AudioSource>();
        return go.AddComponent<AudioCue>();
    }

    // Themes: a button per theme in edit mode; Plush World is bought with caps through its card.
    static void BldThemes()
    {
        ThemeManager themes = roots.Find(r => r.name == "ThemeManager").GetComponent<ThemeManager>();
        if (bldThemeCard == null)
        {
            bldThemeCard = Engine.NewPrefab("CardThemePlushWorld");
            CardInfo info = bldThemeCard.AddComponent<CardInfo>();
            info.CardNameLocKey = bldThemeCard.name;
            info.CardCategory = CardInfo.eCardCategory.C_STRUCTURE;
            info.DirectPurchaseCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 300, "Theme");
            CardChangeTheme change = bldThemeCard.AddComponent<CardChangeTheme>();
            change.Theme = ThemeManager.eThemes.THEME_PLUSHWORLD;
            change.ThemeName = "PlushWorld";
            HandCard(info);
            Resources.Register(bldThemeCard.name, bldThemeCard);
            bldThemeButtons = new[] { PieButton("ButtonThemeGrassland", "ChangeThemeGrassland", 0), PieButton("ButtonThemePlushWorld", "ChangeThemePlushWorld", 1) };
        }
        themes.Themes[0].ButtonPrefab = bldThemeButtons[0];
        themes.Themes.Add(new ThemeManager.ThemeEnvironment
        {
            ThemeName = "PlushWorld", Theme = ThemeManager.eThemes.THEME_PLUSHWORLD, ThemeContainer = Child(themes.gameObject, "PlushWorld"),
            ButtonPrefab = bldThemeButtons[1], CardToUnlockTheme = bldThemeCard.GetComponent<CardInfo>(),
        });
        themes.ButtonUILeft = Child(PanelRoot, "ThemeButtonsLeft");
        themes.GridUILeft = themes.ButtonUILeft.AddComponent<UIGrid>();
        themes.ButtonUIRight = Child(PanelRoot, "ThemeButtonsRight");
        themes.GridUIRight = themes.ButtonUIRight.AddComponent<UIGrid>();
    }

    static GameObject bldFailureIndicator, bldThemeCard;
    static GameObject[] bldThemeButtons;

    // Made once per process, as the prefabs are: what a building needs to be built, upgraded, finished and repaired.
    static GameObject bldPieUpgrade, bldPieInfo, bldPieFinish, bldPieRotate, bldPieAccept, bldPieCancel, bldRotateButton, bldTimeBar, bldExpEvent, bldUpgradeIcon, bldUpgradeInfoRow;

    static void BldBuildingPrefabs()
    {
        if (bldPieUpgrade == null)
        {
            bldPieUpgrade = PieButton("PieUpgrade", "OnUpgradeButton", 1);
            bldPieInfo = PieButton("PieInfo", "TryDisplayInfo", 0);
            bldPieFinish = PieButton("PieFinishNow", "OnFinishNow", 2);
            bldPieRotate = PieButton("PieRotate", "RotateCW", 3);
            bldPieAccept = PieButton("PieAccept", "OnAccept", 4);
            bldPieCancel = PieButton("PieCancel", "OnCancel", 5);
            bldRotateButton = PieButton("ButtonRotate", "RotateCW", 0);
            bldRotateButton.AddComponent<UIFollowTarget>();
            bldTimeBar = Engine.NewPrefab("UITimeBar");
            bldTimeBar.AddComponent<UILabel>();
            bldTimeBar.AddComponent<UISlider>();
            // The arrow or lock over a building while an upgrade card is held.
            bldUpgradeIcon = Engine.NewPrefab("UpgradeIcon");
            bldUpgradeIcon.AddComponent<UISprite>();
            bldUpgradeIcon.AddComponent<UIFollowTarget>();
            // A row of the upgrade info popup: its text.
            bldUpgradeInfoRow = Engine.NewPrefab("UpgradeInfoRow");
            bldUpgradeInfoRow.AddComponent<UILabel>();
            BldUpgradeCard("CardUpgradeStructure1").AddComponent<CardUpgradeBuilding>();
            BldUpgradeCard("CardUpgradeAccel1").AddComponent<CardAccelerateConstruction>().Seconds = 3600;
            foreach (CardInfo card in Prefabs.Cards)
                HandCard(card);
        }
        foreach (GameObject b in Prefabs.Buildings)
            BldParts(b);
    }

    // A building's parts for being built, upgraded, finished, selected and repaired (once: the prefab keeps them).
    static void BldParts(GameObject b)
    {
        if (b.GetComponent<Construction>() != null)
            return;
        // Level 0 is the build (100 wood, 2 s); levels 1 and 2 are upgrades (200 wood, 1 h).
        BuildingData data = b.GetComponent<BuildingData>();
        data.DataInfo = new[] { BldLevel(2f, 100), BldLevel(3600f, 200), BldLevel(3600f, 200) };
        // Off until SetConstructionMode(true) turns it on with a new task (unchecked in the inspector).
        Construction construction = b.AddComponent<Construction>();
        construction.UIBarPrefab = bldTimeBar;
        construction.enabled = false;
        BuildingUpgrade upgrade = b.AddComponent<BuildingUpgrade>();
        upgrade.ButtonPrefab = bldPieUpgrade;
        upgrade.UIBarPrefab = bldTimeBar;
        upgrade.RequiredPlayerLevels = new int[(int)BuildingData.eBuildData.MAX];
        upgrade.RequiredPlayerLevels[1] = 5;
        upgrade.upgradeIconPrefab = bldUpgradeIcon;
        upgrade.IconLocObj = Child(b, "UpgradeIconLoc");
        if (b.GetComponent<FinishNow>() == null)
            b.AddComponent<FinishNow>().ButtonPrefab = bldPieFinish;
        if (b.GetComponent<BuildingPieMenu>() == null)
            b.AddComponent<BuildingPieMenu>();
        b.GetComponent<BuildingInfo>().ButtonPrefab = bldPieInfo;
        BuildingPlacement placement = b.GetComponent<BuildingPlacement>();
        placement.ButtonPrefabRotatePie = bldPieRotate;
        placement.ButtonPrefabAccept = bldPieAccept;
        placement.ButtonPrefabCancel = bldPieCancel;
        placement.ButtonPrefabRotate = bldRotateButton;
        if (b.GetComponent<Attackable>() == null)
            b.AddComponent<Attackable>().MaxHealthAtLevel = new[] { 500f, 700f, 900f };
        if (b.GetComponent<BuildingRepair>() == null)
            b.AddComponent<BuildingRepair>().HealthPerSecond = 100f;
        Inspector.Defaults(b);
    }

    static BuildingData.UpgradeData BldLevel(float seconds, int wood)
    {
        return new BuildingData.UpgradeData
        {
            BuildTime = seconds,
            UpgradePrereqs = new BuildingPrereq[0],
            BuildCost = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, wood, "Build") },
        };
    }

    static GameObject BldUpgradeCard(string name)
    {
        GameObject go = Engine.NewPrefab(name);
        CardInfo info = go.AddComponent<CardInfo>();
        info.CardNameLocKey = name;
        info.CardImageName = name;
        info.CardCategory = CardInfo.eCardCategory.C_STRUCTURE;
        HandCard(info);
        Resources.Register(name, go);
        return go;
    }

    // Attackable.Start puts a HUDText that follows the building into the combat text panel.
    static void BldCombatText(GameObject prefab)
    {
        if (prefab.GetComponent<HUDText>() == null)
            prefab.AddComponent<HUDText>();
        if (prefab.GetComponent<UIFollowTarget>() == null)
            prefab.AddComponent<UIFollowTarget>();
    }

    // TaskExceptionUI.AddException finds "PanelTaskException" among the panels of Anchor - Center's PanelSelector.
    static void BldTaskExceptionPanel(UIPanelReferences refs)
    {
        GameObject go = refs.TaskException;
        go.name = "PanelTaskException";
        GameObject center = PanelRoot.transform.parent.Find("Anchor - Center").gameObject;
        PanelSelector selector = center.GetComponent<PanelSelector>() ?? center.AddComponent<PanelSelector>();
        if (selector.panels == null)
            selector.panels = new System.Collections.Generic.List<GameObject>();
        selector.panels.Add(go);
        TaskExceptionUI ui = go.AddComponent<TaskExceptionUI>();
        go.AddComponent<TweenScale>();
        ui.TitleLabel = Label(go, "Title");
        ui.DescriptionLabel = Label(go, "Description");
        ui.FinishLabel = Label(Button(Child(go, "ButtonFinish"), go, "Finish"), "Label");
        ui.CancelLabel = Label(Button(Child(go, "ButtonCancel"), go, "Cancel"), "Label");
        ui.LevelContainer = Child(go, "Level");
        ui.LevelLabel = Label(ui.LevelContainer, "Label");
        GameObject card = Child(go, "Card");
        ui.CardParts = card.AddComponent<CardUIPartsReference>();
        ui.CardParts.CardName = Label(card, "CardName");
        ui.CapsIcon = Child(go, "CapsIcon");
        // The caps shown as a card (the price of more card room).
        ui.CurrencyCard = Child(go, "CurrencyCard");
        ui.CurrencyCard.AddComponent<CardInfo>().CardNameLocKey = "CardCurrencyCaps";
    }

    // UIInfo on the InfoUI panel: the building's name, level, health with the next level's preview, its card, recycle.
    static void BldInfoPanel(UIPanelReferences refs)
    {
        GameObject go = refs.InfoUI;
        UIInfo info = go.AddComponent<UIInfo>();
        InfoStats(info);
        info.LabelName = Label(go, "Name");
        info.LabelCurrencyGen = Label(go, "CurrencyGen");
        info.SliderCurrencyGenCurrent = Child(go, "CurrencyGenCurrent").AddComponent<UISlider>();
        info.SliderCurrencyGenNext = Child(go, "CurrencyGenNext").AddComponent<UISlider>();
        info.LabelHealRate = Label(go, "HealRate");
        info.SliderHealRateCurrent = Child(go, "HealRateCurrent").AddComponent<UISlider>();
        info.SliderHealRateNext = Child(go, "HealRateNext").AddComponent<UISlider>();
        info.RecycleButton = Button(Child(go, "ButtonRecycle"), go, "OnRecycle");
        Button(Child(go, "ButtonClose"), go, "OnClose");
    }

    // The popup over the building an upgrade card is held over: it follows the building, a row per info in its grid.
    static void BldUpgradeInfoPanel(PanelUpgradeInfo panel)
    {
        panel.followtarget = panel.gameObject.AddComponent<UIFollowTarget>();
        panel.grid = Child(panel.gameObject, "Grid").AddComponent<UIGrid>();
        panel.UpgradeInfoPrefabs = new GameObject[(int)BuildingUpgrade.UpgradeInfoTypes.MAX];
        for (int i = 0; i < panel.UpgradeInfoPrefabs.Length; i++)
            panel.UpgradeInfoPrefabs[i] = bldUpgradeInfoRow;
    }

    // The confirm dialog's buttons, unless another area wired them already.
    static void BldConfirmButtons(GameObject dialog)
    {
        PanelConfirmDialog d = dialog.GetComponent<PanelConfirmDialog>();
        if (d.ConfirmButton.GetComponent<UIButtonMessage>() != null)
            return;
        Button(d.ConfirmButton.gameObject, dialog, "OnAccept");
        Button(d.CancelButton, dialog, "OnCancel");
    }
}
