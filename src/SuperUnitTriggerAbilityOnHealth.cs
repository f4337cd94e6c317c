using UnityEngine;

// Triggers Another AbilityComponent on this object once its health reaches a certain point
// Mainly used for Berserking maneuver
// Gets level from the target ability
public class SuperUnitTriggerAbilityOnHealth : MonoBehaviour
{
	// place at same level as abilities
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[] HealthPercents;
	#region Member Vars
	#endregion
	
	#region Properties	
	// get info from ability component
	int Level
	{
		get
		{
			return GetComponent<SuperUnitAbilityComponentBase>().Level;
		}
	}	
	#endregion
	
	#region Functions
	/// <summary>
	/// After each attack the ability fires once health drops below this level's threshold, as long
	/// as it is still usable.
	/// </summary>
	void PostAttack( AttackInfo info )
	{
		if (transform.parent.GetComponent<Attackable>().CurrentHealthPercent < HealthPercents[Level]
				&& GetComponent<SuperUnitAbilityComponentBase>().CanUse)
		{
			// The ability is triggered through SendMessage, so it must provide a method named
			// ExecuteAbilityDelayed.
			GetComponent<SuperUnitAbilityComponentBase>().SendMessage("ExecuteAbilityDelayed");
		}
	}
	#endregion
}
