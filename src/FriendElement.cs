/*
 * Shows one friend in a list: the name, a profile picture, and markers for whether the friend has
 * a Facebook id and an UberNet id. Init fills these from the friend record and requests a Facebook
 * picture one frame later. The downloaded texture is destroyed along with the element. A pie menu
 * collects this element's action buttons through CallForButtons. Each action handler opens a panel
 * or calls a manager, then messages its parents to close. Selection changes are reported upward
 * and synced back through NotifySelectedFriends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendElement : MonoBehaviour {
	public UILabel nameLabel;
	public UITexture texture;
	public Texture2D defaultTexture;
	
	private Texture2D DownloadedTexture;
	
	//button GO's
	public GameObject ObserveButton;
	public GameObject GiftButton;
	public GameObject TradeButton;
	public GameObject ClanInviteButton;
	public GameObject FacebookInviteButton;
	
	public GameObject FacebookIndicator;
	public GameObject UberNetIndicator; 
	
	public GameObject AttackButton;
	
	private UberNet.FriendData data;
	
	private ClanManager clanManager;

	private bool bPlaceMode = false;
	
	private bool bIsSelected;
	
	/// <summary>
	/// Init is private and not called in this class, so it is reached by name through a Unity
	/// message.
	/// </summary>
	private void Init(UberNet.FriendData populate)
	{
		DownloadedTexture = null;
		
		clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
		data = populate;

		nameLabel.text = data.DisplayName;
		texture.mainTexture = defaultTexture;
		
		// An id counts as present only when it is neither null nor empty.
		FacebookIndicator.SetActive((data.FacebookId != null && data.FacebookId != string.Empty));
		UberNetIndicator.SetActive((data.UberId != null && data.UberId != string.Empty));
							
		InitButtonsList();
		
		StartCoroutine(GetImage());
	}
	
	private void OnDestroy()
	{
		if (DownloadedTexture != null)
		{
			Destroy(DownloadedTexture);
		}
	}
	
	private void OnEnable()
	{
		InitButtonsList();
	}
	
	private System.Collections.IEnumerator GetImage() {
		
		// Yielding one frame delays the image request until after Init has returned.
		yield return 0;
		
		if (UberNet.fb != null && data.FacebookId != string.Empty) {

			UberNet.fb.GetProfileImage(data.FacebookId, OnFBImage);
			
		}
	}
	
	private void OnFBImage(string id, Texture2D tex) {
		
		DownloadedTexture = tex;
		
		// Unity's overloaded == treats a destroyed component or object as null, so a reply that
		// arrives after the element is gone or hidden is not shown.
		if(tex != null && this != null && texture != null && gameObject != null && gameObject.activeInHierarchy) {
			DownloadedTexture = tex;

			texture.mainTexture = tex;
		}
		else
		{
			Destroy(tex);
		}
	}
	
	private void SetGCImage(Texture2D tex) {

		if(tex != null && this != null && texture != null && gameObject != null && gameObject.activeInHierarchy) {
			texture.mainTexture = tex;
		}
	}
	
	void OnSelectionChange( bool selected )
	{
		// Only a real change is sent upward, so repeated notifications with the same state add or
		// remove the friend just once.
		if(bIsSelected != selected)
		{
			bIsSelected = selected;		
			gameObject.SendMessageUpwards( selected ? "SelectedFriendAdd" : "SelectedFriendRemove", data);
		}
	}
	
	private void SetPlacementMode(bool bPlacementMode)
	{
		bPlaceMode = bPlacementMode;
	}
	
	/// <summary>
	/// Adds nothing outside normal mode or during placement mode. UberNet friends get observe and
	/// attack, plus a clan invite when the player's clan grants the invite permission and the
	/// friend isn't already a member. Facebook-only friends get the invite button.
	/// </summary>
	private void CallForButtons(BuildingPieMenu bpm)
	{
		if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL ) 
		{
			if (bPlaceMode)
			{
				return;
			}
			
			if ((data.UberId != null && data.UberId != string.Empty))
			{
				bpm.RecievePieMenuButtons(ObserveButton);
				bpm.RecievePieMenuButtons(AttackButton);
				
				if(clanManager.HasMyClan && clanManager.HasPermission(UberNet.ClanPermissions.Invite) && !clanManager.MyClan.members.Exists(m => m.uberId == data.UberId))
				{
					bpm.RecievePieMenuButtons(ClanInviteButton);
				}
			}
			else if ((data.FacebookId != null && data.FacebookId != string.Empty))
			{
				bpm.RecievePieMenuButtons(FacebookInviteButton);
			}
		}
	}
	
	void OpenTradePublishUI( GameObject btn )
	{
		var panelBuildingUI = GameObject.Find("Player").GetComponent<UIPanelReferences>().TradeBrowsePanel;
		panelBuildingUI.gameObject.SetActive( true );
		
		panelBuildingUI.Init(data.UberId, data.DisplayName);
		
		// Once the trade panel is open, this messages the parents so the containing panel closes.
		gameObject.SendMessageUpwards("Close");
	}
	
	void OnObserve( GameObject btn )
	{
		GameObject player = GameObject.Find("Player");
		player.GetComponent<PlayerManager>().ObservePlayer(data.DisplayName, data.UberId);
		
		gameObject.SendMessageUpwards("Close");
	}
	
	void OnAttack( GameObject btn )
	{
		GameObject player = GameObject.Find("Player");
		ArmyManager armMgr = player.GetComponent<ArmyManager>();

		armMgr.InitiateAttackLanritro(data.UberId);
		
		gameObject.SendMessageUpwards("Close");
	}
	
	void OnGift( GameObject btn )
	{
		var gift = GameObject.Find("Player").GetComponent<UIPanelReferences>().GiveGiftPanel;
		gift.gameObject.SetActive(true);
		gift.Init(data.UberId);
		gameObject.SendMessageUpwards("Close");
	}
	
	private void ClanInvite(GameObject btn)
	{
		if(clanManager.HasMyClan && clanManager.HasPermission(UberNet.ClanPermissions.Invite) && !clanManager.MyClan.members.Exists(m => m.uberId == data.UberId))
		{
			StartCoroutine(clanManager.ClanInvite(data.UberId));
		}
	}
	
	private void FacebookInvite(GameObject btn)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();

		parameters["message"] = Localization.instance.Get("FacebookFriendInvite");
		parameters["to"] = data.FacebookId;
		parameters["data"] = "GAMEINVITE";
		parameters["title"] = Localization.instance.Get("FacebookFriendInviteTitle");
	
		// Opens Facebook's app request dialog addressed to this friend, using the localized
		// message and title.
		UberNet.fb.OpenFacebookUI("apprequests", parameters);

		UberNet.PutEventExternal("Social.Facebook.Invite.1");
	}
	
	private void NotifySelectedFriends( List<UberNet.FriendData> selected )
	{
		if( GetComponent<UICheckbox>() == null ) 
		{
			return;
		}
		
		// Sets both the flag and the checkbox from the shared selection list so that both agree
		// with it.
		if( selected.Contains( data ) )
		{
			bIsSelected = true;
			GetComponent<UICheckbox>().isChecked = true;
		}
		else
		{
			bIsSelected = false;
			GetComponent<UICheckbox>().isChecked = false;
		}
	}
	
	private void SelectAllBtn()
	{
		if( GetComponent<UICheckbox>() != null ) 
		{
			GetComponent<UICheckbox>().isChecked = true;
		}
	}
	
	private void InitButtonsList()
	{
		// data stays null until Init runs, and Init also sets clanManager, so this check covers
		// OnEnable running before Init.
		if ((data != null && data.UberId != null && data.UberId != string.Empty))
		{			
			ObserveButton.SetActive(true);
			AttackButton.SetActive(true);
			
			if(clanManager.HasMyClan && clanManager.HasPermission(UberNet.ClanPermissions.Invite) && !clanManager.MyClan.members.Exists(m => m.uberId == data.UberId))
			{
				ClanInviteButton.SetActive(true);
			}
		}
		else if (data != null && (data.FacebookId != null && data.FacebookId != string.Empty))
		{
			FacebookInviteButton.SetActive(true);
		}
	}
}
