using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Save record for one attack: cards used, tickets, super units and medal change. Its name is the
/// key it is stored under.
/// </summary>
public class IncrementalAttackData : ISerializable
{
	public CardDictWrapper usedCards;
	public int tickets;
	public string NPCBaseName;
	public IList<int> SuperUnitIds;
	public IList<string> SuperUnitTime;
	public int MedalDelta;

	private string name;

	public IncrementalAttackData(string inName)
	{
		name = inName;
		usedCards = new CardDictWrapper();
		tickets = 0;
		NPCBaseName = null;
		SuperUnitIds = new List<int>();
		SuperUnitTime = new List<string>();
		MedalDelta = 0;
	}

	// ISerializable implementation
	public bool Serialize(ISerializeContext ctx)
	{
		bool ok = true;

		// Each call runs before "&& ok", so a failed field never skips the ones after it.
		ok = ctx.SerializeObject("usedcards", usedCards) && ok;
		ok = ctx.SerializeValue("tickets", ref tickets) && ok;
		ok = ctx.SerializeList("suids", ref SuperUnitIds) && ok;
		ok = ctx.SerializeList("sutime", ref SuperUnitTime) && ok;
		// A null base name is left out of the output, but reading always tries to fetch it.
		if (NPCBaseName != null || ctx.SerializeMode == ESerializeMode.IN)
		{
			ctx.SerializeValue("NPCBaseName", ref NPCBaseName, false);
		}
		// Medals are read and written outside the ok chain, so a missing entry does not fail the
		// save.
		ctx.SerializeValue("Medals", ref MedalDelta, false);

		return ok;
	}
	/**
	* This suggests whether it is an error if this object does not contain serialized data.
	* */
	public bool SerializedDataMissingIsError
	{
		get
		{
			return true;
		}
	}

	/**
	 * Determines whether this data can be serialized out. This may not always be the case, for dynamically generated data,
	 * we may not need to save it - this flag allows it to be skipped.
	 * */
	public bool CanSerializeOut
	{
		get
		{
			return true;
		}
	}
	/**
	 * This name should be unique for the level that the object will be serialized from.
	 * if there is no name, then it is not possible to serialize a root object directly from a level
	 * though it could be serialized at non-root level
	 */
	public string SerializedName
	{
		get
		{
			return name;
		}
	}
}
