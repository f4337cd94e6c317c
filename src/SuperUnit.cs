/*
 * Models one persistent super unit: its experience and the level derived from it, three ability
 * instances, and a fatigue Task that blocks reuse after deployment. The unit is built from an
 * origin card, whose name is kept so the prefab can be found again through CardLibrary after
 * loading. InitAttack puts one spawn card into the attack inventory, OnDeploy marks the unit as
 * used, and fatigue ends through the ITaskable callbacks. Serialize moves the name, origin, task
 * reference, experience and id, then rebuilds the ability slots and sets their levels to match the
 * unit level.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SuperUnit : ISerializable, ITaskable
{
	//lets the CardGrantSuperUnits save off the name of their original
	//prefabs to populate later in case they aren't spawned yet
	private string CardOriginString;
	
	public int UnitId;
    public static bool DisableTaskSerialization = false;
	protected CardInfo internalCardPrefabSpawn;
	protected CardInfo internalCardPrefabOrigin;

    double internalExperience = 0.0;
    /// <summary>
    /// Ascending experience thresholds; CurrentLevel counts how many have been reached, giving 0 to
    /// 9. Example: 600 XP passes 25, 100 and 500, so the level is 3.
    /// </summary>
    public static double[] ExpToLevel = new double[] { 25.0, 100.0, 500.0, 1000.0, 7500.0, 20000.0, 50000.0, 100000.0, 200000.0 };

    /// <summary>
    /// Fatigue length in seconds for each level, indexed by CurrentLevel. The ten entries cover
    /// levels 0 to 9, from 5 minutes up to 60 minutes.
    /// </summary>
    public int[] FatigueTimeLevels = new int[] { 5 * 60, 11 * 60, 17 * 60, 23 * 60, 29 * 60, 35 * 60, 41 * 60, 47 * 60, 53 * 60, 60 * 60 };

    public int AttackWakeCost { get; protected set; }
    /// <summary>
    /// Resolved lazily from the origin card's CardGrantSuperUnit on first access, then cached in
    /// internalCardPrefabSpawn.
    /// </summary>
    public CardInfo CardPrefabSpawn
    {
		get {
			
			if( internalCardPrefabSpawn == null )
			{
				internalCardPrefabSpawn = CardPrefabOrigin.GetComponent<CardGrantSuperUnit>( ).SuperUnitCardPrefabSpawn;
			}
			
			return internalCardPrefabSpawn;
		}
    }

	/// <summary>
	/// Resolved from the saved card name on first access. This lets units read from saved data,
	/// which only carry the name, find their prefab later.
	/// </summary>
	public CardInfo CardPrefabOrigin
	{
		get {
			
			if( internalCardPrefabOrigin == null )
			{
				internalCardPrefabOrigin = CardLibrary.StringToCardChecked( CardOriginString );
			}
			
			return internalCardPrefabOrigin;	
		}
	}		

	protected Task FatigueTask;
    [HideInInspector]
    public int FatigueTime
    {
        get { return FatigueTimeLevels[ CurrentLevel ]; }
    }

    public double TotalExperience 
    { 
        get { return internalExperience; }
        protected set { internalExperience = value; } 
    }

    /// <summary>
    /// Side effects only run when the derived level changes. Example: going from 90 to 110 XP
    /// crosses the 100 threshold, so the level moves from 1 to 2, the shortcut panel is refreshed
    /// and every ability is set to level 2.
    /// </summary>
    public void GiveExperience( double amount )
    {
        int oldLevel = CurrentLevel;
        
        TotalExperience += amount;
        if( CurrentLevel != oldLevel )
        {
            GameObject.Find( "Player" ).GetComponent<UIPanelReferences>( ).PanelSuperUnitIconsUI.GetComponent<PanelSuperUnitShortcuts>( ).SuperUnitChanged( this );

            foreach( SuperUnitAbilityInstance inst in Abilities )
            {
                inst.SetLevel( CurrentLevel );
            }
        }
    }

    public int CurrentLevel
    {
        // FindLastIndex returns -1 when no threshold is reached, which gives level 0. Because the
        // array is ascending, the last matching index plus one equals the number of thresholds
        // passed.
        get { return Array.FindLastIndex( ExpToLevel, ( double e ) => { return e <= TotalExperience; } ) + 1; }
    }

    public Task GetFatigueTask( )
    {
        return FatigueTask;
    }

    /// <summary>
    /// A unit counts as fatigued while a fatigue task is pending, after it was deployed in the
    /// current attack, or while a wake cost is still owed.
    /// </summary>
    public bool IsFatigued
    {
        get {
			return FatigueTask != null || bWasDeployed || AttackWakeCost > 0;
        }
    }

	/// <summary>
	/// Adds one spawn card as an inactive child of parent, passes this unit to it through
	/// SetSuperUnitRef, and gives it to the inventory. It also clears the deployed flag for the new
	/// attack and prices waking the unit from the fatigue time left.
	/// </summary>
	public void InitAttack( GameObject parent, CardInventory inv )
	{
        bWasDeployed = false;
		GameObject go = NGUITools.AddChild( parent, CardPrefabSpawn.gameObject, false );
		go.SendMessage( "SetSuperUnitRef", this );
		go.name = CardPrefabSpawn.name;
		inv.GiveCard( go.GetComponent<CardInfo>( ), 1 );

		//card is disabled by default, un-disable it if we're holding it
		go.SetActive( false );

        if( FatigueTask != null )
        {
            // The wake cost is derived from the fatigue task's remaining seconds using the generic
            // speed-up pricing.
            AttackWakeCost = CurrencyToSpeedUpInfo.GenericSpeedUpCapsCost( FatigueTask.TimeLeft );
        }
        else
        {
            AttackWakeCost = 0;
        }
	}

    public void OnDeploy( GameObject obj )	
	{
        bWasDeployed = true;
        DeployedObject = obj;
        GameObject.Find( "Player" ).GetComponent<UIPanelReferences>( ).PanelSuperUnitIconsUI.GetComponent<PanelSuperUnitShortcuts>( ).SuperUnitChanged( this );
	}

    /// <summary>
    /// Can only lengthen fatigue. Expiry times already past are ignored, and so are times earlier
    /// than the current task's completion. Otherwise the task is shifted by (desired remaining -
    /// TimeLeft). Example: with FatigueTime 300 s and an expiry 120 s away, a new task is created
    /// and then adjusted by -180.
    /// </summary>
    public void SetFatigueTask( DateTime expires )
    {
        //if we already expired, don't worry about trying to build the task
        if( expires < UberNet.UtcNow )
        {
            return;
        }

        if( FatigueTask != null && FatigueTask.CompletesAtWhatTime > expires )
        {
            return;
        }

        TimeSpan remaining = expires - UberNet.UtcNow;

        if( FatigueTask != null )
        {
            FatigueTask.AdjustTime( remaining.TotalSeconds - FatigueTask.TimeLeft );
            // Reschedules the unfatigued notification for the extended completion time.
            SetLocalNotification( );
        }
        else 
        {
            FatigueTask = new Task((float)FatigueTime, this, "Fatigue", string.Empty);
            FatigueTask.AdjustTime( remaining.TotalSeconds - FatigueTask.TimeLeft );
        }
    }

    /// <summary>
    /// Cancels by id before scheduling, so only one "UnfatiguedSuperToy" notification is pending.
    /// The %s in the localized body is replaced with the spawn card's name.
    /// </summary>
    private void SetLocalNotification( )
    {
        NotificationManager.instance.CancelNotification( "UnfatiguedSuperToy" );
        NotificationManager.NotificationData data = new NotificationManager.NotificationData();
        data.title = Localization.instance.Get( "SuperToyUnfatiguedTitle" );
        data.body = Localization.instance.Get( "SuperToyUnfatiguedBody" ).Replace( "%s", CardPrefabSpawn.CardName );
        data.fireDateUtc = FatigueTask.CompletesAtWhatTime;
        data.hasAction = true;
        data.id = "UnfatiguedSuperToy";
		NotificationManager.instance.ScheduleNotification( data );
    }

    /// <summary>
    /// Wakes the unit during combat: clears the owed cost and completes the pending fatigue task
    /// early.
    /// </summary>
    public void CombatWake( )
    {
        AttackWakeCost = 0;
        if( FatigueTask != null )
        {
            FatigueTask.CompleteTask( );
        }
    }

	/// <summary>
	/// When this unit's fatigue task completes, all fatigue state is cleared. For any other task,
	/// the deployed flag is cleared only if the fatigue task has already run out.
	/// </summary>
	public void TaskComplete( Task task )
	{
		if( task == FatigueTask )
		{
			FatigueTask = null;
            bWasDeployed = false;
            AttackWakeCost = 0;
		}
        else if( FatigueTask != null )
        {
            if( FatigueTask.TimeLeft <= 0.0 )
            {
                bWasDeployed = false;
            }
        }
	}
	
	public void TaskLoaded( Task task )
	{
		// Matches the "Fatigue" label that is given to every fatigue Task created in this class.
		if( task.TaskLabel == "Fatigue" )
		{
			FatigueTask = task;
		}
	}
	
	public void ReportPendingTasks( List<Task> taskList )
	{
		if( FatigueTask != null )
		{
			taskList.Add( FatigueTask );
		}
	}
	
    #region ISerializable implementation
	public int SerializedReferenceId
	{
        get; set;
    }

	/// <summary>
	/// One method handles both directions through ctx. The task reference is skipped in DEFENDING
	/// and REPLAY modes and whenever DisableTaskSerialization is set. After the values are moved,
	/// missing ability slots are created and every ability level is reset to the unit level. Any
	/// exception is caught and reported as failure.
	/// </summary>
	public bool Serialize( ISerializeContext ctx )
	{
		bool successfulSerialize = true;
        try
        {
            successfulSerialize = ctx.SerializeValue<string>( "UnitName", ref PlayerSpecifiedName, true );

            successfulSerialize = ctx.SerializeValue<string>( "CardOrigin", ref CardOriginString, true );
            if( PlayerManager.CurrentGameMode != PlayerManager.EGameMode.DEFENDING && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && !DisableTaskSerialization )
            {
                successfulSerialize = Task.taskMan.SerializeTaskRef( this, ctx ) && successfulSerialize;
            }

            successfulSerialize = ctx.SerializeValue<double>( "TotalExperience", ref internalExperience, true ) && successfulSerialize;
            successfulSerialize = ctx.SerializeValue<int>( "UnitId", ref UnitId, true ) && successfulSerialize;

            // Makes sure all NumAbilities slots exist after a read; slots that already exist keep
            // their spec.
            for( int i = 0; i < NumAbilities; ++i )
            {
                CreateAbilityObj( i );
            }

            foreach( SuperUnitAbilityInstance inst in Abilities )
            {
                inst.SetLevel( CurrentLevel );
            }
        }
        catch( Exception )
        {
            successfulSerialize = false;
            Debug.LogError( "Threw exception while serializizing Super unit.  This will probably cause a crash on iOS.  Invalid super unit." );
        }

        return successfulSerialize;
	}

    #endregion

	public SuperUnitAbilityInstance[] Abilities;

    public readonly int NumAbilities = 3;

	/// <summary>
	/// Used when reading from saved data: the slots start empty and are filled through
	/// CreateAbilityObj.
	/// </summary>
	public SuperUnit( )
	{
        Abilities = new SuperUnitAbilityInstance[ NumAbilities ];
    }

	/// <summary>
	/// Fills the slots in order from the spec container and takes the next unit id from the
	/// ArmyManager on "Player".
	/// </summary>
	public SuperUnit( CardInfo originPrefab )
	{
		internalCardPrefabOrigin = originPrefab;
		CardOriginString = originPrefab.name;
        Abilities = new SuperUnitAbilityInstance[ NumAbilities ];
        for( int i = 0; i < NumAbilities; ++i )
        {
            SuperUnitAbilityInstance inst = new SuperUnitAbilityInstance( );
            Abilities[ i ] = inst;
            inst.SpecObject = AvailableAbilityContainer;
            inst.Spec = AvailableAbilityContainer.GetSpec( i );
		}

        UnitId = GameObject.Find( "Player" ).GetComponent<ArmyManager>( ).GetNextSuperUnitId( );
	}
    /// <summary>
    /// Returns null for an index at or above NumAbilities. A missing slot is created with the spec
    /// at that index. SpecObject is always refreshed so the instance can resolve spec names while
    /// it is being read.
    /// </summary>
    public ISerializable CreateAbilityObj( int index )
    {
        if( index >= NumAbilities )
        {
            return null;
        }

        if( Abilities[ index ] == null )
        {
            SuperUnitAbilityInstance inst = new SuperUnitAbilityInstance();
            Abilities[ index ] = inst;

            inst.SpecObject = AvailableAbilityContainer;
            inst.Spec = AvailableAbilityContainer.GetSpec( index );
        }

        Abilities[ index ].SpecObject = AvailableAbilityContainer;

        return Abilities[ index ];
    }

    #region ISerializable implementation
    public bool SerializedDataMissingIsError
    {
        get { return true; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }

    public string SerializedName
    {
        get { return "SuperUnit"; }
    }
    #endregion

	public string PlayerSpecifiedName = "Freddy";
	public bool bWasDeployed;
	public GameObject DeployedObject;

    /// <summary>
    /// Copies the state from the serialized form into the target. 
    /// </summary>
    public void ApplyChanges( SuperUnit target )
    {
        if( target == null )
        {
            Debug.LogError( "Failed to find Super Unit for ApplyChanges! " + SerializedReferenceId );
            return;
        }

        // Only experience is copied. If this copy was deployed, the target gets a fresh fatigue
        // task of full FatigueTime length.
        target.TotalExperience = this.TotalExperience;
        if( bWasDeployed )
        {
            target.FatigueTask = new Task( (float)FatigueTime, target, "Fatigue", string.Empty );
        }
    }

    /// <summary>
    /// Walks from the origin card to CardGrantSuperUnit, then to the spawn card's
    /// CardSpawnSuperUnit, then to the spawn prefab's SuperUnitComponent. A missing link anywhere
    /// along that chain throws.
    /// </summary>
    public ISuperUnitAbilitySpecContainer AvailableAbilityContainer
    {
		get {
			CardGrantSuperUnit grant = CardPrefabOrigin.GetComponent<CardGrantSuperUnit>( );
			CardSpawnSuperUnit spawn = grant.SuperUnitCardPrefabSpawn.GetComponent<CardSpawnSuperUnit>( );                                                          
			SuperUnitComponent component = spawn.SpawnPrefab.GetComponent<SuperUnitComponent>( );
            return component;
		}
    }

    /// <summary>
    /// An ability point is available while the sum of ability levels is below the unit level.
    /// Example: at level 3 with abilities at 1, 1 and 0, the sum is 2, which is less than 3, so
    /// this returns true.
    /// </summary>
    public bool CanLevelAbility
    {
        get
        {
            int levelCount = 0;
            foreach( SuperUnitAbilityInstance abil in Abilities )
            {
                levelCount += abil.Level;
            }

            return levelCount < CurrentLevel;
        }
    }
}
