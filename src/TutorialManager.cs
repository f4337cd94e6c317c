/*
 * Runs a scripted, mostly linear tutorial plus one-off hint steps, and shares its state through
 * the static instance. LoadComplete begins Steps at index 0. Update polls the current step's
 * StepLinks, whose conditions are TutorialEvalFunctions methods found by name, and a met link
 * calls GotoStep, which ends the old step and begins the next. BeginStep and EndStep set up scene
 * objects, camera, highlights and pointers, then invoke a named hook whose coroutines often poll
 * stats and call TapToContinue. Leaving the Steps range ends the tutorial and starts
 * FirstTimeStepMonitor, which runs FirstTimeSeeSteps as their watched scenes appear and records
 * finished names for Serialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// ===============================================================================

public class TutorialManager : MonoBehaviour, ISerializable
{
	/// <summary>
	/// When false, Start calls DisableTutorial and returns, so no scripted step begins and only the
	/// first-time-seen monitor runs.
	/// </summary>
	public static bool bAllowTutorial = true;

	/// <summary>
	/// Inspector toggle read in Update: it resets itself, ends the tutorial and parks the index on
	/// the last step.
	/// </summary>
	public bool DebugEndTutorial;
	/// <summary>
	/// Inspector toggle read in Update: it resets itself and empties FirstTimeSeenStrings, so every
	/// first-time-seen step becomes eligible again.
	/// </summary>
	public bool DebugClearFTSList;
	/// <summary>
	/// Gates LoadComplete, so its reset and restart at step 0 run once until ResetFirstLoad sets it
	/// again.
	/// </summary>
	private bool bFirstLoad = true;

	/// <summary>
	/// True while the scripted Steps run. DisableTutorial clears it, StartFirstTimeSeen refuses to
	/// start anything while it is set, and IsOnRails exposes it to hooks and eval functions.
	/// </summary>
	private bool bOnRails = true;

	/// <summary>
	/// Assigned in Awake. Nested step classes, static helpers and eval functions reach the manager
	/// only through this field, so Awake must run before any step, coroutine or condition is used.
	/// </summary>
	internal static TutorialManager instance;
	/// <summary>
	/// Raised at the end of EndTutorial, after DisableTutorial. The Start path taken when
	/// bAllowTutorial is false does not raise it.
	/// </summary>
	public event System.Action OnEndTutorial;

	/// <summary>
	/// Set in Start and again on the first LoadComplete. Eval functions and the final-step hook
	/// read buildings and currencies through it.
	/// </summary>
	internal PlayerManager playerManager;

	/// <summary>
	/// Parent for pointer prefabs. BeginStep activates it when a step has a SceneToEnable, and
	/// EndStep deactivates it when either SceneToEnable or ObjsToEnable was used.
	/// </summary>
	public GameObject TutorialUIPanel;
	public GameObject PointerUIPrefab;
	public GameObject PushToPlayPrefab;
	public GameObject PullToSeePrefab;
	public GameObject ArrowPrefab;
	public GameObject PlacementPrefab;
	public GameObject CardPrefab;

	/// <summary>
	/// Indexed by GiveCards with fixed indices written in the step hooks (0 to 11). TSuperToyEnd
	/// reads entry 4 again to take those cards back.
	/// </summary>
	public TutorialCards[] CardSets;

	[System.Serializable]
	public class TutorialCards
	{
		public List<CardInfo> Cards;
	}

	private GameObject goPlayer;
	private StatManager smStats;
	/// <summary>
	/// Each CenterCamera call increments this and keeps its own copy. A running move stops as soon
	/// as the counter no longer matches, so a newer move takes over from an older one.
	/// </summary>
	private int iCameraMoveCounter = 0;
	/// <summary>
	/// Set through ToggleConstructionMode and read by PlayerInConstructionMode.
	/// </summary>
	private bool bConstMode = false;
	/// <summary>
	/// Set through ShowingBoosterOptions and read by PlayerSeesBoosterChoice.
	/// </summary>
	private bool bShowingBoosters = false;

	/// <summary>
	/// Names of first-time-seen steps that must not start again. Awake creates it empty, Serialize
	/// reads and writes it, and several hooks and eval functions add names so that their steps are
	/// skipped.
	/// </summary>
	private IList<string> FirstTimeSeenStrings;
	/// <summary>
	/// The first-time-seen step currently running, or null. The monitor starts a new one only while
	/// this is null, so at most one runs at a time.
	/// </summary>
	private TutorialStep CurrentFTS = null;

	/// <summary>
	/// Counter bumped by PathUpdated. CheckForUpdatedPath waits for it to change from the value it
	/// captured.
	/// </summary>
	private int PathUpdates = 0;

	public AudioCue DocChimpCue;

	// Serialization info ===========
	[HideInInspector]
	public bool FacebookCapsGiven = false;
	// ==============================

	private int CurrentStepIndex = -1;

	/// <summary>
	/// Indexed 0 to 5 by GetCuratedCardPack, one entry for each loot-ticket stat it checks.
	/// </summary>
	public List<TutorialCards> CuratedCardPacks;

	/// <summary>
	/// Scripted steps in order. CurrentStepIndex and the NextStepIndex values of StepLinks index
	/// into this array directly.
	/// </summary>
	[OrderableArrayAttr]
	public TutorialStep[] Steps;

	public GameObject FirstTimeSeeObjs;

	/// <summary>
	/// Candidate one-off steps scanned in array order by FirstTimeStepMonitor. Each is matched by
	/// StepName against FirstTimeSeenStrings and started by its SceneToWatch.
	/// </summary>
	[OrderableArrayAttr]
	public TutorialStep[] FirstTimeSeeSteps;

	/// <summary>
	/// One tutorial step configured in the inspector. It enables scenes and objects, moves the
	/// camera, highlights and points at named objects, and runs named begin and end hooks. Objects
	/// it creates go into StepTrashBag and are destroyed when it ends.
	/// </summary>
	[System.Serializable]
	public class TutorialStep
	{
		/// <summary>
		/// Optional undo action that EndStep runs once and then drops.
		/// </summary>
		public class CustomCleanupStep
		{
			public virtual void Cleanup() { }
		}

		/// <summary>
		/// Undoes FocusButtonByName by restoring the button's collider depth and calming its pulse.
		/// </summary>
		public class FocusCleanup : CustomCleanupStep
		{
			private GameObject ResetButton;
			public FocusCleanup(GameObject button)
			{
				ResetButton = button;
			}

			public override void Cleanup()
			{
				instance.RemoveButtonExclusive(ResetButton);
				StopAttentionTo(ResetButton);
			}
		}

		/// <summary>
		/// One way out of a step: a named condition polled every frame which, once true, completes
		/// the step toward NextStepIndex.
		/// </summary>
		[System.Serializable]
		public class StepLink
		{
			/// <summary>
			/// Matches the TutorialEvalFunctions methods: one string argument and a bool result.
			/// </summary>
			internal delegate bool EvalFuncType(string param);

			[System.NonSerialized]
			private TutorialStep step;
			private UIEventListener listener;

			public string StepEvalFunc;
			public string EvalParam;
			internal StepLink.EvalFuncType InternalEvalFunc;

			// in the Inspector, use numbers starting at 1
			public int NextStepIndex = 1;

			/// <summary>
			/// Binds the link to its step and resolves the condition once. Later calls reuse the
			/// cached delegate. For example, a StepEvalFunc of PlayerInAttackMode binds that static
			/// method, and EvalParam is passed to it on each poll. A blank name leaves the link
			/// without a condition, so it never fires.
			/// </summary>
			internal void InitLink(TutorialStep inStep)
			{
				step = inStep;

				if ((InternalEvalFunc == null) && (StepEvalFunc != null) && (StepEvalFunc != string.Empty))
				{
					System.Reflection.MethodInfo mi = typeof(TutorialEvalFunctions).GetMethod(StepEvalFunc, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					InternalEvalFunc = (EvalFuncType)System.Delegate.CreateDelegate(typeof(EvalFuncType), mi);
				}
			}

			// Return false once the condition is met.
			internal bool Update()
			{
				// After CompleteStep the manager may already be in another step, so returning
				// false tells TutorialStep.Update to stop looping over this step's links.
				if ((InternalEvalFunc != null) && InternalEvalFunc(EvalParam))
				{
					step.CompleteStep(NextStepIndex);
					return false;
				}

				return true;
			}
			/// <summary>
			/// Completes the step the same way a met condition does, going toward NextStepIndex.
			/// </summary>
			private void OnCompleteStepClick()
			{
				step.CompleteStep(NextStepIndex);
			}
		}

		public string StepName;
		public string OnBeginStepFunc;
		public string OnBeginStepParam;
		public string OnEndStepFunc;
		public string OnEndStepParam;
		/// <summary>
		/// Set by FocusButtonByName. EndStep runs it and clears it.
		/// </summary>
		private CustomCleanupStep cleanup;
		public GameObject SceneToEnable;
		public GameObject[] ObjsToEnable;
		public GameObject[] ObjsToDisable;
		public Collider[] CollidersToDisable;
		/// <summary>
		/// Forms the event names sent in BeginStep and EndStep, for example "Tutorial.X.Start" and
		/// "Tutorial.X.End" for a value of X.
		/// </summary>
		public string RecordEventName;

		/// <summary>
		/// When set, BeginStep tweens the main camera's field of view to TargetFOV over
		/// TargetFOVTime seconds.
		/// </summary>
		public bool TweenToFOV;
		public float TargetFOV;
		public float TargetFOVTime = 3.00f;

		/// <summary>
		/// Object name for the camera to center on. A blank value skips the move, and a name
		/// missing from both the scene and BuildingContainer is ignored.
		/// </summary>
		public string CameraMoveTarget = string.Empty;
		/// <summary>
		/// Passed to CenterCamera as xOffset. The move settles when the target sits at viewport x =
		/// -xOffset, so -0.5 centers it horizontally.
		/// </summary>
		public float CameraMoveXOffset = -0.5f;		
		public float CameraMoveSpeed = 200f;

		/// <summary>
		/// Object names pulsed by HighlightObjects at begin and calmed again at end.
		/// </summary>
		public string[] ObjStringsToHighlight;

		/// <summary>
		/// When true BeginStep shows and pulses the Arrow1, Arrow2, ... children of SceneToEnable.
		/// When false it hides them.
		/// </summary>
		public bool FlashArrowsToStart = true;

		public string[] ObjStringsToPointTo;

		/// <summary>
		/// Used for first-time-seen steps. The monitor starts the step while this is active in the
		/// hierarchy and ends it once it goes inactive.
		/// </summary>
		public GameObject SceneToWatch;
		/// <summary>
		/// When set, ending the step by its scene closing does not mark it seen, so it can start
		/// again unless a hook closes it through CloseCurrentFTS or adds its name directly.
		/// </summary>
		public bool ManualFTSSave;

		/// <summary>
		/// Objects created during the step. EmptyTrash destroys them when the step ends, and some
		/// hooks empty it early.
		/// </summary>
		private List<GameObject> StepTrashBag = new List<GameObject>();

		/// <summary>
		/// Optional gate for first-time-seen steps, resolved in Awake. The monitor starts the step
		/// only when this returns true for CanDoEvalParam.
		/// </summary>
		public string CanDoEvalFunc;
		public string CanDoEvalParam;
		internal CanDoEvalFuncType CanDoInternalEvalFunc;
		internal delegate bool CanDoEvalFuncType(string param);

		/// <summary>
		/// Same reflection lookup as StepLink.InitLink, cached after the first successful resolve.
		/// </summary>
		internal void CanDoInitLink()
		{
			if ((CanDoInternalEvalFunc == null) && (CanDoEvalFunc != null) && (CanDoEvalFunc != string.Empty))
			{
				System.Reflection.MethodInfo mi = typeof(TutorialEvalFunctions).GetMethod(CanDoEvalFunc, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				CanDoInternalEvalFunc = (CanDoEvalFuncType)System.Delegate.CreateDelegate(typeof(CanDoEvalFuncType), mi);
			}
		}

		// in the Inspector, use numbers starting at 1
		public StepLink[] StepLinks;
		/// <summary>
		/// When false, completing the step ends it in place and CurrentStepIndex stays where it is.
		/// </summary>
		public bool AutoMoveToNextStep = true;
		/// <summary>
		/// Ends whichever step CurrentStepIndex points to when not auto-advancing. When advancing,
		/// TapToContinue passes CurrentStepIndex + 1, so step 3 moves to step 4.
		/// </summary>
		internal void CompleteStep(int NextStepIndex)
		{
			if (AutoMoveToNextStep)
			{
				instance.GotoStep(NextStepIndex);
			}
			else
			{
				instance.CurrentStep.EndStep();
			}
		}

		/// <summary>
		/// Links are checked in array order and the first met condition wins.
		/// </summary>
		internal void Update()
		{
			// Checking for triggers
			foreach (StepLink thisLink in StepLinks)
			{
				if (thisLink.Update() == false)
				{
					// If the step is finished, quit checking this step
					return;
				}
			}
		}

		/// <summary>
		/// Besides toggling each object, broadcasts UIActive with the same flag to the object and
		/// its children. Receivers are optional.
		/// </summary>
		internal void SetObjsEnabled(GameObject[] objs, bool on)
		{
			foreach (var o in objs)
			{
				o.SetActive(on);

				// Activate keybindings
				o.BroadcastMessage("UIActive", on, SendMessageOptions.DontRequireReceiver);

			}
		}

		internal void SetCollidersEnabled(Collider[] cls, bool on)
		{
			foreach (var c in cls)
			{
				c.enabled = on;
			}
		}

		/// <summary>
		/// Looks each name up scene-wide, then as a path under BuildingContainer. Names found in
		/// neither place are skipped without error.
		/// </summary>
		internal void HighlightObjects(string[] strs, bool on)
		{
			foreach (var o in strs)
			{
				// look for the named object.
				GameObject foundObj = GameObject.Find(o);

				// haven't found it yet?  Let's try inside the BuildingContainer
				if (foundObj == null)
				{
					// look for the named object in the BuildingContainer
					GameObject bCont = GameObject.Find("BuildingContainer");
					if (bCont != null)
					{
						Transform bldgTran = bCont.transform.Find(o);
						if (bldgTran != null)
						{
							foundObj = bldgTran.gameObject;
						}
					}
				}

				// have we found it this time?  
				if (foundObj != null)
				{
					if (on)
					{
						DrawAttentionTo(foundObj);
					}
					else
					{
						StopAttention(foundObj);
					}
				}
			}
		}

		/// <summary>
		/// Order matters: links are bound first, the scene and objects are set up, and the named
		/// begin hook runs last, so the hook sees the finished setup and can change it, for example
		/// by disabling objects again later.
		/// </summary>
		internal void BeginStep()
		{
			foreach (StepLink thisLink in StepLinks)
			{
				thisLink.InitLink(this);
			}

			if (SceneToEnable != null)
			{
				instance.TutorialUIPanel.SetActive(true);
				SceneToEnable.SetActive(true);
			}

			// An empty array skips both the enabling here and the panel shutdown in EndStep.
			if (ObjsToEnable.Length > 0)
			{
				SetObjsEnabled(ObjsToEnable, true);
			}

            if (FlashArrowsToStart)
            {
                FlashArrows(true);
            }
            else
            {
                ToggleArrows(false);
            }

			// Runs on every begin, so each step must supply (possibly empty) ObjsToDisable and
			// CollidersToDisable arrays.
			SetObjsEnabled(ObjsToDisable, false);
			SetCollidersEnabled(CollidersToDisable, false);

			if (TweenToFOV)
			{
				TweenCamFOV(TargetFOV, TargetFOVTime);
			}

			CameraMoveTo(CameraMoveTarget, CameraMoveSpeed, CameraMoveXOffset);

			HighlightObjects(ObjStringsToHighlight, true);

			PointToFeatures(ObjStringsToPointTo);

			// The step's start is sent out with an empty payload.
			UberNet.PutEventExternal("Tutorial." + RecordEventName + ".Start", string.Empty);

			// The hook is a private instance method of TutorialStep taking one string.
			// OnBeginStepParam is its argument and the method runs on this step.
			if (OnBeginStepFunc != string.Empty)
			{
				var mi = typeof(TutorialStep).GetMethod(OnBeginStepFunc, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				object[] parms = { OnBeginStepParam };
				mi.Invoke(this, parms);
			}
		}

		/// <summary>
		/// Reverses BeginStep. The cleanup runs first and the end hook runs before the scene is
		/// hidden, so hooks can still find scene objects by name.
		/// </summary>
		internal void EndStep()
		{
			if (cleanup != null)
			{
				cleanup.Cleanup();
				cleanup = null;
			}

			if (OnEndStepFunc != string.Empty)
			{
				var mi = typeof(TutorialStep).GetMethod(OnEndStepFunc, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				
				object[] parms = { OnEndStepParam };
				mi.Invoke(this, parms);
			}

			FlashArrows(false);

			// Both this block and the ObjsToEnable block hide TutorialUIPanel, so the panel goes
			// off if either was used.
			if (SceneToEnable != null)
			{
				instance.TutorialUIPanel.SetActive(false);
				SceneToEnable.SetActive(false);
			}

			if (ObjsToEnable.Length > 0)
			{
				instance.TutorialUIPanel.SetActive(false);
				SetObjsEnabled(ObjsToEnable, false);
			}

			// Restores what BeginStep disabled, including anything a delayed hook disabled again.
			SetObjsEnabled(ObjsToDisable, true);
			SetCollidersEnabled(CollidersToDisable, true);

			HighlightObjects(ObjStringsToHighlight, false);

			// Pointers, arrows and cards spawned by the step are destroyed after the highlights
			// are calmed.
			EmptyTrash();

			UberNet.PutEventExternal("Tutorial." + RecordEventName + ".End", string.Empty);
		}

		/// <summary>
		/// Destroys through NGUITools and then clears the list, so a second call does nothing.
		/// </summary>
		private void EmptyTrash()
		{
			foreach (var thisObject in StepTrashBag)
			{
				NGUITools.Destroy(thisObject);
			}
			StepTrashBag.Clear();
		}

		/// <summary>
		/// Usable as a begin hook with a button name as its parameter. It deepens the button's
		/// collider, enables the manager's collider and pulses the button, then registers
		/// FocusCleanup so EndStep undoes this.
		/// </summary>
		private void FocusButtonByName(string buttonName)
		{
			GameObject btn = GameObject.Find(buttonName);
			instance.MakeButtonExclusive(btn);
			DrawAttentionTo(btn);

			cleanup = new FocusCleanup(btn);
		}

		// ==========================================================================
		
		private void TestBeginStep(string prm)
		{
			MonoBehaviour.print("TestBeginStep " + prm);
		}
		private void TestEndStep(string prm)
		{
			MonoBehaviour.print("TestEndStep " + prm);
		}

		/// <summary>
		/// Walks children named Arrow1, Arrow2, and so on, stopping at the first missing number.
		/// With Arrow1 and Arrow2 present and no Arrow3, two arrows are toggled.
		/// </summary>
		private void ToggleArrows(bool on)
		{
            Transform arrows1 = SceneToEnable.transform.Find("Arrow1");
			if (arrows1 == null)
			{
				return;
			}

            GameObject arrow = arrows1.gameObject;
            int i = 2;

            while (arrow != null)
            {
                arrow.SetActive(on);
                Transform arrowsN = SceneToEnable.transform.Find("Arrow" + i.ToString());

                if (arrowsN == null)
                {
                    return;
                }
                arrow = arrowsN.gameObject;

                i++;
            }  
		}

		/// <summary>
		/// Shows or hides the arrows, then pulses them or returns them to normal scale, walking the
		/// same numbered sequence.
		/// </summary>
		private void FlashArrows(bool on)
		{
            ToggleArrows(on);

			Transform arrows1 = SceneToEnable.transform.Find("Arrow1");
			if (arrows1 == null)
			{
				return;
			}

			GameObject arrow = arrows1.gameObject;
			int i = 2;

			while (arrow != null)
			{
				if (on)
				{
					DrawAttentionTo(arrow);
				}
				else
				{
					StopAttention(arrow);
				}
				Transform arrowsN = SceneToEnable.transform.Find("Arrow" + i.ToString());

				if (arrowsN == null)
				{
					return;
				}
				arrow = arrowsN.gameObject;

				i++;
			}
		}
		
		/// <summary>
		/// Uses an NGUI TweenFOV on the main camera with ease-in-out timing.
		/// </summary>
		private void TweenCamFOV(float targFOV, float fovTime)
		{
			TweenFOV s = TweenFOV.Begin(Camera.main.gameObject, fovTime, targFOV);
			s.method = UITweener.Method.EaseInOut;
		}

		// ==========================================================================
		private void TWelcomeStart(string prm)
		{
			// Switches to tutorial music, then requests remote notification registration.
			GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.TUTORIAL);		

			// queue notification
			NotificationManager.instance.RegisterForRemoteNotifications();
		}
		private void TWelcomeEnd(string prm)
		{

		}
		
		// ==========================================================================
		
		private void LoadTutBase(string prm)
		{
			GameObject.Find("Player").GetComponent<NPCBaseManager>().AttackTutorialBase();
		}

		/// <summary>
		/// Loads the tutorial base, then repeats the ObjsToDisable shutdown 1.5 seconds later,
		/// after BeginStep has already done it once.
		/// </summary>
		private void TViewBaseStart(string prm)
		{
			LoadTutBase(prm);
			instance.StartCoroutine( TurnOffDisablesLater(1.5f) );
		}
		private void TViewBaseEnd(string prm)
		{
		}

		/// <summary>
		/// Runs on the manager because TutorialStep is not a MonoBehaviour and cannot start
		/// coroutines itself.
		/// </summary>
		private IEnumerator TurnOffDisablesLater(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			SetObjsEnabled(ObjsToDisable, false);
		}

		// ==========================================================================

		private void TViewHomeAreaStart(string prm)
		{
		}
		private void TViewHomeAreaEnd(string prm)
		{
		}

		// ==========================================================================

		private void PointToFeatures(string[] prms)
		{
			foreach (var o in prms)
			{
				PointToFeature(o);
			}
		}
		
		/// <summary>
		/// Spawns a pointer under TutorialUIPanel that follows the named object, pulses it and
		/// activates its first child. The pointer goes into StepTrashBag. Missing names are
		/// skipped.
		/// </summary>
		private void PointToFeature(string prm)
		{
			Transform targ = null;
			// look for the named object.
			if(GameObject.Find(prm))
				targ = GameObject.Find(prm).transform;

			if (targ == null)
			{
				return;
			}

			GameObject ptr = NGUITools.AddChild(instance.TutorialUIPanel, instance.PointerUIPrefab, false);

			StepTrashBag.Add(ptr);

			ptr.GetComponent<UIFollowTarget>().target = targ;
			DrawAttentionTo(ptr);

			ptr.transform.GetChild(0).gameObject.SetActive(true);
		}

		// ==========================================================================

		private void CameraMoveTo(string prm, float speed, float xOffset)
		{
			// A blank name means the step has no camera target.
			if (prm == string.Empty)
			{
				return;
			}

			GameObject targ = GameObject.Find(prm);

			if (targ == null)
			{
				// Falls back to a path under BuildingContainer, matching HighlightObjects.
				Transform bldgTran = GameObject.Find("BuildingContainer").transform.Find(prm);
				
				if (bldgTran == null)
				{
					return;
				}
				targ = bldgTran.gameObject;
			}

			// Passes Vector3.zero as the starting viewport location. CenterCamera's first frame
			// therefore moves by the offsets alone before it measures the real position.
			instance.StartCoroutine(
				CenterCamera(targ.transform.position, Vector3.zero, speed, xOffset)
				);
		}

		// ==========================================================================

		private void GiveCards(int arrayIdx)
		{
			// arrayIdx picks the CardSets entry whose cards go to the player's inventory.
			CardInventory myCards = GameObject.Find("Player").GetComponent<CardInventory>();
			myCards.GiveCards(instance.CardSets[arrayIdx].Cards);
		}

		// ==========================================================================

		private void TViewSpawnStart(string prm)
		{
			// Pulses the tile that owns the GroundSpawnerB spawn point. TViewSpawnEnd calms the
			// same tile.
			GameObject spawnTile = GameObject.Find("GroundSpawnerB").GetComponent<AttackerSpawnPoint>().OwningTile;
			DrawAttentionTo(spawnTile);
		}

		private void TViewSpawnEnd(string prm)
		{
			GameObject spawnTile = GameObject.Find("GroundSpawnerB").GetComponent<AttackerSpawnPoint>().OwningTile;
			StopAttention(spawnTile);
		}

		// ==========================================================================

		private void TShowTowerStart(string prm)
		{
			
		}

		private void TShowTowerEnd(string prm)
		{
		}

		// ==========================================================================
		private void TGiveFirstCardsStart(string prm)
		{
			// Gives card set 0, watches for the first unit and its outcome, and points at the unit
			// card.
			GiveCards(0);

			instance.StartCoroutine(SpawnedAToyCheck());
			instance.StartCoroutine(PointToCardImpl());
		}

		/// <summary>
		/// Waits 0.24 seconds before looking the card up.
		/// </summary>
		private IEnumerator PointToCardImpl()
		{
			yield return new WaitForSeconds(0.24f);
			CreatePushToPlay("CardUnitBot1");
		}
		/// <summary>
		/// Adds the push hint under the card's CardHandUI(Clone) child and plays its finger tween
		/// forward. Returns quietly when the card is not found. The hint is destroyed with the
		/// step's trash.
		/// </summary>
		private void CreatePushToPlay(string cardName)
		{
			GameObject card = GameObject.Find(cardName);

			if (card == null)
			{
				return;
			}

			GameObject handUI = card.transform.Find("CardHandUI(Clone)").gameObject;

			if (handUI == null)
			{
				return;
			}

			GameObject pushToPlay = NGUITools.AddChild(handUI, instance.PushToPlayPrefab, false);
			GameObject finger = pushToPlay.transform.Find("PushFinger").gameObject;

			finger.GetComponent<TweenPosition>().Play(true);
			
			StepTrashBag.Add(pushToPlay);
		}

		private void TGiveFirstCardsEnd(string prm)
		{
		}

		/// <summary>
		/// First polls every 0.5 seconds until UnitsBuilt exceeds its starting value (3 becomes 4,
		/// for example). After a one-second pause it polls every 0.25 seconds until
		/// TechDamage(Clone) is gone or its health is 10 or less, then advances.
		/// </summary>
		private IEnumerator SpawnedAToyCheck()
		{
			double StartToys = instance.smStats.GetStatValue(GameStat.EStats.UnitsBuilt);
			do
			{
				yield return new WaitForSeconds(0.5f);
			}
			while (
				StartToys >= instance.smStats.GetStatValue(GameStat.EStats.UnitsBuilt));

			yield return new WaitForSeconds(1f);
			GameObject go = GameObject.Find("TechDamage(Clone)");
			do
			{
				yield return new WaitForSeconds(0.25f);
				go = GameObject.Find("TechDamage(Clone)");

			} while ((go != null) && (go.GetComponent<UnitAttackable>().CurrentHealth > 10));

			instance.TapToContinue();
		}

		// ==========================================================================

		private void TAttackingStart(string prm)
		{
			// Gives card set 1 and refreshes the two card displays under Combo1, then starts the
			// attack watcher and two timed hints together.
			GiveCards(1);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			// Covers CardHandUI1 and CardHandUI2 only.
			for (int i = 1; i <= 2; i++)
			{
				GameObject cardHandUI = comboObj.transform.Find("CardHandUI" + i).gameObject;
				CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
				cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
			}

			instance.StartCoroutine(CompletedAnAttack());
			instance.StartCoroutine(ShowZoomPan());
			instance.StartCoroutine(PullForInfoImpl());
		}

		private void TChallenge01Start(string prm)
		{
			// The challenge hint closes itself after 15 seconds. The two limit hints below use 5
			// and 7.
			instance.StartCoroutine(CloseFTSAfterSeconds(15));
		}

		private void TLimit01Start(string prm)
		{
			instance.StartCoroutine(CloseFTSAfterSeconds(5));
		}

		private void TLimit02Start(string prm)
		{
			instance.StartCoroutine(CloseFTSAfterSeconds(7));
		}

		/// <summary>
		/// CloseCurrentFTS marks the running first-time-seen step seen and ends it.
		/// </summary>
		private IEnumerator CloseFTSAfterSeconds(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			instance.CloseCurrentFTS();

		}

		/// <summary>
		/// This hint is not put in StepTrashBag. It removes itself five seconds after appearing.
		/// </summary>
		private IEnumerator PullForInfoImpl()
		{
			yield return new WaitForSeconds(0.24f);
			GameObject card = GameObject.Find("CardUnitPlushTank3");
			GameObject handUI = card.transform.Find("CardHandUI(Clone)").gameObject;
			GameObject pullToSee = NGUITools.AddChild(handUI, instance.PullToSeePrefab, false);
			GameObject finger = pullToSee.transform.Find("PullFinger").gameObject;

			finger.GetComponent<TweenPosition>().Play(true);

			yield return new WaitForSeconds(5);
			NGUITools.Destroy(pullToSee);
		}

		/// <summary>
		/// Timeline from the start: 5 seconds of waiting, the drag hint for 5 seconds, then the
		/// pinch hint for 10 seconds.
		/// </summary>
		private IEnumerator ShowZoomPan()
		{
			yield return new WaitForSeconds(5);
			
			GameObject pnl = GameObject.Find("3DTutUI");
			GameObject drag = pnl.transform.Find("DragToPan").gameObject;
			drag.SetActive(true);
			// Waits one frame after activation before playing the finger tween.
			yield return 0;
			GameObject fgr = drag.transform.Find("DragFinger").gameObject;
			fgr.GetComponent<TweenPosition>().Play(true);

			yield return new WaitForSeconds(5);
			drag.SetActive(false);

			GameObject pinch = pnl.transform.Find("PinchToZoom").gameObject;
			pinch.SetActive(true);
			yield return 0;

			GameObject pl = pinch.transform.Find("PinchLeft").gameObject;
			pl.GetComponent<TweenPosition>().Play(true);
			GameObject pr = pinch.transform.Find("PinchRight").gameObject;
			pr.GetComponent<TweenPosition>().Play(true);

			yield return new WaitForSeconds(10);
			pinch.SetActive(false);
		}

		/// <summary>
		/// Advances once CompletedAttacks rises above the value read at start, polling every 0.5
		/// seconds.
		/// </summary>
		private IEnumerator CompletedAnAttack()
		{
			double StartAttacks = instance.smStats.GetStatValue(GameStat.EStats.CompletedAttacks);
			do
			{
				yield return new WaitForSeconds(0.5f);
			}
			while (StartAttacks >= instance.smStats.GetStatValue(GameStat.EStats.CompletedAttacks));
			instance.TapToContinue();
		}

		// ==========================================================================
		private void TVictoryScreen(string prm)
		{
			// Hides the attack panel and pulses the step's arrows after four seconds.
			GameObject.Find("PanelAttacking").BroadcastMessage("HidePanel");
			instance.StartCoroutine(TDelayedFlashArrows(4f));
		}

		/// <summary>
		/// Delayed form of FlashArrows(true), used by several hooks with different waits.
		/// </summary>
		private IEnumerator TDelayedFlashArrows(float wait)
		{
			yield return new WaitForSeconds(wait);
			FlashArrows(true);
		}

		// ==========================================================================

		private void TCombatSummary(string prm)
		{
			// Arrows pulse after 10 seconds, and the pull hint appears after 3.
			instance.StartCoroutine(TDelayedFlashArrows(10f));
			instance.StartCoroutine(PullForCombatSummary());
		}

		/// <summary>
		/// Polls each frame until CardsFound exists, adds a pull hint to its Card1 child and
		/// removes the hint after seven seconds. The hint is also in StepTrashBag in case the step
		/// ends sooner.
		/// </summary>
		private IEnumerator PullForCombatSummary()
		{
			yield return new WaitForSeconds(3);
			GameObject cf = GameObject.Find("CardsFound");
			while (cf == null)
			{
				yield return 0;
				cf = GameObject.Find("CardsFound");
			}
			GameObject card = cf.transform.Find("Card1").gameObject;
			while (card == null)
			{
				yield return 0;
				card = cf.transform.Find("Card1").gameObject;
			}
			GameObject pullToSee = NGUITools.AddChild(card, instance.PullToSeePrefab, false);
			GameObject finger = pullToSee.transform.Find("PullFinger").gameObject;

			finger.GetComponent<TweenPosition>().Play(true);

			StepTrashBag.Add(pullToSee);

			yield return new WaitForSeconds(7);
			NGUITools.Destroy(pullToSee);
		}

		// ==========================================================================

		private void TBuildTowerStart(string prm)
		{
			// Three coroutines run side by side: the setup sequence, the placement watcher and a
			// quarter-second re-disable of ObjsToDisable.
			instance.StartCoroutine(TBuildTowerStartImpl(prm));
			instance.StartCoroutine(CheckForBuildingPlaced(prm));
			instance.StartCoroutine(TurnOffDisablesLater(0.25f));
		}

		/// <summary>
		/// Waits a frame, turns off the colliders of four existing buildings, gives card set 2 and
		/// disables objects again. Half a second later it switches the hand to defense cards, then
		/// hints at the gun card, puts that card in tutorial mode, and points and places an effect
		/// at TutorialTurretPlacementFocus.
		/// </summary>
		private IEnumerator TBuildTowerStartImpl(string prm)
		{
			yield return 0;

			SetCollider("Wood1(Clone)", false);
			SetCollider("EconReadyTickets(Clone)", false);
			SetCollider("WoodStorage1(Clone)", false);
			SetCollider("CommandCenter(Clone)", false);

			GiveCards(2);
			SetObjsEnabled(ObjsToDisable, false);

			yield return new WaitForSeconds(0.50f);

			SetCardCategory(CardInfo.eCardCategory.C_DEFENSE);
			yield return 0;

			CreatePushToPlay("CardStructGun1");
			GameObject tinyCardGrid = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelCardHandUI.GetComponent<CardUIReference>().CardGrid;

			Transform gunCardT = tinyCardGrid.transform.Find("CardStructGun1");
			GameObject gunCard = gunCardT.gameObject;

			gunCard.GetComponent<CardSpawnBuilding>().SetTutorialMode(true);

			PointToFeature("TutorialTurretPlacementFocus");
			
			GameObject tutFocus = GameObject.Find("TutorialTurretPlacementFocus");
			if (tutFocus != null)
			{
				GameObject fx = NGUITools.AddChild(tutFocus, instance.PlacementPrefab, false);
				StepTrashBag.Add(fx);
			}
		}

		/// <summary>
		/// prm names the building object to wait for. Every 0.1 seconds a level-0 building found
		/// with that name is sent OnAccept. The loop ends once its Construction reports
		/// construction under way, then the tutorial advances.
		/// </summary>
		private IEnumerator CheckForBuildingPlaced(string prm)
		{
			GameObject thisBuilding;
			do
			{
				yield return new WaitForSeconds(0.1f);

				thisBuilding = GameObject.Find(prm);

				if ((thisBuilding != null) && (thisBuilding.GetComponent<BuildingUpgrade>().CurrentLevel == 0))
				{
					thisBuilding.BroadcastMessage("OnAccept");
				}
			}
			while ((thisBuilding == null) ||
				   (!thisBuilding.GetComponent<Construction>().IsConstructing()));

			instance.TapToContinue();
		}

		// ==========================================================================

		private void TBuildFastStart(string prm)
		{
			// Gives card set 3, then watches for a finished tower while hinting at the accelerate
			// card.
			GiveCards(3);

			instance.StartCoroutine(CheckForFinishedTower());
			instance.StartCoroutine(BuildFastImpl());
		}

		private IEnumerator BuildFastImpl()
		{
			yield return 0;

			// Runs a frame after the hook so the hand exists before its category is changed.
			SetCardCategory(CardInfo.eCardCategory.C_STRUCTURE);
			
			yield return new WaitForSeconds(0.50f);

			CreatePushToPlay("CardUpgradeAccel1");
		}

		/// <summary>
		/// Advances once TowersBuilt is above zero, polling every 0.5 seconds.
		/// </summary>
		private IEnumerator CheckForFinishedTower()
		{
			do
			{
				yield return new WaitForSeconds(0.5f);
			}
			while (instance.smStats.GetStatValue(GameStat.EStats.TowersBuilt) <= 0);

			instance.TapToContinue();
		}

		// TDesignMode =================================================================
		private void TDesignModeStart(string prm)
		{
			// Turns off the placed gun tower's collider. TDesignModeEnd leaves it off as well.
			SetCollider("TowerGun1(Clone)", false);
		}

		private void TDesignModeEnd(string prm)
		{
			GameObject twrGun = GameObject.Find("TowerGun1(Clone)");
			twrGun.collider.enabled = false;
		}

		// ==========================================================================

		private void TTapFirstTile(string prm)
		{
			// Both tile-tap steps wait for the next path update.
			instance.StartCoroutine(CheckForUpdatedPath());
		}

		private void TTapSecondTile(string prm)
		{
			instance.StartCoroutine(CheckForUpdatedPath());
		}

		/// <summary>
		/// Captures the counter and waits for PathUpdated to change it. A capture of 5 continues
		/// once the counter reads 6.
		/// </summary>
		private IEnumerator CheckForUpdatedPath()
		{
			int iPU = instance.PathUpdates;
			do
			{
				yield return new WaitForSeconds(0.1f);
			}
			while (iPU == instance.PathUpdates);
			instance.TapToContinue();
		}

		// ==========================================================================

		private void TSuperToyStart(string prm)
		{
			// Gives card set 4, keeps the ticket collector untappable, switches the hand a frame
			// later and starts the hint and placement watchers.
			GiveCards(4);

			SetCollider("EconReadyTickets(Clone)", false);

			instance.StartCoroutine(SetCardCategoryDelayed(CardInfo.eCardCategory.C_STRUCTURE));
			instance.StartCoroutine(CheckForSuperBuildingPlaced());
			instance.StartCoroutine(PullForSuperToyInfoImpl());
		}

		/// <summary>
		/// Random.Range with integer bounds returns 0, 1 or 2. The pull hint and the later push
		/// hint pick independently and may land on different cards.
		/// </summary>
		private IEnumerator PullForSuperToyInfoImpl()
		{
			yield return new WaitForSeconds(0.24f);
			string[] cardNames = { "CardGrantSuperToyBeast1",
								  "CardGrantSuperToyPlush1",
								  "CardGrantSuperToyTech1" };

			GameObject card = GameObject.Find(cardNames[Random.Range(0, 3)]);
			GameObject handUI = card.transform.Find("CardHandUI(Clone)").gameObject;
			GameObject pullToSee = NGUITools.AddChild(handUI, instance.PullToSeePrefab, false);
			GameObject finger = pullToSee.transform.Find("PullFinger").gameObject;

			finger.GetComponent<TweenPosition>().Play(true);
			// Only the finger is tracked in StepTrashBag. The whole hint is destroyed after seven
			// seconds.
			StepTrashBag.Add(finger);

			yield return new WaitForSeconds(7);
			NGUITools.Destroy(pullToSee);

			CreatePushToPlay(cardNames[Random.Range(0, 3)]);
		}
	
		/// <summary>
		/// Waits for the accept button to appear, clears earlier hints, disables the cancel button
		/// and points an arrow 92 units below the accept button. Then it waits for
		/// SuperToyStructuresBuilt to rise above zero.
		/// </summary>
		private IEnumerator CheckForSuperBuildingPlaced()
		{
			GameObject btn = GameObject.Find("ButtonAccept(Clone)");

			do
			{
				yield return new WaitForSeconds(0.1f);
				btn = GameObject.Find("ButtonAccept(Clone)");
			}
			while (btn == null);

			EmptyTrash();

			GameObject infoButton = GameObject.Find("ButtonCancel(Clone)");
			infoButton.collider.enabled = false;

			GameObject arrow = NGUITools.AddChild(btn, instance.ArrowPrefab, false);
			StepTrashBag.Add(arrow);
			Vector3 v = new Vector3(0, -92, 0);
			arrow.transform.localPosition = v;
			DrawAttentionTo(arrow.gameObject);

			do
			{
				yield return new WaitForSeconds(0.25f);
			}
			while (instance.smStats.GetStatValue(GameStat.EStats.SuperToyStructuresBuilt) <= 0);

			instance.TapToContinue();
		}

		/// <summary>
		/// Takes back one of each card in set 4 that the player still holds, checking each card
		/// singly with HasCards.
		/// </summary>
		private void TSuperToyEnd(string prm)
		{
			CardInventory inv = GameObject.Find("Player").GetComponent<CardInventory>();

			foreach (var cInfo in instance.CardSets[4].Cards)
			{
				// HasCards takes a name-to-count map, here one card with count 1.
				Dictionary<string, int> prms = new Dictionary<string, int>();
				prms.Add(cInfo.name, 1);

				if (inv.HasCards(prms))
				{
					inv.ConsumeCard(cInfo, 1);
				}
			}
		}
		
		// ==========================================================================

		private void TUpgradePiggyBankStart(string prm)
		{
			// Gives card set 5 and leaves WoodStorage1 as the only tappable building of those
			// listed. Its pie menu selection is overridden, and TUpgradePiggyBankEnd clears the
			// override.
			GiveCards(5);

			instance.StartCoroutine(SetCardCategoryDelayed(CardInfo.eCardCategory.C_STRUCTURE));
			

			SetCollider("SuperToyBeast1(Clone)", false);
			SetCollider("SuperToyPlush1(Clone)", false);
			SetCollider("SuperToyTech1(Clone)", false);

			SetCollider("Wood1(Clone)", false);
			SetCollider("EconReadyTickets(Clone)", false);

			SetCollider("WoodStorage1(Clone)", true);

			instance.StartCoroutine(FingerImpl());
			instance.StartCoroutine(CheckForBuildingUpgrading("WoodStorage1(Clone)"));

			GameObject pBank = GameObject.Find("WoodStorage1(Clone)");
			pBank.GetComponent<BuildingPieMenu>().SelectionOverride(TutorialManager.instance);
		}

		private void TUpgradePiggyBankEnd(string prm)
		{
			GameObject pBank = GameObject.Find("WoodStorage1(Clone)");
			pBank.GetComponent<BuildingPieMenu>().ClearSelectionOverride();
		}

		private IEnumerator FingerImpl()
		{
			yield return new WaitForSeconds(0.50f);
			CreatePushToPlay("CardUpgradeStructure1");
		}

		/// <summary>
		/// Polls every 0.1 seconds until the named building exists and reports an upgrade in
		/// progress.
		/// </summary>
		private IEnumerator CheckForBuildingUpgrading(string prm)
		{
			GameObject building;
			do
			{
				yield return new WaitForSeconds(0.1f);
				building = GameObject.Find(prm);
			}
			while ((building == null) ||
				(!building.GetComponent<BuildingUpgrade>().IsUpgrading()));

			instance.TapToContinue();
		}

		// ==========================================================================

		private void TSpeedUpUpgradeStart(string prm)
		{
			SetCollider("WoodStorage1(Clone)", false);
			instance.StartCoroutine(TSpeedUpUpgradeImpl("WoodStorage1(Clone)"));
		}

		/// <summary>
		/// Sends a simulated click to the storage building, then a frame later disables its info
		/// button and arrows the finish button. It continues once PanelTaskException appears or the
		/// upgrade stops.
		/// </summary>
		private IEnumerator TSpeedUpUpgradeImpl(string prm)
		{
			yield return 0;

			GameObject pBank = GameObject.Find("WoodStorage1(Clone)");
			pBank.BroadcastMessage("OnClick"); // mimic a player click

			yield return 0;
			GameObject infoButton = GameObject.Find("ButtonInfo(Clone)");
			if (infoButton != null)
			{
				infoButton.collider.enabled = false;
			}

			GameObject btn = GameObject.Find("ButtonFinish(Clone)");

			GameObject arrow = NGUITools.AddChild(btn, instance.ArrowPrefab, false);
			StepTrashBag.Add(arrow);
			Vector3 v = new Vector3(0, -92, 0);
			arrow.transform.localPosition = v;
			DrawAttentionTo(arrow.gameObject);

			bool bEarlyOut = false;
			GameObject taskExcp;
			do
			{
				yield return new WaitForSeconds(0.1f);
				taskExcp = GameObject.Find("PanelTaskException");

				if (pBank.GetComponent<BuildingUpgrade>().IsUpgrading() == false)
				{
					bEarlyOut = true;
					break;
				}

			} while (taskExcp == null);

			// Both exits of the loop above satisfy this test.
			if ((taskExcp != null) || (bEarlyOut))
			{
				instance.TapToContinue();
			}
		}

		// ==========================================================================

		private void TSpendCapsToSpeedStart(string prm)
		{
			instance.StartCoroutine(TSpendCapsToSpeedStartImpl("WoodStorage1(Clone)"));
		}

		/// <summary>
		/// Arrows FinishButton and waits until the named building exists and is no longer
		/// upgrading, then deselects it, cancels any exception panel and advances.
		/// </summary>
		private IEnumerator TSpendCapsToSpeedStartImpl(string prm)
		{
			GameObject btn = GameObject.Find("FinishButton");
			GameObject arrow = NGUITools.AddChild(btn, instance.ArrowPrefab, false);
			Vector3 v = new Vector3(0, -128, 0);
			arrow.transform.localPosition = v;
			StepTrashBag.Add(arrow);

			DrawAttentionTo(arrow.gameObject);

			GameObject pBank;
			do
			{
				yield return new WaitForSeconds(0.1f);
				pBank = GameObject.Find(prm);
			}
			while ((pBank == null) ||
				(pBank.GetComponent<BuildingUpgrade>().IsUpgrading()));

			pBank.BroadcastMessage("OnSelect", false);
			GameObject pte = GameObject.Find("PanelTaskException");
			if (pte != null)
			{
				pte.BroadcastMessage("Cancel");
			}

			instance.TapToContinue();
		}

		// ==========================================================================
		private IEnumerator SetCardCategoryDelayed(CardInfo.eCardCategory cat)
		{
			yield return 0;
			SetCardCategory(cat);
		}

		private void SetCardCategory(CardInfo.eCardCategory cat)
		{
			// The hand component on Player filters the displayed cards to the category.
			GameObject player = GameObject.Find("Player");
			player.GetComponent<DraggableCardHandUI>().TutorialSetCategory(cat);
		}

		// ==========================================================================

		private bool SetCollider(string prm, bool on)
		{
			GameObject obj = GameObject.Find(prm);

			if (obj != null)
			{
				obj.collider.enabled = on;
				return true;
			}

			return false;
		}

		// ==========================================================================
		private void TCollectTicketsStart(string prm)
		{
			// Locks the super toy buildings and unlocks the ticket and wood buildings so the
			// player can collect.
			SetCollider("SuperToyBeast1(Clone)", false);
			SetCollider("SuperToyPlush1(Clone)", false);
			SetCollider("SuperToyTech1(Clone)", false);
			SetCollider("EconReadyTickets(Clone)", true);
			SetCollider("Wood1(Clone)", true);
			SetCollider("EconReadyTickets(Clone)", true);

			instance.StartCoroutine(GotTicketsCheck());
		}

		/// <summary>
		/// Advances a second after WOOD rises above its starting amount or reaches its maximum.
		/// Starting at 40 of 100 it continues at 41. A currency already full ends the wait after
		/// the first poll.
		/// </summary>
		private IEnumerator GotTicketsCheck()
		{
			GameCurrencyComponent cc = GameObject.Find("Player").GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD);

			double tickets = cc.Amount;

			do
			{
				yield return new WaitForSeconds(0.1f);
			}
			while ((tickets >= cc.Amount) && (cc.Maximum != cc.Amount));
			yield return new WaitForSeconds(1f); // pause to read
			instance.TapToContinue();
		}

		// ==========================================================================

		private void TOpenAchievements(string prm)
		{
			// Places an arrow 112 units below the quests button and pulses it.
			GameObject btn = GameObject.Find("ButtonQuests");
			GameObject arrow = NGUITools.AddChild(btn, instance.ArrowPrefab, false);
			Vector3 v = new Vector3(0, -112, 0);
			arrow.transform.localPosition = v;
			StepTrashBag.Add(arrow);
			DrawAttentionTo(arrow.gameObject);
		}

		private void TCloseAchievements(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(1f));
		}

		// ==========================================================================

		private void TCollectAchievement(string prm)
		{
			instance.StartCoroutine(TCollectAchivementImpl());
			instance.StartCoroutine(GotCapsCheck());
		}

		/// <summary>
		/// Waits a frame, then polls each frame until QuestDialogContainer has a PanelMainQuest,
		/// and arrows every button in its drag list that is active itself.
		/// </summary>
		private IEnumerator TCollectAchivementImpl()
		{
			yield return 0;

			GameObject qdc = GameObject.Find("QuestDialogContainer");

			PanelMainQuest pmq = qdc.GetComponent<PanelMainQuest>();

			do
			{
				yield return 0;
				pmq = qdc.GetComponent<PanelMainQuest>();

			} while (pmq == null);

			UIButton[] btns = pmq.dragList.GetComponentsInChildren<UIButton>();

			foreach (var btn in btns)
			{
				if (btn.gameObject.activeSelf)
				{
					GameObject arrow = NGUITools.AddChild(btn.gameObject, instance.ArrowPrefab, false);
					StepTrashBag.Add(arrow);
					Vector3 v = new Vector3(0, -92, 0);
					arrow.transform.localPosition = v;
					DrawAttentionTo(arrow.gameObject);
				}
			}
		}

		/// <summary>
		/// Advances once CREDITS rises above the amount read at start.
		/// </summary>
		private IEnumerator GotCapsCheck()
		{
			GameCurrencyComponent cc = GameObject.Find("Player").GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS);

			double caps = cc.Amount;
			do
			{
				yield return new WaitForSeconds(0.1f);
			}
			while (caps >= cc.Amount);
			instance.TapToContinue();
		}

		// ==========================================================================
		
		private void TCardBuyStart(string prm)
		{
			// Re-enables the colliders that earlier steps turned off.
			SetCollider("Wood1(Clone)", true);
			SetCollider("EconReadyTickets(Clone)", true);
			SetCollider("CommandCenter(Clone)", true);
			SetCollider("TowerGun1(Clone)", true);
			SetCollider("WoodStorage1(Clone)", true);
			SetCollider("SuperToyBeast1(Clone)", true);
			SetCollider("SuperToyPlush1(Clone)", true);
			SetCollider("SuperToyTech1(Clone)", true);

			GameObject boosterButton = GameObject.Find("ButtonBuildCardsUI");

			// The arrow sits 112 units to the left of the shop button, turned -90 degrees about z.
			GameObject arrow = NGUITools.AddChild(boosterButton, instance.ArrowPrefab, false);
			Vector3 v = new Vector3(-112, 0, 0);
			arrow.transform.localPosition = v;
			arrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
			StepTrashBag.Add(arrow);

			DrawAttentionTo(arrow.gameObject);
		}

		private void TCardBuyEnd(string prm)
		{
		}

		// ==========================================================================

		private void TShowEconStart(string prm)
		{
		}
		private void TShowEconEnd(string prm)
		{
		}

		// ==========================================================================

		private void TPointOutCardButtonStart(string prm)
		{
			// Shows all card categories and moves the step's scene to a third of the right
			// anchor's x, truncated to an int. An anchor x of 600 gives 198.
			SetCardCategory(CardInfo.eCardCategory.C_ALL);
			Vector3 newVec = SceneToEnable.transform.localPosition;
	
			newVec.x = (int) ( GameObject.Find("Anchor - Right").transform.localPosition.x * 0.33f );

			SceneToEnable.transform.localPosition = newVec;
		}

		private void TPointOutBattleButtonStart(string prm)
		{
			Vector3 newVec = SceneToEnable.transform.localPosition;

			newVec.x = (int) ( GameObject.Find("Anchor - Right").transform.localPosition.x * 0.33f );

			SceneToEnable.transform.localPosition = newVec;
		}

		// ==========================================================================

		private void TBuyAttackPackStart(string prm)
		{
			// Disables boosters 3 to 5 and booster buttons 1 and 2 while the step runs.
			// TBuyAttackPackEnd turns the same five back on.
			GameObject.Find("CardShopBooster3").GetComponentInChildren<UIButton>().isEnabled = false;
			GameObject.Find("CardShopBooster4").GetComponentInChildren<UIButton>().isEnabled = false;
			GameObject.Find("CardShopBooster5").GetComponentInChildren<UIButton>().isEnabled = false;

			GameObject.Find("CardShopBoosterButton1").GetComponentInChildren<UIButton>().isEnabled = false;
			GameObject.Find("CardShopBoosterButton2").GetComponentInChildren<UIButton>().isEnabled = false;
		}

		private void TBuyAttackPackEnd(string prm)
		{
			GameObject.Find("CardShopBooster3").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBooster4").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBooster5").GetComponentInChildren<UIButton>().isEnabled = true;

			GameObject.Find("CardShopBoosterButton1").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBoosterButton2").GetComponentInChildren<UIButton>().isEnabled = true;
		}

		private void TOpenAttackPackStart(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(1f));
		}

		private void TOpenAttackPackEnd(string prm)
		{
		}

		// ==========================================================================


		private void TBuyDefensePackStart(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(4f));
			instance.StartCoroutine(BuyDefensePackStartImpl());
		}

		/// <summary>
		/// Acts after four seconds, and only when the shop is present and the tutorial is still on
		/// rails.
		/// </summary>
		private IEnumerator BuyDefensePackStartImpl()
		{  // These are used on load accidentally, so keep a check for rails status. 
			yield return new WaitForSeconds(4f);

			if ((GameObject.Find("CardShopBooster4") != null) &&
				(instance.IsOnRails()))
			{
				GameObject.Find("CardShopBooster4").GetComponentInChildren<UIButton>().isEnabled = false;
				GameObject.Find("CardShopBooster5").GetComponentInChildren<UIButton>().isEnabled = false;

				GameObject.Find("CardShopBoosterButton0").GetComponentInChildren<UIButton>().isEnabled = false;
				GameObject.Find("CardShopBoosterButton1").GetComponentInChildren<UIButton>().isEnabled = false;
				GameObject.Find("CardShopBoosterButton2").GetComponentInChildren<UIButton>().isEnabled = false;
			}
		}

		private void TBuyDefensePackEnd(string prm)
		{
			// Re-enables unconditionally, whether or not the delayed disable ran.
			GameObject.Find("CardShopBooster5").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBooster4").GetComponentInChildren<UIButton>().isEnabled = true;

			GameObject.Find("CardShopBoosterButton0").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBoosterButton1").GetComponentInChildren<UIButton>().isEnabled = true;
			GameObject.Find("CardShopBoosterButton2").GetComponentInChildren<UIButton>().isEnabled = true;
		}

		private void TOpenDefensePackStart(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(1f));
		}

		private void TOpenDefensePackEnd(string prm)
		{
		}

		// ==========================================================================

		private void TOpenInventoryStart(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(4f));
		}

		private void TCloseInventoryStart(string prm)
		{
			instance.StartCoroutine(TDelayedFlashArrows(2f));
		}

		// ==========================================================================

		private void TTutorialEndStart(string prm)
		{
			// Grants 201 CREDITS through a ModifyCurrency broadcast on the player, saves, then
			// pulses the attack button and an arrow beside it for 45 seconds.
			instance.goPlayer.BroadcastMessage("ModifyCurrency",
				new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, 201, "Tutorial", false));

			instance.playerManager.AutoSave();

			GameObject btn = GameObject.Find("ButtonAttack");
			DrawAttentionTo(btn);

			GameObject arrow = NGUITools.AddChild(btn, instance.ArrowPrefab, false);
			Vector3 v = new Vector3(-100, 0, 0);
			arrow.transform.localPosition = v;
			arrow.transform.Rotate(new Vector3(0, 0, -90));
			DrawAttentionTo(arrow.gameObject);

			instance.StartCoroutine(StopBattleButtonPulse(btn, arrow));
		}

		/// <summary>
		/// Destroys the arrow and calms both the captured button and a fresh lookup of ButtonAttack
		/// by name.
		/// </summary>
		private IEnumerator StopBattleButtonPulse(GameObject btn, GameObject arw)
		{
			yield return new WaitForSeconds(45f);
			NGUITools.Destroy(arw);

			GameObject btna = GameObject.Find("ButtonAttack");
			StopAttentionTo(btn);
			StopAttentionTo(btna);
		}

		// ==========================================================================

		private void CheckForAttackMode(string prm)
		{
			// This and the TAttackSP begin hooks fill the card slots of the step's overlay.
			SetCardsOnLoc();
		}

		private void TAttackSP1Start(string prm)
		{
			SetCardsOnLoc();
		}
		private void TAttackSP1End(string prm)
		{
		}
		private void TAttackSP2Start(string prm)
		{
			SetCardsOnLoc();
		}
		private void TAttackSP2End(string prm)
		{
		}
		private void TAttackSP3Start(string prm)
		{
			SetCardsOnLoc();
		}
		private void TAttackSP3End(string prm)
		{
		}
		private void TAttackSP4Start(string prm)
		{
			SetCardsOnLoc();
		}
		private void TAttackSP4End(string prm)
		{
		}

		/// <summary>
		/// Fills Overlay's CardLoc1 to CardLoc3 in order, stopping at the first missing slot. Each
		/// slot gets a CardPrefab instance showing the slot's referenced card, without a count, and
		/// the instance goes into StepTrashBag.
		/// </summary>
		private void SetCardsOnLoc()
		{
			Transform overlay = SceneToEnable.transform.Find("Overlay");

			if (overlay == null)
			{
				return;
			}

			for (int i = 1; i <= 3; i++)
			{
				Transform cardLoc = overlay.Find("CardLoc" + i);

				if (cardLoc == null)
				{
					return;
				}

				GameObject thisCard = NGUITools.AddChild(cardLoc.gameObject, instance.CardPrefab, false);

				CardInfo ci = cardLoc.gameObject.GetComponent<CardInfoReference>().CardInfoToReference;
				CardPackCard cpc = thisCard.GetComponent<CardPackCard>();

				cpc.gameObject.SendMessage("SetNoCardCount");

				cpc.UpdateParts(ci);

				StepTrashBag.Add(thisCard);
			}
		}
		/// <summary>
		/// Adds prm to FirstTimeSeenStrings so the step with that name is not started again.
		/// </summary>
		private void KillMPSuggest(string prm)
		{
			if (!instance.FirstTimeSeenStrings.Contains(prm))
			{
				instance.FirstTimeSeenStrings.Add(prm);
			}
		}

		private void TMultiplayerScreenStart(string prm)
		{
			// Grants 25 WOOD, then a frame later asks the attack UI to refresh its multiplayer
			// button.
			instance.goPlayer.BroadcastMessage("ModifyCurrency",
				new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 25, "TutorialMP", false));

			instance.StartCoroutine(ResetMPButton());
		}

		private IEnumerator ResetMPButton()
		{
			yield return 0;

			GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.BroadcastMessage("SetMPAttackButton");
		}

		private void TShopReminder1Start(string prm)
		{
			instance.StartCoroutine(CheckToCloseReminder1());
		}

		/// <summary>
		/// Polls every 0.2 seconds, for at most 60 seconds (300 polls), while CheckShopRemind1
		/// stays true.
		/// </summary>
		private IEnumerator CheckToCloseReminder1()
		{
			float tt = 60.0f;
			float steptime = 0.20f;

			do
			{
				yield return new WaitForSeconds(steptime);
				tt -= steptime;

			} while (TutorialEvalFunctions.CheckShopRemind1(string.Empty) && (tt > 0.0f));

			// Runs before CloseCurrentFTS because closing sets CurrentFTS to null.
			HighlightObjects(instance.CurrentFTS.ObjStringsToHighlight, false);
			instance.CloseCurrentFTS();

			// Then waits for the shop button and calms its pulse back to normal scale over 0.1
			// seconds.
			GameObject ShopBtn = GameObject.Find("ButtonBuildCardsUI");
			while (ShopBtn == null)
			{
				ShopBtn = GameObject.Find("ButtonBuildCardsUI");
				yield return new WaitForSeconds(0.25f);
			}
			StopAttention(ShopBtn);

			TweenScale.Begin(ShopBtn, 0.10f, Vector3.one);
		}

		private void TBattleReminder1Start(string prm)
		{
			instance.StartCoroutine(CheckToCloseReminder1());
		}

		/// <summary>
		/// Mission hooks give one card set each (00 to 7, 01 to 8, 02 to 9, 03 to 10, 04 to 6, 05
		/// to 11) and refresh the single card shown under Combo1.
		/// </summary>
		private void TMission00Start(string prm)
		{
			GiveCards(7);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
		}

		private void TMission01Start(string prm)
		{
			GiveCards(8);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
		}

		private void TMission02Start(string prm)
		{
			GiveCards(9);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
		}

		private void TMission03Start(string prm)
		{
			GiveCards(10);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
		}

		private void TMission04Start(string prm)
		{
			GiveCards(6);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);

			// Mission 04 also opens the superweapon category and waits for its card to be played.
			instance.StartCoroutine(FindAndHighlightBigChill(ci));
		}

		private void TMission05Start(string prm)
		{
			GiveCards(11);
			GameObject comboObj = SceneToEnable.transform.Find("Combo1").gameObject;

			GameObject cardHandUI = comboObj.transform.Find("CardHandUI1").gameObject;
			CardInfo ci = cardHandUI.GetComponent<CardInfoReference>().CardInfoToReference;
			cardHandUI.GetComponent<CardPackCard>().UpdateParts(ci);
		}

		private void TMission06Start(string prm)
		{

		}

		/// <summary>
		/// Records the card count, then after a second opens the hand's C_SUPERWEAPON category and
		/// hints at the stun card. It polls each frame until the count changes or the mode leaves
		/// ATTACKING. Still attacking at that point, it switches back to C_ALL and closes the step.
		/// </summary>
		private IEnumerator FindAndHighlightBigChill(CardInfo ci)
		{
			int initChills = GameObject.Find("Player").GetComponent<CardInventory>().GetCardCount(ci);
			yield return new WaitForSeconds(1.0f);

			// open up the special powers
			GameObject draggableHand = GameObject.Find("DraggableHand");
			// The category buttons are children of GridCategory, matched by their
			// CardUICategoryReference.
			GameObject cats = draggableHand.transform.Find("GridCategory").gameObject;
			GameObject catBtn = new GameObject();
			for (int i = 0; i < cats.transform.childCount; i++)
			{
				CardUICategoryReference curc = cats.transform.GetChild(i).GetComponent<CardUICategoryReference>();
				if ((curc != null) && (curc.Category == CardInfo.eCardCategory.C_SUPERWEAPON))
				{
					catBtn = cats.transform.GetChild(i).gameObject;
					break;
				}
			}
			GameObject.Find("Player").BroadcastMessage("CreateCardsInCategory", catBtn);

			yield return new WaitForSeconds(0.1f);
			// actually create the push
			CreatePushToPlay("CardAbilityStunTower1");

			// watch to see if we played the card, revert UI
			int numChills = 0;
			do
			{
				yield return 0;
				numChills = GameObject.Find("Player").GetComponent<CardInventory>().GetCardCount(ci);
			} while(numChills == initChills && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING);

			if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
			{
				for (int i = 0; i < cats.transform.childCount; i++)
				{
					CardUICategoryReference curc = cats.transform.GetChild(i).GetComponent<CardUICategoryReference>();
	                if ((curc != null) && (curc.Category == CardInfo.eCardCategory.C_ALL))
	                {
	                    catBtn = cats.transform.GetChild(i).gameObject;
	                    break;
	                }
				}
				GameObject.Find("Player").BroadcastMessage("CreateCardsInCategory", catBtn);
				instance.CloseCurrentFTS();
			}
		}

		private void TSPMissionReminderStart(string prm)
		{

		}

		private void TChallengesStart(string prm)
		{
			instance.StartCoroutine(WatchChallengeUIs());
		}

		/// <summary>
		/// Polls every 0.25 seconds until the challenge, shop or attack panel is active or the mode
		/// leaves NORMAL, then closes the step.
		/// </summary>
		private IEnumerator WatchChallengeUIs()
		{
			GameObject chalPnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().ChallengePanel.gameObject;
			GameObject shopPnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyBoosterUI;
			GameObject battlePnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI;
			while (
				(!chalPnl.activeInHierarchy) &&
				(!shopPnl.activeInHierarchy) &&
				(!battlePnl.activeInHierarchy) &&
				(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL))
			{
				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.1f);
			instance.CloseCurrentFTS();
		}

		private void TSuperFeedReminderStart(string prm)
		{
			instance.StartCoroutine(WatchUpgradeUI());
		}

		/// <summary>
		/// Same pattern for the upgrade panel, highlighting its button once, when it first appears.
		/// </summary>
		private IEnumerator WatchUpgradeUI()
		{
			GameObject upgradePnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().SuperUnitManagerUI.gameObject;
			bool highlighted = false;
			while ((!upgradePnl.activeInHierarchy) &&
				(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL))
			{
				GameObject button = GameObject.Find("ButtonSuperUnitManager(Clone)");
				if (button && !highlighted)
				{
					string[] dummyArray = new string[1];
					dummyArray[0] = "ButtonSuperUnitManager(Clone)";
					HighlightObjects(dummyArray, true);
					highlighted = true;
				}
				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.1f);
			instance.CloseCurrentFTS();
		}

		private void TPlaceHouseStart(string prm)
		{
			CreatePushToPlay("CardStructHouseTech1");
			CreatePushToPlay("CardStructHouseBeast1");
			CreatePushToPlay("CardStructHousePlush1");

			instance.StartCoroutine(WatchForHouses());
		}

		/// <summary>
		/// Picks the first house found among Tech, Plush and Beast every 0.2 seconds, and closes
		/// the step once that house reports bIsBuilt.
		/// </summary>
		private IEnumerator WatchForHouses()
		{
			GameObject house = null;
			while (!house || !house.GetComponent<BuildingInfo>().bIsBuilt)
			{
				house =	GameObject.Find("HouseTech1(Clone)")  ??
						GameObject.Find("HousePlush1(Clone)") ??
						GameObject.Find("HouseBeast1(Clone)");

				yield return new WaitForSeconds(0.2f);
			}

			instance.CloseCurrentFTS();
		}

		private void THouseInteractStart(string prm)
		{
			instance.StartCoroutine(WatchMasteryUI());
		}

		/// <summary>
		/// Same pattern for the mastery panel and its button.
		/// </summary>
		private IEnumerator WatchMasteryUI()
		{
			GameObject masteryPnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().MasteryPanel.gameObject;
			bool highlighted = false;
			while ((!masteryPnl.activeInHierarchy) &&
				(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL))
			{
				GameObject button = GameObject.Find("ButtonMastery(Clone)");
				if (button && !highlighted)
				{
					string[] dummyArray = new string[1];
					dummyArray[0] = "ButtonMastery(Clone)";
					HighlightObjects(dummyArray, true);
					highlighted = true;
				}
				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.1f);
			instance.CloseCurrentFTS();
		}

		private void TJoinClubStart(string prm)
		{
			instance.StartCoroutine(WatchClubUI());
		}

		/// <summary>
		/// Same pattern for the club panel. The step's trash is emptied before the club button is
		/// highlighted.
		/// </summary>
		private IEnumerator WatchClubUI()
		{
			GameObject clubPnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().ClanUI.transform.Find("PanelClanUI").gameObject;
			bool highlighted = false;
			while ((!clubPnl.activeInHierarchy) &&
				(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL))
			{
				GameObject button = GameObject.Find("ButtonClan(Clone)");
				if (button && !highlighted)
				{
					EmptyTrash();
					string[] dummyArray = new string[1];
					dummyArray[0] = "ButtonClan(Clone)";
					HighlightObjects(dummyArray, true);
					highlighted = true;
				}
				yield return new WaitForSeconds(0.25f);
			}
			yield return new WaitForSeconds(0.1f);
			instance.CloseCurrentFTS();
		}

		private void TAttackReminder1Start(string prm)
		{
			instance.StartCoroutine(WatchBattleUI());
		}

		/// <summary>
		/// Closes as soon as the attack panel is active. Unlike the other watchers, the game mode
		/// is not checked.
		/// </summary>
		private IEnumerator WatchBattleUI()
		{
			GameObject attackPnl = GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.gameObject;
			while (!attackPnl.activeInHierarchy)
			{
				yield return new WaitForSeconds(0.25f);
			}
			instance.CloseCurrentFTS();
		}

		private void TSuperToyFeedStart(string prm)
		{
			instance.StartCoroutine(WatchFeedUI());
		}

		/// <summary>
		/// Closes as soon as an object named FeedUI exists.
		/// </summary>
		private IEnumerator WatchFeedUI()
		{
			GameObject feedUI = GameObject.Find("FeedUI");
			while (!feedUI)
			{
				feedUI = GameObject.Find("FeedUI");
				yield return new WaitForSeconds(0.1f);
			}
			instance.CloseCurrentFTS();
		}
	}

	// ==========================================================================

	public static IEnumerator CenterCamera(Vector3 position, Vector3 viewportLoc, float speed, float xOffset = -0.5f, float yOffset = -0.5f)
	{
		// Each frame it moves the camera along its right and horizontal forward axes by the
		// target's viewport error from (-xOffset, -yOffset), scaled by speed and frame time. It
		// stops within 0.02 of that point, after three seconds, or when a newer move starts. A
		// target at viewport x 0.7 with xOffset -0.5 moves the camera right until x is between
		// 0.48 and 0.52.
		int icmc = ++instance.iCameraMoveCounter;
		// Dragging is switched off for the move and switched back on when the loop ends.
		Camera.main.GetComponent<UIDraggableCamera>().enabled = false;
		float startTime = Time.timeSinceLevelLoad;

		do
		{
			float deltaRight = viewportLoc.x + xOffset;
			float deltaUp = viewportLoc.y + yOffset;

			// Crossing right with world up gives the camera's forward direction flattened onto the
			// ground, so screen-up error pans without changing height.
			Vector3 side = Vector3.Cross(Camera.main.transform.right, Vector3.up);

			Vector3 displacement = (Camera.main.transform.right * deltaRight) + (side * deltaUp);

			displacement = displacement * speed * Time.deltaTime;

			Vector3 newPos = Camera.main.transform.position + displacement;
			Camera.main.transform.position = newPos;

			yield return 0;
			// The real viewport position is measured only after the first move, so the first frame
			// uses the viewportLoc that was passed in.
			viewportLoc = Camera.main.WorldToViewportPoint(position);
		} while ( 
			!(
				(viewportLoc.x >= (-xOffset - 0.02f))
			&&	(viewportLoc.y >= (-yOffset - 0.02f))
			&&	(viewportLoc.x <= (-xOffset + 0.02f))
			&&	(viewportLoc.y <= (-yOffset + 0.02f))
			)  &&
			(Time.timeSinceLevelLoad < (startTime + 3f))&&
			(icmc == instance.iCameraMoveCounter)
		);
		Camera.main.GetComponent<UIDraggableCamera>().enabled = true;
	}

	// ==========================================================================

	private void ToggleConstructionMode(bool eMode)
	{
		// Read by PlayerInConstructionMode.
		bConstMode = eMode;
	}

	// ==========================================================================
	private void ShowingBoosterOptions(bool boosterMode)
	{
		// Read by PlayerSeesBoosterChoice.
		bShowingBoosters = boosterMode;
	}

	// ==========================================================================
	private void PathUpdated()
	{
		// CheckForUpdatedPath waits for this counter to move.
		PathUpdates++;
	}

	// ==========================================================================

	private bool StartFirstTimeSeen(TutorialStep ts)
	{
	    // Starts the step only when FirstTimeSeeObjs is assigned, the tutorial is off rails and
	    // the step's name is not in FirstTimeSeenStrings. BeginStep runs before CurrentFTS is set.
	    if (FirstTimeSeeObjs == null)
	    {
	        return false;
	    }

		if (bOnRails)
		{
			return false;
		}

		if (!FirstTimeSeenStrings.Contains(ts.StepName))
		{
			ts.BeginStep();
			CurrentFTS = ts;
			return true;
		}
		return false;
	}

	private void RemoveFromFTS(string s)
	{
		// Despite the name, this adds s to FirstTimeSeenStrings once, which stops the monitor from
		// starting that step again.
		if (!FirstTimeSeenStrings.Contains(s)) { FirstTimeSeenStrings.Add(s); }
	}

	

	/// <summary>
	/// A null step just clears CurrentFTS. Otherwise the name is marked seen unless ManualFTSSave
	/// is set, CurrentFTS is cleared, and then the step is ended.
	/// </summary>
	private bool EndFirstTimeSeen(TutorialStep ts)
	{
		if (ts == null)
		{
			CurrentFTS = null;
			return true;
		}

		if ((CurrentFTS != null) && (!CurrentFTS.ManualFTSSave))
		{
			RemoveFromFTS(ts.StepName);
		}
		CurrentFTS = null;
		ts.EndStep();

		return true;
	}

	private void CloseCurrentFTS()
	{
		// With nothing running, the fallback name TSPMissionReminder is the one marked seen.
		string ftsName = CurrentFTS != null ? CurrentFTS.StepName : "TSPMissionReminder";
		
		// Clear the FTS list so we can do this to feed back later.
		RemoveFromFTS(ftsName);
		// The name was marked above, so EndFirstTimeSeen marks the step seen whatever its
		// ManualFTSSave setting.
		EndFirstTimeSeen(CurrentFTS);
	}

	// ==========================================================================

	private void Awake()
	{
		// Requires an object named Player carrying a StatManager.
		TutorialManager.instance = this;
		this.goPlayer = GameObject.Find("Player");
		this.smStats = goPlayer.GetComponent<StatManager>();
		FirstTimeSeenStrings = new List<string>();

		// Resolves the CanDo gates of first-time-seen steps once, at load.
		foreach (var ts in TutorialManager.instance.FirstTimeSeeSteps)
		{
			if (ts.CanDoEvalFunc != string.Empty)
			{
				ts.CanDoInitLink();
			}
		}
	}

	// Use this for initialization
	private void Start()
	{
		// Leaves playerManager unset on this path until LoadComplete assigns it.
		if (!bAllowTutorial)
		{
			DisableTutorial();
			return;
		}

		playerManager = GameObject.Find("Player").GetComponent<PlayerManager>();
	}

	public void LoadComplete()
	{
		// Indexes of 26 or more, replays and visits skip the tutorial. Otherwise the first call
		// resets the player and restarts from step 0, whatever index was loaded below 26.
		if ((CurrentStepIndex >= 26) || 
			(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)||
			(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.VISITING))
		{
			DisableTutorial();
			return;
		}

		if (bFirstLoad)
		{
			bFirstLoad = false;

			UberNet.PutEventExternal("Tutorial.Reset", string.Empty);

			playerManager = GameObject.Find("Player").GetComponent<PlayerManager>();

			playerManager.Reset();
			gameObject.SetActive(true);
			// With the index at -1, GotoStep sees no current step and does not end a step that
			// never began.
			CurrentStepIndex = -1;
			bOnRails = true;
			GotoStep(0);
		}
	}

	// if we need to turn off the tutorial (FB), we want to make sure it can come back
	public void ResetFirstLoad()
	{
		// Lets the next LoadComplete run its reset and restart again.
		bFirstLoad = true;
		gameObject.SetActive(true);
	}

	// Update the not-quite-in-order tutorial steps
	private void Update()
	{
		// Debug toggles take priority. Only when neither is set is the current step polled.
		if (DebugEndTutorial)
		{
			DebugEndTutorial = false;
			EndTutorial();
			// EndTutorial leaves the index unchanged, so it is set to the last entry here and
			// Serialize writes that value.
			CurrentStepIndex = Steps.Length - 1;
		}
		else if (DebugClearFTSList)
		{
			DebugClearFTSList = false;
			FirstTimeSeenStrings.Clear();
		}
		else if ((TutorialManager.instance != null) && (CurrentStep != null))
		{
			CurrentStep.Update();
		}
	}

	// for devs
	public int DebugSetStep = -1;
	private void LateUpdate()
	{
		// Debug jump applied once, after the frame's Update, then cleared.
		if (DebugSetStep >= 0)
		{
			GotoStep(DebugSetStep);
			DebugSetStep = -1;
		}
	}

	// ==========================================================================
	internal static UITweener DrawAttentionTo(GameObject obj)
	{
		// Disables UIButtonScale so it does not fight the pulse, then ping-pongs the scale between
		// 1 and 1.25 every 0.3 seconds with easing. StopAttentionTo turns the button scale back on
		// later.
		UIButtonScale uibs = obj.GetComponent<UIButtonScale>();
		if (uibs != null)
		{
			uibs.enabled = false;
		}

		Vector3 tmpVec = Vector3.one * 1.25f;
		TweenScale result = TweenScale.Begin(obj, 0.3f, tmpVec);

		result.from = Vector3.one;
		result.style = UITweener.Style.PingPong;
		result.method = UITweener.Method.EaseInOut;

		return result;
	}

	internal static UITweener StopAttention(GameObject obj)
	{
		// Tweens the scale back to 1 over 0.1 seconds, played once. UIButtonScale is left as it
		// is.
		TweenScale result = TweenScale.Begin(obj, 0.1f, Vector3.one);
		result.style = UITweener.Style.Once;

		return result;
	}

	internal static void StopAttentionTo(GameObject obj)
	{
		// A null object is ignored.
		if (obj == null)
		{
			return;
		}
		// Reuses the object's existing scale tween. If it is heading forward it is reversed and
		// played once, so it ends back at the starting scale.
		TweenScale tweenObj = obj.GetComponent<TweenScale>();
		if (tweenObj != null)
		{
			tweenObj.style = UITweener.Style.Once;
            if (tweenObj.direction == AnimationOrTween.Direction.Forward)
            {
                tweenObj.Toggle();
            }
		}

		// When the object has UIButtonScale, it is re-enabled after the tween finishes.
		UIButtonScale uiBS = obj.GetComponent<UIButtonScale>();
		if (uiBS != null)
		{
			tweenObj.onFinished = OnTweenFinished;
		}
	}

	internal static void OnTweenFinished(UITweener tween)
	{
		tween
			.GetComponent<UIButtonScale>()
			.enabled = true;
	}

	/// <summary>
	/// Gives the button's box collider a depth of 500 on z and enables the manager's own collider.
	/// RemoveButtonExclusive sets the depth to 0 and disables the manager's collider.
	/// </summary>
	internal void MakeButtonExclusive(GameObject button)
	{
		BoxCollider theCollider = button.collider as BoxCollider;

		Vector3 vTemp = theCollider.size;
		vTemp.z = 500;
		theCollider.size = vTemp;

		this.collider.enabled = true;
	}

	internal void RemoveButtonExclusive(GameObject button)
	{
		BoxCollider theCollider = button.collider as BoxCollider;
		Vector3 vTemp = theCollider.size;
		vTemp.z = 0;
		theCollider.size = vTemp;

		collider.enabled = false;
	}

	// ==========================================================================
	internal void GotoStep(int nextStepIndex)
	{
		// Ends the current step first, then either begins the requested one with a chime or ends
		// the tutorial. With 30 steps, indexes 0 to 29 begin steps, while 30 or -1 end the
		// tutorial.
		if (CurrentStep != null)
		{
			CurrentStep.EndStep();
		}

		if ((nextStepIndex < 0) || (nextStepIndex >= Steps.Length))
		{
			EndTutorial();
		}
		else
		{
			CurrentStepIndex = nextStepIndex;

			CurrentStep.BeginStep();
			DocChimpCue.Play();
		}
	}

	private void EndTutorial()
	{
		// Ends whatever step the unchanged index still points to.
		if (CurrentStep != null)
		{
			CurrentStep.EndStep();
		}

        DisableTutorial();

		if (OnEndTutorial != null)
		{
			OnEndTutorial();
		}
	}

	private void DisableTutorial()
	{
		// Leaving rails lets StartFirstTimeSeen work and switches music back to the base track.
		bOnRails = false;
		GameObject.Find ("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.BASE);
		// Started by name on this component.
		StartCoroutine("FirstTimeStepMonitor");
	}

	/// <summary>
	/// Every 0.13 seconds, for each unseen step in array order: if none is running and its scene is
	/// active, it starts when its CanDo gate allows. The running step ends once its scene goes
	/// inactive. Starting sets CurrentFTS, so later entries in the same pass do not start. The loop
	/// runs while the manager's object is active.
	/// </summary>
	private IEnumerator FirstTimeStepMonitor()
	{
		do
		{

			foreach (TutorialStep ts in FirstTimeSeeSteps)
			{
				if (!FirstTimeSeenStrings.Contains(ts.StepName))
				{
					if ((CurrentFTS == null) && (ts.SceneToWatch.activeInHierarchy))
					{
						bool bCanDo = true;
						if (ts.CanDoInternalEvalFunc != null)
						{
							bCanDo = ts.CanDoInternalEvalFunc(ts.CanDoEvalParam);
						}
						if (bCanDo)
						{
							StartFirstTimeSeen(ts);
						}
					}
					else if ((CurrentFTS == ts) && (!ts.SceneToWatch.activeInHierarchy))
					{
						EndFirstTimeSeen(ts);
					}
				}
			}

			// Marks attack hint steps seen once their loot stats are positive.
			CheckFTSTurnOffs();

			yield return new WaitForSeconds(0.13f);

		}
		while (instance.gameObject.activeSelf);
	}

	/// <summary>
	/// A positive NPCLootTickets01 marks TAttackSP1 seen, and likewise 02 to 04 for TAttackSP2 to
	/// TAttackSP4.
	/// </summary>
	private void CheckFTSTurnOffs()
	{
		if (instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01) > 0d)
		{
			RemoveFromFTS("TAttackSP1");
		}
		if (instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02) > 0d)
		{
			RemoveFromFTS("TAttackSP2");
		}
		if (instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03) > 0d)
		{
			RemoveFromFTS("TAttackSP3");
		}
		if (instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04) > 0d)
		{
			RemoveFromFTS("TAttackSP4");
		}

	}

	/// <summary>
	/// Hooks call this to finish the scripted step they belong to and move to the next index,
	/// honouring AutoMoveToNextStep.
	/// </summary>
	private void TapToContinue()
	{
		CurrentStep.CompleteStep(CurrentStepIndex + 1);
	}

	// ==========================================================================

	public bool Serialize(ISerializeContext ctx)
	{
		// Each serialize call sits on the left of &&, so all three run even after one fails. The
		// result is true only if all succeed.
		bool result = true;
		result = ctx.SerializeValue<int>("CurrentStepIndex", ref CurrentStepIndex, true) && result;
		result = ctx.SerializeList<string>("FirstTimeSeen", ref FirstTimeSeenStrings, true) && result;
		result = ctx.SerializeValue<bool>("FacebookCapsGiven", ref FacebookCapsGiven, true) && result;
		return result;
	}

	public string SerializedName
	{
		// Key under which this component's data is stored.
		get { return "Tutorial"; }
	}

	public bool SerializedDataMissingIsError
	{
		get { return true; }
	}

	public bool CanSerializeOut
	{
		get { return true; }
	}

	internal TutorialStep CurrentStep
	{
		get
		{
			// Any negative index yields null. GotoStep, EndTutorial and Update check for that
			// before using the step.
			return CurrentStepIndex >= 0 ? Steps[CurrentStepIndex] : null;
		}
	}

	public bool IsOnRails()
	{
		return bOnRails;
	}

	public bool IsCuratingCardPacks()
	{
		// Returns true until all six loot stats 00 to 05 are positive.
		int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
		int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
		int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
		int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
		int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
		int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

		if ((attk0 > 0) &&
			(attk1 > 0) &&
			(attk2 > 0) &&
			(attk3 > 0) &&
			(attk4 > 0) &&
			(attk5 > 0))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the curated pack for the first loot stat, from 00 to 05, that is still zero. With 00
	/// at 150 and 01 at 0 it returns pack 1. When none is zero it returns a new empty list.
	/// </summary>
	public List<CardInfo> GetCuratedCardPack()
	{
		int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
		if (attk0 == 0)
		{
			return CuratedCardPacks[0].Cards;
		}

		int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
		if (attk1 == 0)
		{
			return CuratedCardPacks[1].Cards;
		}

		int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
		if (attk2 == 0)
		{
			return CuratedCardPacks[2].Cards;
		}

		int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
		if (attk3 == 0)
		{
			return CuratedCardPacks[3].Cards;
		}

		int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
		if (attk4 == 0)
		{
			return CuratedCardPacks[4].Cards;
		}

		int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);
		if (attk5 == 0)
		{
			return CuratedCardPacks[5].Cards;
		}

		return new List<CardInfo>();
	}

	public bool CanShowBaseAttackDialog()
	{
		// True only when all six loot stats 00 to 05 reach 100.
		int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
		int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
		int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
		int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
		int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
		int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

		if ((attk0 >= 100) &&
			(attk1 >= 100) &&
			(attk2 >= 100) &&
			(attk3 >= 100) &&
			(attk4 >= 100) &&
			(attk5 >= 100))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Conditions looked up by name from StepEvalFunc and CanDoEvalFunc strings. Each must be
	/// static, take one string and return bool, and renaming one breaks the inspector data that
	/// names it.
	/// </summary>
	internal class TutorialEvalFunctions
	{
		/// <summary>
		/// Constant false, so a link using it never fires.
		/// </summary>
		internal static bool MouseXOver500(string val)
		{
			return false;
		}

		/// <summary>
		/// True when the pending building prefab's name equals the parameter.
		/// </summary>
		internal static bool BuildingButtonClicked(string prefabName)
		{
			GameObject pendingBuildingObj = instance.playerManager.GetComponent<BuildingConstructionUI>().CurrentBuildingPrefab;

			return (pendingBuildingObj != null) &&
					  (pendingBuildingObj.name == prefabName);
		}

		/// <summary>
		/// Parameter form is "name" or "name,count". "TowerGun1,2" needs two buildings named
		/// TowerGun1(Clone). A plain name needs one.
		/// </summary>
		internal static bool HaveBuildings(string parms)
		{
			string[] splitParams = parms.Split(',');
			int numRequired; 
			if (splitParams.Length > 1)
			{
				numRequired = int.Parse(splitParams[1]);
			}
			else
			{
				numRequired = 1;
			}

			List<GameObject> alive = instance.playerManager.Buildings.FindAll(delegate(GameObject b)
			{
				return b.name == splitParams[0] + "(Clone)";
			});

			return alive.Count >= numRequired;
		}

		/// <summary>
		/// True while no building prefab is pending placement.
		/// </summary>
		internal static bool NoPendingBuilding(string unused)
		{
			GameObject pendingBuildingObj = instance.playerManager.GetComponent<BuildingConstructionUI>().CurrentBuildingPrefab;

			return pendingBuildingObj == null;
		}

		internal static bool PlayerInNormalMode(string prm)
		{
			return PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL;
		}

		/// <summary>
		/// False when the object is missing or has no Attackable. Otherwise true while it is not
		/// dead.
		/// </summary>
		internal static bool BuildingAlive(string prm)
		{
			GameObject obj = GameObject.Find(prm);

			if (obj != null)
			{
				if (obj.GetComponent<Attackable>() != null)
				{
					return !obj.GetComponent<Attackable>().IsDead;
				}
			}
			return false;
		}


		internal static bool PlayerInNormalMode_ObjectExists(string prm)
		{
			return (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) &&
				(GameObject.Find(prm) != null);
		}
		
		internal static bool PlayerInAttackMode(string prm)
		{
			return PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING;
		}
		/// <summary>
		/// These toggle checks take "true" or "false" and return the state or its inverse. Any
		/// other parameter returns false.
		/// </summary>
		internal static bool PlayerInConstructionMode(string prm)
		{
			if (prm == "true")
			{
				return instance.bConstMode;
			}
			else if (prm == "false")
			{
				return !instance.bConstMode;
			}
			return false;
		}

		internal static bool PlayerSeesBoosterChoice(string prm)
		{
			if (prm == "true")
			{
				return instance.bShowingBoosters;
			}
			else if (prm == "false")
			{
				return !instance.bShowingBoosters;
			}
			return false;
		}

		internal static bool CardStoreOpen(string prm)
		{
			GameObject boosterUI = instance.goPlayer.GetComponent<UIPanelReferences>().BuyBoosterUI;
			if (prm == "true")
			{
				return boosterUI.activeSelf;
			}
			else if (prm == "false")
			{
				return !boosterUI.activeSelf;
			}
			return false;
		}

		internal static bool CardInventoryOpen(string prm)
		{
			GameObject inventoryUI = instance.goPlayer.GetComponent<UIPanelReferences>().PanelCardInventoryUI;
			if (prm == "true")
			{
				return inventoryUI.activeSelf;
			}
			else if (prm == "false")
			{
				return !inventoryUI.activeSelf;
			}
			return false;
		}

		internal static bool AttackUIOpen(string prm)
		{
			GameObject attackUI = instance.goPlayer.GetComponent<UIPanelReferences>().AttackUI;
			if (prm == "true")
			{
				return attackUI.activeSelf;
			}
			else if (prm == "false")
			{
				return !attackUI.activeSelf;
			}
			return false;
		}

		internal static bool CombatSummaryOpen(string prm)
		{
			// Reads the summary's sub-object rather than the panel root.
			GameObject combSumUI = instance.goPlayer.GetComponent<UIPanelReferences>().CombatSummary.GetComponent<PanelCombatSummary>().SummarySubObj;
			if (prm == "true")
			{
				return combSumUI.activeSelf;
			}
			else if (prm == "false")
			{
				return !combSumUI.activeSelf;
			}
			return false;
		}

		internal static bool AchievementsOpen(string prm)
		{
			GameObject achievSumUI = instance.goPlayer.GetComponent<UIPanelReferences>().QuestUI;
			if (prm == "true")
			{
				return achievSumUI.activeSelf;
			}
			else if (prm == "false")
			{
				return !achievSumUI.activeSelf;
			}			
			return false;
		}


		/// <summary>
		/// The parameter is a minimum count of completed attacks. Text that does not parse gives 0.
		/// With "3", three attacks and loot stats 00 to 06 all at least 100 are needed.
		/// </summary>
		internal static bool CompletedSPMissions(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);
			int attk6 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets06);

			int thresh = 0;
			int.TryParse(prm, out thresh);

			int totalAttacks = (int)instance.smStats.GetStatValue(GameStat.EStats.CompletedAttacks);

			if ((thresh <= totalAttacks) &&
				(attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 >= 100) &&
				(attk4 >= 100) &&
				(attk5 >= 100) &&
				(attk6 >= 100))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The CheckSP functions form a ladder. CheckSPn is true when stats 00 to n-1 are at least
		/// 100 and the rest up to 05 are zero. A stat between 1 and 99 fails both tests.
		/// </summary>
		internal static bool CheckSP1(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 == 0) &&
				(attk2 == 0) &&
				(attk3 == 0) &&
				(attk4 == 0) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}
		internal static bool CheckSP2(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 == 0) &&
				(attk3 == 0) &&
				(attk4 == 0) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}
		internal static bool CheckSP3(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 == 0) &&
				(attk4 == 0) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}
		internal static bool CheckSP4(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 >= 100) &&
				(attk4 == 0) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}
		internal static bool CheckSP5(string prm)
		{
			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 >= 100) &&
				(attk4 >= 100) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// When any super unit has experience, this marks TSuperFeedReminder seen and returns
		/// false. Otherwise it applies the CheckSP5 test.
		/// </summary>
		internal static bool CheckSP5SuperToy(string prm)
		{
			ArmyManager am = GameObject.Find("Player").GetComponent<ArmyManager>();
			if (am.SuperUnits.Exists(delegate(SuperUnit su) { return su.TotalExperience > 0; } ))
			{
				instance.RemoveFromFTS("TSuperFeedReminder");
				return false;
			}

			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);

			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 >= 100) &&
				(attk4 >= 100) &&
				(attk5 == 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A clan id marks TJoinClub seen and returns false. Otherwise stats 00 to 07 must each be
		/// at least 100 while in NORMAL mode.
		/// </summary>
		internal static bool CheckSP8(string prm)
		{
			if (!string.IsNullOrEmpty(UberNet.clanId))
			{
				instance.RemoveFromFTS("TJoinClub");
				return false;
			}

			int attk0 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00);
			int attk1 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets01);
			int attk2 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets02);
			int attk3 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets03);
			int attk4 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets04);
			int attk5 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets05);
			int attk6 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets06);
			int attk7 = (int)instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets07);
			
			if ((attk0 >= 100) &&
				(attk1 >= 100) &&
				(attk2 >= 100) &&
				(attk3 >= 100) &&
				(attk4 >= 100) &&
				(attk5 >= 100) &&
				(attk6 >= 100) &&
				(attk7 >= 100) &&
				(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True once TShopReminder1 has been marked seen.
		/// </summary>
		internal static bool CheckShopReminderFinished(string prm)
		{
			if (instance.FirstTimeSeenStrings.Contains("TShopReminder1"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The CheckMission functions are true while attacking the base named SP0 to SP6
		/// respectively.
		/// </summary>
		internal static bool CheckMission00(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP0")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission01(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP1")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission02(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP2")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission03(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP3")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission04(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP4")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission05(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP5")
			{
				return false;
			}

			return true;
		}

		internal static bool CheckMission06(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseName;

			if (baseName != "SP6")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// True while attacking with an active challenge whose base key is CHTutorial01Base.
		/// </summary>
		internal static bool CheckChallenge01(string prm)
		{
			if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.ATTACKING)
			{
				return false;
			}

			string baseName = ActiveChallengeManager.instance.IsActive ? ActiveChallengeManager.instance.CurrentChallengeData.BaseKey : null;

			if (baseName != "CHTutorial01Base")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// True off rails with stat 00 non-zero, fewer than 15 entries among the beast, plush and
		/// tech cards, and 200 WOOD affordable. Counts of 6, 5 and 3 make 14, which passes.
		/// </summary>
		internal static bool CheckShopRemind1(string prm)
		{
			if (instance.IsOnRails())
			{
				return false;
			}
			
			if (instance.smStats.GetStatValue(GameStat.EStats.NPCLootTickets00) == 0)
			{
				return false;
			}
			
			GameObject player = GameObject.Find("Player");
			CardInventory ci = player.GetComponent<CardInventory>();
			List<CardInfo> cis;
			int count;

			cis = ci.FindMyCards(	delegate(KeyValuePair<CardInfo, int> pair)
										{
										return ( pair.Key.CardCategory ==
												CardInfo.eCardCategory.C_BEAST);
										}
									);
			
			count = cis.Count;

			cis = ci.FindMyCards(	delegate(KeyValuePair<CardInfo, int> pair)
										{
										return ( pair.Key.CardCategory ==
												CardInfo.eCardCategory.C_PLUSH);
										}
									);

			count += cis.Count;

			cis = ci.FindMyCards(	delegate(KeyValuePair<CardInfo, int> pair)
										{
											return ( pair.Key.CardCategory ==
													CardInfo.eCardCategory.C_TECH);
										}
									);

			count += cis.Count;

			ModifyCurrencyParam mcParams = new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.WOOD, 200, "TutorialShopReminder", false);
			GameCurrencyComponent playerWoodComp = player.GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD);

			if ((count < 15) &&
				(playerWoodComp.CanSpend(mcParams)))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// True when any house card is in the hand grid and the card inventory panel is closed.
		/// </summary>
		internal static bool CheckMastery(string prm)
		{
			GameObject dCardGrid = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelCardHandUI.GetComponent<CardUIReference>().CardGrid;
			Transform techCardT = dCardGrid.transform.Find("CardStructHouseTech1");
			Transform beastCardT = dCardGrid.transform.Find("CardStructHouseBeast1");
			Transform plushCardT = dCardGrid.transform.Find("CardStructHousePlush1");

			GameObject cInv = instance.goPlayer.GetComponent<UIPanelReferences>().PanelCardInventoryUI;
			if ((techCardT || beastCardT || plushCardT) && !cInv.activeSelf)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True in NORMAL mode with a house built, no battle intro panel and TPlaceHouse already
		/// marked seen.
		/// </summary>
		internal static bool CheckHouse(string prm)
		{
			GameObject foundHouse = instance.playerManager.Buildings.Find(delegate(GameObject building)
			{
				return building.name == "HouseTech1(Clone)" ||
					   building.name == "HouseBeast1(Clone)" ||
					   building.name == "HousePlush1(Clone)";
			});

			GameObject introPanel = GameObject.Find("PanelBattleIntro");

			if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL &&
				foundHouse &&
				!introPanel &&
				instance.FirstTimeSeenStrings.Contains("TPlaceHouse"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// True once the tutorial is off rails.
		/// </summary>
		internal static bool PreFirstMission(string prm)
		{
			return !instance.IsOnRails();
		}

		/// <summary>
		/// True while attacking once the cards played reach the card maximum.
		/// </summary>
		internal static bool OutOfCards(string prm)
		{
			if ((PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) &&
				(CardInventory.instance.cardsPlayedInBattle >= CardInventory.instance.CardMaximum))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True in NORMAL mode after TLimit01 was seen, with no battle intro panel and the command
		/// center present and not upgrading.
		/// </summary>
		internal static bool CheckRanOutOfCards(string prm)
		{
			if ((PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) &&
				instance.FirstTimeSeenStrings.Contains("TLimit01"))
			{
				GameObject introPanel = GameObject.Find("PanelBattleIntro");

				if (!introPanel)
				{
					GameObject commandCenter = instance.playerManager.Buildings.Find(delegate(GameObject building)
					{
						return building.name == "CommandCenter(Clone)";
					});

					if ((commandCenter != null) && !commandCenter.GetComponent<BuildingUpgrade>().IsUpgrading())
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
