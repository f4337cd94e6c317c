/*
 * Reads values back from a JSON string that MiniJSON parses into nested dictionaries and lists. A
 * stack tracks the current object. BeginSerializeIn must run first to push the root. Each
 * SerializeX call looks its name up in the dictionary on top, and nested objects or list elements
 * are pushed before the child's Serialize runs and popped afterwards, so the child reads its own
 * keys. DecodeValue converts the parser's boxed numbers to the type the caller asks for.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mono.Xml ;

public class JSONSerializeIn : ISerializeContext
{
	private Stack stack;

	public JSONSerializeIn()
	{
		this.stack = new Stack();
	}
	
	public object GetStackTop() { return stack.Peek(); }

	void Error( string str )
	{
		MonoBehaviour.print("SerializeError: " + str );
	}
	
	/// <summary>
	/// Pushes the parsed root and, if its Data key holds an object, pushes that too, so
	/// {"Data":{"px":1}} leaves the inner dictionary on top. Returns true whenever the root is an
	/// object, even without Data, and false when the root is not an object.
	/// </summary>
	public bool BeginSerializeIn(string jsonStr)
	{
		object objData = MiniJSON.Json.Deserialize(jsonStr);
		Dictionary<string, object> dictRes = objData as Dictionary<string, object>;
		if (dictRes != null)
		{
			stack.Push(dictRes);
			if (dictRes.ContainsKey("Data"))
			{
				dictRes = dictRes["Data"] as Dictionary<string, object>;
				if (dictRes != null)
				{
					stack.Push(dictRes);
				}
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Works like the other overload, but descends into the key named by outerObj instead of Data.
	/// </summary>
	public bool BeginSerializeIn(string jsonStr, string outerObj)
	{
		object objData = MiniJSON.Json.Deserialize(jsonStr);
		Dictionary<string, object> dictRes = objData as Dictionary<string, object>;
		if (dictRes != null)
		{
			stack.Push(dictRes);
			if (dictRes.ContainsKey(outerObj))
			{
				dictRes = dictRes[outerObj] as Dictionary<string, object>;
				if (dictRes != null)
				{
					stack.Push(dictRes);
				}
			}
			return true;
		}
		
		return false;
	}

	public ESerializeMode SerializeMode { get { return ESerializeMode.IN; } }

	public bool DecodeValue<T>(object val, out T outVal, bool bLogFailure)
	{
		// This default fills the out parameter on failure and also picks the branch below: for
		// int, float, double or DateTime it is a boxed value that the is tests match, while
		// reference types give null and fall through to the plain cast.
		outVal = default(T);

		if (val == null)
		{
			if (bLogFailure)
			{
				Debug.LogError("Null val in DecodeValue");
			}
			return false;
		}

		try
		{
			if (outVal is int)
			{
				// The cast order expects the parser to box whole numbers as Int64, so the value is
				// unboxed as Int64 and then narrowed; unboxing straight to int would throw
				// InvalidCastException.
				System.Object tempObj = (int)(Int64)val;
				outVal = (T)tempObj;
			}
			else if (outVal is float)
			{
				// Whole numbers arrive as Int64 and fractional ones as double, so both are
				// accepted: 2 yields 2f and 2.5 yields 2.5f.
				if (val is double)
				{
					System.Object tempObj = (float)(double)val;
					outVal = (T)tempObj;
				}
				else
				{
					System.Object tempObj = (float)(Int64)val;
					outVal = (T)tempObj;
				}
			}
			else if (outVal is double)
			{
				if (val is double)
				{
					System.Object tempObj = (double)val;
					outVal = (T)tempObj;
				}
				else
				{
					System.Object tempObj = (double)(Int64)val;
					outVal = (T)tempObj;
				}
			}
			else if (outVal is DateTime)
			{
				System.Object tempObj = DateTime.Parse((string)val);
				outVal = (T)tempObj;
			}
			else
			{
				outVal = (T)val;
			}
			return true;
		}
		catch(InvalidCastException)
		{
			Error("Failed to decode value " + val.GetType().ToString() + " " + typeof(T).ToString());
			return false;
		}		
	}

	public bool SerializeValue<T>(string name, ref T val, bool bLogFailure = true)
	{	
		// Reading needs a dictionary on top. A missing key leaves val unchanged, while a failed
		// decode resets it to default(T).
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			object outVal;
			if (dict.TryGetValue(name, out outVal))
			{
				if (DecodeValue<T>(outVal, out val, bLogFailure))
				{
					return true;
				}
			}
		}
		if (bLogFailure)
		{
			Error("Failed to serialize value " + name );
		}
		return false;
	}
	
	public bool SerializeList<T>(string name, ref IList<T> val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			object outList;
			if(dict.TryGetValue(name, out outList))
			{
				IList list = outList as IList;
				if(list != null)
				{
					// The caller's list is cleared before decoding and cleared again at the first
					// bad element, so it never keeps a partial result.
					val.Clear();

					T newVal = default(T);
					int i=0;
					foreach(object o in list)
					{
						if (!DecodeValue<T>(o, out newVal, bLogFailure))
						{
							val.Clear();
							Error("Failed to decode list element " + name + "[" + i + "]"  );
							return false;
						}
						val.Add (newVal);
						i++;
					}

					return true;
				}
			}
		}
		if (bLogFailure)
		{
			Error("Failed to serialize list element " + name  );
		}
		return false;
	}

	public bool SerializeObject(string name, ISerializable val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			// The child is on the stack only while val.Serialize runs and is popped before
			// returning, whether that call succeeded or not.
			if(dict.TryGetValue(name, out obj))
			{
				Dictionary<string, object> newDict = obj as Dictionary<string, object>;
				if (newDict != null)
				{
					stack.Push(newDict);
					bool bSuccess = val.Serialize(this);
					if (!bSuccess && bLogFailure)
					{
						Error("Failed to serialize object " + name);
					}
					stack.Pop();
					return bSuccess;
				}
			}
		}

		if (bLogFailure)
		{
			Error("Failed to serialize object " + name );
		}
		return false;
	}

	public bool SerializeGameObjectList(string name, IList<GameObject> val, bool bLogFailure = true)
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			object outVal;
			if(dict.TryGetValue(name, out outVal))
			{
				IList list = outVal as IList;
				if (list != null)
				{
					int i=0;
					foreach(object listObj in list)
					{
						Dictionary<string, object> d = listObj as Dictionary<string, object>;
						if (d != null)
						{
							stack.Push(d);

							// JSON elements pair with val by index, so val must already hold the
							// GameObjects in saved order. Each ISerializable component reads the
							// sub-object named by its SerializedName; the results are ignored, and
							// failures are logged only for components that treat missing data as
							// an error.
							GameObject go = val[i];
							MonoBehaviour[] mbs = go.GetComponents<MonoBehaviour>();
							foreach (MonoBehaviour mb in mbs)
							{
								ISerializable ser = mb as ISerializable;
								if (ser != null)
								{
									SerializeObject(ser.SerializedName, ser, bLogFailure && ser.SerializedDataMissingIsError);
								}
							}

							stack.Pop();
						}
						else
						{
							if (bLogFailure)
							{
								Error("List element not dict " + name);
							}
							return false;
						}					

						i++;
					}
					return true;
				}
			}
		}

		if (bLogFailure)
		{
			Error("Failed to serialize object list " + name);
		}
		return false;
	}

	public bool SerializeObjectList<T>(string name, ref IList<T> val, CreateObjectDel createObjectDel, bool bLogFailure = true) where T : ISerializable
	{
		object obj = stack.Peek();
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict != null)
		{
			if(dict.TryGetValue(name, out obj))
			{
				IList list = obj as IList;
				if (list != null)
				{
					int i=0;
					foreach(object listObj in list)
					{
						Dictionary<string, object> newDict = listObj as Dictionary<string, object>;
						if (newDict != null)
						{
							stack.Push(newDict);
							// The delegate receives the element index and returns the object to
							// fill. A null object or a failed Serialize pops the element and
							// aborts the whole list.
							T newVal = (T)createObjectDel(i);
							if (newVal == null || !newVal.Serialize(this))
							{
								if (bLogFailure)
								{
									Error("Failed to serialize object list element " + name + "[" + i + "]");
								}
								stack.Pop();
								return false;
							}
							// Existing entries are replaced in place and new ones appended;
							// surplus trailing entries are then removed unless the list is
							// read-only. For example, val with 5 entries and 3 JSON elements ends
							// with only the 3 new objects.
							if (val.Count == i)
							{
								val.Add(newVal);
							}
							else
							{
								val[i] = newVal;
							}
							stack.Pop();
						}
						else
						{
							if (bLogFailure)
							{
								Error("List element not dict " + name);
							}
							return false;
						}					

						i++;
					}
					
					while (i < val.Count && !val.IsReadOnly)
					{
						val.RemoveAt(val.Count - 1);
					}
					return true;
				}
			}
		}
		if (bLogFailure)
		{
			Error("Failed to serialize object list " + name  );
		}
		return false;
	}

	//itterate dict keys
	public bool GetNames(out IList<string> outNames)
	{
		// outNames is assigned before the check, so it is empty rather than null when the top is
		// not a dictionary.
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
