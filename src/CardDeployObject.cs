/*
 * Turns a card into a placed object. While the player aims, UpdatePlacementPos refreshes
 * vDeployLoc, either at the placement marker or snapped to the first build grid, and in attacking
 * mode Update shows whether an inhibitor blocks that spot. UseCard then spends the card,
 * instantiates DeployPrefab at vDeployLoc under a shared container and records a replay event.
 * ReplayUse spawns the prefab at a given point. It serves both replays and DefenseUse, which picks
 * a random standing tower as the spot according to the card's defense type.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardDeployObject : CardBaseUsage
{
    public GameObject		DeployPrefab				= null;
    public bool				UseBuildGrids				= false;
    public int				Width						= 1;
    public int				Height						= 1;

    Vector3 vDeployLoc;
    IList<BuildGrid> lBuildGrids = null;

    public enum DefenseUsageTargetType
    {
        NONE				= 0,
        SPAWNER				= 1,
        TOWER_ANY			= 2,
        LONGRANGE			= 3,
        ANTIAIR				= 4,
    }

    public DefenseUsageTargetType	DefaultDefenseType			= DefenseUsageTargetType.NONE;
    public float					DefenseEffectiveRadius		= 0.0f;

    void Awake()
    {
        // Sets the base-class flag bSuppressNormalValidPlacementUpdate; in attacking mode this
        // class's own Update sets the valid-placement display instead.
        bSuppressNormalValidPlacementUpdate = true;

        if( UseBuildGrids == true )
        {
            lBuildGrids = GameObject.Find("Player").GetComponent<BuildingConstructionUI>().GetBuildGridsForPrefab( DeployPrefab );
            // An empty list only logs a warning here, but SetDeploymentLoc reads lBuildGrids[0],
            // so at least one grid must exist once placement begins.
            if( lBuildGrids.Count == 0 )
            {
                Debug.LogWarning( this.gameObject + " is trying to use build grids, but is not listed in any build grid. Prefab: " + DeployPrefab );
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING )
        {
            bool IsPlaceable = !CheckForCardInhibitor( vDeployLoc );

            // Both branches pass the same validity and location; only the final argument, the
            // StickyValidUI flag, differs.
            if( StickyValidUI )
            {
                Info.PlacementUIObj.GetComponent<CardUIPartsReference>().SetValidPlacement( IsPlaceable, GetValidPlacementLoc( IsPlaceable ), true );
            }
            else
            {
                Info.PlacementUIObj.GetComponent<CardUIPartsReference>().SetValidPlacement( IsPlaceable, GetValidPlacementLoc( IsPlaceable ), false );
            }
        }
    }

    public override bool CanUseOn( GameObject obj, RaycastHit hit )
    {
        // Reports no object as a valid target, because this card acts on the location held in
        // vDeployLoc.
        return false;
    }

    protected override void UseCard( GameObject obj )
    {
        // The card is spent first. If that fails, or an inhibitor covers vDeployLoc, the card goes
        // back to the hand and nothing spawns.
        if( CardInventory.instance.TryPlayCard() == false )
        {
            ReturnCardToHand();
            return;
        }

        if( CheckForCardInhibitor( vDeployLoc ) == true )
        {
            ReturnCardToHand();
            return;
        }

		if( AreaTargeter != null )
		{
			// Confirms the area targeter's placement and reports this card to the attacking army
			// manager; clearing the reference stops a second confirmation.
			AreaTargeter.BroadcastMessage( "PlacementConfirmed" );
            GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().SpawnedModifier(this.gameObject);
			AreaTargeter = null;
		}

        if( DeployPrefab != null )
        {
            // All deployed objects share one scene container, which is created by name on first
            // use and found again by later calls.
            GameObject DeployableContainer = GameObject.Find( "DeployableContainer" );
            if( DeployableContainer == null )
            {
                DeployableContainer = new GameObject();
                DeployableContainer.name = "DeployableContainer";
            }
            GameObject NewObj = (GameObject)Instantiate( DeployPrefab, vDeployLoc, Quaternion.identity ) as GameObject;
            NewObj.transform.parent = DeployableContainer.transform;
            NewObj.transform.localScale = Vector3.one;
            
			if( this.PrefabInfo != null )
			{
				new ReplayEventCards( this.PrefabInfo.name, vDeployLoc );
                GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().CardStartAttack();
			}
        }

        CardInUse = true;

        CompleteCardUsage( obj );
        PlayGenericUsageSound();
    }

	public override void ReplayUse( Vector3 pos )
	{
        // Unlike UseCard, this does not parent the spawned object to the container and does not
        // record a replay event.
        GameObject NewObj = ( GameObject )Instantiate( DeployPrefab, pos, Quaternion.identity ) as GameObject;
        NewObj.transform.localScale = Vector3.one;
	}

    public override void UpdatePlacementPos()
    {
        base.UpdatePlacementPos();
        SetDeploymentLoc();
    }

    public void SetDeploymentLoc()
    {
        if( UseBuildGrids == false )
        {
            vDeployLoc = Info.PlacementUIObj.transform.position;
            return;
        }

        // Brings the marker's world position into the first grid's local space;
        // FindNearestValidPlacement then writes the nearest spot that fits a Width by Height
        // footprint into vDeployLoc.
        Vector3 PlacementLoc = lBuildGrids[0].transform.InverseTransformPoint( Info.PlacementUIObj.transform.position );

        lBuildGrids[0].FindNearestValidPlacement( PlacementLoc, Width, Height, out vDeployLoc, true );
    }

    public override Vector3 GetValidPlacementLoc( bool bValid )
    {
        // The bValid argument is not read. With build grids this returns the snapped vDeployLoc,
        // otherwise the current target's position, or Vector3.zero when there is no target.
        return ( UseBuildGrids ) ? vDeployLoc : ( CurrentTarget == null ) ? Vector3.zero : CurrentTarget.transform.position;
    }

    public void DefenseUse( DefenseUsageTargetType overrideType = DefenseUsageTargetType.NONE )
    {
        // An explicit override wins. NONE falls back to DefaultDefenseType, and if that is also
        // NONE the method returns with no effect.
        DefenseUsageTargetType target = overrideType;
        if( target == DefenseUsageTargetType.NONE )
        {
            target = DefaultDefenseType;
        }

        if( target == DefenseUsageTargetType.NONE )
        {
            return;
        }

        // Only LONGRANGE and TOWER_ANY act; SPAWNER and ANTIAIR reach the default branch and do
        // nothing.
        switch( target )
        {
            case DefenseUsageTargetType.NONE:
            {
                break;
            }
            case DefenseUsageTargetType.LONGRANGE:
            {
                List<GameObject> preferred = GetTowers( IsLongRangeTower );
                // With no standing long-range tower, the call retries as TOWER_ANY, which does not
                // recurse. Example: if only square towers stand, the effect lands on a random one
                // of them.
                if( preferred.Count == 0 )
                {
                    DefenseUse( DefenseUsageTargetType.TOWER_ANY );
                    return;
                }

                Vector3 EffectPos = GetBestPosition( preferred );
                ReplayUse( EffectPos );
                break;
            }
            case DefenseUsageTargetType.TOWER_ANY:
            {
                List<GameObject> preferred = GetTowers( IsTower );
                if( preferred.Count > 0 )
                {
                    Vector3 EffectPos = GetBestPosition( preferred );
                    ReplayUse( EffectPos );
                }
                break;
            }
            default:
            {
                break;
            }
        }
    }

    private delegate bool GameObjectFilter( GameObject obj );

    private List<GameObject> GetTowers( GameObjectFilter filter )
    {
        PlayerManager Player = GameObject.Find( "Player" ).GetComponent<PlayerManager>();

        // Returns a new list of the entries in the Player's PlayerManager.Buildings that pass the
        // filter, or an empty list when none do.
        return Player.Buildings.FindAll( ( GameObject b ) => { return filter( b ); } );
    }

    private bool IsTower( GameObject building )
    {
        BuildingInfo BInfo = building.GetComponent<BuildingInfo>();
        if( BInfo != null && BInfo.bIsTower == true && BInfo.bHealthDepleted == false )
        {
            return true;
        }
        return false;
    }

    private bool IsLongRangeTower( GameObject building )
    {
        BuildingInfo BInfo = building.GetComponent<BuildingInfo>();
        if( BInfo != null && BInfo.bIsTower == true && BInfo.bHealthDepleted == false )
        {
            BuildingPlacement BuildParams = BInfo.GetComponent<BuildingPlacement>();
            // A standing tower counts as long-range when its BuildingPlacement footprint is not
            // square, such as 2 by 1; a 2 by 2 tower does not count.
            if( BuildParams.Width != BuildParams.Height )
            {
                return true;
            }
        }
        return false;
    }

    private Vector3 GetBestPosition( List<GameObject> targets )
    {
        // Either branch returns the position of a uniformly random entry; the list must be
        // non-empty, and both callers check this first.
        if( DefenseEffectiveRadius == 0.0f )
        {
            return targets[ UnityEngine.Random.Range( 0, targets.Count ) ].transform.position;
        }
        else
        {
            return targets[ UnityEngine.Random.Range( 0, targets.Count ) ].transform.position;
        }
    }
}
