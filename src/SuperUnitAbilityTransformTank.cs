/*
 * One-shot transform ability: it turns the unit's animation state on, disables the projectile
 * weapon and applies the level's modifiers to the parent. When the duration ends it broadcasts
 * EnteringBotMode, which the laser ability listens for, and re-enables the instant-hit weapon. Its
 * stat text shows the tank weapon's raw damage.
 */
using UnityEngine;

// Temp mod that lasts for a period of time ... for example a temporary speed change
public class SuperUnitAbilityTransformTank : SuperUnitAbilityTempMod
{
	#region Member Vars	

	public GameObject tankWeapon;

	#endregion
	
	#region Functions
	public override void ExecuteAbility()
	{
		// Checks CanExecuteAbility rather than CanUse.
		if(!CanExecuteAbility())
			return;
		
		bUsed = true;
		Retired = true;
		
		// Do the animation
		SetAnimState(true);
		
		ExecuteAbilityBase();
			
		WeaponProjectile bulletWeapon = transform.parent.GetComponentInChildren<WeaponProjectile>();
		bulletWeapon.collider.enabled = false;
		bulletWeapon.enabled = false;
		
		// Unlike the parent class, nothing schedules TurnOffAnimState here.
		foreach (TempModSpec itrSpec in tempModSpec)
		{
			TempModParam modParam = new TempModParam(itrSpec, gameObject.name);
			transform.parent.BroadcastMessage("AddOtherMod",modParam);
		}
		
	}
	
	protected override void EndDuration()
	{
		transform.parent.BroadcastMessage("EnteringBotMode", SendMessageOptions.DontRequireReceiver);
		
		var instantHit = transform.parent.GetComponentInChildren<WeaponInstantHit>();
		// A unit without an instant-hit weapon skips this step.
		if(instantHit != null)
		{
			instantHit.enabled = true;
			instantHit.collider.enabled = true;
		}
		
		base.EndDuration();
	}

	protected override void SetAnimState(bool on)
	{
		// Requests to turn the animation off are ignored, so the transformed pose remains.
		if(!on) {
			return;
		}
		
		base.SetAnimState (on);
	}

	#region Functions Overridden
	public override string GetStatDisplayValue(int level)
	{
		string statStr = GetUIAbilityStat(level).ToString();
		
		// optionally show what the level is going to show next!
		if (level < 9)
		{
			// Damage 40 at this level and 55 at the next shows "40 (… +15)".
			return statStr + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (GetUIAbilityStat(level+1) - GetUIAbilityStat(level)).ToString() + ")";
		}
		else
		{
			return statStr;
		}
	}

	public override float GetUIAbilityStat(int level)
	{	
		return tankWeapon.GetComponent<WeaponProjectile>().DamageLevels[level];		
	}
	#endregion
	#endregion
}
