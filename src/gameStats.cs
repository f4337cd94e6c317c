/*
 * Keeps one running number per player statistic and passes changes on to the quests that watch it.
 * StatManager holds a GameStat array indexed by EStats; Awake stamps each entry with its enum
 * value, so every entry saves under its enum name. A stat event goes through an enabled check or a
 * game-mode check and reaches GameStat.OnStat. When that call reports a change, every subscribed
 * quest gets the new amount through the QuestManager on the same GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameStat : ISerializable {
	
	/// <summary>
	/// Accumulated adds every event; Threshold keeps only the highest value seen.
	/// </summary>
	public enum EStatTrackingType {
		Accumulated = 0,
		Threshold   = 1,			
	};
		
	public EStatTrackingType trackingType;
	
	/// <summary>
	/// Set by StatManager.Awake from the array index; it stays INVALID (0) until then.
	/// </summary>
	internal EStats stat = 0;
	private double internalAmount;
	public double amount {
		get { return internalAmount; }
		protected internal set { internalAmount = value; }
	}
	
	/// <summary>
	/// Filled through StatManager.QuestSubscribe and QuestUnsubscribe.
	/// </summary>
	internal List<QuestManager.QuestData> SubscribedQuests;
	
	public GameStat() {
		SubscribedQuests = new List<QuestManager.QuestData>();
	}			
	
	public string SerializedName {
		get { return stat.ToString(); }
	}

	/// <summary>
	/// Only the amount is saved; the tracking type and subscribers are not.
	/// </summary>
	public bool Serialize(ISerializeContext ctx) {
		return ctx.SerializeValue( "amount", ref internalAmount, true);
	}
	
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	
	public bool CanSerializeOut {
		get { return true; }	
	}


	/// <summary>
	/// Returns whether the value changed. With Threshold and an amount of 5, an event of 3 returns
	/// false and an event of 8 sets 8 and returns true.
	/// </summary>
	internal bool OnStat(double inAmount) {
		bool mustUpdate = false;
		switch (trackingType) {
			case EStatTrackingType.Accumulated:
				internalAmount += inAmount;
				mustUpdate = true;
				break;
			case EStatTrackingType.Threshold:
				if (inAmount > internalAmount) {
					internalAmount = inAmount;
					mustUpdate = true;
				}
				break;
		}

		return mustUpdate;
	}
	
	
	/// <summary>
	/// Each value is also the index into StatManager.stats, so inserting a member shifts every
	/// later stat to another slot.
	/// </summary>
	public enum EStats {
		INVALID = 0,
		CommandCenterLevel = 1,		
		ResourcesBanked,
		TimeSavedWithSpeedup,
		UnitsBuilt,				
		ResourcesLostFromAttacks,
		TowersBuilt,
		WallsBuilt,		
		NPCLootTickets00, 
		NPCLootTickets01, 
		NPCLootTickets02, 
		NPCLootTickets03, 
		NPCLootTickets04, 
		NPCLootTickets05, 
		NPCLootTickets06, 
		NPCLootTickets07, 
		ResourcesGainedFromAttacks,
		MaxResourcesGainedFromAttack,	
		Engineers,
		NPCLootTickets08, 
		NPCLootTickets09, 
		NPCLootTickets10, 
		NPCLootTickets11, 
		NPCLootTickets12, 
		NPCLootTickets13, 
		NPCLootTickets14, 
		NPCLootTickets15, 
		NPCLootTickets16, 
		NPCLootTickets17, 
		NPCLootTickets18, 
		NPCLootTickets19, 
		NPCLootTickets20, 
		NPCLootTickets21, 
		NPCLootTickets22, 
		NPCLootTickets23, 
		NPCLootTickets24, 
		NPCLootTickets25, 
		NPCLootTickets26, 
		NPCLootTickets27, 
		NPCLootTickets28, 
		NPCLootTickets29, 
		NPCLootTickets30, 
		NPCLootTickets31, 
		NPCLootTickets32, 
		NPCLootTickets33, 
		NPCLootTickets34, 
		NPCLootTickets35, 
		NPCLootTickets36, 
		NPCLootTickets37, 
		NPCLootTickets38, 
		NPCLootTickets39, 
		NPCLootTickets40, 
		NPCLootTickets41, 
		NPCLootTickets42, 
		NPCLootTickets43, 
		NPCLootTickets44, 
		NPCLootTickets45, 
		NPCLootTickets46, 
		NPCLootTickets47, 
		NPCLootTickets48, 
		NPCLootTickets49, 
		TicketStorageLevel, 
		TicketGeneratorLevel, 
		SuperToyStructuresBuilt, 
		CompletedAttacks,	
		TutorialLootTickets,
		BadMonkeyClicks,	
		MPAttackWins,
		MPAttackLosses,
		MPDefenseWins,
		MPDefenseLosses,
		PlushUnitsSpawned,
		BeastUnitsSpawned,
		TechUnitsSpawned,
		PlushTankSpawned,
		PlushAirArtillerySpawned,
		PlushHealerSpawned,
		BeastArtillerySpawned,
		BeastAirKamikazeSpawned,
		BeastBufferSpawned,
		TechDamageSpawned,
		TechKamikazeSpawned,
		TechAirDamageSpawned,		
		MPTowersDestroyed,
		MPToysSpawned,
		PlushSuperSpawned,
		TechSuperSpawned,
		BeastSuperSpawned,
		NUM_STATS
	};
}

/// <summary>
/// Scene singleton that owns all stat values; the static helpers do nothing when no instance
/// exists.
/// </summary>
public class StatManager : MonoBehaviour, ISerializable {
		
	#region singleton boilerplate		
	protected static StatManager instance;

	void Awake() {
		instance = this;

		// Runs over the whole array, so it works for any length set in the inspector.
		for (int i = 0; i < stats.Length; ++i) {
			stats[i].stat = (GameStat.EStats)i;
		}
	}
	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}
	#endregion
	
	/// <summary>
	/// Returns 0-free silently: with no live instance the event is simply dropped.
	/// </summary>
	public static void StatEventStatic(GameStat.EStats stat, double amount, bool bAllowUpdateWhileDisabled = false) {
		if (instance != null) { instance.StatEvent(stat, amount, bAllowUpdateWhileDisabled); }
	}
	/// <summary>
	/// A disabled manager ignores events unless the caller forces them through.
	/// </summary>
	public void StatEvent(GameStat.EStats stat, double amount, bool bAllowUpdateWhileDisabled = false) {
		if (bAllowUpdateWhileDisabled || enabled) {
			StatEventInternal(stat, amount);
		}
	}
	public static void StatEventStatic(GameStat.EStats stat, double amount, PlayerManager.EGameMode gameMode) {
		if (instance != null) { instance.StatEvent(stat, amount, gameMode); }
	}
	/// <summary>
	/// Counts the event only if the current game mode shares a flag with gameMode; the enabled
	/// state is not checked here.
	/// </summary>
	public void StatEvent(GameStat.EStats stat, double amount, PlayerManager.EGameMode gameMode) {
		if ((PlayerManager.CurrentGameMode & gameMode) != PlayerManager.EGameMode.NONE) {
			StatEventInternal(stat, amount);
		}
	}
	private void StatEventInternal(GameStat.EStats stat, double amount)
	{
		// INVALID is slot 0 and is never updated.
		if (stat == GameStat.EStats.INVALID)
		{
			return;
		}

		bool statUpdated = stats[(int)stat].OnStat(amount);

		// Quests are notified only on a real change, so a Threshold event below the stored value
		// wakes none of them.
		if (statUpdated) {
			QuestManager questmanager = this.GetComponent<QuestManager>();
			foreach (QuestManager.QuestData questdata in stats[(int)stat].SubscribedQuests) {
				questmanager.UpdateQuest(questdata, stat, stats[(int)stat].amount);
			}
		}
	}

	public bool Serialize(ISerializeContext ctx) {
		bool valid = true;
		for(int i = 0; i < stats.Length; ++i) {
			// The call comes before && valid, so every stat is still serialized after one of them
			// fails.
			valid = ctx.SerializeObject(stats[i].SerializedName, stats[i], true) && valid;
		}
		return valid;
	}
	
	public bool SerializedDataMissingIsError {
		get { return true; }
	}

	public bool CanSerializeOut {
		get { return true; }	
	}
	
	/// <summary>
	/// Gives null past the end of the array instead of throwing.
	/// </summary>
	public GameStat getStatObjectDel(int index)
	{
		if (index >= stats.Length)
			return null;
		return stats[index];
	}

	/// <summary>
	/// Laid out by EStats, one element per enum value.
	/// </summary>
	[EnumArrayAttr(typeof(GameStat.EStats))]
	public GameStat[] stats;


	public static double GetStatValueStatic(GameStat.EStats stat) {
		if (instance != null) { return instance.GetStatValue(stat); }
		return 0.0;
	}
	public double GetStatValue(GameStat.EStats stat) {
		// Logs when the stat lies beyond the array, then reads the slot anyway.
		if ((int)stat >= stats.Length) {
			Debug.Log("STAT IS GREATER THAN LENGTH: " + stat);
		}
		return stats[(int)stat].amount;
	}
	
	/// <summary>
	/// Duplicate subscriptions are allowed and would notify the quest once per entry.
	/// </summary>
	public void QuestSubscribe(GameStat.EStats stat, QuestManager.QuestData quest) {			
		stats[(int)stat].SubscribedQuests.Add(quest);
	}	
	public void QuestUnsubscribe(GameStat.EStats stat, QuestManager.QuestData quest) {
		stats[(int)stat].SubscribedQuests.Remove(quest);
	}	


	/// <summary>
	/// Toggles enabled, which gates the StatEvent overload that has no game mode.
	/// </summary>
	private void EnablePlayer(bool bEnabled) {
		enabled = bEnabled;
	}

	public string SerializedName {
		get { return "StatManager"; }
	}
}
