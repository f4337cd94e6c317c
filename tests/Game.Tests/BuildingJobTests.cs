/*
 * Drives building jobs through clicks and drag commands on the booted scene, then checks currency,
 * cards, timers and what survives a restart. The helpers boot a fresh named game, read a currency
 * amount, count finished saves and test whether a path names an active object. Every restart check
 * follows one order: make a save or wait for one, then Engine.Reset, Servers.NewProcess and
 * Servers.Boot. After that the test finds its objects again, so the values it checks come from the
 * loaded save.
 */
using UnityEngine;
using Xunit;

// Base building, upgrades and timers, through the start's scene and commands.
public class BuildingJobTests
{
    /// <summary>
    /// Every test starts from its own named fresh game, with the ticket_live preference set empty
    /// before booting.
    /// </summary>
    static PlayerManager Boot(string name)
    {
        Servers.Fresh(name);
        Servers.NewProcess();
        PlayerPrefs.SetString("ticket_live", "");
        return Servers.Boot();
    }

    /// <summary>
    /// The cast turns the enum into the index that getCurrencyComponent takes.
    /// </summary>
    static int Amount(PlayerManager pm, GameCurrencyComponent.CurrencyTypes type)
    {
        return pm.getCurrencyComponent((int)type).Amount;
    }


    /// <summary>
    /// Gives the number of finished saves so far, counted from the shared log under its lock. Read
    /// it before an action, then wait for it to grow.
    /// </summary>
    static int Saves()
    {
        lock (Servers.Log)
            return Servers.Log.FindAll(l => l.StartsWith("Save complete")).Count;
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so this is true only while the path names
    /// something active in the scene.
    /// </summary>
    static bool Open(string path)
    {
        return GameObject.Find(path) != null;
    }

    // Building click, then one of its pie menu's buttons.
    static void Pie(string building, string button)
    {
        // Pie buttons are spawned clones, hence the suffix added to the name. A 0.05 s frame then
        // runs before the caller's checks.
        Scenes.Pie(building, button + "(Clone)");
        Engine.Frame(0.05f);
    }

    // A finger drag from the building to a point on the ground (the pointer is where the finger is).
    static void DragTo(string building, Vector3 ground)
    {
        // Both ends are turned into screen points: the start is the centre of the building's
        // collider bounds. The drag command gets the screen delta, and InvariantCulture keeps a
        // dot as the decimal separator whatever the machine's locale.
        Vector3 from = Camera.main.WorldToScreenPoint(GameObject.Find(building).collider.bounds.center), to = Camera.main.WorldToScreenPoint(ground);
        Commands.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2}", building, to.x - from.x, to.y - from.y));
        // Waits up to 2 s for the touch count to reach zero, so the next step doesn't start during
        // the drag.
        Assert.True(Servers.RunUntil(() => UICamera.touchCount == 0, 2f), Servers.LogText);
    }

    [Fact]
    public void MoveAndRotateInEditModeIsSaved()
    {
        Boot("move-rotate");
        Scenes.Run("click ToggleIconEditMode(Clone)");
        DragTo("TowerGun1(Clone)", new Vector3(100f, 0f, -100f));
        Scenes.Run("click TowerGun1(Clone)");
        Scenes.Run("click ButtonRotate(Clone)");
        // The count is taken just before leaving edit mode, so the save that is awaited is the one
        // that leaving triggers.
        int saves = Saves();
        Scenes.Run("click ToggleIconNormal(Clone)");
        Assert.True(Servers.RunUntil(() => Saves() > saves), Servers.LogText);
        // The position and rotation checked below are read after a fresh load, so they come from
        // the save.
        Engine.Reset();
        Servers.NewProcess();
        Servers.Boot();
        Transform tower = GameObject.Find("TowerGun1(Clone)").transform;
        Assert.Equal(new Vector3(100f, 0f, -100f), tower.position);
        // The last argument is a number of decimal places: the y angle must round to 90.0.
        Assert.Equal(90f, tower.eulerAngles.y, 1);
    }

