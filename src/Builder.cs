using UnityEngine;
using System.Collections;

/// <summary>
/// Worker that walks to buildings to construct, upgrade, remove or repair them, loiters at an idle
/// slot otherwise, and flees from enemies.
/// </summary>
public class Builder : MonoBehaviour 
{
	[AudioCueRefAttr]
	public AudioCue BuilderWorkCue; //audio to play when builder is building
    [AudioCueRefAttr]
	public AudioCue BuilderPanicCue; //audio to play when builder panics
    [AudioCueRefAttr]
    public AudioCue HammerHitCue; //audio to play during building
	public BuilderDetector detector;
	
	private bool bPanic = false;
	public ParticleSystemAutoDeactivate PanicEffect;
	
	/// <summary>
	/// Only for the builder that teleports between build spots instead of walking.
	/// </summary>
	public bool TeleportWhileBuilding = false; //set to true on one builder to have that builder teleport to the build site instead of walking
	public GameObject TeleportEffectPrefab = null; //effect that plays on the builder teleporting
	public Transform TeleportOffset = null; //where the effect is placed
	public Streak TeleportStreak = null; //streak that plays between locations when moving on the ground upon arrival (NOT at start of teleport)
	
	//used when panicing
	public float FleeMinDist = 6.0f;
	public float FleeMaxDist = 9.0f;
	public float FleeMaxArc = 60.0f;
	
	private BuilderTask CurrentTask = null;
	
	private GameObject reservedSlot;
	
	/// <summary>
	/// Index of the current spot under BuilderLocations; -1 means the target has none and the
	/// builder stands at its origin.
	/// </summary>
	private int CurrentBuildIndex = 0;
	
	private GameObject TeleportEffect;
	
	protected GameObject FXContainer;

	// Use this for initialization
	void Start () 
	{
		//register builder with player
		GameObject.Find("Player").BroadcastMessage("AddBuilder", this.gameObject);
		FXContainer = GameObject.Find("FXContainer");
		
		//tell independent action to start idle AI
		BroadcastMessage("StartLoiterAI", GetIdleLocation());
		
		//turn off detector
		if(detector != null && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING &&
			PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY &&
			PlayerManager.CurrentGameMode != PlayerManager.EGameMode.DEFENDING)
		{
			detector.gameObject.SetActive(false);	
		}
	}
	
	/// <summary>
	/// Replaces any existing task without cleaning it up; the old one is only logged.
	/// </summary>
	private void AssignTask(BuilderTask NewTask)
	{
		//just in case we get stuck somehow, we just do our last one.
		if(CurrentTask != null)
		{
			print("AssignTask called on builder with existing task!");
		}
		
		//following cmd from independent action
		BroadcastMessage("StopLoiterAI");
		
		CurrentTask = NewTask;
		
		//do our actual task here
		PerformAssignedTask();
	}
	
	private void PerformAssignedTask()
	{
		if(BuilderWorkCue != null)
		{
        	BuilderWorkCue.Play();
		}
		
		//when performing tasks, we cannot await a reservation
		if(reservedSlot != null)
		{
			reservedSlot.SendMessage("ReleaseReservation", gameObject);
			reservedSlot = null;
		}
		
		switch(CurrentTask.TaskType)
		{
		case BuilderTask.ETaskType.CONSTRUCT_BUILDING:
			ConstructBuildingTask();
			break;
			
		case BuilderTask.ETaskType.UPGRADE_BUILDING:
			UpgradeBuildingTask();
			break;
			
		case BuilderTask.ETaskType.REMOVE_OBJECT:
			RemoveObjectTask();
			break;
			
		case BuilderTask.ETaskType.REPAIR_BUILDING:
			RepairBuildingTask();
			break;
			
		}
	}
	
	//called when the building we are repairing, removing, upgrading, or constructing moves
	//update our destination and send it to our actual movement ai
	private void TargetMoved(GameObject obj)
	{
		// Only reacts when the moved object is the current task's target.
		if(CurrentTask != null && obj == CurrentTask.Target)
		{
			StopUpdatingDestination();
			
			Vector3 destination = GetTaskLocation();
			// Keeps the builder's own height so it moves on the ground plane, not to the
			// building's pivot height.
			destination[1] = transform.position.y;
			BroadcastMessage("SetMovementTargetPosition", destination);
			
			if(BuilderWorkCue != null)
			{
				BuilderWorkCue.Play();
			}
		}
	}
	
	/// <summary>
	/// Constructs the building task.
	/// </summary>
	private void ConstructBuildingTask()
	{
		Vector3 destination = GetTaskLocation();
		destination[1] = transform.position.y;
		
		//tell our target that we are building it
		CurrentTask.Target.BroadcastMessage("BuilderAssigned", gameObject);
		
		//cmd from independent action to move to taget
		BroadcastMessage("SetMovementTargetPosition", destination);
	}
	
