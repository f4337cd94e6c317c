/*
 * Tracks builder objects as a stack of free ones and a list of busy ones, and hands BuilderTasks
 * to them. Spawning tops up the count to the lower of MaximumVisibleBuilders and purchased plus
 * starting plus temporary builders. AssignTask pops a free builder and broadcasts the task to it,
 * spawning one or raising the temporary allowance first if none is free, and queues the task if
 * that still fails. NotifyBuilderFinished frees a builder and hands it the next queued task that
 * is still valid. Purchases go through a confirm dialog, then autosave and respawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BuilderTask
{
	public enum ETaskType
	{
		CONSTRUCT_BUILDING = 0,
		UPGRADE_BUILDING,
		REMOVE_OBJECT,
		REPAIR_BUILDING,
	}

	public ETaskType TaskType;
	public GameObject Target; //the building, usually, but could be LootSplat or the random resource
	public Task task;

	public BuilderTask(ETaskType taskType, GameObject target, Task inTask)
	{
		TaskType = taskType;
		Target = target;
		task = inTask;
	}
}

public class BuilderManager : MonoBehaviour
{
	public UILabel UICompMax;
	public UILabel UICompAmount;
	public string CurrencyName;
	public Texture2D Icon;
	List<GameObject> BusyBuilders; //in-game builders who are currently SendMessaged a builder task
	Stack<GameObject> FreeBuilders; //in-game builders not SendMessaged anything. the busy ones are transfered to this.

	GameObject AddBuilderButton;
	[HideInInspector]
	//how many builders have been actually purchased, regardless of if they are spawned.
	public int PurchasedBuilders;
	public int StartingNumBuilders;
	public int MaximumPurchaseableBuilders;
	public int NumTempBuilders;	//the builder available for tutorial to let the user create a base. regardless of PurchasedBuilders.
	public GameObject BuilderPrefab;
	public int MaximumVisibleBuilders;

	//queue of tasks that didn't get assigned because there were no free builders.
	Queue<BuilderTask> UnassignedTasks;

	void Awake()
	{
		BusyBuilders = new List<GameObject>();
		FreeBuilders = new Stack<GameObject>();

		AddBuilderButton = GameObject.Find("AddBuilderButton");

		UnassignedTasks = new Queue<BuilderTask>();
	}

	void OnEnable()
	{
		SpawnBuilders();
	}

	void OnDisable()
	{
		if ( AddBuilderButton != null )
		{
			AddBuilderButton.SetActive(false);
		}
	}

	void SpawnBuilders()
	{
		// A disabled manager spawns nothing, and OnEnable calls this again when it is re-enabled.
		if (this.enabled)
		{
			GameObject tmpSpawnLocation = GameObject.Find("BuilderSpawnLocation");
			Vector3 tmpBuilderPosition = (tmpSpawnLocation != null) ? tmpSpawnLocation.transform.position : new Vector3(0, 0, 0);
			Quaternion tmpBuilderRotation = (tmpSpawnLocation != null) ? tmpSpawnLocation.transform.rotation : new Quaternion(0, 0, 0, 0);
			// Starts at the current count, so only the shortfall is spawned. For example, with 2
			// existing, a visible cap of 5, and 1 purchased + 2 starting + 1 temporary builders, i
			// runs over 2 and 3, and 2 builders are spawned.
			for (int i = FreeBuilders.Count + BusyBuilders.Count; i < MaximumVisibleBuilders && i < PurchasedBuilders + StartingNumBuilders + NumTempBuilders; ++i)
			{
				FreeBuilders.Push((GameObject)Instantiate(BuilderPrefab, tmpBuilderPosition, tmpBuilderRotation));
			}
		}
	}

	void Update()
	{
		//update UI
		if (UICompMax != null)
		{
			// The "%d" in the localized prefix becomes the total number of free and busy builders.
			UICompMax.text = Localization.instance.Get("MaxPrefix").Replace("%d", (FreeBuilders.Count + BusyBuilders.Count).ToString());
		}

		if (UICompAmount != null)
		{
			UICompAmount.text = FreeBuilders.Count.ToString();
		}
	}

	/// <summary>
	/// Ignores builders already tracked, so the same object is never pushed twice.
	/// </summary>
	void AddBuilder(GameObject NewBuilder)
	{
		if (FreeBuilders.Contains(NewBuilder) ||
			BusyBuilders.Contains(NewBuilder))
		{
			return;
		}

		FreeBuilders.Push(NewBuilder);
	}

	void AssignTask(BuilderTask NewTask)
	{
		// If spawning up to the current allowance gives no free builder, the temporary allowance
		// rises by one and spawning is tried again. That second try still spawns nothing once
		// MaximumVisibleBuilders is reached.
		if (!HasAvailableBuilder())
		{
			SpawnBuilders();
			//we often end up with PurchasedBuilders == 1 but that builder is busy-ish
			if (!HasAvailableBuilder())
			{
				NumTempBuilders++;
				SpawnBuilders();
			}
		}
		if (HasAvailableBuilder())
		{
			GameObject Builder = FreeBuilders.Pop();

			BusyBuilders.Add(Builder);

			// BroadcastMessage reaches every component on the builder and on its children.
			Builder.BroadcastMessage("AssignTask", NewTask);
		}
		else
		{
			// Held until a builder finishes and NotifyBuilderFinished picks it up.
			UnassignedTasks.Enqueue(NewTask);
		}
	}

	private void NotifyBuilderFinished(GameObject FinishedBuilder)
	{
		BusyBuilders.Remove(FinishedBuilder);
		FreeBuilders.Push(FinishedBuilder);

		// Tasks whose target is gone or whose timer has run out are dropped. Only the first valid
		// task is assigned, and it takes the builder that was just freed.
		while (UnassignedTasks.Count > 0)
		{
			BuilderTask NextTask = UnassignedTasks.Dequeue();

			if (NextTask != null && NextTask.Target != null && NextTask.task.TimeLeft > 0)
			{
				AssignTask(NextTask);
				break;
			}
		}
	}

	public bool HasAvailableBuilder()
	{
		return FreeBuilders.Count > 0;
	}

	private void EnablePlayer(bool bEnable)
	{
		SpawnBuilders();
	}

	public void ClearBuilders()
	{
		//terminates any missions being sent to the builders
		while (BusyBuilders.Count > 0)
		{
			BusyBuilders[0].BroadcastMessage("FinishTask");
		}
		BusyBuilders.Clear();
		// NumTempBuilders is not reset here.
		PurchasedBuilders = 0;
		while (FreeBuilders.Count > 0)
		{
			GameObject NextBuilder = FreeBuilders.Pop();
			NGUITools.Destroy(NextBuilder);
		}

		UnassignedTasks.Clear();
	}

	/// <summary>
	/// Returns the task of the first busy builder, in list order, that has one, or null if none
	/// does.
	/// </summary>
	public Task GetSoonestTask()
	{
		Task soonestTask = null;
		foreach (GameObject builder in BusyBuilders)
		{
			soonestTask = builder.GetComponent<Builder>().GetAssociatedTask();
			if (soonestTask != null)
			{
				break;
			}
		}
		return soonestTask;
	}

	private void OnAddBuilderClick()
	{
		StartCoroutine(TryPurchaseBuilder());
	}

	IEnumerator TryPurchaseBuilder()
	{
		// The exception is raised when StartCoroutine runs the first step, before any dialog
		// opens.
		if (PurchasedBuilders >= MaximumPurchaseableBuilders)
		{
			throw new System.Exception("Maximum builder count reached");
		}
		
		PanelConfirmDialog.DialogResponse resp = new PanelConfirmDialog.DialogResponse();
		string title;
		string body;
		string accept;
		string decline;
		PanelConfirmDialog.GetLocalizedStrings("PurchaseBuilder", out title, out body, out accept, out decline);
		// The "%d" placeholder in the body is always filled with "0".
		yield return StartCoroutine(PanelConfirmDialog.Open(title, body.Replace("%d", "0"), accept, decline, resp));
		if (resp.bAcceptClicked)
		{
			PurchasedBuilders++;
			GetComponent<PlayerManager>().AutoSave();
			SpawnBuilders();
			if (PurchasedBuilders >= MaximumPurchaseableBuilders)
			{
				AddBuilderButton.SetActive(false);
			}
			// Reports the new total of purchased builders.
			GetComponent<StatManager>().StatEvent(GameStat.EStats.Engineers, PurchasedBuilders);
		}
	}
}
