/*
 * Ability that can never be selected, yet retires itself on its first execution.
 */
using UnityEngine;

public class SuperUnitAbilityUselesslyDoNothing : SuperUnitAbilityComponentBase
{
	public override bool CanUse
	{
		get
		{
			return false;
		}
	}
	
	public override void ExecuteAbility()
	{
		// only works once
		if (Retired)
			return;
		
		Retired = true;
		base.ExecuteAbility();
	}
	#region Functions Overridden
	public override float GetUIAbilityStat(int level)
	{		
		// Constant stat shown in the UI.
		return 1;
	}
	#endregion
}
