/*
 * Runs the popup menu for a chat member, with visit, clan invite and report actions. ShowPopupMenu
 * decides which buttons apply to the chosen member and destroys the menu if none do; otherwise it
 * lays out the table and adds a collider. When the menu loses selection, CheckSelection keeps it
 * open only if focus moved to one of its own children. Each action destroys the menu after
 * running, and visit and report use the name and report data set earlier through SetPlayerName and
 * SetReportData.
 */
using PriteRen;
using PriteRen.JabberStanza;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatPopupMenu : MonoBehaviour
{
	[HideInInspector]
	public UITable table;
	public GameObject InviteButton;
	public GameObject VisitButton;
	public GameObject Background;

	private ClanManager internalClanManager;
	private string cachedMember;
	private string PlayerName;
	private string cachedMessage;

	private string ReportData;

	/// <summary>
	/// Looks up the ClanManager on the Player object on first use and caches it.
	/// </summary>
	private ClanManager clanManager
	{
		get
		{
			if (internalClanManager == null)
			{
				internalClanManager = GameObject.Find("Player").GetComponent<ClanManager>();
			}

			return internalClanManager;
		}
	}

	void ShowPopupMenu(string uberId)
	{
		// An empty id or the local player's own id gives no menu; the object is destroyed.
		if (uberId != string.Empty && uberId != UberNet.GetUberId())
		{
			cachedMember = uberId;

			UICamera.selectedObject = gameObject;

			table.gameObject.SetActive(true);

			bool bHasFunction = false;

			// Visit is offered only while PlayerManager is enabled. VisitButton is never hidden
			// here, so its inspector state decides otherwise.
			if (GameObject.Find("Player").GetComponent<PlayerManager>().enabled)
			{
				VisitButton.SetActive(true);
				bHasFunction = true;
			}

			bool bIsMyClan = false;

			if (clanManager.HasMyClan)
			{
				foreach (var member in clanManager.MyClan.members)
				{
					if (member.uberId == uberId)
					{
						bIsMyClan = true;
						break;
					}
				}
			}

			// Invite is offered only to players outside the local clan, and only when the local
			// player has a clan and invite permission.
			if (!bIsMyClan && clanManager.HasMyClan && clanManager.HasPermission(UberNet.ClanPermissions.Invite))
			{
				InviteButton.SetActive(true);
				bHasFunction = true;
			}
			else
			{
				InviteButton.SetActive(false);
			}

			if (!bHasFunction)
			{
				NGUITools.Destroy(gameObject);
			}
			else
			{
				table.Reposition();

				// The collider is added now and again 0.2 seconds later by AddCollider, which also
				// moves the box centre one unit along z.
				Invoke("AddCollider", .2f);
				NGUITools.AddWidgetCollider(gameObject);
			}
		}
		else
		{
			NGUITools.Destroy(gameObject);
		}
	}

	private void SetPlayerName(string name)
	{
		PlayerName = name;
	}

	private void SetReportData(string data)
	{
		ReportData = data;
	}

	private void AddCollider()
	{
		NGUITools.AddWidgetCollider(gameObject);

		var collider = (this.collider as UnityEngine.BoxCollider);
		collider.center = new Vector3(collider.center.x, collider.center.y, collider.center.z + 1);
	}

	private void OnSelect(bool bSelect)
	{
		if (!bSelect)
		{
			StartCoroutine(CheckSelection());
		}
	}
	
	IEnumerator CheckSelection()
	{
		// Waits one frame, then keeps waiting while nothing is selected. If the new selection is
		// inside the menu, the menu takes selection back and stays open; otherwise it is
		// destroyed.
		yield return 0;
		
		while (UICamera.selectedObject == null)
		{
			yield return 0;
		}
		
		if (NGUITools.IsChild(this.transform, UICamera.selectedObject.transform))
			UICamera.selectedObject = this.gameObject;
		else NGUITools.Destroy(gameObject);
	}

	void OnClanInvite()
	{
		if (clanManager.HasMyClan && clanManager.HasPermission(UberNet.ClanPermissions.Invite))
		{
			// The invite goes out only while the clan is below its maximum size. It is sent twice:
			// through the ClanManager coroutine and as an XMPP message whose claninvite element
			// carries the clan id.
			if (clanManager.MyClan.size < clanManager.MyClan.maxSize)
			{
				var msg = new Message("invite", Message.MessageTypes.NORMAL, new JID(cachedMember, UberNet.xmppHost), UberNet.newxmpp.jid);
				var invite = msg.AddChild(new XMLElement(msg));
				invite.name = "claninvite";
				invite.contentStr = clanManager.MyClan.clanId;
				invite.attributes["xmlns"] = "http://jabber.studio.example/protocol/clan#invite";
				StartCoroutine(clanManager.ClanInvite(cachedMember));
				UberNet.newxmpp.SendRequest(msg, null, null);
			}
		}

		NGUITools.Destroy(gameObject);
	}

	void OnVisit()
	{
		print("Visit " + PlayerName + " " + cachedMember);
		GameObject.Find("Player").GetComponent<PlayerManager>().ObservePlayer(PlayerName, cachedMember);
		NGUITools.Destroy(gameObject);
	}

	void OnReport()
	{
		print("Report " + PlayerName);
		// Runs on UberNet.CoroutineHost because this object is destroyed on the next line, and a
		// coroutine on it would stop with it.
		UberNet.CoroutineHost.StartCoroutine(HandleReport(PlayerName, cachedMember, ReportData));
		NGUITools.Destroy(gameObject);		
	}

	static IEnumerator HandleReport(string playerName, string uberId, string reportData)
	{
		var resp = new PanelConfirmDialog.DialogResponse();
		yield return UberNet.CoroutineHost.StartCoroutine(PanelConfirmDialog.OpenLocalized("ReportOptionDialog", resp, false));

		// Accepting the first dialog picks ChatAbuse; anything else picks VerbalAbuse. Feedback is
		// sent only if the second, confirming dialog is accepted, and it carries that single
		// reason code.
		var reason = (resp.bAcceptClicked)
			? "ChatAbuse"
			: "VerbalAbuse";

		yield return 0;

		resp = new PanelConfirmDialog.DialogResponse();
		yield return UberNet.CoroutineHost.StartCoroutine(PanelConfirmDialog.Open(
			Localization.instance.Get("ReportOptionConfirmTitle"),
			Localization.instance.Get("ReportOptionConfirmBody").Replace("%s", playerName),
			Localization.instance.Get("ReportOptionConfirmAccept"),
			Localization.instance.Get("ReportOptionConfirmDecline"),
			resp));

		if (resp.bAcceptClicked)
		{
			var codes = new List<string>();
			codes.Add(reason);

			UberNet.SubmitUserFeedback(uberId, codes, reportData);
		}
	}
}
