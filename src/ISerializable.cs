using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// generic factory-factory
public delegate ISerializable CreateObjectDel(int index);

/// <summary>
/// OUT writes data and IN reads it; every call on the context goes in the direction set by this
/// mode.
/// </summary>
public enum ESerializeMode { OUT, IN }
public interface ISerializeContext
{
	ESerializeMode SerializeMode { get; }

	// basic type support
	bool SerializeValue<T>(string name, ref T val, bool missingIsError=true);
	// list type support
	bool SerializeList<T>(string name, ref IList<T> val, bool bLogFailure=true);
	// single object support
	bool SerializeObject(string name, ISerializable val, bool missingIsError=true);
	// list of object O types with list of serialized type T constructor
	bool SerializeObjectList<T>(string name, ref IList<T> val, CreateObjectDel createObjectDel, bool missingIsError=true) where T:ISerializable;
	
	// used for migrating clan data from SetClanData -> PlayerData
	bool SerializeGameObjectList(string name, IList<GameObject> val, bool bLogFailure=true);

	// for cleanup code that may have to iterate through every node in the set for data retention of unknown
	// data members
	bool GetNames(out IList<string> names);
}

// Lets callers name the object's type: ctx.SerializeObject<T>(name, obj).
public static class SerializeContextExtensions
{
	public static bool SerializeObject<T>(this ISerializeContext ctx, string name, T val, bool bLogFailure=true) where T:ISerializable
	{
		return ctx.SerializeObject(name, val, bLogFailure);
	}
}

public interface ISerializable
{
	// used to serialize between different runs, we want the ability to change names
	// of variables without breaking the implementation
	bool Serialize(ISerializeContext ctx);
	// used for debugging and logging
	string SerializedName { get; }
	// because deserialize is a many step process, we want to be able to propagate the error
	// and be able to test for it earlier on an if basis instead of exceptions
	// this allow us to selectively ignore problems with updated serialized copies
	bool SerializedDataMissingIsError { get; }
	/// <summary>
	/// Signifies whether an object implementing this interface should be 
	/// serialized out to server.
	/// </summary>
	bool CanSerializeOut { get; }
}
