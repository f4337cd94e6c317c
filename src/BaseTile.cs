/*
 * Locks or unlocks a tile against a build level, and reskins it with a weighted random pick from
 * the current theme's first tile setting. Awake and EditorTileReset both cache the child mesh
 * filter and renderer that every later call uses. The renderer's enabled state doubles as the lock
 * flag. The BuildGridBlocker on the same object blocks the grid while the tile is locked.
 */
using System;
using UnityEngine;


[ExecuteInEditMode]
public class BaseTile : MonoBehaviour
{
	public BuildingData.eBuildData UnlockLevel;
	
	protected MeshRenderer meshRenderer;
	protected MeshFilter   meshFilter;

	/////////////////////////////////////////////////////
	// Shifting tile stuff

	public bool bIsLocked
	{
		// A tile counts as locked exactly when its child renderer is hidden; there is no separate
		// lock field.
		get { return !meshRenderer.enabled; }
	}
	
	// Use this for initialization
	void Awake ()
	{
		meshFilter   = GetComponentInChildren<MeshFilter>();
		meshRenderer = GetComponentInChildren<MeshRenderer>();

	}

	void EditorTileReset ()
	{
		meshFilter   = GetComponentInChildren<MeshFilter>();
		meshRenderer = GetComponentInChildren<MeshRenderer>();		
	}

	protected void SetUnlockLevel(BuildingData.eBuildData level)
	{
		BuildGridBlocker blockComp = GetComponent<BuildGridBlocker>();
		// Levels at or above UnlockLevel unlock the tile. Lower levels hide it and enable its
		// blocker with walls disallowed.
		if(level >= UnlockLevel)
		{
			//unlock tile if applicable
			if(bIsLocked)
				InternalUnlockTile(blockComp);
		}
		else
		{
			//lock tile if applicable
			if(!bIsLocked)
			{
				blockComp.bAllowWalls = false;
				blockComp.enabled = true;
				meshRenderer.enabled = false;
			}
			// Runs on every call in the locking branch, even when the tile was already locked.
			blockComp.RehupBlockers();
		}
	}

	protected virtual void InternalUnlockTile(BuildGridBlocker blockerComp)
	{
		blockerComp.bAllowWalls = true;
		blockerComp.enabled = false;
		meshRenderer.enabled = true;
		meshFilter.GetComponent<Animation>().Play("Tile_Fall_Anim");
	}

	public virtual void SetThemeOnTiles(ThemeManager.eThemes theme)
	{
		ThemeManager man = GameObject.Find("ThemeManager").GetComponent<ThemeManager>();
		ApproachTileManager.TileSetting setting = man.GetCurrentTheme().TileSettings[0];

		//random option based on weights of each option
		float r = UnityEngine.Random.Range(0, setting.TotalWeight);
		float total = 0;
		bool bFound = false;
		ApproachTileManager.TileSetting.TileOption option = new ApproachTileManager.TileSetting.TileOption();
		for(int i = 0; i < setting.Options.Length; ++i)
		{
			total += setting.Options[i].weight;
			if(r <= total)
			{
				option = setting.Options[i];
				bFound = true;
				break;
			}
		}

		//if nothing found, take first in list
		if(!bFound)
		{
			option = setting.Options[0];
		}

		meshFilter.mesh = option.mesh;
		meshRenderer.sharedMaterials = option.materials;
	}
}