	/// <summary>
	/// Upgrades the building task.
	/// </summary>
	private void UpgradeBuildingTask()
	{
		Vector3 destination = GetTaskLocation();
		destination[1] = transform.position.y;
		
		CurrentTask.Target.BroadcastMessage("BuilderAssigned", gameObject);
		
		BroadcastMessage("SetMovementTargetPosition", destination);
	}
	
	/// <summary>
	/// Removes the object task.
	/// </summary>
	private void RemoveObjectTask()
	{
		Vector3 destination = GetTaskLocation();
		destination[1] = transform.position.y;
		
		CurrentTask.Target.BroadcastMessage("BuilderAssigned", gameObject);
		
		BroadcastMessage("SetMovementTargetPosition", destination);
	}
	
	/// <summary>
	/// Repairs the building task.
	/// </summary>
	private void RepairBuildingTask()
	{
		Vector3 destination = GetTaskLocation();
		destination[1] = transform.position.y;
		
		CurrentTask.Target.BroadcastMessage("BuilderAssigned", gameObject);
		
		BroadcastMessage("SetMovementTargetPosition", destination);
	}
	
	/// <summary>
	/// Cleans up current task. 
	/// </summary>
    /// Only to be called on task completion, will break with task canceling`
	private void CleanupAssignedTask()
	{
        if(CurrentTask != null)
		{
        	switch(CurrentTask.TaskType)
			{
				case BuilderTask.ETaskType.CONSTRUCT_BUILDING:
				case BuilderTask.ETaskType.UPGRADE_BUILDING:
					BroadcastMessage("ClearMovementTargetPosition");
				break;
			}
        }
		
		//stop update routine
		StopUpdatingDestination();
		
		//resume our independent loiter AI
        Vector3 destination = GetIdleLocation().position;
		BroadcastMessage("SetMovementTargetPosition", destination);
	}
	
	/// <summary>
	/// Gets the task location. 
	/// </summary>
	/// <returns>
	/// The task location.
	/// </returns>
	private Vector3 GetTaskLocation()
	{
		Transform locations = CurrentTask.Target.transform.FindChild("BuilderLocations");

		if(locations != null)
		{
            int Count = locations.childCount;
			if(Count > 0)
			{
				// Advances before reading, so the first call uses child 1, then wraps to 0 after
				// the last.
				CurrentBuildIndex++;
				if(CurrentBuildIndex >= Count)
				{
					CurrentBuildIndex = 0;
				}
				return locations.GetChild(CurrentBuildIndex).position;
			}
		}
		
		CurrentBuildIndex = -1;
		return CurrentTask.Target.transform.position;
	}
	
	private Transform GetIdleLocation()
	{
		GameObject IdleLocations = GameObject.Find("BuilderIdleLocations");
		
		//for older levels
		if(IdleLocations == null)
		{
			return transform;
		}
		
		BuilderSlot[] Slots = IdleLocations.GetComponentsInChildren<BuilderSlot>();
		foreach(BuilderSlot Slot in Slots )
		{
			if(Slot.CurrentBuilder == null)
			{
                reservedSlot = Slot.gameObject;
				Slot.CurrentBuilder = gameObject;
				return Slot.transform;
			}
		}
		// When every slot is taken, builders gather at the parent object.
		return IdleLocations.transform;
	}
	
	/// <summary>
	/// Called by our action on completion of task.
	/// </summary>
	private void FinishTask()
	{
		CleanupAssignedTask();
		
		CurrentTask = null;
		
		//notify our player
		GameObject.Find("Player").BroadcastMessage("NotifyBuilderFinished", this.gameObject);
		
		//do any pre-transition FX
		BroadcastMessage("EndBuilding");
    }

	//return the task of null if none
	public Task GetAssociatedTask()
	{
		return CurrentTask == null ? null : CurrentTask.task;
	}

	//called by independent action when we reach our destination and become idle
	private void ReachedDestination()
	{
		// After fleeing the detector is re-enabled so the builder can panic again.
		if(bPanic)
		{
			if(detector != null)
			{
				detector.gameObject.SetActive(true);
			}
			return;
		}
		
		if(GetAssociatedTask() != null)
		{
			BroadcastMessage("StopLoiterAI");
			
			//do any pre-transition FX
			BroadcastMessage("StartBuilding");
			
			BroadcastMessage("TurnToPos", CurrentTask.Target.transform.position);
			
			//update build position while building. updates animator
			if(CurrentBuildIndex >= 0)
			{
				// Moves to the next build spot every 2 seconds while building, which cycles the
				// animation.
				Invoke("UpdateDestination", 2.0f);
			}
		}
		else
		{

            //if we just arrived at our idle position
			LoiterAI Loiter = GetComponent<LoiterAI>();
			if(Loiter != null && !Loiter.IsLoitering())
			{
				GameObject IdleLocations = GameObject.Find("BuilderIdleLocations");
				// Falls back to the builder itself when BuilderIdleLocations or its parent is missing.
				Transform LoiterCenter = (IdleLocations != null && IdleLocations.transform.parent != null) ? IdleLocations.transform.parent : transform;
				BroadcastMessage("StartLoiterAI", LoiterCenter);
			}
		}
	}
	
