using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes every turret inside the trigger sphere target the owning unit, once, for Duration seconds.
/// </summary>
public class SuperUnitAbilityForceTarget : SuperUnitAbilityComponentBase
{
	#region Member Variables
	public float Radius;
	SphereCollider spCollider; // Range we use to target stuff

	// HACK: managing a list of turrets in a sphere-collider trigger to avoid multiple overlapping trigger events for the same object
	List<GameObject> lTurrets = new List<GameObject>();
	bool bSkillActive = false;
	#endregion
	#region Properties
	public override bool CanUse
	{
		get
		{
			return true;
		}
	}
	#endregion
	#region Functions
	void Start ()
	{
		spCollider = GetComponent<SphereCollider>();
	}
	public override void ExecuteAbility()
	{
		// The radius is set only at execution, so turrets collected before this came from the
		// collider's earlier size.
		spCollider.radius = Radius;
		SetAllTurretTargets();
		
		bSkillActive = true;

		// only works once
		Retired = true;
		base.ExecuteAbility();
		
		Invoke("EndSkill",Duration);
	}
	void EndSkill()
	{
		bSkillActive = false;
		// Disabling the collider stops new turrets from being added after the skill ends.
		spCollider.enabled = false;
		TurnOffAnimState();
	}
	void SetAllTurretTargets() 
	{
		foreach (GameObject go in lTurrets)
			if (go != null)
				SetTurretTarget(go);
	}
	void SetTurretTarget(GameObject other) 
	{
		WeaponBase[] arrWeapons = other.GetComponentsInChildren<WeaponBase>();

		foreach (WeaponBase wp in arrWeapons)
		{
			wp.SetAttackTarget(OwningObject);
		}
	}

	void OnTriggerEnter( Collider other ) 
	{
		// Every entering collider is recorded; the list is always kept so that turrets already in
		// range can be retargeted at execution.
		lTurrets.Add(other.gameObject);
		// Turrets that arrive while the skill is active are retargeted straight away.
		if (bSkillActive)
			SetTurretTarget(other.gameObject);
	}
	
	void OnTriggerExit( Collider other ) 
	{
		lTurrets.Remove(other.gameObject);
	}
	void HealthDepleted()
	{
		// deactivate when the tank dies
		bSkillActive = false;
	}

	public override float GetUIAbilityStat(int level)
	{
		return 0;
	}
	#endregion
}
