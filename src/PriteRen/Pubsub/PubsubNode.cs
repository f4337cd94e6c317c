using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;
using PubsubStanza = PriteRen.JabberStanza.IQ.Pubsub;

namespace PriteRen.Pubsub
{
	/// <summary>
	/// One client-side view of a pubsub node at the given path on the connection's pubsub service.
	/// It tracks ownership, subscription state, existence and a local cache of items kept in step
	/// with server events.
	/// </summary>
	public class PubsubNode
	{
		string subid;

		protected static void print(string str)
		{
			if (PubsubManager.bAllowPrint)
				MonoBehaviour.print("PubsubNode " + str);
		}

		public PubsubNode(PubsubManager man, string nodePath)
		{
			manager = man;
			subid = string.Empty;
			path = nodePath;
			itemsInternal = new List<PubsubItem>();

			// Every node binds its own handler to the shared pubsub service source, so each
			// incoming pubsub message reaches all nodes and each one filters by its own path.
			man.xmpp.BindSource(new JID(man.xmpp.GetPubsubService()), OnPubsubSource);
		}

		// ================== Members

		/// <summary>
		/// The path to the node, relative to a server/PubsubManager
		/// </summary>
		public string path { get; protected set; }

		/// <summary>
		/// The PubsubManager managing this node (and by proxy XMPP connection)
		/// </summary>
		PubsubManager manager;

		/// <summary>
		/// In our server on this device, we can add pubsub nodes. This specifies whether we can create them, delete them, change config, etc.
		/// </summary>
		public bool isOwned { get; protected set; }

		// Our manager tells us whether we own this node; if it knows, the node exists
		internal void SetOwned(bool bOwned)
		{
			isOwned = bOwned;
			exists = true;
		}

		/// <summary>
		/// Whether we're subscribed to a node, or if it's unconfigured in the subscription list, or not in the list or unknown at all
		/// </summary>
		public NodeSubscriptionType status { get; protected set; }
		public enum NodeSubscriptionType
		{
			UNKNOWN,
			SUBSCRIBED,
			UNCONFIGURED,
		}

		// The only way we can get a subscription list is via our manager, so it sets our status through this function
		internal void SetStatus(string newStatus)
		{
			switch (newStatus)
			{
				case "subscribed":
					status = NodeSubscriptionType.SUBSCRIBED;
					break;

				case "unconfigured":
					status = NodeSubscriptionType.UNCONFIGURED;
					break;

				default:
					status = NodeSubscriptionType.UNKNOWN;
					break;
			}

			// Obviously if we found it, it exists
			exists = true;
		}

		/// <summary>
		/// Whether this pubsub node exists yet on the server--is set if we create a node, attempt to list items from an existing node, subscribe
		/// to a node, etc.
		/// </summary>
		public bool exists { get; protected set; }

		// The only way we can have a subid is via our manager. Note that if we already have one and it's different,
		// we unsubscribe from it
		internal void SetSubid(string newSubid)
		{
			// The first non-empty subid is kept. A later, different non-empty one is sent an
			// unsubscribe, which drops the duplicate subscription while keeping the stored subid.
			// An empty newSubid never changes anything.
			if (subid == string.Empty)
				subid = newSubid;
			else if (subid != newSubid && newSubid != string.Empty)
				Unsubscribe(newSubid);
		}

		internal void Unsubscribe(string oldSubid)
		{
			// The server answer is ignored because the request is sent with no callback.
			var newIQ = PubsubStanza.CreateIQ(iqtype.SET, "unsub");

			var oldPS = newIQ.FindFirstChild("pubsub", false);
			var unsubElement = oldPS.AddChild(new XMLElement(oldPS));
			unsubElement.name = "unsubscribe";
			unsubElement.attributes["node"] = path;
			unsubElement.attributes["jid"] = manager.xmpp.jid.rawJid;
			unsubElement.attributes["subid"] = oldSubid;

			newIQ.attributes["to"] = manager.xmpp.GetPubsubService();
			newIQ.attributes["from"] = manager.xmpp.jid.rawJid;
			manager.xmpp.SendRequest(newIQ, null, null);
		}

