/*
 * Keeps track of the pubsub nodes this client owns and is subscribed to, filling two maps from two
 * server queries that run as coroutines on a host MonoBehaviour once the XMPP connection is ready.
 * FindNodes starts both queries. Their callbacks fill ownedNodes and subscribedNodes and set the
 * matching Found flag, and Initialized turns true only after both have replied. GetNode returns
 * the node already held in either map, so a recorded path maps to one shared object. The delete
 * and unsubscribe coroutines wait for Initialized, unbind the node's handler from the pubsub
 * service, send the request, and then drop the path from both maps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;
using PriteRen.MUC;

namespace PriteRen.Pubsub
{
	public class PubsubManager
	{
		internal static readonly bool bAllowPrint = true;

		protected static void print(string str) { if(bAllowPrint) MonoBehaviour.print("PubsubManager " + str); }

		MonoBehaviour CoroutineHost;

		public bool OwnedNodesFound { get; protected set; }
		public bool SubscribedNodesFound { get; protected set; }

		/// <summary>
		/// True only after both OnAffiliations and OnSubscriptions have run, whether or not they
		/// found any nodes and even if the server answered with an error.
		/// </summary>
		public bool Initialized { get { return SubscribedNodesFound && OwnedNodesFound; } }
		
		Dictionary<string, PubsubNode> ownedNodes = new Dictionary<string, PubsubNode>();
		Dictionary<string, PubsubNode> subscribedNodes = new Dictionary<string, PubsubNode>();

		/// <summary>
		/// FindNodes sets this and only OnDisconnect clears it, so the two queries start at most
		/// once per connection.
		/// </summary>
		bool searchingForNodes;

		internal LanritroXMPP xmpp;

		public PubsubManager(LanritroXMPP parent, MonoBehaviour coroutineHost)
		{
			xmpp = parent;
			CoroutineHost = coroutineHost;
		}

		public void OnDisconnect()
		{
			OwnedNodesFound = false;
			SubscribedNodesFound = false;

			ownedNodes = new Dictionary<string, PubsubNode>();
			subscribedNodes = new Dictionary<string, PubsubNode>();
			searchingForNodes = false;
			FindNodes();
		}

		public void FindNodes()
		{
			// When the host GameObject is inactive nothing starts and the flag stays false, so a
			// later call can try again.
			if(searchingForNodes == false && CoroutineHost.gameObject.activeSelf == true)
			{	searchingForNodes = true;
				CoroutineHost.StartCoroutine(FindOwnedNodes());
				CoroutineHost.StartCoroutine(RetrieveSubscriptions());
			}
		}

		IEnumerator FindOwnedNodes()
		{	
			// Waits for the connection by polling IsReady once a second through WaitForConnection,
			// because the request needs the pubsub service and the client's own JID.
			if(!xmpp.IsReady)
			{	yield return CoroutineHost.StartCoroutine(WaitForConnection());
			}

			IQ request = PriteRen.JabberStanza.IQ.Pubsub.CreateIQ(iqtype.GET, "pubsub");
			XMLElement pubsub = request.FindFirstChild("pubsub", false);
			request.attributes["to"] = xmpp.GetPubsubService();
			request.attributes["from"] = xmpp.jid.rawJid;

			pubsub.AddChild(new XMLElement(pubsub)).name = "affiliations";

			xmpp.SendRequest(request, new LanritroXMPP.OnRequestResponse(OnAffiliations));
		}

		IEnumerator RetrieveSubscriptions()
		{
			if(!xmpp.IsReady)
			{	yield return CoroutineHost.StartCoroutine(WaitForConnection());
			}

			IQ request = PriteRen.JabberStanza.IQ.Pubsub.CreateIQ(iqtype.GET, "pubsub");
			XMLElement pubsub = request.FindFirstChild("pubsub", false);
			request.attributes["to"] = xmpp.GetPubsubService();
			request.attributes["from"] = xmpp.jid.rawJid;

			pubsub.AddChild(new XMLElement(pubsub)).name = "subscriptions";

			xmpp.SendRequest(request, new LanritroXMPP.OnRequestResponse(OnSubscriptions));
		}

		public IEnumerator WaitForConnection()
		{
			while(!xmpp.IsReady)
			{	yield return new WaitForSeconds(1);
			}
		}

		void OnAffiliations(XMLElement response, object nothing)
		{	
			print("Affiliation response " + response.ToString());

			XMLElement eAffiliations = response.FindFirstChild("affiliations", true);

			if(eAffiliations != null)
			{	
				foreach(XMLElement affiliation in eAffiliations.Children)
				{
					if(affiliation.name == "affiliation")
					{	string aff;

						// An affiliation with no affiliation attribute is kept as owned; only an
						// explicit value other than "owner" is skipped.
						if(affiliation.attributes.TryGetValue("affiliation", out aff) && aff != "owner")
						{
							continue;
						}

						string nodePath;

						if(affiliation.attributes.TryGetValue("node", out nodePath))
						{	ownedNodes[nodePath] = GetNode(nodePath);
							ownedNodes[nodePath].SetOwned(true);
						}
					}
				}
			}

			// This is set even when the reply has no affiliations element, so Initialized is not
			// held back by an error reply.
			OwnedNodesFound = true;

		}

		internal void AddSubscribedNode(PubsubNode node)
		{
			subscribedNodes[node.path] = node;
		}

		internal void AddOwnedNode(PubsubNode node)
		{
			ownedNodes[node.path] = node;
		}

		void OnSubscriptions(XMLElement response, object nothing)
		{
			print("Subscriptions response " + response.ToString());

			XMLElement eSubscriptions = response.FindFirstChild("subscriptions", true);
			
			if(eSubscriptions != null)
			{	foreach(XMLElement subscription in eSubscriptions.Children)
				{
					if(subscription.name == "subscription")
					{	string nodePath;

						//we don't actually need to check if these are actually subscribed, by the fact that they are in this collection,
						//server has considered them subscribed
						string subscriptionStatus;
						// subscriptionStatus is null when the attribute is missing, and it is
						// passed to SetStatus unchanged.
						subscription.attributes.TryGetValue("subscription", out subscriptionStatus);
						
						string subid = string.Empty;
						subscription.attributes.TryGetValue("subid", out subid);

						if(subscription.attributes.TryGetValue("node", out nodePath))
						{	PubsubNode node = GetNode(nodePath);
							subscribedNodes[nodePath] = node;

							node.SetStatus(subscriptionStatus);
							node.SetSubid(subid);
						}
					}
				}
			}

			SubscribedNodesFound = true;
		}

		public PubsubNode GetNode(string nodePath)
		{
			PubsubNode node = GetExistingNode(nodePath);

			// A new node is not stored here; OnAffiliations, OnSubscriptions, AddOwnedNode or
			// AddSubscribedNode put it into a map.
			if(node == null)
			{	node = new PubsubNode(this, nodePath);
			}

			return node;
		}

		public PubsubNode GetExistingNode(string nodePath)
		{
			PubsubNode node;
			// ownedNodes is searched first, so for a path in both maps the owned entry is
			// returned.
			if(ownedNodes.TryGetValue(nodePath, out node))
				return node;
			
			if(subscribedNodes.TryGetValue(nodePath, out node))
				return node;

			return null;
		}

		public PubsubNode CreateNode(string nodePath, PubsubConfig config)
		{	PubsubNode node = GetNode(nodePath);
			
			node.Create(config);

			return node;
		}

		public IEnumerator DeleteNodeCoroutine(string nodePath)
		{
			// Waits one frame at a time until both initial queries have answered, so that
			// GetExistingNode sees the filled maps.
			while(!Initialized)
			{	yield return 0;
			}

			PubsubNode node = GetExistingNode(nodePath);

			if(node != null)
			{	xmpp.UnbindSource(new JID(xmpp.GetPubsubService()), new LanritroXMPP.OnSourceBoundResponse(node.OnPubsubSource));
			}

			LanritroXMPP.SendRequestCoroutineContext context = new LanritroXMPP.SendRequestCoroutineContext();
			IQ iq = PriteRen.JabberStanza.IQ.Pubsub.CreateIQ(iqtype.SET, "deletenode");
			iq.attributes["from"] = xmpp.jid.rawJid;
			iq.attributes["to"] = xmpp.GetPubsubService();

			PriteRen.JabberStanza.IQ.Pubsub ps = iq.FindFirstChild("pubsub", false) as PriteRen.JabberStanza.IQ.Pubsub;

			// Node deletion is an owner operation in XEP-0060, so "#owner" is appended to the
			// pubsub element's namespace.
			ps.attributes["xmlns"] = ps.attributes["xmlns"] + "#owner";
			XMLElement deleteElem = ps.AddChild(new XMLElement(ps));
			
			deleteElem.name = "delete";
			deleteElem.attributes["node"] = nodePath;

			yield return CoroutineHost.StartCoroutine(xmpp.SendRequestCoroutine(iq, context));

			// Only a successful reply removes the path. On failure the node stays recorded,
			// although its handler is already unbound.
			if(IQ.IsSuccess(context.response))
			{	RemoveFromAll(nodePath);
			}
		}

		void RemoveFromAll(string nodePath)
		{
			ownedNodes.Remove(nodePath);
			subscribedNodes.Remove(nodePath);
		}

		public void DeleteNode(string nodePath)
		{
			// The caller gets no result from this; to wait for completion, yield on
			// DeleteNodeCoroutine instead.
			CoroutineHost.StartCoroutine(DeleteNodeCoroutine(nodePath));
		}

		public IEnumerator UnsubscribePubsubNodeCoroutine(string nodePath)
		{
			while(!Initialized)
			{	yield return 0;
			}

			PubsubNode node = GetExistingNode(nodePath);

			if(node != null)
				xmpp.UnbindSource(new JID(xmpp.GetPubsubService()), new LanritroXMPP.OnSourceBoundResponse(node.OnPubsubSource));

			LanritroXMPP.SendRequestCoroutineContext context = new LanritroXMPP.SendRequestCoroutineContext();
			IQ iq = PriteRen.JabberStanza.IQ.Pubsub.CreateIQ(iqtype.SET, "unsubscribe");
			iq.attributes["from"] = xmpp.jid.rawJid;
			iq.attributes["to"] = xmpp.GetPubsubService();

			PriteRen.JabberStanza.IQ.Pubsub ps = iq.FindFirstChild("pubsub", false) as PriteRen.JabberStanza.IQ.Pubsub;
			XMLElement unsubElem = ps.AddChild(new XMLElement(ps));
			
			unsubElem.name = "unsubscribe";
			unsubElem.attributes["node"] = nodePath;
			unsubElem.attributes["jid"] = xmpp.jid.rawJid;

			yield return CoroutineHost.StartCoroutine(xmpp.SendRequestCoroutine(iq, context));
		
			// Unlike in delete, the path is removed from both maps whatever the server answered.
			RemoveFromAll(nodePath);
		}

		public void UnsubscribePubsubNode(string nodePath)
		{
			CoroutineHost.StartCoroutine(UnsubscribePubsubNodeCoroutine(nodePath));
		}		
	}
}
