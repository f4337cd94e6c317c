/*
 * Gives a building its super unit, looked up by a serialized id in the Player's ArmyManager. After
 * a load or when the building comes online, it spawns a loitering creature for that unit and
 * starts its AI. While the unit is fatigued, it shows a time bar that drains as the fatigue task
 * progresses. A successful currency speed-up completes the fatigue task, awards experience, saves
 * the game and plays the wake-up cue. goPlayer must be set by Start or PostLoadBuilding before
 * SetSuperUnitId can resolve the unit.
 */
using UnityEngine;
using BalanceData;

public class BuildingSuperUnitManager : MonoBehaviour, ISerializable, ITaskExceptionHandler
{
	public GameObject LoiterPrefab;
	
	[HideInInspector]
	
	private int MyUnitId = -1;
	
	public GameObject ButtonPrefab;
	
	private SuperUnit MyUnit = null;
	
	private GameObject goLoiterUnit = null;
	
	private GameObject goPlayer = null;
	
	private bool bPlaceMode = false;
	
	[AudioCueRefAttr]
	public AudioCue FeedMeVO = null;
	
	[AudioCueRefAttr]
	public AudioCue ChompVO = null;
	
	[AudioCueRefAttr]
	public AudioCue LevelUpCue = null;
	
	[AudioCueRefAttr]
	public AudioCue WakeUpCue = null;

	
	
	private void CallForButtons(BuildingPieMenu bpm)
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			if(bPlaceMode)
				return;
		
