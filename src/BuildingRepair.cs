/*
 * Repairs a damaged building over time and applies damage from offline attacks. BeginRepairs
 * starts a timed Task, saves the game and asks the Player hierarchy to assign a builder. While
 * that task runs, Update moves health from its value at repair start toward MaxHealth. Completion
 * arrives through TaskComplete: a "Damage" task applies offline attack damage, and any other task
 * finishes the repair. The repair task and its start health are serialized together, so TaskLoaded
 * can resume both the interpolation and the builder assignment after a load.
 */
using UnityEngine;
using System.Collections.Generic;
using BalanceData;

public class BuildingRepair : MonoBehaviour, ISerializable, ITaskable
{
	
	int internalSerializedId;
	
	public int SerializedReferenceId { get { return internalSerializedId; } set {internalSerializedId = value; } }
		
	public string SerializedName 
	{
		get{	return "BuildingRepair";}
	}	
	
	//------------------------------
	//	UI Functions
	//------------------------------
	
	private UILabel labelTime;
	private UISlider progressBar;
	private GameObject barObject;
	public GameObject UIBarPrefab;
	public float UIBarScale = (0.020832f); // Scale of the bar prefab.
	public float YOffset = 3f;
	

	public float HealthPerSecond = 0f;
	
	/// <summary>
	/// Base value for the interpolation in Update; it is saved with the task so progress maps to
	/// the same health after a reload.
	/// </summary>
	private float HealthAtRepairStart = 0f; // Used to resume repair after loading
	
	private Task RepairTask = null;
	
	private GameObject CurrentBuilder = null;
	
	private Attackable AttackableComponent = null;
	
	private AttackingArmyManager AttackManager = null;
	
	/// <summary>
	/// Lowest health seen since load. It starts at 0 until PostLoadBuilding raises it to MaxHealth,
	/// so ReportDamage forwards nothing before then.
	/// </summary>
	private float MinHealthAfterAttack = 0f;
	
	public bool bStartRepair = false;
	
