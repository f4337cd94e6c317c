/*
 * Tracks two medal counts, one for the loaded base and one for the current player, and moves
 * medals between them over the course of an attack. A single instance registers itself in Awake,
 * and every static member reads or writes through it. CalculateMedalsForAttack fixes the swap and
 * the underdog bonus first. BeginAttackMedalSwap then books a defeat in advance, and AttackerWins
 * or DefenderWins settles it, each one persisting through WriteMedalStats. int.MinValue marks a
 * count that has not been loaded yet and is replaced by DefaultMedalValue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MedalManager : MonoBehaviour, ISerializable
{
	/// <summary>
	/// Assigned in Awake; every static member dereferences it, so Awake must have run before any of
	/// them is used.
	/// </summary>
	private static MedalManager instance = null;

	private readonly int DefaultMedalValue = 10000;
	/// <summary>
	/// int.MinValue is the not-loaded sentinel; LoadComplete and Serialize replace it with the
	/// default.
	/// </summary>
	protected int LoadedMedalsInternal = int.MinValue; 
	public static int LoadedMedals { get { return instance.LoadedMedalsInternal; } }
	protected int CurrentPlayerMedalsInternal = int.MinValue;
	public static int CurrentPlayerMedals { get { return instance.CurrentPlayerMedalsInternal; } }

	private int MedalSwapValue = 0;
	private int UnderdogBonus = 0;
	private bool AttackStarted = false;

	public int BaseMedalSwap;
	public int MedalSwapRandomRange;
	public float UnderdogBonusModifier;
	public int UnderdogBonusCap;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Outside an attack these deltas read zero, so the settling methods must read them before
	/// clearing AttackStarted.
	/// </summary>
	public static int DefeatMedalDelta { get { return instance.AttackStarted ? DefeatMedalDeltaPossible : 0; } }
	public static int DefeatMedalDeltaPossible
	{
		get
		{
			int totalMedalChange = instance.MedalSwapValue;
			// The underdog bonus goes to the defeat side only when the current player holds more
			// medals than the loaded base.
			if (CurrentPlayerMedals > LoadedMedals)
				totalMedalChange += instance.UnderdogBonus;
			return totalMedalChange;
		}
	}
	public static int VictoryMedalDelta { get { return instance.AttackStarted ? VictoryMedalDeltaPossible : 0; } }
	public static int VictoryMedalDeltaPossible
	{
		get
		{
			int totalMedalChange = instance.MedalSwapValue;
			if (CurrentPlayerMedals < LoadedMedals)
				totalMedalChange += instance.UnderdogBonus;
			// Negative because a victory lowers the loaded count and raises the current one.
			// Example: swap 25, bonus 20, current 1000 below loaded 1200 gives -45.
			return -totalMedalChange;
		}
	}


	public static void CalculateMedalsForAttack()
	{
		// Random.Range with ints excludes the upper bound, so with BaseMedalSwap 20 and a range of
		// 10 the swap falls between 20 and 29.
		instance.MedalSwapValue = instance.BaseMedalSwap + Random.Range(0, instance.MedalSwapRandomRange);
		// Example: counts 1200 and 1000, modifier 0.1, cap 30: ceil(200 * 0.1) is 20, and the
		// minimum with 30 keeps 20.
		instance.UnderdogBonus = Mathf.Min(Mathf.CeilToInt(Mathf.Abs(LoadedMedals - CurrentPlayerMedals) * instance.UnderdogBonusModifier), instance.UnderdogBonusCap);
	}

	public static IEnumerator BeginAttackMedalSwap()
	{
		if (!instance.AttackStarted)
		{
			// Set before DefeatMedalDelta is read, because it returns zero while the flag is
			// false.
			instance.AttackStarted = true;

			// Applies the defeat outcome up front, so the loss stands if the attack is never
			// settled.
			instance.LoadedMedalsInternal += DefeatMedalDelta;
			instance.CurrentPlayerMedalsInternal -= DefeatMedalDelta;

			// Persist the changes
			yield return instance.StartCoroutine(WriteMedalStats());
		}
		else
		{
			Debug.LogWarning("Attack started");
			yield return 0;
		}
	}

	public static IEnumerator AttackerWins()
	{
		if (instance.AttackStarted)
		{
			// Revert before applying victory changes
			int totalCurrentChange = -DefeatMedalDelta;
			// Example: defeat 25 and victory -45 give -70. Current gains 70, which undoes the 25
			// lost and adds 45, and loaded does the opposite. This runs before the flag is
			// cleared, since both deltas read zero afterwards.
			totalCurrentChange += VictoryMedalDelta;
			instance.CurrentPlayerMedalsInternal -= totalCurrentChange;
			instance.LoadedMedalsInternal += totalCurrentChange;

			instance.AttackStarted = false;
			yield return instance.StartCoroutine(WriteMedalStats());
		}
		else
		{
			Debug.LogWarning("Attack not started");
			yield return 0;
		}
	}

	public static IEnumerator DefenderWins()
	{
		if (instance.AttackStarted)
		{
			// The defeat was already applied when the attack started, so only the flag is cleared
			// before saving.
			instance.AttackStarted = false;

			yield return instance.StartCoroutine(WriteMedalStats());
		}
		else
		{
			yield return 0;
			Debug.Log("Defender wins (attack not started)");
		}
	}

	public static IEnumerator WriteMedalStats()
	{
		Dictionary<string, int> currentPlayerDict = new Dictionary<string, int>();
		currentPlayerDict["Medals"] = CurrentPlayerMedals;
		// Not awaited here, so the current-player write runs alongside the target write and is
		// awaited last.
		var cr = instance.StartCoroutine(UberNet.WriteStatToyRush(currentPlayerDict));

		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
		{
			Dictionary<string, int> targetPlayerDict = new Dictionary<string, int>();
			targetPlayerDict["Medals"] = LoadedMedals;
			yield return instance.StartCoroutine(UberNet.WriteAttackTargetStat(targetPlayerDict));
		}
		yield return cr;
	}

	void OnReturnedFromAttack()
	{
		// Sync medal count
		if (LoadedMedalsInternal != CurrentPlayerMedals)
		{
			// Brings the loaded count back in line with the current player's after an attack, then
			// saves locally through the PlayerManager on the same GameObject.
			LoadedMedalsInternal = CurrentPlayerMedals;
			// Write our local count
			this.GetComponent<PlayerManager>().AutoSave();
		}
	}

	public static void UpdateCurrentMedals()
	{
		instance.CurrentPlayerMedalsInternal = LoadedMedals;
	}

	public static void ApplyIADMedals(int delta)
	{
		instance.LoadedMedalsInternal += delta;
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			// Outside NORMAL mode the current count is left unchanged.
			instance.CurrentPlayerMedalsInternal = instance.LoadedMedalsInternal;
		}
	}

	void LoadComplete()
	{
		if (LoadedMedalsInternal == int.MinValue)
			LoadedMedalsInternal = DefaultMedalValue;
		if (CurrentPlayerMedalsInternal == int.MinValue)
			CurrentPlayerMedalsInternal = DefaultMedalValue;
	}


	public bool Serialize(ISerializeContext ctx)
	{
		bool retVal = true;
		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			// Resetting to the sentinel first lets a missing "medals" entry fall back to the
			// default.
			LoadedMedalsInternal = int.MinValue;
		}
		retVal = ctx.SerializeValue("medals", ref LoadedMedalsInternal);
		if (LoadedMedalsInternal == int.MinValue)
		{
			LoadedMedalsInternal = DefaultMedalValue;
		}
		return retVal;
	}

	public string SerializedName { get { return "MedalManager"; } }
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }

	public void Reset()
	{
		LoadedMedalsInternal = DefaultMedalValue;
		// The current count becomes the default only if it still holds the sentinel.
		LoadComplete();
	}
}
