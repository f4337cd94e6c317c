/// <summary>
/// Build grid path.
/// </summary>
using UnityEngine;
using System;
using System.Collections.Generic;
using static UberNet;

/// <summary>
/// Buildings may be placed only on cells that a blocker has marked in PathData; GridData still
/// tracks occupants.
/// </summary>
public class BuildGridPath : BuildGrid
{
	private GameObject[,] PathData;

	// Use this for initialization
	protected override void Start ()
	{
		if (PathData == null)
		{
			PathData = new GameObject[Width, Height];
		}
		base.Start();
	}

	protected override void OnEnable()
	{
		if (PathData == null)
		{
			PathData = new GameObject[Width, Height];
		}
		base.OnEnable();
	}

	protected override bool IsGridClear(int targetCellX, int targetCellZ, int BuildingWidth, int BuildingHeight, bool IgnoreBuildings = false, StringWrapper reason = null)
	{
		if (bIsLocked == true)
			return false;

		// With IgnoreBuildings, occupied cells are skipped but path cells are still required.
		if (base.IsGridClear(targetCellX, targetCellZ, BuildingWidth, BuildingHeight) || IgnoreBuildings)
		{
			// ok check for path positions
			for (int i = targetCellX; i < targetCellX + BuildingWidth; ++i)
			{
				for (int j = targetCellZ; j < targetCellZ + BuildingHeight; ++j)
				{
					if (PathData[i, j] == null)
					{
						if (reason != null)
							reason.str = "BuildingPlacementPathOnly";

						return false;
					}
				}
			}
			return true;
		}
		if (reason != null)
			reason.str = "BuildingPlacementOverlap";

		return false;
	}

	/// <summary>
	/// Fills PathData, not GridData, so blockers here make cells buildable and walkable.
	/// </summary>
	public override void AddBlocker(GameObject g, Bounds b, float precision)
	{
		int CellXMin;
		int CellZMin;
		int CellXMax;
		int CellZMax;
		if (GetBlockerPosition(g, b, precision, out CellXMin, out CellXMax, out CellZMin, out CellZMax))
		{
			int i1 = CellXMin;
			int j1 = CellZMin;
			int w = (CellXMax - CellXMin) + 1;
			int h = (CellZMax - CellZMin) + 1;


			// check if the blocker location is empty
			for (int i = i1; i < i1 + w; ++i)
			{
				for (int j = j1; j < j1 + h; ++j)
				{
					PathData[i, j] = g;
				}
			}
		}
	}

	public override void RemoveBlocker(GameObject g)
	{
		for (int i = 0; i < Width; i++)
		{
			for (int j = 0; j < Height; j++)
			{
				if (PathData[i, j] == g)
				{
					PathData[i, j] = null;
				}
				if (GridData[i, j] == g)
				{
					GridData[i, j] = null;
				}
			}
		}
	}

	public override void EmptyGrid()
	{
		base.EmptyGrid();
		PathData = new GameObject[Width, Height];
	}

	void OnDrawGizmos()
	{
		DrawPathDataGizmos();
	}

