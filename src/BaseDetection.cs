/*
 * Detects targets through a trigger collider whose transform is scaled to the current upgrade
 * level's range. Each overlapping collider goes to the subclass's TryAddTarget and each exit goes
 * to TryRemoveTarget. Range and inner range come from per-level arrays indexed by the upgrade
 * component's CurrentLevel. The enabled flag gates all trigger handling, and the building state
 * handlers below switch it on and off. In static mode, one overlap query shortly after Init fills
 * targets without waiting for trigger callbacks.
 */
using UnityEngine;


public abstract class BaseDetection : MonoBehaviour {
	public int[] RangeLevels;
	public int[] InnerRangeLevels;
	
	
	protected BuildingUpgrade UpgradeComponent;
	
	
	public GameObject DetectingUnit;
	
	public bool UsesCustomRange = false;
	public bool IgnoresLeaves = false;
	
	private Vector3 InitialScale;
	
	// HACK: Ignore the inner radius as long as we have a movement target. Should be fixed with proper attack munition and ranges
	private bool bIgnoreInnerRadius = false;


    public bool StaticMode = false;

    public LayerMask StaticModeLayerMask;
	
	/// <summary>
	/// A level past the end of the array logs an error and falls back to 1. Without an upgrade
	/// component, index 0 is read, so an empty array throws.
	/// </summary>
	protected int Range { 
		get { 
			if (UpgradeComponent != null) {
				if (RangeLevels.Length <= UpgradeComponent.CurrentLevel) {
					// Wrong number of level values
                    Debug.LogError("ERROR: EnemyDetection: Missing InnerRangeLevel info for upgrade level: " + UpgradeComponent.CurrentLevel + " in: " + gameObject);
                    return 1;
				}
				return RangeLevels[UpgradeComponent.CurrentLevel];
			}
			
			return RangeLevels[0];
		}
	}
	
	protected int InnerRange { 
		get { 
			if (UpgradeComponent != null) {
				if (InnerRangeLevels.Length <= UpgradeComponent.CurrentLevel) {
					// Wrong number of level values
                    Debug.LogError("ERROR: EnemyDetection: Missing InnerRangeLevel info for upgrade level: " + UpgradeComponent.CurrentLevel + " in: " + gameObject);
                    return 1;
				}
				return InnerRangeLevels[UpgradeComponent.CurrentLevel];
			}

			return InnerRangeLevels[0];
		}
	}
	
	/// <summary>
	/// Saves the unscaled transform scale so later rescales multiply it rather than compound. With
	/// Range 5 and scale (1,1,1) the result is (10,10,10), so a collider of local radius 0.5
	/// reaches 5 units.
	/// </summary>
	protected void Init(){
		InitialScale = transform.localScale;
        if (!UsesCustomRange)
        {
            transform.localScale *= (2 * Range);
        }

        if (StaticMode)
        {
		    // Invoked by name, so renaming CheckStatic silently stops static detection.
		    Invoke("CheckStatic", 0.3f);
        }
	}

	void CheckStatic() {

        Collider[] colliders = null;
        
        if (collider is SphereCollider)
        {
            SphereCollider sphereCollider = collider as SphereCollider;
            // The radius is scaled by the x component of the world scale only.
            colliders = Physics.OverlapSphere(transform.TransformPoint(sphereCollider.center), sphereCollider.radius * transform.lossyScale.x, StaticModeLayerMask);
        }
        else if (collider is CapsuleCollider)
        {
            CapsuleCollider capsuleCollider = collider as CapsuleCollider;
            // The capsule is treated as a sphere of its radius; its height is ignored.
            colliders = Physics.OverlapSphere(transform.TransformPoint(capsuleCollider.center), capsuleCollider.radius * transform.lossyScale.x, StaticModeLayerMask);
        }
        else if (collider is BoxCollider)
        {
            Collider[] hitColliders = null;

            BoxCollider boxCollider = collider as BoxCollider;

            // The sphere around the box's world bounds is a broad query. The Intersects test
            // narrows it to overlapping bounds, and the early return skips the shared loop.
            hitColliders = Physics.OverlapSphere(transform.TransformPoint(boxCollider.center), boxCollider.bounds.extents.magnitude, StaticModeLayerMask);

            foreach (Collider other in hitColliders)
            {
                if (boxCollider.bounds.Intersects(other.bounds))
                {
                    TryAddTarget(other);
                }
            }
            return;
        }
        else
        {
            Debug.LogError("Collision type not implemented (and nontrivial).");
            return;
        }

		foreach (Collider other in colliders)
		{
			TryAddTarget(other);
		}
	}
	
	
	protected void OnTriggerEnter(Collider other){
		if (!enabled) { return; }
		
		TryAddTarget(other);
	}
	
