/*
 * Runs a building's upgrade cycle: it checks whether an upgrade may start, charges the cost,
 * creates a timed Task, hands it to a builder through the player object, and on completion raises
 * the level and tells sibling components. Most coordination goes through Unity messages, so every
 * component on this object and its children that handles SetBuildingLevel, SetUpgradeMode or
 * GetUpgradeInfos takes part. Upgrades start from TryUpgrade (paid), CardUpgrade or the pie-menu
 * button (free), or from ResolveTaskException once a blocking reason shown by TaskExceptionUI is
 * resolved. The level and the pending task are saved and restored through Serialize and
 * TaskLoaded, and a time bar, lock icon and local notification follow the task while it runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingUpgrade : MonoBehaviour , ISerializable, ITaskExceptionHandler, ITaskable
{
    /// <summary>
    /// One line of the upgrade info popup; components add these when they receive GetUpgradeInfos.
    /// </summary>
    public class BuildingUpgradeInfo
    {
        public UpgradeInfoTypes infoType;
        public string infoText;

        public BuildingUpgradeInfo(UpgradeInfoTypes type, string text)
        {
            infoType = type;
            infoText = text;
        }
    }

    /// <summary>
    /// The popup sorts entries by this enum's order, so HEALTH rows come first and LEVEL rows come
    /// last.
    /// </summary>
    public enum UpgradeInfoTypes
    {
        HEALTH,
        DAMAGE,
        TICKETS,
        TILES,
        CARDS,
        LEVEL,
        MAX
    }

    private BuildingData DataComponent;

    private int internalCurrentLevel;
    /// <summary>
    /// The setter clamps to the data component's level count, so with 5 levels, setting 7 stores 5.
    /// IsAtMaxLevel treats that top value as maxed.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            return internalCurrentLevel;
        }
        protected set
        {
            internalCurrentLevel = value;
            if ( DataComponent != null && internalCurrentLevel > DataComponent.GetNumLevels() )
            {
                internalCurrentLevel = DataComponent.GetNumLevels();
            }
        }
    }

    /// <summary>
    /// Experience for finishing an upgrade. TaskComplete reads it before raising the level, so
    /// finishing the upgrade from level 2 gives (2 + 1) * 200 = 600.
    /// </summary>
    private int UpgradeExperience
    {
        get
        {
            return ( CurrentLevel + 1 ) * 200;
        }
    }

    private UILabel labelTime;
    private UISlider progressBar;
    private GameObject barObject;
    public GameObject UIBarPrefab;
    public GameObject UIBarLocation;
    public float UIBarScaleMod = 1.0f;

    [HideInInspector]
    public Task UpgradeTask;

    /// <summary>
    /// A value above zero is applied once in LateUpdate as a 1-based level and then reset to -1.
    /// </summary>
    public int DebugUpgradeLevel = -1;

    private GameObject CurrentBuilder;
    private bool bUpgrading;

    GenericSelection SelectionManager;

    public GameStat.EStats UpgradeStat;

    /// <summary>
    /// Indexed by the current level and compared with ExperienceManager.Level, so it needs an entry
    /// for every level that can still be upgraded.
    /// </summary>
    [EnumArrayAttr( typeof( BuildingData.eBuildData ) )]
    public int[] RequiredPlayerLevels;

    public GameObject upgradeIconPrefab = null;
    public GameObject IconLocObj = null;
    private GameObject upgradeIconObject = null;

    public GameObject ButtonPrefab;

    /// <summary>
    /// Set only by OnUpgradeButton. While it is set, CanUpgrade always reports an UpgradeButtonInfo
    /// instead of allowing the upgrade.
    /// </summary>
    private bool upgradingViaButton;

    // Use this for initialization
    void Awake()
    {
        bUpgrading = false;

        // Expects an object named "Player" with a GenericSelection. Stats are later reported
        // through the StatManager on that object.
        SelectionManager = GameObject.Find( "Player" ).GetComponent<GenericSelection>();
        DataComponent = GetComponent<BuildingData>();
    }

    void Start()
    {
        // Hands this component to any child or sibling that handles InitUpgradeComponent.
        BroadcastMessage( "InitUpgradeComponent", this, SendMessageOptions.DontRequireReceiver );
    }

    void OnDestroy()
    {
        if ( barObject != null )
        {
            HideUpgradeTimeBar();
        }

        if ( upgradeIconObject != null )
        {
            upgradeIconObject.SetActive( false );
            Destroy( upgradeIconObject );
            upgradeIconObject = null;
        }
    }

    /// <summary>
    /// Called when the upgrade Task finishes. It grants experience for the old level, raises the
    /// level unless it is already maxed, fully repairs the building, and then broadcasts the new
    /// level and the end of upgrade mode. It releases the builder and clears the task before
    /// reporting the stat as level + 1 and cancelling the pending notification.
    /// </summary>
    public void TaskComplete( Task CompletedTask )
    {
        ExperienceManager.ExpEvent( UpgradeExperience, transform.position, true );

        if ( !IsAtMaxLevel() )
        {
            CurrentLevel++;
        }

        GetComponent<BuildingRepair>().InstantRepair();

        BroadcastMessage( "SetBuildingLevel", CurrentLevel, SendMessageOptions.DontRequireReceiver );
        BroadcastMessage( "SetUpgradeMode", false );

        if ( CurrentBuilder != null )
        {
            CurrentBuilder.BroadcastMessage( "FinishTask" );
            CurrentBuilder = null;
        }

        UpgradeTask = null;

        SelectionManager.GetComponent<StatManager>().StatEvent( UpgradeStat , CurrentLevel + 1 );
		NotificationManager.instance.CancelNotification( "BuildingUpgrade" );

        // The finish sound is skipped while the task manager reports IsInThePast.
        if ( !Task.taskMan.IsInThePast )
        {
            var cue = GetComponent<BuildingData>().FinishBuildCue;
            if ( cue != null )
            {
                cue.Play();
            }
        }
    }

    /// <summary>
    /// Raises the level with no task, cost, experience or repair. The setter still stops it at the
    /// level count.
    /// </summary>
    public void DoInstantUpgrade()
    {
        CurrentLevel++;
        BroadcastMessage( "SetBuildingLevel", CurrentLevel, SendMessageOptions.DontRequireReceiver );
        SelectionManager.GetComponent<StatManager>().StatEvent( UpgradeStat , CurrentLevel + 1 );
    }

    public string GetButtonCostString()
    {
        // Only the first cost entry is shown, because the loop returns on its first pass. With no
        // cost entries, or at max level, the result is empty.
        if ( CurrentLevel < DataComponent.GetNumLevels() )
        {
            foreach ( ModifyCurrencyParam param in DataComponent.NextBuildCost )
            {
                return param.DeltaAmount.ToString();
            }
        }

        return string.Empty;
    }

    public string GetButtonCostIcon()
    {
        if ( CurrentLevel < DataComponent.GetNumLevels() && DataComponent.NextBuildCost.Length > 0 )
        {
            return "woodicon";
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The bar is rebuilt on demand while upgrading and destroyed otherwise, so it follows
    /// bUpgrading every frame.
    /// </summary>
    private void LateUpdate()
    {
        if ( bUpgrading )
        {
            ShowUpgradeTimeBar();
        }
        else
        {
            HideUpgradeTimeBar();
        }

        if ( DebugUpgradeLevel > 0 )
        {
            // Converts the 1-based debug value, so 3 gives level 2. It is then capped at 9 here
            // and again by the property setter.
            CurrentLevel = DebugUpgradeLevel - 1;

            if ( CurrentLevel >= 10 )
            {
                CurrentLevel = 9;
            }

            BroadcastMessage( "SetBuildingLevel", CurrentLevel, SendMessageOptions.DontRequireReceiver );
            DebugUpgradeLevel = -1;
        }
    }

    /// <summary>
    /// SetUpgradeMode(true) must be sent first: it creates UpgradeTask, which the BuilderTask below
    /// carries to the player. When bFree is false, each cost entry is spent through a SpendCurrency
    /// message to the player.
    /// </summary>
    public void DoUpgrade( bool bFree = false )
    {
        BroadcastMessage( "SetUpgradeMode", true );

        GameObject player = GameObject.Find( "Player" );

        if ( !bFree )
        {
            for ( int i = 0; i < DataComponent.NextBuildCost.Length; i++ )
            {
                player.BroadcastMessage( "SpendCurrency", DataComponent.NextBuildCost[i] );
            }
        }

        player.BroadcastMessage( "AssignTask", new BuilderTask( BuilderTask.ETaskType.UPGRADE_BUILDING, gameObject, UpgradeTask ) );
    }

    /// <summary>
    /// Before a task exists, this reports the full build time, so the bar starts at 100%.
    /// </summary>
    public double GetTimeLeft()
    {
        if ( UpgradeTask != null )
        {
            return UpgradeTask.TimeLeft;
        }
        else
        {
            return DataComponent.NextBuildTime;
        }
    }

    /// <summary>
    /// When CreateBarObject declines to build outside normal game mode, barObject stays null, so
    /// creation is tried again each frame.
    /// </summary>
    void ShowUpgradeTimeBar()
    {
        if ( barObject == null )
        {
            CreateBarObject();
        }

        if ( labelTime != null )
        {
            labelTime.text = UITools.GetTimeLeftOneUnitString( (int)GetTimeLeft() );
        }

        if ( progressBar != null )
        {
            progressBar.sliderValue = GetTimeLeftPercent();
        }
    }

    /// <summary>
    /// The bar is parented to UIBarLocation if one is set, otherwise to this building, and placed
    /// at that parent's world position. Its prefab scale is multiplied by UIBarScaleMod.
    /// </summary>
    void CreateBarObject()
    {
        if ( PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL )
        {
            return;
        }

        barObject = Instantiate( UIBarPrefab ) as GameObject;

        labelTime = barObject.GetComponentInChildren<UILabel>();
        progressBar = barObject.GetComponentInChildren<UISlider>();

        Transform barTransform = barObject.transform;

        barTransform.parent = ( UIBarLocation != null ) ? UIBarLocation.transform : transform;
        barTransform.localPosition = ( ( Transform )barTransform.parent ).position;
        barTransform.position = ( ( Transform )barTransform.parent ).position;

        barTransform.localScale = barTransform.localScale * UIBarScaleMod;
    }

    void HideUpgradeTimeBar()
    {
        Destroy( barObject );
    }

    /// <summary>
    /// This is the fraction of time still remaining, not the fraction done: 30 seconds left of 120
    /// gives 0.25.
    /// </summary>
    float GetTimeLeftPercent()
    {
        return ( ( float )GetTimeLeft() / DataComponent.NextBuildTime );
    }

    public Task GetTask()
    {
        return UpgradeTask;
    }

    /// <summary>
    /// Received by message. The builder is kept so it can be told FinishTask or TargetMoved later.
    /// </summary>
    void BuilderAssigned( GameObject NewBuilder )
    {
        CurrentBuilder = NewBuilder;
    }

    public bool IsAtMaxLevel()
    {
        return CurrentLevel >= DataComponent.GetNumLevels();
    }

    /// <summary>
    /// Checks, in order: the level is below the maximum, no construction or upgrade is running, and
    /// the player meets every prerequisite for the next level. It does not check cost or player
    /// level.
    /// </summary>
    public bool CanAttemptUpgrade()
    {
        if ( IsAtMaxLevel() )
        {
            return false;
        }

        // check if we are in the middle of something
        if ( IsBeingWorkedOn() )
        {
            return false;
        }

        // check if every prereq is met
        GameObject player = GameObject.Find( "Player" );
        PlayerManager playerManager = player.GetComponent<PlayerManager>();

        foreach ( BuildingPrereq prereq in DataComponent.NextUpgradePrereqs )
        {
            if ( !playerManager.MeetsPrereq( prereq, gameObject ) )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Drops the reason for callers that only need a yes or no, such as the lock icon.
    /// </summary>
    public bool CanUpgrade()
    {
        TaskExceptionInfo reason;
        return CanUpgrade( out reason );
    }

    /// <summary>
    /// Returns false with a null reason when CanAttemptUpgrade fails. Because CanAttemptUpgrade
    /// runs first, CurrentLevel is below the level count when RequiredPlayerLevels is indexed.
    /// </summary>
    public bool CanUpgrade( out TaskExceptionInfo reason )
    {
        reason = null;

        // check if we're able to attempt to make the upgrade
        if ( !CanAttemptUpgrade() )
        {
            return false;
        }

        if ( upgradingViaButton )
        {
            // The button path always returns false. The reason it builds records whether the
            // player level is too low, and resolving it later starts a free upgrade through
            // ResolveTaskException.
            bool bLevelTooLow = RequiredPlayerLevels[ CurrentLevel ] > ExperienceManager.Level;
            CardInfo buttonCard = CardLibrary.StringToCardChecked( "CardUpgradeStructure1" );
            reason = new UpgradeButtonInfo( this, RequiredPlayerLevels[ CurrentLevel ], buttonCard, bLevelTooLow );
            return false;
        }

        // check if player level is high enough for this level ( RequiredPlayerLevels[ CurrentLevel ] )
        if ( RequiredPlayerLevels[ CurrentLevel ] > ExperienceManager.Level )
        {
            CardInfo card = CardLibrary.StringToCardChecked( "CardUpgradeStructure1" );
            reason = new LevelRequiredInfo( this, RequiredPlayerLevels[ CurrentLevel ], card, card );
            return false;
        }

        return true;
    }

    /// <summary>
    /// Expects a Construction component on the same object. An existing UpgradeTask counts as work
    /// even while suspended.
    /// </summary>
    public bool IsBeingWorkedOn()
    {
        Construction constructionComp = GetComponent<Construction>();
        if ( constructionComp.IsConstructing() )
        {
            return true;
        }

        if ( UpgradeTask != null )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles the SetUpgradeMode message this component broadcasts to itself and its children.
    /// Turning it on creates a fresh Task for NextBuildTime, autosaves, and schedules the
    /// notification. Turning it off only clears the flag, because TaskComplete clears the task.
    /// </summary>
    void SetUpgradeMode( bool bConstructing )
    {
        if ( bConstructing )
        {
            bUpgrading = true;
            UpgradeTask = new Task( DataComponent.NextBuildTime, this );

            GameObject.Find( "Player" ).GetComponent<PlayerManager>().AutoSave();

            var cue = GetComponent<BuildingData>().StartBuildCue;

            // This must run after the Task is created, because the notification's fire time comes
            // from UpgradeTask.CompletesAtWhatTime.
            SetLocalNotification();

            if ( cue != null )
            {
                cue.Play();
            }
        }
        else
        {
            bUpgrading = false;
        }
    }

    void SetLocalNotification()
    {
		// Cancelling the same id first leaves at most one pending upgrade notification, timed to
		// the latest upgrade.
		NotificationManager.instance.CancelNotification( "BuildingUpgrade" );

        NotificationManager.NotificationData notification = new NotificationManager.NotificationData();
        notification.title = Localization.instance.Get( "BuildingDoneWithUpgradeTitle" );
        // The building's localized name replaces %s in the localized body text.
        notification.body = Localization.instance.Get( "BuildingDoneWithUpgradeBody" ).Replace( "%s", gameObject.GetComponent<BuildingInfo>().LocalizedName );
        notification.fireDateUtc = UpgradeTask.CompletesAtWhatTime;
        notification.hasAction = true;
        notification.id = "BuildingUpgrade";

		NotificationManager.instance.ScheduleNotification( notification );
    }

    /// <summary>
    /// Disabling the component stops LateUpdate, so the time bar is neither shown nor hidden while
    /// the building is offline.
    /// </summary>
    void SetBuildingOnline( bool bIsOnline )
    {
        enabled = bIsOnline;

        SelectionManager.GetComponent<StatManager>().StatEvent( UpgradeStat , CurrentLevel + 1 );
    }

    /// <summary>
    /// Resumes an upgrade task that was suspended, once the building has been repaired.
    /// </summary>
    void RepairFinished( GameObject building )
    {
        if ( UpgradeTask != null && UpgradeTask.Suspended )
        {
            UpgradeTask.Suspended = false;
        }
	}

    #region Serialization
    public int SerializedReferenceId
    {
        get;
        set;
    }

    public string SerializedName
    {
        get { return "BuildingUpgrade"; }
    }

    public bool SerializedDataMissingIsError
    {
        get { return true; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }

    /// <summary>
    /// The task reference is handled before the level. Success is the AND of both steps, and each
    /// step runs even if the other fails.
    /// </summary>
    public bool Serialize( ISerializeContext ctx )
    {
        bool success = true;

        // loading and saving task
        success = Task.taskMan.SerializeTaskRef( this, ctx ) && success;

        // load CurrentLevel
        success = ctx.SerializeValue<int>( "CurrentLevel", ref internalCurrentLevel, true ) && success;
        // The field is written directly, which bypasses the property setter. A saved level at or
        // above the level count is therefore reduced to the count here.
        if ( IsAtMaxLevel() )
        {
            internalCurrentLevel = DataComponent.GetNumLevels();
        }

        return success;
    }

    /// <summary>
    /// Restores a running upgrade without sending SetUpgradeMode, so no new Task, autosave or
    /// notification is made. The builder is assigned again. If the building is already maxed, the
    /// loaded task is kept only long enough to be aborted 0.1 seconds later.
    /// </summary>
    public void TaskLoaded( Task task )
    {
        if ( !IsAtMaxLevel() )
        {
            UpgradeTask = task;

            // give the player the builder assigned to this task
            GameObject.Find( "Player" ).BroadcastMessage( "AssignTask", new BuilderTask( BuilderTask.ETaskType.UPGRADE_BUILDING, gameObject, UpgradeTask ) );
            bUpgrading = true;
        }
        else
        {
            UpgradeTask = task;

            Invoke( "AbortTask", 0.1f );
        }
    }

    // for dealing with tasks that have broken references
    void AbortTask()
    {
        if ( UpgradeTask != null )
        {
            UpgradeTask.AbortTask();
        }
    }

    void PostLoadBuilding( GameObject b )
    {
        BuildingInfo info = b.GetComponent<BuildingInfo>();
        enabled = info.bIsBuilt;
    }
    #endregion

    public void ReportPendingTasks( List<Task> tasks )
    {
        if ( UpgradeTask != null )
        {
            tasks.Add( UpgradeTask );
        }
    }

    /// <summary>
    /// The paid path: DoUpgrade spends the cost. A blocking reason is passed to TaskExceptionUI
    /// instead.
    /// </summary>
    void TryUpgrade()
    {
        if ( !CanAttemptUpgrade() )
        {
            return;
        }

        TaskExceptionInfo reason;
        if ( CanUpgrade( out reason ) )
        {
            DoUpgrade();
        }
        else
        {
            TaskExceptionUI.AddException( reason );
        }
    }

    /// <summary>
    /// The free path used by cards and the pie-menu button. When it succeeds outside the on-rails
    /// tutorial, it reopens the building's pie menu after 0.1 seconds.
    /// </summary>
    public bool CardUpgrade()
    {
        if ( !CanAttemptUpgrade() )
        {
            return false;
        }

        TaskExceptionInfo reason;
        if ( CanUpgrade( out reason ) )
        {
            DoUpgrade( true );

            if ( !TutorialManager.instance.IsOnRails() )
            {
                //do a short delay or things don't always update properly
                Invoke( "DelayedShowPieMenu", 0.1f );
            }
            return true;
        }
        else
        {
            // The button flag is cleared here, once its reason has been produced, so later upgrade
            // checks take the normal route.
            upgradingViaButton = false;
            TaskExceptionUI.AddException( reason );
            return false;
        }
    }

    void DelayedShowPieMenu()
    {
        if ( UICamera.selectedObject != gameObject ) //if the structure edit focus has changed
        {
            UICamera.selectedObject = gameObject;
        }

        //when building from card tally, bring up the piemenu for the building en lieu of tapping on it and getting focus
        BroadcastMessage( "ShowPieMenu" );
    }

    /// <summary>
    /// Runs only when the exception was resolved successfully. A missing builder retries the paid
    /// TryUpgrade. Currency, level and button reasons start a free DoUpgrade with no cost spent. A
    /// speed-up completes the running task and autosaves.
    /// </summary>
    public void ResolveTaskException( bool bSuccessful, TaskExceptionInfo taskException )
    {
        if ( !bSuccessful )
        {
            return;
        }

        if ( taskException is BuilderRequiredInfo )
        {
            TryUpgrade();
        }
        else if ( taskException is CurrencyRequiredInfo || taskException is LevelRequiredInfo || taskException is UpgradeButtonInfo )
        {
            DoUpgrade( true );
        }
        else if ( taskException is CurrencyToSpeedUpInfo )
        {
            // if the upgrade needs to be sent to the builder instantly, skip the wait
            if ( UpgradeTask != null )
            {
                UpgradeTask.CompleteTask();
                GameObject.Find( "Player" ).GetComponent<PlayerManager>().AutoSave();
            }
        }
    }

    /// <summary>
    /// When the building is put down after being moved, its assigned builder is told the target has
    /// moved.
    /// </summary>
    void SetPlacementMode( bool bPlacementMode )
    {
        if ( !bPlacementMode && CurrentBuilder != null )
        {
            CurrentBuilder.BroadcastMessage( "TargetMoved", gameObject );
        }
    }

    public bool IsUpgrading()
    {
        return bUpgrading;
    }

    /// <summary>
    /// Blocks recycling while the upgrade flag is set, by clearing the wrapper's value.
    /// </summary>
    void CheckRecyclePermission( UberNet.BoolWrapper allowRecycle )
    {
        if ( IsUpgrading() )
        {
            allowRecycle.val = false;
        }
    }

    /// <summary>
    /// Does nothing when no upgrade is running. Otherwise it adds a speed-up offer for the
    /// remaining time. Outside the on-rails tutorial it also sends a UI event without the clone
    /// suffix, so "Farm(Clone)" sends "UI.FinishNow.Open.Farm".
    /// </summary>
    void OnFinishNow()
    {
        if ( UpgradeTask != null )
        {
            if ( !TutorialManager.instance.IsOnRails() )
            {
                // UI event
                UberNet.PutEventExternal( "UI.FinishNow.Open." + name.Replace( "(Clone)", string.Empty ) );
            }

            TaskExceptionUI.AddException( new CurrencyToSpeedUpInfo( this, UpgradeTask.TimeLeft, "FinishBuild" ) );
        }
    }

    void ShowUpgradeIcons( bool bShow )
    {
        if ( bShow )
        {
            if ( upgradeIconObject == null )
            {
                // The icon is made once, under the object named PANEL_DYNAMIC, and follows
                // IconLocObj. If that panel is missing, no icon is made and UpdateLockSprite does
                // nothing.
                GameObject parentObj = GameObject.Find( "PANEL_DYNAMIC" );
                if ( parentObj != null )
                {
                    upgradeIconObject = NGUITools.AddChild( parentObj, upgradeIconPrefab, false );
                    upgradeIconObject.GetComponent<UIFollowTarget>().target = IconLocObj.transform;
                }
            }
            UpdateLockSprite();
        }
        else
        {
            if ( upgradeIconObject != null )
            {
                UISprite upgradeIcon = upgradeIconObject.GetComponentInChildren<UISprite>();
                if ( upgradeIcon != null )
                {
                    upgradeIcon.enabled = false;               // need to do this so we don't delay ShowUpgradeIcons(true) from showing the icon
                }
                upgradeIconObject.SetActive( false );
                // Stops any pending UpdateLockSprite retry, so it cannot reactivate the icon after
                // it has been hidden.
                CancelInvoke( "UpdateLockSprite" );
            }
        }
    }
    
    void UpdateLockSprite()
    {
        if ( upgradeIconObject != null )
        {
            upgradeIconObject.SetActive( true );
            UISprite upgradeIcon = upgradeIconObject.GetComponentInChildren<UISprite>();
            // there seems to be an issue where the upgrade card no longer helps this indicator?  so just call it again if it hasn't showed up yet
            if ( upgradeIcon == null )
            {
                // Retries every 0.1 seconds until the sprite child can be found.
                Invoke( "UpdateLockSprite", 0.1f );
            }
            else
            {
                upgradeIcon.enabled = true;                    // need this so we don't stop ShowUpgradeIcons(false) from hiding the icon
                // Shows the arrow only when the full CanUpgrade check passes, so the lock also
                // appears while the button flag is set.
                upgradeIcon.spriteName = ( CanUpgrade() ) ? "PathExpandArrow" : "LockIcon";
            }
        }
    }

    /// <summary>
    /// Collects rows from every component that handles GetUpgradeInfos, this one included. It sorts
    /// them by UpgradeInfoTypes order and opens the panel only when at least one row was added.
    /// </summary>
    public void ShowUpgradeInfoPopup()
    {
        List<BuildingUpgradeInfo> upgradeInfos = new List<BuildingUpgradeInfo>();
        BroadcastMessage( "GetUpgradeInfos", upgradeInfos, SendMessageOptions.DontRequireReceiver );

        upgradeInfos.Sort(
            delegate( BuildingUpgradeInfo x, BuildingUpgradeInfo y )
            {
                return x.infoType.CompareTo( y.infoType );
            }
        );

        if ( upgradeInfos.Count > 0 )
        {
            GameObject playerObj = GameObject.Find( "Player" );
            UIPanelReferences uirefs = playerObj.GetComponent<UIPanelReferences>();
            uirefs.UpgradeInfoPanel.Show( transform, upgradeInfos );
        }
    }

    void GetUpgradeInfos( List<BuildingUpgradeInfo> infos )
    {
        // Adds a LEVEL row only while the player is below the required level. The text puts the
        // required value plus one in place of %d.
        if ( RequiredPlayerLevels[ CurrentLevel ] > ExperienceManager.Level )
        {
            infos.Add( new BuildingUpgradeInfo( UpgradeInfoTypes.LEVEL, Localization.instance.Get( "UpgradeInfoLevel" ).Replace( "%d", ( RequiredPlayerLevels[ CurrentLevel ] + 1 ).ToString() ) ) );
        }
    }

    public void HideUpgradeInfoPopup()
    {
        GameObject playerObj = GameObject.Find( "Player" );
        if ( playerObj != null )
        {
            UIPanelReferences uirefs = playerObj.GetComponent<UIPanelReferences>();
            if ( uirefs != null && uirefs.UpgradeInfoPanel != null )
            {
                uirefs.UpgradeInfoPanel.Hide();
            }
        }
    }
    
    /// <summary>
    /// Offers the upgrade button only in normal game mode. It is never offered during the on-rails
    /// tutorial, while an upgrade is running, at max level, during placement, before the building
    /// is built, or while ConstructionToggle is in edit mode.
    /// </summary>
    void CallForButtons( BuildingPieMenu bpm )
    {
        BuildingInfo info = gameObject.GetComponent<BuildingInfo>();

        // don't build the pie menu if any of these conditions are true.  Not that in the case of ConstructionToggle.IsEditMode(), we want to play the
        // request refund notification in ButtonRackBase instead of doing the stuff above
        if ( TutorialManager.instance.IsOnRails()
            || UpgradeTask != null
            || IsAtMaxLevel()
            || info.GetPlacementMode()
            || !info.bIsBuilt )
        {
            return;
        }
        GameObject constructionToggle = GameObject.Find( "ConstructionToggle" );
        if ( constructionToggle != null )
        {
            ConstructionToggle ct = constructionToggle.GetComponent<ConstructionToggle>();
            if ( ct.IsEditMode() )
            {
                return;
            }
        }

        if ( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL )
        {
            bpm.RecievePieMenuButtons( ButtonPrefab );
        }
    }

    /// <summary>
    /// Setting the flag before CardUpgrade makes CanUpgrade produce an UpgradeButtonInfo, so this
    /// path always goes through the exception UI.
    /// </summary>
    void OnUpgradeButton()
    {
        upgradingViaButton = true;
        CardUpgrade();
    }
}
