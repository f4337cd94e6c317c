/*
 * Shared targeting, timing, stun and firing-effect logic for weapon components, with subclasses
 * supplying Fire and adjusting the checks and effects. A target arrives through SetAttackTarget or
 * ReplayTargetSet, which records a ReplayEventTarget, enables the component and primes
 * NextAttackTime. Update then calls Fire whenever the clock passes NextAttackTime while CanFire
 * holds, and aims the turret. Damage and delay come from per-level arrays indexed by Level, which
 * reads the BuildingUpgrade component when one was set and internalLevel otherwise. Clearing or
 * losing the target, stun and battle end all stop effects or firing.
 */
using UnityEngine;
using System.Collections.Generic;
using Server;

/// <summary>
/// Base class for the other weapon types, sets animations and damages things. Submit a bug if you find an undocumented feature.
/// </summary>
public class WeaponBase : MonoBehaviour
{
	/// <summary>
	/// Seconds between attacks for each level, indexed by Level; it needs an entry for every level
	/// the weapon can reach.
	/// </summary>
	public float[] AttackDelayLevels;
	/// <summary>
	/// Base damage for each level, indexed like AttackDelayLevels; its Length also marks the top
	/// level for NextLevelDamage.
	/// </summary>
	public float[] DamageLevels;
	public GameObject Muzzle;
	public GameObject TurretPitch;
	public GameObject TurretYaw;
	public Animator Anim = null;
	[AudioCueRefAttr]
	public AudioCue FireCue;

	public LayerMask ValidTargetLayers;
	public bool UsesDirectionFiringAnims = false;

	protected GameObject CurrentTarget;
	protected float NextAttackTime;
	protected bool bBattleEndMode = false;
	protected BuildingUpgrade UpgradeComponent;
	/// <summary>
	/// Holds the UnitInfo or BuildingPlacement picked in Awake, which supplies WeaponId and the
	/// isBuilding flag for replay events.
	/// </summary>
	private Object EventObject;
	/// <summary>
	/// Added to the table damage before WeaponMultiplierMod is applied; with the defaults 0 and 1
	/// the table value is used unchanged.
	/// </summary>
	protected double WeaponAddPreMultMod = 0;
	/// <summary>
	/// Multiplies the delay and divides the firing animation speed, so 0.5 halves the delay and
	/// doubles Anim.speed.
	/// </summary>
	protected double AttackDelayMod = 1;
	protected double WeaponMultiplierMod = 1;
	protected int internalLevel;
	/// <summary>
	/// Set after a Fire in Update so that the firing animation flag is dropped again in LateUpdate
	/// or in the next Update.
	/// </summary>
	protected bool bFired = false;
    [HideInInspector]
    public bool bIsSlaved = false; // if this is locked on to a player targeted tower
    public bool bTurretObjLooksAt = true;
	protected bool bUnitDead = false;
	/// <summary>
	/// Compared against 0.5 by IsStunned; writes go through ApplyStun so that SetStun runs whenever
	/// the stunned state flips.
	/// </summary>
	double StunCount = 0;
	/// <summary>
	/// Taken in Awake before firing changes Anim.speed, so that ClearTarget can put the speed back.
	/// </summary>
	protected float InitialAnimSpeed;

	private int WeaponId
	{
		get
		{
			// Uses a building's SerializedReferenceId when EventObject is a BuildingPlacement and
			// a unit's SpawnedIndex otherwise, so EventObject has to be one of the two.
			return EventObject as BuildingPlacement != null ? (EventObject as BuildingPlacement).SerializedReferenceId : (EventObject as UnitInfo).SpawnedIndex;
		}
	}

	protected double TotallyATestProperty
	{
		get
		{
			print ("TotallyATestProperty get");
			return 5;
		}
		set
		{
			print ("TotallyATestProperty set " + value);
		}
	}

	/// <summary>
	/// The tower's upgrade level, 0-indexed. 0 is level 1.
	/// </summary>
	public int Level
	{
		// Falls back to internalLevel, which SetUnitLevel writes, when InitUpgradeComponent has
		// supplied no upgrade component.
		get
		{
			if (UpgradeComponent != null)
			{
				return UpgradeComponent.CurrentLevel;
			}
			return internalLevel;
		}
	}

	/// <summary>
	/// The amount of time in seconds between attacks.
	/// </summary>
	protected float AttackDelay
	{
		get
		{
			// Mathf.Max clamps a negative level to index 0. With AttackDelayLevels {2, 1.5}, Level
			// 1 and AttackDelayMod 0.8, the delay is 1.5 * 0.8 = 1.2 seconds.
			return AttackDelayLevels[Mathf.Max(0, Level)] * (float)AttackDelayMod;
		}
	}

