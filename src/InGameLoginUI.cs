/*
 * After login, if a Player object exists, this hides the login UI and shows the experience UI
 * again. It then switches the player online, or only autosaves if the inherited flag asks for
 * that, requests clan membership info and closes options; otherwise the base behaviour runs.
 */
using UnityEngine;

public class InGameLoginUI : LoginUI
{
	protected override void LoginSequenceFinished()
	{
		GameObject go = GameObject.Find("Player");
		if(go != null) {
			gameObject.SetActive(false);
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage( "SetHidden", false);
			if (!DoNotCallSwitchToOnlineMode){
				go.GetComponent<PlayerManager>().SwitchToOnlineMode();
			}else{
				go.GetComponent<PlayerManager>().AutoSave();
			}
			// The flag only applies to one login: clearing it means the next login switches online
			// again.
			DoNotCallSwitchToOnlineMode = false;
			go.BroadcastMessage("StartGetMyClanMembershipInfo");
			go.GetComponent<UIPanelReferences>().OptionsPanel.OnClose();
		} else {
			base.LoginSequenceFinished();
		}
	}
}
