/*
 * Runs the attack screen: single-player pages of NPC bases, a multiplayer tab with ticket cost and
 * stats, and avatar unlocking for the selected base. DisplayAttackUI must run first, because it
 * caches the ArmyManager and NPCBaseManager that the page, count and navigation methods read.
 * Bases are grouped ten to a page, so base index i lives on page i / 10 and its checkbox is kept
 * at SinglePlayerBaseButtons[i]. SelectBase sets SelectedBase, which the description toggles,
 * next/previous navigation and the avatar methods all read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AttackUI : MonoBehaviour {
	[Serializable]
	public class SinglePlayerPage {
		public GameObject PageObj;
		public GameObject ActiveObj;
		public GameObject LockObj;
		/// <summary>
		/// Total looted buildings across all bases needed to unlock this page. CanUsePage compares
		/// it with iLootedCards.
		/// </summary>
		public int LootedCardsNeeded;
		public GameObject NotEnoughCardsObj;
	}
	
	private GameObject goAttackSPGrid;
	private UIGrid uigAttackSPGrid;
	
	private ArmyManager armyManager;
	private NPCBaseManager npcBaseManager;
	
	public SinglePlayerPage[] SinglePlayerPages;
	public UICheckbox[] SinglePlayerButtons;
	/// <summary>
	/// Indexed by global base index (page * 10 + child position) and filled as SetActivePage binds
	/// each page. It holds up to 50 bases.
	/// </summary>
	private UICheckbox[] SinglePlayerBaseButtons = new UICheckbox[50];

	public GameObject MultiplayerContainer;
	public GameObject SingleplayerContainer;

	public UILabel BaseNameLabel;
	public UILabel BaseDescLabel;
	public UILabel BaseNumLabel;

	private NPCBaseManager.BaseData SelectedBase;

	/// <summary>
	/// Sum of looted buildings over every base, not capped per base. SetNumLootedCards sets it.
	/// </summary>
	private int iLootedCards;
	/// <summary>
	/// Stays -1 until SetSinglePlayerPanel first runs.
	/// </summary>
	private int currentPanelIndex = -1;
	
	public UICheckbox SinglePlayerButton;
	public UICheckbox MultiPlayerButton;
	
	public GameObject AttackSelfButton;
	
	/// <summary>
	/// These two flags pick the text SelectBase writes into BaseDescLabel. The description wins if
	/// both are set.
	/// </summary>
	private bool bShowDesc = true;
	private bool selectedFirstBase = false;
	
	/// <summary>
	/// Base index whose checkbox gets checked when its page is bound. It is reset to -1 after use,
	/// so it fires once.
	/// </summary>
	private int autoSelectIndex;

	private bool bShowStrategies = false;

	public PanelAttackList attackList;
	public UILabel MultiplayerPriceLabel;
	public GameObject MultiplayerNotEnoughTickets;
	public ModifyCurrencyParam MultiplayerTicketCost;
	public UIButton AttackEnemyButton;
	
	public GameObject DefenseList;

	public UITexture PortraitTexture;

	public UILabel SetAvatarLabel;
	public UILabel UnlockAvatarCost;
	public GameObject UnlockAvatarCostObject;
	public UIButton UnlockAvatarButton;

	public UILabel MPStatLblAttacksWon;
	public UILabel MPStatLblSuccessfulDef;
	public UILabel MPStatLblTicketsStolen;
	public UILabel MPStatLblTowersDestroyed;
	public UILabel MPStatLblToyCardsPlayed;
	public UILabel MPStatLblMedals;

	public void DisplayAttackUI() {
		DefenseList.SetActive(false);
		UberNet.PutEventExternal("UI.Battle.Open");
		GameObject.Find("Player").GetComponent<DailyRewardManager>().HideUI();
		// The self-attack button stays only in debug builds.
		if(!Debug.isDebugBuild) {
			AttackSelfButton.SetActive(false);
		}

		gameObject.SetActive(true);
		GameObject player = GameObject.Find("Player");
		if (armyManager == null) {
			armyManager = player.GetComponent<ArmyManager>();
		}
		
		if (npcBaseManager == null) {
			npcBaseManager = player.GetComponent<NPCBaseManager>();
		}
		
		int i;
		// Finds the first base with no looted buildings, or base 0 if every base has some. With
		// bases 0–3 looted, i ends at 4: page 0, mission label "5".
		for (i = 0; i < npcBaseManager.Bases.Length; i++) {
			NPCBaseManager.BaseData bd = npcBaseManager.Bases[i];
			//Find first base with zero looted cards
			if (bd.LootedBuildings.Count < 1) {
				break;
			}
		}
		if(i >= npcBaseManager.Bases.Length) {
			i = 0;
		}
		autoSelectIndex = i;
		SinglePlayerButtons[i / 10].isChecked = true;
		
		SelectBase(player.GetComponent<NPCBaseManager>().Bases[i].BaseName, (i + 1).ToString());
		
		
		// Each tab shows the cards on its page out of 30, which is ten bases capped at three each.
		for (i = 0; i < SinglePlayerButtons.Length; i++) {
			UILabel l = SinglePlayerButtons[i].GetComponentInChildren<UILabel>();
			if (l != null) {
				SinglePlayerButtons[i].GetComponentInChildren<UILabel>().text = GetCardsInPage(i) + "/30";
			}
		}
		
		// The looted total must be set before SetSinglePlayerPages, because CanUsePage reads it.
		SetNumLootedCards();
		SetSinglePlayerPages();
		SetMPAttackButton();
		SetMPStats();

		var division = LeaderboardDivisionManager.GetDivision();
		if (division != null) {
			// The icon is created under LeagueLoc and destroyed again in CloseAttackUI.
			leagueIcon = NGUITools.AddChild(LeagueLoc, division.IconPrefab, false);
			if (leagueIcon != null) {
				leagueIcon.BroadcastMessage("SetLeagueNumber", LeaderboardDivisionManager.GetDivisionString());
			}
		}
		LeagueLabel.text = LeaderboardDivisionManager.GetDivisionNameString();
  }

  /// <summary>
  /// A back press closes the defense history first, and a second press closes the whole screen.
  /// </summary>
  private void OnEscape() {
    if (DefenseList.activeSelf) {
		CloseDefenseHistory();
	}
	else {
		CloseAttackUI();
	}
  }

  private void OnUIUnlock() {
    SetMPAttackButton();
  }

	/// <summary>
	/// Enables the multiplayer attack only if the player can spend the cost. The currency component
	/// is picked by using the cost's currency type as an index.
	/// </summary>
	private void SetMPAttackButton() {
		GameObject player = GameObject.Find("Player");
		ModifyCurrencyParam cost = player.GetComponent<ArmyManager>().MultiplayerAttackCost;
		GameCurrencyComponent currency = player.GetComponent<PlayerManager>().CurrencyComponents[(int)cost.CurrencyType];
		
		if (currency.CanSpend(cost)) {
			AttackEnemyButton.isEnabled = true;
			MultiplayerNotEnoughTickets.SetActive(false);
		}
		else {
			AttackEnemyButton.isEnabled = false;
			MultiplayerNotEnoughTickets.SetActive(true);
		}

		MultiplayerPriceLabel.text = cost.DeltaAmount.ToString();
	}

	public void OpenToMultiplayer() {
		DisplayAttackUI();
		// DisplayAttackUI hides DefenseList, so the history is reopened 0.1 s later through
		// Invoke.
		Invoke("OpenDefenseHistory", 0.1f);
	}

	/// <summary>
	/// Each of the page's ten bases adds at most 3. Looted counts 5, 2, 0, … give 3 + 2 = 5. Bases
	/// must have at least index * 10 + 10 entries.
	/// </summary>
	int GetCardsInPage(int index) {
		int count = 0;
		for (int i = index * 10; i < (index * 10 + 10); i++) {
			NPCBaseManager.BaseData bd = npcBaseManager.Bases[i];
			count += Mathf.Min(bd.LootedBuildings.Count, 3);
		}
		return count;
	}
	
	private void SetNumLootedCards() {
		iLootedCards = 0;
		foreach (NPCBaseManager.BaseData bd in npcBaseManager.Bases) {
				iLootedCards += bd.LootedBuildings.Count;
		}
	}
	
	/// <summary>
	/// Page 0 always shows as unlocked. Every page that can be used is also bound through
	/// SetActivePage.
	/// </summary>
	private void SetSinglePlayerPages() {
		for (int i = 0; i < SinglePlayerPages.Length; i++) {
			bool canUsePage = CanUsePage(i);
			SetLockOnButton(SinglePlayerPages[i], canUsePage || i == 0);
			if (canUsePage) {
				SetActivePage(i);
			}
		}
	}
	
	private void SetLockOnButton(SinglePlayerPage pg, bool on) {
		pg.LockObj.SetActive(!on);
		pg.ActiveObj.SetActive(on);
	}
	
	/// <summary>
	/// DebugUnlockAll bypasses the threshold.
	/// </summary>
	private bool CanUsePage(int pageNum) {
		bool usable = iLootedCards >= SinglePlayerPages[pageNum].LootedCardsNeeded;
		return usable || npcBaseManager.DebugUnlockAll;
	}
	
	/// <summary>
	/// Walks the page's children in order, giving each base button its global mission number. Child
	/// 3 on page 2 shows "24". Non-base children still take up an index.
	/// </summary>
	private void SetActivePage(int pageNum) {
		Transform t = SinglePlayerPages[pageNum].PageObj.transform;
		for (int i = 0; i < t.transform.childCount; i++) {
			Transform child = t.transform.GetChild(i);
			ButtonSinglePlayerInfo bspi = child.GetComponent<ButtonSinglePlayerInfo>();
			if (bspi != null) {
				NPCBaseManager.BaseData bDat = Array.Find(npcBaseManager.Bases, a => a.BaseName == bspi.NPCBaseName);
				
				if (bDat != null) {
					GameObject button = bspi.gameObject;
					UILabel l = button.GetComponentInChildren<UILabel>();
					if (l != null) {
						l.text = (i + 1 + (pageNum * 10)).ToString();
					}

					SinglePlayerBaseButtons[i + (pageNum * 10)] = bspi.GetComponent<UICheckbox>();
					
					if(i + (pageNum * 10) == autoSelectIndex) {
						bspi.GetComponent<UICheckbox>().isChecked = true;
						autoSelectIndex = -1;
					}
					
					// The base's looted count is passed on so child widgets can show progress.
					// Having no receiver is allowed.
					button.BroadcastMessage("SetSinglePlayerProgress", bDat.LootedBuildings.Count, SendMessageOptions.DontRequireReceiver);
					UIEventListener listener = UIEventListener.Get(button);
					listener.onClick = OnNPCButtonPress;
					listener.parameter = button;
				}
			}
		}
		
		// Page 0 never shows the not-enough-cards notice. Other pages fill its %d with their
		// threshold.
		if (pageNum > 0) {
			if (CanUsePage(pageNum)) {
				SinglePlayerPages[pageNum].NotEnoughCardsObj.SetActive (false);
			}
			else {
				SinglePlayerPages[pageNum].NotEnoughCardsObj.SetActive (true);
				UILabel l = SinglePlayerPages[pageNum].NotEnoughCardsObj.GetComponentInChildren<UILabel>();
				string text = Localization.instance.Get ("SPNotEnoughCards");
				l.text = text.Replace("%d", SinglePlayerPages[pageNum].LootedCardsNeeded.ToString());
			}
		}
	}
	
	private void OnNPCButtonPress(GameObject go) {
		SelectBase(go.GetComponent<ButtonSinglePlayerInfo>().NPCBaseName, go.GetComponentInChildren<UILabel>().text);
	}

	/// <summary>
	/// The name must exist in Bases, since the found entry is read right away. missionNum is only
	/// shown on screen.
	/// </summary>
	private void SelectBase(string npcBaseName, string missionNum) {
		NPCBaseManager.BaseData bDat = Array.Find(npcBaseManager.Bases, a => a.BaseName == npcBaseName);
		SelectedBase = bDat;
		
		BaseNameLabel.text = bDat.LocalizedName;
		if (bShowDesc) {
			BaseDescLabel.text = bDat.LocalizedDesc;
		}
		else if (bShowStrategies) {
			BaseDescLabel.text = bDat.LocalizedStrategies;
		}
		PortraitTexture.mainTexture = bDat.Portrait;
		BaseNumLabel.text = missionNum;

		UpdateAvatar();
	}

	/// <summary>
	/// With no selection the unlock button is off. If the avatar is still locked, the unlock cost
	/// is shown. Otherwise the button sets the avatar and is enabled only when it differs from the
	/// current one.
	/// </summary>
	private void UpdateAvatar() {
		AvatarManager avMan = GameObject.Find("Player").GetComponent<AvatarManager>();

		if (SelectedBase == null) {
			UnlockAvatarCostObject.SetActive(false);
			UnlockAvatarButton.isEnabled = false;
		}
		else {
			if (!CanSetAvatar()) {
				UnlockAvatarCostObject.SetActive(true);
				SetAvatarLabel.text = Localization.instance.Get("UnlockAvatar");
				UnlockAvatarCost.text = GameObject.Find("Player").GetComponent<AvatarManager>().GetUnlockCost(SelectedBase.AvatarImageString).DeltaAmount.ToString();
				UnlockAvatarButton.isEnabled = true;
			}
			else {
				UnlockAvatarButton.isEnabled = avMan.CurrentAvatarImage != SelectedBase.AvatarImageString;
				UnlockAvatarCostObject.SetActive(false);
				SetAvatarLabel.text = Localization.instance.Get("SetAvatar");
			}
		}
	}
	
	/// <summary>
	/// An avatar can be used once three buildings at that base are looted, or once it has been
	/// unlocked.
	/// </summary>
	private bool CanSetAvatar() {
		if (SelectedBase == null) {
			return false;
		}

		AvatarManager avMan = GameObject.Find("Player").GetComponent<AvatarManager>();
		return (SelectedBase.LootedBuildings.Count >= 3) || (avMan.IsUnlocked(SelectedBase.AvatarImageString));
	}
	
	private void CloseAttackUI() {
		if (leagueIcon != null) {
			Destroy(leagueIcon);
		}
		gameObject.SetActive(false);
	}

	private void OnOpenSessionWait() {
		CloseAttackUI();
	}

	/// <summary>
	/// Includes inactive buttons both here and in the attack list. Unlocking broadcasts OnUIUnlock,
	/// which re-runs SetMPAttackButton so the ticket check wins over the blanket enable.
	/// </summary>
	private void LockAttackUI(bool bLock) {
		UIButton [] childButtons = gameObject.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton button in childButtons) {
			button.isEnabled = !bLock;
		}

		childButtons = GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackList.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton button in childButtons) {
			button.isEnabled = !bLock;
		}

		if (!bLock) {
			BroadcastMessage("OnUIUnlock");
		}
	}

	private void SP0Pressed(bool bIsChecked) {
		if (bIsChecked) {
			SetSinglePlayerPanel(0);
		}
	}
	
	private void SP1Pressed(bool bIsChecked) {
		if (bIsChecked) {
			SetSinglePlayerPanel(1);
		}
	}
	
	private void SP2Pressed(bool bIsChecked) {
		if (bIsChecked) {
			SetSinglePlayerPanel(2);
		}
	}
	
	private void SP3Pressed(bool bIsChecked) {
		if (bIsChecked) {
			SetSinglePlayerPanel(3);
		}
	}
	
	private void SP4Pressed(bool bIsChecked) {
		if (bIsChecked) {
			SetSinglePlayerPanel(4);
		}
	}
	
	/// <summary>
	/// Shows and binds the chosen page and hides the rest. Other tabs have their scale tween
	/// stopped and reset to scale 1, and the chosen tab grows to 1.2 over 0.2 s.
	/// </summary>
	private void SetSinglePlayerPanel(int pnl) {
		currentPanelIndex = pnl;
		for (int i = 0; i < SinglePlayerPages.Length; i++) {
			if (i == pnl) {
				SinglePlayerPages[i].PageObj.SetActive(true);
				SetActivePage(i);
				if(SinglePlayerButtons[i].GetComponent<TweenScale>() != null) {
					SinglePlayerButtons[i].GetComponent<TweenScale>().Reset();
				}
			}
			else {
				if(SinglePlayerButtons[i].GetComponent<TweenScale>() != null) {
					SinglePlayerButtons[i].GetComponent<TweenScale>().Reset();
					SinglePlayerButtons[i].GetComponent<TweenScale>().enabled = false;
					SinglePlayerButtons[i].transform.localScale = Vector3.one;
				}
				SinglePlayerPages[i].PageObj.SetActive(false);
			}
		}
		TweenScale.Begin (SinglePlayerButtons[currentPanelIndex].gameObject, .2f, new Vector3(1.2f,1.2f,1f));
	}
	
	private void OnSingleplayerPress(bool bChecked) {
		SingleplayerContainer.SetActive(bChecked);
		for (int i = 0; i < SinglePlayerButtons.Length; i++) {
			UILabel l = SinglePlayerButtons[i].GetComponentInChildren<UILabel>();
			if (l != null) {
				SinglePlayerButtons[i].GetComponentInChildren<UILabel>().text = GetCardsInPage(i) + "/30";
			}
		}
	}

	/// <summary>
	/// Needs a display name. Without one it opens login with DisplayAttackUI as the callback and
	/// closes this screen.
	/// </summary>
	private void OpenDefenseHistory() {
		if (UberNet.HasDisplayName) {
			DefenseList.SetActive(true);
			attackList.Show();
		}
		else {
			GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel.GetComponent<LoginUI>().OpenLogin(DisplayAttackUI);
			CloseAttackUI();
		}
	}

	private void CloseDefenseHistory() {
		DefenseList.SetActive(false);
	}
	
	/// <summary>
	/// Without a display name, unchecking does nothing. Checking sends the player to login,
	/// switches back to the single-player tab and closes the screen.
	/// </summary>
	private void OnMultiplayerPress(bool bChecked) {
		if (UberNet.HasDisplayName) {
			MultiplayerContainer.SetActive(bChecked);
			attackList.Show();
		}
		else {
			if (bChecked) {
				GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel.GetComponent<LoginUI>().OpenLogin(DisplayAttackUI);
				SinglePlayerButton.isChecked = true;
				CloseAttackUI();
			}
		}
	}
	
	private void OnSinglePlayerAttackButton(GameObject obj) {
		npcBaseManager.AttackBase(SelectedBase);
	}
	
	/// <summary>
	/// Moves to the next base, stopping at the last one or at a locked page, and switches tabs when
	/// crossing pages. From index 9 it goes to 10 on page 1.
	/// </summary>
	private void OnNextClick(GameObject obj) {
		int npcIndex = Array.FindIndex(npcBaseManager.Bases, b => b == SelectedBase);
		if (npcIndex != -1) {
			npcIndex++;
			if(npcBaseManager.Bases.Length > npcIndex) {
				int panelIndex = npcIndex / 10;
				if(!CanUsePage(panelIndex)) {
					return;
				}
				if(panelIndex != currentPanelIndex) {
					SinglePlayerButtons[panelIndex].isChecked = true;
				}
				SinglePlayerBaseButtons[npcIndex].isChecked = true;
				SelectBase(npcBaseManager.Bases[npcIndex].BaseName, (npcIndex + 1).ToString());
			}
		}
	}
	
	/// <summary>
	/// Mirror of OnNextClick, stopping at index 0.
	/// </summary>
	private void OnPreviousClick(GameObject obj) {
		int npcIndex = Array.FindIndex(npcBaseManager.Bases, b => b == SelectedBase);
		if (npcIndex != -1) {
			npcIndex--;
			if(npcIndex >= 0) {
				int panelIndex = npcIndex / 10;
				if(!CanUsePage(panelIndex)) {
					return;
				}
				if(panelIndex != currentPanelIndex) {
					SinglePlayerButtons[panelIndex].isChecked = true;
				}
				SelectBase(npcBaseManager.Bases[npcIndex].BaseName, (npcIndex + 1).ToString());
				SinglePlayerBaseButtons[npcIndex].isChecked = true;
			}
		}
	}
	
	/// <summary>
	/// Showing info sets the text at once. Unchecking only clears the flag, so the label keeps its
	/// text.
	/// </summary>
	private void OnInfoSelect(bool isChecked) {
		if(isChecked) {
			BaseDescLabel.text = SelectedBase.LocalizedDesc;
			bShowDesc = true;
		}
		else {
			bShowDesc = false;
		}
	}
	
	
	private void OnStrategiesSelect(bool isChecked) {
		if(isChecked) {
			BaseDescLabel.text = SelectedBase.LocalizedStrategies;
			bShowStrategies = true;
		}
		else {
			bShowStrategies = false;
		}
	}
	
	private void OnLeaderboardClick(GameObject btn) {
		PanelLeaderboard.StaticOpen(PanelLeaderboard.LeaderboardType.GLOBAL, UberNet.GetUberId ());
		CloseAttackUI();
	}

	/// <summary>
	/// Applies the avatar at once if allowed, or tries to unlock it first in a coroutine.
	/// </summary>
	private void SetAvatar (GameObject btn) {
		if (SelectedBase != null) {
			string imgName = SelectedBase.AvatarImageString;
			AvatarManager am = GameObject.Find("Player").GetComponent<AvatarManager>();
			if (CanSetAvatar()) {
				am.CurrentAvatarImage = imgName;
			}
			else {
				StartCoroutine(TryUnlockAvatar(imgName));
			}
		}
	}

	/// <summary>
	/// Waits for the manager's unlock attempt, sets the avatar only if it is now allowed, and
	/// refreshes the button either way.
	/// </summary>
	private IEnumerator TryUnlockAvatar(string avatarImgName) {
		AvatarManager am = GameObject.Find("Player").GetComponent<AvatarManager>();

		yield return StartCoroutine(am.TryUnlockAvatar(avatarImgName));

		if (CanSetAvatar()) {
			am.CurrentAvatarImage = avatarImgName;
		}

		UpdateAvatar();
	}

	/// <summary>
	/// Numbers become strings by being joined to an empty string.
	/// </summary>
	private void SetMPStats() {
		MPStatLblAttacksWon.text = StatManager.GetStatValueStatic(GameStat.EStats.MPAttackWins)+"";
		MPStatLblSuccessfulDef.text = StatManager.GetStatValueStatic(GameStat.EStats.MPDefenseWins)+"";
		MPStatLblTicketsStolen.text = StatManager.GetStatValueStatic(GameStat.EStats.ResourcesGainedFromAttacks)+"";
		MPStatLblTowersDestroyed.text = StatManager.GetStatValueStatic(GameStat.EStats.MPTowersDestroyed)+"";
		MPStatLblToyCardsPlayed.text = StatManager.GetStatValueStatic(GameStat.EStats.MPToysSpawned)+"";
		MPStatLblMedals.text = MedalManager.LoadedMedals+"";
	}

  public GameObject LeagueLoc;
  public UILabel LeagueLabel;
  GameObject leagueIcon;
  /// <summary>
  /// Closes this screen before opening the league panel.
  /// </summary>
  void OnCloseAndShowLeague() {
    CloseAttackUI();
    PanelLeague.OpenPanel();
  }
}
