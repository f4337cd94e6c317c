// Scene "Base", defence, replays and visits: the defence list and its rows, the replay and visit players (blank art).
using UnityEngine;

public static partial class BaseScene
{
    static partial void Defence()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        DefenceArea.AttackList(refs.AttackList);
        AttackUI attackUI = refs.AttackUI.GetComponent<AttackUI>();
        if (attackUI.attackList == null)
            attackUI.attackList = refs.AttackList;
        if (attackUI.DefenseList == null)
            attackUI.DefenseList = refs.AttackList.gameObject;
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
