/*
 * A hitscan weapon. Fire advances the attack clock, starts the effects and, after FireDelay,
 * damages the current target, or everything on ValidTargetLayers within DamageRadius of it. A hit
 * sets a flag that LateUpdate consumes to place the tracer, hit and muzzle effects for the current
 * level, after the base LateUpdate has cleared the firing animation. While a target exists, the
 * line renderers are stretched from their own positions to it every LateUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Server;

public class WeaponInstantHit : WeaponBase
{
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public ParticleSystemAutoDeactivate[] Tracers;
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public ParticleSystemAutoDeactivate[] HitEffects;
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public ParticleSystemAutoDeactivate[] FiringEffects;



	public List<LineRenderer> LinePrefabs;
	public float LineWidthRangeMin;
	public float LineWidthRangeMax;

	public float DamageRadius;

	public float FireDelay;
	public float HitDelay;
	/// <summary>
	/// How much longer the beam tracer should last after it hits its target
	/// </summary>
	public float TracerLifetimeOffset;
	bool bPlayFiringFX = false;

	public override void Fire()
	{
		// Adding to the old time rather than to now keeps a steady rate: NextAttackTime 10 with a
		// delay of 2 gives 12, even when this frame is at 10.3.
		NextAttackTime += AttackDelay;
		StartFireFX();
		StartCoroutine(DelayedFire());
	}

	IEnumerator DelayedFire()
	{
		yield return new WaitForSeconds(FireDelay);
		// The target can be lost during FireDelay, and then no damage is dealt and no effects are
		// played.
		if (CurrentTarget != null)
		{
			bPlayFiringFX = true;
			if (DamageRadius > 0)
			{
				Collider[] Cols = Physics.OverlapSphere(CurrentTarget.transform.position, DamageRadius, ValidTargetLayers);
				foreach (Collider col in Cols)
				{
					col.gameObject.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage), SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				CurrentTarget.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage), SendMessageOptions.DontRequireReceiver);
			}			
		}
	}

	private void StartAttack()
	{
		enabled = true;
	}


	public override void Update()
	{
		base.Update();		
	}

	public override void LateUpdate()
	{
		base.LateUpdate();


		bool bHasLine = LinePrefabs.Count > 0;
		if (bHasLine && CurrentTarget != null)
		{			
			foreach (LineRenderer Line in LinePrefabs)
			{
				if (Line != null)
				{
					Line.SetPosition(0, Line.transform.position);
					Line.SetPosition(1, CurrentTarget.transform.position);
					// Width is jittered only when at least one bound is positive.
					if (LineWidthRangeMax > 0 || LineWidthRangeMin > 0)
					{						
						float LineWidth = UnityEngine.Random.Range(LineWidthRangeMin, LineWidthRangeMax);
						Line.SetWidth(LineWidth, LineWidth);
					}
				}
			}
		}

		if (bPlayFiringFX && CurrentTarget != null)
		{
			PlayFiringFX();
			bPlayFiringFX = false;
		}
	}

	private void PlayFiringFX()
	{		
		float LifeTime = 0;

		int UpgradeVal = Level;
		// When Level equals internalLevel, which is always the case without an upgrade component,
		// effect index 0 is used.
		if (UpgradeVal == internalLevel)
		{
			UpgradeVal = 0;
		}

		Vector3 TargetPos;
		
		if (CurrentTarget.transform.collider != null)
		{
			TargetPos = CurrentTarget.transform.collider.bounds.center;
		}
		else
		{
			TargetPos = CurrentTarget.transform.position;
		}		
		
		if (Tracers.Length > UpgradeVal && Tracers[UpgradeVal] != null)
		{
			ParticleSystemAutoDeactivate Tracer = Tracers[UpgradeVal];
			Tracer.transform.position = GetMuzzlePosition();
			
			if (CurrentTarget.transform.collider != null)
			{
				Ray ray = new Ray(Tracer.transform.position, TargetPos - Tracer.transform.position);
				RaycastHit hit = new RaycastHit();
				// A raycast of up to 100 units against the target's collider alone moves the
				// endpoint onto the surface that faces the muzzle.
				if (CurrentTarget.transform.collider.Raycast(ray, out hit, 100.0f))
				{
					TargetPos = hit.point;
				}
			}
				
			Tracer.transform.LookAt(TargetPos);
			
			// The lifetime covers the tracer's flight: a distance of 20 at start speed 40 with an
			// offset of 0.1 gives 0.6 seconds.
			LifeTime = TracerLifetimeOffset + (TargetPos - Muzzle.transform.position).magnitude / Tracer.particleSystem.startSpeed;
			foreach (ParticleSystem Effect in Tracer.GetComponentsInChildren<ParticleSystem>(true))
			{
				Effect.startLifetime = LifeTime;
			}
			Tracer.Play();
		}
		
		if (HitEffects.Length > UpgradeVal && HitEffects[UpgradeVal] != null)
		{
			// The hit effect is delayed until the tracer arrives, plus HitDelay.
			float StartTime = HitDelay + LifeTime;
			foreach (ParticleSystem Effect in HitEffects[UpgradeVal].GetComponentsInChildren<ParticleSystem>(true))
			{
				Effect.startDelay = StartTime;
			}
			HitEffects[UpgradeVal].transform.position = TargetPos;
			HitEffects[UpgradeVal].Play();
		}
		
		if (FiringEffects.Length > UpgradeVal && FiringEffects[UpgradeVal] != null)
		{
			FiringEffects[UpgradeVal].Play();
		}

		if (LinePrefabs.Count > 0)
		{
			foreach (LineRenderer Line in LinePrefabs)
			{
				Line.enabled = true;
				Line.SetPosition(0, Line.transform.position);
				Line.SetPosition(1, TargetPos);
			}
		}
	}

	public override void StopFireFX()
	{
		// Both ends are collapsed onto the line's own position so that no old beam stays visible.
		if (LinePrefabs.Count > 0)
		{
			foreach (LineRenderer Line in LinePrefabs)
			{
				if (Line != null)
				{
					Line.enabled = false;
					Line.SetPosition(0, Line.transform.position);
					Line.SetPosition(1, Line.transform.position);
				}
				else
				{
					Debug.LogWarning(gameObject + " has LinePrefabs with nulls. Parent: " + gameObject.transform.parent.gameObject);
				}
			}
		}
		
		base.StopFireFX();
	}

	private Vector3 GetMuzzlePosition()
	{
		return Muzzle.transform.position;		
	}
}
