using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Places bottles on random free build spots on a timer; the bottle count is the number of children
/// under this object.
/// </summary>
public class BottleGenerator : MonoBehaviour, ISerializable, ITaskable {
	
	public int MinSeconds;
	public int MaxSeconds;
	public int MaxBottles;
	public GameObject BottlePrefab;
	private Task currentTask;
	
	private List<GameObject> buildGrids;
	
	// Creates the task for the next bottle in a game where bottles currently exist
	public void VerifyTaskExists()
	{
		// Start the first delay
		if(currentTask == null)
		{
			currentTask = new Task(UnityEngine.Random.Range(MinSeconds, MaxSeconds), this);
		}
	}
	
	void LoadComplete()
	{
		VerifyTaskExists();
	}
	
	public void CreateBottle()
	{	
		// Build grids are looked up by tag once and cached for later calls.
		if(buildGrids == null)
			buildGrids = new List<GameObject>(GameObject.FindGameObjectsWithTag("BuildGrid"));
		
		List<KeyValuePair<int, int>> emptyPlots = null;
		GameObject parentObject;
		List<GameObject> gridsToSearch = new List<GameObject>(buildGrids);
		bool bFoundEmptyGrid = false;
		BuildGrid grid = null;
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
		
		if(!bFoundEmptyGrid)
			return;
		
		// Let's just pick a random free space
		KeyValuePair<int, int> pair2 = emptyPlots[UnityEngine.Random.Range(0, emptyPlots.Count)];
		int x2 = pair2.Key;
		int y2 = pair2.Value;
		
		// Create a new bottle panel and align it with the grid
		GameObject bottlePanel = NGUITools.AddChild(this.gameObject, BottlePrefab, false);
		bottlePanel.GetComponent<Removable>().Prefab = BottlePrefab;
		bottlePanel.transform.position = grid.GetGridPosition(x2, y2, 1, 1);
		// Turned on so the bottle occupies its grid spot.
		bottlePanel.GetComponent<BuildGridBlocker>().enabled = true;
	}
	
	#region ITaskable implementation
	public void TaskComplete (Task task)
	{
		// Make a new bottle if we haven't hit the max
		// And we are in the regular game state
		if(transform.childCount < MaxBottles && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			CreateBottle();
		}
		// Set the task to be triggered next whether or not we made one
		currentTask = new Task(UnityEngine.Random.Range(MinSeconds, MaxSeconds), this);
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
