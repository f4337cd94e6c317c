// Scene "Base", shop, options, tutorial and experience: the panels' fields their scripts read (blank art).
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
    }
}
