using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

//can you place and remove tiles
//attackers cannot go through placed tiles
//Tiles only work when "approach mode" is activated.

[ExecuteInEditMode]
public class ApproachTileManager : BaseTileManager, ISerializable
{
	public enum TileMode
	{
		NORMAL,
		ATTACK,
	}

	/*	Names of tile types.
	turnstile i j      ~ means 90 degrees
	i      j
	jiii   iiin	
		i      n
	*/
	public enum TileTypes
	{
		NOTPATH,
		STRAIGHT,
		L,
		T,
		X,
		SPAWN_STRAIGHT,
		MAX
	}
	
	//the various tile settings for the current theme.
	//stores one TileSetting per TileType
	[System.Serializable]
	public class TileSetting
	{
		//the options for a tile type in a theme
		[System.Serializable]
		public class TileOption
		{
			public Mesh mesh;
			public Material[] materials;
			public float weight = 1.0f;
		}
		
		//theB options we can use to represent this tile
		public TileOption[] Options;

		//the sum of all the weights for TileOptions
		public float TotalWeight {get;private set;}

		public void SetTotalWeight()
		{
			TotalWeight = 0.0f;

			foreach (TileOption opt in Options)
			{
				TotalWeight += opt.weight;
			}
		}
	}	

	public float AnimDelayPerDist = 0.1f;

	//where we store our approach paths
	[HideInInspector] public GameObject PathContainer;

	//prefab for spawners
	public GameObject SpawnerPrefab;
	public GameObject PathNodePrefab;

	[HideInInspector] public BuildGridPath PathGrid;

	public float TileMeshSwapDelay;

	public TileSetting.TileOption GetTileSetting(TileTypes type)
	{
		// TileSettings is indexed by the TileTypes value, so the theme needs one entry for each
		// type.
		TileSetting ts = ThemeMan.GetCurrentTheme().TileSettings[(int)type];
		// Weighted random pick: weights 1 and 3 give a roll in 0 to 4, so the first option is
		// chosen up to 1, about a quarter of the time.
		float randNum = UnityEngine.Random.Range(0.0f, ts.TotalWeight);
		float runningTotal = 0.0f;
		for (int i = 0; i < ts.Options.Length; ++i)
		{
			runningTotal += ts.Options[i].weight;
			if (randNum <= runningTotal)
			{
				return ts.Options[i];
			}
		}
		// A fallback for rounding at the top of the range.
		return ts.Options[0];
	}

	[HideInInspector] public ApproachTile[] childTiles;
	public List<BuildGrid> buildGrids {get; protected set;}

	private string encodedTiles = String.Empty;
	private string initialEncodedTiles = String.Empty;
	private bool WalkingPath = false;

	private static bool bIsEditMode = false;
	private ThemeManager ThemeMan;
	public static bool CanEditTiles
	{
		// Tiles can only be edited in edit mode and in the normal game mode.
		get{return bIsEditMode && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL;}
	}

	// Use this for initialization
	void Start () 
	{
		PathContainer = transform.FindChild("Navigation").gameObject;
		BroadcastMessage("SetApproachManager", this);

		// Neighbours must be linked before the grid is recalculated.
		DoRecalculateTiles(); //make sure to do before grid recalc

		GameObject themeObj = GameObject.Find("ThemeManager");
		ThemeMan = themeObj.GetComponent<ThemeManager>();
	}

	private void DoRecalculateTiles(bool bUnlock = false)
	{
		childTiles = transform.GetComponentsInChildren<ApproachTile>() ;

		foreach (ApproachTile tile in childTiles)
		{
			tile.ClearNeighbors();
		}
		
		foreach (ApproachTile tile in childTiles)
		{
			tile.CalculateNeighbors(childTiles);
		}

		buildGrids = new List<BuildGrid>();	
		GameObject[] bgs = GameObject.FindGameObjectsWithTag("BuildGrid");
		foreach (GameObject bg in bgs)
		{
			Bounds gridBounds = bg.collider.bounds;
			gridBounds = new Bounds(gridBounds.center, new Vector3(gridBounds.size.x, 100, gridBounds.size.z));
			// Only grids whose stretched bounds contain the first tile are tracked, so at least
			// one child tile must exist.
			if (gridBounds.Contains(childTiles[0].transform.position))
			{
				buildGrids.Add(bg.GetComponent<BuildGrid>());
				if (bg.GetComponent<BuildGridPath>() != null)
				{
					PathGrid = bg.GetComponent<BuildGridPath>();
				}
			}
		}
	}

