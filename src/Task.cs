/*
 * A timed job owned by an ITaskable. Its end is kept as an absolute time on the TaskManager clock,
 * or as remaining seconds while suspended. The shared TaskManager in taskMan keys each task by
 * completion time and calls CompleteTaskInternal when its time runs out. The two public
 * constructors that take an owner register with taskMan at once, so taskMan must be set before
 * they run. Loaded tasks start without an owner, find it through ValidateTarget, and are handed to
 * it by TaskSerializedAndInQueue.
 */
using UnityEngine;

public class Task : ISerializable {

	private int PendingTaskedObjectId = -1;

	public Task(float RemainingTime, ITaskable TaskSource )
	{
		TaskedObject = TaskSource;
		InitialTaskDuration = RemainingTime;
		TimeLeft = RemainingTime;
		taskMan.InsertTask(this);
		bIsComplete = false;
		internalTaskLabel = string.Empty;
	}

	public Task(float RemainingTime, ITaskable TaskSource, string Label, string ExtraData = "" )
	{
		TaskedObject = TaskSource;
		InitialTaskDuration = RemainingTime;
		TimeLeft = RemainingTime;
		taskMan.InsertTask(this);
		bIsComplete = false;
		internalTaskLabel = Label;
		internalExtraData = ExtraData;
	}
	
	/// <summary>
	/// Does not register with the manager; it keeps the owner id for ValidateTarget to resolve
	/// later.
	/// </summary>
	Task(float RemainingTime, int inRefId, string Label, string ExtraData )
	{
		PendingTaskedObjectId = inRefId;
		InitialTaskDuration = RemainingTime;
		TimeLeft = RemainingTime;
		bIsComplete = false;
		internalTaskLabel = Label;
		internalExtraData = ExtraData;
	}

	
	public Task()
	{
		bIsComplete = false;
	}
	
	public string SerializedName { get { return "Task"; } }
	
	/// <summary>
	/// Tries the global object for this label first, then the id map, and a negative id skips both
	/// lookups. Returns true when no owner has been found.
	/// </summary>
	bool ValidateTarget(int id)
	{
		if (TaskedObject == null && id >= 0) {
			taskMan.GlobalTaskObjects.TryGetValue(TaskLabel, out TaskedObject);
			if (TaskedObject == null) {
				TaskedObject = taskMan.GetObjectFromId(id);
			}
		}
		return TaskedObject == null;
	}

	public bool ValidateTarget() {
		return ValidateTarget(PendingTaskedObjectId);
	}
	
	public string TaskLabel
	{
		get { return internalTaskLabel; }
		private set { internalTaskLabel = value; }
	}

	public string ExtraData
	{
		get { return internalExtraData; }
		private set { internalExtraData = value; }
	}

	
	public System.DateTime CompletesAtWhatTime
	{
		get { return FinishTimeReal; }
	}
	
	public void UpdateGameTimes(System.DateTime nowTime)
	{
		// TimeLeft's setter adds this gap back onto the manager clock, so when nowTime is that
		// clock the finish time stays the same.
		System.TimeSpan Delta = FinishTimeReal - nowTime;
		TimeLeft = Delta.TotalSeconds;
	}
	
	public bool Suspended
	{
		get { return bIsSuspended; }
		set 
		{ 
			if(bIsSuspended != value)
			{
				if(value)
				{
					RemainingSuspendTime = TimeLeft;
					// The flag is set before the manager is called, so its call back into this
					// setter sees no change and stops there.
					bIsSuspended = true;
					taskMan.SuspendTask(this);
				}else
				{
					bIsSuspended = false;
					// The task is no longer suspended at this point, so the stored remaining
					// seconds become a new finish time counted from now.
					TimeLeft = RemainingSuspendTime;
					taskMan.ResumeTask(this);
				}
			}
		}
	}
	
	public double TimeLeft
	{
		get { 
			if(!Suspended) {
				return (FinishTimeReal - taskMan.TaskManagerDateTime).TotalSeconds; 
			} else {
				return RemainingSuspendTime;	
			}
		}
		private set
		{
			if(!Suspended)
			{
				FinishTimeReal = taskMan.TaskManagerDateTime.AddSeconds(value);
			}else
			{
				RemainingSuspendTime = value;
			}
		}
	}
	