	/// <summary>
	/// The amount of damage done on each attack at the current tower level.
	/// </summary>
	public float Damage
	{
		get
		{
			// Example: WeaponAddPreMultMod 5, DamageLevels[Level] 10 and WeaponMultiplierMod 1.5
			// give (5 + 10) * 1.5 = 22.5.
			return (float)((WeaponAddPreMultMod + DamageLevels[Mathf.Max(0, Level)]) * WeaponMultiplierMod);
		}
	}

	/// <summary>
	/// How much damage the tower does at the next tower level.
	/// </summary>
	public float NextLevelDamage
	{
		get
		{
			// At the last level, where Level + 1 reaches the array length, the current damage is
			// returned, so GetUpgradeInfos reports no increase.
			if (Level + 1 >= DamageLevels.Length)
			{
				return Damage;
			}
			return (float)((WeaponAddPreMultMod + DamageLevels[Mathf.Max(0, Level + 1)]) * WeaponMultiplierMod);
		}
	}

	public bool IsStunned
	{
		get
		{
			// Any count above 0.5 stuns, so 1 is stunned and 0.3 is not.
			return StunCount > 0.5;
		}
	}

	protected double ApplyStun
	{
		get
		{
			return StunCount;
		}
		set
		{
			// Comparing the state before and after the write means SetStun runs only on a change;
			// going from 2 to 1 stays stunned and calls nothing.
			bool wasStunned = IsStunned;
			StunCount = value;
			if (IsStunned != wasStunned)
			{
				SetStun(IsStunned);
			}
		}
	}

	protected virtual void SetStun(bool bNewStun)
	{
		if (bNewStun)
		{
			if (Anim != null)
			{
				// While stunned, the animator is held in its "Building" state.
				Anim.SetBool("Building", true);
			}
		}
		else
		{
			if (Anim != null)
			{
				Anim.SetBool("Building", false);
			}
			// Leaving stun restarts the cooldown from now, so the first shot after a stun waits a
			// full AttackDelay.
			NextAttackTime = Time.timeSinceLevelLoad + AttackDelay;
		}
	}

	protected void Awake()
	{
		bIsSlaved = false;
		internalLevel = 0;

		// Without an animator the saved speed defaults to 1.
		InitialAnimSpeed = Anim != null ? Anim.speed : 1;

		if (FireCue == null)
		{
			FireCue = GetComponent<AudioCue>();
		}

		// Later checks overwrite earlier ones, so a BuildingPlacement beats a UnitInfo and the
		// parent's components beat this object's own.
		if (GetComponent<UnitInfo>() != null)
		{
			EventObject = GetComponent<UnitInfo>();
		}
		if (GetComponent<BuildingPlacement>() != null)
		{
			EventObject = GetComponent<BuildingPlacement>();
		}
		if (transform.parent != null)
		{
			if (transform.parent.GetComponent<UnitInfo>() != null)
			{
				EventObject = transform.parent.GetComponent<UnitInfo>();
			}
			if (transform.parent.GetComponent<BuildingPlacement>() != null)
			{
				EventObject = transform.parent.GetComponent<BuildingPlacement>();
			}
		}
	}

	/// <summary>
	/// Disabling the component stops Update. bUnitDead keeps CanFire false, even if the component
	/// is enabled again, until RepairFinished clears it.
	/// </summary>
	protected virtual void HealthDepleted()
	{
		enabled = false;
		bUnitDead = true;
		SetFiringAnim(false);
	}

	/// <summary>
	/// Applies a depleted-health state already stored on a loaded building, so the weapon starts
	/// out dead.
	/// </summary>
	private void PostLoadBuilding(GameObject b)
	{
		BuildingInfo info = b.GetComponent<BuildingInfo>();
		if (info != null && info.bHealthDepleted)
		{
			HealthDepleted();
		}
	}

	private void InitUpgradeComponent(BuildingUpgrade NewUpgrade)
	{
		UpgradeComponent = NewUpgrade;
	}

	private void SetUnitLevel(int newLevel)
	{
		internalLevel = newLevel;
	}

