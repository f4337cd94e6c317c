/*
 * Orbits a target on the ground plane at CircleRadius. While outside the band of CircleThreshold
 * around that radius it steers inward or outward, and once inside the band it moves along the
 * tangent. Movement-target messages enable the component and set the target, and the clear
 * messages disable it.
 */
using UnityEngine;


public class CircleTarget : BaseNavigation {
	protected GameObject CurrentTarget;
	public float CircleRadius = 25.0f;
	public float CircleThreshold = 1.0f;
	private int circleDirection = 1;
	
	protected new void Start () {
		base.Start();
		if(Controller!=null)
		{
			Controller.detectCollisions = true;
		}
		// Even and odd spawn indices orbit in opposite directions.
		if((GetComponent<UnitInfo>().SpawnedIndex % 2)== 0)
			circleDirection = 1;
		else
			circleDirection = -1;
	}
	
	void Update()
	{
		DoMove();
	}
	
	protected void DoMove()
	{
		if(CurrentTarget != null)
		{
			Vector3 ourPos = transform.position;
			ourPos.y = 0;
			Vector3 theirPos = CurrentTarget.transform.position;
			theirPos.y = 0;
			Vector3 toPos = ourPos - theirPos;
			float dist = toPos.magnitude;
			// Example with radius 25 and threshold 1: at distance 24.5 the unit is in the band and
			// moves tangentially; at 20 it heads outward along toPos; at 30 it heads back toward
			// the target.
			if(Mathf.Abs(CircleRadius - dist) < CircleThreshold)
			{
				toPos /= dist;
				// Crossing the outward vector with up gives a horizontal tangent, and
				// circleDirection picks which way around the target the unit goes.
				Vector3 lookDir = circleDirection * Vector3.Cross(toPos, Vector3.up);
				TurnToDirection(lookDir);
				MoveForward();
			}
			else if(CircleRadius > dist)
			{
				TurnToDirection(toPos/dist);
				MoveForward();
			}
			else
			{
				TurnToDirection(-toPos/dist);
				MoveForward();
			}
		}
	}
	
	public override void SetTarget(GameObject NewTarget)
	{
		CurrentTarget = NewTarget;
	}
	
	void ClearAttackTarget(GameObject NewTarget)
    {
        enabled = false;
		SetTarget(null);
    }
	void ClearAIAttackTarget(GameObject targ)
	{
		ClearAttackTarget(targ);
	}
	
	void ClearMovementTarget()
    {
        enabled = false;
		SetTarget(null);
    }
	
	void SetMovementTarget(GameObject NewTarget)
	{
		enabled = true;
		SetTarget(NewTarget);
	}
}