	// Use this for initialization
	void Awake () 
	{
		AttackableComponent = GetComponent<Attackable>();
		AttackManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{	
		if(RepairTask != null)
		{			
			// Linear interpolation on task progress, for example start 200, MaxHealth 1000,
			// PercentComplete 0.5 gives 200 + 0.5 * 800 = 600.
			float NewHealth = HealthAtRepairStart + (RepairTask.PercentComplete * (AttackableComponent.MaxHealth - HealthAtRepairStart));
			if(NewHealth > AttackableComponent.MaxHealth)
				NewHealth = AttackableComponent.MaxHealth;
			
			AttackableComponent.RepairToHealth(NewHealth);
		}		
	}
	
	void ReceiveAttack(AttackInfo info)
	{
		// Disabling stops Update from healing while under attack; the aborted task must be
		// restarted through BeginRepairs.
		enabled = false;
		
		if(RepairTask != null)
		{
			RepairTask.AbortTask();
			RepairTask = null;
		}
	}
	
	void BeginRepairs()
	{
		// Nothing happens when the building is already at full health or a repair is already
		// running.
		if(AttackableComponent != null && RepairTask == null && AttackableComponent.CurrentHealth != AttackableComponent.MaxHealth)
		{
			HealthAtRepairStart = AttackableComponent.CurrentHealth;
			// Assume a rate of <health per second>
			float est = (AttackableComponent.MaxHealth - AttackableComponent.CurrentHealth) / HealthPerSecond;			

			// The duration is the missing health divided by the rate, for example 800 missing at
			// 40 per second gives a 20 second task.
			RepairTask = new Task(est, this);
			
			// Update is only needed while a repair task exists.
			enabled = true;
			
			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

			// Assign a builder
			GameObject.Find ("Player").BroadcastMessage(
				"AssignTask", new BuilderTask(BuilderTask.ETaskType.REPAIR_BUILDING, gameObject, RepairTask));
		} 
	}
	
	public void InstantRepair()
	{
		if(RepairTask != null)
		{
			RepairTask.CompleteTask();
		} else if(AttackableComponent.CurrentHealth != AttackableComponent.MaxHealth) 
		{
			FinishRepair();
		}
	}

	void FinishRepair()
	{
		AttackableComponent.RepairToHealth(AttackableComponent.MaxHealth);
		BroadcastMessage("RepairFinished", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	public void TaskComplete(Task CompletedTask)
	{
		// A "Damage" task carries the post-attack health as text in ExtraData.
		if(CompletedTask.TaskLabel == "Damage")
		{
			if(RepairTask != null)
			{
				RepairTask.AbortTask();
				RepairTask = null;
			}
			
			// Health is restored to full before the damage is reported, so the fraction below is
			// measured from MaxHealth; for example MaxHealth 1000 and ExtraData "250" send 0.75.
			AttackableComponent.RepairToHealth(AttackableComponent.MaxHealth);
			
			float newHealth = (float)double.Parse(CompletedTask.ExtraData);
			
			if(newHealth < 0)
				newHealth = 0;
			if(newHealth > AttackableComponent.MaxHealth)
				newHealth = AttackableComponent.MaxHealth;
			
			BroadcastMessage("PrepareForOfflineDamage", SendMessageOptions.DontRequireReceiver);
			BroadcastMessage("HandleOfflineDamage", (AttackableComponent.CurrentHealth - newHealth) / AttackableComponent.MaxHealth, SendMessageOptions.DontRequireReceiver);
			
			// Outside NORMAL and VISITING modes, the building stays at full health and no death is
			// broadcast.
			if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.VISITING)
				AttackableComponent.RepairToHealth(newHealth);
			
			if(newHealth < MinHealthAfterAttack)
				MinHealthAfterAttack = newHealth;
			
			// Check for death
			if(newHealth <= 0)
			{
				if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.VISITING)
					BroadcastMessage("HealthDepleted", SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			// The builder is released before FinishRepair broadcasts RepairFinished.
			if(CurrentBuilder != null)
			{
				CurrentBuilder.BroadcastMessage("FinishTask");
			}
			FinishRepair();
			RepairTask = null;
		}
	}
	
	public bool SerializedDataMissingIsError 
	{
		get {return true;}
	}
	
	public bool CanSerializeOut
	{
		get {return true;}
	}
				
	public bool Serialize(ISerializeContext ctx)
	{
		bool ret = true;
		
		// `&=` still runs both steps when the first one fails, but the result is false if either
		// fails.
		ret &= Task.taskMan.SerializeTaskRef(this, ctx);
		ret &= ctx.SerializeValue<float>("HealthAtRepairStart", ref HealthAtRepairStart);
		
		return ret;
	}
	
	public void TaskLoaded(Task task)
	{
		if(task.TaskLabel != "Damage")
		{
			RepairTask = task;
						
			// Assign a builder
			GameObject.Find ("Player").BroadcastMessage(
				"AssignTask", new BuilderTask(BuilderTask.ETaskType.REPAIR_BUILDING, gameObject, RepairTask));	
				
			enabled = true;			
		}
		else // load offline attack task
		{
			Debug.Log("Damage task received " + task.CompletesAtWhatTime.ToString());
		}
	}
	
	void CheckNeedsRepair(GameObject b)
	{
		// A building is reported as damaged only while it is below max and no repair is pending.
		if((AttackableComponent != null) && (AttackableComponent.CurrentHealth < AttackableComponent.MaxHealth) && (RepairTask == null))
		{
			GameObject.Find("Player").GetComponent<PlayerManager>().ThisBuildingIsDamaged(b);
		}
	}
	
	public void ReportPendingTasks(List<Task> tasks)
	{
		if(RepairTask != null)
		{
			tasks.Add(RepairTask);
		}
	}
	
	public void ReportDamage(float CurrentHealth)
	{
		// Only a new low is forwarded, keyed by SerializedReferenceId, so repeated hits at the
		// same health are reported once.
		if(CurrentHealth < MinHealthAfterAttack)
		{
			MinHealthAfterAttack = CurrentHealth;
			AttackManager.SetBuildingDamage(SerializedReferenceId, CurrentHealth);
		}
	}
	
	public bool DrawTaskPopup()
	{
		if(RepairTask != null)
		{
			return BuildingPopupUI.DrawGenericTaskDetails(RepairTask, "REPAIRING", "repaired", AttackableComponent.CurrentHealth / AttackableComponent.MaxHealth);
		}
		return false;
	}
	
	void BuilderAssigned(GameObject NewBuilder)
	{
		CurrentBuilder = NewBuilder;
	}
	
	void SetPlacementMode(bool bPlacementMode)
	{
		// When placement ends, the builder is told that its target moved so it can follow.
		if(!bPlacementMode && CurrentBuilder != null)
		{
			CurrentBuilder.BroadcastMessage("TargetMoved", gameObject);
		}
	}
	
	void CheckRecyclePermission(UberNet.BoolWrapper allowRecycle)
	{
		if(RepairTask != null)
		{
			// Recycling is refused while a repair is in progress.
			allowRecycle.val = false;
		}
	}
	
	void PostLoadBuilding()
	{
		Attackable attackable = GetComponent<Attackable>();
		if(attackable != null)
			MinHealthAfterAttack = attackable.MaxHealth;	
	}

}