	public virtual void Update()
	{
		// Drops a firing flag still set from an earlier frame before the checks below can return
		// early.
		if (bFired)
		{
			bFired = false;
			SetFiringAnim(false);
		}

		if (!CanFire())
		{
			return;
		}

		// The subclasses move NextAttackTime forward inside Fire; this method only compares
		// against it.
		if (Time.timeSinceLevelLoad >= NextAttackTime)
		{
			Fire();
			bFired = true;
		}

		// Aiming only happens while CanFire holds, so a stunned, dead or targetless weapon keeps
		// its last pose.
		TurretLookAt();
	}

	public virtual void LateUpdate()
	{
		if (bFired)
		{
			bFired = false;
			SetFiringAnim(false);
		}
	}

	private void RepairFinished(GameObject building)
	{
		bUnitDead = false;
	}

	public virtual bool CanFire()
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

		// A missing or destroyed target turns the component off and stops the effects, so Update
		// stays idle until a new target enables it again.
		if (CurrentTarget == null)
		{
			enabled = false;
			StopFireFX();
			return false;
		}
		return true;
	}

	public virtual void TurretLookAt()
	{
		if (IsStunned)
		{
			return;
		}

		//pays a little attention to the curve, doesn't account for launch velocity and does some guesswork on the pitch of the turret
		if (bTurretObjLooksAt && CurrentTarget != null)
		{
			//clone the target's position to a new Vector3 so we don't turn the tank's turret too high or low
			Vector3 targPos;
			// Aims at the centre of the collider's bounds when there is a collider, so the turret
			// points at the body rather than at its pivot.
			if ( CurrentTarget.transform.collider != null ) {
				targPos = CurrentTarget.transform.collider.bounds.center;
			} else {
				targPos = CurrentTarget.transform.position;
			}
			
			//do all the yawing first
			if (TurretYaw != null)
			{
				// The target is projected to the yaw pivot's own height, so this part turns only
				// around the vertical axis.
				Vector3 flatTargPos = new Vector3(targPos.x, TurretYaw.transform.position.y, targPos.z);
				TurretYaw.transform.LookAt(flatTargPos, Vector3.up);
			}
			
			if (TurretPitch != null)
			{
				Vector3 flatTargPos = new Vector3(targPos.x, targPos.y, targPos.z);
				if (Muzzle != null) {
					// Lowers the aim point by the muzzle's height above the pitch pivot so the
					// barrel line meets the target; a muzzle 0.5 units above the pivot aims 0.5
					// units lower.
					Vector3 offset = TurretPitch.transform.InverseTransformPoint(Muzzle.transform.position);
					flatTargPos.y -= offset.y;
				}
				TurretPitch.transform.LookAt(flatTargPos, Vector3.up);
			}
		}
	}

	public void SetAttackTarget(GameObject NewTarget)
	{
		// Player targeting is ignored during replays, which use ReplayTargetSet instead, and while
		// the weapon is slaved. CanTarget also requires a non-null target.
		if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && bIsSlaved == false && CanTarget(NewTarget))
		{
			SetAttackTargetImpl(NewTarget);
		}
	}

	private void ReplayTargetSet(GameObject NewTarget)
	{
		SetAttackTargetImpl(NewTarget);
	}

	private void ClearReplayTarget()
	{
		// this is special, as we don't want to fire off another target event
		ClearTarget(false);
	}

	private void SetAttackTargetImpl(GameObject NewTarget)
	{
		if (CurrentTarget != NewTarget)
		{
			// The event is recorded before the target changes, so every change is captured,
			// including a change to null with target id -1.
			bool isBuilding = EventObject as BuildingPlacement != null;
			new ReplayEventTarget(WeaponId, GetTargetId(NewTarget), isBuilding);

			// Stops effects and restores the animator speed without recording a second replay
			// event.
			ClearTarget(false);
			CurrentTarget = NewTarget;
			if (CurrentTarget != null)
			{
				enabled = true;
				// An expired cooldown is reset to now so the first shot can come this frame; a
				// cooldown still pending is kept, so switching targets cannot skip it.
				if (Time.timeSinceLevelLoad - NextAttackTime >= 0.0f)
				{
					NextAttackTime = Time.timeSinceLevelLoad;
				}
			}
		}
	}

	private int GetTargetId(GameObject targ)
	{
		if (targ == null)
		{
			return -1;
		}

		if (targ.GetComponent<UnitInfo>() != null)
		{
			// Units report their id through SetSpawnedIndex and buildings through
			// SerializedReferenceId; anything else gets -1, the same as a null target.
			return targ.GetComponent<UnitInfo>().SetSpawnedIndex();
		}
		else if (targ.GetComponent<BuildingPlacement>() != null)
		{
			return targ.GetComponent<BuildingPlacement>().SerializedReferenceId;
		}

		return -1;
	}

	public bool CanTarget(GameObject NewTarget)
	{
		// Tests the target's layer bit against the mask; a layer 8 target is valid only when bit 1
		// << 8 = 256 is set in ValidTargetLayers.
		return ((ValidTargetLayers.value & (1 << NewTarget.layer)) != 0);
	}

	public void SlaveSetAttackTarget(GameObject NewTarget)
	{
		// Lifts the slave flag for a single call so the guard in SetAttackTarget lets this target
		// through, then locks out later plain SetAttackTarget calls.
		bIsSlaved = false;
		SetAttackTarget(NewTarget);
		bIsSlaved = true;
	}

	public virtual void StartFireFX()
	{
		SetFiringAnim(true);
		if(FireCue != null)
		{
			FireCue.Play();			
		}
	}

	public virtual void SetFiringAnim(bool tf)
	{
		if (Anim != null)
		{
			Anim.SetBool ("Firing", tf);
			if(tf)
			{
				// The speed scales inversely with the delay modifier, so AttackDelayMod 0.5 plays
				// at speed 2.
				Anim.speed = 1.0f/(float)AttackDelayMod;
			}

			if (CurrentTarget != null && UsesDirectionFiringAnims) {
				// Picks one direction from the dot products with forward and right: the larger
				// magnitude wins, and ties go to front or back. A target straight to the right
				// gives forward 0 and right 1, so only FiringRight is set.
				Vector3 tgtDir = Vector3.Normalize(CurrentTarget.transform.position - transform.position);
				float DotResult = Vector3.Dot (tgtDir, Vector3.Normalize (transform.forward));
				float DotStrafeResult = Vector3.Dot (tgtDir, Vector3.Normalize (transform.right));
				bool bFront = DotResult >= 0 && Mathf.Abs( DotStrafeResult ) <= Mathf.Abs( DotResult );
				bool bBack = DotResult < 0 && Mathf.Abs( DotStrafeResult ) <= Mathf.Abs( DotResult );
				bool bRight = DotStrafeResult >= 0 && Mathf.Abs( DotStrafeResult ) > Mathf.Abs( DotResult );
				bool bLeft = DotStrafeResult < 0 && Mathf.Abs( DotStrafeResult ) > Mathf.Abs( DotResult );
				Anim.SetBool ("FiringFront", tf && bFront);
				Anim.SetBool ("FiringBack", tf && bBack);
				Anim.SetBool ("FiringRight", tf && bRight);
				Anim.SetBool ("FiringLeft", tf && bLeft);
			}
		}
	}

	public virtual void StopFireFX()
	{
		SetFiringAnim(false);
		if(FireCue != null)
		{
			FireCue.Stop();
		}
	}

	public virtual void Fire()
	{
	}

	/// <summary>
	/// allowEvent tells whether to fire off the ReplayEventTarget or not, it will be true when an actual user action cleared the tower, false if we are clearing it because the target got destroyed.
	/// </summary>
	/// <param name="allowEvent">If set to <c>true</c> [allow event].</param>
	public virtual void ClearTarget(bool allowEvent = true)
	{
		if (allowEvent)
		{
			bool isBuilding = EventObject as BuildingPlacement != null;
			new ReplayEventTarget(WeaponId, -1, isBuilding);
		}

		StopFireFX();		
		CurrentTarget = null;
		// Disabling the component keeps Update from running again until a new target is set.
		enabled = false;

		if (Anim != null)
		{
			Anim.speed = InitialAnimSpeed;
		}
	}

	public virtual void StopFire()
	{
		ClearTarget(true);
	}

	public virtual void ClearAttackTarget(GameObject NewTarget)
	{
		ClearTarget(true);
	}

	protected void OnDisable()
	{
		StopFireFX();
	}
	/// <summary>
	/// Only this method sets bBattleEndMode, and nothing here clears it, so CanFire stays false for
	/// the rest of the battle.
	/// </summary>
	private void SetBattleEndMode(bool bAttackerWins)
	{
		bBattleEndMode = true;
		StopFire();
	}

	protected void GetUpgradeInfos(List<BuildingUpgrade.BuildingUpgradeInfo> infos)
	{
		// Adds a damage line only when the next level is stronger; going from 10 to 15 damage adds
		// "+5".
		if (NextLevelDamage > Damage)
		{
			infos.Add(new BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.DAMAGE, "+"+(NextLevelDamage-Damage)));
		}
	}
}