			// Pie menu buttons appear only in NORMAL mode, outside placement, and when the army
			// owns at least one super unit.
			if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL  &&
				GameObject.Find("Player").GetComponent<ArmyManager>().SuperUnits.Count > 0)
	        {
	            bpm.RecievePieMenuButtons(ButtonPrefab);
	        }
		}
	}
	
	private void SetPlacementMode(bool bPlacementMode)
	{
		bPlaceMode = bPlacementMode;
	}
	
	private void DisplaySuperUnitManagerUI()
	{
		goPlayer.GetComponent<UIPanelReferences>().SuperUnitManagerUI.DisplaySuperUnitUI(MyUnit, this);
		goPlayer.GetComponent<UIPanelReferences>().SuperUnitManagerUI.SendMessage("DisplaySuperUnitUI", MyUnit, SendMessageOptions.DontRequireReceiver);
	}
	
	public string SerializedName 
	{
		get{	return "BuildingSuperUnitManager";}
	}	
	
	public bool Serialize(ISerializeContext ctx)
	{
		return ctx.SerializeValue<int>("UnitId", ref MyUnitId);
	}

	public bool SerializedDataMissingIsError 
	{
		get {return true;}
	}
	
	public bool CanSerializeOut
	{
		get {return true;}
	}
	
	private void SetSuperUnitId( int id )
	{
		MyUnitId = id;
		
		MyUnit = goPlayer.GetComponent<ArmyManager>().GetSuperUnitById(MyUnitId);
	}
	
	void OnDestroy()
	{
		if(goLoiterUnit != null)
		{
			goLoiterUnit.SetActive(false);
			GameObject.Destroy(goLoiterUnit);
		}
	}
	
	void Start()
	{
		goPlayer = GameObject.Find("Player");
		MyUnit = goPlayer.GetComponent<ArmyManager>().GetSuperUnitById(MyUnitId);
				
		// If a loiterer already exists, its AI is set up again now that MyUnit has been looked up.
		if(goLoiterUnit != null)
		{
			StartLoiterAI();
		}
	}
	
	void PostLoadBuilding(GameObject b)
	{
		goPlayer = GameObject.Find("Player");
		MyUnit = goPlayer.GetComponent<ArmyManager>().GetSuperUnitById(MyUnitId);
		
		SpawnLoiterUnit(false);
	}
	
	void SetBuildingOnline(bool bIsOnline)
	{
		if(bIsOnline && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			SpawnLoiterUnit(true);
		}
	}
	
	void SpawnLoiterUnit(bool bPlaySound)
	{
		// The game mode is tested as flags, so a loiterer is spawned only in NORMAL or VISITING
		// mode and at most once.
		if(goLoiterUnit == null && (PlayerManager.CurrentGameMode & (PlayerManager.EGameMode.NORMAL | PlayerManager.EGameMode.VISITING)) != 0)
		{
			goLoiterUnit = Instantiate(LoiterPrefab, transform.position, transform.rotation) as GameObject;
			goLoiterUnit.SendMessage("AllowSpawnSound", bPlaySound);
			StartLoiterAI();
		}
		else
		{
			Debug.Log("SpawnLoiterUnit when we have one already.");
		}
	}
	
	void StartLoiterAI()
	{
		// The loiterer gets its unit only when the lookup succeeded; it is always sent home to
		// this building's transform.
		if(MyUnit != null)
			goLoiterUnit.SendMessage("SetLoiteringSuperUnit", MyUnit);
		
		goLoiterUnit.SendMessage("StartLoiterAI", transform);
	}
	
	public SuperUnit GetSuperUnit()
	{
		return MyUnit;
	}
	
	// set this unit to return home
	public void SendUnitHome()
	{
		goLoiterUnit.SendMessage("ReturnToHome");
	}
	
	public void AllowUnitLoiter()
	{
		goLoiterUnit.GetComponent<Animator>().SetBool("Feeding", false);
		goLoiterUnit.SendMessage("StartLoiterAI", transform);
	}
	
	
	//----------------------
	// Miscellaneous stuff
	//----------------------
	
	private UILabel labelTime;
	private UISlider progressBar;
	private GameObject barObject;
	public GameObject UIBarPrefab;
	public GameObject UIBarLocation;
	public GameObject SuperToyUIPrefab;
	public float UIBarScaleMod = 1f;
	
	private void CreateBarObject()
	{
		barObject = Instantiate(UIBarPrefab) as GameObject;
		labelTime = barObject.GetComponentInChildren<UILabel>();
		progressBar = barObject.GetComponentInChildren<UISlider>();

		Transform barT = barObject.transform;
		
		barT.parent = (UIBarLocation != null) ? UIBarLocation.transform : transform;
		
		barT.localPosition = barT.parent.position;
		barT.position = barT.parent.position;
		barT.localScale = barT.localScale * UIBarScaleMod;

	}
	
	void LateUpdate()
	{		
		if(MyUnit != null)
		{
			if(MyUnit.IsFatigued)
			{
				ShowTimeBar();
			}
			else
			{
				HideTimeBar();
			}			
		}
	}
	
	void ShowTimeBar()
	{
		if(barObject == null)
		{
			CreateBarObject();
		}
		else if(!barObject.activeSelf)
		{
			barObject.SetActive(true);
		}

		if(labelTime != null)
		{
			labelTime.text = UITools.GetTimeLeftOneUnitString((int)MyUnit.GetFatigueTask().TimeLeft);
		}
		
		if(progressBar != null)
		{
			// The bar drains as fatigue passes, for example 0.25 complete shows 0.75.
			progressBar.sliderValue = 1.0f - MyUnit.GetFatigueTask().PercentComplete;
		}
	}
	
	void HideTimeBar()
	{
		if(barObject != null)
		{
			barObject.SetActive(false);
		}			
	}

	
	public void OnLevelUp()
	{
		goLoiterUnit.SendMessage("OnLevelUp");
	}
	
	void CheckRecyclePermission(UberNet.BoolWrapper allowRecycle)
	{
		// Recycling this building is always refused.
		allowRecycle.val = false;
	}
	
	public void ReportPendingTasks(System.Collections.Generic.List<Task> tasks)
	{
		if(MyUnit != null && MyUnit.GetFatigueTask() != null)
		{
			tasks.Add(MyUnit.GetFatigueTask());
		}
	}

	public void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException)
	{
		// Cancelled or failed exceptions change nothing; only a speed-up with a live fatigue task
		// wakes the unit.
		if(!bSuccessful)
			return;
		
		if(taskException is CurrencyToSpeedUpInfo && MyUnit.GetFatigueTask() != null)
		{			
			MyUnit.GetFatigueTask().CompleteTask();

			ExperienceManager.ExpEvent(ExpEventType.COMPLETE_TASK, transform.position);

			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();

			WakeUpCue.Play();
		}
	}
	
	//----------------------
	// WakeUp trigger from SuperUnitUI
	//----------------------
	private void OnWakeUp()
	{
		if(MyUnit.GetFatigueTask() != null)
		{
			UberNet.PutEventExternal("UI.WakeUp.Open");
			// Opens a currency prompt priced on the fatigue time left; this does nothing if the
			// unit is not fatigued.
			TaskExceptionUI.AddException(new CurrencyToWakeUpInfo(this, MyUnit.GetFatigueTask().TimeLeft, MyUnit.CardPrefabOrigin));
			
		}
	}
}
