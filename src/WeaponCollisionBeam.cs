/*
 * A beam weapon that damages every attackable object inside its trigger collider at once instead
 * of a single CurrentTarget. Trigger enter and stay events add targets to Targets and start the
 * effects. Update calls Fire on the AttackDelay clock; Fire hits each listed target and starts
 * FireLoop once per burst. FireLoop lets the beam run for FireDuration, stops it, then blocks
 * CanFire for CooldownDuration. A stun change cancels that cycle.
 */
using System.Collections;
using System.Collections.Generic;
using Server;
using UnityEngine;

public class WeaponCollisionBeam : WeaponBase
{
	public GameObject[] LaserFx;
	public float FireDuration;
	public float CooldownDuration;
	public bool bFireWithoutTargets = false;

	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public ParticleSystemAutoDeactivate[] FiringEffects;
	bool bCooldown;
	List<GameObject> Targets;

	bool bWasPlayingFireFX = true;

	protected void Awake()
	{
		base.Awake();
		Targets = new List<GameObject>();
	}

	/// <summary>
	/// Unlike the base check, a missing CurrentTarget does not block firing; an upgrade in progress
	/// or the cooldown does.
	/// </summary>
	public override bool CanFire()
	{
		if (IsStunned)
		{
			return false;
		}

		if (bUnitDead)
		{
			return false;
		}

		if (bBattleEndMode)
		{
			return false;
		}

		if (UpgradeComponent != null && UpgradeComponent.IsBeingWorkedOn())
		{
			return false;
		}

		return !bCooldown;
	}

	public void ForceFire()
	{
		// Turning the collider back on lets trigger events collect targets again.
		collider.enabled = true;
		enabled = true;
		if (CanFire())
		{
			StartFireFX();
		}
	}

	public override void Fire()
	{
		// Walks the list backwards so that RemoveAt does not skip entries; a target at zero health
		// or less is dropped after its hit.
		for (int i = Targets.Count - 1; i > -1; --i)
		{
			GameObject Targ = Targets[i];
			if (Targ != null)
			{
				Targ.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage));
				if (Targ.GetComponent<Attackable>().CurrentHealth <= 0)
				{
					Targets.RemoveAt(i);
				}
			}
		}
		if (Targets.Count == 0 && !bFireWithoutTargets)
		{
			StopFire();
		}
		else
		{
			NextAttackTime = Time.timeSinceLevelLoad + AttackDelay;
		}
		// bFired stays true until the cooldown ends, so only one FireLoop runs per burst.
		if (!bFired)
		{
			StartCoroutine("FireLoop");
		}
		bFired = true;
	}

	IEnumerator FireLoop()
	{
		yield return new WaitForSeconds(FireDuration);
		StopFire();
		// Setting the cooldown after StopFire makes CanFire reject new targets for
		// CooldownDuration.
		bCooldown = true;

		yield return new WaitForSeconds(CooldownDuration);
		bCooldown = false;
		bFired = false;
	}

	private void OnTriggerEnter(Collider other)
	{
		TryStartFire(other);
	}

	private void OnTriggerStay(Collider other)
	{
		TryStartFire(other);
	}
	
	private void TryStartFire(Collider other)
	{
		if (!CanFire())
		{
			return;
		}

		GameObject otherGO = other.gameObject;

		// CanAddTarget may replace otherGO with its parent, which is why otherGO is passed by ref.
		if (CanAddTarget(ref otherGO))
		{
			Targets.Add(otherGO);
			enabled = true;
			StartFireFX();
			// A time already past is pushed a full delay ahead, so a new target is first hit
			// AttackDelay after it enters.
			if (NextAttackTime < Time.timeSinceLevelLoad)
			{
				NextAttackTime = Time.timeSinceLevelLoad + AttackDelay;
			}
		}
	}

	public virtual bool CanAddTarget(ref GameObject tgt)
	{
		Attackable tgtAtk = tgt.GetComponent<Attackable>();
		// A collider on a child object is resolved to a parent that has Attackable; targets
		// already in the list are rejected.
		if (tgtAtk == null && tgt.transform.parent != null)
		{
			tgt = tgt.transform.parent.gameObject;
			tgtAtk = tgt.GetComponent<Attackable>();
		}

		return tgtAtk != null
			&& tgtAtk.IsAttackable()
			&& !Targets.Contains(tgt);
	}

	public override void Update()
	{
		if (!CanFire())
		{
			return;
		}

		if (Time.timeSinceLevelLoad >= NextAttackTime)
		{
			Fire();
		}
	}

	public override void TurretLookAt() { }

	private void OnTriggerExit(Collider other)
	{
		GameObject exitGO = other.gameObject;
		if (exitGO.GetComponent<Attackable>() == null && exitGO.transform.parent != null)
		{
			exitGO = exitGO.transform.parent.gameObject;
		}
		// Resolves to the parent the same way CanAddTarget does, so the matching entry is removed.
		Targets.Remove(exitGO);
		if (Targets.Count == 0 && !bFireWithoutTargets)
		{
			StopFire();
		}
	}

	protected override void SetStun(bool bNewStun)
	{
		base.SetStun(bNewStun);

		// Any change in stun state cancels a running burst and its cooldown.
		StopCoroutine("FireLoop");
		bCooldown = false;
		bFired = false;
		StopFireFX();
	}

	public override void StopFire()
	{
		base.StopFire();
		Targets.Clear();
		enabled = false;
	}

	public override void StartFireFX()
	{
		bWasPlayingFireFX = true;

		int UpgradeVal = Level;

		if(LaserFx.Length > 0)
		{
			LaserFx[0].SetActive(true);
		}
		// Effects are indexed by Level, and a level past the end of the array plays no particle
		// effect.
		if (FiringEffects.Length > UpgradeVal && FiringEffects[UpgradeVal] != null)
		{
			FiringEffects[UpgradeVal].Play();
		}
		base.StartFireFX();
	}

	public override void LateUpdate()
	{
	}

	public override void StopFireFX()
	{
		// The flag lets repeated stop calls skip the loops over the effects.
		if (bWasPlayingFireFX)
		{
			bWasPlayingFireFX = false;
			foreach (GameObject Fx in LaserFx)
			{
				if (Fx)
				{
					Fx.SetActive(false);
				}
			}
			foreach (ParticleSystemAutoDeactivate Fx in FiringEffects)
			{
				if (Fx)
				{
					Fx.Stop();
				}
			}
		}

		base.StopFireFX();
	}

	void SetRendererEnabled(bool bEnable)
	{
		if (renderer != null)
		{
			renderer.enabled = bEnable;
		}
		else
		{
			Renderer newRend = GetComponentInChildren<Renderer>();
			if (newRend != null)
			{
				newRend.enabled = bEnable;
			}
		}			
	}
}
