// Scene "Base", quests, challenges, daily reward and leaderboards: their panels' parts, list-entry prefabs and league divisions.
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    static partial void Quests()
    {
        // The panel references on the player object supply every panel that the helpers below fill
        // in.
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();

        // A quest that a game event completes: the first tower built.
        PlayerObject.GetComponent<QuestManager>().quests.Add(Quest("BuildTower", GameStat.EStats.TowersBuilt));

        // The challenge being played: its rules checked in battle, its rewards on the way home.
        if (PlayerObject.GetComponent<ActiveChallengeManager>() == null)
            PlayerObject.AddComponent<ActiveChallengeManager>();

        // Rules are wired into the attack HUD here, before the quest panels. The method creates
        // each missing piece itself, so it can run even when the HUD lacks them.
        QuestsArea.ChallengeRules(refs.PanelAttack.GetComponent<PanelAttack>());
        // The XP bar, which the experience manager tells of an attack's start.
        ExperienceManager xp = PlayerObject.GetComponent<ExperienceManager>();
        // Assigned only when empty, so an XP bar set elsewhere is kept.
        if (xp.ExpUI == null)
            xp.ExpUI = refs.ExpUI;

        QuestsArea.MiniQuest(refs.MiniQuestUI);
        QuestsArea.MainQuest(refs.QuestUI);
        QuestsArea.Challenges(refs);
        GameObject daily = PlayerObject.GetComponent<DailyRewardManager>().DRUI.gameObject;
        // The daily reward panel is both parent and receiver, so its own close button sends
        // OnClose to itself.
        QuestsArea.Button(daily, "ButtonClose", daily, "OnClose");
        // The leagues by global medal rank (the attack area may have set them already, with battle costs).
        LeaderboardDivisionManager divisions = PlayerObject.GetComponent<LeaderboardDivisionManager>();
        if (divisions.Divisions == null || divisions.Divisions.Length == 0)
        {
            // Both default leagues share this single icon prefab. The loop below therefore adds
            // LeagueIcon once: on the second division, GetComponent finds the one added on the
            // first pass.
            GameObject icon = QuestsArea.LeagueIconPrefab();
            divisions.Divisions = new[] { QuestsArea.Division(100000, "1", icon), QuestsArea.Division(100000000, "2", icon) };
        }
        // Each league's icon shows the league's number.
        foreach (LeaderboardDivisionManager.Division d in divisions.Divisions)
            if (d.IconPrefab.GetComponent<LeagueIcon>() == null)
                d.IconPrefab.AddComponent<LeagueIcon>().LeagueNumberLabel = Label(d.IconPrefab, "Number");
        QuestsArea.Leaderboard(refs.Leaderboard);
        // The attack menu's button to the leaderboard.
        QuestsArea.Button(refs.AttackUI, "ButtonLeaderboard", refs.AttackUI, "OnLeaderboardClick");
        // Must follow the divisions block, because the League panel builds one burst and one top
        // label per league. With the two defaults that means Burst0, Burst1, Top0 and Top1.
        QuestsArea.League(refs.LeaguePanel, divisions.Divisions.Length);
    }

    /// <summary>
    /// Helpers that find named children of the given panels with Child and attach components to
    /// them. The name strings must match the children that actually exist under those panels.
    /// </summary>
    static class QuestsArea
    {
        public static GameObject Button(GameObject parent, string name, GameObject target, string functionName)
        {
            // Finds the named child under parent and hands it to the scene's own Button helper,
            // together with the object and message name it should call.
            return BaseScene.Button(Child(parent, name), target, functionName);
        }

        // A horizontal list that builds only the cells in view.
        public static FastDragList DragList(GameObject parent)
        {
            GameObject go = Child(parent, "List");
            FastDragList list = go.AddComponent<FastDragList>();
            // With a cell size of 100 and a total width of 500, five cells fit across the list.
            list.CellSize = 100f;
            list.TotalWidth = 500f;
            go.AddComponent<DragListCenterOnChild>();
            return list;
        }

        public static void MiniQuest(GameObject go)
        {
            // A HUD widget, shown with the base: woken with the scene's roots, once "Player" is active.
            roots.Add(go);
            PanelMiniQuest mini = go.GetComponent<PanelMiniQuest>();
            // The collider lets the widget receive taps, which the UIButtonMessage below turns
            // into OnClickQuest on the widget itself.
            go.AddComponent<BoxCollider>();
            UIButtonMessage open = go.AddComponent<UIButtonMessage>();
            open.target = go;
            open.functionName = "OnClickQuest";
            mini.Slider = Child(go, "Slider").AddComponent<UISlider>();
            mini.TitleLabel = Label(go, "Title");
            mini.SliderLabel = Label(go, "SliderLabel");
            mini.QuestSprite = Child(go, "Icon").AddComponent<UISlicedSprite>();
            mini.NotificationObj = Child(go, "Notification");
            // The notification badge starts hidden; the panel shows it when there is something to
            // count.
            mini.NotificationObj.SetActive(false);
            mini.NotificationLabel = Label(mini.NotificationObj, "Count");
        }

        public static void MainQuest(GameObject go)
        {
            PanelMainQuest main = go.GetComponent<PanelMainQuest>();
            main.dragList = DragList(go);
            Button(go, "ButtonClose", go, "OnClose");

            // Builds the quest row template once, with labels, icon, collect button, progress bar
            // and reward group, and stores it on the panel as QuestListEntryPrefab.
            GameObject entry = Engine.NewPrefab("QuestListEntry");
            QuestListEntry e = entry.AddComponent<QuestListEntry>();
            entry.AddComponent<BoxCollider>();
            e.NameLabel = Label(entry, "Name");
            e.DescLabel = Label(entry, "Desc");
            e.IconSprite = Child(entry, "Icon").AddComponent<UISprite>();
            // The collect button sends its message to the entry itself, so OnCollectButtonPress is
            // handled on the row that owns it.
            e.CollectButton = Button(entry, "ButtonCollect", entry, "OnCollectButtonPress");
            e.ProgressBar = Child(entry, "Progress").AddComponent<UISlider>();
            e.ProgressLabel = Label(entry, "ProgressLabel");
            e.RewardObj = Child(entry, "Reward");
            e.CapsRewardLabel = Label(e.RewardObj, "Caps");
            e.RewardSprite = Child(e.RewardObj, "Sprite").AddComponent<UISprite>();
            Inspector.Defaults(entry);
            main.QuestListEntryPrefab = entry;
        }

        public static void Challenges(UIPanelReferences refs)
        {
            GameObject button = refs.ChallengeButton;
            button.AddComponent<BoxCollider>();
            UIButtonMessage show = button.AddComponent<UIButtonMessage>();
            // The challenge button's message goes to the player object, not to the challenge
            // panel, so ShowChallenges must be handled there.
            show.target = PlayerObject;
            show.functionName = "ShowChallenges";
            ChallengeButton cb = button.AddComponent<ChallengeButton>();
            cb.NotificationObj = Child(button, "Notification");
            cb.NumIncompleteCounter = Label(cb.NotificationObj, "Count");
            cb.NewTween = button.AddComponent<TweenScale>();

            PanelMainChallenges panel = refs.ChallengePanel;
            GameObject go = panel.gameObject;
            panel.dragList = DragList(go);
            GameObject blocker = Child(go, "Blocker");
            panel.BlockingCollider = blocker.AddComponent<BoxCollider>();
            // The blocker's collider starts off; the panel holds it as BlockingCollider to switch
            // it on when needed.
            panel.BlockingCollider.enabled = false;
            Button(go, "ButtonClose", go, "OnClose");

            GameObject entry = Engine.NewPrefab("ChallengeListEntry");
            ChallengeListEntry e = entry.AddComponent<ChallengeListEntry>();
            e.nameLabel = Label(entry, "Name");
            e.descLabel = Label(entry, "Desc");
            e.difficultyLabel = Label(entry, "Difficulty");
            e.difficultyPips = new List<GameObject>();
            // Five difficulty pips, named Pip0 to Pip4, looked up in order.
            for (int i = 0; i < 5; i++)
                e.difficultyPips.Add(Child(entry, "Pip" + i));
            e.expireTimeLabel = Label(entry, "Expires");
            e.ratingSprites = new UISprite[3];
            e.rewardBlocks = new ChallengeRewardBlock[3];
            // Three rating tiers. Star i and Rewards i share index i in ratingSprites and
            // rewardBlocks, and each block has two sprite and value slots.
            for (int i = 0; i < 3; i++)
            {
                e.ratingSprites[i] = Child(entry, "Star" + i).AddComponent<UISprite>();
                GameObject block = Child(entry, "Rewards" + i);
                ChallengeRewardBlock rb = e.rewardBlocks[i] = block.AddComponent<ChallengeRewardBlock>();
                rb.sprites = new[] { Child(block, "Sprite0").AddComponent<UISprite>(), Child(block, "Sprite1").AddComponent<UISprite>() };
                rb.labels = new[] { Label(block, "Value0"), Label(block, "Value1") };
            }
            Button(entry, "ButtonAttempt", entry, "OnAttemptClick");
            Inspector.Defaults(entry);
            panel.ChallengeListEntryPrefab = entry;
        }

        // The battle HUD's list of the challenge's rules.
        public static void ChallengeRules(PanelAttack hud)
        {
            // Each piece is created only when missing, so a HUD that already has a rules panel,
            // grid or popout keeps it. The rule element template, however, is built anew on every
            // call.
            PanelChallengeRules rules = hud.ChallengeRules;
            if (rules == null)
                rules = hud.ChallengeRules = Child(hud.gameObject, "ChallengeRules").AddComponent<PanelChallengeRules>();
            if (rules.RuleGrid == null)
                rules.RuleGrid = Child(rules.gameObject, "Grid").AddComponent<UIGrid>();
            if (rules.Popout == null)
            {
                rules.Popout = Child(rules.gameObject, "Popout").AddComponent<PopoutButtons>();
                rules.Popout.RotatingArrow = Child(rules.Popout.gameObject, "Arrow").AddComponent<TweenRotation>();
            }
            GameObject element = Engine.NewPrefab("RuleListElement");
            RuleListElement e = element.AddComponent<RuleListElement>();
            e.text = Label(element, "Label");
            e.CompleteObjects = new[] { Child(element, "Complete") };
            e.IncompleteObjects = new[] { Child(element, "Incomplete") };
            e.failSprite = Child(element, "Fail").AddComponent<UISprite>();
            Inspector.Defaults(element);
            rules.RuleListElementPrefab = element;
        }

        public static GameObject LeagueIconPrefab()
        {
            return Engine.NewPrefab("LeagueIcon");
        }

        /// <summary>
        /// Packs a league's size, label and icon prefab into a Division value.
        /// </summary>
        public static LeaderboardDivisionManager.Division Division(int size, string name, GameObject icon)
        {
            LeaderboardDivisionManager.Division d = new LeaderboardDivisionManager.Division();
            d.DivisionSize = size;
            d.DivisionString = name;
            d.IconPrefab = icon;
            return d;
        }

        public static void Leaderboard(PanelLeaderboard panel)
        {
            GameObject go = panel.gameObject;
            panel.dragList = DragList(go);
            Button(go, "ButtonClose", go, "OnClose");
            Button(go, "ButtonMe", go, "OnMeClick");
            Button(go, "ButtonTop", go, "OnTopClick");
            GameObject tabs = Child(go, "Tabs");
            // Handler i goes to the tab named "Tab" plus LeaderboardType value i. The enum's order
            // must therefore match OnGlobal, OnClan and OnClanGlobal.
            string[] handlers = { "OnGlobal", "OnClan", "OnClanGlobal" };
            panel.ModeTabs = new UICheckbox[handlers.Length];
            for (int i = 0; i < handlers.Length; i++)
            {
                GameObject tab = Child(tabs, "Tab" + (PanelLeaderboard.LeaderboardType)i);
                tab.AddComponent<BoxCollider>();
                UICheckbox cb = panel.ModeTabs[i] = tab.AddComponent<UICheckbox>();
                // A shared radio root makes the three tabs exclusive. Only the first, the global
                // tab, starts checked.
                cb.radioButtonRoot = tabs.transform;
                cb.eventReceiver = go;
                cb.functionName = handlers[i];
                cb.startsChecked = i == 0;
            }
            panel.LeagueFilterSelect = Child(go, "LeagueFilter");
            // League filter dropdown: each choice sends OnLeagueFilter to the leaderboard panel,
            // and its text shows in the "Label" child.
            UIPopupList popup = panel.LeagueFilterSelect.AddComponent<UIPopupList>();
            popup.eventReceiver = go;
            popup.functionName = "OnLeagueFilter";
            popup.textLabel = Label(panel.LeagueFilterSelect, "Label");

            GameObject row = Engine.NewPrefab("LeaderboardElement");
            row.AddComponent<BoxCollider>();
            LeaderboardElement e = row.AddComponent<LeaderboardElement>();
            // The rank label is stored as a one-element array.
            e.RankLabel = new[] { Label(row, "Rank") };
            e.ValueLabel = Label(row, "Value");
            e.DisplayNameLabel = Label(row, "Name");
            e.PrimaryTween = Child(row, "Front").AddComponent<TweenRotation>();
            GameObject back = Child(row, "Back");
            e.SecondaryTween = back.AddComponent<TweenRotation>();
            // The visit button lies on the row's back face but sends OnVisitClick to the row
            // itself.
            Button(back, "ButtonVisit", row, "OnVisitClick");
            e.LeagueLoc = Child(row, "League");
            Inspector.Defaults(row);
            panel.DragElementPrefab = row;
        }

        public static void League(PanelLeague panel, int divisions)
        {
            GameObject go = panel.gameObject;
            go.AddComponent<TweenScale>();
            panel.LeagueLoc = Child(go, "League");
            panel.YourLeagueTitle = Label(go, "Title");
            panel.RankLabel = Label(go, "Rank");
            panel.MedalLabel = Label(go, "Medals");
            panel.LeagueBursts = new List<GameObject>();
            panel.TopLabels = new List<UILabel>();
            // For each league i, adds the children Burst i and Top i. A count of 0 leaves both
            // lists empty.
            for (int i = 0; i < divisions; i++)
            {
                panel.LeagueBursts.Add(Child(go, "Burst" + i));
                panel.TopLabels.Add(Label(go, "Top" + i));
            }
            Button(go, "ButtonClose", go, "OnClose");
        }
    }
}
