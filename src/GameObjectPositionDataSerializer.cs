/*
 * Saves and restores a GameObject's world position and rotation under the name PositionData. One
 * Serialize method serves both directions: the transform's current values are copied into locals,
 * the context either records them or replaces them with stored data, and only when reading in are
 * the locals written back to the transform.
 */
using UnityEngine;

public class GameObjectPositionDataSerializer : ISerializable
{
	public GameObject obj;

	public GameObjectPositionDataSerializer(GameObject inObj)
	{
		obj = inObj;	
	}

	public string SerializedName { get { return "PositionData"; } }
	
	public bool Serialize(ISerializeContext ctx)
	{
		bool bSuccess = true;

		float px = obj.transform.position.x;		
		float py = obj.transform.position.y;
		float pz = obj.transform.position.z;

		// SerializeValue sits before the && so every field is still attempted after an earlier one
		// fails; swapping the operands would skip the remaining fields.
		bSuccess = ctx.SerializeValue("px", ref px) && bSuccess;
		bSuccess = ctx.SerializeValue("py", ref py) && bSuccess;
		bSuccess = ctx.SerializeValue("pz", ref pz) && bSuccess;

		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			Vector3 p = new Vector3(px,py,pz);
			obj.transform.position = p;
		}

		// The raw quaternion components are stored, not Euler angles, so all four must be present
		// to rebuild the rotation.
		float rx = obj.transform.rotation.x;		
		float ry = obj.transform.rotation.y;
		float rz = obj.transform.rotation.z;
		float rw = obj.transform.rotation.w;
		
		bSuccess = ctx.SerializeValue("rx", ref rx) && bSuccess;
		bSuccess = ctx.SerializeValue("ry", ref ry) && bSuccess;
		bSuccess = ctx.SerializeValue("rz", ref rz) && bSuccess;
		bSuccess = ctx.SerializeValue("rw", ref rw) && bSuccess;

		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			Quaternion rot = new Quaternion(rx,ry,rz,rw);
			obj.transform.rotation = rot;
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
}
