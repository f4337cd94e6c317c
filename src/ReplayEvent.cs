/*
 * Base for replay events: each stores its time offset from the replay's base time, fires once that
 * offset is reached, and finds towers and units by id.
 */
using UnityEngine;

public abstract class ReplayEvent : ISerializable {
	public ReplayEvent()
	{
		// The offset is relative to the replay's base: 42 s after level load with BaseTime 10
		// gives 32. Events built while reading also run this and join the replay if recording.
		TimeOffset = Time.timeSinceLevelLoad - ReplayManager.instance.BaseTime;
		if(ReplayManager.instance.IsRecording)
		{
			ReplayManager.instance.CurrentReplay.AddEvent(this);
		}
	}

	public ReplayEvent(bool bAddToBeginningEvenIfThisIsFalse)
	{
		TimeOffset = Time.timeSinceLevelLoad - ReplayManager.instance.BaseTime;
		if(ReplayManager.instance.CurrentReplay != null)
		{
			ReplayManager.instance.CurrentReplay.AddEventBeginning(this as ReplayEventEnd);
		}
	}

	public float GetTimeOffset
	{
		get {return TimeOffset;}
	}
	
	public bool FireIfTime()
	{
		bool Fired = false;
		try
		{
			// With offset 32 and BaseTime 100, TimeToFire is 1 at 131 s and 0 at 132 s, when Fire
			// runs. Fire's own result is not used here.
			if(TimeToFire <= 0)
			{
				Fire();
				Fired = true;
			}
		}catch (System.Exception e)
		{
			Debug.LogException(e);
			// A throwing event counts as fired, so it is not tried again.
			Fired = true;
		}
		return Fired;
	}
	
	public float TimeToFire
	{
		get {return TimeOffset + ReplayManager.instance.BaseTime - Time.timeSinceLevelLoad;}
	}
	
	protected float TimeOffset;
	
	public abstract bool Fire();
	
	protected BuildingPlacement GetTower(int id)
	{
		// Towers come from the task manager's id map, units from the attacking army.
		return Task.taskMan.GetObjectFromId(id) as BuildingPlacement;
	}
	
	protected UnitInfo GetUnit(int id)
	{
		return GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().GetUnitFromId(id);
	}
	
	protected GameObject GetGameObject(int targetId, bool isTower) {
		if(isTower) {
			var tower = GetTower(targetId);
			if(tower != null) {
				return tower.gameObject;
			}
		} else {
			var unit = GetUnit(targetId);
			if(unit != null) {
				return unit.gameObject;
			}
		}
		return null;
	}
	
	// Serializable
	public virtual bool Serialize(ISerializeContext ctx)
	{
		return ctx.SerializeValue("time", ref TimeOffset, true);
	}
	
	public string SerializedName { get { return "ReplayEvent"; } }
	
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	
	public bool CanSerializeOut {
		get { return true; }
	}
	
}
