/*
 * Holds the NPC bases set up in the inspector and starts an attack on one by broadcasting
 * "AttackNPCBase" with its BaseData. Each base persists only its list of looted building indices,
 * as a child object named after its base file. Only the entries in Bases are saved; TutorialBase
 * is not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GaldaDex;

public class NPCBaseManager : MonoBehaviour, ISerializable
{
	# region Embedded types

	[Serializable]
	public class BaseData : ISerializable
	{
		public TextAsset BaseFile;
		public string BaseName;
		public float AttackTime = 900.0f; // Default 15 mins
		public GameStat.EStats BaseLootStatWood;

		public FacebookGraphObject BaseFacebookID;
		public Texture2D Portrait;

		public string DefenseLocKey;

		public string LocalizedName { get { return Localization.instance.Get(BaseName); } }
		/// <summary>
		/// Each localized text uses a key built from BaseName plus a fixed suffix.
		/// </summary>
		public string LocalizedDesc { get { return Localization.instance.Get(BaseName + "_Desc"); } }
		public string LocalizedVictory { get { return Localization.instance.Get(BaseName + "_PlayerVictory"); } }
		public string LocalizedDefeat { get { return Localization.instance.Get(BaseName + "_PlayerDefeat"); } }
		public string LocalizedStrategies { get { return Localization.instance.Get(BaseName + "_Strategies"); } }

		public string AvatarImageString { get { return BaseName + "_image"; } }

		public IList<int> LootedBuildings = new List<int>();

		public bool Serialize(ISerializeContext ctx)
		{
			if (ctx.SerializeMode == ESerializeMode.IN)
				LootedBuildings = new List<int>();
			return ctx.SerializeList<int>("lb", ref LootedBuildings);
		}

		public string SerializedName { get { return BaseFile.name; } }
		public bool SerializedDataMissingIsError { get { return false; } }
		/// <summary>
		/// Bases with nothing looted are left out of the save, and because missing data is not an
		/// error for a base, such a base may be absent on load.
		/// </summary>
		public bool CanSerializeOut { get { return LootedBuildings.Count > 0; } }
	}

	#endregion

	public bool DebugUnlockAll = false;

	[OrderableArrayAttr]
	public BaseData[] Bases;
	public BaseData TutorialBase;

	public BaseData GetBaseData(int baseIndex)
	{
		return Bases[baseIndex];
	}

	public void AttackBase(BaseData BaseToAttack)
	{
		if (BaseToAttack == null)
			return;

		// Sent to this GameObject and its children; a null base is dropped before this point.
		BroadcastMessage("AttackNPCBase", BaseToAttack);
	}

	public void AttackTutorialBase()
	{
		BroadcastMessage("AttackNPCBase", TutorialBase);
	}

	void EnablePlayer(bool bEnable)
	{
		this.enabled = bEnable;
	}

	void DebugUnlockAllSinglePlayer(GameObject obj)
	{
		if (PlayerManager.CheatsEnabled)
		{
			// Each message flips the unlock-all flag rather than setting it.
			DebugUnlockAll = !DebugUnlockAll;
		}
	}

	public bool Serialize(ISerializeContext ctx)
	{
		foreach (var b in Bases)
		{
			// If reading a base fails on load, its looted list is cleared instead of keeping
			// earlier data.
			if (!ctx.SerializeObject(b.SerializedName, b) && ctx.SerializeMode == ESerializeMode.IN)
				b.LootedBuildings = new List<int>();
		}
		return true;
	}
	public string SerializedName { get { return "NPCBases"; } }
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }

}
