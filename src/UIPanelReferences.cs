/*
 * Keeps inspector references to the game's UI panels and, each frame, reacts to listenKey. A press
 * is ignored while the tutorial is on rails or a blocking dialog is open. In attack mode the press
 * opens the end-attack panel. Otherwise it opens the exit panel, but only when none of the panels
 * in its long check is active. The small private methods each forward to one panel's
 * DisplayAttackUI, Open or Init call.
 */
using UnityEngine;

using Shared;

public class UIPanelReferences : MonoBehaviour
{
	/// <summary>
	/// Defaults to Escape, which Unity also reports for the Android back button.
	/// </summary>
	public KeyCode listenKey = KeyCode.Escape;

	/// <summary>
	/// Assigned in the inspector. Every reference that Update reads through activeSelf must be set,
	/// or a key press throws NullReferenceException.
	/// </summary>
	public GameObject ClanUI;
	public GameObject InfoUI;
	public GameObject ConfirmDialog;
	public GameObject ResearchUI;
	public GameObject AttackUnitSelectionUI;
	public GameObject AttackUI;
	public GameObject QuestUI;
	public GameObject LoginPanel;
	public GameObject BuildUnitsUI;
	public GameObject BuyBoosterUI;
	public GameObject PanelCardInventoryUI;
	public GameObject PanelCardHandUI;
	/// <summary>
	/// Component-typed fields like this one are checked in Update through gameObject.activeSelf.
	/// </summary>
	public PanelSuperUnitInfo SuperUnitManagerUI;
	public GameObject PanelSuperUnitIconsUI;
	public GameObject PanelOpenBoosterUI;
	public GameObject BlockingDialog;
	public GameObject CombatTextPanel;
	public GameObject CombatTextPrefab;
	public PanelGiveGift GiveGiftPanel;
	public PanelReceiveGift ReceiveGiftPanel;
	public PanelTradePublish TradePublishPanel;
	public PanelBrowseTrade TradeBrowsePanel;
	public GameObject PanelAttack;
	public PanelBattleIntro PanelAttackTransition;
	public GameObject QuickButtons;
	public GameObject CardLootDisplayPrefab;
	public GameObject PanelQuickButtons;
	public GameObject PanelBuyCredits;

	public PanelFriends FriendsPanel;
	public PanelOptions OptionsPanel;

	public GameObject SessionWaitPanel;
	public GameObject CardInventoryButton;

	public GameObject EndAttackPanel;
	public PanelAttackList AttackList;
	public GameObject ShieldButton;
	public GameObject MiniQuestUI;
	public PanelBuyShield ShieldBuyPanel;
	public GameObject QuestCompleteToast;
	public GameObject Credits;
	public GameObject CombatSummary;

	public GameObject FriendsButton;
	public GameObject ClanButton;
	public PanelLeaderboard Leaderboard;
	public GameObject ExpUI;
	public PanelMastery MasteryPanel;
	public GameObject PanelBullseye;
	public PanelMainChallenges ChallengePanel;
	public GameObject ChallengeButton;
	public PanelConstructionFailure ConstructionFailurePanel;
	public PanelUpgradeInfo UpgradeInfoPanel;
	public GameObject PanelDefender;
	public ReplayUI ReplayUIPanel;

	public PanelBuyXPBoost BuyXPBoostPanel;
	public PanelLeague LeaguePanel;

	public PanelCardLimit CardLimitInventoryUI;
	public PanelCardLimit CardLimitShopUI;

	/// <summary>
	/// Opened by Update through PanelExit.Init when the listen key is pressed and no checked panel
	/// is open.
	/// </summary>
	public GameObject ExitPanel;

	public GameObject TaskException;

	public GameObject ClanUIPanel;

	/// <summary>
	/// The GameObject argument is ignored.
	/// </summary>
	private void OptionsClick( GameObject obj )
	{
		OptionsPanel.Init();
	}

	private void DisplayAttackUI()
	{
		this.AttackUI.GetComponent<AttackUI>().DisplayAttackUI();
	}

	private void ShowChallenges()
	{
		this.ChallengePanel.Open();
	}

	private void ShowEndAttackUI()
	{
		this.EndAttackPanel.GetComponent<EndAttack>().Init();
	}

	/// <summary>
	/// GetKeyDown is true only in the frame the key goes down, so holding the key triggers once.
	/// </summary>
	private void Update()
	{
		if( Input.GetKeyDown( this.listenKey ) && !TutorialManager.instance.IsOnRails() && !PanelBlockingDialog.IsOpen() )
		{
			if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING )
			{
				// The activeSelf check keeps repeated presses from running Init again on an open
				// panel.
				if( !this.EndAttackPanel.activeSelf )
				{
					this.EndAttackPanel.GetComponent<EndAttack>().Init();
				}
			}
			else
			{
				// we've got something open so no exit panel please
				if( this.InfoUI.activeSelf
					|| this.ConfirmDialog.activeSelf
					|| this.AttackUI.activeSelf
					|| this.QuestUI.activeSelf
					|| this.LoginPanel.activeSelf
					|| this.BuyBoosterUI.activeSelf
					|| this.PanelCardInventoryUI.activeSelf
					|| this.SuperUnitManagerUI.gameObject.activeSelf
					|| this.PanelOpenBoosterUI.activeSelf
					|| this.BlockingDialog.activeSelf
					|| this.GiveGiftPanel.gameObject.activeSelf
					|| this.ReceiveGiftPanel.gameObject.activeSelf
					|| this.TradePublishPanel.gameObject.activeSelf
					|| this.TradeBrowsePanel.gameObject.activeSelf
					|| this.PanelAttack.activeSelf
					|| this.PanelAttackTransition.gameObject.activeSelf
					|| this.PanelBuyCredits.activeSelf
					|| this.FriendsPanel.gameObject.activeSelf
					|| this.OptionsPanel.gameObject.activeSelf
					|| this.AttackList.gameObject.activeSelf
					|| this.ShieldBuyPanel.gameObject.activeSelf
					|| this.Credits.activeSelf
					|| this.CombatSummary.activeSelf
					|| this.Leaderboard.gameObject.activeSelf
					|| this.MasteryPanel.gameObject.activeSelf
					|| this.PanelBullseye.activeSelf
					|| this.ChallengePanel.gameObject.activeSelf
					|| this.ReplayUIPanel.gameObject.activeSelf
					|| this.BuyXPBoostPanel.gameObject.activeSelf
					|| this.LeaguePanel.gameObject.activeSelf
					|| this.TaskException.activeSelf
					|| this.ClanUIPanel.activeSelf
					)
				{
					// Only the panels named in the condition above block the exit panel; others,
					// such as ResearchUI or BuildUnitsUI, do not.
					return;
				}

				// Init runs only when the exit panel is not already shown.
				if( !this.ExitPanel.activeSelf )
				{
					this.ExitPanel.GetComponent<PanelExit>().Init();
				}
			}
		}
	}
}