		// Helper method potentially used by multiple coroutines
		IQ CreateSubscriptionIQ()
		{
			var newIQ = PubsubStanza.CreateIQ(iqtype.SET, "subscribe");

			// CreateIQ always adds a pubsub child, so this lookup is only null if that helper
			// changes.
			var pubsubElement = newIQ.FindFirstChild("pubsub", false) as PubsubStanza;
			var subElement = pubsubElement.AddChild(new XMLElement(pubsubElement));
			subElement.name = "subscribe";
			subElement.attributes["node"] = path;
			subElement.attributes["jid"] = manager.xmpp.jid.rawJid;

			newIQ.attributes["from"] = manager.xmpp.jid.rawJid;
			newIQ.attributes["to"] = manager.xmpp.GetPubsubService();
			return newIQ;
		}

		/// <summary>
		/// Subscribe to this node. If the node doesn't exist, this also creates it (non-owned). Asynchronous; result handled internally.
		/// </summary>
		public void Subscribe()
		{
			// Only if we know of no subscription yet do we try to subscribe
			if (status == NodeSubscriptionType.UNKNOWN)
			{
				var newIQ = CreateSubscriptionIQ();
				manager.xmpp.SendRequest(newIQ, OnSubscribe, null);
			}
		}

		public IEnumerator SubscribeCoroutine(MonoBehaviour requester)
		{
			if (status == NodeSubscriptionType.UNKNOWN)
			{
				var newIQ = CreateSubscriptionIQ();

				// And now send the damn thing
				LanritroXMPP.SendRequestCoroutineContext context = new LanritroXMPP.SendRequestCoroutineContext();
				yield return requester.StartCoroutine(manager.xmpp.SendRequestCoroutine(newIQ, context));
				OnSubscribe(context.response, null);
			}
		}

		void OnSubscribe(XMLElement response, object nothing)
		{
			if (IQ.IsSuccess(response))
			{
				manager.AddSubscribedNode(this);
				// A freshly accepted subscription is treated as UNCONFIGURED until the manager's
				// subscription list reports otherwise.
				status = NodeSubscriptionType.UNCONFIGURED;
				exists = true;
			}
		}

		/// <summary>
		/// Create (or configure) a Pubsub node; non-owned if it doesn't exist, owned if it does. Asynchronous, handled internally
		/// </summary>
		public void Create(PubsubConfig config)
		{
			// The caller's config is mutated and reparented into this request, so one PubsubConfig
			// instance should not be reused across concurrent Create calls.
			config.attributes.Clear();
			config.CreateAllFields();

			var newIQ = PubsubStanza.CreateIQ(iqtype.SET, "configure");
			newIQ.attributes["from"] = manager.xmpp.jid.rawJid;
			newIQ.attributes["to"] = manager.xmpp.GetPubsubService();

			var pubsubElement = newIQ.FindFirstChild("pubsub", false) as PubsubStanza;
			// The owner namespace is the default for configuring an existing node. It is switched
			// back to the plain pubsub namespace below when a create element is sent.
			pubsubElement.attributes["xmlns"] = "http://jabber.org/protocol/pubsub#owner";
			config.parent = pubsubElement;

			// If we don't own it and we're not subscribed to it (the former is a good indication that the node doesn't exist;
			// it if the latter case does, node will exist and it will be owned)
			if (!isOwned && status == NodeSubscriptionType.UNKNOWN)
			{
				pubsubElement.attributes["xmlns"] = "http://jabber.org/protocol/pubsub";
				var createElement = pubsubElement.AddChild(new XMLElement(pubsubElement));
				pubsubElement.AddChild(config);
				createElement.name = "create";
				createElement.attributes["node"] = path;
				// isOwned is set before the server replies, so a failed create still leaves the
				// node marked owned, and a second Create call will send a configure request.
				isOwned = true;
			}
			else
			{
				pubsubElement.AddChild(config);
				config.attributes["node"] = path;
			}

			// And now send the damn thing
			manager.xmpp.SendRequest(newIQ, OnCreateOrConfigure, null);
		}

