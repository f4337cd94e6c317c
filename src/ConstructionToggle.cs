/*
 * Toggles construction edit mode across the player's approach tile managers, and flips back if any
 * manager throws. An EditModeException maps localization keys to the objects that caused each
 * failure. On that exception the toggle logs the keys, places a follow indicator over each object
 * and lists the keys on the failure panel. On success it plays the animation and audio, swaps UI
 * groups with SetHidden broadcasts, adds or removes theme buttons, autosaves when leaving, and
 * rebuilds its icon. OnClick and SetEditMode both tell the Player object the resulting mode.
 */
using System;
using UnityEngine; 
using System.Collections.Generic;

public class EditModeException : Exception
{
	/// <summary>
	/// Filled only by the dictionary constructor; the toggle reads its keys for warnings and the
	/// panel, and its lists for indicator placement.
	/// </summary>
	public Dictionary<string, List<GameObject>> reasons;
	
	public EditModeException() : base() { }
	public EditModeException(string locKey) : base(Localization.instance.Get(locKey)) {}
	public EditModeException(string locKey, Exception inner) : base(Localization.instance.Get(locKey), inner) {}
	public EditModeException(Dictionary<string, List<GameObject>> inReasons)
	{
		reasons = inReasons;
	}
}

public class ConstructionToggle : MonoBehaviour
{
	private bool bIsEditMode = false;

	[AudioCueRefAttr]
	public AudioCue ToggleOn;
	[AudioCueRefAttr]
	public AudioCue ToggleOff;
	
	public List<GameObject> UIsToDisable;
	public List<GameObject> UIsToEnable;
	
	public GameObject ToggleIconNormalPrefab;
	public GameObject ToggleIconEditModePrefab;

	public GameObject ConstructionFailureIndicatorPrefab;
	/// <summary>
	/// Indicators from the last failed toggle; they are destroyed at the start of the next toggle
	/// attempt.
	/// </summary>
	private List<GameObject> FailureIndicators;
	
	/// <summary>
	/// The current toggle-button icon; ClearIcon destroys it and sets it to null.
	/// </summary>
	private GameObject goIcon;
	
	private ThemeManager themeMan;

	// Use this for initialization
	void Start ()
	{
		FailureIndicators = new List<GameObject>();
		themeMan = GameObject.Find("ThemeManager").GetComponent<ThemeManager>();
		
		// Starts outside edit mode, so true selects the edit-mode prefab (SetIcon inverts the
		// choice).
		SetIcon(true);
	}

	void OnEscape ()
	{
		if(IsEditMode())
			OnClick();
	}

