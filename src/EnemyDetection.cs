using UnityEngine;

/// <summary>
/// Keeps at most one current target at a time; a marked target can replace it, and the linked
/// weapons follow whatever target it picks.
/// </summary>
public class EnemyDetection : BaseDetection
{
    Attackable CurrentTarget;
    Attackable PriorityTarget;
	
	public WeaponBase[] SlavedWeapons;
	
	// Use this for initialization
	void Awake () 
    {
        Init();
		
		foreach(WeaponBase weapon in SlavedWeapons)
		{
			// Marks each linked weapon as slaved so its targets come from this detector through
			// SlaveSetAttackTarget.
			weapon.bIsSlaved = true;
		}
	}
	
	void Start()
	{
		if ( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY )
		{
			// In replay mode the trigger is disabled so no new targets are picked up during
			// playback.
			collider.enabled = false;
		}		
	}


    void FixedUpdate()
    {
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && CurrentTarget != null)
		{
			//make sure we keep our target in range
			if(! CurrentTarget.IsAttackable() || ! TargetInRange(CurrentTarget.gameObject))
			{
				// Dropping an out-of-range or non-attackable target here lets a new one be taken
				// on the next trigger event.
				ClearTarget();
			}
        }
    }
	
	
	void HealthDepleted()
	{
		gameObject.SetActive(false);
	}

    protected void ClearTarget()
    {
        if(CurrentTarget != null)
        {
            if (DetectingUnit == null)
            {
                Debug.Log("Detecting Unit not set in " + gameObject + " in parent " + gameObject.transform.parent);
            }
            else
            {
                // Tells the unit and its children to stop attacking this object before the
                // reference is cleared.
                DetectingUnit.BroadcastMessage("ClearAttackTarget", CurrentTarget.gameObject);
            }
            CurrentTarget = null;
        }
    }

    protected override void TryRemoveTarget(GameObject go)
    {
        //ignore this falloff if we don't currently have a target.
        if (CurrentTarget == null)
        {
            return;
        }

        Attackable checkTarget = go.GetComponent<Attackable>();

        // The collider may sit on a child object, so the parent is checked for the Attackable as
        // well.
        if(checkTarget == null && go.transform.parent != null)
            checkTarget = go.transform.parent.gameObject.GetComponent<Attackable>();

        if (checkTarget == CurrentTarget)
        {
            ClearTarget();
        }
    }
	
    protected override bool TryAddTarget(Collider other)
    {
		bool bMarkModIsAttackable = false;
		if (other.gameObject.GetComponent<TowerMarkModEffect>() && other.gameObject.GetComponent<TowerMarkModEffect>().isMarkActive )
			bMarkModIsAttackable = true;
			
        if(CurrentTarget != null)
		{
			// With a target already held, only an object whose mark is active can get past this
			// point and replace it.
			if(! other.gameObject.GetComponent<TowerMarkModEffect>() || ! other.gameObject.GetComponent<TowerMarkModEffect>().isMarkActive)
			return false; 	//we already have a target, so don't do anything with this one
		}
			

        Attackable otherAttackable = other.gameObject.GetComponent<Attackable>();

        if (otherAttackable == null && other.transform.parent != null)
            otherAttackable = other.transform.parent.gameObject.GetComponent<Attackable>();

        //if we didn't find an attackable, then just return without doing anything else
        if(otherAttackable == null) 		
			return false; 
				
		
        // A dead priority target is released so that another marked object can take its place.
        if (PriorityTarget != null && PriorityTarget.CurrentHealth <= 0)
        {
            PriorityTarget = null;
        }

        if(bMarkModIsAttackable && PriorityTarget == null)
        {
            PriorityTarget = otherAttackable;
        }

        //If the target we are looking at is not the overriden target, and we already have a target, then we don't really care, 
        //otherwise, if the target we are looking at is the current target and the target is the same as the priority target (null)
        //we don't really care
        if( (CurrentTarget != null && otherAttackable != PriorityTarget) ||
            (otherAttackable == CurrentTarget && CurrentTarget != null))
        {
            return false;
        }


        //set our new current target
        //if the new object has an attackable component, and it is also attackable,
        if (otherAttackable != null && otherAttackable.IsAttackable() && TargetInRange(otherAttackable.gameObject))
        {
			CurrentTarget = otherAttackable;

			//Let the unit know it has a new enemy.
			transform.transform.parent.BroadcastMessage("SetAttackTarget", CurrentTarget.gameObject);
			
			foreach(WeaponBase weapon in SlavedWeapons)
			{
				// Linked weapons get the target directly, since the broadcast only reaches the
				// parent's hierarchy.
				weapon.SlaveSetAttackTarget(CurrentTarget.gameObject);
			}

            return true;			
        }
        return false;
	}
	
	void OnDisable()
	{
		ClearTarget();
	}

    void SetPriorityTarget(GameObject newTarg)
    {
        Debug.LogWarning("SetPriorityTarget is deprecated.  It is an artifact of when we had walls.");
        if(PriorityTarget != newTarg.GetComponent<Attackable>())
        {
            PriorityTarget = newTarg.GetComponent<Attackable>();

            //we only care if the script is enabled, otherwise no need to do something
            if(enabled)
            {
                //only do anything if the priority target is actually in range
                if(TargetInRange(newTarg))
                {
                    // Goes through the usual add path so the range and attackable checks still
                    // apply.
                    TryAddTarget(newTarg.collider);
                }
            }
        }
    }
}
