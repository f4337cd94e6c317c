// Scene "Base", shop, options, tutorial and experience: the panels' fields their scripts read (blank art).
using System.Collections.Generic;
using UnityEngine;

public static partial class BaseScene
{
    static partial void Shop()
    {
        UIPanelReferences refs = PlayerObject.GetComponent<UIPanelReferences>();
        Button(Child(PanelRoot, "ButtonOptions"), PlayerObject, "OptionsClick");

        // Experience per level (the table's last step repeats past its end) and per event.
        ExperienceManager xp = PlayerObject.GetComponent<ExperienceManager>();
        xp.ExpNextLevelRequirements = new int[] { 100, 250, 450, 700, 1000 };
        xp.EventExperience = new int[] { 25 };
        xp.ExpUI = refs.ExpUI;
        // The experience popup's amount fades out, then the popup goes back to the pool (ExpEvent.FinishTween).
        ExpEvent popup = xp.ExpEventPrefab.GetComponent<ExpEvent>();
        if (popup.amountLabel.GetComponent<TweenAlpha>() == null)
        {
            TweenAlpha fade = popup.amountLabel.gameObject.AddComponent<TweenAlpha>();
            fade.to = 0f;
            fade.eventReceiver = popup.gameObject;
            fade.callWhenFinished = "FinishTween";
            fade.enabled = false;
        }

        // The caps store: a pack button per real-money product, opened from the economy bar's button.
        Button(Child(PanelRoot, "ButtonBuyCaps"), PlayerObject, "PurchaseCredits");
        PurchaseableProductSpec specs = roots.Find(r => r.name == "Monetization").GetComponent<PurchaseableProductSpec>();
        specs.specs[(int)PurchaseableProductSpec.ProductEnum.CAPS01].Value = 500;
        GameObject store = refs.PanelBuyCredits;
        CreditBuy caps = Button(Child(store, "ButtonCAPS01"), store, "BuyClicked").AddComponent<CreditBuy>();
        caps.product = PurchaseableProductSpec.ProductEnum.CAPS01;
        caps.BonusObject = Child(caps.gameObject, "Bonus");
        caps.BonusLabel = Label(caps.BonusObject, "BonusLabel");
        caps.DescBonusBG = Child(caps.gameObject, "DescBonusBG");
        foreach (string name in new[] { "Label", "Price", "Desc", "DescBonus" })
            Label(caps.gameObject, name);
        // Its close button and the back key close it (PanelBuyCredits.OnClose).
        Button(Child(store, "ButtonClose"), store, "OnClose");
        store.AddComponent<BackButtonHandler>().method = "OnClose";

        // An hour of double experience for 50 caps.
        GameObject boost = Child(PanelRoot, "ButtonXPBoost");
        boost.AddComponent<BoxCollider>();
        XPBoostButton xpBoost = boost.AddComponent<XPBoostButton>();
        xpBoost.DurationSeconds = 3600f;
        xpBoost.BoostPercent = 2f;
        xpBoost.Cost = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 50, "XPBoost");
        xpBoost.PriceLabel = Label(boost, "Price");

