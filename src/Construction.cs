/*
 * Tracks a building's construction as a timed Task and shows a countdown bar while time remains.
 * When the task completes, it brings the building online. SetConstructionMode(true) starts
 * construction by enabling the component and creating the task. From then on, LateUpdate shows or
 * destroys the bar each frame from the task's remaining time. On completion the component
 * broadcasts online, construction-off and level messages to the building's other components, tells
 * the assigned builder to finish, removes the bar and records stats. The task can also be saved by
 * reference, restored through TaskLoaded, or finished early through a currency speed-up.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BuildingData))]
public class Construction : MonoBehaviour, ISerializable, ITaskExceptionHandler, ITaskable
{		
	/// <summary>
	/// Non-null from creation in SetConstructionMode or restore in TaskLoaded until TaskComplete
	/// clears it; IsConstructing, the bar, recycle permission and finish-now all read it.
	/// </summary>
	private Task ConstructionTask = null;	//----Currently Active Task if any.
 	/// <summary>
 	/// Set by BuilderAssigned; this builder is told to finish when the task completes and to follow
 	/// the building when placement ends.
 	/// </summary>
 	private GameObject CurrentBuilder = null;	//----Reference to the builder that is performing construction.
	
	private UILabel labelTime;
	private UISlider progressBar;
	private GameObject barObject;
	public GameObject UIBarPrefab;
	public GameObject UIBarLocation; //--If null, the bar is parented to this object
	/// <summary>
	/// Multiplies the prefab's own local scale once, when the bar is created.
	/// </summary>
	public float UIBarScale = 1f;
	
	public BuildingData DataComponent;
	/// <summary>
	/// An extra stat counted once on completion; INVALID means none is recorded.
	/// </summary>
	public GameStat.EStats ConstructionStat = GameStat.EStats.INVALID;


////////////////////////////////////////////////////////////////////////////////
//--Serializable
	public int SerializedReferenceId { get; set; }
	public string SerializedName { get { return "BuildingConstruction"; } }
////////////////////////////////////////////////////////////////////////////////
	void Awake ()
	{
		// Guaranteed present by RequireComponent; it supplies the construction time and the finish
		// sound cue.
		DataComponent = GetComponent<BuildingData>();
	}
	
	void OnDestroy()
	{
		if(barObject != null)
			HideUpgradeTimeBar();
	}

	//----ITaskable Interface----//
////////////////////////////////////////////////////////////////////////////	
	public void TaskComplete( Task CompletedTask )
	{
		//----Play sound.
		if(DataComponent.FinishBuildCue != null)	
			DataComponent.FinishBuildCue.Play();
		
		//----Bring building online.
		BroadcastMessage("SetBuildingOnline", true, SendMessageOptions.DontRequireReceiver);
		// Sent without DontRequireReceiver; this component's own SetConstructionMode receives it
		// and disables itself, which stops LateUpdate.
		BroadcastMessage("SetConstructionMode", false);	
		BroadcastMessage("SetBuildingLevel", 0, SendMessageOptions.DontRequireReceiver); //Destroyed towers and repaired towers need to know about their health to set the correct graphic.
		//----End this task.
		if(CurrentBuilder != null)
			CurrentBuilder.BroadcastMessage("FinishTask");
		
		//----Clear own task.
		ConstructionTask = null;
		
		// The bar is destroyed here because the component has just been disabled and LateUpdate
		// will no longer run to remove it.
		HideUpgradeTimeBar();
		
		// Requires an object named Player carrying a StatManager; towers also count toward
		// TowersBuilt.
		StatManager stats = GameObject.Find("Player").GetComponent<StatManager>();
		if(GetComponent<BuildingInfo>().bIsTower)
			stats.StatEvent(GameStat.EStats.TowersBuilt, 1, PlayerManager.EGameMode.NORMAL);
		
		if(ConstructionStat != GameStat.EStats.INVALID)
			stats.StatEvent(ConstructionStat, 1, PlayerManager.EGameMode.NORMAL);		
	}
	////////////////////////////////////////////////////////////////////////////
	private void SetConstructionMode(bool bConstructing)
	{
		if(bConstructing && enabled == false)
		{
			enabled = true; //for the LateUpdate() to run so we can show the construction bar
			// Duration comes from BuildingData, and this component is passed as the task's
			// ITaskable.
			ConstructionTask = new Task(DataComponent.ConstructionTime, this);
		}
		else
		{
			enabled = false;
		}
	}
	////////////////////////////////////////////////////////////////////////////
	public bool IsConstructing()
	{
		if(ConstructionTask != null)
			return true;
		else
			return false;
	}
	
	void LateUpdate()
	{
		// The bar shows only while time remains; with no task or zero time left it is destroyed.
		if(ConstructionTask != null && ConstructionTask.TimeLeft > 0)
			ShowUpgradeTimeBar();
		else
			HideUpgradeTimeBar();
	}
	
	public double GetTimeLeft()
	{
		if(ConstructionTask != null)
			return ConstructionTask.TimeLeft;
		else
			return 0;
	}
	
	void ShowUpgradeTimeBar()
	{
		if(barObject == null)
			CreateBarObject();
		
		if(labelTime != null)
		{			
			// Remaining seconds are truncated to a whole number before formatting.
			labelTime.text = UITools.GetTimeLeftOneUnitString((int)GetTimeLeft());
		}
		
		if(progressBar != null)
		{
			// The slider shows the fraction of time remaining, so it shrinks as construction
			// proceeds.
			progressBar.sliderValue = GetTimeLeftPercent();
		}
	}
	
	void CreateBarObject()
	{
		// No bar exists outside NORMAL mode; barObject stays null, so ShowUpgradeTimeBar tries
		// again on each frame.
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			return;
		
		barObject = Instantiate(UIBarPrefab) as GameObject;
		labelTime = barObject.GetComponentInChildren<UILabel>();
		progressBar = barObject.GetComponentInChildren<UISlider>();
		Transform trans = barObject.transform;
		trans.parent = UIBarLocation != null ? UIBarLocation.transform : transform;
		trans.localPosition = trans.parent.position;
		// The world position is set last, so the bar ends up exactly at the parent's world
		// position.
		trans.position = trans.parent.position;
		trans.localScale = trans.localScale * UIBarScale;
		
	}
	
	void HideUpgradeTimeBar()
	{
		NGUITools.Destroy(barObject);
	}

	float GetTimeLeftPercent()
	{
		if(ConstructionTask == null)
			return 0;
		
		// For example, 30 seconds left of a 120-second task gives 0.25.
		return (float)GetTimeLeft() / ConstructionTask.InitialTaskDuration;
	}
	//----End ITaskable Interface----//
////////////////////////////////////////////////////////////////////////////
	public Task GetTask()
	{
		return ConstructionTask;
	}
////////////////////////////////////////////////////////////////////////////	
	void BuilderAssigned(GameObject NewBuilder)
	{
		CurrentBuilder = NewBuilder;
	}
////////////////////////////////////////////////////////////////////////////
	public bool Serialize(ISerializeContext ctx)
	{
		// Only a task reference is written, through the task manager; this component saves no
		// construction state of its own.
		return Task.taskMan.SerializeTaskRef(this, ctx);
	}
	////////////////////////////////////////////////////////////////////////////
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }
	public void TaskLoaded(Task task)
	{
		ConstructionTask = task;
		// Enabling lets LateUpdate show the bar for the restored task without going through
		// SetConstructionMode.
		enabled = true;
		
		//--Since we never got to call AssignTask we need to do it now.
		GameObject.Find("Player").BroadcastMessage("AssignTask",
			new BuilderTask(BuilderTask.ETaskType.UPGRADE_BUILDING, this.gameObject, ConstructionTask));
	}
	
	public void ReportPendingTasks(List<Task> tasks)
	{
		if(ConstructionTask != null)
		{
			// Nothing is added once TaskComplete has cleared the task.
			tasks.Add(ConstructionTask);
		}
	}
	
	public bool DrawTaskPopup()
	{
		if(ConstructionTask != null)
		{
			return BuildingPopupUI.DrawGenericTaskDetails(ConstructionTask, "BUILDING", "built");
		}
		else return false;
	}
	//----ITaskExceptionHandler Interface----//
	////////////////////////////////////////////////////////////////////////////
	void SetPlacementMode( bool bPlacementMode ) 
	{
		//--If placement mode is turned off, the building has just been placed.
		if(bPlacementMode == false && CurrentBuilder != null)
			CurrentBuilder.BroadcastMessage("TargetMoved", this.gameObject);
		
	}
/////////////////////////////////////////////////////////////////////////////////
	void CheckRecyclePermission(UberNet.BoolWrapper allowRecycle)
	{
		//You can't recycle buildings in progress.
		if(ConstructionTask != null)
			allowRecycle.val = false;
	}
/////////////////////////////////////////////////////////////////////////////////
	public void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException)
	{
		//----Sorry, player couldn't afford to speed up the task.
		if(bSuccessful == false)
		{
			return;
		}			
		
		//----Complete the upgrade.
		if(taskException as CurrencyToSpeedUpInfo != null && ConstructionTask != null)
		{
			// Only a currency speed-up finishes the task, and only while one is pending; the
			// autosave then records the finished state.
			ConstructionTask.CompleteTask();
			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		}
		
	}
	
	//----End of Task Exception Interface----//
//////////////////////////////////////////////////////////////////////////
	
	private void OnFinishNow()
	{
		if(ConstructionTask != null)
		{
			if (!TutorialManager.instance.IsOnRails())
			{
				// Strips the instantiation suffix so the event is keyed by building type, e.g.
				// "Barracks(Clone)" becomes "UI.FinishNow.Open.Barracks".
				string building = this.gameObject.name.Replace("(Clone)", string.Empty);
				//Log UI analytics
				UberNet.PutEventExternal("UI.FinishNow.Open." + building, string.Empty, null);
			}
			
			// The speed-up request carries this component and the time left at the moment the
			// player asked.
			CurrencyToSpeedUpInfo CurrencyToSpeedUpException =
			new CurrencyToSpeedUpInfo(this, ConstructionTask.TimeLeft, "FinishBuild");
			
			//----Add Exception.
			TaskExceptionUI.AddException(CurrencyToSpeedUpException);
		}
		
	}
}
