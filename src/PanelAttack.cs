/*
 * Drives the in-battle attack HUD. A static Open call activates the shared panel, binds it to an
 * attack manager, and sets up the labels, avatar, medal display, progress widget and timer for the
 * current game mode and attack kind. Each frame, Update counts down to the manager's expiry time,
 * or derives the remaining time from replay progress. It plays a warning cue once near three
 * seconds and ends the attack when time runs out. The manager's attack-started event swaps the
 * button text, NotifyCardLooted advances the progress count, and absorbed cards shrink while
 * moving toward the panel until they are destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PanelAttack : MonoBehaviour {
	private AttackingArmyManager attackManager;

	public UILabel EndButtonLabel;
	public UILabel TimerLabel;
	bool AttackStarted = false;
	public UILabel BaseNameLabel;

    public GameObject ProgressLoc;
	public GameObject ProgressPrefab;
    GameObject goProgress = null;
	int iNumCards = 0;

	public AudioCue ThreeSecondCue;

	public GameObject VSUIObj;
	
	public UnityEngine.GameObject NextAttackButton;

	bool playedThreeSecondCue;
	bool bShowTimer = false;

	public GameObject GainMedalObject;
	public GameObject LoseMedalObject;

	public UILabel GainMedals;
	public UILabel LoseMedals;

	public PanelChallengeRules ChallengeRules;

	#region startup
		/// <summary>
		/// Reuses the one panel object held by UIPanelReferences, so every call resets the
		/// per-attack state (card count, started flag, cue flag, manager) before configuring
		/// anything else.
		/// </summary>
		public static PanelAttack Open(AttackingArmyManager manager) {
			GameObject panelObj = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelAttack;
			panelObj.SetActive(true);
			PanelAttack panelSelf = panelObj.GetComponent<PanelAttack>();

			panelSelf.iNumCards = 0;
			panelSelf.attackManager = manager;

			panelSelf.EndButtonLabel.text = Localization.instance.Get("SkipAttackBtn");
			panelSelf.AttackStarted = false;

			panelSelf.VSUIObj.SetActive(true);
			
			if (!string.IsNullOrEmpty(manager.AttackData.BaseUberId))
			{
				panelSelf.NextAttackButton.GetComponent<NextAttackButton>().Show();
			}
			else
			{
				panelSelf.NextAttackButton.GetComponent<NextAttackButton>().Hide();
			}
			
			if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY) {
                panelSelf.BaseNameLabel.text = ProfanityFilter.FilterText(ReplayManager.instance.ReplayDefenderName);
			}
			else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING) {
				panelSelf.BaseNameLabel.text = ProfanityFilter.FilterText(UberNet.DisplayName);
			}
			else {
				// A null display name shows as "Unknown", and newlines become spaces so the name
				// stays on one line of the label.
				string baseName = manager.BaseDisplayName == null ? "Unknown" : manager.BaseDisplayName;
				panelSelf.BaseNameLabel.text = baseName.Replace("\n", " ");
			}
            panelSelf.playedThreeSecondCue = false;

			manager.SetNotifyLoot(panelObj);

            if (manager.IsSinglePlayerAttack()) {
                // The progress widget is created once and kept for later single-player attacks; in
                // other attacks it is only deactivated.
                if (panelSelf.goProgress == null) {
                    panelSelf.goProgress = NGUITools.AddChild(panelSelf.gameObject, panelSelf.ProgressPrefab, false);
                    panelSelf.goProgress.transform.position = panelSelf.ProgressLoc.transform.position;
                    panelSelf.goProgress.transform.rotation = panelSelf.ProgressLoc.transform.rotation;
                }
                panelSelf.goProgress.SetActive(true);

				NPCBaseManager.BaseData[] bases =
					(NPCBaseManager.BaseData[]) (GameObject.Find("Player").GetComponent<NPCBaseManager>().Bases);

				NPCBaseManager.BaseData currentBase =
					Array.Find(bases, delegate(NPCBaseManager.BaseData a) { return a.BaseName == manager.GetNPCBaseName(); });

				if (currentBase != null) {
					// Seeds the card count with buildings already looted, so with 3 looted the
					// next NotifyCardLooted broadcasts 4.
					int iBuildingsLooted = currentBase.LootedBuildings.Count;
					panelSelf.iNumCards = iBuildingsLooted;

					panelSelf.goProgress.BroadcastMessage("SetSinglePlayerProgress", (object) iBuildingsLooted);

					panelSelf.GetComponent<AvatarWidget>().SetAvatarImage(
						GameObject.Find("Player").GetComponent<AvatarManager>().GetImageSpec(currentBase.AvatarImageString));
				}
				else {
					panelSelf.GetComponent<AvatarWidget>().SetAvatarImage(GameObject.Find("Player").GetComponent<ArmyManager>().ArmyAvatar);
				}
            }
            else {
                panelSelf.GetComponent<AvatarWidget>().SetAvatarImage(GameObject.Find("Player").GetComponent<ArmyManager>().ArmyAvatar);
                if (panelSelf.goProgress != null)
                    panelSelf.goProgress.SetActive(false);

				panelSelf.GainMedals.text = "+" + (-MedalManager.VictoryMedalDeltaPossible).ToString();
				panelSelf.LoseMedals.text = "-" + MedalManager.DefeatMedalDeltaPossible.ToString();
            }
			// Medal gain and loss are shown only for non-NPC attacks in ATTACKING mode, which
			// excludes replays and defending.
			panelSelf.GainMedalObject.SetActive(!manager.IsNPCAttack() && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING);
			panelSelf.LoseMedalObject.SetActive(!manager.IsNPCAttack() && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING);

			if (manager.IsChallengeAttack()) {
				panelSelf.ChallengeRules.Open();
			}
			else {
				panelSelf.ChallengeRules.Close();
			}

			// Attacks that cannot expire hide the timer, and Update then skips the countdown
			// entirely.
			panelSelf.bShowTimer = panelSelf.attackManager.AttackCanExpire();

			if (panelSelf.bShowTimer) {
				panelSelf.TimerLabel.gameObject.SetActive(true);
			}
			else {
				panelSelf.TimerLabel.gameObject.SetActive(false);
			}

			return panelSelf;
		}

		/// <summary>
		/// Unity calls Start once, before the first Update, so Open has already assigned
		/// attackManager by the time this subscription runs.
		/// </summary>
		void Start() {
			attackManager.OnAttackStarted += OnAttackStarted;
		}

		void OnAttackStarted() {
			if (!AttackStarted)
			{
				playedThreeSecondCue = false;
				EndButtonLabel.text = Localization.instance.Get ("EndAttackBtn");
				AttackStarted = true;
			}
		}
	#endregion

	void Update() {
		if (bShowTimer)
		{
			// Live attacks count down against server time. During a replay, remaining time is the
			// attack's full window minus replay time, so a 180 s window at 30 s into the replay
			// shows 02:30.
			TimeSpan timeSpan = attackManager.ExpireTime - UberNet.UtcNow;
			if (ReplayManager.instance.IsPlaying)
			{
				timeSpan = TimeSpan.FromSeconds (
					(attackManager.ExpireTime - attackManager.AttackStartTime).TotalSeconds - ReplayManager.instance.TimeSinceReplayStart);
			}
			// Uses the Minutes and Seconds components, so 125 s formats as "02:05".
			TimerLabel.text = timeSpan.Minutes.ToString ("00") + ":" + timeSpan.Seconds.ToString ("00");

			// The flag makes the cue play only once per attack, and only after the attack has
			// actually started.
			if (timeSpan.TotalSeconds <= 3.0 && !playedThreeSecondCue && AttackStarted)
			{
				playedThreeSecondCue = true;
				ThreeSecondCue.Play ();
			}
			
			// EndAttack hides the panel, which stops Update from running, so FinishAttack is not
			// reached again on later frames.
			if (timeSpan.TotalSeconds < 0)
			{
				EndAttack();
			}
		}

		ActiveChallengeManager.ChallengeEventAbsolute (ChallengeRule.RuleValueTypes.TimeUsed, string.Empty, (int)(UberNet.UtcNow - attackManager.AttackStartTime).TotalSeconds);
	}

	/// <summary>
	/// Each loot adds one card regardless of how many cards the loot info carries.
	/// </summary>
	void NotifyCardLooted(KeyValuePair<int, List<CardInfo>> lootInfo) {
		iNumCards++;
        if (goProgress != null)
            goProgress.BroadcastMessage("SetSinglePlayerProgress", iNumCards);
	}
	
	void EndAttack() {
		AttackStarted = false;
		attackManager.FinishAttack(false, false);
		HidePanel();
	}
	
	public void HidePanel() {
		AttackStarted = false;
		base.gameObject.SetActive(false);
		VSUIObj.SetActive(false);
	}

	/// <summary>
	/// The scale tween and the position coroutine both last 0.3 s. The tween's finish callback
	/// destroys the card, which is what ends the coroutine's loop.
	/// </summary>
	void AbsorbSuperUnitCard(PreSpawnUnitInfo psui) {
		TweenScale.Begin (psui.gameObject, 0.3f, new Vector3(0.001f, 0.001f, 0.001f)).onFinished = OnFinishedTween;
		StartCoroutine (LerpCardPos (psui.gameObject, 0.3f));
	}

	IEnumerator LerpCardPos(GameObject obj, float time) {
		float startTime = Time.timeSinceLevelLoad;
		// The panel's screen position is captured once, but the world target is recomputed every
		// frame from Camera.main, so the card follows any camera movement.
		Vector3 screenPos = UICamera.mainCamera.WorldToScreenPoint (this.transform.position);

		Vector3 startPos = obj.transform.position;

		float amount = 0.0f;
		while (obj != null && obj.activeSelf) {
			Ray ray = Camera.main.ScreenPointToRay(screenPos);
			// Ray parameter at which the ray reaches world height y = 1. For example, an origin at
			// y = 11 with direction y = -0.5 gives 20, and GetPoint(20) lies at y = 1.
			float dist = (1-ray.origin.y) / ray.direction.y;
			Vector3 dest = ray.GetPoint(dist);

			// amount is elapsed time over the tween's time.
			amount = (Time.timeSinceLevelLoad-startTime) / time;

			obj.transform.position = startPos + (dest-startPos)*amount;

			yield return 0;
		}
	}

	void OnFinishedTween(UITweener tween) {
		tween.gameObject.SetActive (false);
		Destroy (tween.gameObject);
	}
}
