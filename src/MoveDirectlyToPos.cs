/*
 * Moves the object straight toward a position received through the SetMovementTargetPosition
 * message, stepping every frame while the component is enabled. On arrival it broadcasts
 * ReachedDestination and then ClearMovementTargetPosition, which disables it until the next
 * target.
 */
using UnityEngine;


/// <summary>
/// This class implements moving towards a destination specified from outside, fairly
/// naively.  It assumes there are no colliders in the way
/// </summary>
public class MoveDirectlyToPos : BaseNavigation
{
	private Vector3 Destination;
	private float maxDistance = -1;

	protected void Start()
	{
		base.Start();
		
		minDist = 0.001f;

		if(Controller) 
		{ 
			Controller.detectCollisions = true; 
		}
		
		//move instantly
		DoMove();
		
		UnitAnimator ua = GetComponent<UnitAnimator>();
		if(ua != null)
		{
			ua.enabled = true;
		}
	}
	
	void Update()
	{
		DoMove();
	}
	
    private void DoMove()
    {
		//you're already there
		if(Destination == transform.position) 
        {
			return;
		}
		
		MoveToPos(Destination);
		
		Vector3 gd = Destination;
		if(!bUseY)
		{
			// With bUseY false, the goal height is flattened to the collider centre, so only the
			// horizontal position decides arrival.
			gd.y = collider.bounds.center.y;
		}
		
		if(collider.bounds.Contains(gd)) //autoarrive
		{
			if(maxDistance == -1)
			{
				maxDistance = -1;
		    	BroadcastMessage("ReachedDestination",SendMessageOptions.DontRequireReceiver); //tell anyone concerned
				BroadcastMessage("ClearMovementTargetPosition");
			}
			else
			{
	        	// Once an override is set, containment is not enough: the collider centre must
	        	// also be within maxDistance of the goal. With max 1 and the centre 1.5 away, the
	        	// object keeps moving. The override resets to -1 after one arrival.
	        	if((collider.bounds.center-gd).magnitude < maxDistance)
				{
					maxDistance = -1;
		    		BroadcastMessage("ReachedDestination",SendMessageOptions.DontRequireReceiver); //tell anyone concerned
					BroadcastMessage("ClearMovementTargetPosition");
				}
			}
	    }
	}
	
    private void SetMovementTargetPosition(Vector3 NewDestination)
    {
		Destination = NewDestination;
		enabled = true;
    }

	public override void HealthDepleted()
	{
		ClearMovementTargetPosition();
		base.HealthDepleted();
	}
	
	private void ClearMovementTargetPosition()
	{
		enabled = false;
		
		Destination = transform.position;
		
		if(Controller!=null)
		{ 
			Controller.Move(new Vector3(0,0,0)); 
		}
		else
		{
			rigidbody.velocity = new Vector3(0,0,0);
		}
	}
	
	private void OverrideMaxDistance(float max)
	{
		maxDistance = max;
	}
}
