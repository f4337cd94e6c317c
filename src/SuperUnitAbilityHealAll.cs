/*
 * One-shot ability that, after AnimationLeadTime, sends the current level's heal amount to every
 * unit the attacking army has deployed.
 */
using UnityEngine;

// Heals all of your troops
public class SuperUnitAbilityHealAll : SuperUnitAbilityComponentBase
{
	/// <summary>
	/// Indexed by Level, one heal amount per level.
	/// </summary>
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[]	HealAmount;
	public float	AnimationLeadTime;
	public float	AnimationFinishTime;

	public override bool CanUse
	{
		get
		{
			return !Retired;
		}
	}
	
	public override void ExecuteAbility()
	{
		// only work once
		if (Retired)
			return;
		// Retired is set first, so any later call returns at the check above.
		Retired = true;

		Invoke("HealAllAllies",AnimationLeadTime);
		Invoke("ResumeMovement",AnimationFinishTime);
		
		base.ExecuteAbility();
	}
	
	private void HealAllAllies()
	{
		// A unit that dies during the lead time heals nobody.
		if (bHasDied)
			return;
		
		AttackInfo info = new AttackInfo(null, HealAmount[Level]);
		GameObject player =  GameObject.Find("AttackingPlayer");
		AttackingArmyManager playeramry = player.GetComponent<AttackingArmyManager>();
		System.Collections.Generic.List<GameObject> allDeployedUnits = playeramry.ActiveDeployedUnits;
		

		foreach( GameObject enemy in allDeployedUnits)
		{
			if (enemy != null)
			{
				// DontRequireReceiver lets objects without a health handler be skipped silently.
				enemy.BroadcastMessage("RecieveHealth",info,SendMessageOptions.DontRequireReceiver);				
			}
		}
	}
	
	private void ResumeMovement() 
	{
	}
	#region Functions Overridden
	public override float GetUIAbilityStat(int level)
	{		
		return HealAmount[level];
	}
	#endregion
}