	protected void OnTriggerStay(Collider other){
		if (!enabled) { return; }
		
		TryAddTarget(other);			
	}
	
	protected void OnTriggerExit(Collider other){
		// With IgnoresLeaves set, a target stays once acquired.
		if (!enabled || IgnoresLeaves) { return; }
		
		TryRemoveTarget(other.gameObject);
	}
	
	
	void SetBuildingOnline(bool bOnline){
		enabled = bOnline;
	}
	
	
	protected void OnSelect(bool selected){
		SetRendererEnabled(selected);
	}
	

	protected void SetUpgradeMode(bool bUpgrading){
		SetBuildingOnline(!bUpgrading);
	}
	
	/// <summary>
	/// NewLevel is unused; Range reads UpgradeComponent.CurrentLevel instead.
	/// </summary>
	protected void SetBuildingLevel(int NewLevel){
		if (!UsesCustomRange) { 
			transform.localScale = (2 * Range) * InitialScale;
		}
	}
	
	public virtual void SetUnitLevel(int NewLevel){
		if (!UsesCustomRange) { 
			transform.localScale = (2 * Range) * InitialScale;
		}
	}
	
	protected void SetPlacementMode(bool bIsPlacing){
	}
	
	void SetRendererEnabled(bool bEnable){
		if (renderer != null) {
			renderer.enabled = bEnable;
		} else {
			Renderer childRenderer = GetComponentInChildren<Renderer>();
			if (childRenderer != null) {
				childRenderer.enabled = bEnable;
			}
		}
	}
	
	protected void InitUpgradeComponent(BuildingUpgrade NewUpgrade){
		UpgradeComponent = NewUpgrade;
		
		SetBuildingLevel(UpgradeComponent.CurrentLevel);
		
		if (UpgradeComponent != null && UpgradeComponent.IsBeingWorkedOn()) {
			enabled = false;
		}
	}
	
	
	public void PostLoadBuilding(GameObject b){
		BuildingInfo info = b.GetComponent<BuildingInfo>();
		// Runs only for a building that is alive, built and not being upgraded.
		enabled = (!info.IsDead() && info.bIsBuilt && (UpgradeComponent == null || !UpgradeComponent.IsBeingWorkedOn()));
	}
	

	protected virtual void HealthDepleted() {
		enabled = false;
	}
	

	protected void RepairFinished(GameObject building) {

        BuildingInfo info = building.GetComponent<BuildingInfo>();
		
        enabled = info.bIsBuilt;
	}
	

	protected void StartAttack(){
		enabled = true;
		
		if (!UsesCustomRange) { 
			transform.localScale = (2 * Range) * InitialScale;
		}
	}

    /// <summary>
    /// Compares horizontal distance only, because both y values are zeroed. With InnerRange 2 and
    /// Range 8, distance 1 fails, 5 passes and 9 fails; after a movement target is set, distance 1
    /// passes too. Custom-range detectors accept any target.
    /// </summary>
    protected bool TargetInRange(GameObject tgt)
    {
        if (UsesCustomRange)
        {
            return true;
        }

        Vector3 enemyPos = tgt.transform.position;
        enemyPos.y = 0;
        Vector3 towerPos = transform.position;
        towerPos.y = 0;

        float distance = Vector3.Distance(enemyPos, towerPos);

        if ((!bIgnoreInnerRadius && distance >= InnerRange) || bIgnoreInnerRadius)
        {
            if (distance <= Range)
            {
                return true;
            }
        }


        return false;
    }

    protected abstract void TryRemoveTarget(GameObject obj);
    protected abstract bool TryAddTarget(Collider other);
	
	
	void SetMovementTarget(GameObject NewTarget){
		// Nothing in this class clears the flag, so the inner radius stays ignored from here on.
		bIgnoreInnerRadius = true;
	}
	
	
	void SetBattleEndMode(bool bAttackerWins){
		enabled = false;
	}
}