	private void PathUpdated()
	{
		ApproachTileManager.PathUpdateData data = new PathUpdateData();
		BroadcastMessage("CheckForSpawner", data);
		if (!data.bPathModeFound)
		{
			//force a random path tile
			//choose random base-adjacent tile to be a path tile, reroll if it has a building
			//and be committed to the reroll
			int index;
			do
			{
				// The modulo keeps the index in range when Random.value returns exactly 1. The
				// loop never ends if every base-adjacent tile is locked or built on, or the list
				// is empty.
				index = (int)(UnityEngine.Random.value * data.baseAdjacentTile.Count) % data.baseAdjacentTile.Count;
			}
			while (data.baseAdjacentTile[index].bIsLocked || data.baseAdjacentTile[index].HasBuilding());
			
			data.baseAdjacentTile[index].ActivatePathMode();
			
			// This runs again to fill PathDist, which the route building reads.
			FindFurthestTile(data.baseAdjacentTile);
		}
		else if (!data.bSpawnerFound)
		{
			ApproachTile furthestTile = FindFurthestTile(data.baseAdjacentTile);
			furthestTile.ForceSpawner();
		}
		else
		{
			FindFurthestTile(data.baseAdjacentTile);
		}

		GenerateAIPaths();

		//force re-encode path to recalc cost
		encodedTiles = String.Empty;

		GameObject.Find("BuildingContainer").BroadcastMessage("UpdateValidLocBroadcast", SendMessageOptions.DontRequireReceiver);

		BroadcastMessage("UpdateTiles");

		//update tutorial path restriction
		GameObject tutorial = GameObject.Find("Tutorial");
		if (tutorial != null)
		{
			tutorial.BroadcastMessage("PathUpdated");
		}
	}

	private void GenerateAIPaths()
	{
		// Children are removed from the last down; they are disabled first because Destroy only
		// takes effect at the end of the frame.
		for (int i = PathContainer.transform.childCount -1; i >= 0 ; --i)
		{
			GameObject child = PathContainer.transform.GetChild(i).gameObject;
			child.SetActive(false);
			GameObject.Destroy(child);
		}
		BroadcastMessage("BuildAIPaths", PathContainer);
	}

	public class PathUpdateData
	{
		public bool bSpawnerFound = false;
		public bool bPathModeFound = false;
		public List<ApproachTile> baseAdjacentTile = new List<ApproachTile>();
	}

	//this is used to find the spawn location. we dont allow the spawn location to be adjacent to the player base.
	//so instead, we find the path tile that is furthest away from any tiles that dont adjacent the base.
	private ApproachTile FindFurthestTile(List<ApproachTile> baseAdjacentTiles)
	{
		ApproachTile retTile = null;
		Dictionary<ApproachTile, int> visited = new Dictionary<ApproachTile, int>();
		foreach (ApproachTile tile in baseAdjacentTiles)
		{
			if (tile.PathMode)
			{
				tile.FindFurthestTileImpl(visited, 0);
			}
		}
		
		int dist = 0;
		int maxDist = -1;
		foreach (ApproachTile tile in visited.Keys)
		{
			dist = tile.PathDist;
			if (dist > maxDist)
			{
				retTile = tile;
				maxDist = dist;
			}
		}
		
		return retTile;
	}

	#region EncodeDecode
	public bool Serialize(ISerializeContext ctx)
	{
		bool ret = true;
		if (ctx.SerializeMode == ESerializeMode.OUT)
		{
			if (CanEditTiles)
			{
				// While editing, the save keeps the path as it was when editing began.
				encodedTiles = initialEncodedTiles;
			}
			else if (encodedTiles == String.Empty)
			{
				encodedTiles = EncodeTiles();
			}
		}

		ret = ctx.SerializeValue<string>("EncodedTiles", ref encodedTiles);
		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			DecodeTiles(encodedTiles);
		}

