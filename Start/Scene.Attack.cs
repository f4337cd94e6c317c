// Scene "Base", attack area: the battle button, the attack menu, the battle HUD, end dialog and summary, the shield button and shop.
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    static partial void Attack()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();

        // The HUD's battle button opens the attack menu.
        AtkButton(PanelRoot, "ButtonBattle", PlayerObject, "DisplayAttackUI").SetActive(true);

        // One league for every ranked player (a rank comes from the server's "Medals" board), with its battle price and reward.
        LeaderboardDivisionManager leagues = PlayerObject.GetComponent<LeaderboardDivisionManager>();
        if (leagues.Divisions == null || leagues.Divisions.Length == 0)
        {
            leagues.Divisions = new[]
            {
                new LeaderboardDivisionManager.Division
                {
                    DivisionSize = 1000000, DivisionString = "1", IconPrefab = Engine.NewPrefab("LeagueIcon"),
                    BattleCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 50, "BattleCost"),
                    BattleReward = new[] { new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 100, "BattleReward") },
                },
            };
        }
        PlayerObject.GetComponent<ArmyManager>().DefaultMultiplayerAttackCost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 50, "BattleCost");

        // A battle swaps 20 to 29 medals; the side with fewer gets 1 more for each 100 between them (10 at most).
        MedalManager medals = PlayerObject.GetComponent<MedalManager>();
        medals.BaseMedalSwap = 20;
        medals.MedalSwapRandomRange = 10;
        medals.UnderdogBonusModifier = 0.01f;
        medals.UnderdogBonusCap = 10;
        // Matchmaking skips the last 5 players attacked.
        PlayerObject.GetComponent<SavedDefenseData>().MaxToAvoid = 5;

        // The command center is the base's critical building: the attack is won when it falls.
        if (Prefabs.Buildings[0].GetComponent<BuildingDestroyEndsAttack>() == null)
            Prefabs.Buildings[0].AddComponent<BuildingDestroyEndsAttack>();

        // A multiplayer battle: a minute to deploy, three minutes once it starts.
        AttackingArmyManager army = roots.Find(r => r.name == "AttackingPlayer").GetComponent<AttackingArmyManager>();
        army.MPPreAttackTime = 60;
        army.MPAttackTime = 180;

        AtkMenu(refs);
        AtkWire(refs.PanelAttackTransition, 0);
        AtkTweenDone(refs.PanelAttackTransition.gameObject, refs.PanelAttackTransition.gameObject, "TweenFinished");

        // The battle HUD: its end button asks to confirm (EndAttackPanel), which ends the attack through PanelAttack.
        PanelAttack hud = refs.PanelAttack.GetComponent<PanelAttack>();
        hud.gameObject.AddComponent<AvatarWidget>();
        AtkWire(hud, 0);
        // The campaign's loot progress: a marker for each of the first three buildings looted.
        for (int i = 0; i < 3; i++)
        {
            GameObject marker = Child(hud.ProgressPrefab, "Marker" + i);
            marker.AddComponent<UISprite>();
            marker.AddComponent<ButtonAttackProgress>().index = i;
        }
        hud.NextAttackButton.AddComponent<NextAttackButton>().CostLabel = Label(hud.NextAttackButton, "Cost");
        hud.NextAttackButton.AddComponent<UIButton>();
        hud.NextAttackButton.AddComponent<BoxCollider>();
        AtkButton(refs.PanelAttack, "ButtonEndAttack", PlayerObject, "ShowEndAttackUI").SetActive(true);
        refs.EndAttackPanel.AddComponent<TweenScale>();
        refs.EndAttackPanel.GetComponent<EndAttack>().target = refs.PanelAttack;
        AtkButton(refs.EndAttackPanel, "ButtonEndAttackConfirm", refs.EndAttackPanel, "StopAttack").SetActive(true);
        AtkButton(refs.EndAttackPanel, "ButtonEndAttackCancel", refs.EndAttackPanel, "OnClose").SetActive(true);

        // The combat summary, which PlayerManager finds by name among the centre anchor's panels.
        refs.CombatSummary.name = "PanelCombatSummary";
        PanelCombatSummary summary = refs.CombatSummary.GetComponent<PanelCombatSummary>();
        // The cards played in the attack are shown as card faces (the booster panels').
        summary.CardUsedPrefab = cdCardFace;
        AtkWire(summary, 0);
        summary.CardsUsedGridObj.AddComponent<UIGrid>();
        summary.CardsUsedGridObj.AddComponent<UICenterOnChild>();
        AtkButton(refs.CombatSummary, "ButtonSummaryClose", refs.CombatSummary, "OnClose").SetActive(true);
        GameObject center = PanelRoot.transform.parent.Find("Anchor - Center").gameObject;
        PanelSelector selector = center.GetComponent<PanelSelector>() ?? center.AddComponent<PanelSelector>();
        if (selector.panels == null)
            selector.panels = new List<GameObject>();
        selector.panels.Add(refs.CombatSummary);

        // The HUD's shield button (time left) opens the shield shop: a one-day shield for caps, with a week's cooldown.
        refs.ShieldButton.SetActive(true);
        refs.ShieldButton.AddComponent<ButtonShield>().TimerLabel = Label(refs.ShieldButton, "Timer");
        refs.ShieldButton.AddComponent<BoxCollider>();
        UIButtonMessage shieldClick = refs.ShieldButton.AddComponent<UIButtonMessage>();
        shieldClick.functionName = "OnShieldClick";
        PanelBuyShield shop = refs.ShieldBuyPanel;
        shop.ShieldUpBlocker = Child(shop.gameObject, "ShieldUpBlocker");
        GameObject day = AtkButton(shop.gameObject, "ButtonShield1Day", shop.gameObject, "BuyClicked");
        day.AddComponent<UIButton>();
        ShieldBuyButton buy = day.AddComponent<ShieldBuyButton>();
        buy.cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 100, "Shield1Day");
        buy.seconds = 86400;
        buy.cooldown = 7 * 86400;
        Label(day, "Price");
        Label(day, "Label");
        buy.timer = Child(day, "Timer");
        buy.timerLabel = Label(buy.timer, "Label");
        buy.timerSlider = Child(buy.timer, "Slider").AddComponent<UISlider>();
        // Its close button and the back key close it (PanelBuyShield.OnClose).
        AtkButton(shop.gameObject, "ButtonClose", shop.gameObject, "OnClose");
        shop.gameObject.AddComponent<BackButtonHandler>().method = "OnClose";
    }

    static void AtkMenu(UIPanelReferences refs)
    {
        AttackUI menu = refs.AttackUI.GetComponent<AttackUI>();
        menu.attackList = refs.AttackList;
        menu.DefenseList = refs.AttackList.gameObject;
        AtkWire(menu, 0);
        // One page of campaign bases, its page button, and one button per base.
        AttackUI.SinglePlayerPage page = new AttackUI.SinglePlayerPage { PageObj = Child(menu.SingleplayerContainer, "Page0") };
        page.ActiveObj = Child(page.PageObj, "Active");
        page.LockObj = Child(page.PageObj, "Lock");
        page.NotEnoughCardsObj = Child(page.PageObj, "NotEnoughCards");
        Label(page.NotEnoughCardsObj, "Label");
        menu.SinglePlayerPages = new[] { page };
        menu.SinglePlayerButtons = new[] { Child(menu.SingleplayerContainer, "ButtonPage0").AddComponent<UICheckbox>() };
        foreach (NPCBaseManager.BaseData b in Prefabs.NPCBases)
        {
            GameObject go = Child(page.PageObj, "Button" + b.BaseName);
            go.AddComponent<BoxCollider>();
            go.AddComponent<UICheckbox>();
            go.AddComponent<ButtonSinglePlayerInfo>().NPCBaseName = b.BaseName;
            Label(go, "Label");
        }
        AtkButton(menu.SingleplayerContainer, "ButtonAttackNPC", refs.AttackUI, "OnSinglePlayerAttackButton");
        menu.SinglePlayerButton.gameObject.AddComponent<BoxCollider>();
        menu.MultiPlayerButton.gameObject.AddComponent<BoxCollider>();
        // The campaign and multiplayer tabs are one radio group, each showing its own container.
        menu.SinglePlayerButton.radioButtonRoot = menu.MultiPlayerButton.radioButtonRoot = refs.AttackUI.transform;
        menu.SinglePlayerButton.eventReceiver = refs.AttackUI;
        menu.SinglePlayerButton.functionName = "OnSingleplayerPress";
        menu.MultiPlayerButton.eventReceiver = refs.AttackUI;
        menu.MultiPlayerButton.functionName = "OnMultiplayerPress";
        menu.MultiPlayerButton.startsChecked = false;
        menu.MultiplayerContainer.SetActive(false);
        // The matchmade attack: ButtonMPAttack listens for its own click.
        GameObject attack = menu.AttackEnemyButton.gameObject;
        attack.AddComponent<BoxCollider>();
        attack.AddComponent<ButtonMPAttack>();
        attack.transform.parent = menu.MultiplayerContainer.transform;
        // Testing one's own base is a debug build's button.
        menu.AttackSelfButton.AddComponent<BoxCollider>();
        menu.AttackSelfButton.AddComponent<ButtonMPAttack>().AttackYourself = true;
        // Its close button and the back key close it (the key closes the defence history first).
        AtkButton(refs.AttackUI, "ButtonClose", refs.AttackUI, "CloseAttackUI");
        refs.AttackUI.AddComponent<BackButtonHandler>();
    }

    static GameObject AtkButton(GameObject parent, string name, GameObject target, string function)
    {
        return Button(Child(parent, name), target, function);
    }

    // A tween under the panel whose end calls back, as the panel's animations do.
    static void AtkTweenDone(GameObject parent, GameObject receiver, string function)
    {
        TweenScale tween = Child(parent, "Tween").AddComponent<TweenScale>();
        tween.duration = 0.2f;
        tween.eventReceiver = receiver;
        tween.callWhenFinished = function;
    }

    // Fills a panel script's unset references as the panel's own children (labels, sprites, sub-panels, cues), prefabs as blank prefabs.
    static void AtkWire(Component script, int depth)
    {
        foreach (System.Reflection.FieldInfo f in script.GetType().GetFields())
        {
            System.Type t = f.FieldType;
            if (f.IsStatic || f.IsInitOnly || f.GetValue(script) != null || !typeof(Object).IsAssignableFrom(t))
                continue;
            object value = null;
            if (t == typeof(GameObject))
                value = f.Name.EndsWith("Prefab") ? Engine.NewPrefab(f.Name) : Child(script.gameObject, f.Name);
            else if (t == typeof(Transform))
                value = Child(script.gameObject, f.Name).transform;
            else if (t == typeof(Texture2D))
                value = new Texture2D(1, 1);
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Camera))
            {
                GameObject go = Child(script.gameObject, f.Name);
                if (t == typeof(AudioCue))
                    go.AddComponent<AudioSource>();
                Component c = go.AddComponent(t);
                if (depth < 1 && t == typeof(AvatarWidget))
                    AtkWire(c, depth + 1);
                value = c;
            }
            if (value != null)
                f.SetValue(script, value);
        }
    }
}