	private void DrawPathDataGizmos()
	{
		if (PathData != null)
		{
			// The cube size
			for (int i = 0; i < Width; ++i)
			{
				for (int j = 0; j < Height; ++j)
				{
					if (PathData[i, j] != null)
					{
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

	private void GetGridCoords(Vector3 worldPos, out int gridX, out int gridZ)
	{
		var gridPos = transform.InverseTransformPoint(worldPos);
		// Move to the center of the grid
		gridPos += Vector3.forward * 5.0f;
		gridPos += Vector3.right * 5.0f;
		// Multiply pos by 10 then divide by 100 - resize grid back to 10 x 10
		gridPos *= 0.1f;

		gridX = (int)((float)gridPos.x * Width);
		gridZ = (int)((float)gridPos.z * Height);
	}

	private Vector3 GetWorldCoordinates(int gridX, int gridZ, int width)
	{
		Vector3 pos = new Vector3(0, 0, 0);
		// Integer division: a width of 3 offsets by 1, not 1.5.
		pos[0] = (float)(gridX + (width / 2));
		// this works for non rectangular grids, but may be offset
		// so that the part of the pos that is on the edge will become -5
		pos[0] /= (float)Width;
		pos[0] *= 10.0f; // bring it back to the scale of (0-10, 0-10) i.e. the size of our grid in world space (for now)
		pos[0] -= 5.0f;

		pos[1] = 0;

		// Z also uses width, since units have square footprints.
		pos[2] = (float)(gridZ + (width / 2));
		pos[2] /= (float)Height;
		pos[2] *= 10.0f; // bring it back to the scale of (0-10, 0-10) i.e. the size of our grid in world space (for now)
		pos[2] -= 5.0f;

		return transform.TransformPoint(pos);
	}

	/// <summary>
	/// The name reads backwards: it returns true when the square is all path cells and has no live
	/// Attackable, so it is passable. A footprint off the grid throws and ends up counted as
	/// blocked.
	/// </summary>
	private bool CanMoveTo(Vector2 dest, int width, out GameObject blocker)
	{
		blocker = null;
		bool bCanMove = false;
		try
		{
			for (int i = (int)dest.x; i < (int)dest.x + width; ++i)
			{
				for (int j = (int)dest.y; j < (int)dest.y + width; ++j)
				{
					if (GridData[i,j] != null)
					{
						Attackable att = GridData[i,j].GetComponent<Attackable>();
						if (att != null && att.CurrentHealth > 0)
						{
							blocker = GridData[i,j];
							return false;
						}
					}
					if (PathData[i,j] == null)
					{
						bCanMove = true;
					}
				}
			}
		}
		catch (Exception)
		{
			bCanMove = true;
		}
		return !bCanMove;
	}

	private bool CanMoveTo(Vector2 dest, int width)
	{
		GameObject blocker;
		return CanMoveTo(dest, width, out blocker);
	}

	public GameObject FindPathThroughGrid(Vector3 start, Vector3 dest, int width, int maxSide, int maxDepth, out List<Vector3> outPath)
	{
		// Footprints are at least 2 cells, so a half-width step always moves at least one cell.
		if (width < 2)
			width = 2;

		int startX, startY;
		GetGridCoords(start, out startX, out startY);

		int endX, endY;
		GetGridCoords(dest, out endX, out endY);

		// Shifts the start so the unit's square is centred on its cell.
		startX -= (width / 2);
		startY -= (width / 2);

		var path = new List<Vector2>();

		var deltaX = endX - startX;
		var deltaY = endY - startY;

		// go directly through the grid if we don't cross that axis
		var cur = new Vector2((float)startX, (float)startY);
		Vector2 inc1;
		var pos1 = cur;
		Vector2 inc2;
		// The major axis of travel is the primary direction; the other axis is used for
		// side-stepping.
		if (Mathf.Abs(deltaX) > Mathf.Abs(deltaY))
		{
			// Go to x
			if (deltaX > 0)
			{
				inc1 = new Vector2(1, 0);
				inc2 = new Vector2(0, 1);
			}
			else
			{
				// go + 1 to -X
				inc1 = new Vector2(-1, 0);
				inc2 = new Vector2(0, 1);
			}
		}
		else
		{
			// do z
			if (deltaY > 0)
			{
				inc1 = new Vector2(0, 1);
				inc2 = new Vector2(1, 0);
			}
			else
			{
				// go + 1 to -X
				inc1 = new Vector2(0, -1);
				inc2 = new Vector2(1, 0);
			}
		}

		GameObject blocker = null;

		// depth of search
		for (; maxDepth > 0; --maxDepth)
		{
			// stop once the destination is reached along the primary direction
			if (Vector2.Dot(new Vector2(endX - (width / 2), endY - (width / 2)) - pos1, inc1) <= 0)
				break;
			// check unit width front of start in the primary direction
			if (CanMoveTo(pos1 + inc1 * width, width, out blocker))
			{
				pos1 = pos1 + (inc1 * (float)width) * 0.5f;
				path.Add(pos1);
			}
			else
			{
				var pos2 = pos1;
				bool bFoundAPath = false;
				// check the vertical sides
				for (int j = 0; j < 2 && !bFoundAPath; ++j)
				{
					for (int s = 0; s < maxSide && !bFoundAPath; ++s)
					{
						pos2 = pos1 + inc2 * (float)s;
						// we are checking the unit width in all the directions
						if (CanMoveTo(pos2, width))
						{
							if (CanMoveTo(pos2 + inc1, width))
							{
								pos2 = pos2 + (inc2 * (float)(width / 2));
								path.Add(pos2);
								pos1 = pos2 + (inc1 * (float)width) * 0.5f;
								path.Add(pos1);
								bFoundAPath = true;
							}
						}
						else
							break;
					}
					inc2 = inc2 * -1.0f;
				}
				if (!bFoundAPath)
				{
					maxDepth = 0;
					break;
				}
			}
		}

		outPath = new List<Vector3>(path.Count);
		foreach (var p in path)
		{
			var pos = GetWorldCoordinates((int)p.x, (int)p.y, width);
			pos.y += 0.3f;
			outPath.Add(pos);
		}
		// Returns the last living obstacle CanMoveTo hit, or null; outPath holds world points
		// raised 0.3 above the grid.
		return blocker;
	}
}
