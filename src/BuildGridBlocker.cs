/// <summary>
/// Build grid blocker.
/// This simply blocks the grid for the purposes of object placement.
/// </summary>

using UnityEngine;
using static UberNet;

public class BuildGridBlocker : MonoBehaviour, ISerializable
{
	
	/// <summary>
	/// A negative value shrinks the claimed cell range by 0.3 of a cell at each edge.
	/// </summary>
	public float precision = -0.3f;
	/// <summary>
	/// When false, BuildGridPath grids skip this blocker. The flag also picks the reason text in
	/// BuildGrid.IsGridClear.
	/// </summary>
	public bool bAllowWalls = true;

	#region ISerializable
	public string SerializedName { get { return "Blocker"; } }
	#endregion

	/// <summary>
	/// Each BuildGrid-tagged object is expected to carry a BuildGrid. Bounds are read once here, so
	/// a moved blocker needs RehupBlockers.
	/// </summary>
	private void OnEnable()
	{
		Bounds blockerBounds;
		if (collider != null && collider.enabled == true)
		{
			blockerBounds = collider.bounds;
		}
		else if (renderer != null)
		{
			blockerBounds = renderer.bounds;
		}
		else
		{
			print(name + ": Blocker has no bounds");
			return;
		}

		var grids = GameObject.FindGameObjectsWithTag("BuildGrid");
		foreach (GameObject grid in grids)
		{
			var bg = grid.GetComponent<BuildGrid>();
			if (bAllowWalls || bg as BuildGridPath == null)
			{
				bg.AddBlocker(gameObject, blockerBounds, precision);
			}
		}
	}
	
	/// <summary>
	/// Removes the blocker and adds it again so its cells follow its current bounds. Does nothing
	/// while the component is disabled.
	/// </summary>
	public void RehupBlockers()
	{
		if (enabled)
		{
			OnDisable();
			OnEnable();
		}
	}

	private void OnDisable()
	{
		var grids = GameObject.FindGameObjectsWithTag("BuildGrid");
		foreach (GameObject grid in grids)
		{
			var bg = grid.GetComponent<BuildGrid>();
			bg.RemoveBlocker(gameObject);
		}
	}

	#region ISerializable
	public bool Serialize(ISerializeContext ctx)
	{
		var bSuccess = true;
		bSuccess &= ctx.SerializeObject("position", new GameObjectPositionDataSerializer(this.gameObject));
		// On read, the position is restored first. Setting enabled afterwards therefore registers
		// the blocker at the loaded position when it was disabled.
		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			enabled = true;
		}
		return bSuccess;
	}

	public bool SerializedDataMissingIsError
	{
		get { return true; }
	}

	public bool CanSerializeOut
	{
		get { return true; }
	}

	#endregion ISerializable
}
