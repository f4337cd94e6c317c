/*
 * ApproachTile is one square of the grid around the base that the player turns into or out of an
 * attacker path, and each tile keeps links to up to four neighboring tiles. Turning a tile on or
 * off notifies its neighbors through NeighborUpdated, which checks that path tiles still reach the
 * base and rolls the change back by exception if a building would be cut off. Each change sends
 * PathUpdated upward, and the manager then broadcasts CheckForSpawner, FindFurthestTileImpl,
 * BuildAIPaths and UpdateTiles to the tiles. A tile's type comes from its count of path neighbors,
 * and SetTypeVis sets its rotation, then swaps the mesh after a delay. EncodePath and DecodePath
 * save and restore the path as one 4-bit mask per tile, in depth-first order.
 */
using UnityEngine;

using System.Collections.Generic;


[ExecuteInEditMode]
public class ApproachTile : BaseTile 
{

	/// <summary>
	/// Index 0 is forward, 1 right, 2 back and 3 left, as set by CalculateNeighbors, and a slot is
	/// null where no tile lies; the opposite of slot i is (i + 2) % 4.
	/// </summary>
	public ApproachTile[] Neighbors;
	/// <summary>
	/// Set by CheckBaseAdjacency when an empty neighbor slot lies inside a base's bounds; that slot
	/// then counts as a path neighbor.
	/// </summary>
	private bool bAdjacentToBase;
	private int baseDirection;
	private Vector3 baseDirectionVector;
	/// <summary>
	/// Steps along the path from the nearest base-adjacent path tile; CheckForSpawner resets it to
	/// 1000000 and FindFurthestTileImpl lowers it.
	/// </summary>
	public int PathDist {get;private set;}

	public ApproachTileManager.TileTypes TileType {get;private set;}

	public bool IsSpawner
	{
		get{return TileType == ApproachTileManager.TileTypes.SPAWN_STRAIGHT;}
	}

	protected bool internalPathMode = false;
	public bool PathMode
	{
		get{return internalPathMode;}
		protected set
		{
			internalPathMode = value;
			// The blocker is enabled while the tile is a path or locked, and disabled otherwise.
			this.GetComponent<BuildGridBlocker>().enabled = internalPathMode || bIsLocked;
		}
	}

	public GameObject[] FlippableObjUIs;

	public void ClearNeighbors()
	{
		// Reallocates only when the array is missing or too short; otherwise it clears the
		// existing slots.
		if (Neighbors == null || Neighbors.Length < 4)
		{
			Neighbors = new ApproachTile[4];
		}

		Neighbors[0] = null;
		Neighbors[1] = null;
		Neighbors[2] = null;
		Neighbors[3] = null;
	}

	//e.g. location to place the 1 path node that goes from the edge of the tile to outside of the map
	public Vector3 GetBaseBorderPos()
	{
		// Valid only after CalculateNeighbors has found the base; for example, size.x 2 and
		// direction (1,0,0) give the tile's position plus (1,0,0), its edge toward the base.
		if (!bAdjacentToBase)
		{
			throw new System.Exception("Not adjacent to base!");
		}
		
		BoxCollider boxCol = (BoxCollider) collider;
		return transform.position + baseDirectionVector * (boxCol.size.x / 2.0f);
	}

	public void CalculateNeighbors(ApproachTile[] allTiles)
	{
		if (collider == null)
		{
			return;
		}

		BoxCollider boxCol = (BoxCollider) collider;
		Vector3 [] pos = new Vector3[4];
		// Probes the position one tile away on each side, using size.x along forward and size.z
		// along right.
		pos[0] = transform.position + transform.forward * boxCol.size.x;
		pos[2] = transform.position - transform.forward * boxCol.size.x;
		pos[1] = transform.position + transform.right * boxCol.size.z;
		pos[3] = transform.position - transform.right * boxCol.size.z;

		// Squared so it can be compared with sqrMagnitude; size.x 4 gives a radius of 1 and a
		// threshold of 1.
		float threshold = boxCol.size.x / 4.0f;
		threshold *= threshold;

		for (int i = 0; i < 4; ++i)
		{
			// Skips a slot that is already filled, for example one set when an earlier tile linked
			// itself to this tile.
			if (NeighborExists(pos[i], threshold))
			{
				continue;
			}

			ApproachTile neighborTile = GetNearestNeighbor(allTiles, pos[i], threshold);
			// Links both ways, and the neighbor stores this tile in the opposite slot (forward 0
			// pairs with back 2); the Exists check keeps one tile out of two slots.
			if (neighborTile != null && !System.Array.Exists(Neighbors, n => n == neighborTile))
			{
				neighborTile.AddNeighbor(this, (i + 2) % 4);
				AddNeighbor(neighborTile, i);
			}

			// Only empty slots are tested against the base, so a tile that lies on the base's side
			// never hides it.
			if (Neighbors[i] == null)
			{
				CheckBaseAdjacency(pos[i], i);
			}
		}
	}

