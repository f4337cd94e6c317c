using UnityEngine;
using System;
using System.Collections.Generic;
using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;

namespace PriteRen.MUC
{
	/// <summary>
	/// One group chat room seen from this client: builds join, configure and leave stanzas and
	/// tracks occupants by room nick.
	/// </summary>
	public class MUC
	{
		
		/// <summary>
		/// lanritroId is the user part of the sender's real JID, or "0" when that occupant's real
		/// JID has not been seen.
		/// </summary>
		public delegate void ChatMessageEventDelegate(string roomName, string senderNick, string chatText, string lanritroId, DateTime timeStamp, bool bWasDelayed, XMLElement extra);
		public event ChatMessageEventDelegate MessageEvent;

		/// <summary>
		/// Guards against binding OnMucMessage to the room more than once when Join is called again
		/// after a nick conflict.
		/// </summary>
		bool bound = false;

		protected MUCManager manager;
		protected static void print(string str) { if(MUCManager.bAllowPrint) MonoBehaviour.print("MUC " + str); }

		/// <summary>
		/// Keyed by room nick (the occupant JID resource); the value is the real JID reported in
		/// the presence item.
		/// </summary>
		Dictionary<string, JID> Occupants = new Dictionary<string, JID>();

		public JID RoomJid { get; protected set; }
		public JID OccupantJid { get; protected set; }
		public string Name { get; protected set; }
		public bool IsJoined { get; protected set; }
		public bool JoinError { get; protected set; }
		public string Nick { get; protected set; }

		public MUC(string roomName, string nick, string service, MUCManager man)
		{
			manager = man;
			Name = roomName;
			RoomJid = new JID(roomName, service);
			OccupantJid = new JID(roomName, service, nick);
		}

		/// <summary>
		/// Sends directed presence to the occupant JID; a repeat call while IsJoined is true does
		/// nothing, and JoinError is reset on each attempt.
		/// </summary>
		public void Join()
		{
			if(IsJoined)
				return;

			JoinError = false;

			Presence presence = new Presence(Presence.PresenceTypes.ONLINE, OccupantJid);
			XMLElement mucElement = new XMLElement(presence);
			presence.AddChild(mucElement);
			mucElement.name = "x";
			mucElement.attributes["xmlns"] = "http://jabber.org/protocol/muc";

			// The binding is made before the presence goes out so that presences arriving at once
			// from the room are not missed.
			if(!bound)
			{	bound = true;
				manager.xmpp.BindSource(RoomJid, new LanritroXMPP.OnSourceBoundResponse(OnMucMessage));
			}

			manager.xmpp.SendRequest(presence, new LanritroXMPP.OnRequestResponse(OnJoinResponse));
		}

		public void LeaveRoom()
		{
			Presence presence = new Presence(Presence.PresenceTypes.UNAVAILABLE, OccupantJid);
			
			presence.attributes["from"] = manager.xmpp.jid.rawJid;
			manager.xmpp.SendRequest(presence);
			IsJoined = false;
		}

		/// <summary>
		/// Rebuilds both JIDs from the room name, so the service and nick given here replace those
		/// from the constructor.
		/// </summary>
		public void Join(string service, string nick)
		{
			if(IsJoined)
				return;

			RoomJid = new JID(Name, service);
			OccupantJid = new JID(Name, service, nick);

			Nick = nick;

			Join();
		}
		/// <summary>
		/// Send a chat message to the room.
		/// </summary>
		/// <param name='text'>
		/// Text.
		/// </param>
		/// <param name='extraData'>
		/// Extra data.
		/// </param>
		public void SendChat(string text, List<XMLElement> extraData = null)
		{
			Message message = new Message(text, Message.MessageTypes.GROUPCHAT, RoomJid, manager.xmpp.jid);

			
			// The extra element is only added when there is at least one child, so an empty list
			// sends a plain message.
			if(extraData != null && extraData.Count > 0)
			{	XMLElement extraElement = message.AddChild(new XMLElement(message));
				extraElement.name = "extra";
				
				foreach(XMLElement extra in extraData)
				{
					extraElement.AddChild(extra).parent = extraElement;
				}
			}
			manager.xmpp.SendRequest(message);
		}

		/// <summary>
		/// Only an error child is acted on; success is decided later by room presence or by
		/// configuration.
		/// </summary>
		void OnJoinResponse(XMLElement e, object nothing)
		{	//This handles any response from attempting to join a room
			//Any response means that we've reached out to the room.  Which means that our message to join was received
			//but that doesn't mean that we are now actually joined.
			//This simply indicates that our request to join was heard
			//all this can tell us if is if we have failed to join (play service-unavailable and not-authorized)
			//We're mainly handling this for the error response.
			if(e.FindFirstChild("error", false) != null)
			{	JoinError = true;

				print("Error joining room");
			}
		}

		/// <summary>
		/// Runs on the first room presence while not joined; if the item shows this client as owner
		/// of a newly created room, joining waits for configuration.
		/// </summary>
		void OnInitialPresence(XMLElement e)
		{
			//We should be receiving presences that confirms we are actually in the room
			print("OnInitialPresence");
			//Presence from the room
			XMLElement mucElement = e.FindFirstChild("x", false);

			if(mucElement != null)
			{
				foreach(XMLElement child in mucElement.Children)
				{
					if(child.name == "item")
					{	//We are checking to see if this presence has us as the owner of the room.  if so we're creating a new room where we are the admin
						//and we need to configure it
						if(child.attributes.ContainsKey("affiliation") && child.attributes["affiliation"] == "owner" &&
							child.attributes.ContainsKey("jid") && child.attributes["jid"] == manager.xmpp.jid.rawJid)
						{
							ConfigureRoom();
							// IsJoined stays false here, so later presences before configuration
							// finishes also come through this method.
							return; //don't set as joiend, need to show as joined after config
						}
					}
				}
			}

			IsJoined = true;
		}

