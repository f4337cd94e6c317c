using UnityEngine;

/// <summary>
/// This class represents a basic Move-Direclty-To-Target implementation
/// This implmentation stops when it hits its target
/// </summary>
public class MoveDirectlyToTarget : BaseNavigation
{
	protected GameObject CurrentTarget 			= null;
	public bool stopOnTarget 					= false;
	protected bool isAtTarget					= false;
	protected Vector3 goalSpot;
    protected Vector3 stopSpot;
	
	/// <summary>
	/// if true set goalSpot to targets position, else go to 'nearest' point
	/// This is used for melee enemies only...
	/// </summary>
	protected bool beelineToCenter = false;
	
	protected void Start()
	{
		base.Start();
		
		// Must come after base.Start so this larger stopping distance is the one that stays.
		minDist = 2;
		
		if(Controller != null) 
		{ 
			Controller.detectCollisions = true; 
		}
	}
	
	void Update()
	{
		DoMove();
	}
	
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		//stop on target
		if(stopOnTarget == true && hit.collider.gameObject == CurrentTarget)
		{
			// Sending goalSpot to the target centre and setting isAtTarget makes DoMove only turn
			// to face it from now on.
			goalSpot = CurrentTarget.transform.position;
			isAtTarget = true;
		}
	}
	
	void OnCollisionEnter(Collision coll)
	{
		//stop on target
		if(stopOnTarget == true && coll.collider.gameObject == CurrentTarget)
		{
			goalSpot = CurrentTarget.transform.position;
			// On the rigidbody path DoMove holds the unit at stopSpot; the controller path never
			// sets it.
			stopSpot = transform.position;
			isAtTarget = true;
		}
	}
	
	void OnCollisionExit(Collision coll)
	{
		//stop on target
		if(stopOnTarget == true && coll.collider.gameObject == CurrentTarget)
		{
			goalSpot = coll.transform.position;
			isAtTarget = false;
		}
	}
	
	protected void DoMove()
	{
		if(CurrentTarget != null &&!isAtTarget)
		{
			// Once the edge point is inside this unit's bounds, it heads for the target centre
			// instead.
			if(collider.bounds.Contains(goalSpot))
			{
				goalSpot = CurrentTarget.transform.position;
			}
			
			//make a box away from target, but allow for some fudge along the vertical axis
			Vector3 vExpShapeSize = CurrentTarget.collider.bounds.size;
			// A very tall box means only horizontal overlap with the target's footprint counts as
			// close enough, whatever the height gap.
			vExpShapeSize.y += 50000;
			Bounds expShape = new Bounds(CurrentTarget.collider.bounds.center, vExpShapeSize);
			//check if we are close enough to target
			if(expShape.Contains(transform.position))
			{
				MoveForward(); //stop
			}
			else
			{
				MoveToPos(goalSpot);
			}
		}
		else
		{
			TurnToPos(goalSpot);
			
			if(Controller != null)
			{
				Controller.SimpleMove(Vector3.zero);
			}
			else
			{
				//stop the fall
				rigidbody.velocity = Vector3.zero;
				if(isAtTarget && CurrentTarget != null)
				{
					transform.position = stopSpot; //compensate for collision issues
				}
			}
		}
	}
	
	/// <summary>
	/// debug functionality
	/// </summary>
	private void CreateMarker(PrimitiveType type, Vector3 pos)
	{
		GameObject pebble = GameObject.CreatePrimitive(type);
		pebble.transform.position = pos;
		pebble.collider.enabled = false;
	}
	
	public override void SetTarget(GameObject NewTarget)
	{
		isAtTarget = false;
		CurrentTarget = NewTarget;
		if(NewTarget != null)
		{
			if(beelineToCenter)
			{
				goalSpot = NewTarget.transform.position; //beeline to target
			}
			else
			{
				goalSpot = NewTarget.transform.position;
				
				//meta-Bounds to target (get this from col) - only BoxColliders are handled
				BoxCollider bc = NewTarget.collider as BoxCollider;
				if(bc != null)
				{
					Vector3 center = NewTarget.transform.TransformPoint(bc.center);
					
					Vector3 ppos = transform.position - center;
					
					Vector3[] cpos = { //closestposition
						NewTarget.transform.TransformPoint(bc.center + new Vector3(bc.size.x/2, 0, 0)),
						NewTarget.transform.TransformPoint(bc.center + new Vector3(0, 0, bc.size.z/2)),
						NewTarget.transform.TransformPoint(bc.center + new Vector3(-bc.size.x/2, 0, 0)),
						NewTarget.transform.TransformPoint(bc.center + new Vector3(0, 0, -bc.size.z/2))
					};
					
					int bvid = -1;
					// Starting at zero means a face counts only if it points toward this unit; if
					// none do, goalSpot stays at the target centre.
					float bmdot = 0; //best dot
					for (int idx = 0; idx < 4; idx++)
					{
						float cdot = Vector3.Dot(cpos[idx] - center, ppos);
						if(cdot > bmdot)
						{
							bmdot = cdot;
							bvid = idx;
						}
					}
					
					if(bvid != -1)
					{
						Vector3 vshift = cpos[bvid] - center;
						
						Vector3 apos1 = cpos[(bvid+1)%4] + vshift;
						// Picks the neighbour index on the other side, wrapping 0 to 3, so apos1
						// and apos2 are the two corners of the chosen face.
						Vector3 apos2 = cpos[(bvid+0 ==0 ? 3 : bvid-1)] + vshift;
						
						// SpawnedIndex*3%10 spreads units along the face; for example index 4
						// gives 12%10 = 2, or 0.2 along the edge.
						goalSpot = Vector3.Lerp(apos1, apos2,
							GetComponent<UnitInfo>().SpawnedIndex*3%10 / 10f );
						
						goalSpot.y = transform.position.y;
					}
				}
			}
		}
	}
	
	private void ClearAttackTarget(GameObject NewTarget)
	{
		enabled = false;
		SetTarget(null);
	}
	private void ClearAIAttackTarget(GameObject targ)
	{
		ClearAttackTarget(targ);
	}
	private void ClearMovementTarget()
	{
		enabled = false;
		SetTarget(null);
	}
	private void SetMovementTarget(GameObject NewTarget)
	{
		enabled = true;
		SetTarget(NewTarget);
	}
	private void ConfirmMeleeTarget(GameObject MeleeTarget)
	{
		if(MeleeTarget == CurrentTarget)
		{
			// Clearing isAtTarget lets DoMove move the unit toward the target again.
			isAtTarget = false; //we were bounced out of having a target, fix it
		}
	}
}
