using UnityEngine;
using Xunit;

// Shop, tutorial, options, support and experience, from the start's scene.
public class ShopJobTests
{
    static int Caps(PlayerManager pm)
    {
        return pm.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount;
    }

    static PlayerManager Boot(string device)
    {
        Servers.Fresh(device);
        Servers.NewProcess();
        return Servers.Boot();
    }

    static int CardsHeld()
    {
        int n = 0;
        foreach (CardInfo c in CardLibrary.AllCards)
            n += CardInventory.instance.GetCardCount(c);
        return n;
    }

    static void Run(string command, System.Func<bool> done)
    {
        Scenes.Run(command);
        Assert.True(Servers.RunUntil(done), Servers.LogText);
    }

    // The caps store's pack is bought with real money: the store answers unpaid and nothing is granted;
    // a purchase the store completes (the test's own call) is still refused by the server's validation.
    [Fact]
    public void CapsPackIsUnpaidAndGrantsNothing()
    {
        PlayerManager pm = Boot("caps");
        int caps = Caps(pm);
        Scenes.Run("click ButtonBuyCaps");
        UILabel name = GameObject.Find("ButtonCAPS01/Label").GetComponent<UILabel>();
        Assert.True(Servers.RunUntil(() => name.text == "caps01"), Servers.LogText);
        Scenes.Run("click ButtonCAPS01");
        Assert.True(Servers.RunUntil(() => Servers.LogText.Contains("Purchase failed: unpaid")), Servers.LogText);
        // The store closes by its button and by the back key; the XP bar moves aside while it is open.
        GameObject store = pm.GetComponent<UIPanelReferences>().PanelBuyCredits;
        Run("click PanelBuyCredits/ButtonClose", () => !store.activeSelf && !PanelBlockingDialog.IsOpen());
        Scenes.Run("click ButtonBuyCaps");
        Commands.Run("key Escape");
        Assert.True(Servers.RunUntil(() => !store.activeSelf), Servers.LogText);
        Assert.DoesNotContain("has no receiver! (ExpUI)", Servers.LogText);
        GoogleIAB.TestCompletePurchase("caps01", "order-1", "token-1", "signature");
        try
        {
            Assert.True(Servers.RunUntil(() => Servers.LogText.Contains("purchaseSucceededEvent caps01")), Servers.LogText);
            Servers.RunUntil(() => false, 2f);
            Assert.Equal(caps, Caps(pm));
        }
        finally
        {
            GoogleIAB.consumeProduct("caps01"); // the store's account is this test's alone
        }
    }

    // Options → type the code and submit it: the server's coupon item is granted (an XP boost) and consumed.
    [Fact]
    public void RedeemedCouponGrantsItsItem()
    {
        Boot("coupon");
        Scenes.Run("click ButtonOptions");
        Commands.Run("type InputCode WELCOME");
        Assert.True(Servers.RunUntil(() => ExperienceManager.CurrentMultiplier > 1f), Servers.LogText);
        Assert.Equal(1.5f, ExperienceManager.CurrentMultiplier);
    }

    // The XP boost button spends its caps and doubles experience.
    [Fact]
    public void XPBoostSpendsCapsAndDoublesExperience()
    {
        PlayerManager pm = Boot("boost");
        int caps = Caps(pm);
        Scenes.Run("click ButtonXPBoost");
        Assert.Equal(caps - 50, Caps(pm));
        Assert.Equal(2f, ExperienceManager.CurrentMultiplier);
        // Weaker boosts queue after it: the last ends when the two before it have run, not later.
        int left = ExperienceManager.TotalSecondsLeft;
        ExperienceManager.AddExpModifier(100, 1.5f);
        ExperienceManager.AddExpModifier(100, 1.25f);
        Assert.InRange(ExperienceManager.TotalSecondsLeft, left + 195, left + 200); // the clock runs on meanwhile
    }

    // The options panel's music slider sets the volume, kept on the device when the panel closes; its credits
    // show a section's card, close by their button, and the back key closes the options then.
    [Fact]
    public void OptionsVolumeIsKeptWhenThePanelCloses()
    {
        Boot("volume");
        AudioSource music = GameObject.Find("AudioManager/Music0").GetComponent<AudioSource>();
        Scenes.Run("click ButtonOptions");
        Commands.Run("slide VolumeMUSIC 0.25");
        Assert.Equal(0.25f, music.volume);
        Assert.DoesNotContain("VolumesChanged has no receiver", Servers.LogText);
        // A second on, the music's fade-in has not pulled the volume back.
        for (int i = 0; i < 20; i++)
            Engine.Frame(0.05f);
        Assert.Equal(0.25f, music.volume);
        Scenes.Run("click OptionsPanel/ButtonClose");
        Assert.True(Servers.RunUntil(() => GameObject.Find("OptionsPanel") == null), Servers.LogText);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("volume_MUSIC", 1f));

