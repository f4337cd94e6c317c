/*
 * Runs the end-of-battle screen for attacks, defenses and replays: result banner, summary with
 * found and used cards, an animated ticket and medal count, music and a camera move. Display
 * stores the manager, found cards and attack data, then starts DisplayImpl. DisplayImpl moves the
 * camera, shows a victory, defeat or replay banner and calls SetupSummary, which fills resGained
 * and the description text. DisplaySummary then runs the card reveal and ticket counting; it reads
 * resGained, so SetupSummary must have run first, and UpdateTickets waits on bCardsShown, which
 * CreateCardsFoundImpl sets. OnClose undoes the camera, music and hand changes and hides the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelCombatSummary : MonoBehaviour
{
	/// <summary>
	/// Cleared and destroyed in OnClose; nothing in this class adds to it.
	/// </summary>
	private List<GameObject> CreatedCards = new List<GameObject>();

	/// <summary>
	/// Used-card instances made by CreateCardsUsed, destroyed and rebuilt on each call so repeated
	/// summaries don't pile up cards.
	/// </summary>
	private List<GameObject> lCurCards = new List<GameObject>();

	public UILabel TitleLabel;

	public UILabel DescriptionLabel;

	public UILabel CancelLabel;

	public List<CardInfo> CardsFound;

	public GameObject CardFoundPrefab;

	public UILabel CardsFoundLabel;

	public UILabel TicketsLabel;

	public UISlider TicketsSlider;

	public UILabel TicketsLeagueLabel;

	public GameObject LeagueIconLoc;

	private GameObject leagueIcon;

	public Dictionary<CardInfo, int> CardsUsed;

	public GameObject CardUsedPrefab;

	public GameObject CardsUsedGridObj;

	public GameObject[] CardsFoundObjs;

	public GameObject[] CardDetailObjs;

	public GameObject VictorySubObj;

	public GameObject DefeatSubObj;

	public GameObject SummarySubObj;

	public GameObject ReplaySubObj;

	public UILabel ReplaySubObjLabel;

	public GameObject ReplayContainer;

	public GameObject NonReplayContainer;

	public GameObject ChallengeContainer;

	public GameObject NonChallengeContainer;

	public AvatarWidget AttackerAvatar;

	public AvatarWidget DefenderAvatar;

	public GameObject MedalObject;

	public UILabel MedalLabel;

	public ChallengeRewardSummary[] challengeSections;

	private UIGrid gridCardsFound;

	private UIGrid gridCardsUsed;

	/// <summary>
	/// Gate between the card reveal and the ticket count: CreateCardsFoundImpl sets it false while
	/// cards slide in and true when done, and UpdateTickets spins until it is true.
	/// </summary>
	private bool bCardsShown;

	private PlayerManager playerMan;

	private AttackingArmyManager.AttackArmyData lastAttackData;

	[AudioCueRefAttr]
	public AudioCue CardSlideCue;

	[AudioCueRefAttr]
	public AudioCue CardSlideDing;

	[AudioCueRefAttr]
	public AudioCue TicketCountLoop;

	[AudioCueRefAttr]
	public AudioCue TicketCountFinish;

	/// <summary>
	/// Pitch of the ticket loop sound at zero progress; it rises linearly toward ticketEndPitch as
	/// the count nears its maximum.
	/// </summary>
	public float ticketStartPitch = 1f;

	public float ticketEndPitch = 1.5f;

	/// <summary>
	/// Camera FOV, rotation and position saved by CameraMovementStart so CameraMovementEnd can
	/// tween back to them.
	/// </summary>
	private float initialFOV;

	private Quaternion initalCameraRot;

	private Quaternion targCamRot;

	private Vector3 initialCamPos;

	/// <summary>
	/// Multiplied by Time.deltaTime as the Lerp factor, so the ticket count closes about this
	/// fraction of the remaining gap per second at low frame times.
	/// </summary>
	public float ticketsEaseMult = 2f;

	public float CamTime = 1f;

	public Vector3 TargetCamRotMod = new Vector3(0f, -15f, 0f);

	public float TargetFOV = 40f;

	public float TargetCamY = 25f;

	public float TargetCamDistFromFocus = 10f;

	public GameObject CameraFocusObj;

	/// <summary>
	/// Positive resource gains from SetupSummary, in currency component order; index 0 also takes
	/// the replay ticket count and drives the ticket animation.
	/// </summary>
	private int[] resGained;

	public void Display(PlayerManager manager, List<CardInfo> cards, AttackingArmyManager.AttackArmyData attackData)
	{
		// Resets every sub-panel before the coroutine picks which one to show, so leftovers from
		// an earlier battle can't stay visible.
		manager.GetComponent<UIPanelReferences>().ReplayUIPanel.Hide();
		VictorySubObj.SetActive(false);
		DefeatSubObj.SetActive(false);
		SummarySubObj.SetActive(false);
		ReplaySubObj.SetActive(false);
		playerMan = manager;
		CardsFound = cards;
		lastAttackData = attackData;
		// Started by name, unlike the camera coroutine, and runs in parallel with the replay
		// container setup below.
		StartCoroutine("DisplayImpl");
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
		{
			ReplayContainer.SetActive(true);
			NonReplayContainer.SetActive(false);
			AttackerAvatar.SetAvatarImage(ReplayManager.instance.AttackerAvatarImg);
			DefenderAvatar.SetAvatarImage(ReplayManager.instance.DefenderAvatarImg);
		}
		else
		{
			ReplayContainer.SetActive(false);
			NonReplayContainer.SetActive(true);
		}
	}

	private IEnumerator DisplayImpl()
	{
		StartCoroutine(CameraMovementStart());
		// The medal counter appears only for attacks on a base with no NPC data; UpdateTickets
		// later counts it up from "0".
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && lastAttackData.NPCBaseData == null)
		{
			MedalObject.SetActive(true);
			MedalLabel.text = "0";
		}
		else
		{
			MedalObject.SetActive(false);
		}
		GameObject.Find("Player").BroadcastMessage("SetHandHidden", true);
		PlayerManager.EGameMode gamemode = PlayerManager.CurrentGameMode;
		// The 4-second pause lets the result settle before the banner; it is skipped only for an
		// attack in which no cards were used.
		if (gamemode != PlayerManager.EGameMode.ATTACKING || lastAttackData.UsedCards.Count > 0)
		{
			yield return new WaitForSeconds(4f);
		}
		if (gamemode == PlayerManager.EGameMode.REPLAY)
		{
			DisplayReplay();
		}
		else if (gamemode == PlayerManager.EGameMode.ATTACKING)
		{
			if (lastAttackData.UsedCards.Count > 0)
			{
				DisplayAttack();
			}
			else
			{
				// Delayed rather than called directly, so SetupSummary below runs first and
				// resGained is filled before DisplaySummary reads it.
				Invoke("DisplaySummary", 0.1f);
			}
		}
		else if (gamemode == PlayerManager.EGameMode.DEFENDING)
		{
			DisplayDefense();
		}
		SetupSummary();
	}

	private void DisplayReplay()
	{
		ReplaySubObj.SetActive(true);
		// Falls back to the attack data's result; a non-negative TicketsWon means the replay
		// carries its own outcome, and AttackerWon then decides the winner.
		bool flag = lastAttackData.AllCriticalBuildingsDestroyed;
		if (ReplayManager.instance.TicketsWon >= 0)
		{
			flag = ReplayManager.instance.AttackerWon;
		}
		string text = ((!flag) ? ReplayManager.instance.ReplayDefenderName : ReplayManager.instance.ReplayAttackerName);
		ReplaySubObjLabel.text = Localization.instance.Get("ReplayVictory").Replace("%winner", text);
	}

	private void DisplayAttack()
	{
		// For the attacker, destroying all critical buildings counts as victory; the stat events
		// are recorded only when the target was not an NPC base.
		if (lastAttackData.AllCriticalBuildingsDestroyed)
		{
			VictorySubObj.SetActive(true);
			VictorySubObj.BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
			if (lastAttackData.NPCBaseData == null)
			{
				StatManager.StatEventStatic(GameStat.EStats.MPAttackWins, 1.0, PlayerManager.EGameMode.ATTACKING);
			}
		}
		else
		{
			DefeatSubObj.SetActive(true);
			DefeatSubObj.BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
			if (lastAttackData.NPCBaseData == null)
			{
				StatManager.StatEventStatic(GameStat.EStats.MPAttackLosses, 1.0, PlayerManager.EGameMode.ATTACKING);
			}
		}
	}

	private void DisplayDefense()
	{
		// The defender's result is the reverse of the attacker's: victory when the critical
		// buildings survive.
		if (!lastAttackData.AllCriticalBuildingsDestroyed)
		{
			VictorySubObj.SetActive(true);
			VictorySubObj.BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			DefeatSubObj.SetActive(true);
			DefeatSubObj.BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnSummaryClick()
	{
		// Reports the click, then moves from the banner to the summary; OnEscape reaches the
		// summary through this path too.
		UberNet.PutEventExternal("PanelCombatSummary.OnSummaryClick", string.Empty);
		DisplaySummary();
	}

	private void SetupSummary()
	{
		string text = string.Empty;
		// Rebuilt on each call; index 0 stays 0 when nothing was gained, which selects the
		// "nothing" text and a zero ticket target later.
		resGained = new int[2];
		string[] array = new string[2];
		int num = 0;
		bool flag = false;
		bool flag2 = false;
		foreach (GameCurrencyComponent currencyComponent in playerMan.CurrencyComponents)
		{
			if (currencyComponent.AttackResourcesGained > 0)
			{
				flag = true;
				resGained[num] = currencyComponent.AttackResourcesGained;
				array[num] = currencyComponent.CurrencyName;
				num++;
			}
		}
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY && ReplayManager.instance.TicketsWon >= 0)
		{
			// In a replay with its own ticket count, that count replaces the first resource gain
			// as the ticket target.
			resGained[0] = ReplayManager.instance.TicketsWon;
		}
		else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
		{
			if (ActiveChallengeManager.instance.IsActive)
			{
				// During an active challenge the body text starts empty; card sentences may still
				// be added below.
				text = string.Empty;
			}
			else if (resGained[0] == 0 && CardsFound.Count == 0)
			{
				text = Localization.instance.Get("AttackSummaryBodyNothing");
			}
			else if (resGained[0] != 0)
			{
				text = Localization.instance.Get("AttackSummaryBodyOneResource");
				text = text.Replace("%amount", resGained[0].ToString());
				text = text.Replace("%type", array[0].ToString());
				// The newline lets a card sentence appended below start on its own line.
				text += "\n";
			}
		}
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
		{
			// On defense, text was never set in the branches above, so the description is cleared.
			CardsFoundLabel.text = string.Empty;
			DescriptionLabel.text = text;
			flag2 = false;
			PlayFinishAudioDefense(flag, lastAttackData.AllCriticalBuildingsDestroyed);
			// An empty dictionary means CreateCardsUsed builds no used cards for a defense.
			CardsUsed = new Dictionary<CardInfo, int>();
			if (!lastAttackData.AllCriticalBuildingsDestroyed)
			{
				// The defense mission completes only when the critical buildings survived.
				lastAttackData.DefenseMission.Complete();
			}
		}
		else
		{
			// Label and slider start at zero so UpdateTickets counts up from an empty bar.
			TicketsLabel.text = Localization.instance.Get("AttackSummaryTickets").Replace("%numtickets", "0");
			TicketsSlider.sliderValue = 0f;
			if (CardsFound.Count > 0)
			{
				CardsFoundLabel.text = string.Empty;
			}
			else
			{
				CardsFoundLabel.text = Localization.instance.Get("AttackSummaryNoNewCards");
			}
			CardsUsed = lastAttackData.UsedCards;
			if (CardsFound.Count == 1)
			{
				text += Localization.instance.Get("AttackSummaryBodyOneCard");
				flag2 = true;
			}
			else if (CardsFound.Count > 1)
			{
				text += Localization.instance.Get("AttackSummaryBodyMultipleCards").Replace("%cardcount", CardsFound.Count.ToString());
				flag2 = true;
			}
			DescriptionLabel.text = text;
			// flag2 is true when at least one card was found and flag when any currency was
			// gained; PlayFinishAudio maps these with the objective result to a music segment.
			PlayFinishAudio(flag2, flag, lastAttackData.AllCriticalBuildingsDestroyed);
		}
	}

	private void DisplaySummary()
	{
		VictorySubObj.SetActive(false);
		DefeatSubObj.SetActive(false);
		ReplaySubObj.SetActive(false);
		VictorySubObj.BroadcastMessage("UIActive", false, SendMessageOptions.DontRequireReceiver);
		DefeatSubObj.BroadcastMessage("UIActive", false, SendMessageOptions.DontRequireReceiver);
		SummarySubObj.SetActive(true);
		// Hides every card slot before the reveal coroutine turns on the ones it fills.
		GameObject[] array = CardDetailObjs;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(false);
		}
		array = CardsFoundObjs;
		foreach (GameObject gameObject2 in array)
		{
			gameObject2.SetActive(false);
		}
		CreateCardsFound();
		if (ActiveChallengeManager.instance.IsActive)
		{
			NonChallengeContainer.SetActive(false);
			ChallengeContainer.SetActive(true);
			// Walks sections and evaluators from the end, pairing the last of each with rating 3,
			// then 2, then 1. With 3 sections and 2 evaluators, section 2 gets evaluator 1 and
			// rating 3, section 1 gets evaluator 0 and rating 2, and section 0 is hidden by the
			// loop below.
			int rating = 3;
			int evaluatorsIndex = ActiveChallengeManager.instance.ChallengeEvaluators.Count - 1;
			int sectionIndex = challengeSections.Length - 1;
			while (sectionIndex >= 0 && evaluatorsIndex >= 0)
			{
				// FindAll runs the delegate immediately, so it compares against the current rating
				// before the decrement. The third argument says whether the saved challenge rating
				// already reaches this section's rating.
				challengeSections[sectionIndex].Init(ActiveChallengeManager.instance.ChallengeEvaluators[evaluatorsIndex], ActiveChallengeManager.instance.CurrentChallengeData.Rewards.FindAll(delegate(ChallengeManager.ChallengeData.ChallengeReward r)
				{
					return r.requiredRating == rating;
				}), ActiveChallengeManager.instance.CurrentChallengeData.SaveData.rating >= rating, sectionIndex);
				sectionIndex--;
				evaluatorsIndex--;
				rating--;
			}
			for (; sectionIndex >= 0; sectionIndex--)
			{
				challengeSections[sectionIndex].gameObject.SetActive(false);
			}
		}
		else
		{
			NonChallengeContainer.SetActive(true);
			SetLeagueTicketInfo(true);
			ChallengeContainer.SetActive(false);
			if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
			{
				// Defense counts start from resourcePercents[0] times maxResourcesLost[0], drop by
				// the tickets taken, then add the tickets the NPC defense earned.
				StartCoroutine(UpdateDefenseTickets(resGained[0], (float)lastAttackData.resourcePercents[0] * lastAttackData.maxResourcesLost[0], GameObject.Find("NPCDefenseData").GetComponent<NPCDefensePlayer>().EarnedDefenseTickets));
			}
			else
			{
				// Attack counts go from zero up to resGained[0], with the product of
				// resourcePercents[0] and maxResourcesLost[0] as the bar maximum.
				StartCoroutine(UpdateTickets(resGained[0], (float)lastAttackData.resourcePercents[0] * lastAttackData.maxResourcesLost[0]));
			}
		}
		CreateCardsUsed();
	}

	private void SetLeagueTicketInfo(bool on)
	{
		if (leagueIcon != null)
		{
			// Removes the previous icon first, so repeated calls never stack icons and a call with
			// false just clears it.
			UnityEngine.Object.Destroy(leagueIcon);
		}
		// The league reward shows only when the base has a BaseUberId, and it shows the first
		// BattleReward of the current division.
		if (on && !string.IsNullOrEmpty(lastAttackData.BaseUberId) && LeaderboardDivisionManager.GetDivision() != null)
		{
			TicketsLeagueLabel.text = "+" + LeaderboardDivisionManager.GetDivision().BattleReward[0].DeltaAmount;
			leagueIcon = NGUITools.AddChild(LeagueIconLoc, LeaderboardDivisionManager.GetDivision().IconPrefab);
			if (leagueIcon != null)
			{
				leagueIcon.BroadcastMessage("SetLeagueNumber", LeaderboardDivisionManager.GetDivisionString());
			}
		}
		else
		{
			TicketsLeagueLabel.text = string.Empty;
		}
	}

	private IEnumerator UpdateDefenseTickets(int takenTickets, float startingTickets, int earnedTickets)
	{
		// Two phases: the count eases down to startingTickets minus takenTickets, then up to that
		// plus earnedTickets. For start 100, taken 20 and earned 5, the maximum is 105; it falls
		// to 80, then rises to 85.
		TicketsLabel.text = string.Empty;
		float currentTickets = startingTickets;
		int max = earnedTickets + Mathf.RoundToInt(startingTickets);
		max = Mathf.Max(max, 0);
		float sliderStart = startingTickets / (float)max;
		int numTickets = Mathf.RoundToInt(startingTickets);
		string strTickets = Localization.instance.Get("AttackSummaryTickets");
		TicketsLabel.text = strTickets.Replace("%numtickets", numTickets.ToString()).Replace("%maxtickets", max.ToString());
		float minTickets = startingTickets - (float)takenTickets;
		yield return 0;
		TicketCountLoop.Play();
		// Lerp only approaches its target, so each loop ends when the rounded count reaches it;
		// for a target of 80, that is once the count drops below 80.5.
		while (Mathf.Round(currentTickets) > minTickets && currentTickets > 0f)
		{
			currentTickets = Mathf.Lerp(currentTickets, minTickets, Time.deltaTime * ticketsEaseMult);
			TicketsSlider.sliderValue = currentTickets / (float)max;
			numTickets = Mathf.RoundToInt(currentTickets);
			TicketsLabel.text = strTickets.Replace("%numtickets", numTickets.ToString()).Replace("%maxtickets", max.ToString());
			// Pitch follows the count as a share of the maximum, falling in the first phase and
			// rising in the second.
			float pitch = ticketStartPitch + (ticketEndPitch - ticketStartPitch) * (currentTickets / (float)max);
			TicketCountLoop.Source.pitch = pitch;
			yield return 0;
		}
		float finalTickets = startingTickets + (float)earnedTickets - (float)takenTickets;
		// With no earned tickets the final value equals the first phase's target, and this loop
		// usually ends at once.
		while (Mathf.Round(currentTickets) < finalTickets)
		{
			currentTickets = Mathf.Lerp(currentTickets, finalTickets, Time.deltaTime * ticketsEaseMult);
			TicketsSlider.sliderValue = currentTickets / (float)max;
			numTickets = Mathf.RoundToInt(currentTickets);
			TicketsLabel.text = strTickets.Replace("%numtickets", numTickets.ToString()).Replace("%maxtickets", max.ToString());
			float pitch = ticketStartPitch + (ticketEndPitch - ticketStartPitch) * (currentTickets / (float)max);
			TicketCountLoop.Source.pitch = pitch;
			yield return 0;
		}
		TicketCountLoop.Stop();
		TicketCountFinish.Play();
	}

	private IEnumerator UpdateTickets(int finalTickets, float maxValue)
	{
		TicketsLabel.text = string.Empty;
		// Counting starts only after the card reveal sets bCardsShown.
		while (!bCardsShown)
		{
			yield return 0;
		}
		float currentTickets = 0f;
		int max = 0;
		int numTickets = 0;
		max = Mathf.RoundToInt(maxValue);
		max = Mathf.Max(max, 0);
		// The slider eases toward this ratio on its own, apart from the label count.
		float sliderEndValue = (float)finalTickets / maxValue;
		string strTickets = Localization.instance.Get("AttackSummaryTickets");
		TicketsLabel.text = strTickets.Replace("%numtickets", numTickets.ToString()).Replace("%maxtickets", max.ToString());
		yield return 0;
		TicketCountLoop.Play();
		// Medals stay at 0 when no cards were used. The "+" prefix is added only for a positive
		// target.
		int targetMedals = ((!lastAttackData.AllCriticalBuildingsDestroyed) ? (-MedalManager.DefeatMedalDeltaPossible) : (-MedalManager.VictoryMedalDeltaPossible));
		if (lastAttackData.UsedCards.Count == 0)
		{
			targetMedals = 0;
		}
		int currentMedals = 0;
		string medalPrefix = string.Empty;
		if (targetMedals > currentMedals)
		{
			medalPrefix = "+";
		}
		// Also stops if the panel is deactivated mid-count.
		while (currentTickets < (float)finalTickets && base.gameObject.activeSelf)
		{
			currentTickets = Mathf.Lerp(currentTickets, finalTickets, Time.deltaTime * ticketsEaseMult);
			TicketsSlider.sliderValue = Mathf.Lerp(TicketsSlider.sliderValue, sliderEndValue, Time.deltaTime * ticketsEaseMult);
			numTickets = Mathf.RoundToInt(currentTickets);
			TicketsLabel.text = strTickets.Replace("%numtickets", numTickets.ToString()).Replace("%maxtickets", max.ToString());
			float pitch = ticketStartPitch + (ticketEndPitch - ticketStartPitch) * (currentTickets / (float)finalTickets);
			TicketCountLoop.Source.pitch = pitch;
			// Once the count rounds to the target, it snaps there so the loop condition fails. For
			// a target of 50, any value of 49.5 or more ends it.
			if (numTickets == finalTickets)
			{
				currentTickets = numTickets;
			}
			// Medals scale with the ticket progress. For 25 of 50 tickets and a target of 10
			// medals, the label shows 5.
			currentMedals = Mathf.RoundToInt(currentTickets / (float)finalTickets * (float)targetMedals);
			MedalLabel.text = medalPrefix + currentMedals;
			yield return 0;
		}
		// Sets the exact medal target even when the loop never ran, for example when finalTickets
		// is 0.
		MedalLabel.text = medalPrefix + targetMedals;
		TicketCountLoop.Stop();
		TicketCountFinish.Play();
	}

	private void PlayFinishAudioDefense(bool bCurrencyTaken, bool bPrimaryObjectiveFailed)
	{
		// A failed objective always plays defeat. Otherwise a defense with currency taken plays a
		// partial victory, and one with no currency taken plays victory.
		AudioMusicManager.MusicModes segment = AudioMusicManager.MusicModes.DEFEAT;
		if (!bPrimaryObjectiveFailed)
		{
			segment = ((!bCurrencyTaken) ? AudioMusicManager.MusicModes.VICTORY : AudioMusicManager.MusicModes.PARTIALVICTORY);
		}
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(segment);
	}

	private void PlayFinishAudio(bool bGainedCard, bool bGainedCurrency, bool bPrimaryObjectiveComplete)
	{
		// Completed objective with a card or currency gained: victory. Completed with nothing
		// gained: partial victory. Not completed but something gained: partial victory. Neither
		// completed nor gained: defeat.
		AudioMusicManager.MusicModes segment = AudioMusicManager.MusicModes.DEFEAT;
		if ((!bGainedCard && !bGainedCurrency) || bPrimaryObjectiveComplete)
		{
			if ((bGainedCard || bGainedCurrency) && bPrimaryObjectiveComplete)
			{
				segment = AudioMusicManager.MusicModes.VICTORY;
			}
			else if (bPrimaryObjectiveComplete)
			{
				segment = AudioMusicManager.MusicModes.PARTIALVICTORY;
			}
		}
		else
		{
			segment = AudioMusicManager.MusicModes.PARTIALVICTORY;
		}
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(segment);
	}

	private void CreateCardsFound()
	{
		// Started by name so OnClose can stop it with StopCoroutine by the same name.
		StartCoroutine("CreateCardsFoundImpl");
	}

	private IEnumerator CreateCardsFoundImpl()
	{
		// A one-frame wait lets DisplaySummary finish hiding the slots before the first card
		// appears.
		yield return 0;
		bCardsShown = false;
		for (int i = 0; i < CardsFound.Count; i++)
		{
			// Cards beyond the available slots are skipped. Each shown card takes 1 second, plus
			// 0.5 seconds more when it has a detail slot; two cards with details take about 3
			// seconds.
			if (i >= CardsFoundObjs.Length)
			{
				continue;
			}
			GameObject go = CardsFoundObjs[i];
			CardInfo ci = CardsFound[i];
			TweenPosition tp = CardsFoundObjs[i].GetComponent<TweenPosition>();
			// Resets the tween so the slide replays from its start each time the summary opens.
			tp.Reset();
			tp.Play(true);
			go.SetActive(true);
			go.SendMessage("OverrideCount", 1);
			go.SendMessage("SetCardRevealed", ci);
			CardSlideCue.Play();
			yield return new WaitForSeconds(1f);
			if (i >= CardDetailObjs.Length)
			{
				continue;
			}
			CardDetailObjs[i].SetActive(true);
			CardDetailObjs[i].BroadcastMessage("UpdateDetails", CardsFoundObjs[i]);
			CardSlideDing.Play();
			yield return new WaitForSeconds(0.5f);
		}
		// Releases UpdateTickets, which has been waiting for the reveal to finish.
		bCardsShown = true;
	}

	private void CreateCardsUsed()
	{
		// The grid component is fetched once and reused.
		if (gridCardsUsed == null)
		{
			gridCardsUsed = CardsUsedGridObj.GetComponent<UIGrid>();
		}
		foreach (GameObject lCurCard in lCurCards)
		{
			lCurCard.SetActive(false);
			UnityEngine.Object.Destroy(lCurCard);
		}
		lCurCards.Clear();
		GameObject gameObject = null;
		foreach (CardInfo key in CardsUsed.Keys)
		{
			// One prefab per distinct card, with its use count shown as an overlay.
			GameObject gameObject2 = NGUITools.AddChild(CardsUsedGridObj, CardUsedPrefab);
			gameObject2.SendMessage("OverrideCount", CardsUsed[key]);
			gameObject2.SendMessage("SetCardRevealed", key);
			lCurCards.Add(gameObject2);
			gameObject2.GetComponent<BoxCollider>().enabled = true;
			// Remembers the first card created so the grid can center on it after repositioning.
			if (gameObject == null)
			{
				gameObject = gameObject2;
			}
		}
		// Repositions after all children are added so the grid lays them out together.
		gridCardsUsed.Reposition();
		gridCardsUsed.GetComponent<UICenterOnChild>().CenterOnSpecificChild(gameObject);
	}

	public void DisplayDefense(ModifyCurrencyParam[] currencies, PlayerManager manager)
	{
		// Collects up to two positive currency changes in order and picks the nothing,
		// one-resource or two-resource text by how many were found.
		int[] array = new int[2];
		string[] array2 = new string[2];
		int num = 0;
		foreach (ModifyCurrencyParam modifyCurrencyParam in currencies)
		{
			if (modifyCurrencyParam.DeltaAmount > 0)
			{
				array[num] = modifyCurrencyParam.DeltaAmount;
				// The currency type's name serves as a localization key, so the text shows the
				// localized name.
				array2[num] = Localization.instance.Get(modifyCurrencyParam.CurrencyType.ToString());
				num++;
			}
		}
		string text;
		if (array[0] == 0)
		{
			text = Localization.instance.Get("DefenseSummaryBodyNothing");
		}
		else if (array[1] == 0)
		{
			text = Localization.instance.Get("DefenseSummaryBodyOneResource");
			text = text.Replace("%amount", array[0].ToString());
			text = text.Replace("%type", array2[0]);
			// The "defense_fail" placement is sent only in the one-resource case.
			PlayHavenEventHandler.PlayHavenPlacement("defense_fail");
		}
		else
		{
			text = Localization.instance.Get("DefenseSummaryBodyTwoResource");
			text = text.Replace("%amount0", array[0].ToString()).Replace("%type0", array2[0]).Replace("%amount1", array[1].ToString())
				.Replace("%type1", array2[1]);
		}
		DescriptionLabel.text = text;
	}

	private void OnClose()
	{
		UberNet.PutEventExternal("PanelCombatSummary.OnClose", string.Empty);
		// Reverses the hand hiding done in DisplayImpl.
		GameObject.Find("Player").BroadcastMessage("SetHandHidden", false);
		TicketCountLoop.Stop();
		// Marks the reveal as finished so the panel doesn't keep a waiting state.
		bCardsShown = true;
		// CardsFound is the same list object passed to Display, so the caller's list is emptied
		// too.
		CardsFound.Clear();
		SetLeagueTicketInfo(false);
		CameraMovementEnd();
		// Stops a reveal still in progress; it works only because the coroutine was started by
		// name.
		base.StopCoroutine("CreateCardsFoundImpl");
		foreach (GameObject createdCard in CreatedCards)
		{
			NGUITools.Destroy(createdCard);
		}
		CreatedCards.Clear();
		GameObject[] array = CardDetailObjs;
		foreach (GameObject gameObject in array)
		{
			gameObject.SetActive(false);
		}
		array = CardsFoundObjs;
		foreach (GameObject gameObject2 in array)
		{
			gameObject2.SetActive(false);
		}
		GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.BASE);
		// The panel is deactivated before the experience UI is shown again.
		base.gameObject.SetActive(false);
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
	}

	private void EnableCardTouch(UITweener tweener)
	{
		// Turns on the collider of the object the tweener drives, so that card responds to touch.
		tweener.gameObject.collider.enabled = true;
	}

	private IEnumerator CameraMovementStart()
	{
		initialFOV = UnityEngine.Camera.main.fieldOfView;
		TweenCamFOV(TargetFOV);
		initalCameraRot = UnityEngine.Camera.main.transform.rotation;
		initialCamPos = UnityEngine.Camera.main.transform.position;
		// Takes the flat direction from the camera to the focus object by matching heights, then
		// places the camera TargetCamDistFromFocus back along it at height TargetCamY. For a
		// camera at (0,30,-20) and focus at the origin with the defaults, the target is
		// (0,25,-10), looking along (0,-40,10).
		Vector3 initV = initialCamPos;
		initV.y = CameraFocusObj.transform.position.y;
		initV = CameraFocusObj.transform.position - initV;
		Vector3 nV = Vector3.Normalize(initV) * TargetCamDistFromFocus;
		Vector3 pos = CameraFocusObj.transform.position - nV;
		pos.y = TargetCamY;
		TweenCamPos(pos);
		Vector3 v = CameraFocusObj.transform.position + TargetCamRotMod - pos;
		Quaternion q = Quaternion.identity;
		q.SetLookRotation(v);
		targCamRot = q;
		TweenCamRot(targCamRot);
		// After the camera tween finishes, the focus object starts a slow looping turn.
		yield return new WaitForSeconds(CamTime);
		TweenCamFocusRot(false);
	}

	private void CameraMovementEnd()
	{
		TweenCamFOV(initialFOV);
		TweenCamRot(initalCameraRot);
		TweenCamPos(initialCamPos);
		// Snaps the focus object back to zero rotation over 0.5 seconds once, ending the looping
		// turn.
		TweenCamFocusRot(true);
	}

	private void TweenCamFocusRot(bool reset)
	{
		// Without reset, rotates toward a 180-degree yaw over 60 seconds and loops. With reset, it
		// returns to identity in half a second, once.
		Quaternion to = Quaternion.Euler(new Vector3(0f, 180f, 0f));
		float duration = 60f;
		if (reset)
		{
			to = Quaternion.Euler(Vector3.zero);
			duration = 0.5f;
		}
		TweenRotation tweenRotation = TweenRotation.Begin(CameraFocusObj, duration, to);
		tweenRotation.style = ((!reset) ? UITweener.Style.Loop : UITweener.Style.Once);
	}

	private void TweenCamFOV(float targFOV)
	{
		// FOV, rotation and position tweens all take CamTime with ease-in-out, so they move
		// together.
		TweenFOV tweenFOV = TweenFOV.Begin(UnityEngine.Camera.main.gameObject, CamTime, targFOV);
		tweenFOV.method = UITweener.Method.EaseInOut;
	}

	private void TweenCamRot(Quaternion targetRot)
	{
		TweenRotation tweenRotation = TweenRotation.Begin(UnityEngine.Camera.main.gameObject, CamTime, targetRot);
		tweenRotation.method = UITweener.Method.EaseInOut;
	}

	private void TweenCamPos(Vector3 targetPos)
	{
		TweenPosition tweenPosition = TweenPosition.Begin(UnityEngine.Camera.main.gameObject, CamTime, targetPos);
		tweenPosition.method = UITweener.Method.EaseInOut;
	}

	private void OnEscape()
	{
		// Escape does nothing while the tutorial is on rails. Otherwise the first press moves from
		// the result banner to the summary, and the next press closes the panel.
		if (!TutorialManager.instance.IsOnRails())
		{
			if (VictorySubObj.activeInHierarchy || DefeatSubObj.activeInHierarchy)
			{
				OnSummaryClick();
			}
			else if (SummarySubObj.activeInHierarchy)
			{
				OnClose();
			}
		}
	}
}
