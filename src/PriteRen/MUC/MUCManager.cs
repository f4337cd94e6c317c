/*
 * Manages group-chat rooms and the server's room directory on top of LanritroXMPP. Every OnConnect
 * from the client resets each known MUC and rejoins them all with the saved nick, or
 * UberNet.DisplayName if none is saved. JoinRoom and JoinAll store the nick they joined with for
 * those rejoins. RefreshServerList and UpdateRoomData are coroutines. They send disco requests
 * through SendRequestCoroutine and write the results into ServerRooms.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Mono.Xml;
using UnityEngine;

namespace PriteRen.MUC
{
	public class MUCManager
	{
        internal static readonly bool bAllowPrint = true;
        protected static void print(string str)
		{ if (bAllowPrint) MonoBehaviour.print("MUCManager " + str); }
		
		public MUCManager(LanritroXMPP parent)
		{
			xmpp = parent;
			rooms = new List<MUC>();
			ServerRooms = new List<ServerRoom>();
			xmpp.OnConnect += this.OnConnect;
		}
		
        /// <summary>
        /// Stored only when a join is actually attempted, and reused on reconnect.
        /// </summary>
        string savedNick;
		public List<MUC> rooms;
		
        public delegate void OnJoinAllDelegate();
        public event OnJoinAllDelegate OnJoinAll;
        
        internal LanritroXMPP xmpp;
        
		void OnConnect()
		{
			foreach (MUC muc in rooms)
			{
				muc.OnDisconnect();
			}
			// OnConnect follows JabberReady, so rooms are rejoined after login and after every
			// automatic reconnect.
			JoinAll(savedNick != null ? savedNick : UberNet.DisplayName);
		}
		
		public class ServerRoom
		{
	        public JID jid;
	        public string name;
			public int currentMemberCount;
			public ServerRoom(JID roomJid, string roomName)
			{
			 	jid = roomJid;
			 	name = roomName;
				// -1 means the occupant count has not been read yet. UpdateRoomData sets it.
				currentMemberCount = -1;
			}
		};
        public List<ServerRoom> ServerRooms;
        
		// Uses Disco
		public IEnumerator RefreshServerList()
		{
			print("RefreshServerList");
			// Normal refresh, we don't need the subscriber count
			while(xmpp.GetMucService() == string.Empty || xmpp.jid == null)
			{
				yield return 0;
			}
			XMLElement req = PriteRen.JabberStanza.IQ.Disco.CreateIQ(PriteRen.JabberStanza.IQ.Disco.DiscoType.ITEMS, "disco");
			req.attributes["to"] = xmpp.GetMucService();
			req.attributes["from"] = xmpp.jid.rawJid;
			
			LanritroXMPP.SendRequestCoroutineContext context = new LanritroXMPP.SendRequestCoroutineContext();
			
			yield return xmpp.CoroutineHost.StartCoroutine(xmpp.SendRequestCoroutine(req, context));
			
			if (context.IsDone && PriteRen.JabberStanza.IQ.IQ.IsSuccess(context.response))
			{
				// The list is replaced only after a successful reply, so a failed refresh keeps
				// the old entries.
				ServerRooms.Clear();
				
				XMLElement queryElem = context.response.FindFirstChild("query", false);

				foreach (XMLElement child in queryElem.Children)
				{
					if (child.name == "item")
					{
						string jidStr = string.Empty;
						if (child.attributes.TryGetValue("jid", out jidStr))
						{
							// Only items whose JID starts with the literal prefix are kept. The
							// room name may be null if the item has none.
							if (jidStr.IndexOf("toyrush") == 0)
							{
								string nameStr = null;
								child.attributes.TryGetValue("name", out nameStr);
								ServerRooms.Add(new ServerRoom(new JID(jidStr), nameStr));
							}
						}
					}
				}
			}
		}
		
		public IEnumerator UpdateRoomData(List<ServerRoom> rooms)
		{
			print("UpdateRoomData " + rooms.Count);
			// All info requests are sent at once and then awaited one by one, so the total wait is
			// about that of the slowest reply.
			Dictionary<Coroutine, KeyValuePair<LanritroXMPP.SendRequestCoroutineContext, ServerRoom>> coroutines
				= new Dictionary<Coroutine, KeyValuePair<LanritroXMPP.SendRequestCoroutineContext, ServerRoom>>();
			foreach (ServerRoom room in rooms)
			{
				XMLElement req = PriteRen.JabberStanza.IQ.Disco.CreateIQ(PriteRen.JabberStanza.IQ.Disco.DiscoType.INFO, "disco");
				req.attributes["to"] = room.jid.rawJid;
				req.attributes["from"] = xmpp.jid.rawJid;
				
				LanritroXMPP.SendRequestCoroutineContext context = new LanritroXMPP.SendRequestCoroutineContext();
				coroutines.Add(xmpp.CoroutineHost.StartCoroutine(xmpp.SendRequestCoroutine(req, context)),
							   new KeyValuePair<LanritroXMPP.SendRequestCoroutineContext, ServerRoom>(context, room));
			}
			
			foreach (Coroutine c in coroutines.Keys)
			{
				yield return c;
			}
			
			foreach (KeyValuePair<LanritroXMPP.SendRequestCoroutineContext, ServerRoom> data in coroutines.Values)
			{
				if (data.Key.IsDone)
				{
					XMLElement xform = data.Key.response.FindFirstChild("x", true);
					if (xform != null)
					{
						foreach (XMLElement e in xform.Children)
						{
							// Reads the occupant field of the room info form. A missing or
							// unparsable value leaves the earlier count in place.
							if (e.attributes.ContainsKey("var") && e.attributes["var"] == "muc#roominfo_occupants")
							{
								XMLElement valueChild = e.FindFirstChild("value", false);
								if (valueChild != null)
								{
									int newCount = -1;
									if (int.TryParse(valueChild.contentStr, out newCount))
									{
										data.Value.currentMemberCount = newCount;
									}
								}
							}
						}
					}
				}
			}
		}
		
		public MUC JoinRoom(string roomName, string nick)
		{
			print("JoinRoom called " + roomName);
			// An existing room is returned as it is, and the nick is ignored.
			MUC room = rooms.Find(r => (r.Name == roomName));
			if (room == null)
			{
				room = new MUC(roomName, nick, xmpp.GetMucService(), this);
				rooms.Add(room);
				// Without a nick or a known MUC service, the room is only recorded, to be joined
				// by JoinAll when the next OnConnect fires.
				if (nick != null && nick != string.Empty && xmpp.GetMucService() != string.Empty)
				{
					savedNick = nick;
					room.Join();
				}
			}
			return room;
		}
		
		public void JoinAll(string nick)
		{	
			print("JoinAll called " + nick + ", " + rooms.Count);
			if (nick != string.Empty && xmpp.GetMucService() != string.Empty)
			{
				savedNick = nick;
				foreach (MUC room in rooms)
				{
					room.Join(xmpp.GetMucService(), nick);
				}
			}
			// OnJoinAll is raised even when no join was attempted.
			if (OnJoinAll != null)
			{
				OnJoinAll();
			}
		}
		
		public List<ServerRoom> FindRooms(Predicate<ServerRoom> pred)
		{
			return ServerRooms.FindAll(pred);
		}
	}
}
