/*
 * One-shot ability that heals its parent unit by a per-level percentage, usable only while it is
 * alive and damaged.
 */
using UnityEngine;

// Heals self by a percentage
public class SuperUnitAbilityHealSelf : SuperUnitAbilityComponentBase
{
	#region Member Vars
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[] HealPercent;
	
	private Attackable	attackable;
	bool bUsed = false;
	#endregion
	
	#region Properties
	public override bool CanUse
	{
		get
		{
			// CanUse reads attackable, so Init must run first.
			return !bUsed && attackable.CurrentHealth < attackable.MaxHealth
				&& !bHasDied;
		}
	}

	
	#endregion
	
	#region Functions
	public override void Init(SuperUnitAbilityInstance inst, GameObject owner)
	{
	    base.Init(inst, owner);
		// Health lives on the parent unit, not on this ability object.
		attackable = transform.parent.GetComponent<Attackable>();
	}
	
	public override void ExecuteAbility()
	{
		if (!CanUse)
			return;
		bUsed = true;
		// only works once
		Retired = true;
				
		// The percentage goes by message to the Attackable's GameObject.
		attackable.SendMessage("HealPercent",HealPercent[Level]);
		
		base.ExecuteAbility();
	}
	#region Functions Overridden
	public override float GetUIAbilityStat(int level)
	{		
		return HealPercent[level];
	}
	#endregion
	#endregion
}