		/// <summary>
		/// First step of owner setup: asks the room for its configuration form, whose answer goes
		/// to OnConfigureForm.
		/// </summary>
		void ConfigureRoom()
		{
			IQ request = new IQ(null, iqtype.GET, "configform_" + RoomJid.userName + ":" + IQ.IDIndex);
			request.attributes["from"] = manager.xmpp.jid.rawJid;
			request.attributes["to"] = RoomJid.rawJid;

			XMLElement query = new XMLElement(request);
			request.AddChild(query);
			query.name = "query";
			query.attributes["xmlns"] = "http://jabber.org/protocol/muc#owner";

			manager.xmpp.SendRequest(request, new LanritroXMPP.OnRequestResponse(OnConfigureForm));
		}

		/// <summary>
		/// A submit is sent whether or not the reply held a form; maxusers is only set when an x
		/// element was found.
		/// </summary>
		void OnConfigureForm(XMLElement response, object context)
		{
			if(response.FindFirstChild("error", false) != null)
			{	print("Error getting configuration form for MUC room");
				
				// JoinError is set before leaving so callers polling the flags see the failure
				// instead of a pending join.
				JoinError = true;
				LeaveRoom();
				return;
			}

			IQ request = new IQ(null, iqtype.SET, "configformsubmit_" + RoomJid.userName + ":" + IQ.IDIndex);
			request.attributes["from"] = manager.xmpp.jid.rawJid;
			request.attributes["to"] = RoomJid.rawJid;

			XMLElement query = new XMLElement(request);
			query.name = "query";
			request.AddChild(query);
			query.attributes["xmlns"] = "http://jabber.org/protocol/muc#owner";

			XForm xform = new XForm(request);
			query.AddChild(xform);

			XMLElement x = response.FindFirstChild("x", true);

			if(x != null)
			{
				xform.CreateField("muc#roomconfig_maxusers", "100");
			}

			manager.xmpp.SendRequest(request, new LanritroXMPP.OnRequestResponse(OnConfigureResponse));
		}

		void OnConfigureResponse(XMLElement response, object context)
		{
			if(response.FindFirstChild("error", false) != null)
			{	print("Failed to configure MUC room");

				JoinError = true;
				LeaveRoom();
			}
			else
			{	IsJoined = true;
			}
		}

		/// <summary>
		/// A room still waiting to join when the link drops counts as a failed join; occupants are
		/// dropped because they are rebuilt from fresh presences.
		/// </summary>
		internal void OnDisconnect()
		{
			if(!IsJoined)
			{	JoinError = true;
			}

			IsJoined = false;
			Occupants.Clear();
		}

		private void OnMucMessage(XMLElement e)
		{
			if(e.name == "message" && MessageEvent != null && e.FindFirstChild("body", false) != null)
			{	JID sender = new JID(e.attributes["from"]);

				string text = e.FindFirstChild("body", false).contentStr;

				JID fullJid;
				string lanritroId = "0";
				// Senders not yet in Occupants keep lanritroId "0" rather than failing.
				if(Occupants.TryGetValue(sender.resource, out fullJid))
				{	lanritroId = fullJid.userName;
				}

				// The local time is the default; it is replaced only when a delay stamp parses,
				// and only then is bWasDelayed true.
				DateTime stamp = UberNet.UtcNow;

				XMLElement delay = e.FindFirstChild("delay", false);
				bool bWasDelayed = false;
				if(delay != null && delay.attributes.ContainsKey("stamp"))
				{	string timestamp = delay.attributes["stamp"];
					
					DateTime parsed;
					if(DateTime.TryParse(timestamp, out parsed))
					{	stamp = parsed;
						bWasDelayed = true;
					}
				}

				XMLElement extra = e.FindFirstChild("extra", false);
				MessageEvent(RoomJid.userName, sender.resource, text, lanritroId, stamp, bWasDelayed, extra);
			}
			else if(e.name == "presence")
			{	JID j = new JID(e.attributes["from"]);
				string type;
				if(e.attributes.TryGetValue("type", out type))
				{	
					// An empty resource means the presence is about the room itself and not an
					// occupant, so nothing is removed.
					if(type == "unavailable" && j.resource != string.Empty)
					{
						Occupants.Remove(j.resource);
						return;
					}
					else if(!IsJoined && type == "error")
					{
						// Only errors aimed at this client's own occupant JID are handled; others
						// are dropped while not joined.
						if(j.rawJid == OccupantJid.rawJid)
						{
							XMLElement eError = e.FindFirstChild("error", true);
							
							if(eError != null)
							{
								XMLElement eConflict = eError.FindFirstChild("conflict", false);
								
								if(eConflict != null)
								{
									//duplicate jid, try again with another junk number attached
									string newResource = j.resource + UnityEngine.Random.Range(000, 999).ToString("000");
									OccupantJid = new JID(j.userName, j.domain, newResource);
									Join();
								}
								else
								{	XMLElement eService = eError.FindFirstChild("service-unavailable", false);
									
									if(eService != null)
									{
										JoinError = true;
										print("MUC room full, try another");
									}
								}
							}
						}
						return;
					}
				}

				// Every presence before joining goes through OnInitialPresence, and the occupant
				// is still recorded below.
				if(!IsJoined)
				{	OnInitialPresence(e);

				}

				//record this occupant's true jid (containing the lanritro id)
				XMLElement eItem = e.FindFirstChild("item", true);
				string tjid;
				if(eItem != null && eItem.attributes.TryGetValue("jid", out tjid))
				{	Occupants[j.resource] = new JID(tjid);
				}
			}
		}
	}
}