	private bool NeighborExists(Vector3 pos, float threshold)
	{
		for (int i = 0; i < 4; ++i)
		{
			ApproachTile rightNeighbor = Neighbors[i];

			if (rightNeighbor == null)
			{
				continue;
			}

			//distance between positions
			if ((rightNeighbor.transform.position - pos).sqrMagnitude < threshold)
			{
				return true;
			}
		}
		
		return false;
	}

	private ApproachTile GetNearestNeighbor(ApproachTile[] allTiles, Vector3 pos, float threshold)
	{
		foreach (ApproachTile tile in allTiles)
		{
			if ((tile.transform.position - pos).sqrMagnitude < threshold)
			{
				return tile;
			}
		}

		return null;
	}

	private void AddNeighbor(ApproachTile tile, int index)
	{
		Neighbors[index] = tile;
	}

	private void OnClick()
	{
		// Clicks do nothing outside edit mode or on a locked tile.
		if (!ApproachTileManager.CanEditTiles || bIsLocked)
		{
			return;
		}

		if (!PathMode)
		{
			ActivatePathMode();
		}
		else
		{
			DeactivatePathMode();
		}
	}

	public void ActivatePathMode()
	{
		if (PathMode)
		{
			return;
		}

		// A tile can join the path only if it touches a path tile or the base, which keeps the
		// path connected.
		if (NumPathNeighbors == 0)
		{
			return;
		}

		if (HasBuilding())
		{
			return;
		}

		// Set before neighbors are notified because NeighborUpdated reads it.
		PathMode = true;
		
		//tell our neighbors that they need to update their type.
		//catch exception if their is a building on one of our neighbors which gets invalidated by us becoming a path tile.
		try 
		{
			foreach (ApproachTile at in Neighbors)
			{
				if (at != null)
				{
					at.NeighborUpdated(this);
				}
			}
		}
		catch (BuildingInvalidatedException){
			// Restores the old state and notifies neighbors again so their types are recomputed,
			// then still reports PathUpdated.
			PathMode = false;
			foreach (ApproachTile at in Neighbors)
			{
				if (at != null)
				{
					at.NeighborUpdated(this);
				}
			}

			SendMessageUpwards("PathUpdated");

			return;
		}

		// Distance 0 makes this tile flip without delay.
		UpdateType();
		
		SendMessageUpwards("PathUpdated");
	}
	
	public void DeactivatePathMode()
	{
		if (!PathMode)
		{
			return;
		}
		
		if (HasBuilding())
		{
			return;
		}
		
		// Neighbors left without a route to the base are cleared, unless one holds a building, in
		// which case the exception restores this tile.
		PathMode = false;
		
		try 
		{
			foreach (ApproachTile at in Neighbors)
			{
				if (at != null)
				{
					at.NeighborUpdated(this);
				}
			}
		}
		catch (BuildingInvalidatedException)
		{
			PathMode = true;
			foreach (ApproachTile at in Neighbors)
			{
				if (at != null)
				{
					at.NeighborUpdated(this);
				}
			}
			
			SendMessageUpwards("PathUpdated");
			
			return;
		}
		
		UpdateType();
		
		SendMessageUpwards("PathUpdated");
	}
	
	protected override void InternalUnlockTile(BuildGridBlocker blockerComp)
	{
		base.InternalUnlockTile(blockerComp);
		// After the base unlock, the blocker stays enabled only on path tiles.
		blockerComp.enabled = PathMode;
	}

	#region Grid updating

