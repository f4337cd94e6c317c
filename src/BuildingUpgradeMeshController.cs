/*
 * Switches a building's per-level child objects on and off and drives its construction animations
 * through an Animator and optional scaffolding. Unity messages sent by BuildingUpgrade and other
 * building components trigger it. Level -1 hides every level object: it is used when health is
 * depleted, and RepairFinished restores the real level. bBuilding remembers whether construction
 * is under way, so a repair restarts the visuals that depletion stopped.
 */
using UnityEngine;

public class BuildingUpgradeMeshController : MonoBehaviour
{
    [EnumArrayAttr( typeof( BuildingData.eBuildData ) )]
    public GameObject[] EnabledFor;
    public bool OnlyCurrentLevel = false;
    public GameObject Scaffolding = null;
    /// <summary>
    /// Set by the first SetBuildingLevel call, so Start does not reset a level that a message has
    /// already applied.
    /// </summary>
    private bool bSet = false;

    public Animator animBlg = null;                 // building animator for construction anims
    private Animator animScaffolding = null;        // scaffolding animator for construction anims
    public bool bDamageBuilding = false;            // for buildings that haven't been built
    public bool bRepairBuilding = false;
    private bool bBuilding = false;

    /// <summary>
    /// Falls back to 0 when the building has no BuildingUpgrade.
    /// </summary>
    private int CurrentLevel
    {
        get
        {
            BuildingUpgrade upgradeComponent = GetComponent<BuildingUpgrade>();
            return ( upgradeComponent != null ) ? upgradeComponent.CurrentLevel : 0;
        }
    }

    void Start()
    {
        if ( !bSet )
        {
            SetBuildingLevel( 0 );
        }

        if ( animBlg == null )
        {
            animBlg = GetComponent<Animator>();
        }

        if ( animBlg == null )
        {
            animBlg = GetComponent<Animator>();
        }

        if ( Scaffolding != null )
        {
            animScaffolding = Scaffolding.GetComponent<Animator>();
        }
	    
        // Picks up an upgrade that was already running, for example one restored by TaskLoaded
        // before Start.
        BuildingUpgrade b = gameObject.GetComponent<BuildingUpgrade>();
        if ( b != null && b.IsUpgrading() )
        {
            StartBuildingVisuals();
        }
	}

    void SetBuildingLevel( int NewLevel )
    {
        bSet = true;
        // Always walks 10 slots, so EnabledFor needs at least 10 entries. Empty slots are skipped.
        for ( int i = 0; i < 10; i++ )
        {
            if ( EnabledFor[ i ] != null )
            {
                if ( OnlyCurrentLevel )
                {
                    // In current-level mode, one object can fill several slots and stay on. If
                    // slots 2 and 3 hold the same object at level 3, slot 2 matches EnabledFor[3]
                    // and is not switched off. The NewLevel >= 0 test keeps level -1 from indexing
                    // the array.
                    EnabledFor[ i ].SetActive( i == NewLevel || ( NewLevel >= 0 && EnabledFor[ i ] == EnabledFor[ NewLevel ] ) );
                }
                else
                {
                    // In cumulative mode, level 2 turns on slots 0 to 2 and turns off the rest.
                    EnabledFor[ i ].SetActive( ( i <= NewLevel ) );
                }
            }
        }
    }
    
    void PostLoadBuilding( GameObject b )
    {
        if ( b.GetComponent<BuildingInfo>().bHealthDepleted )
        {
            SetBuildingLevel( -1 );
            if ( animBlg != null )
            {
                animBlg.enabled = false;
            }
        }
        else
        {
            SetBuildingLevel( CurrentLevel );
        }
    }

    void HealthDepleted()
    {
        SetBuildingLevel( -1 );
        EndBuildingVisuals();
        if ( animBlg != null )
        {
            animBlg.enabled = false;
        }
    }

    void RepairFinished( GameObject building )
    {
        SetBuildingLevel( CurrentLevel );
        if ( bBuilding )
        {
            StartBuildingVisuals();
        }
        if ( animBlg != null )
        {
            animBlg.enabled = true;
        }
    }

    void StartBuildingVisuals()
    {
        if ( animBlg != null )
        {
            animBlg.SetBool( "Building", true );
        }

        if ( Scaffolding != null )
        {
            Scaffolding.SetActive( true );
            if ( animScaffolding != null )
            {
                animScaffolding.SetBool( "Building", true );
            }
        }
    }
    
    void EndBuildingVisuals()
    {
        if ( animBlg != null )
        {
            animBlg.SetBool( "Building", false );
        }

        // The scaffolding object is switched off only after its current clip's length, so its
        // closing animation can play first.
        if ( animScaffolding != null )
        {
            animScaffolding.SetBool( "Building", false );
            if ( animScaffolding.GetCurrentAnimationClipState( 0 ).Length > 0 )
            {
                Invoke( "TurnOffScaffolding", animScaffolding.GetCurrentAnimationClipState( 0 )[ 0 ].clip.length );
            }
        }
    }

    void TurnOffScaffolding()
    {
        if ( Scaffolding != null )
        {
            Scaffolding.SetActive( false );
        }
    }

    void SetUpgradeMode( bool bConstructing )
    {
        bBuilding = bConstructing;
        if ( bConstructing )
        {
            StartBuildingVisuals();
        }
        else
        {
            EndBuildingVisuals();
        }
    }

    void SetConstructionMode( bool bConstructing )
    {
        bBuilding = bConstructing;
        if ( bConstructing )
        {
            StartBuildingVisuals();
        }
        else
        {
            EndBuildingVisuals();
        }
    }
}