	void OnClick()
	{
		// Clicks only toggle in the NORMAL game mode; other modes ignore them.
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			ToggleEditMode();
			GameObject.Find("Player").BroadcastMessage("OnPathEditMode", bIsEditMode);
		}
	}

	//lets external calls turn edit mode on and off
	void SetEditMode(bool bEdit)
	{
		ClearIcon();
		// ToggleEditMode rebuilds the icon on success. The null check below restores one when no
		// toggle was needed or the toggle bailed out early.
		if(bEdit != bIsEditMode)
		{
			ToggleEditMode();
		}
		if(goIcon == null)
			SetIcon(!bIsEditMode);

		GameObject.Find("Player").BroadcastMessage("OnPathEditMode", bIsEditMode);
	}

	//sets edit mode to start without performing checks and such.  
	void SetEditModeStart()
	{
		ClearIcon();
		SetIcon(true);
	}

	void ToggleEditMode()
	{
		// While a building is pending, nothing changes: the mode, the indicators and the panel all
		// stay as they are.
		if(CardSpawnBuilding.bBuildingPending)
			return;

		//destroy failure indicators
		foreach(GameObject indicatorObj in FailureIndicators)
		{
			if(indicatorObj != null)
			{
				indicatorObj.SetActive(false);
				Destroy(indicatorObj);
			}
		}
		FailureIndicators.Clear();

		//try to hide failure panel
		GameObject player = GameObject.Find("Player");
		player.GetComponent<UIPanelReferences>().ConstructionFailurePanel.Hide();

		PlayerManager playerMan = player.GetComponent<PlayerManager>();

		// Flipped before the tile managers run so they receive the target mode; both catch blocks
		// flip it back.
		bIsEditMode = !bIsEditMode;
		try
		{
			//check for build system failures
			foreach(ApproachTileManager tileMan in playerMan.tileManagers)
			{
				tileMan.GetComponent<ApproachTileManager>().SetTileEditMode(bIsEditMode);
			}
		}
		catch (EditModeException ex)
		{
			bIsEditMode = !bIsEditMode;
			Debug.LogException(ex);
		    foreach(string key in ex.reasons.Keys)
			{
				//log warnings
				Debug.LogWarning(Localization.instance.Get(key));
			}

			//show exception panel
			GameObject panel = GameObject.Find("PANEL_DYNAMIC");
			foreach(List<GameObject> gos in ex.reasons.Values)
			{
				foreach(GameObject go in gos)
				{
					//instantiate and place indicator
					GameObject indicator = NGUITools.AddChild(panel, ConstructionFailureIndicatorPrefab, false);
					indicator.GetComponent<UIFollowTarget>().target = go.transform;
					FailureIndicators.Add(indicator);
				}
			}

			player.GetComponent<UIPanelReferences>().ConstructionFailurePanel.Show(new List<string>(ex.reasons.Keys));

			//and return out
			return;
		}
	 	catch (Exception ex)
		{
			//unhandled exception
			bIsEditMode = !bIsEditMode;
			Debug.LogException(ex);
			return;
		}


		//play Animations
		GetComponentInChildren<Animation>().Play(bIsEditMode ? "StartEdit" : "StopEdit");
		
		// Leaving edit mode triggers an autosave.
		if(!bIsEditMode)
		{
			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		}

		if(bIsEditMode)
		{
			UberNet.PutEventExternal("UI.ConstructionMode.Open", string.Empty);
			
			//play audio
			ToggleOn.Play();
			
			//broadcast UIsToEnable messages
			foreach(GameObject go in UIsToEnable)
			{
				go.BroadcastMessage("SetHidden", false, SendMessageOptions.DontRequireReceiver);
			}
			foreach(GameObject go in UIsToDisable)
			{
				go.BroadcastMessage("SetHidden", true, SendMessageOptions.DontRequireReceiver);
			}
			
			themeMan.SetButtons(true);
		}
		else
		{
			UberNet.PutEventExternal("UI.ConstructionMode.Close", string.Empty);
			//play toggle off audio
			ToggleOff.Play();
			
			//broadcast UIsToEnable messages
			foreach(GameObject go in UIsToEnable)
			{
				go.BroadcastMessage("SetHidden", true, SendMessageOptions.DontRequireReceiver);
			}
			foreach(GameObject go in UIsToDisable)
			{
				go.BroadcastMessage("SetHidden", false, SendMessageOptions.DontRequireReceiver);
			}
			
			themeMan.SetButtons(false);
		}
		
		// Entering edit mode passes false and shows the normal prefab; leaving it shows the
		// edit-mode prefab.
		SetIcon(!bIsEditMode);
		
		GameObject tutorial = GameObject.Find("Tutorial");
		if(tutorial != null)
		{
			tutorial.BroadcastMessage("ToggleConstructionMode", bIsEditMode);
		}
	
	}

	void ClearIcon()
	{
		NGUITools.Destroy(goIcon);
		goIcon = null;
	}

	void SetIcon(bool bNormalMode)
	{
		ClearIcon();

		// Outside NORMAL mode no icon is created, so the toggle button disappears.
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			return;

		GameObject prefab = ToggleIconNormalPrefab;
		if(bNormalMode)
			prefab = ToggleIconEditModePrefab;

		goIcon = NGUITools.AddChild(GameObject.Find("PANEL_DYNAMIC"), prefab, false);
		goIcon.GetComponent<UIFollowTarget>().target = transform;
		// Button messages return to this object, which is how OnClick is reached.
		goIcon.GetComponent<UIButtonMessage>().target = gameObject;
	}


	public bool IsEditMode()
	{
		return bIsEditMode;
	}
}