		/// <summary>
		/// Callback for the creation or configuration request
		/// </summary>
		void OnCreateOrConfigure(XMLElement response, object context)
		{
			string responseType;
			if (response.attributes.TryGetValue("type", out responseType) && responseType == "result")
			{
				exists = true;
				manager.AddOwnedNode(this);
			}
		}

		/// <summary>
		/// Create the request that posts a message to this node.
		/// </summary>
		public IQ CreatePostMessageIQ(string fromNick, string fromLanritroId, string subject, string body, IList<XMLElement> extra, string itemId = null)
		{
			var iq = PubsubStanza.CreateIQ(iqtype.SET, "publish");
			iq.attributes["from"] = manager.xmpp.jid.rawJid;
			iq.attributes["to"] = manager.xmpp.GetPubsubService();

			var parentElement = iq.FindFirstChild("pubsub", false) as PubsubStanza;
			var publishElement = parentElement.AddChild(new XMLElement(parentElement));
			publishElement.name = "publish";
			publishElement.attributes["node"] = path;

			var itemElement = publishElement.AddChild(new XMLElement(publishElement));
			itemElement.name = "item";
			if (itemId != null)
				itemElement.attributes["id"] = itemId;

			var entryElement = itemElement.AddChild(new XMLElement(itemElement));
			entryElement.name = "entry";
			entryElement.SetContents(body);
			entryElement.attributes["fromnick"] = fromNick;
			entryElement.attributes["fromUberId"] = fromLanritroId;
			entryElement.attributes["subject"] = subject;
			// The timestamp comes from UberNet.UtcNow. PubsubItem later parses this string with
			// DateTime.Parse, so the format must stay parseable there.
			entryElement.attributes["time"] = UberNet.UtcNow.ToString();
			if (extra != null)
			{
				var extraElement = entryElement.AddChild(new XMLElement(entryElement));
				extraElement.name = "extra";
				foreach (var element in extra)
					extraElement.AddChild(element).parent = extraElement;
			}

			return iq;
		}

		public void PostMessage(string fromNick, string fromLanritroId, string subject, string body, string itemId = null)
		{
			PostMessage(fromNick, fromLanritroId, subject, body, null, itemId);
		}

		public void PostMessage(string fromNick, string fromLanritroId, string subject, string body, IList<XMLElement> extra, string itemId = null)
		{
			var iq = CreatePostMessageIQ(fromNick, fromLanritroId, subject, body, extra, itemId);
			// The request itself is passed as context so that OnPostMessage can build the local
			// item from the sent entry.
			manager.xmpp.SendRequest(iq, OnPostMessage, iq);

			// We don't add the item in here because we don't know the autogenerated ID yet! It will be added in the OnPostMessage callback.
		}

		public IEnumerator PostMessageCoroutine(MonoBehaviour coroutineHost, string fromNick, string fromLanritroId, string subject, string body, string itemId = null, LanritroXMPP.SendRequestCoroutineContext context = null)
		{
			var iq = CreatePostMessageIQ(fromNick, fromLanritroId, subject, body, null, itemId);

			if (context == null)
				context = new LanritroXMPP.SendRequestCoroutineContext();

			yield return coroutineHost.StartCoroutine(manager.xmpp.SendRequestCoroutine(iq, context));

			// In this case, we can't do the shenanigans we did to compare the result IQ for the ID and whatnot. We'll just do a quick run-around.
			string responseType;
			// context.response is dereferenced here before the null check below, so a missing
			// response throws at this point.
			if (context.response.attributes.TryGetValue("type", out responseType) && responseType == "result")
			{
				// If there's a new ID, add the ID, otherwise simply use the one we passed in
				if (context.response != null && context.response.attributes.ContainsKey("id"))
					AddItem(new PubsubItem(iq.FindFirstChild("item", true), context.response.attributes["id"], this));
				else
					AddItem(new PubsubItem(iq.FindFirstChild("item", true), this));
			}
			else
			{
				print("PostMessageCoroutine failed");
			}
		}

