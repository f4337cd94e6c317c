/*
 * Tracks the local player's clan membership and turns clan pubsub traffic into local state changes
 * and events. Login starts GetMyClanMembershipInfo, which loads the first active clan, finds the
 * player's own member record and subscribes to the clan node. New items then flow through
 * OnClanMessageNew into DoMessageReplacement, which applies control subjects such as KICK or MOTD
 * to MyClan and rewrites their text. Joining, leaving and setting the MOTD call UberNet coroutines
 * and then post a matching subject so other members apply the same change. Listeners learn of
 * changes only through the notify events and OnClanEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriteRen;
using PriteRen.Pubsub;

public class ClanManager: MonoBehaviour {

	public delegate void ClanNotifyDelegate();
	public event ClanNotifyDelegate	OnLocalPlayerKicked;
	public event ClanNotifyDelegate	OnMembersChanged;
	public event ClanNotifyDelegate	OnMOTDChanged;
	public event ClanNotifyDelegate	OnJoined;
	public event ClanNotifyDelegate	OnCreateClan;
	public event ClanNotifyDelegate	OnDisband;
	public event ClanNotifyDelegate	OnLeave;	
	public event ClanNotifyDelegate	OnSelfJoiningClan;	
	public event ClanNotifyDelegate	OnSelfJoinComplete;	
	
	public UberNet.ClanData MyClan = null;
	public UberNet.ClanData.ClanMemberData MyMemberData = null;
	public UberNet.ListJoinsResponse JoinList = null;
	public UberNet.MembershipInfoResponse MembershipInfo = null;

	// Try to prevent spamming previous chat upon receiving in game pubsub 
	private const string fromSystem = "[ff0000]SYSTEM[-]";
	/// <summary>
	/// Zero means the initial-update window has not started; PubSubInitialUpdates sets it on first
	/// use.
	/// </summary>
	private float pubSubInitialUpdateTime = 0.0f;
	
	/// <summary>
	/// Every message received since the last ClearClanData, with control messages already rewritten
	/// into readable text.
	/// </summary>
	public List<ClanMessage> ClanMessages;
	
	public enum ClanEventType {
		MESSAGE = 0,
		INVITE,
		OTHER
	};

	public struct ClanMessage {
		public string fromNick;
		public string subject;
		public string body;
		public DateTime timestamp;
		public string uberId;
		public ClanEventType eventType;
		public XMLElement extra;
		
		public ClanMessage(string inFrom, string inSubject, string inBody, DateTime inTime, string inUberId, ClanEventType inEventType, XMLElement inExtra) {
			fromNick = inFrom;
			subject = inSubject;
			body = inBody;
			timestamp = inTime;
			uberId = inUberId;
			eventType = inEventType;
			extra = inExtra;
		}
	}

	public delegate void ClanEventHandler( string eventStr, ClanEventType eventType, string fromStr, string uberId, string msg, DateTime timeStamp, bool bWasSentRecently, string displayName, PriteRen.XMLElement extra );
	public event ClanEventHandler OnClanEvent = null;
	
	public bool HasMyClan 
	{ 
		// MyClan is assigned before its details load, so a non-null clan counts only once IsDone
		// is true.
		get { return MyClan != null && MyClan.IsDone; }
	}
	
	void Awake() {
		pubSubInitialUpdateTime = 0.0f;
		ClanMessages = new List<ClanMessage>();
	}
	
    void Start() {
		
        if (UberNet.IsLoggedIn) {
            StartCoroutine(GetMyClanMembershipInfo());
		}
		// Invites arrive as direct XMPP stanzas rather than through the clan node, so they are
		// bound here even when the player has no clan.
		UberNet.newxmpp.BindNamespace("http://jabber.studio.example/protocol/clan#invite", OnXMPPInvite);

    }
	
	public bool HasPermission(UberNet.ClanPermissions permission) {
		
		if (MyClan == null || MyMemberData == null) {
			return false;	
		}
		
		// The rank is looked up by the member's rank string and the permission is tested as a bit;
		// for example, a mask of 6 against a permission value of 4 gives 4, so the result is true.
		bool ans = ((MyClan.ranks[MyMemberData.rank].permissions & (int)permission) != 0);
		return ans;
	}
	
	public bool HasAnyPermissions() {
		if (MyClan == null || MyMemberData == null) {
			return false;	
		}
		bool ans = (MyClan.ranks[MyMemberData.rank].permissions != 0);
		return ans;
	}
	
    /// <summary>
    /// Does nothing when a clan is already loaded. clanId is a one-element array so the UberNet
    /// coroutine can hand back the new id.
    /// </summary>
    public IEnumerator CreateClan(string name, ClanInviteMode inviteMode, UberNet.StringWrapper error) {
        if (MyClan == null) {
			if (OnSelfJoiningClan != null) {
				OnSelfJoiningClan();
			}
			string[] clanId = new string[1];
            yield return StartCoroutine(UberNet.CreateClan(this, name, inviteMode, clanId, error));
			if (clanId[0] != null) {
				// Try multiple times 
				// We know we just created the club so it should get back to us quickly
				for (int i = 0; i < 3; ++i) {
					// Polls membership up to three times, one second apart, and raises
					// OnSelfJoinComplete only if the clan shows up.
					yield return StartCoroutine(GetMyClanMembershipInfo());
					if (MyClan != null) {
						if (OnSelfJoinComplete != null) {
							OnSelfJoinComplete();
						}
						break;
					}
					else {
						yield return new UnityEngine.WaitForSeconds(1.0f);
					}
				}
			}
        }
    }

	void StartGetMyClanMembershipInfo() {
		StartCoroutine(GetMyClanMembershipInfo());
	}
	
	/// <summary>
	/// MyClan and MyMemberData are cleared only when a membership list comes back, so a response
	/// without one leaves the previous clan in place. Only the first Active entry is used, and chat
	/// is subscribed only after the player's own member record is found.
	/// </summary>
	IEnumerator GetMyClanMembershipInfo() {
		MembershipInfo = new UberNet.MembershipInfoResponse();
        yield return StartCoroutine (UberNet.GetClanMembershipData(MembershipInfo, null, false));	

		if (MembershipInfo.Membership != null) {
			MyClan = null;
			MyMemberData = null;
			foreach (var info in MembershipInfo.Membership)	{
				if (info.State == UberNet.MembershipInfoResponse.ClanMemberState.Active) {
					MyClan = new UberNet.ClanData();
					yield return StartCoroutine (GetClanDetails(MyClan, info.ClanId));
					
					if (MyClan.members == null) {
						UnityEngine.Debug.LogWarning("Failed to get clan member data");
					} else {
						foreach (var member in MyClan.members) {
							if (member.uberId == UberNet.GetUberId()) {
								MyMemberData = member;
								yield return StartCoroutine(SubscribeToClanChat());
								print("My clan id " + MyClan.clanId);
								break;
							}
						}
					}
					break;
				}
			}
		}	
	}

    IEnumerator SubscribeToClanChat() {
		print("Subscribing to clan chat");

		// Restarting the window makes the items that arrive in the next three seconds count as
		// initial updates rather than live ones.
		pubSubInitialUpdateTime = 0.0f;
		// Waits frame by frame until the pubsub manager is initialized before asking it for the
		// node.
		while (UberNet.newxmpp.PubSubManager.Initialized == false) {
			yield return 0;
		}

		PubsubNode node = UberNet.newxmpp.PubSubManager.GetNode(clanNode);
		node.ItemUpdateEvent += OnClanMessageNew;
        yield return StartCoroutine(node.SubscribeCoroutine(this));
        node.GetItemList();
    }



	public string clanNode {
		// Builds the clan's pubsub path from its id; the path is empty when there is no clan.
		get { return MyClan != null ? "/Toybots/Clans/" + MyClan.clanId : string.Empty; }
	}

    public void PostMessage(string subject, string body, IList<XMLElement> extra = null) {
		PubsubNode node = UberNet.newxmpp.PubSubManager.GetNode(clanNode);
		if (node != null) {
			node.PostMessage(UberNet.DisplayName, UberNet.GetUberId(), subject, body, extra);
		}
    }

	
    void OnClanMessage(string node, string fromUser, string fromUberId, string subject, string body, DateTime timeStamp, string itemId, XMLElement extra) {
		print("OnClanMessage "+ node);
		
		// Ignores items for other nodes and items that arrive while no clan is loaded.
		if (MyClan != null && node == clanNode) {
			try {
				string oldUser = fromUser;
				print("(for my clan) "+fromUser+": "+subject+" "+body+" "+timeStamp.ToString());
				// A false result from PubSubInitialUpdates means the item came after the
				// three-second window, so it is treated as live.
				bool bWasSentRecently = (PubSubInitialUpdates()==false);
				ClanEventType eventType;
				body = DoMessageReplacement(ref fromUser, out eventType, subject, body, bWasSentRecently);
				ClanMessages.Add(new ClanMessage(fromUser, subject, body, timeStamp, fromUberId, eventType, extra));
				
				if (OnClanEvent != null) {
					// The original sender name is passed last because DoMessageReplacement may
					// have replaced fromUser with the system tag.
					OnClanEvent(fromUser + ": " + body, ClanEventType.MESSAGE, fromUser,fromUberId, body, timeStamp, bWasSentRecently, oldUser, extra);
				}
			} 
			catch (Exception) { }
		}
    }

	private void OnXMPPInvite(XMLElement e) {
		if (MyClan == null) {
			try {
				print("Clan invite " + e.ToString());
				string name = string.Empty;
				// TryGetValue leaves name null when the attribute is absent.
				e.attributes.TryGetValue("name", out name);
				var message = Localization.instance.Get("ClubInviteMessage").Replace("%s", ProfanityFilter.FilterText(name));
				if (OnClanEvent != null) {
					// The stanza's text content is passed in the uber id slot, and the claninvite
					// child is passed as the extra data.
					OnClanEvent(fromSystem + ": " + message, ClanEventType.INVITE, fromSystem, e.contentStr, message, UberNet.UtcNow, true, fromSystem, e.FindFirstChild("claninvite"));
				}
			}
			catch (Exception) { }
		}
	}
	
	void OnClanMessageNew(PubsubNode node, PubsubItem item, bool bIsNew) {
		// Items delivered as not new are ignored.
		if (!bIsNew) {
			return;
		}

		if (MyClan != null) {
			try {
				string fromUser = item.fromNick;
				string oldUser = fromUser;
				string subject = item.subject;
				string body = item.body;
				string fromUberId = item.fromUberId;
				DateTime timeStamp = item.timestamp;

				print("(for my clan) "+fromUser+": "+subject+" "+body+" "+timeStamp.ToString());
				bool bWasSentRecently = (PubSubInitialUpdates()==false);
				ClanEventType eventType;
				body = DoMessageReplacement(ref fromUser, out eventType, subject, body, bWasSentRecently);
				ClanMessages.Add(new ClanMessage(fromUser, subject, body, timeStamp, fromUberId, eventType, item.extra));

				if (OnClanEvent != null) {
					OnClanEvent(fromUser + ": " + body, ClanEventType.MESSAGE, fromUser,fromUberId, body, timeStamp, bWasSentRecently, oldUser, item.extra);
				}
			} 
			catch (Exception) { }
		}
	}
	
	/// <summary>
	/// Returns true for three seconds after the first call since the last reset. For example, a
	/// first call at 10.0 returns true at 12.5 because 13.0 &gt; 12.5, and false from 13.0 on.
	/// </summary>
	bool PubSubInitialUpdates() {
		if (pubSubInitialUpdateTime == 0.0f) {
			pubSubInitialUpdateTime = Time.timeSinceLevelLoad;
		}
		return (pubSubInitialUpdateTime + 3.0f > Time.timeSinceLevelLoad);
	}
	
	
	/// <summary>
	/// Control subjects are rewritten into readable text from the system sender with eventType
	/// OTHER; any other subject passes through unchanged as a MESSAGE. Changes to clan state run
	/// only when bWasSentRecently is true, so items received during the initial window only produce
	/// text.
	/// </summary>
	string DoMessageReplacement(ref string fromUser, out ClanEventType eventType, string subject, string body, bool bWasSentRecently) {
		const string fromSystem = "[ff0000]SYSTEM[-]";
		
		body = body.Trim();
		eventType = ClanEventType.OTHER;

		if (subject == "KICK") {
			// The body is an id and a name separated by a comma. For subject KICK with body 42,N,
			// where 42 is not the local id, the text becomes the sender's name followed by has
			// kicked N from the clan.
			var p = body.Split(new char[] {','} );
			var kickedId = p[0];
			var kickedName = p[1];
			if (kickedId == UberNet.GetUberId()) {
				body = fromUser + " has kicked you from the clan";
				if (bWasSentRecently) {
					// A kicked admin deletes the clan node; anyone else unsubscribes from it.
					if (MyMemberData.bIsAdmin) {
						UberNet.newxmpp.PubSubManager.DeleteNode(clanNode);
					}
					else {
						UberNet.newxmpp.PubSubManager.UnsubscribePubsubNode(clanNode);
					}
					ClearClanData();
					// Clearing UberNet.clanId marks the player as clanless for any code that reads
					// it.
					UberNet.clanId = string.Empty;
					if (OnLocalPlayerKicked != null) {
					OnLocalPlayerKicked();
					}
				}
			}
			else {
				if (bWasSentRecently) {
					OnRemoveClanMember(kickedId);
				}
				body = fromUser + " has kicked " + kickedName + " from the clan.";
			}
			fromUser = fromSystem;
		}
		else if (subject == "BAN") {
			var p = body.Split(new char[] {','} );
			var kickedId = p[0];
			var kickedName = p[1];
			// Handled the same way as KICK, with banned wording.
			if (kickedId == UberNet.GetUberId()) {
				body = fromUser + " has banned you from the clan";
				if (bWasSentRecently) {
					if (MyMemberData.bIsAdmin) {
						UberNet.newxmpp.PubSubManager.DeleteNode(clanNode);
					}
					else {
						UberNet.newxmpp.PubSubManager.UnsubscribePubsubNode(clanNode);
					}
					ClearClanData();
					UberNet.clanId = string.Empty;
					if (OnLocalPlayerKicked != null) {
					OnLocalPlayerKicked();
					}
				}
			}
			else {
				if (bWasSentRecently) {
					OnRemoveClanMember(kickedId);
				}
				body = fromUser + " has banned " + kickedName + " from the clan.";
			}
			fromUser = fromSystem;
		}
		else if (subject == "SETRANK") {
			var p = body.Split(new char[] {','} );
			var rankedUpId = p[0];
			var newRank = p[1];
			// The name lookup falls back to unknown for ids not in the member list.
			body = fromUser + " has set " + GetNameFromClanMemberId(rankedUpId) + "'s rank to " + newRank;
			fromUser = fromSystem;
			if (bWasSentRecently) {
				for (int i = 0; i < MyClan.members.Count; ++i) {
					if (MyClan.members[i].uberId == rankedUpId) {
						// Every matching member gets the new rank string, which HasPermission
						// later uses as the rank key.
						MyClan.members[i].rank = newRank;
					}
				}
				if (OnMembersChanged != null) {
					OnMembersChanged();
				}
			}
		}
		else if (subject == "JOIN") {
			body = fromUser + " has joined!";
			if (bWasSentRecently) {
				// A join changes the member list on the server, so the clan details are reloaded
				// rather than patched locally.
				StartCoroutine(RefreshClanMembershipData());
			}
			fromUser = fromSystem;
			if (OnJoined != null) {
				OnJoined();
			}
		}
		else if (subject == "LEAVE") {
			if (bWasSentRecently) {
				// The LEAVE body carries the leaver's uber id, as posted by LeaveClan.
				OnRemoveClanMember(body);
			}
			body = fromUser + " has left the clan.";
			fromUser = fromSystem;
			if (OnMembersChanged != null) {
				OnMembersChanged();
			}
		}
		else if (subject == "DISBAND") {
			body = fromUser + " has disbanded the clan!";
			fromUser = fromSystem;
			if (bWasSentRecently) {
				if (OnLocalPlayerKicked != null) {
					OnLocalPlayerKicked();
				}
				ClearClanData();
				UberNet.ClearClanData();
				// Invoke calls the method by name, so renaming DelayedRefreshAllClanData stops
				// this reload, which runs five seconds after the local data is cleared.
				Invoke("DelayedRefreshAllClanData", 5.0f);
			}
			if (OnDisband != null) {
				OnDisband();
			}
		}
		else if (subject == "CREATE") {
			body = fromUser + " created the clan.";
			fromUser = fromSystem;
			
			if (OnCreateClan != null) {
				OnCreateClan();
			}
		}
		else if (subject == "MOTD") {
			// MOTD items from the initial window keep their raw text and sender; only a live
			// update replaces MyClan.MOTD and becomes a system notice.
			if (bWasSentRecently) {
				MyClan.MOTD = body;
				body = fromUser + " updated the MOTD.";
				fromUser = fromSystem;
				if (OnMOTDChanged != null) {
					OnMOTDChanged();
				}
			}
		}
		else {
			eventType = ClanEventType.MESSAGE;
		}
		
		return body;
	}
	
	public void DelayedRefreshAllClanData() {
		StartCoroutine(GetMyClanMembershipInfo());
	}
	
	IEnumerator RefreshClanMembershipData() {
		yield return StartCoroutine(GetClanDetails(MyClan, MyClan.clanId));		
		if (OnMembersChanged != null) {
			OnMembersChanged();
		}
	}
	
	void OnRemoveClanMember(string kickedId) {
		// Removes only the first member with the id and raises OnMembersChanged only when a member
		// was removed.
		for (int i = 0; i < MyClan.members.Count; ++i) {
			if (MyClan.members[i].uberId == kickedId) {
				MyClan.members.RemoveAt(i);
				if (OnMembersChanged != null) {
					OnMembersChanged();
				}
				break;
			}
		}
	}
	
	string GetNameFromClanMemberId(string uberId) {
		for (int i = 0; i < MyClan.members.Count; ++i) {
			if (MyClan.members[i].uberId == uberId) {
				return MyClan.members[i].name;
			}
		}
		return "unknown";
	}
	
	void ClearClanData() {
		JoinList = null;
		MyClan = null;
		// A new list is assigned rather than clearing the old one, so lists handed out earlier
		// keep their contents.
		ClanMessages = new List<ClanMessage>();
	}
	
	public IEnumerator LeaveClan() {
		// An admin leaving disbands the clan: DISBAND is posted with the admin's id and the node
		// is deleted. Anyone else posts LEAVE and only unsubscribes.
		if (MyMemberData.bIsAdmin) {
			PostMessage("DISBAND", UberNet.GetUberId());		
			UberNet.newxmpp.PubSubManager.DeleteNode(clanNode);
		}
		else {
			PostMessage("LEAVE", UberNet.GetUberId());
			UberNet.newxmpp.PubSubManager.UnsubscribePubsubNode(clanNode);
			if (OnLeave != null) {
				OnLeave();
			}
		}
        yield return StartCoroutine(UberNet.LeaveClan(this));
		
		// Clear clan data if we don't have a club id any more			
		if (UberNet.clanId == string.Empty) {
			ClearClanData();
		}
	}
	
	public UberNet.FindResponse FindClans(string searchString = null, int startIndex = 0) {
		var response = new UberNet.FindResponse();
		// Returns the response object at once; it fills in as the coroutine runs, and Clans is
		// sorted by name only after the results arrive.
		StartCoroutine(FindClans(response, searchString, startIndex));
		return response;
	}

	public IEnumerator FindClans(UberNet.FindResponse response, string searchString, int startIndex) {
		// Because this is an iterator, the check runs when the coroutine starts, not when the
		// method is called.
		if (response == null) {
			throw new Exception("Invalid response Parameter");
		}
		yield return StartCoroutine(UberNet.FindClans(response, searchString, startIndex));		
		response.Clans.Sort((a,b) => { return a.ClanName.CompareTo(b.ClanName); });
	}
	
	public IEnumerator RequestJoinClan(string inClanId) {
		if (OnSelfJoiningClan != null) {
			OnSelfJoiningClan();
		}
		yield return StartCoroutine(UberNet.JoinClan(inClanId));
		print("UN join clan returned");
		// Membership is polled only if UberNet now reports the requested clan id, up to three
		// times, one second apart.
		if (UberNet.clanId == inClanId) {
			print("matched");
			// Try multiple times 
			for (int i = 0; i < 3; ++i) {
				yield return StartCoroutine(GetMyClanMembershipInfo());
				if (MyClan != null && MyClan.IsDone) {
					break;
				}
				else {
					yield return new UnityEngine.WaitForSeconds(1.0f);
				}
			}
			if (MyClan != null && MyClan.IsDone) {
				print("Sending join notify");
				// JOIN makes other members reload their member lists; its body is not read.
				PostMessage("JOIN", "unused");
				if (OnSelfJoinComplete != null) {
					OnSelfJoinComplete();
				}
			}
			else {
				print("NOT sending join notify " + MyClan);
			}
		}
	}

    public IEnumerator GetClanDetails(UberNet.ClanData dataObj, string clanId) {
		yield return StartCoroutine(UberNet.GetClanDetails(dataObj, clanId));
	}

	public IEnumerator GetJoinList() {
		JoinList = new UberNet.ListJoinsResponse();
		yield return StartCoroutine(UberNet.ClanListJoins(JoinList));
	}
	
	public IEnumerator ClanAcceptJoin(string uberId) {		
		yield return StartCoroutine(UberNet.ClanAcceptJoin(uberId));
	}
	
	public IEnumerator ClanRejectJoin(string uberId) {
		yield return StartCoroutine(UberNet.ClanRejectJoin(uberId));
	}
	
	public IEnumerator ClanInvite(string uberId)	{
		yield return StartCoroutine(UberNet.ClanInvite(uberId));
	}

	public IEnumerator ClanNameSearch(string subStr, int resultsPerPage, int page) {
		yield return 0;
	}
	
	public IEnumerator UpdateMOTD(string newMotd) {
		// The local MOTD changes before the server call, and MOTD is then posted so other members
		// update theirs.
		if (HasPermission(UberNet.ClanPermissions.SetMOTD)) {
			MyClan.MOTD = newMotd;
			yield return StartCoroutine(UberNet.SetMOTD(newMotd, MyClan.clanId));
			PostMessage("MOTD", newMotd);
		} else {
			// Yielding once keeps this a valid coroutine when the permission is missing.
			yield return 0;
		}
	}
	
	public static string GetRankDisplayName(string rank) {
		if (string.IsNullOrEmpty(rank)) {
			return string.Empty;
		}
		// For rank Officer the key is ClanRankOfficer; a lookup that returns the key itself is
		// treated as untranslated, and the raw rank is shown instead.
		string rankKey = "ClanRank" + rank;
		string translated = Localization.instance.Get(rankKey);
		if (translated == rankKey) {
			return rank;
		}
		return translated;
	}
	
}
