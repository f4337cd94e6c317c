/*
 * Supplies a building's pie menu buttons and runs the actions those buttons trigger. In normal
 * game mode, when no placement is under way, CallForButtons hands the menu the attack button (if
 * one is set) and the clan and trade buttons. It adds the Facebook button in the editor or when
 * logged in to Facebook. Each Open method finds the panel references on "Player" and opens the
 * matching panel.
 */
using UnityEngine;

public class CommandCenterPopUp : MonoBehaviour {
	
	public GameObject AttackButtonPrefab;
	public GameObject ClanButtonPrefab;
	public GameObject TradeButtonPrefab;
	public GameObject FacebookButtonPrefab;
	
	/// <summary>
	/// Set through the SetPlacementMode message. While true, CallForButtons adds nothing.
	/// </summary>
	private bool bPlaceMode = false;
	
	void CallForButtons(BuildingPieMenu bpm)
	{
		if (bPlaceMode)
			return;
		
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			if (AttackButtonPrefab != null)
				bpm.RecievePieMenuButtons(AttackButtonPrefab);
			
			bpm.RecievePieMenuButtons(ClanButtonPrefab);
			bpm.RecievePieMenuButtons(TradeButtonPrefab);
			
			if (Application.isEditor || UberNet.fb.IsLoggedIn)
				bpm.RecievePieMenuButtons(FacebookButtonPrefab);
		}
	}
	
//-----------------------------------
//		Stop showing buttons while parcel is being placed
//-----------------------------------
	
	void SetPlacementMode(bool bPlacementMode)
	{
		bPlaceMode = bPlacementMode;
	}
//-----------------------------------
//		Button visual functions
//-----------------------------------
	
	private void OpenClanUI()
	{	
		// Without a display name the login panel opens with ReopenClanUI as its close callback.
		// That retries the clan UI only if a name now exists, so closing the login without one
		// opens nothing.
		if (UberNet.HasDisplayName) // ok, we can open the Clan stuff
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ClanUI.BroadcastMessage("OpenClanUI", "MainUI");
		}
		else // pure fictional character .. need to ask for the password to pill this character
		{
			GameObject login = GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel;
			login.GetComponent<LoginUI>().OpenLogin(new LoginUI.LoginClosed(ReopenClanUI));
		}
	}
	
	private void ReopenClanUI()
	{
		if (UberNet.HasDisplayName) // ok, we can open the Clan stuff
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ClanUI.BroadcastMessage("OpenClanUI", "MainUI");
		}
	}
	
	private void OpenAttackUI()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUI.BroadcastMessage("DisplayAttackUI");
	}
	
	private void OpenTradePublishUI()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().TradePublishPanel.Init ();
	}
	
	private void OpenFacebookUI()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().FriendsPanel.InitNormalMode("CommandCenter");
	}
}
