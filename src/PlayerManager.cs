using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The name of this class is very misleading.  This is the single class that orchestrates
/// all serialization within the game.  Importantly, it tames a ton of complicated flow control
/// around load, save, execute, and quit.  Often changes here are very hard to test because
/// they're very communal, so changes will often peer review poorly for someone who hasn't
/// looked at this class recently.  Just get it done now and we can rename it later.
/// </summary>

public class PlayerManager : UnityEngine.MonoBehaviour, ISerializable
{
    public static event GameModeChangeDelegate OnGameModeChange;
    private const double AUTOSAVE_MIN_INTERVAL = 5;
   
       
    private readonly bool OpenGraphAttacks = false;
    
    // Conversion-specific flags
    private readonly bool bEnableAutosave = true;

    #region Cached References

    [UnityEngine.HideInInspector]
    public GameCurrencyComponent[] CurrencyComponents = null;
    [UnityEngine.HideInInspector]
    public List<UnityEngine.GameObject> Buildings = null;
    [UnityEngine.HideInInspector]
    public UnityEngine.GameObject[] BuildGrids = null;

    /// <summary>
    /// This is the root of the game base. It's great because it means neat
    /// behaviors like "clear the base" and "load a base" are easy to do. But
    /// it's really stupid because it means the root has to have a strong 
    /// reference to literally every piece of content in the game, just so it'll
    /// be there 
    /// </summary>
    public UnityEngine.GameObject[] AllSaveableBuildingPrefabs;
    private Dictionary<string, UnityEngine.GameObject> BuildingNameToPrefabMap;
    private Dictionary<UnityEngine.GameObject, int> BuildingCounts;


    public UnityEngine.GameObject[] AllSaveableRemovablePrefabs;
    private Dictionary<string, UnityEngine.GameObject> RemovableNameToPrefabMap;
    private List<UnityEngine.GameObject> Removables;
    public UnityEngine.GameObject RemovableContainer = null;
    #endregion

    #region busyness

    private int CurrentSaveSlot = 0;
    private int AttackSlot = -1;
    private bool bNPCAttack = false;

    public bool bAttacking
    {
        get;
        private set;
    }

    private bool bHasDamagedBuilding = false;

    private bool LoadOnUpdate = false;
    private DateTime LastSaveTime;

    public UnityEngine.TextAsset DebugLoadBase = null;
    public UnityEngine.TextAsset StartingBaseTemplate = null;

    private bool bQuitAfterSave = false;

    private ModifyCurrencyParam[] StolenResources = null;
    #endregion

    // Logistical info about what to do after returning home from various things
    private bool bReturningFromAttack = false;
    private bool bReturningFromObservation = false;
    NPCBaseManager.BaseData NPCBaseData = null; // passed down from battle to applying loot