		void OnPostMessage(XMLElement e, object originalPost)
		{
			var originalIQ = originalPost as IQ;
			string responseType;
			if (e.attributes.TryGetValue("type", out responseType) && responseType == "result")
			{
				// If there's a new ID, add the ID, otherwise simply use the one we passed in
				var newItem = e.FindFirstChild("item", true);
				// The server's assigned item id is preferred. Without one, the id passed in is
				// used, and when that was null the item constructor reads a missing attribute.
				if (newItem != null && newItem.attributes.ContainsKey("id"))
					AddItem(new PubsubItem(originalIQ.FindFirstChild("item", true), newItem.attributes["id"], this));
				else
					AddItem(new PubsubItem(originalIQ.FindFirstChild("item", true), this));
			}
			else
			{
				print("OnPostMessage failed");
			}
		}


		/// <summary>
		/// Get our list of items (asynchronous). Nifty.
		/// </summary>
		public delegate void OnItemListDelegate(PubsubNode node);
		public event OnItemListDelegate ItemListEvent;

		IQ CreateItemListRequest()
		{
			var iq = PubsubStanza.CreateIQ(iqtype.GET, "ps_getitems");

			iq.attributes["from"] = manager.xmpp.jid.rawJid;
			iq.attributes["to"] = manager.xmpp.GetPubsubService();

			var pubsubElement = iq.FindFirstChild("pubsub", false) as PubsubStanza;
			var itemElement = pubsubElement.AddChild(new XMLElement(pubsubElement));
			itemElement.name = "items";
			itemElement.attributes["node"] = path;

			return iq;
		}

		public void GetItemList(OnItemListDelegate listCallback = null)
		{
			if (listCallback != null)
				ItemListEvent += listCallback;

			manager.xmpp.SendRequest(CreateItemListRequest(), OnItemList, null);
		}

		public IEnumerator GetItemListCoroutine(MonoBehaviour requester, LanritroXMPP.SendRequestCoroutineContext context = null)
		{
			if (context == null)
				context = new LanritroXMPP.SendRequestCoroutineContext();

			yield return requester.StartCoroutine(manager.xmpp.SendRequestCoroutine(CreateItemListRequest(), context));
			OnItemList(context.response, null);
		}

		void OnItemList(XMLElement listElement, object nothing)
		{
			// Get the list of items
			string responseType;
			if (listElement.attributes.TryGetValue("type", out responseType) && responseType == "result")
			{
				exists = true;
				// The cache is replaced only on success. Listeners still fire on failure, so they
				// must check exists or items themselves.
				itemsInternal.Clear();

				List<PubsubItem> items = PubsubItem.GetItems(listElement, this);
				foreach (var item in items)
					AddItem(item);
			}

			// Callbacks added through GetItemList stay subscribed and fire again on every later
			// list.
			if (ItemListEvent != null)
				ItemListEvent(this);
		}


		/// <summary>
		/// Listen for single item updates on the node
		/// </summary>
		public delegate void OnItemUpdatedDelegate(PubsubNode node, PubsubItem item, bool isNew);
		public event OnItemUpdatedDelegate ItemUpdateEvent;

		public IList<PubsubItem> items { get { return itemsInternal.AsReadOnly(); } }
		// Our main list of items. Added to whenever we get a list request, post something, or a server node pushes something.
		// If it's a edit of a previous item, it'll just get updated rather than added new
		List<PubsubItem> itemsInternal;
		void AddItem(PubsubItem item)
		{
			// First we need to check if its ID alrealdy exists - if it does, we just replace it with this new item
			bool isNew = true;
			exists = true;
			// Items are keyed by ID. A repeat ID updates the existing object in place, so
			// references held by listeners stay valid and receive OnItemUpdate.
			PubsubItem oldItem = itemsInternal.Find((i) => i.ID == item.ID);
			if (oldItem != null)
			{
				isNew = false;
				oldItem.CopyFrom(item);
				item = oldItem;
			}
			else
				itemsInternal.Add(item);

			// And finally let anyone know
			if (ItemUpdateEvent != null)
				ItemUpdateEvent(this, item, isNew);
		}