	public void AdjustTime(double delta)
	{
		bool bInitiallySuspended = Suspended;
		
		if(!Suspended)
		{
			// Taking the task out of the sorted list lets ResumeTask re-key it under the new
			// finish time: 60 s left with a delta of -30 goes back in due 30 s from now.
			taskMan.SuspendTask(this);			
		}
		
		TimeLeft += delta;
		
		if(!bInitiallySuspended)
		{
			taskMan.ResumeTask(this);
		}
	}
	
	public static Task Create3rdPartySaveTask(float RemainingTime, int inRefId, string Label, string ExtraData)
	{
		Task t = new Task(RemainingTime, inRefId, Label, ExtraData);
		return t;
	}
	
	public float InitialTaskDuration
	{
		get
		{
			// Kept at 0.1 or more so PercentComplete never divides by zero.
			return InternalInitialTaskDuration < 0.1f ? 0.1f : InternalInitialTaskDuration;
		}
		private set
		{
			InternalInitialTaskDuration = value;
		}
	}

	public float PercentComplete
	{
		get
		{
			// A 100 s task with 25 s left gives 0.75.
			return 1f - (float)TimeLeft / InitialTaskDuration;
		}
		private set
		{
			TimeLeft = InitialTaskDuration * (1f - value);
		}
	}
	
	public void CompleteTask()
	{
		if(!bIsComplete)
		{
			bIsComplete = true;
			TaskedObject.TaskComplete(this);
			taskMan.RemoveTask(this);
		}
	}
	
	/// <summary>
	/// Only notifies the owner; the TaskManager code that calls this has already taken the task out
	/// of its list.
	/// </summary>
	internal void CompleteTaskInternal()
	{
		if(!bIsComplete) 
		{
			bIsComplete = true;
			TaskedObject.TaskComplete(this);
		}
	}
	
	public virtual bool CanFinish 
	{
		get {return false;}
	}
	
	public void AbortTask()
	{
		taskMan.RemoveTask(this);
	}


	public bool Serialize(ISerializeContext ctx)
	{
		bool bValid = true;
		
		int objId = 0;
		
		// An owner id that is still unresolved is written back unchanged; otherwise writing needs
		// a TaskedObject.
		if(PendingTaskedObjectId != -1) {
			objId = PendingTaskedObjectId;
		} else if(ctx.SerializeMode == ESerializeMode.OUT) {
			objId = TaskedObject.SerializedReferenceId;
		}
		bValid &= ctx.SerializeValue("Label", ref internalTaskLabel, true);
		bValid &= ctx.SerializeValue("ObjectId", ref objId, true);
		// When reading finds no owner yet, the id is kept for a later lookup.
		if(ctx.SerializeMode == ESerializeMode.IN && ValidateTarget(objId))
		{
			PendingTaskedObjectId = objId;
			
			MonoBehaviour.print ("Missing task object (this is now normal for loading damaged bases) " + objId);
		}
		bValid &= ctx.SerializeValue("Finish", ref FinishTimeReal, true);
		bValid &= ctx.SerializeValue("SuspendTime", ref RemainingSuspendTime, true);
		bValid &= ctx.SerializeValue("InitialDur", ref InternalInitialTaskDuration, true);
		// The label has already been read at this point, so both directions agree on whether
		// ExtraData is present; this result is not counted.
		if(internalTaskLabel != string.Empty)
		{
			ctx.SerializeValue("ExtraData", ref internalExtraData, true);
		}
		
		return bValid;
	}

	public bool SerializedDataMissingIsError 
	{
		get { return true;}
		}
		
	public bool CanSerializeOut
	{
		get {return true;}
	}
	
	public void TaskSerializedAndInQueue()
	{
		TaskedObject.TaskLoaded(this);
	}

	public virtual int FinishCost
	{
		get{
			// 25 per hour of time left, truncated, plus 1: 30 minutes gives 12 + 1 = 13, and a
			// task just past its end gives 1.
			return (int)((TimeLeft / (60.0 * 60.0)) * 25.0) + 1;
		}
	}

	public virtual bool UsesFinishUI
	{
		get {return true;}
	}
	
	internal bool bIsSuspended;
	System.DateTime FinishTimeReal;
	double RemainingSuspendTime;
	public static TaskManager taskMan;
	bool bIsComplete;
	ITaskable TaskedObject;
	string internalTaskLabel;
	string internalExtraData;
	float InternalInitialTaskDuration;
}
