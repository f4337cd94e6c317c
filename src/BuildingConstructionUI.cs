/*
 * Maps building prefabs to the build grids that offer them and runs card-driven building
 * placement. Grids register through ReceiveBuildGridBuildingList, which fills AllGrids and
 * BuildingTargets. BuildBuildingFromCard then creates the prefab under "BuildingContainer", sets
 * it up with broadcast messages and puts that prefab's grids into build mode. StopBuilding reports
 * success or failure to the card, takes those grids out of build mode and clears the pending
 * building, card and prefab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildingConstructionUI : MonoBehaviour
{
  public enum EBuildingCategory
  {
    BaseBuilding,
    ResourceBuilding,
    DefenseBuilding,
    MaxBuildingCategory
  }

  [System.Serializable]
  public class BuildingCatagories
  {
    public string CategoryName;
    public List< GameObject > BuildingPrefabs;
    [HideInInspector] public List< BuildingPlacement > Buildings;
    [HideInInspector] public GameObject Button;
  };

  /// <summary>
  /// Each prefab maps to the grids whose lists include it, with one entry per registration, so a
  /// grid that reports the same prefab twice is listed twice.
  /// </summary>
  private Dictionary<GameObject, List<BuildGrid>> BuildingTargets;
  private GameObject BuildingPending;
  private CardSpawnBuilding CurrentCard;
  private bool bInitialized = false;

  public List< BuildGrid > AllGrids { get; private set; }

  public GameObject CurrentBuildingPrefab { get; private set; }

  void Awake()
  {
    AllGrids = new List<BuildGrid>();
    BuildingTargets = new Dictionary<GameObject, List<BuildGrid>>();
  }

  public void BuildBuildingFromCard(CardSpawnBuilding card)
  {
    CurrentBuildingPrefab = card.SpawnPrefab;
    CurrentCard = card;
    StartBuilding();
  }

  private void StartBuilding()
  {
    // A prefab that no grid offers fails the card at once and clears the card and prefab without
    // creating anything.
    if (!BuildingTargets.ContainsKey(CurrentBuildingPrefab))
    {
      Debug.LogError("No build grids have " + CurrentBuildingPrefab + " as a build option!");

      CurrentCard.FailCardUsage( BuildingPending );
      CurrentCard = null;
      CurrentBuildingPrefab = null;
      return;
    }

    GameObject envObject = GameObject.Find("BuildingContainer");
    BuildingPending = NGUITools.AddChild(envObject, CurrentBuildingPrefab, true);
    BuildingPending.transform.position = CurrentCard.GetValidPlacementLoc(true);
    BuildingPending.GetComponent<BuildingInfo>().Prefab = CurrentBuildingPrefab;
    // The building is taken offline and given its grids and card before StartInitialPlacement, so
    // placement begins with all of that data in place.
    BuildingPending.BroadcastMessage("SetBuildingOnline", false, SendMessageOptions.DontRequireReceiver);
    BuildingPending.BroadcastMessage("SetAllBuildGrids", AllGrids);
    BuildingPending.BroadcastMessage("SetPlaceableGrid", BuildingTargets[CurrentBuildingPrefab]);

    if ( CurrentCard != null )
    {
        BuildingPending.BroadcastMessage("SetFromCard", CurrentCard);
    }
    BuildingPending.BroadcastMessage("StartInitialPlacement");

    SetBuildMode(true);
  }

  private void SetBuildMode(bool bIsBuildMode)
  {
    // Only the grids registered for the current prefab change mode.
    foreach (BuildGrid grid in BuildingTargets[CurrentBuildingPrefab])
    {
      grid.SetBuildMode(bIsBuildMode);
    }
  }

  public void StopBuilding(bool success)
  {
    // Notify the card of Completion / Failure
    if ( CurrentCard != null )
    {
      if ( success )
      {
        CurrentCard.CompleteCardUsage( BuildingPending );
      }
      else
      {
        CurrentCard.FailCardUsage( BuildingPending );
      }
    }

    // This must run before CurrentBuildingPrefab is cleared, because SetBuildMode uses it to find
    // the grids.
    SetBuildMode(false);
    BuildingPending = null;
    CurrentBuildingPrefab = null;
    CurrentCard = null;
  }

  /// <summary> Called by the BuildGrid to provide a list of Building Buttons for a grid's Building List. </summary>
  public void ReceiveBuildGridBuildingList(BuildGrid grid, IList<GameObject> prefabs)
  {
    // Each grid is stored only once, however often it reports.
    if (!AllGrids.Contains(grid))
    {
      AllGrids.Add(grid);
    }

    foreach (GameObject prefab in prefabs)
    {
      // If this Building Button was already added by another BuildGrid's Building List.
      List<BuildGrid> buildGrids;
      if (BuildingTargets.TryGetValue(prefab, out buildGrids))
      {
        buildGrids.Add(grid);
      }
      else
      {
        buildGrids = new List<BuildGrid>();
        buildGrids.Add(grid);
        BuildingTargets[prefab] = buildGrids;
      }
    }
  }

  public IList<BuildGrid> GetBuildGridsForPrefab(GameObject prefab)
  {
    List<BuildGrid> buildGrids;
    if (BuildingTargets.TryGetValue(prefab, out buildGrids))
    {
      return buildGrids;
    }

    // An unknown prefab gets a new empty list, so adding to it registers nothing; lists for known
    // prefabs are the live stored ones.
    return new List<BuildGrid>();
  }
}