	/// <summary>
	/// The base counts as a path neighbor, so a base-adjacent tile with one path neighbor returns
	/// 2.
	/// </summary>
	private int NumPathNeighbors
	{
		get
		{
			int count = 0;
			if (bAdjacentToBase)
			{
				++count;
			}
			for (int i = 0; i < Neighbors.Length; ++i)
			{
				if (Neighbors[i] != null && Neighbors[i].PathMode)
				{
					++count;
				}
			}
			
			return count;
		}
	}

	/// <summary>
	/// Only path tiles react. When the neighbor has left the path, a depth-first search from here
	/// looks for a base-adjacent path tile.
	/// </summary>
	private void NeighborUpdated(ApproachTile neighbor)
	{
		if (PathMode)
		{
			//turning off a path piece. Ensure that everything is still connected
			if (!neighbor.PathMode)
			{
				Dictionary<ApproachTile,int> visited = new Dictionary<ApproachTile, int>(); //our history. stores distance to the base
				bool bAnyHasBuilding = false;
				int curDist = 1;

				if (!CheckBaseConnection(visited, ref bAnyHasBuilding, curDist))
				{
					if (bAnyHasBuilding)
					{
						throw new BuildingInvalidatedException();
					}

					//there wasn't a building. Destroy ourselves and all of our new children.
					foreach (ApproachTile tile in visited.Keys)
					{
						tile.PathMode = false;
						tile.UpdateType(visited[tile]);
					}
					return;
				}

			}

			UpdateType(1);
		}
	}

	private bool CheckBaseConnection(Dictionary<ApproachTile, int> history, ref bool bAnyHasBuilding, int dist)
	{
		// Records the depth at first visit; the search stops at the first success, so history is
		// complete only when it fails.
		history.Add(this, dist);

		//base case: if succeed
		if (bAdjacentToBase)
		{
			return true;
		}

		//base case: fail
		if (HasBuilding())
		{
			// Does not stop the search, because a building matters only when no route is found.
			bAnyHasBuilding = true;
		}

		//continue
		foreach (ApproachTile neighbor in Neighbors)
		{
			if (neighbor == null)
			{
				continue;
			}
			
			if (!neighbor.PathMode || history.ContainsKey(neighbor))
			{
				continue;
			}
			
			if (neighbor.CheckBaseConnection(history, ref bAnyHasBuilding, dist + 1))
			{
				return true;
			}
		}
		
		return false;
	}

	#endregion

	#region Tile Type managing

	private bool HasPathNeighbor(int directionIndex)
	{
		// && binds tighter than ||, so the base side counts as a path neighbor.
		return Neighbors[directionIndex] != null && Neighbors[directionIndex].PathMode || 
			(bAdjacentToBase && directionIndex == baseDirection);
	}
	
	private void UpdateType(int dist = 0)
	{
		if (PathMode)
		{
			int num = NumPathNeighbors;
			// Casts the count onto the enum order: 0 NOTPATH, 1 STRAIGHT, 2 L, 3 T, 4 X. A count
			// of 2 becomes STRAIGHT when the pair 0/2 or 1/3 are both paths, and a count of 1
			// becomes SPAWN_STRAIGHT.
			ApproachTileManager.TileTypes t = (ApproachTileManager.TileTypes)num;
			
			//xlate TILE_TYPE to rotatable TILE_NAME
			if (t == ApproachTileManager.TileTypes.L)
			{
				for (int i = 0; i < 2; ++i)
				{
					if (HasPathNeighbor(i) && HasPathNeighbor(i + 2))
					{
						t = ApproachTileManager.TileTypes.STRAIGHT;
					}
				}
			}
			
			if (num == 1)
			{
				t = ApproachTileManager.TileTypes.SPAWN_STRAIGHT;
			}
			
			SetType(t, dist);
		}
		else
		{
			SetType (ApproachTileManager.TileTypes.NOTPATH, dist);
		}
	}
	
	private void UpdateTiles()
	{
		// The flip UI shows only on non-path tiles that touch the path, in edit mode, when
		// unlocked.
		if (!PathMode && NumPathNeighbors > 0 && !bIsLocked && ApproachTileManager.CanEditTiles)
		{
			DisplayFlipUI(true);
		}
		else
		{
			DisplayFlipUI(false);
		}
	}

