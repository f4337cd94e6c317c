using UnityEngine;
using System.Collections;

/// <summary>
/// Turret weapon that fires arcing projectiles at a fixed launch angle, aiming ahead of moving
/// targets; with no projectile prefab it hits instantly.
/// </summary>
public class WeaponProjectile : WeaponBase
{
	public float ShootAngle = 60.0f; //the launch angle of the projectile in degrees
	public float LifeTime = 3.0f;    //the time to live of a projectile 
	
	public MultiMuzzleInfo[] MuzzleLocations;
	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public int[] MuzzleLocLevelMap;
	
	public GameObject ProjPrefab;
	/// <summary>
	/// Indexed by the upgrade level, or index 0 when there is no upgrade component, so it needs an
	/// entry for every reachable level.
	/// </summary>
	public float[] RadiusLevels;
	
	public float FireDelay;
	
	private Vector3 targetLoc;
	
	/// <summary>
	/// Scales the predicted flight time; 1 aims at the full predicted position, smaller values aim
	/// closer to where the target is now.
	/// </summary>
	private float LeadMult = 1.0f;
	
	public int NumMuzzles = 1;
	public int MuzzleNum;
	
	[System.Serializable]
	public class MuzzleInfo
	{
		public Transform transform;
		public ParticleSystemAutoDeactivate muzzleFlash;
	}
	//contains a projectile prefab and a list of spawn locations for muzzle flashes
	//used to setup muzzle locations and effects for a specific upgrade level
	[System.Serializable]
	public class MultiMuzzleInfo
	{
		public GameObject ProjPrefab = null;
		public MuzzleInfo[] MuzzleInfos;
	}
	
	/// <summary>
	/// Area damage radius for the current upgrade level.
	/// </summary>
	protected float damageRadius
	{
		get{
			if(UpgradeComponent != null)
			{
				return RadiusLevels[UpgradeComponent.CurrentLevel];
			}
			return RadiusLevels[0];
		}
	}
	
	/// <summary>
	/// update
	/// </summary>
	public override void Update () 
	{
		base.Update();
	    if(CurrentTarget)
		{
			SetFireLocation();
		}
	}
	
	//LookAhead only works on targets that have a rigidbody or character controller
	private float GetFlightTime()
	{
		if(CurrentTarget == null)
		{
			return 0;
		}
		
		//initial velocity ignoring height difference
		Vector3 v = BallisticVel(CurrentTarget.transform.position, ShootAngle);
		v.y = 0.0f;
		
		//assume we can travel in a straight line since we are using shorter range projectiles
		//use the lead to adjust how close to the target's current location we aim for
		float FlightTime;
		Vector3 displacement = CurrentTarget.transform.position - gameObject.transform.position;
		displacement.y = 0.0f;
		// A zero velocity from BallisticVel (target too high to reach) makes this divide by zero
		// and yields infinity or NaN.
		FlightTime = displacement.magnitude / v.magnitude * LeadMult;
		return FlightTime;
	}
	
	//use where you aim prediction
	private void SetFireLocation()
	{
		if(CurrentTarget == null)
		{
			return;
		}
		
		// Velocity is read from a CharacterController first, then a Rigidbody; a target with
		// neither is treated as stationary.
		CharacterController CC = CurrentTarget.GetComponent<CharacterController>();
		Vector3 Velocity = Vector3.zero;
		if(CC != null)
		{
			Velocity = CurrentTarget.GetComponent<CharacterController>().velocity;
		}
		else 
		{
			Rigidbody rbody = CurrentTarget.GetComponent<Rigidbody>();
			if (rbody != null)
			{
				Velocity = rbody.velocity;
			}
		}
		
		// Aim point is the current position plus velocity times flight time. Example: moving 3
		// units/s with a 2 s flight aims 6 units ahead.
		targetLoc = CurrentTarget.transform.position + Velocity * GetFlightTime();
	}
	
	/// <summary>
	/// Fire this instance.
	/// </summary>
	public override void Fire()
	{
		if(NumMuzzles > 1 && Anim != null)
		{
			Anim.SetFloat("MuzzleNum", (float)MuzzleNum);
		}
		
		//invoke. do fx
		StartFireFX();
		StartCoroutine(DelayedFire());
	}
	
