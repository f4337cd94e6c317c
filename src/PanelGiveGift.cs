/*
 * Lists the current player's clan members as gift recipients. Init stores the receiving user's id
 * and shows the panel. UpdateRecipientList rebuilds the grid with one entry per clan member other
 * than the player, and each entry gets its data through a "Populate" message. Cancel and accept
 * both just hide the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using Uberstrike;

/**
 * Panel that displays a list of scroll able items.
 * 
 */
public class PanelGiveGift : MonoBehaviour
{
	/// <summary>
	/// Carries what one listed entry needs. The constructor leaves MemberData null for the caller
	/// to fill.
	/// </summary>
	public struct MemberInitializationData
	{
		public enum RecipientType { CLAN = 0, FRIEND};
		public UberNet.ClanData.ClanMemberData MemberData;
		public ClanManager clanManager;
		public RecipientType recipientType;

		public MemberInitializationData(ClanManager ClanMan, RecipientType RecipientType)
		{
			MemberData = null;
			clanManager = ClanMan;
			recipientType = RecipientType;
		}
	}
	
	private string userId; // id of person receiving gift
	
	private GameObject GiftManager;
	
	private ClanManager clanManager;
	
	public UIGrid Recipients;
	public GameObject PrefabListedClanMember;
	
	private List<GameObject> listClanMembers = new List<GameObject>();
	

	public void Init(string giftUserId)
	{
		userId = giftUserId; // the player receiving the gift
		gameObject.SetActive(true);
	}
	
	public void UpdateRecipientList()
	{
		clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
		string currentPlayerLanritroId = UberNet.GetUberId();	
		
		// Old entries are destroyed and the scroll view reset before refilling. The grid's parent
		// must carry a UIDraggablePanel.
		foreach(Transform child in Recipients.transform)
		{
			NGUITools.Destroy(child.gameObject);
		}
		Recipients.Reposition();
		Recipients.gameObject.transform.parent.gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
		
		// With no clan the list stays empty.
		if(clanManager.MyClan != null)
		{
			foreach(UberNet.ClanData.ClanMemberData clanMember in clanManager.MyClan.members)
			{
				// The player is left out by matching uberId against their own id.
				if (clanMember.uberId == currentPlayerLanritroId)
				{
					continue;
				}
				
				GameObject memberGO = NGUITools.AddChild(Recipients.gameObject, PrefabListedClanMember, false);
				listClanMembers.Add(memberGO);
				
				MemberInitializationData initData = new MemberInitializationData(clanManager, MemberInitializationData.RecipientType.CLAN);
				initData.MemberData = clanMember;
				memberGO.SendMessage("Populate", initData);
			}
			
			// Repositions again now that the new entries exist.
			Recipients.Reposition();
			Recipients.gameObject.transform.parent.gameObject.GetComponent<UIDraggablePanel>().ResetPosition();
		}
	}
	
	private void OnCancel()
	{
		gameObject.SetActive(false);
	}
	
	private void OnAccept(GameObject go)
	{
		gameObject.SetActive(false);
	}
}
