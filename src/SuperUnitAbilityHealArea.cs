/*
 * One-shot ability that heals every unit currently inside its box trigger. Trigger events keep
 * lUnits up to date, and ExecuteAbility sizes the box and then heals whatever the list holds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SuperUnitAbilityHealArea : SuperUnitAbilityComponentBase
{
	public float	Radius;
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float	[]HealAmount;

	/// <summary>
	/// Trigger volume whose enter and exit events fill lUnits.
	/// </summary>
	private BoxCollider bxCollider;
	// HACK: managing a list of units in a box-collider trigger to avoid multiple overlapping trigger events for the same object
	List<GameObject> lUnits = new List<GameObject>();
	
	public override bool CanUse
	{
		get
		{
			return true;
		}
	}
	
	void Start ()
	{
		bxCollider = GetComponent<BoxCollider>();
	}
	
	public override void ExecuteAbility()
	{
		// Radius is the box's full width and depth, not a half-extent: Radius 10 gives a 10 x 2 x
		// 10 box, reaching 5 units from the centre.
		bxCollider.size = new Vector3(Radius, 2, Radius);
		HealNearbyAllies();
		
		// only works once
		Retired = true;
		base.ExecuteAbility();
	}
	
	void HealNearbyAllies()
	{		
		// Built once and shared by every message sent in this call.
		AttackInfo info = new AttackInfo(null, HealAmount[Level]);
				
		foreach (GameObject go in lUnits)
		{
			// Entries can be destroyed objects still in the list.
			if (go == null)
				continue;
			go.BroadcastMessage("RecieveHealth",info,SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void OnTriggerEnter( Collider other ) 
	{
		// A collider on a path-following AI is stored as the unit that AI controls; OnTriggerExit
		// maps it the same way so Remove finds the same entry.
		PathFollowerAI findPath = other.gameObject.GetComponent<PathFollowerAI>();
		if(findPath != null) {
			lUnits.Add(findPath.ControlledObject);
		} else {
			// Each enter adds an entry and each exit removes one, so an object with several
			// colliders in the box is listed, and healed, once per collider.
			lUnits.Add(other.gameObject);
		}
	}
	
	void OnTriggerExit( Collider other ) 
	{
		PathFollowerAI findPath = other.gameObject.GetComponent<PathFollowerAI>();
		if(findPath != null) {
			lUnits.Remove(findPath.ControlledObject);
		} else {
			lUnits.Remove(other.gameObject);
		}
	}
	#region Functions Overridden
	public override float GetUIAbilityStat(int level)
	{		
		return HealAmount[level];
	}
	#endregion
}