		internal void OnPubsubSource(XMLElement e)
		{
			if (e.name == "message")
			{
				var eventElement = e.FindFirstChild("event", false);
				if (eventElement != null)
				{
					var itemsElement = eventElement.FindFirstChild("items", false);
					string cmpNode;
					if (itemsElement != null && itemsElement.attributes.TryGetValue("node", out cmpNode) && cmpNode == path)
					{
						// First we should take care of any retractions
						foreach (var child in itemsElement.children)
						{
							if (child.name == "retract")
								OnRetractId(child.attributes["id"]);
						}

						// Now let's make sure we don't just have some other item (can this happen?)
						List<PubsubItem> items = PubsubItem.GetItems(itemsElement, this);
						foreach (var item in items)
							AddItem(item);
					}
				}
			}
		}

		/// <summary>
		/// Retract a message (asynchronous). WARNING!!!! This sets an event and triggers only if the retraction actually happened - so if you delete
		/// a nonexistent item you'll never see it!
		/// </summary>
		private IQ CreateRetractMessageIQ(string ID)
		{
			var newIQ = PubsubStanza.CreateIQ(iqtype.SET, "retract");
			newIQ.attributes["from"] = manager.xmpp.jid.rawJid;
			newIQ.attributes["to"] = manager.xmpp.GetPubsubService();

			var pubsubElement = newIQ.FindFirstChild("pubsub", false) as PubsubStanza;
			var retractElement = pubsubElement.AddChild(new XMLElement(pubsubElement));
			retractElement.name = "retract";
			retractElement.attributes["node"] = path;
			var itemElement = retractElement.AddChild(new XMLElement(retractElement));
			itemElement.name = "item";
			itemElement.attributes["id"] = ID;
			return newIQ;
		}

		public IEnumerator DeleteItemCoroutine(MonoBehaviour coroutineHost, string ID, LanritroXMPP.SendRequestCoroutineContext context)
		{
			if (context == null)
				context = new LanritroXMPP.SendRequestCoroutineContext();

			// The local item is looked up before the request. Its removal waits for a successful
			// retract reply, so listeners never lose an item the server kept.
			PubsubItem item = itemsInternal.Find((i) => i.ID == ID);
			// Not sure if we should make it delete the local version here, wait until callback for that.
			// That way we don't give an item that doesn't exist anymore to anyone

			var iq = this.CreateRetractMessageIQ(ID);
			yield return coroutineHost.StartCoroutine(manager.xmpp.SendRequestCoroutine(iq, context));
			OnRetract(context.response, item);
		}

		/// <summary>
		/// Deletes an item and returns it
		/// </summary>
		public PubsubItem DeleteItem(string ID)
		{
			var newIQ = CreateRetractMessageIQ(ID);

			PubsubItem itemToDelete = itemsInternal.Find((i) => i.ID == ID);
			// Not sure if we should make it delete the local version here, wait until callback for that.
			// That way we don't give an item that doesn't exist anymore to anyone

			manager.xmpp.SendRequest(newIQ, OnRetract, itemToDelete);
			// The returned item may be null when the id is not cached, and it is still in items
			// until the reply arrives.
			return itemToDelete;
		}

		/// <summary>
		/// Deletes an item from the list, if we have it. For robustness, returns a PubsubItem we may not have in the first place (i.e., we'll create a pubsubitem that doesn't exist).
		/// If you want this, use DeleteItem(string ID). If you have a PubsubItem already (from an event for example), use this
		/// </summary>
		public PubsubItem DeleteItem( PubsubItem item)
		{
			return DeleteItem(item.ID);
		}

		void OnRetract(XMLElement e, object itemWrapped)
		{
			// Without a cached item, a successful retract changes nothing locally. Only a server
			// retract event for the id removes it in that case.
			var item = (itemWrapped == null) ? (null) : (itemWrapped as PubsubItem);
			if (item != null && IQ.IsSuccess(e))
			{
				item.SetDeleted();
				itemsInternal.Remove(item);
			}
		}

		void OnRetractId(string id)
		{
			PubsubItem item = itemsInternal.Find((i) => i.ID == id);
			if (item != null)
			{
				item.SetDeleted();
				itemsInternal.Remove(item);
			}
		}
	}
}