        Scenes.Run("click ButtonOptions");
        Run("click OptionsPanel/ButtonCredits", () => GameObject.Find("Credits/CardList").GetComponentInChildren<CardPackCard>() != null);
        Commands.Run("key Escape");
        Engine.Frame(0.05f);
        Run("click Credits/ButtonClose", () => GameObject.Find("Credits") == null);
        Assert.NotNull(GameObject.Find("OptionsPanel"));
        Commands.Run("key Escape");
        Assert.True(Servers.RunUntil(() => GameObject.Find("OptionsPanel") == null), Servers.LogText);
        Assert.Null(GameObject.Find("ExitPanel"));
    }

    // Battle menu → the selected base's avatar button → confirm: 200 caps spent, portrait unlocked and worn; the autosave keeps it.
    [Fact]
    public void AvatarUnlockSpendsCapsAndIsSaved()
    {
        PlayerManager pm = Boot("avatar");
        AvatarManager avatars = pm.GetComponent<AvatarManager>();
        Scenes.Run("click ButtonBattle");
        Run("click AttackUI/UnlockAvatarButton", () => PanelConfirmDialog.IsOpen());
        Run("click PanelConfirmDialog/ButtonConfirm", () => avatars.IsUnlocked("NPCBase0_image"));
        Assert.Equal(1000 - 200, Caps(pm));
        Assert.True(Servers.RunUntil(() => UberNet.GetServerCurrency("BC") == 800 && UberNet.performingSaveCount == 0), Servers.LogText);
        Engine.Reset();
        Servers.NewProcess();
        avatars = Servers.Boot().GetComponent<AvatarManager>();
        Assert.True(avatars.IsUnlocked("NPCBase0_image"));
        Assert.Equal("NPCBase0_image", avatars.CurrentAvatarImage);
    }

    // The avatar unlock's rules: without the caps the unlock offers the caps store instead; a declined unlock spends nothing.
    [Fact]
    public void AvatarUnlockShortOfCapsOrDeclinedSpendsNothing()
    {
        PlayerManager pm = Boot("avatar2");
        AvatarManager avatars = pm.GetComponent<AvatarManager>();
        Scenes.Run("click ButtonBattle");
        Run("click AttackUI/UnlockAvatarButton", () => PanelConfirmDialog.IsOpen());
        Run("click PanelConfirmDialog/ButtonCancel", () => !PanelConfirmDialog.IsOpen());
        pm.BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 900, "Test"));
        Run("click AttackUI/UnlockAvatarButton", () => PanelConfirmDialog.IsOpen());
        Run("click PanelConfirmDialog/ButtonConfirm", () => pm.GetComponent<UIPanelReferences>().PanelBuyCredits.activeSelf);
        Assert.False(avatars.IsUnlocked("NPCBase0_image"));
        Assert.Equal(100, Caps(pm));
    }

    // Finishing the command center's upgrade (caps) gives 200 XP: level 2, its dialog hands out a card; closing it.
    [Fact]
    public void UpgradeExperienceLevelsUpAndTheDialogCloses()
    {
        PlayerManager pm = Boot("levelup");
        int cards = CardsHeld();
        Scenes.Pie("CommandCenter(Clone)", "PieUpgrade(Clone)");
        Assert.True(Servers.RunUntil(() => GameObject.Find("PanelTaskException") != null), Servers.LogText);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Scenes.Pie("CommandCenter(Clone)", "PieFinishNow(Clone)");
        Assert.True(Servers.RunUntil(() => GameObject.Find("PanelTaskException") != null), Servers.LogText);
        Scenes.Run("click PanelTaskException/ButtonFinish");
        Assert.Equal(1, ExperienceManager.Level);
        GameObject dialog = pm.GetComponent<UIPanelReferences>().ExpUI.GetComponent<ExperienceUI>().LevelUpOverlayUI;
        Assert.True(Servers.RunUntil(() => dialog.activeSelf), Servers.LogText);
        Assert.Equal("2", dialog.GetComponent<DialogLevelUpInfo>().CurrentLevelLabel.text);
        Assert.Equal("2", GameObject.Find("ExpUI/Level").GetComponent<UILabel>().text);
        Assert.Single(GameObject.Find("DialogLevelUpInfo/Grid").GetComponentsInChildren<CardPackCard>());
        Assert.Equal(cards + 1, CardsHeld()); // the pack's card is given once
        Run("click DialogLevelUpInfo/ButtonClose", () => !dialog.activeSelf);
        Assert.Null(GameObject.Find("LevelUpCard(Clone)"));
    }

    // With GAME_TUTORIAL=1 a new player's first start is on the tutorial's rails at its welcome; a tap goes on.
    [Fact]
    public void NewPlayerEntersTheTutorialAndATapAdvancesIt()
    {
        System.Environment.SetEnvironmentVariable("GAME_TUTORIAL", "1");
        try
        {
            Boot("tutorial");
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_TUTORIAL", null);
        }
        Assert.True(GameObject.Find("Tutorial").GetComponent<TutorialManager>().IsOnRails());
        Assert.NotNull(GameObject.Find("TutorialUI/TWelcome"));
        Scenes.Run("click TWelcome/ButtonContinue");
        Assert.Null(GameObject.Find("TWelcome"));
        Assert.NotNull(GameObject.Find("TutorialUI/TStep1"));
        Assert.True(GameObject.Find("Tutorial").GetComponent<TutorialManager>().IsOnRails());
        // Options → Start over puts the tutorial back at its welcome, and a tap goes on again.
        Run("click ButtonOptions", () => GameObject.Find("ButtonStartOver") != null);
        Run("click ButtonStartOver", () => PanelConfirmDialog.IsOpen());
        Run("click PanelConfirmDialog/ButtonConfirm", () => GameObject.Find("TutorialUI/TWelcome") != null && !PanelBlockingDialog.IsOpen());
        Scenes.Run("click TWelcome/ButtonContinue");
        Assert.Null(GameObject.Find("TWelcome"));
        Assert.NotNull(GameObject.Find("TutorialUI/TStep1"));
    }

    // The tutorial's rule: the last step's tap ends the tutorial, and a save at that step starts off the rails.
    [Fact]
    public void TheLastStepEndsTheTutorialForGood()
    {
        System.Environment.SetEnvironmentVariable("GAME_TUTORIAL", "1");
        try
        {
            PlayerManager pm = Boot("tutorialend");
            TutorialManager tutorial = GameObject.Find("Tutorial").GetComponent<TutorialManager>();
            foreach (TutorialManager.TutorialStep step in tutorial.Steps)
                Scenes.Run("click " + step.StepName + "/ButtonContinue");
            Assert.False(tutorial.IsOnRails());
            Assert.Null(GameObject.Find("TStep26"));
            pm.Save();
            Assert.True(Servers.RunUntil(() => UberNet.performingSaveCount == 0), Servers.LogText);
            Engine.Reset();
            Servers.NewProcess();
            Servers.Boot();
            Assert.False(GameObject.Find("Tutorial").GetComponent<TutorialManager>().IsOnRails());
            Assert.Null(GameObject.Find("TWelcome"));
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_TUTORIAL", null);
        }
    }

    // Level-up rules: experience inside a level shows no dialog; a level-up away from home shows it once back in normal mode.
    [Fact]
    public void LevelUpDialogWaitsForNormalMode()
    {
        PlayerManager pm = Boot("levelwait");
        GameObject dialog = pm.GetComponent<UIPanelReferences>().ExpUI.GetComponent<ExperienceUI>().LevelUpOverlayUI;
        ExperienceManager.ExpEvent(100, Vector3.zero, false);
        Assert.False(Servers.RunUntil(() => dialog.activeSelf, 1f));
        // Its popup has faded and gone back to the pool.
        Assert.True(Servers.RunUntil(() => GameObject.Find("ExpEvent(Clone)") == null), Servers.LogText);
        try
        {
            PlayerManager.CurrentGameMode = PlayerManager.EGameMode.ATTACKING;
            ExperienceManager.ExpEvent(300, Vector3.zero, true, PlayerManager.EGameMode.ATTACKING);
            Assert.Equal(2, ExperienceManager.Level);
            Assert.False(Servers.RunUntil(() => dialog.activeSelf, 1f));
        }
        finally
        {
            PlayerManager.CurrentGameMode = PlayerManager.EGameMode.NORMAL;
        }
        Assert.True(Servers.RunUntil(() => dialog.activeSelf), Servers.LogText);
        Assert.Equal("3", dialog.GetComponent<DialogLevelUpInfo>().CurrentLevelLabel.text);
    }

    // Options (its opening goes to the server's event log) → support: the Helpshift stand-in opens (a no-op).
    // The game server here is this test's own, keeping its state in a file the test reads: no route reads the event log.
    [Fact]
    public void SupportOpensHelpshiftAndTheEventLogReachesTheServer()
    {
        var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gs-events-" + System.Guid.NewGuid().ToString("N") + ".json");
        new System.Threading.Thread(() => GameServer.Program.Main(new[] { port.ToString(), data })) { IsBackground = true }.Start();
        Servers.Fresh("support");
        System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
        Servers.NewProcess();
        Servers.Boot();
        Scenes.Run("click ButtonOptions");
        Engine.Frame(0.05f);
        Scenes.Run("click OptionsPanel/ButtonSupport");
        Assert.DoesNotContain("Helpshift", Servers.LogText);
        Assert.True(Servers.RunUntil(() => System.IO.File.Exists(data) && System.IO.File.ReadAllText(data).Contains("\"Context\":\"UI.Options.Open\"")), Servers.LogText);
    }
}
