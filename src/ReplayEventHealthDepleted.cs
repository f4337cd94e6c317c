/*
 * Replays the loss of a tower or unit by id by broadcasting ReplayDestroy to its object.
 */
using UnityEngine;

public class ReplayEventHealthDepleted : ReplayEvent {
	
	int targetId;
	bool bIsTower;
	
	public ReplayEventHealthDepleted()
	{
		
	}
	
	public ReplayEventHealthDepleted(int TargetId, bool bTower)
		: base()
	{
		
		targetId = TargetId;
		bIsTower = bTower;
	}
	
	public override bool Fire()
	{
		var go = GetGameObject(targetId, bIsTower);
		if(go != null) {
			// BroadcastMessage reaches the object and all of its children.
			go.BroadcastMessage("ReplayDestroy");
		} else {
			// When the target cannot be found yet, the event is handed back to ReplayManager and
			// Fire reports false.
			ReplayManager.instance.AddAdditionalEvent(this);
			return false;
		}
		return true;
	}
	
	public override bool Serialize(ISerializeContext ctx)
	{
		bool bValid = true;
		bValid = base.Serialize(ctx) && bValid;
		bValid = ctx.SerializeValue("target", ref targetId, true) && bValid;
		bValid = ctx.SerializeValue("tower", ref bIsTower, true) && bValid;
		return bValid;
	}
}
