using UnityEngine;

/// <summary>
/// This class implements moving toward its target, and diving downwards towards the target when
/// near their y position.  (Like a bird diving towards food)
/// </summary>
public class MoveAndDiveAtTarget : MoveDirectlyToTarget
{
	private bool bIsDiving;
		
	/// <summary>
	/// the dive starts once vertical distance / horizontal distance to the target exceeds this ratio
	/// </summary>
	public float desiredDiveRatio = 0.5f;
	
	protected void Awake()
	{
		base.Awake();
		desiredDiveRatio = Mathf.Clamp01(desiredDiveRatio);
		// The dive uses the true target position, so the edge-point offset in SetTarget is never
		// used here.
		beelineToCenter = true; //beeline and dive to the target's center instead of the edge
	}

	void Update()
	{
		// Once diving starts it is never reset here; DoMove then runs with bUseY set for the rest
		// of the object's life.
		if(!bIsDiving && CurrentTarget != null)
		{
			DoMove();
			
			float verticalDist = transform.position.y - CurrentTarget.transform.position.y;
			
			Vector3 pos1 = transform.position;
			pos1.y = 0f;
			
			Vector3 pos2 = CurrentTarget.transform.position;
			pos2.y = 0f;
				
			float horizontalDist = Vector3.Distance(pos1,pos2);
				
			//calc ratio of vertical distance to horizontal distance
			//handle devide by 0 error (ie, the last step where they are right above the target)
			if(horizontalDist == 0 || (verticalDist/horizontalDist) > desiredDiveRatio)
			{
				bIsDiving = true;
				bUseY = true;
			}
		}
		else
		{
			DoMove();	
		}
	}
}