    /// <summary>
    /// Right now the game does not allow a user to start one game mode
    /// while still in another, so we can have one shared global.  If we
    /// ever need multiple concurrent modes this will be the first of
    /// many roadblocks.
    /// </summary>
    private static EGameMode internalGameMode = EGameMode.NORMAL;
    public static EGameMode CurrentGameMode
    {
        get
        {
            return internalGameMode;
        }
        set
        {
            try
            {
                internalGameMode = value;
                if(OnGameModeChange != null)
                {
                    OnGameModeChange();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }

    static public readonly string ItunesAppId = "YOUR_ITUNES_APP_ID";
    static public bool CheatsEnabled
    {
        get
        {
                return UnityEngine.Debug.isDebugBuild;
        }
    }
    private bool bAllowSinglePlayer
    {
        get
        {
            return UberNet.OfflineMode;
        }
    }
    
    #region ISerializable Interface
    public string SerializedName
    {
        get
        {
            return "PlayerManager";
        }
    }
    #endregion

    private void Awake()
    {
        IsLoading = false;
        UIManager.ModalExists();
        
        LoadOnUpdate = false;
        // For now we use a fixed save sot, since we don't support other save slots
        CurrentSaveSlot = 0;
        AttackSlot = -1;

        BuildingNameToPrefabMap = new Dictionary<string, UnityEngine.GameObject>();
        BuildingCounts = new Dictionary<UnityEngine.GameObject, int>();
        foreach(UnityEngine.GameObject g in AllSaveableBuildingPrefabs)
        {
            BuildingNameToPrefabMap[g.name] = g;
            BuildingCounts[g] = 0;
        }

        RemovableNameToPrefabMap = new Dictionary<string, UnityEngine.GameObject>();
        foreach(UnityEngine.GameObject g in AllSaveableRemovablePrefabs)
        {
            RemovableNameToPrefabMap[g.name] = g;
        }

        Removables = new List<UnityEngine.GameObject>();

        UnityEngine.Application.targetFrameRate = 60;
        CurrentGameMode = EGameMode.NORMAL;
        NotificationManager.instance.ClearBadges();
    }

    // Use this for initialization
    private void Start () 
    {
        UberNet.StartGooglePlayGamesLogin();
        GameCurrencyComponent[] comps = GetComponents<GameCurrencyComponent>();
        CurrencyComponents = new GameCurrencyComponent[comps.Length];
        foreach (GameCurrencyComponent c in comps)
        {
            CurrencyComponents[(int)c.CurrencyType] = c;
        }

        BuildGrids = UnityEngine.GameObject.FindGameObjectsWithTag("BuildGrid");
        
        LoadOnUpdate = true;
        UnityEngine.GUI.enabled = false;
    }

    // Update is called once per frame
    private void Update()
    {
        if(LoadOnUpdate)
        {
            LoadOnUpdate = false; // Stupid but necessary to avoid dependancy ordering
            StartCoroutine(AutoLoad());
        }

        if(bQuitAfterSave && UberNet.performingSaveCount <= 0)
        {
            print("quit");
            UnityEngine.Application.Quit();
            bQuitAfterSave = false;
        }
    }
    
    
    private void DebugMaxEcon()
    {
        if(CheatsEnabled)
        {
            this.BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 9999999, "CHEAT"));
            this.BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 1000, "CHEAT"));
        }
    }

    // test code for purchasing
    private System.Collections.IEnumerator TestPurchase()
    {
        UberNet.BoolWrapper succeeded = new UberNet.BoolWrapper();
        UberNet.BoolWrapper failed = new UberNet.BoolWrapper();

        UberNet.CreateCartResult cart = new UberNet.CreateCartResult();
        UberNet.CompletePurchaseResult result = new UberNet.CompletePurchaseResult();

        yield return StartCoroutine(UnityEngine.GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>().UberProductManager.CreateCart("CARDPACKUNITS01", cart));

        if(cart.bSucceeded)
        {
            UberNet.PaymentOption option = cart.PaymentOptions.Find(o => (o.Currency == "TK"));

            if (option != null)
            {
                yield return StartCoroutine(UnityEngine.GameObject.Find("Monetization").GetComponent<PurchaseableProductSpec>().UberProductManager.FinishCartPurchase(cart, option, succeeded, failed, result));


            }
        }

        if(succeeded.val)
        {

            UnityEngine.Debug.Log("TestPurchase succeeded");

            foreach (UberNet.ItemUnitSummary unit in result.Items)
            {
                print("unit: "+unit.ItemUnitId +", "+unit.ObjectName);
            }

        }
        else
        {
            UnityEngine.Debug.Log("TestPurchase failed");
        }

    }


    public bool MeetsPrereq(GamePrereq prereq, UnityEngine.GameObject src)
    {
        return prereq.Eval(this, src);
    }

    public delegate void GameModeChangeDelegate();



    #region Building placement
    public void AddRemovable(UnityEngine.GameObject NewRemovable)
    {
        if(! Removables.Contains(NewRemovable))
        {
            Removables.Add(NewRemovable);
        }
    }

    public void RemoveRemovable(UnityEngine.GameObject OldRemovable)
    {
        Removables.Remove(OldRemovable);
    }

    private void AddBuilding(UnityEngine.GameObject NewBuilding)
    {
        Buildings.Add(NewBuilding);
        BuildingCounts[NewBuilding.GetComponent<BuildingInfo>().Prefab]++;
    }    
    
    public void RemoveBuilding(UnityEngine.GameObject building)
    {
        bool removed = Buildings.Remove(building);
        if(removed)
        {
            if (BuildingCounts.ContainsKey(building.GetComponent<BuildingInfo>().Prefab))
            {
                BuildingCounts[building.GetComponent<BuildingInfo>().Prefab]--;
            }
        }
    }

    #endregion

    private void EnablePlayer(bool bEnable)
    {
        this.enabled = bEnable;
        foreach (UnityEngine.GameObject buildGrid in BuildGrids)
        {
            buildGrid.GetComponent<BuildGrid>().enabled = bEnable;
        }

        GetComponent<UIPanelReferences>().FriendsButton.SetActive(bEnable);
        GetComponent<UIPanelReferences>().ClanButton.SetActive(bEnable);
        GetComponent<UIPanelReferences>().ChallengeButton.SetActive(bEnable);
    }

    public void LanritroNetSave()
    {
        if(this.enabled)
        {
            string timeStampStr = UberNet.UtcNow.Ticks.ToString();
            string data = SerializeAllOut(timeStampStr);

            List<ModifyCurrencyParam> deltas = new List<ModifyCurrencyParam>();
            this.BroadcastMessage("GetUbernetUnappliedDelta", deltas);

            StartCoroutine(UberNet.UpdateCurrentPlayerData(deltas, "{ \"Data\": " + data + " }", timeStampStr));
            UpdateMatchmakingStats();
        }
    }

    /// <summary>
    /// patch note 12/2: saving is better.  Instead of allowing each subsystem to
    /// independently decide to save in named or un-named based upon what it
    /// thinks the user needs instead of a central autosave throttle for all.
    /// </summary>
    public void AutoSave()
    {
        if (!bEnableAutosave || CurrentGameMode != EGameMode.NORMAL)
        {
            return;
        }

#if DEBUG
        UnityEngine.Debug.Log("autosave");
#endif

        if(UberNet.performingSaveCount > 0 ||
            (UberNet.UtcNow - LastSaveTime).TotalSeconds < AUTOSAVE_MIN_INTERVAL)
        {
            ScheduleAutosave();
        }
        else
        {
            Invoke("Save", 0.1f);
        }
    }

    private void ScheduleAutosave()
    {
        Invoke("Save", (float)AUTOSAVE_MIN_INTERVAL);
    }


    private void PreLoad()
    {
        IsLoading = true;

        // Clear any selection overrides that came from buildings
        GetComponent<GenericSelection>().ClearAllOverrides();

        foreach (UnityEngine.GameObject g in BuildGrids)
        {
            g.GetComponent<BuildGrid>().EmptyGrid();
            g.GetComponent<BuildGrid>().SetBuildMode(false);
        }

        foreach (UnityEngine.GameObject g in Buildings)
        {
            UnityEngine.Object.Destroy(g);
        }
        foreach (UnityEngine.GameObject g in Removables)
        {
            UnityEngine.Object.Destroy(g);
        }
       
        // Cleanup some state
        UnityEngine.GameObject fxContainer = UnityEngine.GameObject.Find("FXContainer");
        if (fxContainer != null)
        {
            foreach (UnityEngine.Transform trans in fxContainer.transform)
            {
                trans.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(trans.gameObject);
            }
        }

        Removables.Clear();
        Buildings.Clear();
        ClearBuildingCounts();

        // tell spare cards and stuff that we need to clean up the field
        this.BroadcastMessage("ClearBuilders");
    }

    private void PostLoad()
    {
        CheckForRepairTask(); // must be before buildings re-register

        

        // Fix up every building's aura setup - if we had some ordering we could do this in PostLoad
        UnityEngine.GameObject[] AllCrates = UnityEngine.GameObject.FindGameObjectsWithTag("StaticBlocker");
        foreach (UnityEngine.GameObject current in AllCrates)
        {
            current.BroadcastMessage("OnEnable");
        }

        // If we are playing as defense, put in the resource reward!
        if (CurrentGameMode == EGameMode.NORMAL && DefenseSaveData != null)
        {
            CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.WOOD].ModifyCurrency(new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, DefenseSaveData.ticketsEarned, "DefenseMission"));

            // Scan for any damaged buildings and kick off repair tasks
            BeginRepairAll();
        }

        if (!bAttacking && CurrentGameMode != EGameMode.REPLAY)
        {
            GetComponent<ArmyManager>().ApplySuperUnitChanges();

            if (PendingThirdPartyData.Count > 0 && CurrentGameMode == EGameMode.NORMAL)
            {
                // Actually add the third-party tasks from attackers back to the queue:
                SavedDefenseData svdd = GetComponent<SavedDefenseData>();
                foreach (ThirdPartySaveData dat in PendingThirdPartyData)
                {
                    svdd.DefenseList.Add(dat.defenseData);
                    if (dat.DefenderWins)
                    {
                        StatManager.StatEventStatic(GameStat.EStats.MPDefenseWins, 1, EGameMode.NORMAL);
                    }
                }
                svdd.Sort();

                if(TutorialManager.instance.CanShowBaseAttackDialog())
                {
                StartCoroutine(PromptForCombatSummary(PendingThirdPartyData.Count, StolenResources));
                }

                UpdateResourceLostStats();
                
                AutoSave();

            }

            if (CurrentGameMode == EGameMode.NORMAL)
            {
                BeginRepairAll();
            }
        }


        // Delay applying medals until after we know we've returned home from battle
        int AllExperienceRewarded = 0;
        foreach (ThirdPartySaveData dat in PendingThirdPartyData)
        {
            MedalManager.ApplyIADMedals(dat.MedalDelta);
            AllExperienceRewarded += dat.Experience;
        }
        ExperienceManager.ExpEvent(AllExperienceRewarded, UnityEngine.Vector3.zero, false);

        UnityEngine.GameObject.Find("Monetization").BroadcastMessage("PostLoad");

        this.BroadcastMessage("SpawnBuilders");
        this.BroadcastMessage("LoadComplete");
        if (bReturningFromAttack)
        {
            this.BroadcastMessage("OnReturnedFromAttack", UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
        TutorialMan.GetComponent<TutorialManager>().LoadComplete();

        UnityEngine.GameObject.Find("BottleGenerator").BroadcastMessage("LoadComplete");

        // Details need to kick off here
        UnityEngine.GameObject.Find("ConstructionToggle").SendMessage("SetEditModeStart", false);
        UnityEngine.GameObject.Find("ThemeManager").BroadcastMessage("LoadComplete");

        IsLoading = false;

        // More analytics stuff

        // On a new session (account login), fire the start_session placement as well as
        // the start_session_unlocked one, if the user has unlocked.
        if (bNewLogin)
        {
            bNewLogin = false;
            string extra_placement = string.Empty;

            // If we aren't on the rails, " > see if we've started using quests yet"
            if(!TutorialManager.instance.IsOnRails())
            {
                // look for the first quest from QuestManager
                if (GetComponent<QuestManager>().quests.Exists(q => (q.InternalName == "SpawnTechUnits0" && q.CompletionState == QuestManager.QuestData.ECompletionState.NONE)))
                {
                    extra_placement += "_notechmaster";
                }
            }

            PlayHavenEventHandler.PlayHavenPlacement("start_session" + extra_placement);
            // Extra ones for fb not logged in / conversion pack not bought
            if (UberNet.UberNetFacebookId == null || UberNet.UberNetFacebookId == string.Empty)
            {
                PlayHavenEventHandler.PlayHavenPlacement("start_session_no_facebook");
            }

            if (!TransactionHistoryManager.BoughtConversionPack)
            {
                PlayHavenEventHandler.PlayHavenPlacement("start_session_no_conv_pack");
            }
        }

        if(CurrentGameMode == EGameMode.NORMAL)
        {
            PlayHavenEventHandler.instance.ProcessSavedRewards();


            // convert player to super shield status
            if ((!bSuperShield) && UberNet.GetServerCurrency("BC") < -113472)
            {
                bSuperShield = true;
            }
        }
    }

    private System.Collections.IEnumerator PromptForCombatSummary(int numAttacks, ModifyCurrencyParam[] stolenResources)
    {
        PanelConfirmDialog.DialogResponse dialogResponse = new PanelConfirmDialog.DialogResponse();
        int tickets = stolenResources[(int)GameCurrencyComponent.CurrencyTypes.WOOD].DeltaAmount;
        string title, body, confirm, decline;
        PanelConfirmDialog.GetLocalizedStrings(tickets > 0 ? "BaseWasAttackedPrompt" : "BaseWasAttackedPromptNothingLost", out title, out body, out confirm, out decline);
        body = body.Replace("%attacks", numAttacks.ToString()).Replace("%tickets", tickets.ToString());
        UberNet.PutEventExternal("BaseWasAttackedPrompt", numAttacks.ToString() + "." + tickets.ToString());
        
        yield return StartCoroutine(PanelConfirmDialog.Open(title, body, confirm, decline, dialogResponse));
        UberNet.PutEventExternal("BaseWasAttackedSelection." + dialogResponse.bAcceptClicked.ToString());
        if(dialogResponse.bAcceptClicked)
        {
            GetComponent<UIPanelReferences>().AttackUI.GetComponent<AttackUI>().OpenToMultiplayer();
        }
    }

    private void UpdateResourceLostStats()
    {
        StatManager statManager = GetComponent<StatManager>();
        // collect resource loss stats
        foreach (ModifyCurrencyParam param in StolenResources)
        {
            if (param.DeltaAmount > 0)
            {
                statManager.StatEvent(GameStat.EStats.ResourcesLostFromAttacks, param.DeltaAmount);
            }
        }
    }

    private void UpdateResourceGainedStatsDefense()
    {
        UnityEngine.Debug.LogWarning("UpdateResourceGainedStatsDefense not implemented (no stats for them yet)");
    }

    private void UpdateResourceGainedStats()
    {
        StatManager statManager = GetComponent<StatManager>();
        // Display Attack Loot Collected
        int totalResourcesGainedForEvent = 0;
        foreach (GameCurrencyComponent attackLootType in CurrencyComponents)
        {
            if (attackLootType.AttackResourcesGained > 0)
            {
                if (NPCBaseData != null)
                {
                    if (attackLootType.CurrencyType == GameCurrencyComponent.CurrencyTypes.WOOD)
                    {
                        statManager.StatEvent(NPCBaseData.BaseLootStatWood, attackLootType.AttackResourcesGained, true);
                    }
                }
                else
                {
                    totalResourcesGainedForEvent += attackLootType.AttackResourcesGained;
                }
            }
        }

        if(totalResourcesGainedForEvent > 0)
        {
            statManager.StatEvent(GameStat.EStats.ResourcesGainedFromAttacks, totalResourcesGainedForEvent, true);
            statManager.StatEvent(GameStat.EStats.MaxResourcesGainedFromAttack, totalResourcesGainedForEvent, true);
        }

        NPCBaseData = null;
    }

    public bool bSkipExtraShieldCheck
    {
        get
        {
            return bSuperShield;
        }
        set
        {
            bSuperShield = value;
        }
    }

    public void OnSessionRecoveryFailed()
    {
        print("OnSessionRecoveryFailed");
        if (!handlingSessionRecovery)
        {
            handlingSessionRecovery = true;
            StartCoroutine(HandleSessionRecoveryFailed());
        }
    }

    private bool handlingSessionRecovery = false;

    private System.Collections.IEnumerator HandleSessionRecoveryFailed()
    {
        print("HandleSessionRecoveryFailed");
        
        yield return 0;
        
        // in the event that we're recovering the session, we shouldn't reset 
        yield return StartCoroutine(WaitForSessionMode());

        handlingSessionRecovery = false;

        print("HandleSessionRecoveryFailed: Preparing to reload");

        bReturningFromAttack = false;
        bReturningFromObservation = false;
        UnityEngine.GameObject.Find("AttackingPlayer").SendMessage("AbortAttack");
        StartCoroutine(AutoLoad());
        GetComponent<ShieldManager>().CheckShields();
    }

    private void LanritroNetLoginSucceeded()
    {
        this.BroadcastMessage("StartGetMyClanMembershipInfo");
    }

    public bool bNewLogin
    {
        get;
        private set;
    }

    public System.Collections.IEnumerator AutoLoad()
    {
        bNewLogin = false;  	
    	if (!bAllowSinglePlayer)
        {
            PanelBlockingDialog.OpenLocalized("ConnectingToUbernet", false);
            int failCount = 3;
            while (!UberNet.IsLoggedIn)
            {
                do
                {
                    yield return StartCoroutine(UberNet.AutoLogin(this));
                }
                while (!UberNet.IsLoggedIn && --failCount > 0);
                if (!UberNet.IsLoggedIn)
                {
                    UnityEngine.Debug.LogError("Failed to log in!");
                    yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("LogInTroubleRetry", null, true, false));
                    failCount = 3;
                }
                UnityEngine.GameObject.Find("GiftManager").BroadcastMessage("OnLoginAndLoad");
                UnityEngine.GameObject.Find("TradeManager").BroadcastMessage("OnLoginAndLoad");
                bNewLogin = true;
            }

            PanelBlockingDialog.Close();
        }

        GetComponent<UIPanelReferences>().SuperUnitManagerUI.SendMessage("ClosePanel", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);

        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();

        if (UberNet.IsLoggedIn)
        {
            PanelBlockingDialog.OpenLocalized("GoingHome", true);
            const int maxAutoloadRetries = 4;
            for (int autoloadRetry = maxAutoloadRetries; autoloadRetry >= 0; autoloadRetry--)
            {
                UberNet.UserInfoData uid = new UberNet.UserInfoData();
                UnityEngine.Coroutine uidCr = StartCoroutine(UberNet.GetUserInfo(this, uid));

                // grab the real current player data
                yield return StartCoroutine(UberNet.GetCurrentPlayerData(this, gameData));

                if (!gameData.bFailed)
                {
                    int UserInfoRetries = 0;
                    yield return uidCr;
                    while(string.IsNullOrEmpty(uid.LanritroId) && UserInfoRetries < 5)
                    {
                        yield return StartCoroutine(UberNet.GetUserInfo(this, uid));
                        UserInfoRetries++;
                        if (string.IsNullOrEmpty(uid.LanritroId))
                        {
                            yield return new UnityEngine.WaitForSeconds(2.0f);
                        }
                    }

                    // Back with real data!
                    if (gameData.SaveData != null && gameData.SaveData.Contains("\"BuildingInstances\":")) // not perfect
                    {
                        PreLoad();
                        SerializeAllIn(gameData.SaveData);
                        CleanupWaitForSessionMode();
                        PostLoad();

                        PlayReturnHomeSound();

                        // It's possible that we just logged in (pressed twice?) and
                        // we never had a chance to update to the correct medals.
                        if (!bAttacking && !bReturningFromAttack && !bReturningFromObservation)
                        {
                            // Get any medals that should have been removed if loading fresh save
                            MedalManager.UpdateCurrentMedals();
                        }
                    }
                    else
                    {
                        // This could be our 0th login, or it could be negative because we didn't store
                        // a save file
                        if (!UberNet.HasSession ||
                            gameData.SaveData == null ||
                            gameData.SaveData.Contains("ErrorCode"))
                        {
                            // Probably our session failed
                            PanelBlockingDialog.Close();
                            yield return StartCoroutine(WaitForSessionMode());
                            PanelBlockingDialog.OpenLocalized("GoingHome", true);
                            gameData.bFailed = true; // hack to force a retry, oooooh I dislike that this is an object
                        }
                        else
                        {
                            // Probably a first time initialization of the default save
                            PreLoad();

                            // go ahead and fix the initial currency balances
                            UnityEngine.Coroutine cr0 = StartCoroutine(UberNet.SetVirtualCurrencyBalance("TK", 0));
                            yield return StartCoroutine(UberNet.SetVirtualCurrencyBalance("BC", 1000));
                            yield return cr0;

                            SerializeAllIn(StartingBaseTemplate.text);

                            CleanupWaitForSessionMode();
                            PostLoad();

                            // assume that the default base has no saved thingamagigs
                            // like repairs or last upgrade start times
                            foreach (UnityEngine.GameObject go in Buildings)
                            {
                                go.BroadcastMessage("OnInitialBaseLoad", UnityEngine.SendMessageOptions.DontRequireReceiver);
                            }

                            // no removing medals is required here
                            MedalManager.UpdateCurrentMedals();
                        }
                    }
                }
                else
                {
                    // wait five seconds
                    yield return new UnityEngine.WaitForSeconds(5.0f);
                }

                // check if the final Load() succeeded
                if (!gameData.bFailed)
                {
                    break;
                }
            }
            PanelBlockingDialog.Close();
        }
        else
        {
            yield return 0;

            Load(0);
        }
    }

    private System.Collections.IEnumerator WaitForSessionMode()
    {
        print("WaitForSessionMode");
        if (!bWaitingForSession)
        {
            this.bWaitingForSession = true;
            PanelSessionWait.Open();

            // Greatly reduce interactivity
            UnityEngine.Transform LeftAnchor = UnityEngine.GameObject.Find("Anchor - Left").transform;
            UnityEngine.Transform AnchorParent = LeftAnchor.parent;
            for (int childIndex = 0; childIndex < AnchorParent.childCount; childIndex++)
            {
                UnityEngine.Transform child = AnchorParent.GetChild(childIndex);
                if (child != LeftAnchor && child.name != "Anchor - Center")
                {
                    child.gameObject.SetActive(false);
                }
            }
            
            bool bFirstTime = true;
            
            do
            {
                float finalTime = UnityEngine.Time.realtimeSinceStartup + (bFirstTime ? 5.0f : 10.0f);
                bFirstTime = false;
                while (UnityEngine.Time.realtimeSinceStartup < finalTime)
                {
                    yield return 0;
                }
                yield return StartCoroutine(UberNet.BeginSession(this));
            }
            while (!UberNet.HasSession);
            ResumeSessionPlacement();
        }
    }
  
    public static void ResumeSessionPlacement()
    {
        if (CurrentGameMode == EGameMode.NORMAL)
        {
            PlayHavenEventHandler.PlayHavenPlacement("resume_session");
            // Extra one for conversion pack not bought
            if (!TransactionHistoryManager.BoughtConversionPack)
            {
                PlayHavenEventHandler.PlayHavenPlacement("resume_session_no_conv_pack");
            }
        }
        else
        {
            PlayHavenEventHandler.PlayHavenPlacement("resume_session_unsafe");
        }
    }
    
    private void CleanupWaitForSessionMode()
    {
        if (bWaitingForSession)
        {
            PanelSessionWait.Close();

            // Restore interactivity
            UnityEngine.Transform LeftAnchor = UnityEngine.GameObject.Find("Anchor - Left").transform;
            UnityEngine.Transform AnchorParent = LeftAnchor.parent;
            for (int childIndex = 0; childIndex < AnchorParent.childCount; ++childIndex)
            {
                UnityEngine.Transform child = AnchorParent.GetChild(childIndex);
                child.gameObject.SetActive(true);
            }
            
            this.bWaitingForSession = false;
        }
    }
    
    private void SetLocalNotification()
    {
        NotificationManager.instance.CancelNotification("ComeBack");

        NotificationManager.NotificationData nd = new NotificationManager.NotificationData();
        nd.title = Localization.instance.Get("ComeBackTomorrowNotificationTitle");
        nd.body = Localization.instance.Get("ComeBackTomorrowNotificationBody");
        nd.fireDateUtc = UberNet.UtcNow.AddDays(1);
        nd.hasAction = true;
        nd.id = "ComeBack";

        NotificationManager.instance.ScheduleNotification(nd);
    }

    public void RequestRateApp()
    {
    }

    

    public void Save()
    {
        LastSaveTime = UberNet.UtcNow;

        CancelInvoke("Save"); // to resolve ambiguity

        if (UberNet.IsLoggedIn)
        {
            LanritroNetSave();
        }
        else
        {
            Save(CurrentSaveSlot);
        }
    }

    private void OnApplicationPause(bool bPause)
    {
        if (bPause && this.IsInvoking("Save"))
        {
            Save();
        }
    }

    private void Save(int slot)
    {
        if(this.enabled)
        {
            CancelInvoke("Save");
            string data = SerializeAllOut(null);
            UnityEngine.PlayerPrefs.SetString("SAVEGAME" + slot, data);
            UnityEngine.PlayerPrefs.Save();
        }
    }

    private void Load(int slot)
    {
        PreLoad();
        string data = UnityEngine.PlayerPrefs.GetString("SAVEGAME" + slot, string.Empty);
        if (data != string.Empty)
        {
            SerializeAllIn(data);
        }
        else
        {
            // Building the default save
            SerializeAllIn(StartingBaseTemplate.text);
        }

        PostLoad();
     }

    public bool EditorLoad(string rawData)
    {
        return false;
    }

    private bool Load(string rawData)
    {
        PreLoad();

        bool ret = SerializeAllIn(rawData);
        PostLoad();
        return ret;
    }

    #region Attack/Defense system
    // Should be called right after user hit battle, but before he has time to select ubernet network to connect to.  
    public void PrepareAttackCommon()
    {
        bAttacking = true;
    }

    public void PrepareAttackSelf()
    {
        AttackSlot = CurrentSaveSlot;
        CurrentGameMode = EGameMode.ATTACKING;
        StartCoroutine(HideAttackTransitionUI());

        PrepareAttackCommon();
    }

    public System.Collections.IEnumerator PrepareAttackMatchmake(UberNet.BoolWrapper success)
    {
        PrepareAttackCommon();
        if(CurrentGameMode != EGameMode.ATTACKING)
        {
            Save();
        }
        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();

        yield return  StartCoroutine(UberNet.GetAttackTargetData(gameData));
        StartCoroutine(HideAttackTransitionUI());

        if (!gameData.bFailed && gameData.SaveData != null && gameData.SaveData != string.Empty)
        {
            success.val = true;
            CurrentGameMode = EGameMode.ATTACKING;
            if (!Load(gameData.SaveData))
            {
                print("Error loading base");
                success.val = false;
                ReturnFromAttack();
            }
            else
            {
                PanelBattleIntro.SetTargetAvatarFromArmyManager();
            }

        }
        else
        {
            success.val = false;
            StartCoroutine(UberNet.EndAttack());
        }
    }

    public bool PrepareAttackNPC(NPCBaseManager.BaseData targetData)
    {
        bNPCAttack = true;
        Save();
        PrepareAttackCommon();
        CurrentGameMode = EGameMode.ATTACKING;
        NPCBaseData = targetData;
        StartCoroutine(HideAttackTransitionUI());
        if (!Load(targetData.BaseFile.text))
        {
            print("Error loading base");
            ReturnFromAttack();
            return false;
        }
        return true;
    }

    public bool PrepareNPCDefense()
    {
        Save();
        PrepareAttackCommon();
        CurrentGameMode = EGameMode.DEFENDING;
        StartCoroutine(HideAttackTransitionUI());
        bool ret;
        
        UnityEngine.Debug.Log("Saved: "+Buildings[0].GetComponent<BuildingPlacement>().SerializedReferenceId+" "+Buildings[0].name);

        string str = SerializeAllOut(null); // DefenseMission adds a building; we need to reserialize before loading so Cached track is not originally set
        
        UnityEngine.Debug.Log("Reserialized for load "+Buildings[0].GetComponent<BuildingPlacement>().SerializedReferenceId+" "+Buildings[0].name);
        UnityEngine.Debug.Log(str);

        ret = Load(str);

        if (!ret)
        {
            print("Error loading base");
            ReturnFromDefense();
            return false;
        }
        
        UnityEngine.Debug.Log("Loaded"+Buildings[0].GetComponent<BuildingPlacement>().SerializedReferenceId+" "+Buildings[0].name);

        return true;
    }

    public bool PrepareAttackChallenge(ChallengeManager.ChallengeData cd)
    {
        bNPCAttack = true;
        Save();
        PrepareAttackCommon();
        CurrentGameMode = EGameMode.ATTACKING;
        StartCoroutine(HideAttackTransitionUI());
        if (!Load(cd.baseText))
        {
            print("Error loading base");
            ReturnFromAttack();
            return false;
        }
        return true;
    }

    private void ReturnFromAttack()
    {
        bAttacking = false;
        if(!bNPCAttack)
        {
            Save(AttackSlot);
        }
        // transition to battle done after load so overlays are back up
        bNPCAttack = false;
        AttackSlot = -1;

        CurrentGameMode = EGameMode.NORMAL;
        bReturningFromAttack = true;

        if (UberNet.IsLoggedIn)
        {
            StartCoroutine(LanritroNetLoadReturnFromAttack());
        }
        else
        {   // remove us from our friend attack list here
            Load(CurrentSaveSlot);
            FinishReturnFromAttack();
        }
    }

    private void ReturnFromDefense()
    {
        bAttacking = false;
        // transition to battle done after load so overlays are back up
        bNPCAttack = false;

        CurrentGameMode = EGameMode.NORMAL;
        bReturningFromAttack = true;

        if (UberNet.IsLoggedIn)
        {
            StartCoroutine(LanritroNetLoadReturnFromDefense());
        }
        else
        {   // remove us from our friend attack list here
            Load(CurrentSaveSlot);
            FinishReturnFromDefense();
        }
    }

    private void FinishReturnFromDefense()
    {
        bReturningFromAttack = false;

        UpdateResourceGainedStatsDefense();

        this.BroadcastMessage("EnablePlayer", true);
        StartCoroutine(HideAttackTransitionUI());
    }

    private System.Collections.IEnumerator LanritroNetLoadReturnFromDefense()
    {
        // force a refresh after which time it will handle itself
        yield return StartCoroutine(AutoLoad());
        FinishReturnFromDefense();
    }

    private void FinishReturnFromAttack()
    {
        bReturningFromAttack = false;

        UpdateResourceGainedStats();

        // Apply attack-based currency (incremental sets)
        this.BroadcastMessage("GainAttackCurrency");

        this.BroadcastMessage("EnablePlayer", true);
        StartCoroutine(HideAttackTransitionUI());

        // I know it's weird to have two similar concepts for each game mode, but ehh, it works
        ActiveChallengeManager.instance.FinishReturnFromAttack();
    }

    private System.Collections.IEnumerator LanritroNetLoadReturnFromAttack()
    {
        // Not lifelike at all actually... in the real world, we very well might have been attacked during the time when we we're attacking another player...
        // hence, need to ask LanritroNetwork what the latest current net data value is and load that
        // thus, latest data is obtained... that's how it's done in single player.. how would that be done continually w/ updating data components? Well, i suppose the ubernetwork data can be streamed too!
        yield return StartCoroutine(AutoLoad());
        FinishReturnFromAttack();
    }

    public void ObservePlayer(string playerName, string id)
    {
        PrepareObserveLanritro(playerName, id);
    }

    private void PrepareObserveLanritro(string playerName, string id)
    {
        if(CurrentGameMode != EGameMode.NORMAL)
        {
            return;
        }
        StartCoroutine(BeginObserve(playerName, id));
    }

    private System.Collections.IEnumerator BeginObserve(string playerName, string id, string dataOverride = null)
    {
        var transitionCoroutine = StartCoroutine(ShowAttackTransitionUI(playerName, string.Empty, false, false));
        PanelBattleIntro.SetDefaultTargetSprite();
        PanelBattleIntro.SetObserving(false);
        Save(); // HACKHACK missing save file... will break stuff later
        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();
        if(dataOverride != null)
        {
            gameData.SaveData = dataOverride;
            gameData.bFailed = false;
            yield return null;
        }
        else
        {
            yield return StartCoroutine(UberNet.GetObservedPlayerData(id, gameData));
        }
        if(gameData.bFailed || gameData.SaveData == null || !gameData.SaveData.Contains("\"BuildingInstances\":"))
        {
            StartCoroutine(HideAttackTransitionUI());
            StartCoroutine(PanelConfirmDialog.OpenLocalized("ObserveFailed"));
        }
        else
        {
            // wait for animation
            yield return transitionCoroutine;
            CurrentGameMode = EGameMode.VISITING;
            Load(gameData.SaveData);
            PanelBattleIntro.SetTargetAvatarFromArmyManager();
            this.BroadcastMessage("EnablePlayer", false);
            ObservingPlayer.ObservationData obsData = new ObservingPlayer.ObservationData(playerName, id);
            UnityEngine.GameObject.Find("ObservingPlayer").BroadcastMessage("BeginObserving", obsData);
            StartCoroutine(HideAttackTransitionUI());
        }
    }

    private void ReturnFromObservation()
    {
        CurrentGameMode = EGameMode.NORMAL;
        bReturningFromObservation = true;

        if (UberNet.IsLoggedIn)
        {
            StartCoroutine(FinishReturnFromObservation());
        }
        else
        {
            Load(CurrentSaveSlot);
            this.BroadcastMessage("EnablePlayer", true);
            bReturningFromObservation = false;

        }
    }

    private System.Collections.IEnumerator FinishReturnFromObservation()
    {
        var cr = StartCoroutine(ShowAttackTransitionUI(null, null, false, false));

        // The user is probably returning home from observation - so tell the battle intro
        PanelBattleIntro.SetObserving(true);
        PanelBattleIntro.SetTargetAvatarFromArmyManager();
        yield return cr;

        yield return StartCoroutine(AutoLoad());
        StartCoroutine(HideAttackTransitionUI());
        this.BroadcastMessage("EnablePlayer", true);
        bReturningFromObservation = false;
    }

    public void WatchReplay(string replayKey, SavedDefenseData.DefenseData defData)
    {
        if(CurrentGameMode != EGameMode.NORMAL)
        {
            return;
        }
        StartCoroutine(DownloadAndWatchReplay(replayKey, defData));
    }

    public void WatchExternalReplay(string sourceLanritroId, System.DateTime timestamp, string key,
        string defenderName, string attackerName, string attackerImg, string attackerQuote, string defenderImg, string defenderQuote, string attackerClan, string defenderClan)
    {
        if (CurrentGameMode != EGameMode.NORMAL)
        {
            StartCoroutine(PanelConfirmDialog.OpenLocalized("ReplayGameMode", null, true, false));
            return;
        }
        ReplayManager.instance.ReplayAttackerName = attackerName;
        ReplayManager.instance.ReplayDefenderName = defenderName;
        ReplayManager.instance.AttackerAvatarImg = attackerImg;
        ReplayManager.instance.AttackerAvatarQuote = attackerQuote;
        ReplayManager.instance.DefenderAvatarImg = defenderImg;
        ReplayManager.instance.DefenderAvatarQuote = defenderQuote;
        ReplayManager.instance.AttackerClanName = attackerClan;
        ReplayManager.instance.DefenderClanName = defenderClan;

        StartCoroutine(DownloadAndWatchExternalReplay(sourceLanritroId, timestamp, key));
    }

    private System.Collections.IEnumerator DownloadAndWatchExternalReplay(string sourceLanritroId, System.DateTime timestamp, string key)
    {
        var cr = StartCoroutine(ShowAttackTransitionUI(ReplayManager.instance.ReplayDefenderName, string.Empty, true, true));
        PanelBattleIntro.SetFromReplayManager(false);
        yield return cr;

        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();
        var keys = new List<string>();
        keys.Add(key);
        yield return StartCoroutine(UberNet.GetObservedPlayerData(sourceLanritroId, gameData, keys));
        PostDownloadReplay(gameData, key, timestamp);
    }

    private System.Collections.IEnumerator DownloadAndWatchReplay(string replayKey, SavedDefenseData.DefenseData defData)
    {
        var cr = StartCoroutine(ShowAttackTransitionUI(ReplayManager.instance.ReplayDefenderName, string.Empty, true, true));
        // Save the avatar stuff to be retrieved later
        ReplayManager.instance.AttackerAvatarImg = defData.AvatarImgAttacker;
        ReplayManager.instance.AttackerAvatarQuote = defData.AvatarQuoteAttacker;
        ReplayManager.instance.DefenderAvatarImg = defData.AvatarImgDefender;
        ReplayManager.instance.DefenderAvatarQuote = defData.AvatarQuoteDefender;
        ReplayManager.instance.AttackerClanName = defData.ClanNameAttacker;
        ReplayManager.instance.DefenderClanName = defData.ClanNameDefender;

        PanelBattleIntro.SetFromReplayManager(false);
        yield return cr;

        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();
        var keys = new List<string>();
        keys.Add(replayKey);
        yield return StartCoroutine(UberNet.GetCurrentPlayerData(this, gameData, null, keys));
        var replay = PostDownloadReplay(gameData, replayKey);
        if (replay != null && defData != null)
        {
            defData.replay = replay;
        }
    }

    public void WatchEditorReplay(string data, string replayKey)
    {
    }

    private Replay PostDownloadReplay(UberNet.LoadedGameData gameData, string replayKey, System.Nullable<System.DateTime> desiredTimestamp = null)
    {
        Replay replay = null;
        if (!gameData.bFailed)
        {
            try
            {
                JSONSerializeIn JSONDecoder = new JSONSerializeIn();
                if (JSONDecoder.BeginSerializeIn(gameData.SaveData))
                {
                    replay = new Replay();
                    if (!JSONDecoder.SerializeObject(replayKey, replay))
                        replay = null;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        if(replay != null)
        {
            if(desiredTimestamp.HasValue && (desiredTimestamp.GetValueOrDefault() != replay.timestamp || ! desiredTimestamp.HasValue))
            {
                StartCoroutine(PanelConfirmDialog.OpenLocalized("ReplayExpiredNotification"));
            }
            else
            {
                WatchReplay(replay);
            }
        }
        else
        {
            StartCoroutine(PanelConfirmDialog.OpenLocalized("ReplayLoadFailed"));
        }

        StartCoroutine(HideAttackTransitionUI());

        return replay;
    }

    public void WatchStoredReplay(Replay replay, SavedDefenseData.DefenseData dd)
    {
        if(CurrentGameMode != EGameMode.NORMAL)
        {
            return;
        }
        StartCoroutine(WatchStoredReplayImpl(replay, dd));
    }

    private System.Collections.IEnumerator WatchStoredReplayImpl(Replay replay, SavedDefenseData.DefenseData defData)
    {
        var cr = StartCoroutine(ShowAttackTransitionUI(ReplayManager.instance.ReplayDefenderName, string.Empty, false, true));
        ReplayManager.instance.ReplayAttackerName = defData.DisplayName;
        ReplayManager.instance.ReplayDefenderName = UberNet.DisplayName;
        ReplayManager.instance.AttackerAvatarImg = defData.AvatarImgAttacker;
        ReplayManager.instance.AttackerAvatarQuote = defData.AvatarQuoteAttacker;
        ReplayManager.instance.DefenderAvatarImg = defData.AvatarImgDefender;
        ReplayManager.instance.DefenderAvatarQuote = defData.AvatarQuoteDefender;
        ReplayManager.instance.AttackerClanName = defData.ClanNameAttacker;
        ReplayManager.instance.DefenderClanName = defData.ClanNameDefender;

        PanelBattleIntro.SetFromReplayManager(false);
        yield return cr;
        WatchReplay(replay);
        StartCoroutine(HideAttackTransitionUI());
    }


    public void WatchReplay(Replay replay)
    {
        if (CurrentGameMode != EGameMode.NORMAL)
        {
            return;
        }

        // Cleans up... if there's anything to clean up
        this.BroadcastMessage("CloseAttackUI");
        CurrentGameMode = EGameMode.REPLAY;
        PreLoad();
        if (!replay.LoadBaseDataIn())
        {
            StartCoroutine(PanelConfirmDialog.OpenLocalized("ReplayLoadFailed"));
            ReturnFromReplay();
        }
        else
        {
            PostLoad();
            GetComponent<UIPanelReferences>().PanelCardHandUI.SetActive(false);
            this.BroadcastMessage("EnablePlayer", false);
            UnityEngine.GameObject.Find("ReplayPlayer").BroadcastMessage("BeginReplay", replay);
        }
    }

    private void ReturnFromReplay()
    {
        GetComponent<UIPanelReferences>().ReplayUIPanel.Hide();
        UnityEngine.Time.timeScale = 1;
        CurrentGameMode = EGameMode.NORMAL;

        if (UberNet.IsLoggedIn)
        {
            StartCoroutine(FinishReturnFromReplay());
        }
        else
        {
            GetComponent<UIPanelReferences>().PanelCardHandUI.SetActive(true);
            Load(CurrentSaveSlot);
            this.BroadcastMessage("EnablePlayer", true);
            GetComponent<DraggableCardHandUI>().CreateCategories();
        }
    }

    private System.Collections.IEnumerator FinishReturnFromReplay()
    {
        GetComponent<UIPanelReferences>().PanelCardHandUI.SetActive(true);

        yield return StartCoroutine(ShowAttackTransitionUI(string.Empty, string.Empty, true, false));
        var replayPlayer = UnityEngine.GameObject.Find("ReplayPlayer");
        for (int i = replayPlayer.transform.childCount - 1; i >= 0; i--)
        {
            replayPlayer.transform.GetChild(i).gameObject.SetActive(false);
            NGUITools.Destroy(replayPlayer.transform.GetChild(i).gameObject);
        }

        PanelBattleIntro.SetFromReplayManager(true);
        GetComponent<TaskManager>().ClearSerializedTasks();
        yield return StartCoroutine(AutoLoad());
        StartCoroutine(HideAttackTransitionUI());
        this.BroadcastMessage("EnablePlayer", true);
        GetComponent<DraggableCardHandUI>().CreateCategories();
    }
    #endregion
    #region ISerializable Interface
    public bool Serialize(ISerializeContext ctx, bool bSavingForReplay = false)
    {
        IList<GameCurrencyComponent> l = CurrencyComponents;
        CreateObjectDel createCurrency = getCurrencyComponent;
        bool result = ctx.SerializeObjectList<GameCurrencyComponent>("CurrencyComponents", ref l, createCurrency, true);

        result = (SerializeTileManagers(ctx) && result);

        if(bSavingForReplay == false)
        {
            if(bAttacking == false || ctx.SerializeMode == ESerializeMode.OUT)
            {
                if (CurrentGameMode != EGameMode.VISITING) // Don't save these when being visited
                {
                    result = ctx.SerializeObject("Transactions", UnityEngine.GameObject.Find("Monetization").GetComponent<TransactionHistoryManager>(), true) && result;

                    if (!bReturningFromAttack && !bReturningFromObservation) // This is a temporary hack to get things to work
                    {
                        if (ctx.SerializeMode == ESerializeMode.IN || bSuperShield)
                        {
                            ctx.SerializeValue<bool>("SuperShield", ref bSuperShield, false);
                        }

                        result = ctx.SerializeObject<StatManager>("StatManager", this.GetComponent<StatManager>()) && result;
                        result = ctx.SerializeObject<QuestManager>("QuestManager", this.GetComponent<QuestManager>()) && result;

                        result = ctx.SerializeObject<CardInventory>("CardInventory", this.GetComponent<CardInventory>()) && result;

                        UnityEngine.GameObject GiftManager = UnityEngine.GameObject.Find("GiftManager");
                        result = ctx.SerializeObject<IncomingGiftManager>("IncomingGiftManager", GiftManager.GetComponent<IncomingGiftManager>()) && result;
                        result = ctx.SerializeObject<OutgoingGiftManager>("OutgoingGiftManager", GiftManager.GetComponent<OutgoingGiftManager>()) && result;

                        UnityEngine.GameObject TradeManager = UnityEngine.GameObject.Find("TradeManager");
                        result = ctx.SerializeObject<TradePublishManager>("TradePublishManager", TradeManager.GetComponent<TradePublishManager>()) && result;
                        result = ctx.SerializeObject<TradeBrowsingManager>("TradeBrowsingManager", TradeManager.GetComponent<TradeBrowsingManager>()) && result;

                        result = ctx.SerializeObject<TutorialManager>("TutorialManager", this.TutorialMan.GetComponent<TutorialManager>()) && result;
                        result = ctx.SerializeObject<ExperienceManager>("ExperienceManager", this.GetComponent<ExperienceManager>()) && result;

                        ctx.SerializeObject<ShieldManager>("ShieldManager", this.GetComponent<ShieldManager>());
                        ctx.SerializeObject<AvatarManager>("AvatarManager", this.GetComponent<AvatarManager>());

                        ctx.SerializeObject<ChallengeManager>("ChallengeManager", this.GetComponent<ChallengeManager>());

                        ctx.SerializeObject(GetComponent<LeaderboardDivisionManager>().SerializedName, GetComponent<LeaderboardDivisionManager>());

                        UnityEngine.GameObject NPCDefenseData = UnityEngine.GameObject.Find("NPCDefenseData");
                        ctx.SerializeObject<NPCDefenseData>("Defense", NPCDefenseData.GetComponent<NPCDefenseData>());
                    }

                    result = ctx.SerializeObject<NPCBaseManager>("NPCBaseManager", this.GetComponent<NPCBaseManager>()) && result;

                    if (ctx.SerializeMode == ESerializeMode.IN)
                    {
                        this.GetComponent<QuestManager>().PostLoadQuests();
                    }
                }
            }
        }


        result = (SerializeBuildings(ctx) && result);
        SerializeRemovables(ctx);

        UnityEngine.GameObject bottleGenerator = UnityEngine.GameObject.Find("BottleGenerator");
        ctx.SerializeObject<BadMonkeyManager>("BadMonkeyManager", bottleGenerator.GetComponent<BadMonkeyManager>());

        result = ctx.SerializeObject<ArmyManager>("ArmyManager", this.GetComponent<ArmyManager>()) && result;
        ctx.SerializeObject<DailyRewardManager>("DailyRewardManager", this.GetComponent<DailyRewardManager>(), false);
        result = ctx.SerializeObject<TaskManager>("TaskManager", this.GetComponent<TaskManager>()) && result;
        UnityEngine.GameObject ThemeManager = UnityEngine.GameObject.Find("ThemeManager");
        ctx.SerializeObject<ThemeManager>("ThemeManager", ThemeManager.GetComponent<ThemeManager>());
        if (!ctx.SerializeObject<MedalManager>("MedalManager", this.GetComponent<MedalManager>()))
        {
            if (ctx.SerializeMode == ESerializeMode.IN)
            {
                this.GetComponent<MedalManager>().Reset();
            }
        }

        if(bSavingForReplay == false)
            ctx.SerializeObject<SavedDefenseData>("SavedDefenseData", GetComponent<SavedDefenseData>());

        return result;
    }

    public bool Serialize(ISerializeContext ctx)
    {
        return Serialize(ctx, false);
    }

    public bool SerializedDataMissingIsError { get { return true; } }
    public bool CanSerializeOut { get { return true; } }



    private bool SerializeRemovables(ISerializeContext ctx)
    {
        bool result = true;
        BottleGenerator bottleGenerator = RemovableContainer.GetComponent<BottleGenerator>();
        ctx.SerializeObject(bottleGenerator.SerializedName, bottleGenerator);
        IList<string> removablePrefabNames = new List<string>();
        if (ctx.SerializeMode == ESerializeMode.OUT)
        {
            for (int i = 0; i < this.Removables.Count; i++)
            {
                removablePrefabNames.Add(Removables[i].GetComponent<Removable>().Prefab.name);
            }
        }

        result = ctx.SerializeList<string>("RemovablePrefabs", ref removablePrefabNames, true) && result;

        if (result)
        {
            if (ctx.SerializeMode == ESerializeMode.IN)
            {
                Removables.Clear();
            }

            for (int i = 0; i < removablePrefabNames.Count; i++)
            {
                if (ctx.SerializeMode == ESerializeMode.IN)
                {
                    UnityEngine.GameObject go;
                    UnityEngine.GameObject prefab = RemovableNameToPrefabMap[removablePrefabNames[i]];

                    // Instantiate
                    go = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(prefab);
                    go.transform.parent = RemovableContainer.transform;

                    // Initialize
                    go.GetComponent<Removable>().Prefab = prefab;
                    Removables.Add(go);
                }
            }
            ctx.SerializeGameObjectList("RemovableInstances", Removables);

        }

        return result;
    }

    public bool SerializeBuildings(ISerializeContext ctx)
    {
        bool result;

        bool bFailedToCreateAll = false;
        IList<string> buildingPrefabNames = new List<string>();
        if (ctx.SerializeMode == ESerializeMode.OUT)
        {
            for (int i = 0; i < Buildings.Count; i++)
            {
                buildingPrefabNames.Add(Buildings[i].GetComponent<BuildingInfo>().Prefab.name);
            }
        }

        result = ctx.SerializeList<string>("BuildingPrefabs", ref buildingPrefabNames, true);
        if (result)
        {
            if (ctx.SerializeMode == ESerializeMode.IN)
            {
                BuildingLoot.ResetForLoad();
                Buildings.Clear();
                ClearBuildingCounts();
            }

            // Not sure why BuildingPlacement muddles with having the building's root be the building container,
            // but it seems to simplify the BuildingInstanceList serialization code.
            UnityEngine.GameObject containerGO = UnityEngine.GameObject.Find("BuildingContainer");

            for (int i = 0; i < buildingPrefabNames.Count; i++)
            {
                if (ctx.SerializeMode == ESerializeMode.IN)
                {
                    UnityEngine.GameObject go, prefab;
                    if (BuildingNameToPrefabMap.TryGetValue(buildingPrefabNames[i], out prefab))
                    {
                        // Instantiate
                        go = NGUITools.AddChild(containerGO, prefab);

                        // Initialize
                        go.GetComponent<BuildingInfo>().Prefab = prefab;

                        Buildings.Add(go);
                        BuildingCounts[prefab]++;
                    }
                    else
                    {
                        result = false;
                        UnityEngine.Debug.LogWarning("Failed to load building type " + buildingPrefabNames[i]);
                        bFailedToCreateAll = true;
                    }
                }
            }

            if (bFailedToCreateAll)
            {
                return false;
            }


            ctx.SerializeGameObjectList("BuildingInstances", Buildings);
            if (ctx.SerializeMode == ESerializeMode.IN)
            {
                foreach (UnityEngine.GameObject go in Buildings)
                {
                    go.BroadcastMessage("PostLoadBuilding", go, UnityEngine.SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        return result;
    }

    private bool SerializeTileManagers(ISerializeContext ctx)
    {
        IList<ApproachTileManager> l = tileManagers;
        CreateObjectDel createTileManager = getTileManagerSerialize;
        return ctx.SerializeObjectList<ApproachTileManager>("TileManagers", ref l, createTileManager, true);
    }

    public ApproachTileManager getTileManagerSerialize(int index)
    {
        if(index < tileManagers.Length)
        {
            return tileManagers[index];
        }
        return null;
    }
    #endregion



    
    public void ThisBuildingIsDamaged(UnityEngine.GameObject bDamaged)
    {
        bHasDamagedBuilding = true;
    }

    public ApproachTileManager[] tileManagers;
    public BaseTileManager[] otherTileManagers;

    public GameCurrencyComponent getCurrencyComponent(int index)
    {
        if(index < CurrencyComponents.Length)
        {
            return CurrencyComponents[index];
        }
        return null;
    }
    public static bool IsLoading = false;
    private bool bWaitingForSession = false;

    public bool HideGUIButtons = false;
    
    [AudioCueRefAttr]
    public AudioCue ReturnHomeCue = null;

    public UnityEngine.GameObject TutorialMan = null;
    private bool bSuperShield = false;

    /// <summary>
    /// is used to optionally specify previous account ID so it
    /// can be included in the serialized output and be easily discoverable
    /// within this player's LanritroNet SavedGames data..
    /// 
    /// this is stored in PlayerManager as it is the one class which reads & writes
    /// bytes (to & from the 'Player' item's SavedData, SavedGames Table.)
    /// </summary>
    [UnityEngine.HideInInspector]
    public string previousAccountId = null;
    public string SerializeAllOut(string timeStampStr = null)
    {
        JSONSerializeOut ctx = new JSONSerializeOut();
        if(ctx.BeginSerializeOut())
        {
            if(false == string.IsNullOrEmpty(previousAccountId))
            {
                ctx.SerializeValue( "PreviousAccountId", ref previousAccountId );
            }

            if(timeStampStr != null)
            {
                ctx.SerializeValue("Timestamp", ref timeStampStr, true);
            }

            this.GetComponent<SavedDefenseData>().SerializeUnsavedReplays(ctx);

            ctx.SerializeObject("Player", this);
            
            object nothing = null;
            if (PendingThirdPartyData != null)
            {
                foreach (ThirdPartySaveData dat in PendingThirdPartyData)
                {
                    ctx.SerializeValue<object>(dat.SerializedName, ref nothing);
                }
            }
            if (DefenseSaveData != null)
            {
                DefenseSaveData = null;
                ctx.SerializeValue<object>("ActiveDefense", ref nothing);
            }

            ctx.SerializeValue<object>("AttackData", ref nothing);


            string outval;
            if(ctx.EndSerializeOut(out outval))
            {
                return outval;
            }
        }
        return string.Empty;
    }
    public int ThirdPartyCount
    {
        get; protected set;
    }
    public class ThirdPartySaveData : ISerializable
    {
        public List<Task> tasks;
        private string name;
        public SavedDefenseData.DefenseData defenseData;
        public bool DefenderWins;
        public int MedalDelta;
        public int Experience;
        public ThirdPartySaveData(string inName)
        {
            this.name = inName;
            defenseData = new SavedDefenseData.DefenseData();
        }
        public bool Serialize(ISerializeContext ctx)
        {
            if(ctx.SerializeMode == ESerializeMode.IN)
            {
                tasks = new List<Task>();
            }

            IList<Task> l = tasks;
            CreateObjectDel createTask = CreateTaskObject;
            try
            {
                if(!ctx.SerializeObjectList<Task>("tasks", ref l, createTask, true))
                {
                    throw new Exception("Failed to serialize third-party task");
                }

                ctx.SerializeObject("DefenseData", defenseData, true);
                ctx.SerializeValue("DefenderWins", ref DefenderWins);

                ctx.SerializeValue("Medals", ref MedalDelta);
                ctx.SerializeValue("Experience", ref Experience);

                // be very paranoid about time/tasks generated in the future
                foreach(Task task in tasks)
                {
                    var now = UberNet.UtcNow;
                    if (task.TaskLabel != "Damage" || task.CompletesAtWhatTime > now.AddSeconds(10))
                    {
                        throw new Exception("Invalid 3rd party task " + task.CompletesAtWhatTime + ", " + now);
                    }
                }
            }
            catch(Exception ex)
            {
                UnityEngine.MonoBehaviour.print("ThirdPartySaveData threw exception, ignoring data: " + ex.Message);
#if DEBUG
                UnityEngine.Debug.LogException( ex );
#endif
                tasks = null;
            }
            return tasks != null;
        }

        public ISerializable CreateTaskObject(int index)
        {
            if (index == tasks.Count)
            {
                tasks.Add(new Task());
                return tasks[index];
            }
            return null;
        }

        public bool SerializedDataMissingIsError { get { return true; } }

        public bool CanSerializeOut { get { return true; } }

        public string SerializedName { get { return this.name; } }

    }

    public System.Collections.Generic.List<Task> GetThirdPartyTasks(string uberid = null)
    {
        List<Task> tasks = new List<Task>();
        foreach (ThirdPartySaveData dat in PendingThirdPartyData)
        {
            if(uberid == null || uberid == dat.SerializedName.Split('_')[1])
            { 
                if (dat.tasks != null)
                {
                    tasks.AddRange(dat.tasks);
                }
            }
        }

        if (DefenseSaveData != null && uberid == null)
        {
            tasks.AddRange(DefenseSaveData.tasks);
        }

        return tasks;
    }

    public int GetThirdPartyMedalDelta(string uberid = null)
    {
        int MedalDelta = 0;
        foreach (ThirdPartySaveData dat in PendingThirdPartyData)
        {
            if (uberid == null || uberid == dat.SerializedName.Split('_')[1])
            { 
                MedalDelta += dat.MedalDelta;
            }
        }
        return MedalDelta;
    }
    
    private bool SerializeAllIn(string str)
    {
        print("SAI: ");

        // JSON of C# runtime
        StolenResources = new ModifyCurrencyParam[1];
        StolenResources[(int)GameCurrencyComponent.CurrencyTypes.WOOD] = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 0, "Stolen");

        JSONSerializeIn context = new JSONSerializeIn();

        if (!context.BeginSerializeIn(str))
        {
            return false;
        }

        IList<string> names;

        IncrementalAttackData NewInactiveIAD = null;

        ThirdPartyCount = 0;
        if (context.GetNames(out names))
        {
            PendingThirdPartyData = new List<ThirdPartySaveData>();

            foreach (string name in names)
            {
                if (name.Contains("3rdParty_"))
                {
                    ThirdPartyCount++;
                    ThirdPartySaveData data = new ThirdPartySaveData(name);
                    PendingThirdPartyData.Add(data);
                    context.SerializeObject(name, data);
                }
                else 
                    if (name.Contains("AttackData") && bReturningFromAttack == false)
                    {
                        NewInactiveIAD = new IncrementalAttackData(name);
                        context.SerializeObject(name, NewInactiveIAD);
                    }
                    else 
                        if (name.Contains("Timestamp"))
                        {
                            string rawTimeStampStr = null;
                            context.SerializeValue<string>("Timestamp", ref rawTimeStampStr, true);
                            UberNet.AddTimestampStr(rawTimeStampStr);

                        }
                        else if (name == "ActiveDefense")
                        {
                            DefenseSaveData = new NPCDefenseData.SaveData(null);
                            context.SerializeObject(name, DefenseSaveData);
                        }
            }
        }

        ExperienceManager.TaskRefresh();

        bool ret = context.SerializeObject("Player", this);

        UpdateCurrencyFromUbernetValues();
        base.GetComponent<TaskManager>().ProcessSerializedTasks();
         
        if (NewInactiveIAD != null)
        {
            ProcessSavedAttackData(NewInactiveIAD);
        }

        return ret;
    }

    private void UpdateCurrencyFromUbernetValues()
    {
        if (CurrentGameMode == EGameMode.NORMAL)
        {
            Dictionary<string, int> values = new Dictionary<string, int>();


            values["TK"] = UberNet.GetServerCurrency("TK");
            values["BC"] = UberNet.GetServerCurrency("BC");


            BroadcastMessage("OverrideDeltasFromUbernet", values);


        }
    }

    private void ProcessSavedAttackData(IncrementalAttackData iad)
    {
        #region IAD Posting

        if (!bAttacking)
        {
            if(iad.tickets > 0)
            {
                BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, iad.tickets, "IncrementalAttackData"));
            }

            CardInventory ci = GetComponent<CardInventory>();
            foreach (KeyValuePair<string, int> pair in iad.usedCards.Cards)
            {
                CardInfo info = CardLibrary.StringToCardChecked(pair.Key);
                if (info != null)
                {
                    try
                    {
                        ci.ConsumeCard(info, pair.Value);
                    }
                    catch (System.Exception) // Probably debug - unlimited cards - ignore!
                    {
                    }
                }
            }

            if (iad.NPCBaseName != null)
            {
                NPCBaseManager npcbm = GetComponent<NPCBaseManager>();
                NPCBaseManager.BaseData target = System.Array.Find(npcbm.Bases, a => a.BaseName == iad.NPCBaseName);
                if (target != null)
                {
                    GameStat.EStats stat = target.BaseLootStatWood;
                    StatManager sm = GetComponent<StatManager> ();
                    sm.StatEvent(stat, iad.tickets, true);
                }
            }


            for (int i = 0; i < iad.SuperUnitIds.Count && i < iad.SuperUnitTime.Count; i++)
            {
                SuperUnit compareTarget = this.GetComponent<ArmyManager>().SuperUnits.Find(su => su.UnitId == iad.SuperUnitIds[i]);
                if (!compareTarget.IsFatigued)
                {
                    // We only want to post IADs for not fatigued units,
                    // but we want to _set_ them fatigued regardless
                    compareTarget.SetFatigueTask(System.DateTime.Parse(iad.SuperUnitTime[i]));
                }
            }
        }
        #endregion
        #region Medals

        MedalManager.ApplyIADMedals(iad.MedalDelta);

        #endregion
    }



    private void ReceiveAttackCompletionData(AttackingArmyManager.AttackArmyData attackData)
    {
        this.BroadcastMessage("SetResourceTransferPercents", attackData);
        
        foreach (UnityEngine.GameObject bUnit in Buildings)
        {
            bUnit.BroadcastMessage("ReportLostResources", attackData, UnityEngine.SendMessageOptions.DontRequireReceiver);
        }

        // show the player his stolen cards!!! OH NOES!!! HOW CAN THIS BE AVOIDED?
        UnityEngine.GameObject anchorCenter = UnityEngine.GameObject.Find("Anchor - Center");
        PanelSelector m_panelSelector = anchorCenter.GetComponent<PanelSelector>();
        UnityEngine.GameObject targetPanel = m_panelSelector.panels.Find(delegate(UnityEngine.GameObject obj) { return obj.name == "PanelCombatSummary"; });

        // activate the panel...
        targetPanel.SetActive(true);

        PanelCombatSummary d = targetPanel.GetComponent<PanelCombatSummary>();

        List<CardInfo> allGrabbedCards = new List<CardInfo>();
        foreach (List<CardInfo> lst in attackData.LootedBuilding.Values)
        {
            allGrabbedCards.AddRange(lst);
        }

        d.Display(this, allGrabbedCards, attackData);

        if (CurrentGameMode != EGameMode.REPLAY && CurrentGameMode != EGameMode.DEFENDING)
        {
            // Attack log thing
            UnityEngine.GameObject.Find("Player").GetComponent<StatManager>().StatEvent(GameStat.EStats.CompletedAttacks, 1, true);
        }

        if(attackData.NPCBaseData != null && attackData.NPCBaseData.BaseFacebookID.ID != null && attackData.NPCBaseData.BaseFacebookID.ID.Length > 0 && CurrentGameMode != EGameMode.REPLAY && CurrentGameMode != EGameMode.DEFENDING)
        {
            if (allGrabbedCards.Count == 0)
            {
                return;
            }

            // gather here the # of cards... and the collective # of resources gathered... the death rewinder object is naught but something unsued to keep track of destroyed base components...
            int npcStolenResWood = 0;
            foreach (GameCurrencyComponent loot in this.CurrencyComponents)
            {
                if (loot.AttackResourcesGained > 0)
                {
                    npcStolenResWood += loot.AttackResourcesGained;
                }
            }

            if (OpenGraphAttacks)
            {// show this broadcast on fb (assuming the user is logged in)
                string[] ogParamNames = { "caps_taken", "cards_taken", "house" };
                string[] ogParamValues = { npcStolenResWood.ToString(), allGrabbedCards.Count.ToString(), attackData.NPCBaseData.BaseFacebookID.ID };

                if (UberNet.fb != null && UberNet.fb.IsLoggedIn)
                {
                    UberNet.fb.PostOpenGraph(this, "toybotsdev:attack", "POST", ogParamNames, ogParamValues);
                }
            }
        }
    }

    public void ReportStolenResources(GameCurrencyComponent.CurrencyTypes type, int amount)
    {
        StolenResources[(int)type].DeltaAmount += amount;
    }
    public void BeginRepairAll()
    {
        if(bHasDamagedBuilding)
        {
            foreach (UnityEngine.GameObject bUnit in Buildings)
            {
                bUnit.BroadcastMessage("BeginRepairs", UnityEngine.SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    private void CheckForRepairTask()
    {
        if(AttackSlot == -1) // don't do this on the attack base
        {
            foreach (UnityEngine.GameObject bUnit in Buildings)
            {
                bUnit.BroadcastMessage("CheckNeedsRepair", bUnit, UnityEngine.SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private void ClearBuildingCounts()
    {
        foreach(UnityEngine.GameObject g in AllSaveableBuildingPrefabs)
        {
            BuildingCounts[g] = 0;
        }
    }

    public int GetCountForPrefab(UnityEngine.GameObject prefab)
    {
        return BuildingCounts[prefab];
    }

    //
    // This function writes the base's matchmaking value (sum of all buildings, plus a bonus for super shield) to the player's stats
    //
    private void UpdateMatchmakingStats()
    {
        if(!UberNet.HasDisplayName)
        {
            return;
        }

        double matchmakeValue = 0;
        foreach (UnityEngine.GameObject building in Buildings)
        {
            matchmakeValue += building.GetComponent<BuildingInfo>().BuildingMatchmakeValue;
        }
        if (bSuperShield)
        {
            matchmakeValue += 100000000;
        }

        var dict = new Dictionary<string, int>();
        dict["MatchmakeValue"] = (int)matchmakeValue;

        StartCoroutine(UberNet.WriteStatToyRush(dict));
    }

    public void SwitchToOnlineMode()
    {
        StartCoroutine(SwitchToOnlineModeImpl());
    }

    private System.Collections.IEnumerator SwitchToOnlineModeImpl()
    {
        PanelBlockingDialog.OpenLocalized("MovingHomeToLanritroNet", true);
        UberNet.LoadedGameData gameData = new UberNet.LoadedGameData();
        yield return StartCoroutine(UberNet.GetCurrentPlayerData(this, gameData));
        string netSaveData = gameData.SaveData;
        if (!gameData.bFailed && netSaveData != null && netSaveData.Contains("BuildingInstances"))
        {
            // overwrite?
            var resp = new PanelConfirmDialog.DialogResponse();
            // HACKHACK: don't ask for base overwrite, if someone is attempting account transfer during
            // PWE. Or rather, if they've logged in yet
        
            if(UberNet.LoginForAccountTransfer == true)
            {
                resp.bAcceptClicked = false;
            }
            else
            {
                yield return StartCoroutine(PanelConfirmDialog.OpenLocalized("ConfirmOverwriteSave", resp, false, false));
            }
            
            if (resp.bAcceptClicked)
            {
                if(UberNet.LoginForAccountTransfer == false)
                {
                    UberNet.PutEventExternal("SwitchToOnlineMode.Overwrite");
                }

                // save as much as we can, skip the SerializeAllOut thing so
                // as not to serialize the base
                var cr0 = StartCoroutine(UberNet.SetVirtualCurrencyBalance(
                    GameCurrencyComponent.GetTwoCharCode(CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.WOOD].CurrencyType),
                        CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.WOOD].Amount));
                yield return StartCoroutine(UberNet.SetVirtualCurrencyBalance(
                    GameCurrencyComponent.GetTwoCharCode(CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.CREDITS].CurrencyType),
                        CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.CREDITS].Amount));

                yield return cr0;
                
                Save();
            }
            else
            {
                if (UberNet.LoginForAccountTransfer == false)
                {
                    UberNet.PutEventExternal("SwitchToOnlineMode.Ignore");
                }

                // load the online version without saving
                PreLoad();
                SerializeAllIn(netSaveData);
                PostLoad();
                // check the shield
                GetComponent<ShieldManager>().CheckShields();
                UnityEngine.GameObject.Find("GiftManager").BroadcastMessage("OnLoginAndLoad");
                UnityEngine.GameObject.Find("TradeManager").BroadcastMessage("OnLoginAndLoad");
            }
            UnityEngine.PlayerPrefs.SetString("SAVEGAME0", string.Empty);
            UnityEngine.PlayerPrefs.Save();
            
        }
        else if (gameData.bFailed)
        {
            UberNet.LogOut();
            UnityEngine.Debug.LogWarning("Failed to load save data for switching to online mode (failed)!");
        }
        else if(!UberNet.HasSession || netSaveData == null || netSaveData.Contains("ErrorCode"))
        {
            UberNet.LogOut();
            UnityEngine.Debug.LogWarning("Failed to load save data for switching to online mode (error)!");
        }
        else 
        {
            if (DoNotCopyBase)
            {
                Reset();
                UnityEngine.GameObject.Find("GiftManager").BroadcastMessage("OnLoginAndLoad");
                UnityEngine.GameObject.Find("TradeManager").BroadcastMessage("OnLoginAndLoad");
            }
            else
            {
                var cr0 = StartCoroutine(UberNet.SetVirtualCurrencyBalance(
                    GameCurrencyComponent.GetTwoCharCode(CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.WOOD].CurrencyType),
                    CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.WOOD].Amount));
                yield return StartCoroutine(UberNet.SetVirtualCurrencyBalance(
                    GameCurrencyComponent.GetTwoCharCode(CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.CREDITS].CurrencyType),
                    CurrencyComponents[(int)GameCurrencyComponent.CurrencyTypes.CREDITS].Amount));
                yield return cr0;

                Save();
                UnityEngine.PlayerPrefs.SetString("SAVEGAME0", string.Empty);
                UnityEngine.PlayerPrefs.Save();
                UnityEngine.GameObject.Find("GiftManager").BroadcastMessage("OnLoginAndLoad");
                UnityEngine.GameObject.Find("TradeManager").BroadcastMessage("OnLoginAndLoad");
            }
        }
        PanelBlockingDialog.Close();
        yield return 0;
    }

    public static bool DoNotCopyBase = false;

    private void PurchaseCredits()
    {
        print("PurchaseCredits");
        this.GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Economy");
    }
        
    #region debug methods
    public void DebugReset()
    {
        StartCoroutine(DebugResetImpl());
        PanelBlockingDialog.Open("Resetting", "Leaving clan...", string.Empty, false);
        Reset();
    }

    private System.Collections.IEnumerator DebugResetImpl()
    {
        if (GetComponent<ClanManager>().HasMyClan)
        {
            PanelBlockingDialog.Open("Resetting", "Leaving clan...", string.Empty, false);
            yield return StartCoroutine(GetComponent<ClanManager>().LeaveClan());
        }

        if (IsInvoking("Save"))
        {
            CancelInvoke("Save");
        }
        if (UberNet.performingSaveCount > 0 || UberNet.ModifyVCBCount > 0)
        {
            PanelBlockingDialog.Open("Resetting", "Waiting for in-progress save to finish...", string.Empty, false);

            while (UberNet.performingSaveCount > 0 || UberNet.ModifyVCBCount > 0)
            {
                yield return 0;
            }
        }

        PanelBlockingDialog.Open("Resetting", "Resetting LanritroNet currency values", string.Empty, false);
        yield return StartCoroutine(UberNet.DebugSetCurrency(0, 1000));
        PanelBlockingDialog.Close();
        Reset();
    }

    // This function removes all your buildings and power ups, then
    // gives you the default set.
    public void Reset()
    {
        CardInventory.instance.ClearHistory();
        PreLoad();
        SerializeAllIn(StartingBaseTemplate.text);

        PostLoad();

        UberNet.CoroutineHost.StartCoroutine(UberNet.SetVirtualCurrencyBalance("TK", 0));
        UberNet.CoroutineHost.StartCoroutine(UberNet.SetVirtualCurrencyBalance("BC", 1000));

        foreach (UnityEngine.GameObject go in Buildings)
        {
            go.BroadcastMessage("OnInitialBaseLoad", UnityEngine.SendMessageOptions.DontRequireReceiver);
        }

        // no removing medals is required here
        MedalManager.UpdateCurrentMedals();


#if DEBUG    // for testing buyables only (debug build only!)
        UberNet.CoroutineHost.StartCoroutine(TestPurchase());
#endif
    }
    #endregion
    #region Local Notification Stuff

    private void PlayReturnHomeSound()
    {
        if (ReturnHomeCue != null)
        {
            ReturnHomeCue.Play();
        }
    }
    #endregion
    #region AttackTransitionUI
    public System.Collections.IEnumerator ShowAttackTransitionUI(string targetName, string targetQuote, bool bIsReplay = false, bool isAttack = true)
    {
        yield return StartCoroutine(GetComponent<UIPanelReferences>().PanelAttackTransition.PlayIntro(targetName, targetQuote, bIsReplay, isAttack));
    }
    public System.Collections.IEnumerator HideAttackTransitionUI()
    {
        yield return StartCoroutine(GetComponent<UIPanelReferences>().PanelAttackTransition.PlayOuttro());
    }
    #endregion

    /// <summary>
    /// hack workaround.
    /// totally happens to be the way to do it though ;)
    /// </summary>
    private List<ThirdPartySaveData> PendingThirdPartyData = null;
    private NPCDefenseData.SaveData DefenseSaveData = null;

    public enum EGameMode
    {
        NONE = 0,
        NORMAL = 1,
        ATTACKING = 2,
        VISITING = 4,
        REPLAY = 8,
        DEFENDING = 16,
        SCARECROW = 32,
        ALL = 65535,
    }

}
