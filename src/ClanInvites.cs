/*
 * Lists invitations from clans to the local player. Activation destroys old rows, shows the
 * waiting label and asks ClanManager to refresh. Update polls the membership info until it is
 * done, then builds a row for each membership in the ClanToUserJoin state. Rejecting removes the
 * row and leaves that clan; accepting passes the request up to a parent.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ClanInvites : MonoBehaviour
{
	public UILabel WaitingLabel;
	
	public GameObject PrefabInviteEntry;
	
	public UIGrid Grid;
	
	private List<GameObject> inviteEntryInstances;

	private ClanManager clanManager;
	
	public delegate void OnAcceptInviteHandler(string clanId, bool bAccept, GameObject src);

	private void OnActivateInvites()
	{
		if (inviteEntryInstances == null)
		{
			inviteEntryInstances = new List<GameObject>();
		}

		foreach (var entry in inviteEntryInstances)
		{
			NGUITools.Destroy(entry);
		}
		inviteEntryInstances.Clear();

		WaitingLabel.gameObject.SetActive(true);
		clanManager = GameObject.Find("Player").GetComponent<ClanManager>();

		clanManager.DelayedRefreshAllClanData();
	}
	
	private void Update()
	{
		// Rows are built once per activation, when the waiting label is hidden after the refresh
		// completes.
		if (WaitingLabel.gameObject.activeSelf && clanManager.MembershipInfo.isDone)
		{
			WaitingLabel.gameObject.SetActive(false);
			var members = clanManager.MembershipInfo.Membership;
			
			foreach (var m in members)
			{
				if (m.State ==  UberNet.MembershipInfoResponse.ClanMemberState.ClanToUserJoin)
				{
					GameObject newInviteEntry = NGUITools.AddChild(Grid.gameObject, PrefabInviteEntry);
					inviteEntryInstances.Add(newInviteEntry);
					newInviteEntry.SendMessage("Populate", m);
					newInviteEntry.SendMessage("SetClickHandler", new OnAcceptInviteHandler(OnUnbanClick));
				}
			}
			
			Grid.Reposition();
		}
	}
	
	private void OnUnbanClick(string clanId, bool bAccept, GameObject src)
	{
		if (!bAccept)
		{
			// Rejecting an invite is handled by calling LeaveClan for that clan.
			inviteEntryInstances.Remove(src);

			NGUITools.Destroy(src);
			
			StartCoroutine(UberNet.LeaveClan(clanId));
			Grid.Reposition();
		}
		else
		{
			var invite = clanManager.MembershipInfo.Membership.Find(m => m.ClanId == clanId);
			// The parent receives the clan id and name; the name is empty if the invite is no
			// longer in the membership list.
			var args = new string[] { clanId, (invite == null) ? String.Empty : invite.ClanName };
			SendMessageUpwards("OnChildJoinClanRequest", args);
		}
	}
}