	private void DisplayFlipUI(bool flip)
	{
		// FlippableObjUIs[i] matches Neighbors[i], and each is shown only if neighbor i is a path
		// and this tile has no building.
		for (int i = 0; i < FlippableObjUIs.Length; ++i)
		{
			bool flipActual = flip;
			
			//dont flip tiles that already have a building on them
			flipActual = flipActual && !HasBuilding();
			flipActual = flipActual && (Neighbors[i] != null && Neighbors[i].PathMode);
			
			//flip the base adjacent node if we have a building on us.
			if (bAdjacentToBase && i == 0)
			{
				flipActual = flip && true;
			}
			
			FlippableObjUIs[i].SetActive(flipActual);
		}
	}

	private void SetType(ApproachTileManager.TileTypes newType, int dist = 0)
	{
		// The visual update is scheduled only when the type changes, AnimDelayPerDist × dist
		// seconds later, and a pending one is cancelled. TileType itself changes at once, so the
		// logic sees the new type before the tile flips.
		if (newType != TileType)
		{
			CancelInvoke("SetTypeVis");
			Invoke("SetTypeVis", manager.AnimDelayPerDist * dist);
		}
		
		TileType = newType;
	}

	public override void SetThemeOnTiles(ThemeManager.eThemes theme)
	{
		SetTypeVis();
	}
	
