using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Places monkeys on random free build spots on a timer up to MaxMonkeys; only the count is saved
/// and the monkeys are recreated on load.
/// </summary>
public class BadMonkeyManager : MonoBehaviour, ISerializable, ITaskable 
{
	public static BadMonkeyManager instance;
	
	public int MinSeconds;
	public int MaxSeconds;
	public int MaxMonkeys;
	public GameObject BadMonkeyPrefab;
	
	public List<GameObject> ValidBuildGrids;
	
	private int NumMonkeys = 0;
	public bool CanCreateMonkeys = true;
	private Task currentTask;
	public bool CreateMonkeyNow = false;
	public bool RestartTask = false;
	private List<GameObject> buildGrids;
	
	private List<GameObject> MonkeyObjects;
	
	void Awake()
	{
		instance = this;
		MonkeyObjects = new List<GameObject>();
	}
	
	// Creates the task for the next monkey in a game where monkeys currently exist
	public void VerifyTaskExists()
	{
		// Create the first task to kickstart things
		if(currentTask == null)
		{
			currentTask = new Task(UnityEngine.Random.Range(MinSeconds, MaxSeconds), this);
		}
	} 
	
	public void CreateMonkey()
	{
		if(!CanCreateMonkeys)
			return;
		
		List<KeyValuePair<int, int>> emptyPlots = null;
		GameObject parentObject;
		List<GameObject> gridsToSearch = new List<GameObject>(ValidBuildGrids);
		bool bFoundEmptyGrid = false;
		BuildGrid grid = null;
		// Grids are tried in random order without repeats, so a full grid never blocks the others.
		while (gridsToSearch.Count > 0)
		{
			parentObject = gridsToSearch[UnityEngine.Random.Range(0, gridsToSearch.Count)];
			gridsToSearch.Remove(parentObject);
			grid = parentObject.GetComponent<BuildGrid>();
			emptyPlots = grid.GetEmptySpots();
			if(emptyPlots.Count > 0)
			{
				bFoundEmptyGrid = true;
				break;
			}
		}
		
		// With no free spot anywhere no monkey is created, even though the callers still count
		// one.
		if(!bFoundEmptyGrid)
			return;
		
		// Let's just pick a random free space
		KeyValuePair<int, int> pair2 = emptyPlots[UnityEngine.Random.Range(0, emptyPlots.Count)];
		int x2 = pair2.Key;
		int y2 = pair2.Value;
		
		// Create a new monkey and align it with the grid
		GameObject monkeyPanel = NGUITools.AddChild(this.gameObject, BadMonkeyPrefab, false);
		monkeyPanel.transform.position = grid.GetGridPosition(x2, y2, 1, 1);
		
		MonkeyObjects.Add(monkeyPanel);
	}
	
	void LoadComplete()
	{
		// Clear out any existing monkeys since we are going to reintroduce the same number of badmonkeys
		foreach(GameObject monkey in MonkeyObjects)
		{
			monkey.SetActive(false);
			Destroy(monkey);
		}
		MonkeyObjects.Clear();
		
		// Only create the monkeys if we are in the regular game, not the maze game
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			for(int i = 0; i < NumMonkeys; ++i)
			{
				CreateMonkey();	
			}
		}
		
		VerifyTaskExists();
	}
	
	public static void NotifyMonkeyRemoved(GameObject monkey)
	{
		instance.NumMonkeys--;
		instance.MonkeyObjects.Remove(monkey);
		instance.VerifyTaskExists();
	}
	
	#region ITaskable implementation
	public void TaskComplete (Task task)
	{
		// Make a new monkey if we haven't hit the max
		// And we are in the regular game state
		if(NumMonkeys < MaxMonkeys && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			CreateMonkey();
			NumMonkeys++;
		}
		// With the cap reached the timer stops; NotifyMonkeyRemoved starts it again.
		if(NumMonkeys >= MaxMonkeys && Task.taskMan.IsInThePast)
		{
			currentTask = null;
		}
		else
		{
			// set the next monkey
			currentTask = new Task(UnityEngine.Random.Range(MinSeconds, MaxSeconds), this);
		}
	}
	
	public void TaskLoaded(Task task)
	{
		currentTask = task;
	}
	
	public int SerializedReferenceId 
	{
		get;
		set;
	}
	
	public void ReportPendingTasks (List<Task> tasks)
	{
		if(currentTask != null)
			tasks.Add(currentTask);
	}
	
	#endregion
	
	#region ISerializable implementation
	public bool Serialize (ISerializeContext ctx)
	{
		bool success = true;
		
		success &= Task.taskMan.SerializeTaskRef(this, ctx);
		success &= ctx.SerializeValue<int>("num", ref NumMonkeys, true);
		
		return success;
	}
	
	public string SerializedName 
	{ 
		get { return "BotGen";	}
	}
	
	public bool SerializedDataMissingIsError
	{
		get { return true; }
	}
	
	public bool CanSerializeOut
	{
		get { return true; }
	}
	#endregion
}
