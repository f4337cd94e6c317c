/*
 * Shows a clan name on a sibling UILabel. In normal play it follows ClanManager events; when
 * attacking it shows the attacked base's clan name.
 */
using UnityEngine;

public class ClanNameSetLabel : MonoBehaviour
{
	private UILabel labelName;
	private ClanManager clanManager = null;
	
    void Start () {
        labelName = GetComponent<UILabel>();
		
		// Only normal mode subscribes to clan events; in any other mode clanManager stays null.
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
	        clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
			clanManager.OnLocalPlayerKicked += ClearText;
			clanManager.OnJoined += SetMyClanText;
			clanManager.OnDisband += ClearText;
			clanManager.OnCreateClan += SetMyClanText;
			clanManager.OnLeave += ClearText;
			SetMyClanText();
		}
		else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) {			
			SetText(GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().BaseClanName);
       } 
	}
	
    void ClearText() {
        labelName.text = string.Empty;
    }
	
	void SetMyClanText() {
		// Clears the label when the player is logged out or while the clan's details are still
		// loading.
		if (UberNet.IsLoggedIn && clanManager != null && clanManager.HasMyClan) {
			SetText(clanManager.MyClan.name);
		} else {
			ClearText();
		}
	}
	
	void SetText(string clanNm) {
	    labelName.text = clanNm;
	}
		
	void OnDestroy() {
		// Unsubscribing keeps the manager from calling into this destroyed label.
		if (clanManager != null) {
			clanManager.OnLocalPlayerKicked -= ClearText;
			clanManager.OnJoined -= SetMyClanText;
			clanManager.OnDisband -= ClearText;
			clanManager.OnCreateClan -= SetMyClanText;
			clanManager.OnLeave -= ClearText;
		}
	}
	
}
