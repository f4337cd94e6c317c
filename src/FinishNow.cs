/*
 * Adds a finish-now button to the building's pie menu when a pending task can use it, outside edit
 * mode and only in normal game mode. Pending tasks are gathered by broadcasting
 * ReportPendingTasks, and FinishTask completes the chosen task and autosaves.
 */
using UnityEngine;

public class FinishNow : MonoBehaviour {

	
	public GameObject ButtonPrefab;

    private Task TaskInProgress = null; //TASK

    private GameObject playerObject;
	
	private void Awake() {
		playerObject = GameObject.Find("Player");
	}
	
    private void FinishTask() //TASK
    {
        if (TaskInProgress != null)
        {
            TaskInProgress.CompleteTask();

            playerObject.GetComponent<PlayerManager>().AutoSave();
        }

        // Cleared even when no task was pending.
        TaskInProgress = null;
   	}

    /// <summary>
    /// False when there is no task or no time is left.
    /// </summary>
    public bool CanFinish()
    {
        if (TaskInProgress == null || TaskInProgress.TimeLeft <= 0)
        {
            return false;
        }

        return true;
    }


	void CallForButtons(BuildingPieMenu bpm) {
        GameObject constructionState = GameObject.Find("ConstructionToggle");

        if (constructionState != null)
        {

            ConstructionToggle tog = constructionState.GetComponent<ConstructionToggle>();

            if (tog.IsEditMode())
            {
                return;
            }
        }

        
		CalculateFinish();

        if (TaskInProgress != null && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
			bpm.RecievePieMenuButtons(ButtonPrefab);
		}
	}
	
	void CalculateFinish() {
        // Reset first so no stale task is kept. The last non-suspended task that uses the finish
        // UI wins, so list order decides.
        TaskInProgress = null;

		// Get the most recent entry in the PendingTask list
        System.Collections.Generic.List<Task> Tasks = new System.Collections.Generic.List<Task>();
		BroadcastMessage("ReportPendingTasks", Tasks);

        foreach (Task task in Tasks)
        {
			if (task.Suspended) {
				continue;
			}
            if(task.UsesFinishUI)
            {
                TaskInProgress = task;
            }
		}
	}
		
		
		
		
		
}