		return ret;
	}
	public string SerializedName {
		get {
			return "ApproachTileManager0";
		}
	}
	public bool SerializedDataMissingIsError {
		get {
			return true;
		}
	}
	public bool CanSerializeOut {
		get {
			return true;
		}
	}

	private string EncodeTiles()
	{
		string encoding = string.Empty;
		
		List<ApproachTile> adjacentTiles = new List<ApproachTile>();
		BroadcastMessage("GetBaseAdjacentTiles", adjacentTiles);

		Dictionary<ApproachTile, bool> visited = new Dictionary<ApproachTile, bool>();
		
		List<byte> connections = new List<byte>();
		for (int i = 0; i < adjacentTiles.Count; ++i)
		{
			adjacentTiles[i].EncodePath(visited, connections);
		}
		
		for (int i = 0; i < connections.Count; ++i)
		{
			// Each byte is 0 to 15, so it becomes exactly one hex digit; a connection mask of 10
			// writes "A".
			encoding += connections[i].ToString("X");
		}
		
		return encoding;
	}

	private void DecodeTiles(string tileStr)
	{
		List<ApproachTile> adjacentTiles = new List<ApproachTile>();

		BroadcastMessage("ResetTilesForLoad");
		BroadcastMessage("GetBaseAdjacentTiles", adjacentTiles);
		
		Dictionary<ApproachTile, bool> visited = new Dictionary<ApproachTile, bool>();
		
		List<byte> connections = new List<byte>();
		for (int i = 0; i < tileStr.Length; ++i)
		{
			byte b = Byte.Parse(tileStr.Substring(i, 1), System.Globalization.NumberStyles.HexNumber);
			// Masked to the low four bits, matching one side flag per bit.
			connections.Add((byte)(b & 15));
		}
		
		for (int i = 0; i < adjacentTiles.Count; ++i)
		{
			if (visited.ContainsKey(adjacentTiles[i]))
			{
				continue;
			}

			// A 0 marks a base-adjacent tile that was off the path when saved.
			if (connections[0] == 0)
			{
				connections.RemoveAt(0);
			}
			else
			{
				adjacentTiles[i].DecodePath(visited, connections);
			}
		}

		BroadcastMessage("UpdateType", 0, SendMessageOptions.RequireReceiver);
		PathUpdated();

		Invoke("DelayedRehupBlockers", 0.1f); //do it after everything is complete
	}

	private void DelayedRehupBlockers()
	{
		BroadcastMessage("RehupBlockers");
	}

	#endregion

	public void SetTileEditMode(bool bEdit)
	{
		//cant enter edit mode while moving buildings
		if (bEdit)
		{
			PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
			try
			{
				foreach (GameObject structure in player.Buildings)
				{
					structure.SendMessage("InitPlacementMode");                           
				}
			}
			catch (System.Exception except) //there are buildings placed out of bounds. revert
			{
				foreach (GameObject building in player.Buildings)
				{
					if (building.GetComponent<BuildingPlacement>().IsMoving())
					{
						building.SendMessage("RevertToGoodPosition");
					}
				}
				bIsEditMode = false;	
				// Edit mode is turned off and the exception is thrown again so the caller sees the
				// failure.
				throw except;
			}

			// The path at the start of editing is kept for saving while editing goes on.
			initialEncodedTiles = EncodeTiles();
		}
		else
		{
			encodedTiles = String.Empty;
			//ensure everything is in bounds
			List<GameObject> validLocationResults = new List<GameObject>();
			Dictionary<string, List<GameObject>> exceptionData = new Dictionary<string, List<GameObject>>();

			GameObject buildingCont = GameObject.Find("BuildingContainer");
			buildingCont.BroadcastMessage("FindInvalidPlacements", exceptionData);

			//if any are invalid, throw EditModeException
			if (exceptionData.Count > 0)
			{
				//select the first invalid building
				foreach (string key in exceptionData.Keys)
				{
					exceptionData[key][0].SendMessage("MoveCameraToBuilding");
					break;
				}
				throw new EditModeException(exceptionData);
			}

			//recalc and test overlaps
			buildingCont.BroadcastMessage("TryPlace", validLocationResults);

			//if any are blocked, throw EditModeException
			if (validLocationResults.Count > 0)
			{
				//return to placement mode for all tiles
				buildingCont.BroadcastMessage("ResumePlacementMode");
				// The camera moves to the first building that doesn't fit, and the whole list goes
				// out with the exception.
				validLocationResults[0].SendMessage("MoveCameraToBuilding");
				exceptionData["BuildingPlacementOverlap"] = validLocationResults;
				throw new EditModeException(exceptionData);
			}

			buildingCont.BroadcastMessage("ClearSavePosition");

		}
		bIsEditMode = bEdit;
		BroadcastMessage("UpdateTiles");
	}
}
