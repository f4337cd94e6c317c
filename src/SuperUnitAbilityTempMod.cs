/*
 * Ability that applies a list of temporary modifiers to its own unit, with one modifier list per
 * level. ExecuteAbility broadcasts each modifier to the parent and ends the animation state after
 * the first modifier's duration. The display methods turn the first modifier's delta, or a berserk
 * health threshold, into percentage text with the next level's increase.
 */
using UnityEngine;

// Sets a temp modifier for self
public class SuperUnitAbilityTempMod : SuperUnitAbilityComponentBase
{
	#region Level Specs

    [System.Serializable]
    public class LevelSpecs
    {
        /// <summary>
        /// All modifiers applied together at one level.
        /// </summary>
        public TempModSpec [] tempModSpec;
    }
	
	public LevelSpecs[] Specs;
	#endregion
	#region Member Vars
	/// <summary>
	/// Picks the modifier list for the current Level.
	/// </summary>
	public TempModSpec[] tempModSpec { get { return Specs[Level].tempModSpec; } }
	/// <summary>
	/// Protected so subclasses can mark the ability used.
	/// </summary>
	protected bool bUsed = false;
	#endregion
	#region Properties

	public override bool CanUse
	{
		get
		{
			return !bUsed && !bHasDied; 
		}
	}
	#endregion
	#region Functions
	public override void ExecuteAbility()
	{
		if (!CanUse)
			return;
		bUsed = true;
				
		bool bFirstMod = true;
		foreach (TempModSpec itrSpec in tempModSpec)
		{
			TempModParam modParam = new TempModParam(itrSpec, gameObject.name);
			transform.parent.BroadcastMessage("AddOtherMod",modParam);
			if (bFirstMod)
			{
				// Only the first modifier's duration times the animation state.
				Invoke("TurnOffAnimState", (float)itrSpec.Duration);
				bFirstMod = false;
			}
		}
		
		base.ExecuteAbility();
	}
	
	public override string GetStatDisplayValue(int level)
	{
		float statVal = GetUIAbilityStat(level);
		// Stun values go to the base display instead of a percentage.
		if (Specs[level].tempModSpec[0].ComponentMember == "ApplyStun")
		{
			return base.GetStatDisplayValue(level);
		}
		else
		{
			string statStr;
			// Multiplicative deltas and berserk thresholds are shown as is: 0.3 becomes "30%".
			if (Specs[level].tempModSpec[0].CompositeType == TempModSpec.eCompositing.MULTIPLICATIVE || StringToBroadcast == "EnteringBerserkMode")
			{
				statStr = (Mathf.RoundToInt(statVal * 100)).ToString() + "%";
			}
			else
			{
				// Other deltas are shown as a gain over 1: 1.25 becomes "25%".
				statStr = (Mathf.RoundToInt((statVal-1) * 100)).ToString() + "%";
			}
			
			// optionally show what the level is going to show next!
			if (level < 9)
			{
				// Levels 0 through 9 are assumed, so level 9 has no next level to compare. Going
				// from 1.25 to 1.35 shows "+10%".
				float statValNext = GetUIAbilityStat(level+1);
				string statStrNext = (Mathf.RoundToInt((statValNext - statVal) * 100)).ToString() + "%";
				
				return (StringToBroadcast == "EnteringBerserkMode")
					? statStr + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + statStrNext + ")"
					: "+" + statStr + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + statStrNext + ")";
			}
			else
			{
				return (StringToBroadcast == "EnteringBerserkMode")
					? statStr
					: "+" + statStr;
			}
		}
	}	
	#region Functions Overridden
	public override float GetUIAbilityStat(int level)
	{		
		if (StringToBroadcast == "EnteringBerserkMode")
		{
			// Berserk abilities show the health threshold at which the sibling trigger component
			// fires them.
			return gameObject.GetComponent<SuperUnitTriggerAbilityOnHealth>().HealthPercents[level];
		}
		else 
		{
			return (float)Specs[level].tempModSpec[0].Delta;
		}
	}
	#endregion
	#endregion
}
