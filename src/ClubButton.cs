using UnityEngine;
using Uberstrike;

/**
 * On clicking a clan button the clan panel will get activated with
 * the clan menu screen
 */
public class ClubButton : MonoBehaviour
{
	private void OpenClanUI()
	{	
		// The clan UI needs a display name; without one the login panel opens with ReopenClanUI as
		// its close callback.
		if(UberNet.HasDisplayName) // ok, we can open the Clan stuff
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ClanUI.BroadcastMessage("OpenClanUI", "MainUI");
		}
		else // opure fictional character .. need to ask for the password to pill this character
		{
			GameObject login = GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel;
			login.GetComponent<LoginUI>().OpenLogin(new LoginUI.LoginClosed(ReopenClanUI));
		}
	}
	
	/// <summary>
	/// Called after login closes; the clan UI opens only if a display name now exists, so
	/// cancelling login does nothing.
	/// </summary>
	private void ReopenClanUI()
	{
		if(UberNet.HasDisplayName) // ok, we can open the Clan stuff
		{
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ClanUI.BroadcastMessage("OpenClanUI", "MainUI");
		}
	}
}
