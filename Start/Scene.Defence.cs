// Scene "Base", defence, replays and visits: the defence list and its rows, the replay and visit players, the NPC defence mission and the tower that fights it (blank art).
using UnityEngine;

public static partial class BaseScene
{
    static partial void Defence()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        DefenceArea.AttackList(refs.AttackList);
        // The defence list is the attack menu's multiplayer tab (its replay button closes the menu upwards).
        refs.AttackList.transform.parent = refs.AttackUI.transform;
        AttackUI attackUI = refs.AttackUI.GetComponent<AttackUI>();
        if (attackUI.attackList == null)
            attackUI.attackList = refs.AttackList;
        if (refs.ReplayUIPanel.speedSlider == null)
        {
            refs.ReplayUIPanel.speedSlider = Child(refs.ReplayUIPanel.gameObject, "SpeedSlider").AddComponent<UISlider>();
            refs.ReplayUIPanel.speedSlider.eventReceiver = refs.ReplayUIPanel.gameObject;
            refs.ReplayUIPanel.speedSlider.functionName = "OnSpeedSliderChange";
        }

        // The defender's HUD during a replay: the attacker's name and avatar.
        PanelDefender defender = refs.PanelDefender.GetComponent<PanelDefender>();
        if (defender.BaseNameLabel == null)
        {
            defender.BaseNameLabel = Label(defender.gameObject, "BaseName");
            AvatarWidget avatar = defender.gameObject.AddComponent<AvatarWidget>();
            avatar.sprite = Child(defender.gameObject, "AvatarSprite").AddComponent<UISprite>();
            avatar.texture = Child(defender.gameObject, "AvatarTexture").AddComponent<UITexture>();
            avatar.QuoteLabel = Label(defender.gameObject, "Quote");
        }

        // The replay player: PlayerReplay takes BeginReplay, ReplayManager plays (and records) the events.
        GameObject replayPlayer = roots.Find(r => r.name == "ReplayPlayer");
        if (replayPlayer.GetComponent<ReplayManager>() == null)
            replayPlayer.AddComponent<ReplayManager>();
        if (replayPlayer.GetComponent<PlayerReplay>() == null)
            replayPlayer.AddComponent<PlayerReplay>();

        // A damaged building shows a health bar (offline damage at load, repairs), unless another area gave one.
        GameObject healthBar = null;
        foreach (GameObject b in PlayerObject.GetComponent<PlayerManager>().AllSaveableBuildingPrefabs)
        {
            Attackable attackable = b.GetComponent<Attackable>();
            if (attackable == null || attackable.HealthBarPrefab != null)
                continue;
            if (healthBar == null)
            {
                healthBar = Engine.NewPrefab("HealthBar");
                healthBar.AddComponent<UISlider>();
                healthBar.AddComponent<UIFollowTarget>();
            }
            attackable.HealthBarPrefab = healthBar;
        }

        // The NPC defence mission: its player, one mission of soldiers from the attackers' spawner, and the
        // player's tower that fights them. GAME_DEFENCE_MISSION=<index> starts that mission once the base has loaded.
        GameObject defenseData = roots.Find(r => r.name == "NPCDefenseData");
        if (defenseData.GetComponent<NPCDefensePlayer>() == null)
            defenseData.AddComponent<NPCDefensePlayer>();
        NPCDefenseData missions = defenseData.GetComponent<NPCDefenseData>();
        missions.Missions = new[] { DefenceArea.Mission() };
        string mission = System.Environment.GetEnvironmentVariable("GAME_DEFENCE_MISSION");
        if (!string.IsNullOrEmpty(mission))
        {
            missions.bDebugStartMission = true;
            missions.nDebugMission = int.Parse(mission);
        }
        DefenceArea.TowerGun(Prefabs.Buildings[2]);
        // The combat summary's victory and defeat banners go on to its summary page (the tickets) when tapped.
        PanelCombatSummary summary = refs.CombatSummary.GetComponent<PanelCombatSummary>();
        foreach (GameObject banner in new[] { summary.VictorySubObj, summary.DefeatSubObj })
            if (banner.GetComponent<UIButtonMessage>() == null)
                Button(banner, summary.gameObject, "OnSummaryClick");

        // Visiting: the return-home panel with its button, and the label naming the visited player.
        ObservingPlayer observing = roots.Find(r => r.name == "ObservingPlayer").GetComponent<ObservingPlayer>();
        if (observing.ReturnHomePanel == null)
        {
            observing.ReturnHomePanel = Panel(PanelRoot, "PanelReturnHome");
            Button(Child(observing.ReturnHomePanel, "ButtonReturnHome"), observing.gameObject, "OnReturnHomeClick");
            observing.VisitingLabel = Label(observing.ReturnHomePanel, "Visiting");
        }
    }

    // The area's pieces (named apart from the other areas' helpers in this partial class).
    static class DefenceArea
    {
        // The defence history: a grid of rows, one per defence; each row's buttons send to the row.
        public static void AttackList(PanelAttackList list)
        {
            if (list.Grid != null)
                return;
            GameObject go = list.gameObject;
            list.DraggablePanel = go.AddComponent<UIDraggablePanel>();
            list.Grid = Child(go, "Grid").AddComponent<UIGrid>();
            list.Grid.sorted = true;
            list.ElementPrefab = row ?? Row();
        }

        // Made once per process: prefabs are assets and outlive scene loads.
        static GameObject row;
        static Texture2D portrait;

        // A soldier, a pause of three seconds, then another soldier.
        public static NPCDefenseData.NPCDefenseMission Mission()
        {
            NPCDefenseData.NPCDefenseAction soldier = new NPCDefenseData.NPCDefenseAction
            {
                actionType = NPCDefenseData.NPCDefenseAction.DefenseActionType.SPAWN_UNIT,
                card = ((GameObject)Resources.Load("CardTechSoldier1")).GetComponent<CardInfo>(),
            };
            NPCDefenseData.NPCDefenseAction pause = new NPCDefenseData.NPCDefenseAction { actionType = NPCDefenseData.NPCDefenseAction.DefenseActionType.PAUSE, extraData = 3f };
            return new NPCDefenseData.NPCDefenseMission
            {
                Portrait = portrait ?? (portrait = new Texture2D(1, 1)), internalName = "Defense0", MissionLocKey = "Defense0",
                Actions = new[] { soldier, pause, soldier },
            };
        }

        // A gun tower: it fires at what its detection sphere (range 60) finds, 100 damage a second at level 0.
        public static void TowerGun(GameObject tower)
        {
            if (tower.GetComponent<WeaponBase>() != null)
                return;
            BtGun(tower, 1f, 60);
            Inspector.Defaults(tower);
        }

        static GameObject Row()
        {
            row = Engine.NewPrefab("DefenseListElement");
            DefenseListElement element = row.AddComponent<DefenseListElement>();
            element.DisplayLabel = Label(row, "Name");
            element.TicketLabel = Label(row, "Tickets");
            element.TimestampLabel = Label(row, "Time");
            element.RevengeButton = Button(Child(row, "ButtonRevenge"), row, "OnRevengeClick").GetComponent<UIButton>();
            element.ReplayButton = Button(Child(row, "ButtonReplay"), row, "OnReplayClick").GetComponent<UIButton>();
            element.ShareButton = Button(Child(row, "ButtonShare"), row, "OnShareClick").GetComponent<UIButton>();
            Inspector.Defaults(row);
            return row;
        }
    }
}
