/*
 * Lets the player pay RemoveCost and have a builder remove this object over a timed task.
 * RemoveRemovable checks cost and state, creates the task through SetRemoving, spends the costs
 * and assigns the builder. TaskComplete hides the object, unregisters it, autosaves and destroys
 * it three seconds later. The object stays registered with PlayerManager from Start until
 * destroyed, and its task reference is saved and restored through TaskLoaded.
 */
using UnityEngine;

public class Removable : MonoBehaviour, ISerializable, ITaskable {

	// Resource cost for removing this item.
	// Uses currency type enum from GameCurrencyComponent
	[MultiResourceAttr]
	public ModifyCurrencyParam[] RemoveCost;
	
	public float RemoveTime;
	public GameObject Prefab;
	
	private Task RemoveTask = null;
	
	private GameObject currentBuilder;
    public GameObject RemoveButtonPrefab;
	
	private bool bRemoving = false;
	
	private GameObject playerObject;
	private PlayerManager playerManager;


    [AudioCueRefAttr]
    public AudioCue StartRemoveCue;

    [AudioCueRefAttr]
    public AudioCue StopRemoveCue;

    #region ISerializable Members
    public int SerializedReferenceId { get; set; }
    public string SerializedName
    {
        get { return "Removable"; }
    }
    #endregion

	void Awake() {
		playerObject = GameObject.Find("Player");
		playerManager = playerObject.GetComponent<PlayerManager>();
	}
	
	void Start() {
		playerManager.AddRemovable(gameObject);
	}
	
	void OnDestroy() {
		playerManager.RemoveRemovable(gameObject);
	}
	
	public void TaskComplete(Task CompletedTask) {
		if (currentBuilder != null) {
			currentBuilder.BroadcastMessage("FinishTask");
		}

        // Collision and the first child renderer are turned off at once, so the object vanishes
        // while destruction waits.
        collider.enabled = false;
        (GetComponentInChildren<Renderer>() as Renderer).enabled = false;


		Invoke("FinishRemove", 3f);
		
		playerManager.RemoveRemovable(gameObject);
		
		GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

        // The stop sound is skipped while Task.taskMan.IsInThePast is true.
        if (StopRemoveCue != null && !Task.taskMan.IsInThePast)
        {
            StopRemoveCue.Play();
        }
	}
	
	void FinishRemove() {
		GameObject.Destroy(gameObject);

        // Sometimes the Destroy happens too slow, this prevents a chance a misclick on the build button
        gameObject.SetActive(false);
	}
	
	void RemoveRemovable(GameObject btn)
	{
		string temp;
		if (CanRemove(out temp))
		{
            if (StartRemoveCue != null)
            {
                StartRemoveCue.Play();
            }

            // Must come before AssignTask: SetRemoving creates RemoveTask, which the BuilderTask
            // receives.
            BroadcastMessage("SetRemoving");
			foreach (ModifyCurrencyParam rr in RemoveCost)
            {
				playerObject.BroadcastMessage("SpendCurrency", rr);
			}
			playerObject.BroadcastMessage("AssignTask", new BuilderTask(BuilderTask.ETaskType.REMOVE_OBJECT, gameObject, RemoveTask));
		}
	}
	
	/// <summary>
	/// Affordability is checked first, so reason names the first unaffordable currency. An object
	/// already being removed returns false with an empty reason.
	/// </summary>
	bool CanRemove(out string reason) {
        foreach (ModifyCurrencyParam rr in RemoveCost)
        {
            GameCurrencyComponent manager = playerManager.CurrencyComponents[(int)rr.CurrencyType];
			if (!manager.CanSpend(rr)) {
				reason = manager.CurrencyName;
				return false;
			}
		}

		reason = string.Empty;
		
		if (bRemoving) 
		{
			return false;
		}
		return true;
	}
	
	void SetRemoving() {
		bRemoving = true;

        RemoveTask = new Task(RemoveTime, this);
	}
	
	void GetButtonCost(RadialButtonCost buttonCost) {
		// Only the first cost is shown; an empty RemoveCost throws here.
		buttonCost.SetCost(RemoveCost[0]);
	}
	
	
	void BuilderAssigned(GameObject NewBuilder) {
		currentBuilder = NewBuilder;
	}
	
	void CallForButtons(BuildingPieMenu bpm) {
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !bRemoving) 
		{
			bpm.RecievePieMenuButtons(RemoveButtonPrefab);
		}

	}
	
	#region ISerializable Members
	public bool Serialize(ISerializeContext ctx) {
		bool result = true;
		
		result = Task.taskMan.SerializeTaskRef(this, ctx) && result;
		
		return result;
	}
	
	public bool SerializedDataMissingIsError {get {return true;} }
	public bool CanSerializeOut { get { return true; } }
	#endregion
	
	

	
	#region ITaskable Members
	public void TaskLoaded(Task task) {
		RemoveTask = task;
		// A loaded task puts the object back in removing state, which hides the remove button.
		bRemoving = true;
	}
	public void ReportPendingTasks(System.Collections.Generic.List<Task> tasks) {
		if (RemoveTask != null) {
			tasks.Add(RemoveTask);
		}
	}
	#endregion
}
