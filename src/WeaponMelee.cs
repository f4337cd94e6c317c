/*
 * A melee weapon that damages only an attackable object it is physically touching, tracked in
 * enemyTouching from controller and physics collisions. Update hits that object when the attack
 * clock is due and a target is set, then reschedules, plays the firing animation and sound and
 * sends ConfirmMeleeTarget. Without a CurrentTarget the component disables itself.
 */
using UnityEngine;
using Server;

public class WeaponMelee : WeaponBase
{
	protected GameObject enemyTouching;
	protected bool bIsTouching
	{
		get
		{
			return enemyTouching != null;
		}
	}

	private bool bMeleeFired;

	public override void Update()
	{		
		if (bMeleeFired)
		{
			SetFiringAnim(false);
		}
		if (CurrentTarget == null)
		{
			enabled = false;
			return;
		}
		// Any attackable being touched can be hit, not only CurrentTarget, as long as some target
		// is set.
		if (Time.timeSinceLevelLoad >= NextAttackTime && bIsTouching)
		{
			enemyTouching.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage));
			NextAttackTime += AttackDelay;
			SetFiringAnim(true);
			bMeleeFired = true;
			SendMessage("ConfirmMeleeTarget", CurrentTarget);
			if(FireCue != null)
			{
				FireCue.Play();				
			}

		}
	}

	private void OnControllerColliderHit(ControllerColliderHit hitInfo)
	{
		// enemyTouching is replaced only when it is not already the target and the new contact is
		// either the target or the first contact. Touching a bystander and then the target
		// switches to the target, but not the other way round.
		if (hitInfo.gameObject.GetComponent<Attackable>())
		{
			//from existing collisions
			if (enemyTouching != CurrentTarget || CurrentTarget == null)
			{
				if (enemyTouching != hitInfo.gameObject)
				{
					if (hitInfo.gameObject == CurrentTarget || enemyTouching == null)
					{
						enemyTouching = hitInfo.gameObject;
						// A clock already past is pushed a full delay ahead, so the first hit
						// comes AttackDelay after contact.
						if (Time.timeSinceLevelLoad > NextAttackTime)
						{
							NextAttackTime = Time.timeSinceLevelLoad + AttackDelay;
						}
					}
				}
			}
		}
	}
	
	private void OnCollisionEnter(Collision hitInfo)
	{
		if (hitInfo.gameObject.GetComponent<Attackable>())
		{
			if (enemyTouching != CurrentTarget || CurrentTarget == null)
			{
				if (enemyTouching != hitInfo.gameObject)
				{
					if (hitInfo.gameObject == CurrentTarget || enemyTouching == null)
					{
						enemyTouching = hitInfo.gameObject;
						if (Time.timeSinceLevelLoad > NextAttackTime)
						{
							NextAttackTime = Time.timeSinceLevelLoad + AttackDelay;
						}
					}
				}
			}
		}
	}

	private void OnCollisionExit(Collision hitInfo)
	{
		if (hitInfo.gameObject == enemyTouching)
		{
			enemyTouching = null;
		}
	}

	public override void ClearAttackTarget(GameObject NewTarget)
	{
		base.ClearAttackTarget(NewTarget);
		enemyTouching = null;
	}

	private void SetPriorityTarget(GameObject newTarg)
	{
		Debug.LogWarning("SetPriorityTarget is deprecated.  It is an artifact of when we had walls.");
		SetAttackTarget(newTarg);
	}
}
