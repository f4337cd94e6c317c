/*
 * Shows or hides this object's renderer according to the building level, using a per-level on/off
 * table. It also hides the renderer when the building's health is depleted and restores it from
 * BuildingUpgrade after a load or a repair.
 */
using UnityEngine;

public class BuildingUpgradeMesh : MonoBehaviour
{
    private BuildingUpgrade upgradeComp;

    public bool[] UpgradesOn;
    private Renderer mesh;

    // Use this for initialization
    void Awake()
    {
        mesh = GetComponent<Renderer>();

        SetBuildingLevel( 0 );
    }

    // Use this for initialization
    void Start()
    {

    }

    void SetBuildingLevel( int NewLevel )
    {
        // Levels past the end of UpgradesOn hide the renderer, so the table only needs entries up
        // to the last level that shows this mesh.
        if ( NewLevel >= UpgradesOn.Length )
        {
            mesh.enabled = false;
            return;
        }

        if ( UpgradesOn[ NewLevel ] )
        {
            mesh.enabled = true;
        }
        else
        {
            mesh.enabled = false;
        }
    }

    void PostLoadBuilding( GameObject b )
    {
        SetBuildingLevel( b.GetComponent<BuildingUpgrade>().CurrentLevel );
        if ( b.GetComponent<BuildingInfo>().bHealthDepleted )
        {
            HealthDepleted();
        }
    }

    void HealthDepleted()
    {
        mesh.enabled = false;
    }
    
    void RepairFinished( GameObject building )
    {
        SetBuildingLevel( building.GetComponent<BuildingUpgrade>().CurrentLevel );
    }
}
