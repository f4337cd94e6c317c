/*
 * Runs the player's attack flows: matchmade or targeted multiplayer attacks, self-attacks, NPC
 * base attacks, NPC defense missions and challenge attacks. It also holds the player's super units
 * and applies the results that come back from a battle. Each flow runs as a coroutine. It shows a
 * transition, saves the player, and waits for that save to finish, which it detects through the
 * bWaitingForSave flag that Serialize clears and through UberNet.performingSaveCount. It then
 * builds an AttackArmyData and sends it by message to the "AttackingPlayer" object. Battle results
 * arrive through ReceiveAttackCompletionData and are held until LoadComplete consumes and clears
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArmyManager : MonoBehaviour, ISerializable
{
	/// <summary>
	/// Battle result held between ReceiveAttackCompletionData and LoadComplete;
	/// ApplySuperUnitChanges only has an effect while this is set.
	/// </summary>
	private AttackingArmyManager.AttackArmyData ReturnedAttackData;
	/// <summary>
	/// Set before a save is requested; Serialize clears it, so polling loops use it to know the
	/// save's serialization has reached this component.
	/// </summary>
	private bool bWaitingForSave = false;
	public List<SuperUnit> SuperUnits;

	public event System.Action OnAttackStart;

	/// <summary>
	/// The default cost for attacking.
	/// </summary>
	public ModifyCurrencyParam DefaultMultiplayerAttackCost;

	/// <summary>
	/// The cost for matchmade multiplayer attack.
	/// </summary>
	public ModifyCurrencyParam MultiplayerAttackCost
	{
		// Uses the cost of the player's current leaderboard division, or
		// DefaultMultiplayerAttackCost when no division is returned.
		get
		{
			LeaderboardDivisionManager.Division division = LeaderboardDivisionManager.GetDivision();
			if (division == null)
				return DefaultMultiplayerAttackCost;

			return division.BattleCost;
		}
	}

	public string ArmyAvatar;
	public string ArmyAvatarQuote;

	public string SerializedName { get { return "ArmyManager"; } }

	void Awake()
	{
		// Replaces whatever list the object held with an empty one, so units come only from
		// AddSuperUnit or deserialization.
		SuperUnits = new List<SuperUnit>();
	}

	private AttackingArmyManager.AttackArmyData GenerateAttackData()
	{
		AttackingArmyManager.AttackArmyData data = new AttackingArmyManager.AttackArmyData();

		// Recorded so LoadComplete can pay out this division's BattleReward after a won player
		// attack.
		data.activeDivision = LeaderboardDivisionManager.GetDivision();

		// Copies the list entries into the attack data, so later changes to SuperUnits do not
		// alter the list sent into battle.
		foreach (SuperUnit unit in SuperUnits)
			data.SuperUnits.Add(unit);

		GameObject buildingContainerGo = GameObject.Find("BuildingContainer");
		// Components under "BuildingContainer" that handle AddFreeCards get the data's
		// MasteryBonusCards collection; with DontRequireReceiver, a missing handler is not an
		// error.
		buildingContainerGo.BroadcastMessage("AddFreeCards", data.MasteryBonusCards, SendMessageOptions.DontRequireReceiver);

		return data;
	}

	/// <summary>
	/// Guards against starting a second matchmake while one is running; the coroutine resets it
	/// when it ends.
	/// </summary>
	private bool MatchmakeInProgress = false;

	// initiate a multiplayer attack with the next player
	public void InitiateAttackMatchmake(bool bFromAttack = false)
	{
		if (MatchmakeInProgress)
			return;

		// A call from attack mode skips the affordability check; otherwise nothing starts when the
		// player cannot pay MultiplayerAttackCost.
		if (bFromAttack || MultiplayerAttackCost.CanSpend())
		{
			MatchmakeInProgress = true;
			StartCoroutine(InitiateAttackMatchmakeImpl("", bFromAttack)); // need to do it this way so as to allow buttons to return execution flow
		}
		return;
	}

	// initiate a multiplayer attack with a specific player uberid
	public void InitiateAttackLanritro(string lanritroId)
	{
		if (MatchmakeInProgress)
			return;

		MatchmakeInProgress = true;
		// No cost check is made here, and the non-empty id makes the coroutine treat this attack
		// as free.
		StartCoroutine(InitiateAttackMatchmakeImpl(lanritroId));
	}

	private void LockAttackUI(bool bLock)
	{
		GameObject uiReferences = GetComponent<UIPanelReferences>().AttackUI;
		uiReferences.BroadcastMessage("LockAttackUI", bLock);
	}

	private void CloseAttackUI()
	{
		GameObject uiReferences = GetComponent<UIPanelReferences>().AttackUI;
		uiReferences.BroadcastMessage("CloseAttackUI", SendMessageOptions.DontRequireReceiver);
	}

	private void AbortNextAttack()
	{
		GameObject playerGo = GameObject.Find("Player");
		playerGo.BroadcastMessage("ReturnFromAttack");
		return;
	}

	/// <summary>
	/// An empty uberid means matchmaking, and only then is the attack charged. bFromAttackMode
	/// means the call comes from inside an attack. In that case the existing attack data is reused,
	/// no save is done, and no transition or dialog is shown.
	/// </summary>
	private IEnumerator InitiateAttackMatchmakeImpl(string uberid, bool bFromAttackMode = false)
	{
		Coroutine transitionCoroutine = null;
		if (!bFromAttackMode)
			transitionCoroutine = StartCoroutine(GetComponent<PlayerManager>().ShowAttackTransitionUI(string.Empty, string.Empty));

		PanelBattleIntro.SetAttacking();
		PanelBattleIntro.SetDefaultTargetSprite();

		// Only matchmade attacks, where no specific target id is given, are charged.
		bool hasCost = (uberid == string.Empty);

		if (!bFromAttackMode)
			PanelBlockingDialog.OpenLocalized("MatchmakeStart");

		BroadcastMessage("LockAttackUI", true);

		UberNet.AttackClosestMatchingPlayerResult matchmakeResult = new UberNet.AttackClosestMatchingPlayerResult();

		if (!string.IsNullOrEmpty(uberid))
			yield return StartCoroutine(UberNet.AttackPlayer(uberid, matchmakeResult));
		else
		{
			// At most two searches are made: first excluding recent targets, then with the recent
			// list cleared if the first search found nobody.
			bool bRetry = true;

			SavedDefenseData defenseComp = GetComponent<SavedDefenseData>();

			while (bRetry)
			{
				yield return StartCoroutine(UberNet.AttackClosestMatchingPlayer(matchmakeResult, defenseComp.RecentAttackIds));

				if (!string.IsNullOrEmpty(matchmakeResult.TargetUberId)) // if we found a real player
				{
					// Remembered so the next matchmake excludes this target on its first search.
					defenseComp.AddAttackId(matchmakeResult.TargetUberId);
					bRetry = false;
				}
				else if (defenseComp.RecentAttackIds.Count > 0) // if search failed listed recent is list was normal
					defenseComp.RecentAttackIds.Clear(); // try again using full list
				else // if search failed and the list was already full
					bRetry = false;
			}
		}

		// this is the fail case, can't find anyone
		if (matchmakeResult.TargetUberId == null || matchmakeResult.TargetUberId == string.Empty)
		{
			// On failure inside an attack, the player is returned from the attack; otherwise the
			// transition and the matchmaking dialog are closed.
			Debug.Log("Unable to find a match");
			BroadcastMessage("LockAttackUI", false);
			if (bFromAttackMode)
				AbortNextAttack();
			else
			{
				StartCoroutine(GetComponent<PlayerManager>().HideAttackTransitionUI());
				PanelBlockingDialog.Close("MatchmakeStart");
			}
		}
		else
		{
			UberNet.MembershipInfoResponse mi = new UberNet.MembershipInfoResponse();
			yield return StartCoroutine(UberNet.GetClanMembershipData(mi, matchmakeResult.TargetUberId, true));
			string clanNm = string.Empty;
			// Only the first membership entry supplies the clan name; with none it stays empty.
			if (mi.Membership != null && mi.Membership.Count > 0)
				clanNm = mi.Membership[0].ClanName;

			PanelBattleIntro.SetTargetStrings(matchmakeResult.DisplayName, string.Empty, clanNm, null, null);

			// The transition started at the top must finish before the attack data is built and
			// sent.
			if (transitionCoroutine != null)
				yield return transitionCoroutine;

			SendMessage("UpdateRevenge", matchmakeResult.TargetUberId);

			// In attack mode the data already held by the AttackingArmyManager is reused instead
			// of generating new data.
			AttackingArmyManager.AttackArmyData attackData = (!bFromAttackMode) ? GenerateAttackData() : GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().AttackData;

			if (!bFromAttackMode)
				bWaitingForSave = true;

			if (hasCost)
			{
				if (!bFromAttackMode)
					BroadcastMessage("SpendCurrency", MultiplayerAttackCost);
				else
				{
					// Inside an attack the cost is taken from the server "TK" balance directly,
					// using the negated DeltaAmount of the current cost.
					UberNet.ModifyServerCurrency("TK", -MultiplayerAttackCost.DeltaAmount);
					UberNet.CoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("TK", -MultiplayerAttackCost.DeltaAmount));
				}
			}

			if (!bFromAttackMode)
			{
				GetComponent<PlayerManager>().Save();
				PanelBlockingDialog.OpenLocalized("AttackSaving");

				// Ends once Serialize has run for the save started above and cleared
				// bWaitingForSave.
				while (bWaitingForSave)
					yield return 0;

				// Then waits until no save is still being performed.
				while (UberNet.performingSaveCount > 0)
					yield return 0;

				PanelBlockingDialog.OpenLocalized("AttackLoading");
			}

			UberNet.BoolWrapper success = new UberNet.BoolWrapper();
			yield return StartCoroutine(GetComponent<PlayerManager>().PrepareAttackMatchmake(success));

			PanelBlockingDialog.Close("AttackLoading");
			// Target fields are only written into the attack data after preparation succeeds.
			if (success.val)
			{
				attackData.BaseDisplayName = matchmakeResult.DisplayName;
				attackData.BaseUberId = matchmakeResult.TargetUberId;
				attackData.BaseClanName = clanNm;

				GameObject attackingPlayerGo = GameObject.Find("AttackingPlayer");
				attackingPlayerGo.BroadcastMessage("ReceiveAttackData", attackData);

				BroadcastMessage("EnablePlayer", false);
				BroadcastMessage("LockAttackUI", false);
				BroadcastMessage("CloseAttackUI");

				// Recording starts only after the attacking player has received the data and this
				// player is disabled.
				ReplayManager.instance.BeginRecording();

				if (OnAttackStart != null)
					OnAttackStart();
			}
			else
			{
				// un-shield the player
				UberNet.AddShieldToAttackTarget(this, -1);
				StartCoroutine(UberNet.EndAttack());
				BroadcastMessage("LockAttackUI", false);
				StartCoroutine(PanelConfirmDialog.OpenLocalized("AttackErrorUnexpected", null));
			}
		}

		// Reached on every path through the coroutine, allowing the next attack to start.
		MatchmakeInProgress = false;
	}
    	
	// attack yourself to try your base defenses
    public void InitiateAttackSelf()
    {
    	// Runs synchronously with no wait for the save, unlike the other flows.
    	GetComponent<PlayerManager>().Save();
		AttackingArmyManager.AttackArmyData attackData = GenerateAttackData();
		GetComponent<PlayerManager>().PrepareAttackSelf();
		
		GameObject attackingPlayerGo = GameObject.Find("AttackingPlayer");
		attackingPlayerGo.BroadcastMessage("ReceiveAttackData", attackData);
		
		BroadcastMessage("EnablePlayer", false);
		BroadcastMessage("CloseAttackUI");
    }
	
	/// <summary>
	/// The flow is save, wait for the save, wait for the transition, then prepare. The UI is locked
	/// only while waiting. Failure to prepare the NPC base shows an error dialog and sends no
	/// attack data.
	/// </summary>
	private IEnumerator AttackNPCBaseImpl(NPCBaseManager.BaseData target)
	{
		PanelBattleIntro.SetAttacking();

		Coroutine transitionCoroutine = StartCoroutine(GetComponent<PlayerManager>().ShowAttackTransitionUI(target.LocalizedName, target.LocalizedDesc));
		PanelBattleIntro.SetTargetTexture(target.Portrait);

		bWaitingForSave = true;
		GetComponent<PlayerManager>().Save();
		BroadcastMessage("LockAttackUI", true);

		while (bWaitingForSave)
			yield return 0;

		while (UberNet.performingSaveCount > 0)
			yield return 0;

		yield return transitionCoroutine;

		BroadcastMessage("LockAttackUI", false);

		AttackingArmyManager.AttackArmyData attackData = GenerateAttackData();
		// LoadComplete later reads this to record looted buildings and fire level events.
		attackData.NPCBaseData = target;
		if (GetComponent<PlayerManager>().PrepareAttackNPC(target))
		{
			GameObject AttackingPlayer = GameObject.Find("AttackingPlayer");
			// The display name is the localized text for the base's BaseName.
			attackData.BaseDisplayName = Localization.instance.Get(target.BaseName);
			attackData.BaseClanName = string.Empty;
			AttackingPlayer.BroadcastMessage("ReceiveAttackData", attackData);
			AttackingPlayer.BroadcastMessage("BeginAttackNPC");

			AttackingPlayer.BroadcastMessage("UpdateNPCResources", target);
			BroadcastMessage("EnablePlayer", false);
			BroadcastMessage("CloseAttackUI");
			UberNet.PutEventExternal("StartNPCAttack." + target.BaseName, "Started Mission " + attackData.BaseDisplayName, null);
		}
		else
		{
			BroadcastMessage("LockAttackUI", false);
			StartCoroutine(PanelConfirmDialog.Open("Error", "Invalid base data", "ok"));

		}
	}
	
    private void AttackNPCBase(NPCBaseManager.BaseData target)
    {
    	// Clears any text left from a previous target before the NPC flow sets its own.
    	PanelBattleIntro.SetTargetStrings(string.Empty, string.Empty, string.Empty, null, null);
    	StartCoroutine(AttackNPCBaseImpl(target));
    }

	/// <summary>
	/// Follows the same save-and-wait order as the NPC attack. The data goes to the attacking
	/// player as defense data via ReceiveDefenseData, and then "NPCDefenseData" is told to start
	/// the mission.
	/// </summary>
	private IEnumerator DefendFromNPCImpl(NPCDefenseData.NPCDefenseMission mission)
	{
		PanelBattleIntro.SetAttacking();

		Coroutine transitionCoroutine = StartCoroutine(GetComponent<PlayerManager>().ShowAttackTransitionUI(mission.DisplayName, mission.LocalizedDesc));

		PanelBattleIntro.SetTargetTexture(mission.Portrait);

		bWaitingForSave = true;
		GetComponent<PlayerManager>().Save();
		BroadcastMessage("LockAttackUI", true);

		while (bWaitingForSave)
			yield return 0;

		while (UberNet.performingSaveCount > 0)
			yield return 0;

		yield return transitionCoroutine;

		BroadcastMessage("LockAttackUI", false);

		AttackingArmyManager.AttackArmyData attackData = GenerateAttackData();
		attackData.DefenseMission = mission;
		if (GetComponent<PlayerManager>().PrepareNPCDefense())
		{
			GameObject AttackingPlayer = GameObject.Find("AttackingPlayer");
			attackData.BaseDisplayName = mission.DisplayName;
			attackData.BaseClanName = string.Empty;
			AttackingPlayer.BroadcastMessage("ReceiveDefenseData", attackData);

			BroadcastMessage("EnablePlayer", false);
			BroadcastMessage("CloseAttackUI");
			UberNet.PutEventExternal("StartNPCDefense." + mission.internalName, "Started Mission " + mission.internalName, null);

			GameObject.Find("NPCDefenseData").SendMessage("InitMission", mission);
		}
		else
		{
			BroadcastMessage("LockAttackUI", false);
			StartCoroutine(PanelConfirmDialog.Open("Error", "Invalid base data", "ok"));

		}
	}

	public void DefendFromNPC(NPCDefenseData.NPCDefenseMission mission)
	{
		StartCoroutine(DefendFromNPCImpl(mission));
	}

	/// <summary>
	/// A null key skips downloading the challenge and counts as a successful load, which is how the
	/// debug entry point uses it. The download runs at the same time as the save and the
	/// transition, and all three are awaited before preparing. success, if given, reports the
	/// outcome.
	/// </summary>
	public IEnumerator AttackChallengeBaseImpl(ChallengeManager.ChallengeData cd, string key, UberNet.BoolWrapper success = null)
	{
		PanelBattleIntro.SetAttacking();
		PanelBattleIntro.SetTargetStrings(string.Empty, string.Empty, string.Empty, null, null);
		Coroutine transitionCoroutine = StartCoroutine(GetComponent<PlayerManager>().ShowAttackTransitionUI(cd.ChallengeName, string.Empty));

		// Portrait choice: a non-empty sprite name wins, then a texture, then the default sprite.
		if (cd.SpritePortraitName != string.Empty)
			PanelBattleIntro.SetTargetSprite(cd.SpritePortraitName);
		else if (cd.Portrait != null)
			PanelBattleIntro.SetTargetTexture(cd.Portrait);
		else
			PanelBattleIntro.SetDefaultTargetSprite();
            
		bWaitingForSave = true;
		GetComponent<PlayerManager>().Save();
		BroadcastMessage("LockAttackUI", true);
		Coroutine loadChallengeCR = null;
		UberNet.BoolWrapper loadChalSucceed = new UberNet.BoolWrapper();
		if (key != null)
			loadChallengeCR = StartCoroutine(ChallengeManager.instance.LoadChallenge(key, loadChalSucceed));
		else
			loadChalSucceed.val = true;

		while (bWaitingForSave)
			yield return 0;

		while (UberNet.performingSaveCount > 0)
			yield return 0;


		yield return transitionCoroutine;
		// Waiting on the download only after the save and the transition lets them overlap.
		if (loadChallengeCR != null)
			yield return loadChallengeCR;

		BroadcastMessage("LockAttackUI", false);

		if (!loadChalSucceed.val)
		{
			StartCoroutine(PanelConfirmDialog.OpenLocalized("DialogChallengeLoadFail", null));
			UberNet.PutEventExternal("AttackError.DownloadChallengeFail", string.Empty);
			if (success != null)
				success.val = false;
		}
		else
		{

			AttackingArmyManager.AttackArmyData attackData = GenerateAttackData();
			if (GetComponent<PlayerManager>().PrepareAttackChallenge(cd))
			{
				GameObject AttackingPlayer = GameObject.Find("AttackingPlayer");
				attackData.BaseDisplayName = Localization.instance.Get(cd.ChallengeName);
				attackData.BaseClanName = string.Empty;
				AttackingPlayer.BroadcastMessage("ReceiveAttackData", attackData);
				AttackingPlayer.BroadcastMessage("BeginAttackChallenge");

				BroadcastMessage("EnablePlayer", false);
				BroadcastMessage("CloseAttackUI");
				UberNet.PutEventExternal("StartChallengeAttack." + cd.SaveData.key, string.Empty);
				if (success != null)
					success.val = true;
			}
			else
			{
				BroadcastMessage("LockAttackUI", false);
				StartCoroutine(PanelConfirmDialog.Open("Error", "Invalid base data", "ok"));
				if (success != null)
					success.val = false;
			}
		}
	}
	private void AttackChallengeBaseDebug(ChallengeManager.ChallengeData cd)
	{
		StartCoroutine(AttackChallengeBaseImpl(cd, null));
	}

	private void AttackChallengeBase(ChallengeManager.ChallengeData cd, string key)
	{
		StartCoroutine(AttackChallengeBaseImpl(cd, key));
	}

	/// <summary>
	/// Results are ignored in replay and defending modes, so only the player's own attacks are
	/// applied.
	/// </summary>
	void ReceiveAttackCompletionData(AttackingArmyManager.AttackArmyData attackData)
	{
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY ||
			PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
			return;

		ReturnedAttackData = attackData;
	}

	void LoadComplete()
	{
		if (ReturnedAttackData != null)
		{
			// Becomes true if any building was looted, and each looted entry's cards are given to
			// the inventory.
			bool bGotCards = false;
			var cardInv = GetComponent<CardInventory>();
			foreach (var lootedCards in ReturnedAttackData.LootedBuilding.Values)
			{
				bGotCards = true;
				cardInv.GiveCards(lootedCards);
			}
			// A non-empty BaseUberId marks a player target, so division rewards are paid only for
			// a full win against a real player.
			if (ReturnedAttackData.AllCriticalBuildingsDestroyed && !string.IsNullOrEmpty(ReturnedAttackData.BaseUberId))
			{
				if (ReturnedAttackData.activeDivision != null)
				{
					foreach (ModifyCurrencyParam mcp in ReturnedAttackData.activeDivision.BattleReward)
					{
						SendMessage("ModifyCurrency", mcp);
					}
				}
			}
			if (ReturnedAttackData.NPCBaseData != null)
			{
				// Update the avilabe looted buildings
				foreach (int bi in ReturnedAttackData.LootedBuilding.Keys)
				{
					if (!ReturnedAttackData.NPCBaseData.LootedBuildings.Contains(bi))
						ReturnedAttackData.NPCBaseData.LootedBuildings.Add(bi);
				}

				// Fire off placement events
				if (bGotCards && ReturnedAttackData.AllCriticalBuildingsDestroyed)
				{
					PlayHavenEventHandler.PlayHavenPlacement("level_complete");

					if (!TransactionHistoryManager.BoughtConversionPack)
					{
						int level = 0;
						// The "SP" prefix is stripped from the base name and the rest parsed as a
						// number; for example "SP3" gives 3 and fires
						// "level_complete_4_no_conv_pack". Names that do not parse fire nothing.
						if (int.TryParse(ReturnedAttackData.NPCBaseData.BaseName.Replace("SP", string.Empty), out level))
						{
							PlayHavenEventHandler.PlayHavenPlacement("level_complete_" + (level + 1) + "_no_conv_pack");
						}
					}
				}

				else if (!ReturnedAttackData.AllCriticalBuildingsDestroyed && ReturnedAttackData.UsedCards.Count > 0)
				{
					PlayHavenEventHandler.PlayHavenPlacement("level_failed");
				}
			}
			else
			{
				// Player-attack events fire only if cards were used, so an attack where nothing
				// was deployed sends no placement.
				if (ReturnedAttackData.UsedCards.Count > 0)
				{
					if (ReturnedAttackData.AllCriticalBuildingsDestroyed)
					{
						PlayHavenEventHandler.PlayHavenPlacement("mp_win");
					}
					else
					{
						PlayHavenEventHandler.PlayHavenPlacement("mp_attack_fail");
					}
				}
			}
		}
		// Cleared on every call, so a result is applied at most once.
		ReturnedAttackData = null;
	}

	/// <summary>
	/// Sets the layer on the unit and, recursively, on every descendant transform.
	/// </summary>
	private void SetUnitLayer(Transform unit, int newLayer)
	{
		unit.gameObject.layer = newLayer;
		foreach (Transform child in unit)
		{
			SetUnitLayer(child, newLayer);
		}
	}

	private void EnablePlayer(bool bEnable)
	{
		// Disabling this component stops its Unity update callbacks while the player is in battle.
		this.enabled = bEnable;
	}

	#region ISerializable implementation

	public bool Serialize(ISerializeContext ctx)
	{
		bool bOkay = true;

		// shouldn't have to reset but just in case
		bWaitingForSave = false;
		IList<SuperUnit> su = SuperUnits;
		bOkay &= ctx.SerializeObjectList<SuperUnit>("SuperUnits", ref su, CreateSuperUnit);
		// When reading in, the avatar fields are nulled first so they hold only what this load
		// supplies.
		if (ctx.SerializeMode == ESerializeMode.IN)
		{
			ArmyAvatar = null;
			ArmyAvatarQuote = null;
		}
		ctx.SerializeValue<string>("Avatar", ref ArmyAvatar, false);
		ctx.SerializeValue<string>("AvatarQuote", ref ArmyAvatarQuote, false);

		return bOkay;
	}

	public bool SerializedDataMissingIsError { get { return true; } }

	public bool CanSerializeOut { get { return true; } }

	#endregion

	/// <summary>
	/// Factory for deserializing the super unit list; the index is ignored.
	/// </summary>
	private SuperUnit CreateSuperUnit(int index)
	{
		return new SuperUnit();
	}

	public void AddSuperUnit(SuperUnit unit)
	{
		SuperUnits.Add(unit);
	}

	public void ApplySuperUnitChanges()
	{
		if (ReturnedAttackData == null)
			return;

		// Each returned unit applies its changes to the owned unit with the same
		// SerializedReferenceId; the argument is null if there is no match.
		foreach (var unit in ReturnedAttackData.SuperUnits)
		{
			unit.ApplyChanges(SuperUnits.Find(s => s.SerializedReferenceId == unit.SerializedReferenceId));
		}
	}

	public SuperUnit GetSuperUnitById(int id)
	{
		return SuperUnits.Find(s => s.UnitId == id);
	}

	public bool HasSuperUnit(CardInfo ci)
	{
		foreach (var s in SuperUnits)
		{
			// A card matches when it is the same card as a unit's CardPrefabSpawn.
			if (s.CardPrefabSpawn == ci)
				return true;
		}

		return false;
	}

	public int GetNextSuperUnitId()
	{
		// Returns one more than the highest id, or 0 for an empty list; for example ids 0 and 3
		// give 4.
		int highestId = -1;
		foreach (var su in SuperUnits)
		{
			if (su.UnitId > highestId)
				highestId = su.UnitId;
		}

		return highestId + 1;
	}

	public SuperUnit GetNextSuperUnit(int id)
	{
		// Wraps around: with 3 units, the last unit's next is index 0. An unknown id gives index
		// 0. An empty list throws on the modulo by zero.
		int index = (SuperUnits.FindIndex(s => s.UnitId == id) + 1) % SuperUnits.Count;
		return SuperUnits[index];
	}

	public SuperUnit GetPrevSuperUnit(int id)
	{
		// An id at index 0 gives -1, and an unknown id gives -2; both wrap to the last unit. With
		// an empty list, the index -1 is out of range.
		int index = (SuperUnits.FindIndex(s => s.UnitId == id) - 1);

		if (index < 0)
			index = SuperUnits.Count - 1;

		return SuperUnits[index];
	}
}