    // A save made mid-move (a pending autosave firing in edit mode) writes the building where it last stood.
    [Fact]
    public void ASaveMidMoveKeepsTheLastPlacedSpot()
    {
        PlayerManager pm = Boot("mid-move");
        Transform tower = GameObject.Find("TowerGun1(Clone)").transform;
        // The starting spot is kept, because after the reload the tower must be back there and not
        // at the dragged-to point.
        Vector3 old = tower.position;
        Scenes.Run("click ToggleIconEditMode(Clone)");
        DragTo("TowerGun1(Clone)", new Vector3(100f, 0f, -100f));
        Assert.NotEqual(old, tower.position);
        int saves = Saves();
        // Saving while edit mode is still on is what makes this a mid-move save.
        pm.Save();
        Assert.True(Servers.RunUntil(() => Saves() > saves), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        Servers.Boot();
        Assert.Equal(old, GameObject.Find("TowerGun1(Clone)").transform.position);
    }

    [Fact]
    public void BuildFromCardPaysPlacesAndFinishes()
    {
        PlayerManager pm = Boot("build");
        // Collecting fills the WOOD currency that the tower's cost of 100 is taken from, as
        // checked below.
        Scenes.Collect();
        int wood = Amount(pm, GameCurrencyComponent.CurrencyTypes.WOOD);
        Scenes.PlayFromHand("CardStructGun1", GameObject.Find("BuildGridMain"));
        Scenes.Run("click PieRotate(Clone)");
        Scenes.Run("click PieAccept(Clone)");
        // The eight starting buildings plus the new one; the new tower is last in the list, at
        // index 8.
        Assert.Equal(9, pm.Buildings.Count);
        // One press of PieRotate turns the tower to 90 degrees.
        Assert.Equal(90f, pm.Buildings[8].transform.eulerAngles.y, 1);
        Assert.Equal(wood - 100, Amount(pm, GameCurrencyComponent.CurrencyTypes.WOOD));
        // The starting hand holds one such card, and placing the tower spends it.
        Assert.Equal(0, CardInventory.instance.GetCardCount(CardLibrary.StringToCardChecked("CardStructGun1")));
        GameObject tower = pm.Buildings[8];
        Assert.True(tower.GetComponent<Construction>().IsConstructing());
        // Waits up to 10 s for construction to finish.
        Assert.True(Servers.RunUntil(() => tower.GetComponent<BuildingInfo>().bIsBuilt, 10), Servers.LogText);
        // The first tower built completes its quest.
        Assert.Equal(QuestManager.QuestData.ECompletionState.COMPLETE, pm.GetComponent<QuestManager>().quests.Find(q => q.InternalName == "BuildTower").CompletionState);
    }

    [Fact]
    public void UpgradeForCapsThenFinishNowCompletesIt()
    {
        PlayerManager pm = Boot("upgrade");
        BuildingUpgrade upgrade = GameObject.Find("CommandCenter(Clone)").GetComponent<BuildingUpgrade>();
        Pie("CommandCenter(Clone)", "PieUpgrade");
        // ButtonFinish pays the upgrade in caps: 1000 - 240 = 760. An upgrade task now exists, but
        // the level stays 0 while it runs.
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.Equal(1000 - 240, Amount(pm, GameCurrencyComponent.CurrencyTypes.CREDITS));
        Assert.NotNull(upgrade.UpgradeTask);
        Assert.Equal(0, upgrade.CurrentLevel);

        Pie("CommandCenter(Clone)", "PieFinishNow");
        // The finish-now price for 3600 s is 28 caps. After paying, 1000 - 240 - 28 = 732 caps
        // remain, the level is 1 at once and the task is gone.
        Assert.Equal(28, CurrencyToSpeedUpInfo.GenericSpeedUpCapsCost(3600));
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.Equal(1000 - 240 - 28, Amount(pm, GameCurrencyComponent.CurrencyTypes.CREDITS));
        Assert.True(1 == upgrade.CurrentLevel, Servers.LogText);
        Assert.Null(upgrade.UpgradeTask);
    }

    [Fact]
    public void InfoShowsNextLevelThenRecycleReturnsTheCard()
    {
        PlayerManager pm = Boot("recycle");
        Pie("TowerGun1(Clone)", "PieInfo");
        UIInfo info = GameObject.Find("InfoUI").GetComponent<UIInfo>();
        // Health is 500 on a 900 scale now and 700 at the next level; compared to 3 decimal
        // places, so about 0.556 and 0.778.
        Assert.Equal(500f / 900f, info.SliderHealthCurrent.sliderValue, 3);
        Assert.Equal(700f / 900f, info.SliderHealthNext.sliderValue, 3);
        Assert.True(info.SliderHealthNext.gameObject.activeSelf);

        CardInfo card = CardLibrary.StringToCardChecked("CardStructGun1");
        Scenes.Run("click InfoUI/ButtonRecycle");
        // A frame runs so that the confirm dialog exists before its button is clicked.
        Engine.Frame(0.05f);
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");
        // Removal isn't immediate, so the test allows up to 5 s for the building count to fall
        // from 8 to 7.
        Assert.True(Servers.RunUntil(() => pm.Buildings.Count == 7, 5), Servers.LogText);
        // The one card from the starting hand plus the returned one makes 2.
        Assert.Equal(2, CardInventory.instance.GetCardCount(card));
        Assert.Null(GameObject.Find("TowerGun1(Clone)"));
    }

    [Fact]
    public void HireBuilderAfterConfirmUntilTheMaximumHidesTheButton()
    {
        PlayerManager pm = Boot("hire-builder");
        BuilderManager builders = pm.GetComponent<BuilderManager>();
        Scenes.Run("click AddBuilderButton");
        Engine.Frame(0.05f);
        Scenes.Run("click PanelConfirmDialog/ButtonCancel");
        Servers.RunUntil(() => !Open("PanelConfirmDialog"), 2);
        // Cancelling the confirm dialog leaves PurchasedBuilders at 0.
        Assert.Equal(0, builders.PurchasedBuilders);

        // Setting the count to one below the maximum means a single confirmed purchase reaches it.
        // After that, AddBuilderButton is no longer active.
        builders.PurchasedBuilders = builders.MaximumPurchaseableBuilders - 1;
        Scenes.Run("click AddBuilderButton");
        Assert.True(Servers.RunUntil(() => Open("PanelConfirmDialog"), 2), Servers.LogText);
        Scenes.Run("click PanelConfirmDialog/ButtonConfirm");
        Assert.True(Servers.RunUntil(() => builders.PurchasedBuilders == builders.MaximumPurchaseableBuilders, 5), Servers.LogText);
        Assert.False(Open("AddBuilderButton"));
    }

    [Fact]
    public void ConstructionCatchesUpAfterReload()
    {
        PlayerManager pm = Boot("catch-up");
        Scenes.Collect();
        Scenes.PlayFromHand("CardStructGun1", GameObject.Find("BuildGridMain"));
        Scenes.Run("click PieAccept(Clone)");
        // The first wait lets the saves started by placing the tower finish, so the explicit save
        // runs alone; the second wait is for that save.
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0), Servers.LogText);
        pm.Save();
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        // The tower under construction is still in the loaded base at index 8, and it finishes
        // within 10 s after the load.
        Assert.Equal(9, pm.Buildings.Count);
        Construction tower = pm.Buildings[8].GetComponent<Construction>();
        Assert.True(Servers.RunUntil(() => tower.GetComponent<BuildingInfo>().bIsBuilt, 10), Servers.LogText);
        // Notifications: ScheduleNotification is empty in this code; GCM registration ends in the push stand-in's refusal.
        Assert.Contains("GCM Registration failed", Servers.LogText);
    }

    [Fact]
    public void RefusedBuildShowsTheCostThenCancelOrPayWithCaps()
    {
        // There is no Collect here, so the WOOD balance can't pay for the tower. Accepting opens
        // the task exception panel with the currency-required title.
        PlayerManager pm = Boot("refused-build");
        CardInfo card = CardLibrary.StringToCardChecked("CardStructGun1");
        Scenes.PlayFromHand("CardStructGun1", GameObject.Find("BuildGridMain"));
        Scenes.Run("click PieAccept(Clone)");
        TaskExceptionUI ui = GameObject.Find("PanelTaskException").GetComponent<TaskExceptionUI>();
        Assert.Equal("TaskExceptionCurrencyRequiredTitle", ui.TitleLabel.text);
        Scenes.Run("click PanelTaskException/ButtonCancel");
        Engine.Frame(0.05f);
        // Cancel places nothing and keeps the card in the hand.
        Assert.Equal(8, pm.Buildings.Count);
        Assert.Equal(1, CardInventory.instance.GetCardCount(card));

        Scenes.PlayFromHand("CardStructGun1", GameObject.Find("BuildGridMain"));
        Scenes.Run("click PieAccept(Clone)");
        // This is the caps price to fill WOOD up to the tower's 100 cost. The finish label ends
        // with it, and paying places the tower and takes that many caps out of 1000.
        int caps = pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).GetCreditCostToFillTo(100, true);
        Assert.EndsWith(caps.ToString(), ui.FinishLabel.text);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.Equal(9, pm.Buildings.Count);
        Assert.Equal(1000 - caps, Amount(pm, GameCurrencyComponent.CurrencyTypes.CREDITS));
        Assert.Equal(0, CardInventory.instance.GetCardCount(card));
    }

    [Fact]
    public void SpeedUpCardFinishesTheUpgradeAndTheNextLevelIsGated()
    {
        PlayerManager pm = Boot("speed-up");
        BuildingUpgrade upgrade = GameObject.Find("HouseTech1(Clone)").GetComponent<BuildingUpgrade>();
        // The starting hand's upgrade card, dragged onto the building, starts its upgrade.
        CardInfo card = CardLibrary.StringToCardChecked("CardUpgradeStructure1");
        // Playing the card onto the building's object starts the upgrade and uses up the card.
        Scenes.PlayFromHand("CardUpgradeStructure1", upgrade.gameObject);
        Assert.True(upgrade.UpgradeTask != null, Servers.LogText);
        Assert.Equal(0, CardInventory.instance.GetCardCount(card));
        // The starting hand's speed-up card, dragged onto the building being upgraded.
        CardInfo accel = CardLibrary.StringToCardChecked("CardUpgradeAccel1");
        Scenes.PlayFromHand("CardUpgradeAccel1", upgrade.gameObject);
        // The speed-up card finishes the upgrade: level 1 within 5 s, and the card is used up.
        Assert.True(Servers.RunUntil(() => upgrade.CurrentLevel == 1, 5), Servers.LogText);
        Assert.Equal(0, CardInventory.instance.GetCardCount(accel));

        // Level 2 needs player level 5: the caps price adds 1 per 1,000 XP short.
        Pie("HouseTech1(Clone)", "PieUpgrade");
        TaskExceptionUI ui = GameObject.Find("PanelTaskException").GetComponent<TaskExceptionUI>();
        // This is the XP still missing for player level 5. (shortXp + 999) / 1000 rounds the
        // thousands up, so 1 missing XP adds 1 cap and 4,500 adds 5, on top of 240.
        long shortXp = ExperienceManager.GetTotalExpForLevel(5) - ExperienceManager.TotalExperience;
        Assert.EndsWith((240 + (shortXp + 999) / 1000).ToString(), ui.FinishLabel.text);
        Assert.Equal("6", ui.LevelLabel.text);
    }

    [Fact]
    public void EditModeBuysAnUnownedThemeForCapsAndLeavingSaves()
    {
        PlayerManager pm = Boot("theme");
        ThemeManager themes = GameObject.Find("ThemeManager").GetComponent<ThemeManager>();
        ConstructionToggle toggle = GameObject.Find("ConstructionToggle").GetComponent<ConstructionToggle>();
        Scenes.Run("click ToggleIconEditMode(Clone)");
        Assert.True(toggle.IsEditMode());
        Scenes.Run("click ButtonThemePlushWorld(Clone)");
        // The theme is checked as not owned first, so the later true comes from the purchase.
        Assert.False(themes.OwnsTheme(ThemeManager.eThemes.THEME_PLUSHWORLD));
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.True(themes.OwnsTheme(ThemeManager.eThemes.THEME_PLUSHWORLD));
        // The theme took 300 caps: 1000 - 300 = 700.
        Assert.Equal(700, Amount(pm, GameCurrencyComponent.CurrencyTypes.CREDITS));
        // Only the chosen theme's child object is active.
        Assert.True(themes.transform.Find("PlushWorld").gameObject.activeSelf);
        Assert.False(themes.transform.Find("Grassland").gameObject.activeSelf);

        // Switching back to Grassland takes a single click with no dialog.
        Scenes.Run("click ButtonThemeGrassland(Clone)");
        Assert.True(themes.transform.Find("Grassland").gameObject.activeSelf);
        // The count is taken before leaving edit mode, so the save that is awaited is the one that
        // leaving triggers.
        int saves = Saves();
        Scenes.Run("click ToggleIconNormal(Clone)");
        Assert.False(toggle.IsEditMode());
        Assert.True(Servers.RunUntil(() => Saves() > saves), Servers.LogText);
    }

    // The bottles: the generator's timer, started at load, puts a bottle on a free spot; the save keeps it over a
    // restart; its pie clears it for 10 tickets and a builder's second, and the save no longer has it.
    [Fact]
    public void ABottleAfterItsTimerIsKeptThenClearedThroughItsPie()
    {
        // The bottle is a clone placed under the generator object.
        const string Bottle = "BottleGenerator/Bottle(Clone)";
        PlayerManager pm = Boot("bottle");
        System.Collections.Generic.List<Task> timer = new System.Collections.Generic.List<Task>();
        // ReportPendingTasks fills the list with the generator's tasks; the first entry is the
        // bottle timer.
        GameObject.Find("BottleGenerator").GetComponent<BottleGenerator>().ReportPendingTasks(timer);
        // At boot, the timer has between 50 and 120 s to go.
        Assert.InRange(timer[0].TimeLeft, 50, 120);
        // Shifting by -(TimeLeft) - 1 puts the timer one second past due; for example, 80 s left
        // gives AdjustTime(-81).
        timer[0].AdjustTime(-timer[0].TimeLeft - 1);
        Assert.True(Servers.RunUntil(() => Open(Bottle), 2), Servers.LogText);
        // The spot is kept to compare against after the restart.
        Vector3 spot = GameObject.Find(Bottle).transform.position;
        Engine.Frame(0.05f);
        pm.Save();
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        pm = Servers.Boot();
        Assert.Equal(spot, GameObject.Find(Bottle).transform.position);

        // Without tickets its pie's button does nothing; with the generator's it is cleared.
        Pie(Bottle, "PieRemove");
        // Pressing the button without WOOD leaves no PieRemove button in the scene afterwards.
        Assert.Null(GameObject.Find("PieRemove(Clone)"));
        int saves = Saves();
        Scenes.Collect();
        // Collecting triggers a save. The test waits up to 10 s for one more finished save and no
        // save still in progress.
        Assert.True(Servers.RunUntil(() => Saves() > saves && UberNet.performingSaveCount == 0, 10), Servers.LogText);
        int wood = Amount(pm, GameCurrencyComponent.CurrencyTypes.WOOD);
        Pie(Bottle, "PieRemove");
        // The clear costs 10 WOOD at once, but the bottle stays until the builder's work is done.
        Assert.Equal(wood - 10, Amount(pm, GameCurrencyComponent.CurrencyTypes.WOOD));
        Assert.True(Open(Bottle));
        saves = Saves();
        // The test then waits for the bottle to go and for the save that follows to finish before
        // restarting.
        Assert.True(Servers.RunUntil(() => !Open(Bottle) && Saves() > saves && UberNet.performingSaveCount == 0, 10), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        Servers.Boot();
        Assert.False(Open(Bottle));
    }

    [Fact]
    public void DamagedBuildingIsRepairedAfterLoad()
    {
        PlayerManager pm = Boot("repair");
        // Sends 200 damage to a tower whose full health is 500.
        GameObject.Find("TowerGun1(Clone)").SendMessage("ReceiveAttack", new AttackInfo(null, 200f));
        pm.Save();
        Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        Servers.Boot();
        Attackable tower = GameObject.Find("TowerGun1(Clone)").GetComponent<Attackable>();
        // The tower loads still damaged, then heals back to 500 within 10 s.
        Assert.True(tower.CurrentHealth < 500f, Servers.LogText);
        Assert.True(Servers.RunUntil(() => tower.CurrentHealth == 500f, 10), Servers.LogText);
    }
}
