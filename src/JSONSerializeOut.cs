/*
 * Builds a tree of dictionaries and lists from ISerializable objects and turns it into a JSON
 * string with MiniJSON. BeginSerializeOut pushes the root dictionary. Each SerializeX call adds an
 * entry to the dictionary on top of the stack, nested objects get a fresh dictionary pushed while
 * their Serialize runs, and EndSerializeOut pops the root and serializes it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JSONSerializeOut : ISerializeContext
{
	private Stack stack;
	
	public JSONSerializeOut()
	{
		this.stack = new Stack();
	}
	
	public bool BeginSerializeOut()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		stack.Push(dict);
		return true;
	}
	public bool EndSerializeOut(out string jsonStr)
	{
		// Succeeds only when every push since BeginSerializeOut has been matched by a pop, leaving
		// just the root; otherwise jsonStr is empty and the stack is untouched.
		if (stack.Count != 1)
		{
			jsonStr = "";
			return false;
		}

		Dictionary<string, object> dictOut = (Dictionary<string, object>)stack.Pop();
		jsonStr = MiniJSON.Json.Serialize(dictOut);
		return true;
	}

	public ESerializeMode SerializeMode { get { return ESerializeMode.OUT; } }
	
	public bool SerializeValue<T>(string name, ref T val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			// A name that is already present is not overwritten: the first value stays and false
			// is returned.
			if (!dict.ContainsKey(name))
			{
				dict.Add(name, val);
			    return true;
			}
		}
		return false;
	}

	public bool SerializeList<T>(string name, ref IList<T> val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			if (!dict.ContainsKey(name))
			{
				dict.Add(name, val);
				return true;
			}
		}
		return false;
	}
		
	public bool SerializeObject(string name, ISerializable val, bool bLogFailure = true)
	{
		// Objects that report CanSerializeOut false return false, and no entry is written for
		// them.
		if (!val.CanSerializeOut)
		{
			return false;
		}

		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			if (!dict.ContainsKey(name))
			{
				// The new dictionary is pushed and then stored under name, so it is already linked
				// into the tree while val writes into it.
				stack.Push(new Dictionary<string, object>());
				dict.Add(name, stack.Peek());
				bool bSuccess = val.Serialize(this);
				stack.Pop();
				return bSuccess;
			}
		}
		else
		{
			// When the top is a list of dictionaries, a fresh element dictionary is appended to it
			// instead of a named entry.
			IList<Dictionary<string, object>> list = obj as IList<Dictionary<string, object>>;
			if (list != null)
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				stack.Push(d);	
				list.Add (d);		
				bool bSuccess = val.Serialize(this);
				stack.Pop();
				return bSuccess;
			}
		}
		return false;
	}
	
	public bool SerializeGameObjectList(string name, IList<GameObject> val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			if (!dict.ContainsKey(name))
			{
				IList<Dictionary<string, object>> list = new List<Dictionary<string, object>>(val.Count);
				dict.Add(name, list);
				foreach(GameObject go in val)
				{
					Dictionary<string, object> d = new Dictionary<string, object>();
					list.Add (d);
					stack.Push(d);
					MonoBehaviour[] mbs = go.GetComponents<MonoBehaviour>();
					foreach (MonoBehaviour mb in mbs)
					{
						ISerializable ser = mb as ISerializable;
						if (ser != null)
						{
							// Each GameObject becomes one dictionary keyed by the SerializedName
							// of its ISerializable components, and each component's own result is
							// ignored.
							SerializeObject(ser.SerializedName, ser, true);
						}
					}
					stack.Pop();
				}
				return true;
			}
		}
		return false;
	}

	public bool SerializeObjectList<T>(string name, ref IList<T> val, CreateObjectDel createObjectDel, bool bLogFailure = true) where T : ISerializable
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			if (!dict.ContainsKey(name))
			{
				IList<Dictionary<string, object>> list = new List<Dictionary<string, object>>(val.Count);
				dict.Add(name, list);
				foreach(ISerializable i in val)
				{
					// Items whose CanSerializeOut is false are left out, so the written list can
					// be shorter than val. A failing item stops the call and leaves the list
					// partly filled.
					if (!i.CanSerializeOut) continue;

					Dictionary<string, object> d = new Dictionary<string, object>();
					list.Add (d);
					stack.Push(d);					
					
					if (!i.Serialize(this))
					{
						stack.Pop();
						return false;
					}

					stack.Pop();
				}
				return true;
			}
		}
		return false;
	}

	//itterate dict keys
	public bool GetNames(out IList<string> outNames)
	{
		List<string> names = new List<string>();
		outNames = names;
		
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			names.AddRange(dict.Keys);
			return true;
		}
		return false;
	}
}
