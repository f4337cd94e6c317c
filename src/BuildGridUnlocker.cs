/*
 * Sends this object's BuildingUpgrade level to every BuildGrid-tagged object as OnUnlockLevel, and
 * to the Player's tile managers as SetUnlockLevel. This happens at Start and whenever a
 * SetBuildingLevel message arrives. It also adds a tiles entry to upgrade infos below max level,
 * and enables itself when loaded as built or brought online.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildGridUnlocker : MonoBehaviour {
	
	/// <summary>
	/// Fetched in Awake so that Start can read CurrentLevel. It must exist on the same object.
	/// </summary>
	BuildingUpgrade UpgradeComponent;
	
	// Use this for initialization
	void Awake ()
	{
		UpgradeComponent = GetComponent<BuildingUpgrade>();
	}
	
	void Start ()
	{
		BroadcastGridUpdate(UpgradeComponent.CurrentLevel);
	}

	private void SetBuildingLevel(int level)
	{
		BroadcastGridUpdate(level);
	}
	
	private void BroadcastGridUpdate(int level)
	{
		// BroadcastMessage reaches every component under each grid, including
		// BuildGrid.OnUnlockLevel.
		GameObject[] allGrids = GameObject.FindGameObjectsWithTag("BuildGrid");
		foreach(GameObject g in allGrids)
		{
			g.BroadcastMessage("OnUnlockLevel", level);
		}
		
		var pm = GameObject.Find("Player").GetComponent<PlayerManager>();
		foreach(ApproachTileManager atm in pm.tileManagers)
		{
			atm.BroadcastMessage("SetUnlockLevel", level);
		}
		foreach(BaseTileManager btm in pm.otherTileManagers)
		{
			btm.BroadcastMessage("SetUnlockLevel", level);
		}
	}

	void PostLoadBuilding(GameObject b)
	{
		var bi = b.GetComponent<BuildingInfo>();
		// A building loaded as not built leaves this component disabled.
		enabled = bi.bIsBuilt;
	}

	private void SetBuildingOnline(bool bOnline)
	{
		if (bOnline)
		{
			enabled = true;
		}
	}

	void GetUpgradeInfos(List<BuildingUpgrade.BuildingUpgradeInfo> infos)
	{
		if (!UpgradeComponent.IsAtMaxLevel())
		{
			infos.Add(new BuildingUpgrade.BuildingUpgradeInfo(
				BuildingUpgrade.UpgradeInfoTypes.TILES,
				Localization.instance.Get("UpgradeInfoTiles")));
		}
	}
}
