/*
 * Runs one attack, defense or replay session from the moment its data arrives until the player
 * returns to the base. ReceiveAttackData or ReceiveDefenseData stores AttackArmyData and calls
 * InitAttackCommon, which resets per-attack state, gathers building resource maxima and starts two
 * coroutines: one recalculates lost resources and grants shields, the other checks each second
 * whether any critical building still stands. During play, spawns, used cards, loot and resource
 * changes update AttackData; SendAttackUpdate batches these into server uploads at most once per
 * UpdateAttackInterval. FinishAttack or NextAttack stops the string-started coroutines and hands
 * off to a coroutine that uploads results, sends analytics events, destroys units and broadcasts
 * the return message.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AttackingArmyManager : MonoBehaviour
{
    /// <summary>
    /// Index of the first ShieldValues entry not yet granted. InitAttackCommon resets it to 0, and
    /// RecalculateLostResourcesImpl only moves it forward, so a threshold it has passed is not
    /// granted again.
    /// </summary>
    private int NextShield = 0;
    /// <summary>
    /// Shield thresholds checked against the fraction of wood still held. The matching logic
    /// expects percentActivation in descending order, for example 0.8, 0.5, 0.2.
    /// </summary>
    public ShieldValue[] ShieldValues = null;
    public float MPAttackTime;
    /// <summary>
    /// When above zero, a multiplayer attack first expires after this many seconds.
    /// InternalStartAttack then replaces that deadline with MPAttackTime, counted from the first
    /// deployment.
    /// </summary>
    public float MPPreAttackTime = 0;


    public delegate void DeployedUnitDelegate(GameObject spawnedUnit);
    /// <summary>
    /// amount is the wood still held, scaled by resourcePercents. max is the summed maximum over
    /// all reporting sources.
    /// </summary>
    public delegate void UpdateLostEconomyValues(GameCurrencyComponent.CurrencyTypes currency, int amount, int max);
    public event DeployedUnitDelegate OnDeployedUnit;
    public event System.Action OnAttackStarted;
    public event UpdateLostEconomyValues OnCombatEconomyChange;

    /// <summary>
    /// Hands out ids 0, 1, 2, … in spawn order and registers the unit so GetUnitFromId can find it.
    /// Dictionary.Add throws on a duplicate key, but InitAttackCommon resets both the counter and
    /// the dictionary together.
    /// </summary>
    public int GetNextSpawnedIndex(UnitInfo info)
    {
        if (UnitsById != null)
        {
            UnitsById.Add(NextSpawnedIndex, info);
        }
        return NextSpawnedIndex++;
    }

    /// <summary>
    /// Filled by tag in InitAttackCommon and again in ClearAttackData. SelectedSpawner reads it, so
    /// that property needs InitAttackCommon to have run.
    /// </summary>
    private GameObject[] Spawners;
    private GameObject internalSelectedSpawner;

    /// <summary>
    /// Keyed by the building refId as a string and holding the last value reported through
    /// SetBuildingDamage. It stays null until InitAttackCommon, and the Generate*SaveData methods
    /// turn each entry into a Damage task.
    /// </summary>
    private Dictionary<string, float> CumulativeBuildingDamage = null;

    /// <summary>
    /// Set by the BeginAttackNPC and BeginAttackChallenge messages. EnablePlayer clears both,
    /// including the EnablePlayer(true) broadcast in InitAttackCommon, so a Begin message only
    /// takes effect if it arrives after that broadcast.
    /// </summary>
    private bool bAttackNPC = false;
    private bool bAttackChallenge = false;
    
    /// <summary>
    /// Maps each reporting component to its currency, its maximum and its current lost amount.
    /// Entries are created only by SetMaxLostResources, and SetLostResources ignores any source
    /// without one.
    /// </summary>
    private Dictionary<MonoBehaviour, LostResourceData> PerComponentResourceLost;
    /// <summary>
    /// Dirty flag polled every 0.3 s by RecalculateLostResources. Setting it schedules one
    /// RecalculateLostResourcesImpl pass.
    /// </summary>
    private bool ResourceCounterNeedsUpdate = false;

    private GameObject[] EconomyWidgetsToHide;
    /// <summary>
    /// When true, FinishAttackCoroutine waits only for the combat summary panel and ignores
    /// ExpireTime. AttackCanExpire reports the inverse.
    /// </summary>
    private bool bNoExpire = false;

    #region Incremental Server Updates


    /// <summary>
    /// Set by SendAttackUpdate and cleared when UpdateAttackImpl runs, so several quick changes
    /// share a single upload.
    /// </summary>
    private bool bNeedsToSendAttackUpdate;
    /// <summary>
    /// MinValue means no upload has happened in this attack yet. SendAttackUpdate uses it to decide
    /// whether to start CheckAttackUpdate.
    /// </summary>
    private System.DateTime NextAttackUpdateTime = System.DateTime.MinValue;
    private readonly float UpdateAttackInterval = 10.0f;
    #endregion

    private GameObject goNotifyLoot = null;

    public List<SuperUnit> SuperUnits { get { return AttackData.SuperUnits; } }
    /// <summary>
    /// Counts super units that have a deployed object whose Attackable is not dead. Units never
    /// deployed are not counted, and every deployed object must carry an Attackable.
    /// </summary>
    public int LivingSuperUnitCount
    {
        get
        {
            int living = 0;
            foreach(SuperUnit u in SuperUnits)
            {
                if(u.DeployedObject != null && !u.DeployedObject.GetComponent<Attackable>().IsDead)
                {
                    living++;
                }
            }
            return living;
        }
    }

    public AttackArmyData AttackData { get; protected set; }

    public string BaseDisplayName => AttackData.BaseDisplayName;
    /// <summary>
    /// Reads the id from DefenseData, not from the AttackArmyData.BaseUberId field. The
    /// AttackArmyData constructor fills it with the local player's id until a caller replaces
    /// DefenseData.
    /// </summary>
    public string BaseUberId => AttackData.DefenseData.LanritroId;
    public string BaseClanName => AttackData.BaseClanName;
    /// <summary>
    /// Empty for multiplayer attacks, which have no NPC base data.
    /// </summary>
    public string BaseName => AttackData.NPCBaseData != null ? AttackData.NPCBaseData.BaseName : string.Empty;

    // game objects spawned by the player
    public List<GameObject> ActiveDeployedUnits { get; protected set; }

    /// <summary>
    /// Resolved lazily as the first spawner not flagged bIsSecondarySpawn. If none qualifies,
    /// Array.Find returns null and the lookup repeats on the next read. Spawners must already be
    /// filled by InitAttackCommon.
    /// </summary>
    public GameObject SelectedSpawner
    {
        get
        {
            if (internalSelectedSpawner == null)
            {
                internalSelectedSpawner = System.Array.Find(Spawners, (GameObject s) => { return !s.GetComponent<AttackerSpawnPoint>().bIsSecondarySpawn; });
            }

            return internalSelectedSpawner;
        }
        set { internalSelectedSpawner = value; }
    }

    #region Internal Cummulative Tracking

    /// <summary>
    /// Multiplier on wood totals, used for the looted amount, shield progress and ticket count. It
    /// starts at 1.0 for each attack and is lowered only by UpdateNPCResources.
    /// </summary>
    private double woodPercent
    {
        get
        {
            return AttackData.resourcePercents[(int) GameCurrencyComponent.CurrencyTypes.WOOD];
        }
        set
        {
            AttackData.resourcePercents[(int)GameCurrencyComponent.CurrencyTypes.WOOD] = value;
        }
    }

    #endregion

    public bool bAttackStarted { get; protected set; }
    public System.DateTime ExpireTime { get; protected set; }
    public System.DateTime AttackStartTime { get; protected set; }

    public Transform AttackCamPos;
    public float AttackCamFOV;

    private int NextSpawnedIndex = 0;
    public Dictionary<int, UnitInfo> UnitsById = null;

    #region Data Initialization

    /// <summary>
    /// Shared setup for attacks and defenses. AttackData must be assigned first, because the super
    /// unit loop and the coroutines read it.
    /// </summary>
    private void InitAttackCommon()
    {
        // These collections must exist before the broadcasts below, since spawns and resource
        // reports that follow write into them.
        UnitsById = new Dictionary<int, UnitInfo>();
        NextSpawnedIndex = 0;

        NextAttackUpdateTime = System.DateTime.MinValue;

        AttackTerminationInProgress = false;

        NextShield = 0;

        PerComponentResourceLost = new Dictionary<MonoBehaviour, LostResourceData>();

        CumulativeBuildingDamage = new Dictionary<string, float>();

        woodPercent = 1.0d;

        ActiveDeployedUnits = new List<GameObject>();

        // initialize camera
        BroadcastMessage("EnablePlayer", true);
        // Looked up by name, so a scene without an object named Player throws here.
        GameObject player = GameObject.Find("Player");
        player.BroadcastMessage("StartAttack", SendMessageOptions.DontRequireReceiver);
        // hide quickbar panel
        player.GetComponent<UIPanelReferences>().QuickButtons.SetActive(false);

        // collect max resources counter
        PlayerManager pm = player.GetComponent<PlayerManager>();
        // Each building receives this manager so it can register its maximum through
        // SetMaxLostResources. That is why PerComponentResourceLost is created above.
        foreach (GameObject g in pm.Buildings)
        {
            g.SendMessage("ReportMaxLostResources", this, SendMessageOptions.DontRequireReceiver);
        }

        // the first time computed field won't exist so we need to force it
        if (IsChallengeAttack())
        {
            // Forces a first recalculation even if no component has reported a change yet.
            ResourceCounterNeedsUpdate = true;
        }
        // Started by name so that FinishAttack and NextAttack can stop it by the same string.
        StartCoroutine("RecalculateLostResources");

        // Replays skip end detection. A replay ends only through an explicit FinishAttack.
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
            StartCoroutine("CheckForAttackEnd");

        if (Camera.main != null && AttackCamPos != null)
        {
            Camera.main.transform.position = AttackCamPos.position;
            Camera.main.fieldOfView = AttackCamFOV;
        }

        Spawners = GameObject.FindGameObjectsWithTag("EnemySpawnPoint");
        foreach (GameObject s in Spawners)
        {
            // Passes the current enabled state. It is true here because of the EnablePlayer(true)
            // broadcast above.
            s.BroadcastMessage("AttackMode", this.enabled);
        }

        CardInventory cards = GameObject.Find("Player").GetComponent<CardInventory>();
        // Holder object for super unit templates. FinishAttackCoroutine finds it by this name and
        // destroys it.
        GameObject cardContainer = new GameObject("SuperUnitTemplates");
        foreach (SuperUnit unit in AttackData.SuperUnits)
        {
            unit.InitAttack(cardContainer, cards);
        }

        bAttackStarted = false;
        // UsedTime is measured from here, not from the first deployment.
        AttackStartTime = UberNet.UtcNow;
    }

    /// <summary>
    /// Defense sessions never expire and show both the attacker and defender panels.
    /// </summary>
    private void ReceiveDefenseData(AttackingArmyManager.AttackArmyData attackData)
    {
        AttackData = attackData;
        InitAttackCommon();

        bNoExpire = true;

        PanelAttack.Open(this);
        PanelDefender.Open(this);
    }

    /// <summary>
    /// Sets the expiry by attack type. A solo NPC base with AttackTime 180 expires 180 s from now,
    /// and an AttackTime of 0 or less never expires. A multiplayer attack with MPPreAttackTime 30
    /// and MPAttackTime 120 expires in 30 s unless a deployment restarts the clock at 120 s.
    /// </summary>
    private void ReceiveAttackData(AttackingArmyManager.AttackArmyData attackData)
    {
        AttackData = attackData;
        GameObject player = GameObject.Find("Player");
        CardInventory cards = player.GetComponent<CardInventory>();

        // Must come before the expiry setup, because InitAttackCommon resets state this method
        // then overrides.
        InitAttackCommon();

        // Medals are computed only for real multiplayer targets, not solo or challenge attacks.
        if (!IsNPCAttack())
        {
            MedalManager.CalculateMedalsForAttack();
        }

        cards.GiveCards(attackData.MasteryBonusCards);

        if (attackData.NPCBaseData != null)
        {
            // Is this a solo mission
            float attackTime = attackData.NPCBaseData.AttackTime;

            if (attackTime > 0)
            {
                bNoExpire = false;
                ExpireTime = UberNet.UtcNow.AddSeconds(attackTime);
            }
            else
            {
                bNoExpire = true;
            }
        }
        else
        {
            // Is a multiplayer attack
            bNoExpire = false;

            System.DateTime startTime = UberNet.UtcNow;
            ExpireTime = startTime.AddSeconds(MPPreAttackTime > 0 ? MPPreAttackTime : MPAttackTime);

            if (!IsChallengeAttack())
            {
                UberNet.PutEventExternal("StartMPAttack." + attackData.DefenseData.LanritroId, "Ended MP Attack " + attackData.BaseDisplayName);
            }
        }

        PanelAttack.Open(this);

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
        {
            PanelDefender.Open(this);
        }

        // Compares by reference against the tutorial base held by NPCBaseManager.
        if (attackData.NPCBaseData == player.GetComponent<NPCBaseManager>().TutorialBase)
        {
            GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.TUTORIAL);
        }
        
        // The attacker's own shields are cleared only when attacking a real player outside a
        // challenge.
        if ((PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) && (attackData.NPCBaseData == null) && !IsChallengeAttack())
        {
            player.SendMessage("ClearShields");
        }
    }

    private void BeginAttackNPC()
    {
        bAttackNPC = true;
    }

    private void BeginAttackChallenge()
    {
        bAttackChallenge = true;
    }

    #endregion Data Initialization

    #region Attacker Spawn Callbacks

    /// <summary>
    /// Returns null without registering anything when the spawn point rejects the unit type. On
    /// success the unit is recorded through SpawnedAttacker.
    /// </summary>
    public GameObject TrySpawnUnit(GameObject unit, AttackerSpawnPoint spawnPoint)
    {
        if (spawnPoint.SupportsUnitType(unit))
        {
            GameObject instobj = spawnPoint.SpawnUnit(unit);
            SpawnedAttacker(unit, instobj);
            return instobj;
        }

        return null;
    }

    /// <summary>
    /// Runs only once per attack. The first deployment or card start fires OnAttackStarted and, for
    /// multiplayer with a pre-attack time, restarts ExpireTime as now plus MPAttackTime.
    /// </summary>
    private void InternalStartAttack()
    {
        if (!bAttackStarted)
        {
            bAttackStarted = true;

            if (AttackData != null && AttackData.NPCBaseData == null && MPPreAttackTime > 0)
            {
                ExpireTime = UberNet.UtcNow.AddSeconds(MPAttackTime);
            }

            if (OnAttackStarted != null)
            {
                OnAttackStarted();
            }
        }
    }
    public void CardStartAttack()
    {
        InternalStartAttack();
    }

    /// <summary>
    /// Every deployment path goes through here, so the first spawn of any kind starts the attack
    /// clock and the unit gets cleaned up at the end.
    /// </summary>
    private void AddDeployedUnit(GameObject spawnedUnit)
    {
        InternalStartAttack();

        ActiveDeployedUnits.Add(spawnedUnit);

        if (OnDeployedUnit != null)
        {
            OnDeployedUnit(spawnedUnit);
        }
    }

    public void SpawnedAttacker(GameObject spawnedPrefab, GameObject spawnedUnit)
    {
        // Spawn stats are reported only in live attacks, not during replays or defenses.
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            UnitInfo spawnUnitInfo = spawnedUnit.GetComponent<UnitInfo>();
            spawnUnitInfo.ReportSpawnToStats();
        }

        AddDeployedUnit(spawnedUnit);
    }

    public void SpawnedSuperweapon(GameObject spawnedPrefab, GameObject spawnedUnit)
    {
        AddDeployedUnit(spawnedUnit);
    }

    public void SpawnedModifier(GameObject spawnedUnit)
    {
        AddDeployedUnit(spawnedUnit);
    }

    /// <summary>
    /// Returns the live dictionary itself, so a caller that changes it changes the data later
    /// written to save tasks.
    /// </summary>
    private IDictionary GetBuildingDamageFunc()
    {
        return CumulativeBuildingDamage;
    }

    /// <summary>
    /// Overwrites any earlier value for the building, so the last report wins. Calls made before
    /// InitAttackCommon are dropped.
    /// </summary>
    public void SetBuildingDamage(int refId, float CurrentHealth)
    {
        if (CumulativeBuildingDamage != null)
        {
            CumulativeBuildingDamage[refId.ToString()] = CurrentHealth;
        }
    }

    #endregion

    #region Attack End

    /// <summary>
    /// Set by FinishAttack or NextAttack. Both return immediately once it is true, so an attack
    /// ends through only one path.
    /// </summary>
    public bool AttackTerminationInProgress { get; protected set; }

    /// <summary>
    /// Called from MatchmakePanel ("Skip" button).
    /// </summary>
    public void NextAttack()
    {
        // Skipping is allowed only when the server currency covers the multiplayer attack cost,
        // the mode is ATTACKING against a player id, and no card has been used yet.
        if (AttackTerminationInProgress) return;

        if (UberNet.GetServerCurrency("TK") < GameObject.Find("Player").GetComponent<ArmyManager>().MultiplayerAttackCost.DeltaAmount)
            return;

        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING || string.IsNullOrEmpty(AttackData.BaseUberId))
            return;

        if (AttackData.UsedCards.Count != 0)
            return;

        AttackTerminationInProgress = true;
        // Both coroutines were started by name, which is what lets these StopCoroutine calls find
        // them.
        StopCoroutine("RecalculateLostResources");
        StopCoroutine("CheckForAttackEnd");
        

        ReplayManager.instance.StopRecording();
        StartCoroutine(NextAttackCoroutine());
    }

    /// <summary>
    /// Plays the transition UI while UberNet.EndAttack runs, waits for both, then removes transient
    /// cards and starts a new matchmake. Any pending incremental update is dropped, not sent.
    /// </summary>
    private IEnumerator NextAttackCoroutine()
    {
        PanelBattleIntro.SetAttacking();

        bNeedsToSendAttackUpdate = false;

        // NPC bases get a victory or defeat quote. Multiplayer targets get an empty string.
        string quoteStr = AttackData.NPCBaseData == null ? string.Empty : (AttackData.AllCriticalBuildingsDestroyed ? AttackData.NPCBaseData.LocalizedVictory : AttackData.NPCBaseData.LocalizedDefeat);
        Coroutine cr = StartCoroutine(GameObject.Find("Player").GetComponent<PlayerManager>().ShowAttackTransitionUI(AttackData.BaseDisplayName, quoteStr, false, false));

        PanelBattleIntro.SetTargetAvatarFromArmyManager();
        yield return StartCoroutine(UberNet.EndAttack());

        yield return cr;

        UberNet.PutEventExternal("NextMPAttack", "Next MP Attack");
        CardInventory.instance.RemoveTransientCards();
        GameObject.Find("Player").GetComponent<ArmyManager>().InitiateAttackMatchmake(true);
    }

    /// <summary>
    /// Records UsedTime as whole seconds rounded down, so 95.7 s becomes 95. It marks termination,
    /// stops the polling coroutines and the replay recording, then hands off to
    /// FinishAttackCoroutine. finishNow skips the wait for the summary panel.
    /// </summary>
    public void FinishAttack(bool finishNow = false, bool sessionFailure = false)
    {
        if (AttackTerminationInProgress) return;

        if (AttackData != null)
        {
            AttackData.UsedTime = Mathf.FloorToInt((float)(UberNet.UtcNow - AttackStartTime).TotalSeconds);
        }

        AttackTerminationInProgress = true;
        // Created only for the side effects of its constructor. The instance is not kept.
        new ReplayEventTerminate();


        if (IsChallengeAttack())
        {
            ActiveChallengeManager.instance.EvaluateEndOfAttack();
        }

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
        {
            // An unfinished defense mission is cancelled, and every building receives one
            // ReceiveAttack broadcast.
            NPCDefensePlayer defenderPlayer = GameObject.Find("NPCDefenseData").GetComponent<NPCDefensePlayer>();
            if (!defenderPlayer.bFinished)
            {
                defenderPlayer.CancelDefenseMission();
                GameObject.Find("BuildingContainer").BroadcastMessage("ReceiveAttack", new AttackInfo(null, 250000));
            }
        }

        StopCoroutine("RecalculateLostResources");
        StopCoroutine("CheckForAttackEnd");
        

        ReplayManager.instance.StopRecording();
        StartCoroutine(FinishAttackCoroutine(finishNow, sessionFailure));
    }

    /// <summary>
    /// Used for session failures. It finishes at once and skips broadcasting completion data, but
    /// only while this component is enabled.
    /// </summary>
    private void AbortAttack()
    {
        if (this.enabled)
            FinishAttack(true, true);
    }

    private void ClearAttackData()
    {
        // re-open enemy spawners
        Spawners = GameObject.FindGameObjectsWithTag("EnemySpawnPoint");
        foreach (GameObject s in Spawners)
        {
            if (s != null)
                s.BroadcastMessage("EndAttack");
        }

        // We should already be stopped at this point
        StopCoroutine("CheckAttackUpdate");

        // hide attack stats
        GameObject goPlayer = GameObject.Find("Player");
        goPlayer.GetComponent<UIPanelReferences>().PanelAttack.GetComponent<PanelAttack>().HidePanel();

        // hide defender hud
        goPlayer.GetComponent<UIPanelReferences>().PanelDefender.GetComponent<PanelDefender>().HidePanel();
    }

    /// <summary>
    /// Ordered teardown: hide the panels, broadcast the results, flush any pending update, darken
    /// the battlefield, and wait for the summary panel to close, the attack to expire or finishNow.
    /// Then it plays the transition, uploads results by mode, sends analytics and destroys units
    /// and containers. Last, it broadcasts the return message and disables itself through
    /// EnablePlayer(false).
    /// </summary>
    private IEnumerator FinishAttackCoroutine(bool finishNow, bool sessionFailure = false)
    {
        GameObject PlayerObj = GameObject.Find("Player");

        ClearAttackData();

        // Any exception thrown while broadcasting results is logged so that the rest of the
        // teardown still runs.
        try
        {
            PlayerObj = GameObject.Find("Player");
            if (!sessionFailure)
            {
                PlayerObj.BroadcastMessage("ReceiveAttackCompletionData", AttackData);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }

        // Sends the final batched state at once instead of waiting for the 10 s interval.
        if (bNeedsToSendAttackUpdate)
        {
            UpdateAttackImpl();
            bNeedsToSendAttackUpdate = false;
        }

        GameObject Panel = PlayerObj.GetComponent<UIPanelReferences>().CombatSummary;

        // Fade buildings and units to black
        SetBattleEndMode(AttackData.AllCriticalBuildingsDestroyed);

        // The wait loop polls each frame. Without an expiry it waits only for the panel; otherwise
        // it also stops once ExpireTime has passed.
        if (bNoExpire)
        {
            while (Panel.activeSelf && !finishNow)
                yield return 0;
        }
        else
        {
            while (Panel.activeSelf && ExpireTime > UberNet.UtcNow && !finishNow)
                yield return 0;
        }

        PlayerObj.BroadcastMessage("EndAttack", SendMessageOptions.DontRequireReceiver);

        string quoteStr = AttackData.NPCBaseData == null ? string.Empty : (AttackData.AllCriticalBuildingsDestroyed ? AttackData.NPCBaseData.LocalizedVictory : AttackData.NPCBaseData.LocalizedDefeat);
        Coroutine cr = StartCoroutine(PlayerObj.GetComponent<PlayerManager>().ShowAttackTransitionUI(AttackData.BaseDisplayName, quoteStr, false, false));

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
        {
            PanelBattleIntro.SetFromReplayManager(true);
        }
        else if (AttackData.AllCriticalBuildingsDestroyed)
        {
            PanelBattleIntro.SetAttackerWins();
        }
        else
        {
            PanelBattleIntro.SetDefenderWins();
        }

        yield return cr;

        // Only live multiplayer attacks upload third-party results and medals. Solo and challenge
        // attacks are excluded by the flags.
        if (!bAttackNPC && !bAttackChallenge && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            PanelBattleIntro.SetTargetAvatarFromArmyManager();

            // A replay is attached only while ThirdPartyCount is below 6.
            bool bIncludeReplay = PlayerObj.GetComponent<PlayerManager>().ThirdPartyCount < 6;
            // Generated before the medal coroutines start, so the medal deltas written into it
            // come from MedalManager at this moment.
            string thirdPartySaveData = GenerateThirdPartySaveData(bIncludeReplay);
            if (AttackData.AllCriticalBuildingsDestroyed)
            {
                PanelBattleIntro.SetAttackerWins();
                StartCoroutine(MedalManager.AttackerWins());
            }
            else
            {
                PanelBattleIntro.SetDefenderWins();
                StartCoroutine(MedalManager.DefenderWins());
            }

            StartCoroutine(UberNet.FinalizeAttack(this, thirdPartySaveData));
        }
        else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
        {
            // save NPC defended building data, based on when NPC attack reservation was made, not when this attack ended
            string saveData = GenerateLiveDefenseSaveData();
            yield return StartCoroutine(UberNet.UpdateCurrentPlayerData("{ \"Data\": " + saveData + " }", null));
            yield return new WaitForSeconds(0.2f);
        }

        // kill deployed units
        foreach (GameObject u in ActiveDeployedUnits)
        {
            if (u != null)
            {
                // Deactivated first so the unit vanishes this frame, because Destroy takes effect
                // only at the end of the frame.
                u.SetActive(false);
                Destroy(u);
            }
        }
        // Dropped here. InitAttackCommon creates a fresh list for the next attack.
        ActiveDeployedUnits = null;

        // cleanup containers
        GameObject DeployContainer = GameObject.Find("DeployableContainer");
        if (DeployContainer != null)
        {
            // destroy immediately
            DeployContainer.SetActive(false);
            Destroy(DeployContainer);
        }

        PlayerObj.GetComponent<UIPanelReferences>().QuickButtons.SetActive(true);

        // Total number of card uses. For example, {A: 2, B: 1} gives 3.
        int countUsedCards = 0;
        foreach (var usedCard in AttackData.UsedCards)
        {
            countUsedCards += usedCard.Value;
        }

        // Sends one outcome event per mode: skipped when no card was used, otherwise won or lost.
        // It adds a LevelCompletion key such as LevelCompletion.NPC.<BaseName>.WIN.3.95, built
        // from the card count and the used seconds.
        if (bAttackNPC)
        {
            UberNet.PutEventExternal("EndNPCAttack." + AttackData.NPCBaseData.BaseName, "Ended Mission " + AttackData.NPCBaseData.LocalizedName);

            if (AttackData.UsedCards.Count == 0)
            {
                UberNet.PutEventExternal("SkipNPCAttack." + AttackData.NPCBaseData.BaseName, "Skipped Mission " + AttackData.NPCBaseData.LocalizedName);
            }
            else if (AttackData.AllCriticalBuildingsDestroyed)
            {
                UberNet.PutEventExternal("WinNPCAttack." + AttackData.NPCBaseData.BaseName, "Won Mission " + AttackData.NPCBaseData.LocalizedName);
            }
            else
            {
                UberNet.PutEventExternal("LoseNPCAttack." + AttackData.NPCBaseData.BaseName, "Lost Mission " + AttackData.NPCBaseData.LocalizedName);
            }

            UberNet.PutEventExternal("LevelCompletion.NPC." + AttackData.NPCBaseData.BaseName + (AttackData.AllCriticalBuildingsDestroyed ? ".WIN." : ".LOSE.") + countUsedCards + "." + AttackData.UsedTime, string.Empty);

        }
        else if (bAttackChallenge)
        {
            UberNet.PutEventExternal("EndChallengeAttack." + ChallengeManager.CurrentChallengeKey, string.Empty);

            UberNet.PutEventExternal("LevelCompletion.Challenge." + ChallengeManager.CurrentChallengeKey + (AttackData.AllCriticalBuildingsDestroyed ? ".WIN." : ".LOSE.") + countUsedCards + "." + AttackData.UsedTime + "." + ActiveChallengeManager.instance.CurrentAttemptRating() + "." + ActiveChallengeManager.instance.CurrentChallengeData.SaveData.rating, string.Empty);

        }
        else
        {
            // Substitutes "0" when no id is present, so the event keys stay well formed.
            string baseuberid = AttackData.BaseUberId ?? "0";
            UberNet.PutEventExternal("EndMPAttack." + baseuberid, "Ended MP Attack " + AttackData.BaseDisplayName);

            if (AttackData.UsedCards.Count == 0)
            {
                UberNet.PutEventExternal("SkipMPAttack." + baseuberid, "Ended MP Attack " + AttackData.BaseDisplayName);
            }
            else if (AttackData.AllCriticalBuildingsDestroyed)
            {
                UberNet.PutEventExternal("WinMPAttack." + baseuberid, "Ended MP Attack " + AttackData.BaseDisplayName);
            }
            else
            {
                UberNet.PutEventExternal("LoseMPAttack." + baseuberid, "Ended MP Attack " + AttackData.BaseDisplayName);
            }
        }

        // Cleanup
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
        {
            PlayerObj.BroadcastMessage("ReturnFromReplay");
        }
        else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            if(AttackData != null && AttackData.AllCriticalBuildingsDestroyed && !TutorialManager.instance.IsOnRails() && !bAttackNPC && !bAttackChallenge)
            {
                PlayerObj.GetComponent<PlayerManager>().RequestRateApp();
            }
            PlayerObj.BroadcastMessage("ReturnFromAttack");
        }
        else //PlayerManager.EGameMode.DEFENDING
        {
            PlayerObj.BroadcastMessage("ReturnFromDefense");
        }
        // Removes the super unit template holder created in InitAttackCommon.
        GameObject superUnitCardContainer = GameObject.Find("SuperUnitTemplates");
        if (superUnitCardContainer != null)
        {
            superUnitCardContainer.SetActive(false);
            NGUITools.Destroy(superUnitCardContainer);
            superUnitCardContainer = GameObject.Find("SuperUnitTemplates");
        }
        // Disables this component and clears the NPC and challenge flags through EnablePlayer.
        BroadcastMessage("EnablePlayer", false);
    }
    #endregion

    #region Server Communication: construct 3rd-party-attack for target region with skeleton of client-server defense object

    /// <summary>
    /// Turns each damaged building into a Damage task with weight 0.1 and attaches the earned
    /// defense tickets. It returns null when no building reported damage. Keys round-trip through
    /// int.Parse because SetBuildingDamage built them from ints.
    /// </summary>
    private string GenerateLiveDefenseSaveData()
    {
        NPCDefenseData.SaveData saveData = new NPCDefenseData.SaveData(UberNet.UtcNow.Ticks.ToString());
        saveData.tasks = new List<Task>();

        // convert attack on defended buildings into damage tasks
        foreach (string unitId in CumulativeBuildingDamage.Keys)
        {
            float unitDamage = (float)CumulativeBuildingDamage[unitId];

            Task t = Task.Create3rdPartySaveTask(0.1f, int.Parse(unitId), "Damage", unitDamage.ToString());
            saveData.tasks.Add(t);
        }

        saveData.ticketsEarned = GameObject.Find("NPCDefenseData").GetComponent<NPCDefensePlayer>().EarnedDefenseTickets;

        if (saveData.tasks.Count == 0)
        {
            return null;
        }

        // serialize the save data
        JSONSerializeOut serializer = new JSONSerializeOut();
        serializer.BeginSerializeOut();
        serializer.SerializeObject("ActiveDefense", saveData, true);
        string retval;
        serializer.EndSerializeOut(out retval);

        return retval;
    }

    /// <summary>
    /// Builds the record the defender receives. It starts from PlayerManager's third-party tasks
    /// for this player, adds one Damage task per building with weight 1, and attaches defense data
    /// with avatars and clans, experience, medals and optionally the replay. It returns null when
    /// no tasks exist and no cards were used, or when no tasks exist and ThirdPartyCount exceeds
    /// 15.
    /// </summary>
    private string GenerateThirdPartySaveData(bool bIncludeReplay = false)
    {
        GameObject goPlayer = GameObject.Find("Player");

        // all live buildings must be marked as full health, because the defender's clan got the tickets for them
        PlayerManager.ThirdPartySaveData saveData = new PlayerManager.ThirdPartySaveData(UberNet.UtcNow.Ticks.ToString());
        saveData.tasks = new List<Task>();
        saveData.tasks.AddRange(goPlayer.GetComponent<PlayerManager>().GetThirdPartyTasks(UberNet.GetUberId()));

        // store ladder medals to be used when the other user evaluates this data
        int ladderMedalDelta = goPlayer.GetComponent<PlayerManager>().GetThirdPartyMedalDelta(UberNet.GetUberId());

        // convert attack on defended buildings into damage tasks
        foreach (string unitId in CumulativeBuildingDamage.Keys)
        {
            float unitDamage = (float)CumulativeBuildingDamage[unitId];

            Task t = Task.Create3rdPartySaveTask(1f, int.Parse(unitId), "Damage", unitDamage.ToString());
            saveData.tasks.Add(t);
        }

        if (saveData.tasks.Count == 0 && AttackData.UsedCards.Count == 0)
        {
            return null;
        }

        // If there are no active units then don't let the player affect the defense.
        // Once the defense has not expired then we will write the new information to Datastore which will restart all shields
        // for that defense.
        //
        if (saveData.tasks.Count == 0 &&
            goPlayer.GetComponent<PlayerManager>().ThirdPartyCount > 15)
        {
            return null;
        }

        saveData.defenseData = AttackData.DefenseData;

        // set avatar data for attacker + defender to use later
        AvatarManager pam = goPlayer.GetComponent<AvatarManager>();
        ClanManager pcm = goPlayer.GetComponent<ClanManager>();
        saveData.defenseData.AvatarImgAttacker = pam.CurrentAvatarImage;
        saveData.defenseData.AvatarQuoteAttacker = pam.CurrentAvatarQuote;
        saveData.defenseData.ClanNameAttacker = pcm.HasMyClan ? pcm.MyClan.name : string.Empty;
        ArmyManager am = goPlayer.GetComponent<ArmyManager>();
        saveData.defenseData.AvatarImgDefender = am.ArmyAvatar;
        saveData.defenseData.AvatarQuoteDefender = am.ArmyAvatarQuote;
        saveData.defenseData.ClanNameDefender = AttackData.BaseClanName;

        saveData.Experience = AttackData.Experience;

        // A loss adds DefeatMedalDelta and a win adds VictoryMedalDelta, each combined with the
        // ladder delta read above.
        if (!AttackData.AllCriticalBuildingsDestroyed)
        {
            // this is so that the defender will know if to increment his Defeats the next time he logs in
            saveData.DefenderWins = true;
            saveData.MedalDelta = MedalManager.DefeatMedalDelta + ladderMedalDelta;
        }
        else
        {
            saveData.MedalDelta = MedalManager.VictoryMedalDelta + ladderMedalDelta;
        }

        // The replay gets an end event with the outcome and the wood gained, plus the super units
        // and the defense timestamp, before it is attached to the defense data.
        if (bIncludeReplay && ReplayManager.instance.CurrentReplay != null)
        {
            bool destroyedAllCriticalBuildings = AttackData.AllCriticalBuildingsDestroyed;
            int resourcesGained = goPlayer.GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD).AttackResourcesGained;
            new ReplayEventEnd(destroyedAllCriticalBuildings, resourcesGained);
            ReplayManager.instance.CurrentReplay.SetSuperUnits(AttackData.SuperUnits);
            ReplayManager.instance.CurrentReplay.timestamp = saveData.defenseData.Timestamp;
            AttackData.DefenseData.replay = ReplayManager.instance.CurrentReplay;
        }

        // serialize the save data
        JSONSerializeOut serializer = new JSONSerializeOut();
        serializer.BeginSerializeOut();
        saveData.Serialize(serializer);
        string retval;
        serializer.EndSerializeOut(out retval);

        return retval;
    }
    #endregion

    /// <summary>
    /// Reached through BroadcastMessage from InitAttackCommon and FinishAttackCoroutine. It always
    /// clears both attack-type flags.
    /// </summary>
    private void EnablePlayer(bool bEnable)
    {
        bAttackNPC = false;
        bAttackChallenge = false;
        enabled = bEnable;
    }

    #region Resource Count Tracking

    /// <summary>
    /// Always reflects an unsaved total that can never be greater than the maximum total
    /// </summary>
    public void SetLostResources(MonoBehaviour src, GameCurrencyComponent.CurrencyTypes type, int lost)
    {
        // PerComponentResourceLost is null until InitAttackCommon runs, so early calls are
        // dropped.
        if (PerComponentResourceLost == null)
        {
            return; //we are quitting the app
        }

        // Unknown sources are ignored. Only a positive loss schedules a server upload, but every
        // change marks the counter dirty.
        if (PerComponentResourceLost.ContainsKey(src))
        {
            PerComponentResourceLost[src].Amount = lost;
            ResourceCounterNeedsUpdate = true;

            if (lost > 0)
            {
                SendAttackUpdate();
            }
        }
    }

    /// <summary>
    /// Registers or replaces a source with a lost amount of 0. Calls made before InitAttackCommon
    /// create the dictionary will throw.
    /// </summary>
    public void SetMaxLostResources(MonoBehaviour src, GameCurrencyComponent.CurrencyTypes type, int max)
    {
        PerComponentResourceLost[src] = new LostResourceData(type, 0, max);
        ResourceCounterNeedsUpdate = true;
    }

    /// <summary>
    /// Sums maxima and losses per currency into two slots, writing the maxima into
    /// AttackData.maxResourcesLost in place. Only the first slot is reported and compared with
    /// shields. For example, sources with max 500 and 300 and losses 200 and 100 give max 800 and a
    /// remaining amount of 500; with a multiplier of 1.0 that is progress 0.625.
    /// </summary>
    public void RecalculateLostResourcesImpl()
    {
        float[] totalmax = this.AttackData.maxResourcesLost;
        PlayerManager pManager = GameObject.Find("Player").GetComponent<PlayerManager>();
        float[] totalLost = new float[2];
        for (int i = 0; i < 2; i++) totalmax[i] = 0;
        //recalculate if any were removed or started with 0 health
        foreach (LostResourceData resource in PerComponentResourceLost.Values)
        {
            totalmax[(int)resource.CurrencyType] += resource.Max;

            totalLost[(int)resource.CurrencyType] += resource.Amount;
        }

        for (int i = 0; i < 1; i++) // curently only checking the wood amount for shields
        {
            // The remaining amount is cast to int before it is scaled. It is the wood still held,
            // not the wood taken.
            double lootedAmt = this.AttackData.resourcePercents[i] * (int)(totalmax[i] - totalLost[i]);
            if (OnCombatEconomyChange != null)
            {
                OnCombatEconomyChange((GameCurrencyComponent.CurrencyTypes)i, (int)lootedAmt, (int)totalmax[i]);
            }

            if (!bAttackNPC && !bAttackChallenge)
            {
                // When totalmax is 0, 0/0 gives NaN, so every threshold comparison below fails and
                // no shield is granted.
                double attackprogress = lootedAmt / totalmax[i];
                // With thresholds 0.8, 0.5 and 0.2 and progress 0.625, entry 0 matches because
                // 0.625 ≤ 0.8 and 0.625 > 0.5, so shield 0 is granted and NextShield becomes 1.
                // Entries 1 and 2 fail the first test.
                for (int j = NextShield; j < ShieldValues.Length; j++)
                {
                    //the check order is very important because we don't want to accidentally skip shields
                    if (attackprogress <= ShieldValues[j].percentActivation)
                    {
                        if ((j >= ShieldValues.Length - 1) || (attackprogress > ShieldValues[j + 1].percentActivation))
                        {
                            NextShield = j + 1;
                            GrantShield(ShieldValues[j].hours);
                            // After the last threshold, targets with more than 25 third-party
                            // records also get a permanent shield.
                            if (NextShield == ShieldValues.Length && pManager.ThirdPartyCount > 25)
                            {
                                GrantPermanentShield();
                            }
                        }
                    }
                }
            }
        }
        ResourceCounterNeedsUpdate = false;

    }

    /// <summary>
    /// Allocates a fresh maxResourcesLost, then polls the dirty flag every 0.3 s until stopped by
    /// name in FinishAttack or NextAttack.
    /// </summary>
    private IEnumerator RecalculateLostResources()
    {
        float[] totalmax = this.AttackData.maxResourcesLost = new float[2];
        // defer it by one frame so that the components see the deactivated state
        yield return 0;

        while (true)
        {
            if (ResourceCounterNeedsUpdate)
            {
                RecalculateLostResourcesImpl();
            }

            yield return new WaitForSeconds(0.3f);
        }
    }

    #endregion

    /// <summary>
    /// After a 1 s delay, asks the building container each second to add to an empty list. If the
    /// list comes back empty, the attack counts as won and FinishAttack runs. That sets
    /// AttackTerminationInProgress and ends the loop after its next wait. In other modes the
    /// coroutine ends without looping.
    /// </summary>
    IEnumerator CheckForAttackEnd()
    {
        yield return new WaitForSeconds(1);
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
            do
            {
                List<GameObject> buildings = new List<GameObject>();
                GameObject.Find("BuildingContainer").BroadcastMessage("CheckBaseAlive", buildings);

                if (buildings.Count == 0)
                {
                    ActiveChallengeManager.ChallengeEventAbsolute(ChallengeRule.RuleValueTypes.AttackWon, string.Empty, 1);
                    AttackData.AllCriticalBuildingsDestroyed = true;

                    if (GameObject.Find("Player").GetComponent<PlayerManager>().ThirdPartyCount > 25)
                    {
                        GrantPermanentShield();
                    }
                    FinishAttack(false, false);
                }
                yield return new WaitForSeconds(1f);
            } while (!AttackTerminationInProgress);
    }

    /// <summary>
    /// Sets the wood multiplier from loot already taken from this NPC base. For example, a loot
    /// stat of 200 against wood maxima summing to 800 gives 1 − 0.25 = 0.75. The result is clamped
    /// to the range 0 to 1.
    /// </summary>
    private void UpdateNPCResources(NPCBaseManager.BaseData target)
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            StatManager statMan = GameObject.Find("Player").GetComponent<StatManager>();

            double loot = statMan.GetStatValue(target.BaseLootStatWood);
            double totalMax = 0;
            foreach (LostResourceData ld in PerComponentResourceLost.Values)
            {
                if (ld.CurrencyType == GameCurrencyComponent.CurrencyTypes.WOOD)
                {
                    totalMax += ld.Max;
                }
            }

            woodPercent = 1.0d - (loot / totalMax);
            if (woodPercent < 0d)
            {
                woodPercent = 0.0d;
            }

            if (woodPercent > 1.0)
            {
                woodPercent = 1.0d;
            }

            GameObject.Find("BuildingContainer").BroadcastMessage("SetLootedCards", target.LootedBuildings);
        }
    }

    public void SetNotifyLoot(GameObject notifObj)
    {
        goNotifyLoot = notifObj;
    }

    /// <summary>
    /// Live non-challenge attacks only. A later loot for the same building key replaces the earlier
    /// card list.
    /// </summary>
    private void AddLootedCard(KeyValuePair<int, List<CardInfo>> lootInfo)
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && !IsChallengeAttack())
        {
            AttackData.LootedBuilding[lootInfo.Key] = lootInfo.Value;

            if (goNotifyLoot != null)
            {
                goNotifyLoot.BroadcastMessage("NotifyCardLooted", lootInfo, SendMessageOptions.DontRequireReceiver);
            }

            SendAttackUpdate();
        }
    }

    /// <summary>
    /// Converts hours to seconds for the server, so 1.5 h becomes 5400. The printed expiry is only
    /// a local log line.
    /// </summary>
    private void GrantShield(double hours)
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            System.DateTime shieldExpire = UberNet.UtcNow.AddHours(hours);
            print("Granting shield, expires " + shieldExpire);
            UberNet.AddShieldToAttackTarget(this, (int)(hours * 3600), null);
        }
    }

    /// <summary>
    /// Passes -1 as the duration. It has the same multiplayer-only guard as the shield loop.
    /// </summary>
    private void GrantPermanentShield()
    {
        if (!bAttackNPC && !bAttackChallenge && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            UberNet.AddShieldToAttackTarget(this, -1, null);
        }
    }

    /// <summary>
    /// The first card used in a live multiplayer attack starts the medal swap. Each card's use
    /// count is incremented and an upload is scheduled.
    /// </summary>
    private void AddUsedCard(CardInfo ci)
    {
        if (!TutorialManager.instance.IsOnRails())
        {
            GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.ATTACK);
        }

        if (AttackData.UsedCards.Count == 0 && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && !IsNPCAttack())
        {
            StartCoroutine(MedalManager.BeginAttackMedalSwap());
        }

        if (AttackData.UsedCards.ContainsKey(ci))
        {
            AttackData.UsedCards[ci]++;
        }
        else
        {
            AttackData.UsedCards.Add(ci, 1);
        }

        SendAttackUpdate();
    }

    #region Cummulative Attack Updates
    /// <summary>
    /// Only live attacks upload. The polling coroutine is started while no upload has happened yet.
    /// After the first upload moves NextAttackUpdateTime forward, the already running coroutine
    /// picks up later changes.
    /// </summary>
    private void SendAttackUpdate()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            bNeedsToSendAttackUpdate = true;

            if (NextAttackUpdateTime == System.DateTime.MinValue)
            {
                StartCoroutine("CheckAttackUpdate");
            }
        }
    }

    /// <summary>
    /// Polls each frame. Once a change is pending and the interval has passed, it waits 1 s to
    /// batch further changes, checks again, then uploads. For example, a card used at t=12 after an
    /// upload at t=5 is sent at about t=16.
    /// </summary>
    IEnumerator CheckAttackUpdate()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
        {
            while (true)
            {
                if (bNeedsToSendAttackUpdate && UberNet.UtcNow > NextAttackUpdateTime)
                {
                    yield return new WaitForSeconds(1);

                    // Recheck update needed
                    // Some functions need to make this check to avoid calling UberNet.UtcNow from
                    // a background thread
                    if (bNeedsToSendAttackUpdate && UberNet.UtcNow > NextAttackUpdateTime)
                    {
                        bNeedsToSendAttackUpdate = false;
                        UpdateAttackImpl();
                    }
                }

                yield return 0;
            }
        }
    }

    /// <summary>
    /// Builds the incremental snapshot: card counts by name, fatigued super units with absolute end
    /// times, tickets and the medal delta. It uploads the snapshot to the player's own data and,
    /// for multiplayer, also sends the defender's third-party record.
    /// </summary>
    private void UpdateAttackImpl()
    {
        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
            return;

        // Create attack data
        IncrementalAttackData attackData = new IncrementalAttackData("AttackData");

        // Always push next update time forward
        NextAttackUpdateTime = UberNet.UtcNow + new System.TimeSpan(0, 0, (int)UpdateAttackInterval);

        // Add used cards
        foreach (KeyValuePair<CardInfo, int> usedCard in AttackData.UsedCards)
        {
            // Keyed by card name, so different CardInfo objects that share a name are merged into
            // one count.
            if (attackData.usedCards.Cards.ContainsKey(usedCard.Key.name))
            {
                attackData.usedCards.Cards[usedCard.Key.name] += usedCard.Value;
            }
            else
            {
                attackData.usedCards.Cards.Add(usedCard.Key.name, usedCard.Value);
            }
        }

        // Add used super units
        foreach (SuperUnit su in SuperUnits)
        {
            if (su.IsFatigued)
            {
                attackData.SuperUnitIds.Add(su.UnitId);
                attackData.SuperUnitTime.Add(UberNet.UtcNow.AddSeconds(su.FatigueTime).ToString());
            }
        }

        // update ticket count
        int newTicketCount = 0;
        foreach (LostResourceData resource in PerComponentResourceLost.Values)
        {
            if (resource.CurrencyType == GameCurrencyComponent.CurrencyTypes.WOOD)
            {
                newTicketCount += resource.Amount;
            }
        }
        // Tickets are the wood lost across sources times the multiplier, truncated. For example,
        // 300 lost × 0.75 gives 225. The value is also written into DefenseData.
        newTicketCount = (int)(AttackData.resourcePercents[(int)GameCurrencyComponent.CurrencyTypes.WOOD] * newTicketCount);
        attackData.tickets = newTicketCount;
        AttackData.DefenseData.Tickets = newTicketCount;

        // update medals (including those awarded to defender)
        if (AttackData.NPCBaseData != null)
        {
            attackData.NPCBaseName = AttackData.NPCBaseData.SerializedName;
            attackData.MedalDelta = 0;
        }
        else if (AttackData.UsedCards.Count > 0 || attackData.SuperUnitIds.Count > 0)
        {
            if (AttackData.AllCriticalBuildingsDestroyed)
            {
                attackData.MedalDelta = -MedalManager.VictoryMedalDelta;
            }
            else
            {
                attackData.MedalDelta = -MedalManager.DefeatMedalDelta;
            }
        }

        // Serialize the attack-specific values
        JSONSerializeOut serializer = new JSONSerializeOut();
        serializer.BeginSerializeOut();
        attackData.Serialize(serializer);
        string attackDataSerialized;
        serializer.EndSerializeOut(out attackDataSerialized);

        // upload attack-specific data to player data
        attackDataSerialized = "{ \"Data\": { \"AttackData\": " + attackDataSerialized + "} }";

        // we only bother updating the server when the target is a player, since npc attacks are automatically accepted
        string defenderAttackSerialized = null;
        if (AttackData.NPCBaseData == null)
        {
            // for multiplayer attacks, upload the defender's attack notification, so the attack updates happen live (polling)
            defenderAttackSerialized = GenerateThirdPartySaveData();
        }

        StartCoroutine(UberNet.UpdateCurrentPlayerData(attackDataSerialized, null));

        if (defenderAttackSerialized != null)
        {
            StartCoroutine(UberNet.UpdateAttackTargetData(defenderAttackSerialized));
        }
    }
    #endregion

    #region Public Data Accessors
    /// <summary>
    /// Returns null for an unknown id. UnitsById must already exist.
    /// </summary>
    public UnitInfo GetUnitFromId(int id)
    {
        UnitInfo info = null;
        UnitsById.TryGetValue(id, out info);
        return info;
    }
    public bool AttackCanExpire()
    {
        return !bNoExpire;
    }

    /// <summary>
    /// Reads global challenge state, not anything stored on this manager.
    /// </summary>
    public bool IsChallengeAttack()
    {
        return ActiveChallengeManager.instance.IsActive;
    }

    /// <summary>
    /// True for solo NPC bases and for challenges. IsNPCAttack gates medal computation and the
    /// medal swap.
    /// </summary>
    public bool IsNPCAttack()
    {
        return this.IsSinglePlayerAttack() || this.IsChallengeAttack();
    }

    public bool IsSinglePlayerAttack()
    {
        return this.AttackData != null && this.AttackData.NPCBaseData != null;
    }

    public string GetNPCBaseName()
    {
        return AttackData.NPCBaseData.BaseName;
    }

    #endregion

    #region Battle End Animation

    /// <summary>
    /// Passes the outcome to every building and to each deployed unit still alive.
    /// ActiveDeployedUnits must not yet be null.
    /// </summary>
    private void SetBattleEndMode(bool bAttackerWins)
    {
        GameObject.Find("BuildingContainer").BroadcastMessage("SetBattleEndMode", bAttackerWins, SendMessageOptions.DontRequireReceiver);
        foreach (GameObject g in ActiveDeployedUnits)
        {
            if (g != null)
            {
                g.BroadcastMessage("SetBattleEndMode", bAttackerWins, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    #endregion

    #region Kill XP Calculation

    /// <summary>
    /// Accumulated experience is copied into the third-party save data when the attack finishes.
    /// </summary>
    public void AwardKillXP(int val)
    {
        AttackData.Experience += val;
    }
    #endregion

    #region Public classes

    /// <summary>
    /// Serializable so that the thresholds can be edited as an inspector array. Order matters; see
    /// ShieldValues.
    /// </summary>
    [System.Serializable]
    public class ShieldValue
    {
        public double percentActivation;
        public double hours;
    }

    public class AttackArmyData
    {
        /// <summary>
        /// DefenseData starts out describing the local player, with its id, name and current time.
        /// BaseUberId therefore returns the local id until a caller assigns the target's
        /// DefenseData.
        /// </summary>
        public AttackArmyData()
        {
            SuperUnits = new List<SuperUnit>();
            DefenseData = new SavedDefenseData.DefenseData();
            DefenseData.LanritroId = UberNet.GetUberId();
            DefenseData.DisplayName = UberNet.DisplayName;
            DefenseData.Timestamp = UberNet.UtcNow;
            MasteryBonusCards = new List<CardInfo>();
        }

        public List<SuperUnit> SuperUnits;
        public NPCBaseManager.BaseData NPCBaseData;
        public string BaseDisplayName;
        public string BaseUberId;
        public string BaseClanName;

        public string AuthId = string.Empty;
        public bool AllCriticalBuildingsDestroyed;
        public int Experience;
        public int UsedTime;
        public SavedDefenseData.DefenseData DefenseData;
        public List<CardInfo> MasteryBonusCards;
        public NPCDefenseData.NPCDefenseMission DefenseMission;
        public LeaderboardDivisionManager.Division activeDivision;
        /// <summary>
        /// Holds a single slot, which woodPercent reads and writes.
        /// </summary>
        public double[] resourcePercents = new double[1];
        public Dictionary<int, List<CardInfo>> LootedBuilding = new Dictionary<int, List<CardInfo>>();
        public Dictionary<CardInfo, int> UsedCards = new Dictionary<CardInfo, int>();
        /// <summary>
        /// Replaced by a new array whenever RecalculateLostResources starts.
        /// </summary>
        public float[] maxResourcesLost = new float[2];
    }

    /// <summary>
    /// A mutable class, so SetLostResources can update Amount in place through the dictionary
    /// lookup.
    /// </summary>
    class LostResourceData
    {
        public LostResourceData(GameCurrencyComponent.CurrencyTypes type, int amt, int max)
        {
            CurrencyType = type;
            Amount = amt;
            Max = max;
        }
        public GameCurrencyComponent.CurrencyTypes CurrencyType;
        public int Amount;
        public int Max;
    }
    #endregion
}
