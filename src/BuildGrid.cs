/*
 * Tracks which GameObject occupies each cell of a Width by Height grid laid over this object's
 * local square from -5 to 5 on x and z, and answers placement queries against it. A world position
 * becomes a cell in three steps: it is shifted by 5, scaled by 0.1 into a 0 to 1 range, then
 * multiplied by Width or Height. GetGridPosition reverses this to snap a block's centre back to
 * world space. CanPlaceOnGrid and FindNearestValidPlacement pick a start cell and test it with
 * IsInBounds and IsGridClear, and PlaceOnGrid then writes the object into every covered cell.
 * Blockers claim cells from their bounds through GetBlockerPosition and AddBlocker, and release
 * them with RemoveBlocker. A lock set by the OnUnlockLevel message makes IsGridClear and the
 * placement queries return false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static UberNet;

public partial class BuildGrid : MonoBehaviour, ICardTarget
{
	/// <summary>
	/// Cell counts along local x and z. The grid always spans 10 local units on each axis, so one
	/// cell is 10/Width units wide.
	/// </summary>
	public int Width;
	public int Height;
	/// <summary>
	/// Handed to the Player's BuildingConstructionUI in Start.
	/// </summary>
	public GameObject[] BuildingTypes;
	
	/// <summary>
	/// Changed only through SetBuildMode and read through IsBuilding.
	/// </summary>
	private bool bIsBuilding;
	/// <summary>
	/// Indexed [x, z], where null means the cell is free. An object covering several cells is
	/// stored in each of them, so removal compares cells by reference.
	/// </summary>
	protected GameObject[,] GridData;
	
	public int UnlockLevelRequired;
	/// <summary>
	/// Set only by OnUnlockLevel, so the grid starts unlocked until a level message arrives.
	/// </summary>
	protected bool bIsLocked {get; private set;}
	
	protected virtual void Start()
	{
		// OnEnable runs before Start and may already have allocated the array, and blockers may
		// have filled it. The null check keeps that content instead of replacing it.
		if (GridData == null)
		{
			GridData = new GameObject[Width, Height];
		}
		if (renderer != null)
		{
			renderer.enabled = false;
		}
		
		bIsBuilding = false;
		// Expects an object named "Player" that carries a BuildingConstructionUI.
		BuildingConstructionUI buildUI = GameObject.Find("Player").GetComponent<BuildingConstructionUI>();
		buildUI.ReceiveBuildGridBuildingList(this, BuildingTypes);
	}

	protected virtual void OnEnable()
	{
		if (GridData == null)
		{
			GridData = new GameObject[Width, Height];
		}
	}
	
	public void SetBuildMode(bool bEnable)
	{
		// While locked, calls are ignored and the grid keeps its previous mode.
		if (bIsLocked == true)
			return;
		bIsBuilding = bEnable;
	}

	/// <summary>
	/// Clamp(7, 0, 5) gives 5 and Clamp(-2, 0, 5) gives 0. Both tests compare the original value,
	/// and the min test comes last.
	/// </summary>
	public static T Clamp<T>( T value, T min, T max) where T : System.IComparable<T>
	{
	    T result = value;
	    if(value.CompareTo(max) > 0)
	        result = max;
	    if(value.CompareTo(min) < 0)
	        result = min;
	    return result;
	}

	/// <summary>
	/// When both bValidateBounds and bCheckingOverlaps are set, the result comes from the relaxed
	/// bounds test alone, and occupied cells are not checked.
	/// </summary>
	public bool CanPlaceOnGrid(Vector3 position, int BuildingWidth,
		int BuildingHeight, out Vector3 GridPosition, out int targetCellX,
		out int targetCellZ, bool bValidateBounds = false, bool bCheckingOverlaps = false, StringWrapper reason = null)
	{
		if (CanPlaceOnGridCalculatePosition(position, BuildingWidth, BuildingHeight, out GridPosition, out targetCellX, out targetCellZ, bValidateBounds, bCheckingOverlaps) == false) return false;

		if (bValidateBounds == true)
		{
			if (bCheckingOverlaps)
			{
				// This test only requires the block's middle cell to be near the grid. For Width
				// 10 and BuildingWidth 4 it accepts a start cell from -2 to 8.
				if (((targetCellX + (BuildingWidth / 2)) < 0) || (targetCellX > (Width - (BuildingWidth / 2))) || ((targetCellZ + (BuildingHeight / 2)) < 0) || (targetCellZ > (Height - (BuildingHeight / 2))))
				{
					return false;
				}
				return true;
			}
			else
			{
				// This test matches IsInBounds, which the position step has already applied when
				// bValidateBounds is set.
				if (targetCellX < 0 || targetCellX > (Width - BuildingWidth) || targetCellZ < 0 || targetCellZ > (Height - BuildingHeight))
				{
					return false;
				}
			}
		}

		// When the call fails because of an occupant, IsGridClear writes the cause into reason.
		return IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, false, reason);
	}

	/// <summary>
	/// Unlike the first overload, this one always goes on to check cells once the position step
	/// passes. inBounds tells the caller which step failed, and a locked grid reports inBounds as
	/// false.
	/// </summary>
	public bool CanPlaceOnGrid(Vector3 position, int BuildingWidth,
		int BuildingHeight, out bool inBounds, out Vector3 GridPosition, out int targetCellX,
		out int targetCellZ, bool bValidateBounds = false, bool bCheckingOverlaps = false, StringWrapper reason = null)
	{
		inBounds = false;
		if (CanPlaceOnGridCalculatePosition(position, BuildingWidth, BuildingHeight, out GridPosition, out targetCellX, out targetCellZ, bValidateBounds, bCheckingOverlaps) == false) return false;
		inBounds = true;
		return IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, false, reason);
	}

	/// <summary>
	/// Finds the cell block whose centre is nearest the world position (the conversion of
	/// FindNearestValidPlacement) and its snapped world position. Without bValidateBounds the block
	/// is clamped onto the grid; with it a block off the grid is refused, and bCheckingOverlaps
	/// relaxes that to its centre cell. A locked grid refuses every position.
	/// </summary>
	private bool CanPlaceOnGridCalculatePosition(Vector3 position, int BuildingWidth, int BuildingHeight,
		out Vector3 GridPosition, out int targetCellX, out int targetCellZ, bool bValidateBounds, bool bCheckingOverlaps)
	{
		// Convert to grid based coordinates, (0,1) across the grid
		var localGridPos = transform.InverseTransformPoint(position);
		// These steps map local -5 to 5 onto 0 to 1. For example, a local x of 2.5 becomes 7.5 and
		// then 0.75.
		localGridPos += Vector3.forward * 5.0f;
		localGridPos += Vector3.right * 5.0f;
		localGridPos *= 0.1f;

		// The block's centre sits at cell + size/2, so the nearest start cell is rounded from there.
		targetCellX = Mathf.FloorToInt(localGridPos.x * Width - (BuildingWidth / 2f) + 0.5f);
		// The same rounding applies on z. For example, with Height 10, BuildingHeight 3 and a
		// normalised z of 0.55, the sum is 5.5 - 1.5 + 0.5 = 4.5, which floors to 4. The block
		// then covers cells 4 to 6 with its centre at 5.5, the closest centre to the point.
		targetCellZ = Mathf.FloorToInt(localGridPos.z * Height - (BuildingHeight / 2f) + 0.5f);
		// Without bounds validation, the block is pushed fully onto the grid instead of being
		// refused.
		if (bValidateBounds == false)
		{
			targetCellX = Clamp(targetCellX, 0, Width - BuildingWidth);
			targetCellZ = Clamp(targetCellZ, 0, Height - BuildingHeight);
		}
		// The snapped position is set before the lock and bounds checks, so callers always get a
		// preview position.
		GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);

		if (bIsLocked == true)
		{
			return false;
		}
		if (bValidateBounds == true)
		{
			if (bCheckingOverlaps)
			{
				return !(((targetCellX + (BuildingWidth / 2)) < 0) || (targetCellX > (Width - (BuildingWidth / 2))) || ((targetCellZ + (BuildingHeight / 2)) < 0) || (targetCellZ > (Height - (BuildingHeight / 2))));
			}
			return IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
		}
		return true;
	}

	/// <summary>
	/// Takes a point already in the grid's local space, with no InverseTransformPoint. It tries the
	/// nearest block first, then searches rings of cells around it.
	/// </summary>
	public bool FindNearestValidPlacement(Vector3 localNearestPoint, int BuildingWidth, int BuildingHeight, out Vector3 GridPosition, bool IgnoreBuildings = false)
	{
		// Convert to grid based coordinates
		var localGridPos = localNearestPoint;
		// Move to the center of the grid
		localGridPos += Vector3.forward * 5.0f;
		localGridPos += Vector3.right * 5.0f;
		// Multiply pos by 10 then divide by 100 - resize grid back to 10 x 10
		localGridPos *= 0.1f;
		// Move to the center of the grid
		localGridPos[0] += 0.5f/Width;
		// Adding half a cell before the later int truncation rounds to the nearest block. With
		// Width 10, a normalised x of 0.46 becomes 0.51, and for BuildingWidth 2 the start cell is
		// (int)(5.1 - 1) = 4. Cells 4 and 5 are centred at 5, which is nearer to 4.6 than the
		// centre of cells 3 and 4.
		localGridPos[2] += 0.5f/Height;
		// for safety clamp the range between (0,1)
		localGridPos[0] = Clamp(localGridPos.x, 0, 1);
		// Clamping puts a point outside the grid onto its nearest edge.
		localGridPos[2] = Clamp(localGridPos.z, 0, 1);

		// now convert this to the CellX and CellZ
		int targetCellX = Clamp((int)(localGridPos.x*Width - (BuildingWidth / 2f)), 0, Width - BuildingWidth); // this is xCell
		int startCellX = targetCellX;
		int targetCellZ = Clamp((int)(localGridPos.z*Height - (BuildingHeight / 2f)), 0, Height - BuildingHeight); // this is zCell
		// The start cell is kept as the centre of the search rings.
		int startCellZ = targetCellZ;
		if (IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight) && IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, IgnoreBuildings))
		{
			GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
			// A clear block was found, but a locked grid still returns false while GridPosition
			// holds the snapped block.
			return !bIsLocked;
		}

		// OK we didn't land right where we clicked, lets try around
		// let's do a spiral out and around.
		bool bKeepLooking = true;
		// Ring radius runs up to the larger grid dimension. The search stops early when a whole
		// ring has no in-bounds block.
		int maxBound = Width > Height ? Width : Height;
		// Ring i walks four diagonal legs. They go from (x-i, z) to (x, z+i), then to (x+i, z),
		// then to (x, z-i), and back to (x-i, z). Together they test the 4i start cells at
		// Manhattan distance i.
		for (int i = 1; (i < maxBound) && bKeepLooking; ++i)
		{
			// This flag is set again by any in-bounds candidate in the ring.
			bKeepLooking = false;

			// x and z positions we want to try
			targetCellX = startCellX - i;
			targetCellZ = startCellZ;

			// start Right
			while (targetCellX < startCellX)
			{
				if (IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight))
				{
					bKeepLooking = true;
					if (IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, IgnoreBuildings))
					{
						GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
						return !bIsLocked;
					}
				}
				targetCellX += 1;
				targetCellZ += 1;
			}
			// Going up
			while (targetCellZ > startCellZ)
			{
				if (IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight))
				{
					bKeepLooking = true;
					if (IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, IgnoreBuildings))
					{
						GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
						return !bIsLocked;
					}
				}
				targetCellX += 1;
				--targetCellZ;
			}
			// Going left
			while (targetCellX > startCellX)
			{
				if (IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight))
				{
					bKeepLooking = true;
					if (IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, IgnoreBuildings))
					{
						GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
						return !bIsLocked;
					}
				}
				--targetCellX;
				--targetCellZ;
			}
			// Going Down
			while (targetCellZ < startCellZ)
			{
				if (IsInBounds(targetCellX, targetCellZ, BuildingWidth, BuildingHeight))
				{
					bKeepLooking = true;
					if (IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight, IgnoreBuildings))
					{
						GridPosition = GetGridPosition(targetCellX, targetCellZ, BuildingWidth, BuildingHeight);
						return !bIsLocked;
					}
				}
				--targetCellX;
				++targetCellZ;
			}
		}

		// With no clear block found, GridPosition falls back to the snapped start block.
		GridPosition = GetGridPosition(startCellX, startCellZ, BuildingWidth, BuildingHeight);
		return false;
	}
	
	/// <summary>
	/// For example, with Width 10, cell 4 and BuildingWidth 3, the result is (4 + 1.5) / 10 = 0.55,
	/// scaled to 5.5, minus 5, giving a local x of 0.5. y is 0 in local space before the transform.
	/// </summary>
	public Vector3 GetGridPosition(int targetCellX, int targetCellZ, int BuildingWidth, int BuildingHeight)
	{
		Vector3 GridPosition = new Vector3(0,0,0);
		GridPosition[0] = (targetCellX+(BuildingWidth/2.0f))/(float)Width;
		GridPosition[0] *= 10.0f; // bring it back to the scale of (0-10, 0-10) i.e. the size of our grid in world space (for now)
		GridPosition[0] -= 5.0f;
		
		GridPosition[1] = 0;
		
		GridPosition[2] = (targetCellZ+(BuildingHeight/2.0f))/(float)Height;
		GridPosition[2] *= 10.0f; // bring it back to the scale of (0-10, 0-10) i.e. the size of our grid in world space (for now)
		GridPosition[2] -= 5.0f;
		
		GridPosition = transform.TransformPoint(GridPosition);
		return GridPosition;
	}
	
	/// <summary>
	/// The whole block must fit on the grid. For Width 10 and BuildingWidth 3, start cells 0 to 7
	/// pass.
	/// </summary>
	private bool IsInBounds(int targetCellX, int targetCellZ, int BuildingWidth, int BuildingHeight)
	{
		return (targetCellX >= 0 && targetCellX <= (Width - BuildingWidth) && targetCellZ >= 0 && targetCellZ <= (Height - BuildingHeight));
	}
	
	/// <summary>
	/// Reads GridData without a bounds check, so the block must lie inside the grid. It stops at
	/// the first occupied cell, scanning x-major. reason is left untouched if that occupant has
	/// neither BuildingPlacement nor BuildGridBlocker.
	/// </summary>
	protected virtual bool IsGridClear(int targetCellX, int targetCellZ, int BuildingWidth, int BuildingHeight, bool IgnoreBuildings = false, StringWrapper reason = null)
	{
		if (bIsLocked == true)
		{
			return false;
		}
		
		// check if the grid is empty
		for (int i = targetCellX; i < targetCellX + BuildingWidth; ++i)
		{
			for (int j = targetCellZ; j < targetCellZ + BuildingHeight; ++j)
			{
				if(GridData[i, j] != null)
				{
					if (reason != null)
					{
						if(GridData[i, j].GetComponent<BuildingPlacement>() != null)
						{
							reason.str = "BuildingPlacementOverlap";
						}
						else
						if(GridData[i, j].GetComponent<BuildGridBlocker>() != null)
						{
							// The text depends on the blocker's bAllowWalls flag.
							reason.str = GridData[i, j].GetComponent<BuildGridBlocker>().bAllowWalls ? "BuildGridBlockerPath" : "BuildGridBlockerLocked";
						}
					}
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// With bIgnoreOtherObjects set, existing occupants are overwritten and the lock is not
	/// consulted. The loops stop at Width and Height, so a block reaching past the far edge is cut
	/// off there.
	/// </summary>
	public bool PlaceOnGrid(GameObject obj, int targetCellX, int targetCellZ, int BuildingWidth, int BuildingHeight, bool bIgnoreOtherObjects = false)
	{
		if (bIgnoreOtherObjects || IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight) )
		{
			for (int i = targetCellX; i < targetCellX + BuildingWidth && i < Width; ++i)
			{
				for (int j = targetCellZ; j < targetCellZ + BuildingHeight && j < Height; ++j)
				{
					GridData[i, j] = obj;
				}
			}
			return true;
		}
		return false;
	}
	
	public bool IsBuilding()
	{
		return bIsBuilding;
	}
	
	/// <summary>
	/// Bounds come from an enabled collider, otherwise from the renderer, otherwise the method
	/// returns false. A precision of -0.1 trims a tenth of a cell from each side. Only occupants
	/// that carry BuildingInfo count.
	/// </summary>
	public bool BuildingExistsAt(GameObject g)
	{
		Bounds buildingBounds;
		if (g.collider != null && g.collider.enabled == true)
		{
			buildingBounds = g.collider.bounds;
		}
		else if (g.renderer != null)
		{
			buildingBounds = g.renderer.bounds;
		}
		else
		{
			return false;
		}

		int CellXMin;
		int CellZMin;
		int CellXMax;
		int CellZMax;
		if (GetBlockerPosition(g, buildingBounds, -0.1f, out CellXMin, out CellXMax, out CellZMin, out CellZMax))
		{
			// The Max values are inclusive here, as in AddBlocker.
			for (int i = CellXMin; i <= CellXMax; i++)
			{
				for (int j = CellZMin; j <= CellZMax; j++)
				{
					if (GridData[i, j] != null && GridData[i, j].GetComponent<BuildingInfo>() != null)
					{
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Corners are g's transform position plus or minus the bounds extents, converted to cells. A
	/// negative precision shrinks the range and a positive one widens it before truncation. The
	/// method returns false when the range lies wholly off the grid.
	/// </summary>
	protected bool GetBlockerPosition(GameObject g, Bounds b, float precision, out int CellXMin, out int CellXMax, out int CellZMin, out int CellZMax)
	{
		var xMin = g.transform.position - b.extents;
		xMin = transform.InverseTransformPoint(xMin);
		var xMax = g.transform.position + b.extents;
		xMax = transform.InverseTransformPoint(xMax);
		
		// Move to the center of the grid
		xMin += Vector3.forward * 5.0f;
		xMin += Vector3.right * 5.0f;
		// Multiply pos by 10 then divide by 100 - resize grid back to 10 x 10
		xMin *= 0.1f;
		
		// Move to the center of the grid
		xMax += Vector3.forward * 5.0f;
		xMax += Vector3.right * 5.0f;
		// Multiply pos by 10 then divide by 100 - resize grid back to 10 x 10
		xMax *= 0.1f;
		
		// For example, with Width 10, a local x from -1 to 1 normalises to 0.4 to 0.6. With
		// precision -0.3, CellXMin is (int)(4.3) = 4 and CellXMax is (int)(5.7) = 5.
		CellXMin = (int)(xMin.x * Width - precision);
		CellXMax = (int)(xMax.x * Width + precision);
		CellZMin = (int)(xMin.z * Height - precision);
		CellZMax = (int)(xMax.z * Height + precision);

		if (CellXMin >= Width)
			return false;
		if (CellXMax < 0)
			return false;
		if (CellZMin >= Height)
			return false;
		if (CellZMax < 0)
			return false;

		// A range that only partly overlaps the grid is clamped to valid cells.
		CellXMin = Clamp<int>(CellXMin, 0, Width-1);
		CellXMax = Clamp<int>(CellXMax, 0, Width-1);
		CellZMin = Clamp<int>(CellZMin, 0, Height-1);
		CellZMax = Clamp<int>(CellZMax, 0, Height-1);

		return true;
	}
	
	/// <summary>
	/// The max cell is inclusive, so the size is max - min + 1. Cells are written with the ignore
	/// flag, overwriting any occupant even on a locked grid.
	/// </summary>
	public virtual void AddBlocker(GameObject g, Bounds b, float precision)
	{
		int CellXMin;
		int CellZMin;
		int CellXMax;
		int CellZMax;
		if (GetBlockerPosition(g, b, precision, out CellXMin, out CellXMax, out CellZMin, out CellZMax))
		{
			PlaceOnGrid(g, CellXMin, CellZMin, (CellXMax - CellXMin) + 1, (CellZMax - CellZMin) + 1, true);
		}
	}
	
	/// <summary>
	/// Scans every cell, because one object can occupy any number of them.
	/// </summary>
	public virtual void RemoveBlocker(GameObject g)
	{
		for (int i = 0; i < Width; i++)
		{
			for (int j = 0; j < Height; j++)
			{
				if(GridData[i,j] == g)
				{
					GridData[i,j] = null;
				}
			}
		}
	}
	
	void OnDrawGizmos()
	{
		DrawGridDataGizmos();
	}
	
	/// <summary>
	/// Draws a wire cube at the centre of each occupied cell, using the same mapping as
	/// GetGridPosition.
	/// </summary>
	protected void DrawGridDataGizmos()
	{
		if (GridData != null)
		{
			// The cube size
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
					if (GridData[i, j] != null)
					{
						// For example, with Width 10, cell 0 is drawn at local x -4.5.
						float x = 10.0f * (i + 0.5f)/Width - 5.0f;
						float z = 10.0f * (j + 0.5f)/Height - 5.0f;
						
						Vector3 pos = new Vector3(x, 0.0f, z);
						pos = transform.TransformPoint(pos);
						
						Gizmos.DrawWireCube(pos, new Vector3(1.0f, 3.0f, 1.0f));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Replaces the array, dropping all buildings and blockers at once.
	/// </summary>
	public virtual void EmptyGrid()
	{
		GridData = new GameObject[Width, Height];
	}
	
	/// <summary>
	/// The grid is locked when level is below UnlockLevelRequired. For example, with a requirement
	/// of 3, level 2 locks the grid and level 3 unlocks it.
	/// </summary>
	void OnUnlockLevel(int level)
	{
		if (level >= UnlockLevelRequired)
		{
			bIsLocked = false;
		}
		else
		{
			bIsLocked = true;
		}
	}

	/// <summary>
	/// These ICardTarget members have empty bodies, so targeting the grid with a card changes
	/// nothing.
	/// </summary>
	public void SetCardTarget(CardBaseUsage usage)
	{

	}
	public void ClearCardTarget(CardBaseUsage usage)
	{

	}
	public void UseCardOn(CardBaseUsage usage)
	{

	}
	
	/// <summary>
	/// Each returned pair is a single clear (x, z) cell, tested through the virtual IsGridClear.
	/// The list is empty while the grid is locked.
	/// </summary>
	public List<KeyValuePair<int, int>> GetEmptySpots()
	{
		List<KeyValuePair<int, int>> empty = new List<KeyValuePair<int, int>>();
		for (int i=0; i<Width;++i)
		for (int j=0; j<Height;++j)
		if (this.IsGridClear(i, j, 1, 1))
		{
			empty.Add(new KeyValuePair<int, int>(i, j));
		}
		return empty;
	}
}
