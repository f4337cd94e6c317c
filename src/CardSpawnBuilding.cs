/*
 * Places a building on a build grid through the player's BuildingConstructionUI. The static
 * bBuildingPending flag is set when a card is used and cleared on complete or fail. While it is
 * set, no spawn-building card passes CanUseOn, so only one card-driven construction runs at a
 * time. In tutorial mode, validity depends only on distance to a focus marker.
 */
using UnityEngine;

public class CardSpawnBuilding : CardBaseUsage
{
    public static bool bBuildingPending { get; private set; }

    public GameObject SpawnPrefab;
    public GameObject TargetGrid;
    public float BuildingLifetime = 0.0f;
    public bool UsedForTutorial = false;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        if (UsedForTutorial)
        {
            GameObject turretPlacementFocus = GameObject.Find("TutorialTurretPlacementFocus");

            float cardDist = Vector3.Distance(turretPlacementFocus.transform.position, Info.PlacementUIObj.transform.position);
            // In the tutorial, the card's placement UI must be under 6 units from the marker: 5.9
            // is accepted and 6 is refused.
            const float placementFocusMaxUsageDistance = 6f;
            return cardDist < placementFocusMaxUsageDistance;
        }

        // Placement is also refused while approach tiles are being edited.
        if( bBuildingPending || ApproachTileManager.CanEditTiles )
        {
            return false;
        }

        BuildGrid grid = obj.GetComponent<BuildGrid>();
        // The grid accepts the card only if its BuildingTypes includes this card's SpawnPrefab.
        if (grid != null && System.Array.Exists(grid.BuildingTypes, delegate(GameObject t) { return t == SpawnPrefab; }))
        {
            return true;
        }

        return false;
    }

    public void SetTutorialMode(bool m)
    {
        UsedForTutorial = m;
    }

    protected override void UseCard(GameObject obj)
    {
        base.UseCard(obj);

        TargetGrid = obj;
        bBuildingPending = true;
        GameObject player = GameObject.Find("Player");
        player.GetComponent<BuildingConstructionUI>().BuildBuildingFromCard(this);
        HideHandUI();
    }

    public override void CompleteCardUsage(GameObject obj)
    {
        base.CompleteCardUsage(obj);
        bBuildingPending = false;

        if( BuildingLifetime > 0.0f )
        {
            // A lifetime of 0 or less sends nothing. Otherwise the value is passed to the new
            // building by message.
            obj.SendMessage( "SetBuildingLifetime", BuildingLifetime );
        }

    }

    public override void FailCardUsage(GameObject obj)
    {
        base.FailCardUsage(obj);
        bBuildingPending = false;
    }    
}