	//where are we going now if this is called
	private void UpdateDestination()
	{
		if(GetAssociatedTask() != null)
		{
			//do any pre-transition FX
			BroadcastMessage("EndBuilding");
			
			BroadcastMessage("StopLoiterAI");
			
			// select new spawn
			Vector3 destination = GetTaskLocation();
			if(TeleportWhileBuilding)
			{
				// Treated as arrived right away so building starts again at the new spot.
				ReachedDestination();
				//arrive instantly to new squre, play an effect at the old square
				if(TeleportEffectPrefab != null)
				{
					GetComponent<Animator>().SetBool("teleport", true);
					StartCoroutine(WaitForAnimChange("teleport"));
					
					Vector3 fxLoc = this.transform.position;
					if(TeleportOffset != null)
					{
						fxLoc = TeleportOffset.transform.position;	
					}
					
					if(TeleportEffect == null)
					{
						TeleportEffect = (GameObject)GameObject.Instantiate(TeleportEffectPrefab, 
							fxLoc, Quaternion.Euler(-48.0f, -45.0f, 0.0f));
						TeleportEffect.transform.parent = FXContainer.transform;
					}
					else
					{
						TeleportEffect.transform.rotation = Quaternion.Euler(-48.0f, -45.0f, 0.0f);
						TeleportEffect.transform.position = fxLoc;
						TeleportEffect.SendMessage("Play");
					}
				}
				if(TeleportStreak != null)
				{
					Vector3 diff = destination - transform.position;
					TeleportStreak.DoStreak(TeleportStreak.transform.position, TeleportStreak.transform.position + diff);
				}
				
				
				if(BuilderWorkCue != null)
				{
					BuilderWorkCue.Play();
				}
				
				transform.position = destination;
				
				// Faces the builder like the spot's transform; relies on CurrentBuildIndex being a
				// valid spot.
				gameObject.transform.rotation = CurrentTask.Target.transform.FindChild("BuilderLocations").GetChild(CurrentBuildIndex).rotation;
			}
			else
			{
				BroadcastMessage("SetMovementTargetPosition", destination);
			}
		}
	}
	
	/// <summary>
	/// Clears a trigger-like bool once the animator has left its current state, so the transition
	/// plays once.
	/// </summary>
	IEnumerator WaitForAnimChange(string boolKey)
	{
		AnimatorStateInfo info = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		int hash = info.nameHash;
		while(hash == GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash)
		{
			yield return 0;
		}
		GetComponent<Animator>().SetBool(boolKey,false);
	}
	
	//stop the update routine for builder locations
	private void StopUpdatingDestination()
	{
		CancelInvoke("UpdateDestination");
	}
	
	private void DetectedEnemy(GameObject obj)
	{
		//only panic first time
		if(!bPanic)
		{
			gameObject.GetComponent<Animator>().SetBool("bPanic", true);
			bPanic = true;
			// Speed doubles only on the first panic.
			GetComponentInChildren<MoveDirectlyToPos>().speed *= 2.0;
			
        	if(PanicEffect != null)
        	{
            	PanicEffect.Play();
        	}
		}
		
		//disable detector
		if(detector != null)
		{
			detector.gameObject.SetActive(false);
		}
		
		//find a new destination
		Vector3 dirAway = (transform.position - obj.transform.position).normalized;
		// Turns the escape direction by up to FleeMaxArc degrees so fleeing builders spread out.
		Quaternion rot = Quaternion.AngleAxis(Random.Range(0.0f, FleeMaxArc), Vector3.up);
		dirAway = rot * dirAway;
		Vector3 fleeDest = transform.position + dirAway * Random.Range(FleeMinDist,FleeMaxDist);
		
		//cmd action to begin fleeing
		BroadcastMessage("SetMovementTargetPosition", fleeDest);
		
		if(BuilderPanicCue != null)
		{
        	BuilderPanicCue.Play();
		}
		
		//repeating this method would make us fight less efficiently
		CancelInvoke("UpdateDestination");
	}

	/// <summary>
	/// Plays the hammer sound.
	/// </summary>
    private void PlayHammerSound()
    {
        HammerHitCue.Play();
    }
}
