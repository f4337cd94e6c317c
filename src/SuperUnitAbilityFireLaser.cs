/*
 * Super-unit ability that, while the unit is in bot mode, swaps its instant-hit weapon for the
 * sibling WeaponLaser beam for the ability's duration. EnteringBotMode enables bot mode and
 * schedules the timed fire, ExecuteAbility starts the beam and disables the bot weapon, and
 * EndDuration reverses both and unpauses movement. AbilityExecuted pauses movement when this
 * ability fires and drops bot mode once a berserk ability fires.
 */
using UnityEngine;


public class SuperUnitAbilityFireLaser : SuperUnitAbilityComponentBase
{
	#region Member Vars
	bool	IsBotMode;
	WeaponInstantHit		botWeapon;
	public GameObject laserWeapon;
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
	void Start()
	{
		// Cached once; ExecuteAbility and EndDuration switch this weapon and its collider off and
		// back on.
		botWeapon = transform.parent.GetComponentInChildren<WeaponInstantHit>();
	}
	
	public override void ExecuteAbility()
	{
		if (Retired || bHasDied)
			return;

		// Outside bot mode no beam fires; movement is only unpaused.
		if (!IsBotMode)
		{
			SendMessageUpwards("PauseMovement", false);
			return;
		}
		GameObject laser = transform.parent.FindChild("WeaponLaser").gameObject;
		laser.GetComponent<WeaponCollisionBeam>().ForceFire();
		laser.collider.enabled = true;
		
		botWeapon.enabled = false;
		botWeapon.collider.enabled = false;
		
		base.ExecuteAbility();
		
	}
	
	protected override void EndDuration()
	{
		SendMessageUpwards("PauseMovement", false);
		
		GameObject laser = transform.parent.FindChild("WeaponLaser").gameObject;
		laser.collider.enabled = false;
		laser.GetComponent<WeaponCollisionBeam>().StopFire();
		botWeapon.enabled = true;
		botWeapon.collider.enabled = true;
		
		base.EndDuration();
	}
	
	public override bool CanExecuteAbility()
	{
		return base.CanExecuteAbility() && IsBotMode;
	}
	
	void EnteringBotMode()
	{
		IsBotMode = true;
		// A negative SecondsToFire turns off the automatic timed fire.
		if(SecondsToFire >= 0)
			Invoke("ExecuteAbilityTimer",SecondsToFire);
	}
	
	void AbilityExecuted( SuperUnitAbilityComponentBase abil )
	{
		if(abil == this)
		{
			SendMessageUpwards("PauseMovement", true);
		}
		
		// Berserk mode ends bot mode, so CanExecuteAbility then returns false.
		if (abil.StringToBroadcast == "EnteringBerserkMode")
			IsBotMode = false;
		
	}
	
	public override float GetUIAbilityStat(int level)
	{		
		return laserWeapon.GetComponent<WeaponCollisionBeam>().DamageLevels[level];
	}
	
	#endregion
}
