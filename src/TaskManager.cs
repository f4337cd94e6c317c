/*
 * Acts as the single clock and queue for every Task. Running tasks sit in a list sorted by
 * completion time, and Update completes them from the front, while suspended tasks wait in a
 * separate list. Tasks read from a save go into SerializedTasks, and ProcessSerializedTasks then
 * replays the time since the save, completing each overdue task at its own finish time before the
 * clock returns to live time. While SerializedTasks is non-empty, and in replay mode, the clock
 * reads stored values instead of real time. SerializeTaskRef and GetObjectFromId link saved tasks
 * to their owners through reference ids.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TaskManager : MonoBehaviour, ISerializable {
	public class SingletonException : System.Exception {}
	
	public string SerializedName { get { return "TaskManager"; } }
	
	public static bool DontSerializeOutTasks = false;
	
	void Awake()
	{
		TaskableReferenceIdCounter = 0;
		TaskList = new SortedList<double, Task>();
		SuspendedTasks = new List<Task>();
		// The static taskMan link lets Task reach this manager; a second instance throws instead
		// of replacing it.
		if(Task.taskMan != null)
		{
			throw new SingletonException();
		}
		Task.taskMan = this;
		SerializedObjectMap = new Dictionary<int, ITaskable>();
		SerializedTasks = new List<Task>();
	}
	
	public int GetNewReferenceId()
	{
		// Pre-increment, so the first id after Awake is 1.
		return ++TaskableReferenceIdCounter;
	}
	
	void Start () {
	
	}

	public void RegisterGlobalTaskObject(string label, ITaskable obj) {
		// A label can be registered only once, since Dictionary.Add rejects a repeated key.
		GlobalTaskObjects.Add(label, obj);
	}

	void Update () {
		// Nothing completes while idling; overdue tasks finish on the next frame that is not idle.
		if(IdleMonitor.IsIdling)
		{
			return;
		}
		// The list is sorted by completion key, so the loop stops at the first task that still has
		// time left.
		while(TaskList.Count > 0 && TaskList.Values[0].TimeLeft < 0) {
			Task task = TaskList.Values[0];
			// Removal happens here because CompleteTaskInternal does not take the task out of the
			// list.
			TaskList.RemoveAt(0);
			task.CompleteTaskInternal();
		}
		if(DebugAbortAllTasks)
		{
			DebugAbortAll();
			DebugAbortAllTasks = false;
		}
	}
	
	public void InsertTask(Task NewTask)
	{
		if(NewTask.Suspended)
		{
			SuspendedTasks.Add(NewTask);
		}else
		{
			// Keys must be unique, so a clash is moved 0.001 later until a key is free: a second
			// task due at 500 is keyed 500.001.
			double CompleteTime = NewTask.TimeLeft + CurrentTaskManagerTime;
			int index = TaskList.IndexOfKey(CompleteTime);
			while(index != -1) {
				CompleteTime += 0.001f;
				index = TaskList.IndexOfKey(CompleteTime);
			}
			TaskList.Add(CompleteTime, NewTask);
		}
	}
	
	public void SuspendTask(Task TaskToSuspend)
	{
		int index = TaskList.IndexOfValue(TaskToSuspend);
		if(index != -1)
		{
			TaskList.RemoveAt(index);
			SuspendedTasks.Add(TaskToSuspend);
		}
		TaskToSuspend.Suspended = true;
	}
	
	public void ResumeTask(Task TaskToResume)
	{
		int index = SuspendedTasks.IndexOf(TaskToResume);
		if(index != -1)
		{
			SuspendedTasks.RemoveAt(index);
			double CompleteTime = TaskToResume.TimeLeft + CurrentTaskManagerTime;
			// The key grows by 0, 0.001, 0.002 and so on in turn, so it tries offsets 0, 0.001,
			// 0.003, 0.006 until it finds a free key.
			for(double i = 0; i < 1.0; i+= 0.001) {
				CompleteTime += i;
				if(!TaskList.ContainsKey(CompleteTime)) 
				{
					break;
				}
			}
			TaskList.Add(CompleteTime, TaskToResume);
		}
		// When called directly, this goes through Task's setter, which turns the stored remaining
		// seconds into a new finish time; when that setter made the call, the flag is already
		// clear and nothing more happens.
		TaskToResume.Suspended = false;
	}
	
	public void RemoveTask(Task TaskToRemove)
	{
		int index = TaskList.IndexOfValue(TaskToRemove);
		if(index != -1)
		{
			TaskList.RemoveAt(index);
		}
		index = SuspendedTasks.IndexOf(TaskToRemove);
		if(index != -1)
		{
			SuspendedTasks.RemoveAt(index);
		}
	}
	
	public void VerifyTask(Task task)
	{
		// A null task is ignored; a task missing from the sorted list is inserted again.
		if(task == null)
		{
			return;
		}
		if(!TaskList.ContainsValue(task))
		{
			InsertTask(task);
		}
	}
	
	public bool IsInThePast
	{
		get { return SerializedTasks.Count > 0; }
	}

	public double CurrentTaskManagerTime
	{
		get 
		{
			// While loaded tasks are processed, time stays at the moment being replayed; in replay
			// mode it runs on from there with the replay.
			if(SerializedTasks.Count > 0)
			{
				return InternalSerializeTime;
			}else if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
			{
				return InternalSerializeTime + ReplayManager.instance.TimeSinceReplayStart;
			}else
			{
				return Time.realtimeSinceStartup;
			}
		}

	}
	
	public System.DateTime TaskManagerDateTime
	{
		get 
		{
			if(SerializedTasks.Count > 0)
			{
				return CurrentTaskManagerDateTime;
			} else if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
			{
				return CurrentTaskManagerDateTime.AddSeconds((double)ReplayManager.instance.TimeSinceReplayStart);
			}else
			{
				return UberNet.UtcNow;
			}
		}		
	}
	
	[ContextMenu("Finish All")]
	public void DebugFinishAll()
	{
		if(PlayerManager.CheatsEnabled)
		{
			// Keys are copied because completing tasks may change the list, and keys already gone
			// are skipped. This runs only with cheats enabled.
			List<double> keys = new List<double>(TaskList.Keys);
			foreach(double key in keys)
			{
				if(TaskList.ContainsKey(key)) {
					TaskList[key].CompleteTaskInternal();
					TaskList.Remove(key);
				}
			}
			TaskList.Clear();
		}
	}
	
	public void DebugAbortAll()
	{
		foreach(KeyValuePair<double, Task> KVP in TaskList)
		{
			KVP.Value.AbortTask();
		}
	}
	
	public void DebugPrintTaskRef()
	{
		List<int> keys = new List<int>(SerializedObjectMap.Keys);
		keys.Sort();
		foreach(int key in keys)
		{
			Debug.Log(key + ": " + SerializedObjectMap[key].SerializedName);
		}
		
	}
	
	void EditorClear() {
	}

	public void DebugFinishOne()
	{
		if (TaskList.Count > 0) {
			Task task = TaskList.Values[0];
			TaskList.RemoveAt(0);
			task.CompleteTaskInternal();

		}
	}

	public bool SerializeTaskRef(ITaskable obj, ISerializeContext ctx)
	{
		bool bValid = true;
		int refId = obj.SerializedReferenceId;
		// Outside attack and defence modes, each write hands out a fresh id; in those modes the
		// object's existing id is kept.
		if(ctx.SerializeMode == ESerializeMode.OUT  && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.DEFENDING)
		{
			refId = Task.taskMan.GetNewReferenceId();
		}
		bValid = ctx.SerializeValue("TaskRefId", ref refId, true);
		if(bValid)
		{
			obj.SerializedReferenceId = refId;
			if(ctx.SerializeMode == ESerializeMode.IN)
			{
				if(SerializedObjectMap.ContainsKey(refId)) {
					// A duplicate id is logged as an error before Add.
					Debug.LogError("Duplicate Serialized Reference Id. (" + refId + ") This is very, very bad. " + obj + " " + SerializedObjectMap[refId]);
				}
				SerializedObjectMap.Add(refId, obj);
			}
		}
		return bValid;
	}
	
	public void ProcessSerializedTasks()
	{
		// Third-party tasks join the ones Serialize read in.
		SerializedTasks.AddRange(GameObject.Find("Player").GetComponent<PlayerManager>().GetThirdPartyTasks(null));
		
		foreach(Task t in SuspendedTasks)
		{
			// The flag is set directly rather than through Suspended, so the manager's lists stay
			// as they are.
			t.bIsSuspended = true;
			// Tasks whose owner cannot be found stay in the list but are not handed to an owner.
			if(t.ValidateTarget()) {
				continue;
			}
			t.TaskSerializedAndInQueue();
		}
		
		if(SerializedTasks.Count > 0)
		{
			DateTime oTime = UberNet.UtcNow;
			if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
			{
				oTime = ReplayManager.instance.ReplayTime;
			}
			// The first loaded task's finish time sets the starting clock, capped at oTime.
			// InternalSerializeTime is the real time shifted back by the same gap: a start one
			// hour before oTime gives realtimeSinceStartup minus 3600.
			CurrentTaskManagerDateTime = SerializedTasks[0].CompletesAtWhatTime; 
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			if(CurrentTaskManagerDateTime > oTime)
			{
				CurrentTaskManagerDateTime = oTime;
			}
			InternalSerializeTime = realtimeSinceStartup + (CurrentTaskManagerDateTime - oTime).TotalSeconds;
			
			foreach(Task t in SerializedTasks) {
				if(t.ValidateTarget()) {
					continue;
				}
				// With the clock at CurrentTaskManagerDateTime, this keeps the saved finish time
				// and keys the task on the shifted clock.
				t.UpdateGameTimes(CurrentTaskManagerDateTime);
			
				InsertTask(t);
				t.TaskSerializedAndInQueue();
			}
			// Overdue tasks complete in finish order, with the clock moved to each one's finish so
			// their callbacks see that moment as now.
			while(TaskList.Count > 0 && TaskList.Values[0].CompletesAtWhatTime < oTime) 
			{
				CurrentTaskManagerDateTime = TaskList.Values[0].CompletesAtWhatTime;
				InternalSerializeTime = realtimeSinceStartup + (CurrentTaskManagerDateTime - oTime).TotalSeconds;
				Task task = TaskList.Values[0];
				TaskList.RemoveAt(0);
				task.CompleteTaskInternal();
			}
			// Emptying this list returns both clocks to live time.
			SerializedTasks.Clear();
		}
		
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY)
		{
			// Replay mode keeps the id map so replay events can still look objects up by id.
			SerializedObjectMap.Clear();
		}
	}

	public void ClearSerializedTasks()
	{
		SerializedTasks.Clear();
		SerializedObjectMap.Clear();
	}


	public bool Serialize(ISerializeContext ctx)
	{
		if(DontSerializeOutTasks && ctx.SerializeMode == ESerializeMode.OUT) 
		{
			// When task writing is turned off, two empty lists are written in place of the real
			// ones.
			IList<Task> tasks = new List<Task>();
			ctx.SerializeObjectList("TaskList", ref tasks, CreateSerializedTask, true);
			ctx.SerializeObjectList("SuspendedTasks", ref tasks, CreateSerializedTask, true);
			return true;
		}
		bool bValid = true;
		IList<Task> TaskListToSerialize;
		if(ctx.SerializeMode == ESerializeMode.IN)
		{
			// Reading starts from empty lists: running tasks collect in SerializedTasks for
			// ProcessSerializedTasks, and suspended tasks go straight into SuspendedTasks.
			SerializedTasks.Clear();
			SuspendedTasks.Clear();
			TaskList.Clear();
			
			TaskListToSerialize = SerializedTasks;
			
		}else
		{
			TaskListToSerialize = TaskList.Values;
		}
		
		bValid = ctx.SerializeObjectList("TaskList", ref TaskListToSerialize, CreateSerializedTask, true) && bValid;
		
		TaskListToSerialize = SuspendedTasks;
		
		bValid = ctx.SerializeObjectList("SuspendedTasks", ref TaskListToSerialize, CreateSuspendedTask, true) && bValid;
		
		if(ctx.SerializeMode == ESerializeMode.OUT)
		{
			// The id map is dropped once writing is done.
			SerializedObjectMap.Clear();
		}
		
		return bValid;
	}
	
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	
	public bool CanSerializeOut {
		get { return true; }
	}
	
	public ISerializable CreateSerializedTask(int index)
	{
		// Only the next index in order gets a new task; any other index gives null.
		if(index == SerializedTasks.Count) 
		{
			SerializedTasks.Add(new Task());
			return SerializedTasks[index];
		}
		return null;
	}
	
	public ISerializable CreateSuspendedTask(int index)
	{
		if(index == SuspendedTasks.Count) 
		{
			SuspendedTasks.Add(new Task());
			return SuspendedTasks[index];
		}
		return null;
	}
	
	public ITaskable GetObjectFromId(int id)
	{
		ITaskable obj;
		if(SerializedObjectMap.TryGetValue(id, out obj))
		{
			return obj;
		}
		return null;
	}
	
	public int TaskableReferenceIdCounter;
	
	internal Dictionary<string, ITaskable> GlobalTaskObjects = new Dictionary<string, ITaskable>();

	SortedList<double, Task> TaskList;
	List<Task> SerializedTasks;
	List<Task> SuspendedTasks;
	Dictionary<int, ITaskable> SerializedObjectMap;
	double InternalSerializeTime;
	DateTime CurrentTaskManagerDateTime;
	public bool DebugAbortAllTasks;
	
}
