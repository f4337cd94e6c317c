using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum ESerializeMode
{
	IN,
	OUT,
}
/// <summary>
/// Called with the element index when reading an object list; the result must be castable to the
/// list's element type.
/// </summary>
public delegate ISerializable CreateObjectDel(int idx);

public interface ISerializeContext
{
	/// <summary>
	/// Lets a single Serialize method serve both directions, choosing whether to apply the values
	/// it has read.
	/// </summary>
	ESerializeMode SerializeMode { get; }

	/// <summary>
	/// On IN, val is overwritten with the stored value; on OUT it is recorded under name.
	/// </summary>
	bool SerializeValue<T>(string name, ref T val, bool bLogFailure = true);

	bool SerializeList<T>(string name, ref IList<T> val, bool bLogFailure = true);
	
	bool SerializeObject(string name, ISerializable val, bool bLogFailure = true);
	
	bool SerializeGameObjectList(string name, IList<GameObject> val, bool bLogFailure = true);
	
	bool SerializeObjectList<T>(string name, ref IList<T> val, CreateObjectDel createObjectDel, bool bLogFailure = true) where T : ISerializable;
	
	bool GetNames(out IList<string> outNames);
}

public interface ISerializable
{
	//Name of this object when serialized by parent
	string SerializedName { get; }
	
	//Kicks off serialization process for this object
	bool Serialize(ISerializeContext ctx);

	//Are we going to complain if this object is missing in the source data
	bool SerializedDataMissingIsError { get; }

	//Will this object normally serialize itself
	bool CanSerializeOut { get; }
}