	private void SetTypeVis()
	{
		// Rotation follows the path neighbors. For example, an L with paths at 0 and 1 turns 270°,
		// a T turns by its missing side, and a spawn tile faces its single path neighbor.
		switch(TileType)
		{
		case (ApproachTileManager.TileTypes.STRAIGHT):
			if (HasPathNeighbor(0))
			{
				transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			else
			{
				transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			}
			break;
		case (ApproachTileManager.TileTypes.L):
			if (HasPathNeighbor(0) && HasPathNeighbor(1))
			{
				transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
			}
			else if (HasPathNeighbor(1))
			{
				transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			else if (HasPathNeighbor(2))
			{
				transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			}
			else
			{
				transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			}
			break;
		case (ApproachTileManager.TileTypes.T):
			if (!HasPathNeighbor(2))
			{
				transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			}
			else if (!HasPathNeighbor(3))
			{
				transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
			}
			else if (!HasPathNeighbor(0))
			{
				transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			else
			{
				transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			}
			break;
		case (ApproachTileManager.TileTypes.SPAWN_STRAIGHT):
			if (HasPathNeighbor(2))
			{
				transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			}
			else if (HasPathNeighbor(3))
			{
				transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
			}
			else if (HasPathNeighbor(0))
			{
				transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
			else
			{
				transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			}
			break;
		default:
			transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			break;
		}

		//flip tile animation and switch mesh
		meshFilter.GetComponent<Animation>().Play("Tile_Flip_Anim");
		if (ApproachTileManager.CanEditTiles)
		{
			this.GetComponent<AudioCue>().Play();
		}
		CancelInvoke("MeshSwap");
		// The mesh swap is delayed by TileMeshSwapDelay so it happens partway through the flip
		// animation.
		Invoke("MeshSwap", manager.TileMeshSwapDelay);
	}

	private void MeshSwap()
	{
		// GetTileSetting picks a weighted random option, so repeated swaps can show different
		// meshes.
		ApproachTileManager.TileSetting.TileOption opt = manager.GetTileSetting(TileType);
		meshFilter.mesh = opt.mesh;
		meshRenderer.sharedMaterials = opt.materials;
	}
	#endregion










	private void CheckBaseAdjacency(Vector3 pos, int directionIndex)
	{
		//two bases overlap, all hardcoded into the level
		//the toggle button for swapping to construction mode is the "other" base
		GameObject otherbase = GameObject.Find("PlaceableGridBase");
		// The bounds height is stretched to 100 so the probe's vertical offset does not matter.
		// The second object is tested only when the first does not contain the probe.
		Bounds baseBounds = otherbase.collider.bounds;
		baseBounds = new Bounds(baseBounds.center, new Vector3(baseBounds.size.x, 100, baseBounds.size.z));
		if (baseBounds.Contains(pos))
		{
			bAdjacentToBase = true;
			baseDirection = directionIndex;
			baseDirectionVector = (pos - transform.position).normalized;
			return;
		}
		
		//the minimap toggle button
		otherbase = GameObject.Find("ConstructionToggle");
		baseBounds = otherbase.collider.bounds;
		baseBounds = new Bounds(baseBounds.center, new Vector3(baseBounds.size.x, 100, baseBounds.size.z));
		if (baseBounds.Contains(pos))
		{
			bAdjacentToBase = true;
			baseDirection = directionIndex;
			baseDirectionVector = (pos - transform.position).normalized;
		}
	}

	private void SetApproachManager(ApproachTileManager newMan)
	{
		// Received by broadcast from the manager's Start; HasBuilding, SetType and MeshSwap all
		// read this field.
		manager = newMan;
	}
	private ApproachTileManager manager;

	public void ForceSpawner()
	{
		// Sets the type without checking neighbors; a later CheckForSpawner resets it through
		// UpdateType if the tile has more than one path neighbor.
		SetType(ApproachTileManager.TileTypes.SPAWN_STRAIGHT);
	}

	private class BuildingInvalidatedException : System.Exception{}

	private void CheckForSpawner(ApproachTileManager.PathUpdateData data)
	{
		// Resets to a sentinel so that FindFurthestTileImpl can set the real distance.
		PathDist = 1000000;
		if (PathMode)
		{
			data.bPathModeFound = true;
			if (IsSpawner)
			{
				if (NumPathNeighbors > 1)
				{
					//we are not *actually* a spawner. just reset type so we get auto-updated to the right type
					UpdateType();
				}
				else
				{
					// A real spawner is a dead end with exactly one path neighbor.
					data.bSpawnerFound = true;
				}
			}
		}
		
		if (bAdjacentToBase)
		{
			data.baseAdjacentTile.Add(this);
		}
	}
		
	public void FindFurthestTile(out ApproachTile outTile, out int outDist)
	{
		Dictionary<ApproachTile, int> visited = new Dictionary<ApproachTile, int>();
		
		outDist = 0;
		outTile = null;
		
		// The search starts from this tile only; outTile stays null if every distance is 0, as
		// with a lone tile.
		FindFurthestTileImpl(visited, 0);
		
		int currentDist = 0;
		foreach (ApproachTile tile in visited.Keys)
		{
			currentDist = visited[tile];
			if (currentDist > outDist)
			{
				outDist = currentDist;
				outTile = tile;
			}
		}
	}
	/// <summary>
	/// Walks through path neighbors, and a shorter later route overwrites a longer one: a tile
	/// first reached at 3 and then at 2 is set to 2 and walks on from there. PathDist keeps the
	/// minimum across every start tile.
	/// </summary>
	public void FindFurthestTileImpl(Dictionary<ApproachTile, int> visited, int currentDist)
	{
		//we already visited with a shorter dist
		if (visited.ContainsKey(this) && visited[this] < currentDist)
		{
			return;
		}
		
		if (PathDist < currentDist)
		{
			return;
		}
		PathDist = currentDist;
		
		visited[this] = currentDist;
		
		foreach (ApproachTile neighbor in Neighbors)
		{
			if (neighbor != null && neighbor.PathMode)
			{
				neighbor.FindFurthestTileImpl(visited, currentDist + 1);
			}
		}
	}

	public bool HasBuilding()
	{
		// Asks each build grid the manager collected; returns false when there are none.
		foreach (BuildGrid bg in manager.buildGrids)
		{
			if (bg.BuildingExistsAt(this.gameObject))
			{
				return true;
			}
		}
		
		return false;
	}

	private void GetBaseAdjacentTiles(List<ApproachTile> tileList)
	{
		if (bAdjacentToBase)
		{
			// Keeps the list sorted by x descending, then by z descending at equal x, so encoding
			// and decoding visit the base-adjacent tiles in the same order.
			for (int i = 0; i < tileList.Count; ++i)
			{
				if (tileList[i].transform.position.x == transform.position.x)
				{
					if (tileList[i].transform.position.z < transform.position.z)
					{
						tileList.Insert(i, this);
						return;
					}
				}
				else if (tileList[i].transform.position.x < transform.position.x)
				{
					tileList.Insert(i, this);
					return;
				}
			}
			tileList.Add(this);
		}
	}

	private void BuildAIPaths(GameObject container)
	{
		// Only spawner tiles build paths. Nodes are created under a spawner prefab, one per step,
		// and each node is added to every AttackerSpawnPoint.
		if (!IsSpawner)
		{
			return;
		}
		
		GameObject spawner = NGUITools.AddChild(container, manager.SpawnerPrefab);
		spawner.BroadcastMessage("SetPathGrid", manager.PathGrid);
		spawner.BroadcastMessage("SetOwningTile", this.gameObject);
		
		AttackerSpawnPoint[] pathingAttackerSpawner = spawner.GetComponentsInChildren<AttackerSpawnPoint>();
		
		spawner.transform.position = transform.position;
		
		//track my neighbors
		bool bFirstCorrectPosition = false;
		int nextDist = PathDist;
		ApproachTile nextTile = this;
		
		// Each step moves to the neighbor with the lowest PathDist below the current one; non-path
		// tiles keep 1000000 from CheckForSpawner, so they are not chosen.
		while (!nextTile.bAdjacentToBase)
		{
			foreach (ApproachTile neighbor in nextTile.Neighbors)
			{
				if (neighbor == null)
				{
					continue;
				}
				
				if (neighbor.PathDist < nextDist)
				{
					nextDist = neighbor.PathDist;
					nextTile = neighbor;
				}
			}
			
			GameObject pathNode = NGUITools.AddChild(spawner, manager.PathNodePrefab);
			foreach (AttackerSpawnPoint ass in pathingAttackerSpawner)
			{
				ass.PathNodes.Add(pathNode);
			}
			if (!bFirstCorrectPosition)
			{
				Vector3 direction = nextTile.transform.position - transform.position;
				// y is zeroed so the spawner turns only horizontally toward its first step.
				direction.y = 0;
				spawner.transform.rotation = Quaternion.LookRotation(direction);
				bFirstCorrectPosition = true;
			}
			
			Vector3 newPos = nextTile.transform.position;
			newPos.y += 1f;
			pathNode.transform.position = newPos;
		}
		
		//add a final point outside the map
		GameObject borderPathNode = NGUITools.AddChild(spawner, manager.PathNodePrefab);
		foreach (AttackerSpawnPoint ass in pathingAttackerSpawner)
		{
			ass.PathNodes.Add(borderPathNode);
		}
		Vector3 outsidePos = nextTile.GetBaseBorderPos();
		outsidePos.y += 1.0f;
		borderPathNode.transform.position = outsidePos;
		
		container.BroadcastMessage("StartShowPathNode");
	}

	public void EncodePath(Dictionary<ApproachTile, bool> visited, List<byte> connections)
	{
		// Writes one mask per path tile, depth-first, with bit i set for a path or base on side i.
		// For example, base behind (2) and path forward (0) give 0101, which is 5. A non-path
		// base-adjacent tile writes 0, and any other non-path tile writes nothing.
		if (visited.ContainsKey(this))
		{
			return;
		}
		visited.Add(this, true);

		if (!PathMode)
		{
			if (bAdjacentToBase)
			{
				connections.Add(0);
			}
			return;
		}

		byte neighbors = (byte)0;
		for (byte i = 0; i < 4; ++i)
		{
			if (HasPathNeighbor(i))
			{
				neighbors |= (byte) (1 << i);
			}
		}

		connections.Add(neighbors);
		for (int i = 0; i < 4; ++i)
		{
			// Recurses only into sides named in the mask, in order 0 to 3, and DecodePath must
			// follow the same order. The base side has a null slot and is skipped.
			if ( (neighbors & (1 << i)) != 0 && Neighbors[i] != null)
			{
				Neighbors[i].EncodePath(visited, connections);
			}
		}
	}

	public void DecodePath(Dictionary<ApproachTile, bool> visited, List<byte> connections)
	{
		if (visited.ContainsKey(this))
		{
			return;
		}
		visited.Add(this, true);

		// Types are not updated here; the manager broadcasts UpdateType after decoding.
		PathMode = true;

		// Consumes masks from the front, in the order EncodePath produced them.
		byte neighbors = connections[0];
		connections.RemoveAt(0);
		for (int i = 0; i < 4; ++i)
		{
			if ( (neighbors & (1 << i)) != 0 && Neighbors[i] != null)
			{
				Neighbors[i].DecodePath(visited, connections);
			}
		}
	}

	private void ResetTilesForLoad()
	{
		// Clears each tile before a load; SetType schedules the visual only if the type changes.
		PathMode = false;
		SetType(ApproachTileManager.TileTypes.NOTPATH);
	}
}