	private IEnumerator DelayedFire()
	{
		// Cooldown is advanced before the wait so the fire delay does not let a second shot start
		// in the meantime.
		NextAttackTime += AttackDelay;
		
		// The target may die or move during this wait; the aim point is refreshed below before the
		// velocity is applied.
		yield return new WaitForSeconds(FireDelay);
		
		//invoke.
		if(MuzzleLocations.Length > 0)
		{
			//get muzzle based on level
			//turn on muzzle flash
			int CurrentLevel = MuzzleLocLevelMap[Level];
			if(MuzzleLocations[CurrentLevel].MuzzleInfos[MuzzleNum].muzzleFlash != null)	
			{
				MuzzleLocations[CurrentLevel].MuzzleInfos[MuzzleNum].muzzleFlash.Play();
			}
		}
		
		//instant hit
		if(ProjPrefab == null)
		{
			// Instant hit path: no projectile, and the muzzle index is not advanced.
			if(CurrentTarget != null)
			{
				CurrentTarget.BroadcastMessage("ReceiveAttack", new AttackInfo(this, Damage));
			}
			yield break;
		}
		
		//fire projectile
		Vector3 velocity = BallisticVel(targetLoc, ShootAngle);
		Quaternion tilt = Quaternion.identity;
		// The orientation uses the aim point from before the refresh, while the velocity below
		// uses the refreshed one.
		tilt.SetLookRotation(velocity);
		GameObject proj = Instantiate(ProjPrefab, GetMuzzlePosition(), tilt) as GameObject;
		
		//update in case we missed a frame so we lead correctly
		SetFireLocation();
		
		// Requires the prefab to have a Rigidbody and, below, a ProjAreaDamage component.
		proj.rigidbody.velocity = BallisticVel(targetLoc, ShootAngle);
		
		//setup projectile specific items
		ProjAreaDamage projScript = proj.GetComponent<ProjAreaDamage>();
		projScript.SetDamage(Damage);
		projScript.SetRadius(damageRadius);
		projScript.SetSource(this);
		projScript.SetLayerMask(ValidTargetLayers);
		
		Destroy(proj, LifeTime);
		
		if(NumMuzzles > 1)
		{
			// Cycles muzzles round-robin, e.g. with 3 muzzles the sequence is 0, 1, 2, 0.
			MuzzleNum = (MuzzleNum + 1) % NumMuzzles;
		}
	}

	//called when the building changes levels
	//used to pick what projectile prefab and muzzle position that we use when firing
	void SetBuildingLevel(int NewLevel)
	{
		// Resetting keeps MuzzleNum inside the new level's muzzle array, which may be shorter.
		MuzzleNum = 0;
		
		if(MuzzleLocLevelMap.Length > 0 && MuzzleLocations.Length > 0)
		{
			
			int LevelIndex = MuzzleLocLevelMap[NewLevel];
			
			// Muzzle count and projectile prefab come from the level's muzzle set, replacing the
			// inspector values.
			NumMuzzles = MuzzleLocations[LevelIndex].MuzzleInfos.Length;
			ProjPrefab = MuzzleLocations[LevelIndex].ProjPrefab;

			
		}
	}
	//this looks up the muzzle position and pulls it from the transforms provided in the muzzle location array
	private Vector3 GetMuzzlePosition()
	{
		if(MuzzleLocations.Length > 0)
		{
			int LevelIndex = MuzzleLocLevelMap[Level];
			return MuzzleLocations[LevelIndex].MuzzleInfos[MuzzleNum].transform.position;
		}
		
		return Muzzle.transform.position;
	}
	//this looks up the position that we use when calculating lead information
	private Vector3 GetFireCalcPostion()
	{
		return Muzzle.transform.position;
	}
	
	/// <summary>
	/// Turrets the look at.
	/// </summary>
	public override void TurretLookAt()
	{
		if(bTurretObjLooksAt && CurrentTarget != null)
		{
			Vector3 lookAt = new Vector3(targetLoc.x, targetLoc.y,targetLoc.z);
			if(TurretYaw != null)
			{
				lookAt.y = TurretYaw.transform.position.y;
				TurretYaw.transform.LookAt(lookAt, Vector3.up);
			}
			
			if(TurretPitch != null)
			{
				// t == tan(angle) * distance(transform.position, target.transform.position)
				
				lookAt.y = Mathf.Tan(ShootAngle * Mathf.Deg2Rad) * Vector3.Distance(transform.position, CurrentTarget.transform.position);
				
				TurretPitch.transform.LookAt(lookAt, Vector3.up);
			}
		}
	}
	
	public override void LateUpdate()
	{
		base.LateUpdate();
		TurretLookAt();
	}
	
	//calculates the launch velocity necessary to reach a location
	private Vector3 BallisticVel(Vector3 target, float angle)
	{	
	    Vector3 dir = target - GetFireCalcPostion();  // get target direction
	    float h = angle * Mathf.Deg2Rad;  // convert angle to radians
	    float cosH = Mathf.Cos(h);
		cosH = 1 / (cosH * cosH);
	    float tanH = Mathf.Tan(h); // calc the tangent of the radian-angle (for straight-line calculation)
	    float hDist = dir.y;  // separate Y-component from direction-distance
	    dir.y = 0.0f; // ... so it can be omitted from the next-step...
		float sqDist = dir.magnitude;  // store the length for the straight-line-calculation

		// If the target sits on or above the launch line (0.1 tolerance) no speed reaches it, and
		// a zero vector is returned.
		if((hDist-0.1f) >= sqDist*tanH)
		{
			return new Vector3(0,0,0);
		}
		
		// Denominator is negative when reachable, so with negative gravity term the square root
		// argument is positive.
		float v = Mathf.Sqrt(((Physics.gravity.magnitude / -2) * cosH * sqDist * sqDist) / (hDist - sqDist * tanH));
		dir.Normalize(); // ... now we can finally say calculations are finished, so we can normalize the length (=1)...
			
		// Slerp by angle/90 tilts the flat direction up by the launch angle, e.g. 60 degrees gives
		// two thirds of the way to vertical.
		return ( Vector3.Slerp(dir, Vector3.up, angle / 90.0f) * v);
	}
	
	/// <summary>
	/// Stores the upgrade component and reapplies muzzle settings for the current level.
	/// </summary>
	private void InitUpgradeComponent(BuildingUpgrade NewUpgrade)
	{
		UpgradeComponent = NewUpgrade;
		SetBuildingLevel(Level);
	}
}