        PanelOptions options = refs.OptionsPanel;
        GameObject go = options.gameObject;
        go.AddComponent<TweenScale>();
        options.RedeemButton = Button(Child(go, "ButtonRedeem"), go, "RedeemClick").GetComponent<UIButton>();
        UIInputChangeNotify code = Child(go, "InputCode").AddComponent<UIInputChangeNotify>();
        code.gameObject.AddComponent<BoxCollider>();
        code.ChangeReceiver = go;
        code.ChangeFunctionName = "OnCodeChange";
        code.eventReceiver = go;
        code.functionName = "OnSubmitCode";
        options.InputField = code;
        options.DebugOnlyButtons = Child(go, "DebugOnly");
        options.VolumeSliders = new UISlider[4];
        string[] volumeHandlers = { null, "OnEffectsChange", "OnMusicChange", "OnUIChange" };
        for (int i = 0; i < options.VolumeSliders.Length; i++)
        {
            UISlider slider = options.VolumeSliders[i] = Child(go, "Volume" + (AudioManager.VolumeBuckets)i).AddComponent<UISlider>();
            slider.eventReceiver = go;
            slider.functionName = volumeHandlers[i];
        }
        Button(Child(go, "ButtonClose"), go, "OnClose");
        Button(Child(go, "ButtonStartOver"), go, "StartOverClick");
        Button(Child(go, "ButtonChangeUser"), go, "ChangeUserClick");
        go.AddComponent<HelpshiftInit>();
        Button(Child(go, "ButtonSupport"), go, "OpenHelpshift");
        Button(Child(go, "ButtonCredits"), go, "CreditsClick");
        go.AddComponent<BackButtonHandler>();
        Credits(refs.Credits);

        // The attack menu's avatar button sets the selected base's portrait, or buys it for caps first.
        AvatarManager avatars = PlayerObject.GetComponent<AvatarManager>();
        avatars.DefaultPortraitUnlockCost = 200;
        avatars.DefaultQuoteUnlockCost = 100;
        GameObject unlock = refs.AttackUI.GetComponent<AttackUI>().UnlockAvatarButton.gameObject;
        unlock.AddComponent<BoxCollider>();
        UIButtonMessage setAvatar = unlock.AddComponent<UIButtonMessage>();
        setAvatar.target = refs.AttackUI;
        setAvatar.functionName = "SetAvatar";

        ExperienceBar(refs, boost);
        Tutorial(PlayerObject.GetComponent<PlayerManager>());
    }

    static readonly Dictionary<string, CardInfo> creditsCards = new Dictionary<string, CardInfo>();

    // The credits (from the options panel): a section's cards in a drag list like an opened pack, a tab per section
    // (CreditsUI's deck fields), each section's card a blank one (made once: prefabs outlive the scene).
    static void Credits(GameObject go)
    {
        CreditsUI credits = go.GetComponent<CreditsUI>();
        go.AddComponent<TweenScale>();
        credits.CardDetailObj = CdCenteredCards(go);
        credits.CardPrefab = cdCardFace;
        foreach (System.Reflection.FieldInfo f in typeof(CreditsUI).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
        {
            if (f.FieldType != typeof(Transform))
                continue;
            CardInfo card;
            if (!creditsCards.TryGetValue(f.Name, out card))
            {
                card = creditsCards[f.Name] = Engine.NewPrefab("Credits" + f.Name).AddComponent<CardInfo>();
                card.CardNameLocKey = card.name;
                Inspector.Defaults(card.gameObject);
            }
            f.SetValue(credits, Child(go, f.Name).transform);
            typeof(CreditsUI).GetField(f.Name + "Cards").SetValue(credits, new List<CardInfo> { card });
            Button(Child(go, "Button" + f.Name), go, "Show" + f.Name);
        }
        Button(Child(go, "ButtonClose"), go, "OnClose");
    }

    // The HUD's experience bar (on the ExpUI panel, shown, moved off screen while a shop covers it) and the level-up
    // dialog with the cards it hands out.
    static void ExperienceBar(UIPanelReferences refs, GameObject boost)
    {
        GameObject bar = refs.ExpUI;
        bar.SetActive(true);
        bar.AddComponent<UIHide>().TargetPos = new Vector3(0f, 200f, 0f);
        ExperienceUI ui = bar.AddComponent<ExperienceUI>();
        ui.ExpUIName = Label(bar, "Name");
        ui.ExpUILevel = Label(bar, "Level");
        ui.ExpUISlider = Child(bar, "Slider").AddComponent<UISlider>();
        ui.ExpUISlider.gameObject.AddComponent<TweenColor>();
        GameObject fill = Child(ui.ExpUISlider.gameObject, "Foreground");
        fill.AddComponent<UISprite>();
        fill.AddComponent<TweenColor>();
        ui.ExpUISlider.foreground = fill.transform;
        ui.LevelUpObj = Child(bar, "LevelUp");
        ui.LevelUpObj.AddComponent<TweenPosition>();
        ui.LevelUpPS = Child(bar, "LevelUpFX").AddComponent<ParticleSystem>();
        ui.XPBoostButton = boost;
        ui.LeagueLoc = Child(bar, "LeagueLoc");

        GameObject go = Panel(PanelRoot, "DialogLevelUpInfo");
        DialogLevelUpInfo dialog = go.AddComponent<DialogLevelUpInfo>();
        ui.LevelUpOverlayUI = go;
        dialog.CurrentLevelGrid = Child(go, "Grid");
        dialog.CurrentLevelGrid.AddComponent<UIGrid>();
        dialog.CurrentLevelLabel = Label(go, "Level");
        dialog.RewardsTitleLabel = Label(go, "RewardsTitle");
        dialog.OpeningPS = Child(go, "OpeningFX").AddComponent<ParticleSystem>();
        dialog.XPLevelUITransform = ui.ExpUILevel.transform;
        dialog.LevelBoxUI = Child(go, "LevelBox");
        dialog.LevelBoxUI.AddComponent<TweenPosition>();
        // Past the levels that unlock cards, a level-up opens a pack of one card.
        dialog.PostUnlockCPI = Child(go, "Pack").AddComponent<CardPackInfo>();
        dialog.PostUnlockCPI.Cards = new[] { new CardPackInfo.CardSlot { Count = 1, options = new[] { new CardPackInfo.CardSlot.CardOption { Rarity = Prefabs.Cards[0].CardRarity, Weight = 1 } } } };
        Button(Child(go, "ButtonClose"), go, "OnClose");

        GameObject card = dialog.CardUIPrefab = Engine.NewPrefab("LevelUpCard");
        card.AddComponent<BoxCollider>();
        CardPackCard face = card.AddComponent<CardPackCard>();
        face.CardName = Label(card, "CardName");
        face.CardsOwned = Label(card, "CardsOwned");
        face.CardsOwnedBG = Child(card, "CardsOwnedBG");
        Inspector.Defaults(card);
    }

    // The tutorial's rails: step 0 welcomes the player, each step's panel goes on with a tap, the last one ends it.
    // What the later steps show and wait for is the scene's data (blank here). GAME_TUTORIAL=1 gives a new player the
    // tutorial from its start; otherwise the new player's save has it finished.
    static void Tutorial(PlayerManager pm)
    {
        TutorialManager tutorial = pm.TutorialMan.GetComponent<TutorialManager>();
        tutorial.TutorialUIPanel = Panel(PanelRoot, "TutorialUI");
        GameObject chime = Child(tutorial.gameObject, "DocChimp");
        chime.AddComponent<AudioSource>();
        tutorial.DocChimpCue = chime.AddComponent<AudioCue>();
        for (int i = 0; i < tutorial.Steps.Length; i++)
        {
            TutorialManager.TutorialStep step = tutorial.Steps[i];
            step.StepName = step.RecordEventName = i == 0 ? "TWelcome" : "TStep" + i;
            step.SceneToEnable = Panel(tutorial.TutorialUIPanel, step.StepName);
            Button(Child(step.SceneToEnable, "ButtonContinue"), tutorial.gameObject, "TapToContinue");
        }
        tutorial.Steps[0].OnBeginStepFunc = "TWelcomeStart";
        tutorial.Steps[0].OnEndStepFunc = "TWelcomeEnd";
        if (System.Environment.GetEnvironmentVariable("GAME_TUTORIAL") == "1")
            pm.StartingBaseTemplate = new TextAsset(Prefabs.StartingBase.Replace("\"CurrentStepIndex\": 26", "\"CurrentStepIndex\": 0"));
    }
}
