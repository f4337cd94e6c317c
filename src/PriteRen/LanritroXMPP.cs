/*
 * Runs an XMPP client session over LanritroXMPPSocket and LanritroXMLStanzaStream, from connection
 * through login to stanza routing. A coroutine pumps the socket every frame. Connect starts an
 * async connect, and OnSocketConnect opens the stream. A login handler pair then works through
 * STARTTLS, PLAIN auth, stream restart, resource bind, session and presence. The first presence
 * received swaps in the connected handler pair and flushes the requests queued while not ready.
 * After that, stanzas are routed to request callbacks by id, to bound handlers by sender and
 * namespace, and to OnStreamError. An aborted socket clears the session state and reconnects after
 * 15 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Mono.Xml;
using UnityEngine;

using PriteRen;
using PriteRen.MUC;
using PriteRen.JabberStanza;
using PriteRen.Pubsub;

namespace PriteRen
{
	public class LanritroXMPP
	{
		/// <summary>
		/// Created once in the constructor and reused by every Connect.
		/// </summary>
		private LanritroXMPPSocket socket;
		private LanritroXMLStanzaStream stanzaStream;
		
		private bool    bLoggedIn;
		private bool 	presenceSet;
		/// <summary>
		/// False in the web player. STARTTLS is then skipped and auth mechanisms are accepted
		/// without TLS.
		/// </summary>
		private bool    bUseTLS = true;
		
		/// <summary>
		/// Connect saves these four values so that Reconnect and WaitForReconnect can repeat it.
		/// </summary>
		private string  connectedHostName;
		private int     savedPort;
		private string 	authUser;
		private string 	authPassword;
				
        protected static readonly bool bAllowPrint = true;
        protected static void print(string str)
		{ if (bAllowPrint) MonoBehaviour.print("LanritroXMPP " + str); }
		
        public delegate void OnConnectDelegate();
        public event OnConnectDelegate OnConnect;
        
        /// <summary>
        /// The context object given to SendRequest is handed back unchanged with the response.
        /// </summary>
        public delegate void OnRequestResponse(XMLElement response, object context);
        public delegate void OnSourceBoundResponse(XMLElement response);
        
        public MonoBehaviour CoroutineHost { get; set; }
        public JID jid { get; private set; }
		
		public LanritroXMPP(MonoBehaviour coroutineHost)
		{	
			this.CoroutineHost = coroutineHost;
			socket = new LanritroXMPPSocket();
			socket.OnConnect += this.OnSocketConnect;
			// The pump coroutine loops forever and never stops itself, so the socket is updated on
			// every frame the host runs.
			coroutineHost.StartCoroutine(this.Update());
			
			requestCache = new List<XMLElement>();
			
			RequestBindings = new Dictionary<string, KeyValuePair<OnRequestResponse, object>>();
			
			MucManager = new PriteRen.MUC.MUCManager(this);
	        PubSubManager = new PubsubManager(this, coroutineHost);
			PubSubManager.FindNodes();
	        sourceBindings = new Dictionary<string, List<OnSourceBoundResponse>>();
	        namespaceBindings = new Dictionary<string, List<OnSourceBoundResponse>>();
			
			// -1 until Connect has been called.
			savedPort = -1;
			
			if (Application.isWebPlayer)
			{
				bUseTLS = false;
			}
		}
		
		public bool IsConnectionRequested { get; protected set; }
		
		/// <summary>
		/// True only after auth success, a bound JID and the first incoming presence. SendRequest
		/// queues requests until then.
		/// </summary>
		public bool IsReady { get {return bLoggedIn && jid != null && presenceSet;} }
		
		IEnumerator Update()
		{	
			while (true)
			{
				socket.Update();
				yield return 0;
			}
		}
		
		/// <summary>
		/// Only saves settings and starts the connect. The stream and login begin in
		/// OnSocketConnect.
		/// </summary>
		public void Connect(string hostname, int port, string username, string password)
		{				
			IsConnectionRequested = true;
			connectedHostName = hostname;
			savedPort = port;
			authUser = username;
			authPassword = password;
			bLoggedIn = false;
			socket.ConnectAsync(hostname, port);
		}
		
		public void Disconnect()
		{
			IsConnectionRequested = false;
			if (stanzaStream != null)
			{
				// The stream is closed before the socket, which unsubscribes its data handler.
				stanzaStream.Close();
			}
			if (socket != null)
			{
				socket.Close();
			}
			bLoggedIn = false;
			jid = null;
			presenceSet = false;
			stanzaStream = null;
			
			PubSubManager.OnDisconnect();
		}
		
		public void Reconnect()
		{
			// Works only after Disconnect has cleared the request flag and a host is known from an
			// earlier Connect.
			if (!IsConnectionRequested && !string.IsNullOrEmpty(connectedHostName))
			{
				Connect(connectedHostName, savedPort, authUser, authPassword);
			}
		}
		
		void OnSocketConnect(LanritroXMPPSocket pSocket)
		{
			// Ignores connect events from any socket other than the current one.
			if (this.socket != pSocket)
			{
				print("OnSocketConnect mismatch");
				return;
			}
			print("Socket connected");
			// Removing and then adding keeps exactly one abort subscription when the same socket
			// connects again.
			this.socket.OnAbort -= this.OnSocketAbort;
			this.socket.OnAbort += this.OnSocketAbort;
			
			stanzaStream = new LanritroXMLStanzaStream(CoroutineHost);
			stanzaStream.UseSocket( this.socket );
			// The opening stream header is sent before the handlers are attached and parsing
			// begins. The reply is read once the parser starts.
			stanzaStream.SendRaw("<?xml version='1.0'?> <stream:stream to='"+ UberNet.xmppHost
				+ "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
						
			this.stanzaStream.OnStartElement += this.OnStartElementLogin;
			this.stanzaStream.OnCaptureComplete += this.OnElementLogin;
			this.stanzaStream.BeginProcessing();
		}
		
		void OnSocketAbort(LanritroXMPPSocket abortSocket)
		{
			if (this.socket == abortSocket)
			{
				socket.Close();
				bLoggedIn = false;
				jid = null;
				presenceSet = false;
				stanzaStream.Close();
				stanzaStream = null;
				// Reconnects after the delay whatever IsConnectionRequested is.
				CoroutineHost.StartCoroutine(WaitForReconnect());
			}
		}
		
		IEnumerator WaitForReconnect()
		{
			yield return new WaitForSeconds(15.0f);
			Connect(connectedHostName, savedPort, authUser, authPassword);
		}
		
		/// <summary>
		/// Marks which login-phase elements get captured. proceed and success are handled at their
		/// start tag because they need no content.
		/// </summary>
		void OnStartElementLogin(LanritroXMLStanzaStream.XMLElementDecoded element)
		{	
			if (element.name == "starttls")
			{
				// With TLS on, starttls is captured so OnElementLogin answers it. Otherwise the
				// socket is told to skip TLS.
				if (bUseTLS)
					element.Capture = true;
				else
					socket.SkipTLS();
			}
			else if (element.name == "proceed")
			{
				// XMPP needs the stream to be reopened after TLS, so a fresh header follows
				// BeginTLS.
				socket.BeginTLS();
				stanzaStream.SendRaw("<?xml version='1.0'?> <stream:stream to='"+ UberNet.xmppHost
					+ "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
			}
			else if (element.name == "mechanism" && (socket.TLSReady || !bUseTLS))
			{
				element.Capture = true;
			}
			// Login element
			else if (element.name == "success")
			{
				// A successful auth restarts the stream. The bind feature in the new stream is
				// only captured once bLoggedIn is true.
				bLoggedIn = true;
				stanzaStream.SendRaw("<?xml version='1.0'?> <stream:stream to='"+ UberNet.xmppHost
					+ "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
			}
			// Bind request
			else if (element.name == "bind" && bLoggedIn)
			{
				// Also matches the bind element inside the server's iq reply. Its
				// OnCaptureComplete fires before the iq's.
				element.Capture = true;
			}
			else if (element.name == "error")
			{
				element.Capture = true;
			}
			else if (element.name == "iq")
			{
				element.Capture = true;				
			}
			else if (element.name == "presence")
			{
				element.Capture = true;
			}
		}
		
		void OnElementLogin(LanritroXMLStanzaStream.XMLElementDecoded element)
		{
			print("Stanza received " + element + " (" + element.name + ") " + element.contentStr + " " + socket.TLSReady);
			// Login elements
			if (element.name == "starttls")
			{
				stanzaStream.SendRaw("<starttls xmlns=\"urn:ietf:params:xml:ns:xmpp-tls\"/>");
			}
			else if (element.name == "mechanism" && (socket.TLSReady || !bUseTLS))
			{
				// Only the PLAIN mechanism leads to an Auth stanza. Other mechanism names are
				// ignored.
				if (element.contentStr == "PLAIN")
				{
					// Use Plain auth
					Auth auth = new Auth(authUser, authPassword);
					stanzaStream.SendStanza(auth);
				}
			}
			else if (element.name == "error")
			{
				print("Received error from Jabber");
			}
			// Connected elements
			else if (element.name == "bind")
			{
				// Set our JID
				XMLElement jid = element.FindFirstChild("jid", false);
				// The bind feature has no jid child, so a bind request is sent. The bind in the iq
				// result carries the JID, which is stored before a session is requested.
				if (jid == null)
				{
					stanzaStream.SendStanza( JabberStanza.IQ.Bind.CreateIQ("toybots"));
				}
				else
				{
					this.jid = new JID(jid.contentStr);
					stanzaStream.SendStanza( JabberStanza.IQ.Session.CreateIQ());
				}
			}
			else if (element.name == "iq" && jid != null)
			{
				XMLElement session = element.FindFirstChild("session", false);
				if (session != null)
				{
					Presence pres = new Presence(Presence.PresenceTypes.ONLINE);
					stanzaStream.SendStanza(pres);
				}
			}
			else if (element.name == "presence")
			{
				// The first presence ends the login phase. Its handlers are replaced by the
				// connected-phase handlers.
				this.stanzaStream.OnStartElement -= this.OnStartElementLogin;
				this.stanzaStream.OnCaptureComplete -= this.OnElementLogin;
				this.stanzaStream.OnStartElement += this.OnStartElementConnected;
				this.stanzaStream.OnCaptureComplete += this.OnCaptureElementConnected;
				presenceSet = true;
				JabberReady();
			}
		}
		
		/// <summary>
		/// Sends the queued requests in the order they were added, then raises OnConnect, so
		/// listeners see the backlog already sent.
		/// </summary>
		private void JabberReady()
		{
			// process the request cache
			print("processing request cache " + requestCache.Count);
			foreach (XMLElement element in requestCache)
			{
				stanzaStream.SendStanza( element );
			}
			requestCache.Clear();
			
			if (OnConnect != null)
			{
				OnConnect();
			}
		}
		
		List<XMLElement> requestCache;
		Dictionary<string, KeyValuePair<OnRequestResponse,object>> RequestBindings;
		
		/// <summary>
		/// A response callback is stored only when resp is given and the element has an id.
		/// Otherwise the reply is not routed back.
		/// </summary>
		public void SendRequest(XMLElement e, OnRequestResponse resp = null, object context = null)
		{
			print("SendRequest " + e.ToString());
			
			string id;
			if (resp != null && e.attributes.TryGetValue("id", out id))
			{
				RequestBindings[id] = new KeyValuePair<OnRequestResponse, object>(resp, context);
			}
			
			if (IsReady)
			{
				stanzaStream.SendStanza( e );
			}
			else
			{
				// The request is held until JabberReady sends it after login.
				requestCache.Add(e);
			}
		}
		
		public class SendRequestCoroutineContext
		{
			public bool IsDone = false;
			public XMLElement response = null;
		}
		
		/// <summary>
		/// The element must carry an id, because the reply is matched only by id. The coroutine
		/// yields every frame until OnRequestCoroutine marks the context done.
		/// </summary>
		public IEnumerator SendRequestCoroutine(XMLElement e, SendRequestCoroutineContext context)
		{
			print("SendRequest " + e.ToString());
			
			string id;
			if (e.attributes.TryGetValue("id", out id))
			{
				RequestBindings[id] = new KeyValuePair<OnRequestResponse, object>(OnRequestCoroutine, context);
			}
			else
			{
				throw new Exception("Only requests with IDs in the request and response can be used with SendRequsetCoroutine");
			}
			
			if (IsReady)
			{
				stanzaStream.SendStanza( e );
			}
			else
			{
				requestCache.Add(e);
			}
			
			while (!context.IsDone) yield return 0;
		}
		
		/// <summary>
		/// Called through RequestBindings by OnCaptureElementConnected.
		/// </summary>
		void OnRequestCoroutine(XMLElement e, object context)
		{
			SendRequestCoroutineContext ctx = context as SendRequestCoroutineContext;
			ctx.IsDone = true;
			ctx.response = e;
		}
		
        Dictionary<string, List<OnSourceBoundResponse>> sourceBindings;
        Dictionary<string, List<OnSourceBoundResponse>> namespaceBindings;

        public event OnSourceBoundResponse OnStreamError;
        
        /// <summary>
        /// Handlers are keyed by the JID's rawJid. Several handlers may share a key, and adding the
        /// same one twice makes it run twice.
        /// </summary>
        public void BindSource(JID source, OnSourceBoundResponse resp)
        {
            List<OnSourceBoundResponse> delgs;
            if (!sourceBindings.TryGetValue(source.rawJid, out delgs))
            {
                delgs = new List<OnSourceBoundResponse>();
                sourceBindings[source.rawJid] = delgs;
            }
            delgs.Add(resp);
        }
        
        public void BindNamespace(string ns, OnSourceBoundResponse resp)
        {
            List<OnSourceBoundResponse> delgs;
            if (!namespaceBindings.TryGetValue(ns, out delgs))
            {
                delgs = new List<OnSourceBoundResponse>();
                namespaceBindings[ns] = delgs;
            }
            delgs.Add(resp);
        }
        
        public void UnbindSource(JID source, OnSourceBoundResponse resp)
        {
            List<OnSourceBoundResponse> delgs;
            if (sourceBindings.TryGetValue(source.rawJid, out delgs))
            {
                delgs.Remove(resp);
                // An emptied key is removed, so OnStartElementConnected stops capturing stanzas
                // from that sender.
                if (delgs.Count == 0)
                {
                    sourceBindings.Remove(source.rawJid);
                }
            }
        }
        
        public void UnbindNamespace(string ns, OnSourceBoundResponse resp)
        {
            List<OnSourceBoundResponse> delgs;
            if (namespaceBindings.TryGetValue(ns, out delgs))
            {
                delgs.Remove(resp);
                if (delgs.Count == 0)
                {
                    namespaceBindings.Remove(ns);
                }
            }
        }
		
		public MUCManager MucManager { get; protected set; }
		
		public PubsubManager PubSubManager { get; protected set; }
		
		public string GetMucService()
		{
			// Both service names return an empty string until Connect has stored a host name.
			// MUCManager waits on that empty value.
			if (connectedHostName != null && connectedHostName != string.Empty)
			{
				return "conference."+UberNet.xmppHost;
			}
			return string.Empty;
		}
		
		public string GetPubsubService()
		{
			if (connectedHostName != null && connectedHostName != string.Empty)
			{
				return "pubsub." + UberNet.xmppHost;
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Captures a stanza if its id has a pending request, its sender is bound exactly or in its
		/// StripResource form, its xmlns is bound, or it is a stream error.
		/// </summary>
		private void OnStartElementConnected(LanritroXMLStanzaStream.XMLElementDecoded element)
		{
			string id;
			if (element.attributes.TryGetValue("id", out id) && RequestBindings.ContainsKey(id))
			{
				element.Capture = true;
			}
			
			string from;
			if (element.attributes.TryGetValue("from", out from))
			{
                if (sourceBindings.ContainsKey(from))
                {
                    element.Capture = true;
                }
                
                JID fromJid = new JID(from);
                if (sourceBindings.ContainsKey(fromJid.StripResource))
                {
	                element.Capture = true;
	            }
            }
			
			string xmlns;
			if (element.attributes.TryGetValue("xmlns", out xmlns) && namespaceBindings.ContainsKey(xmlns))
			{
				element.Capture = true;
			}
			
			if (element.name.ToLower() == "stream:error")
			{
				element.Capture = true;
			}
		}
        
		private void OnCaptureElementConnected(LanritroXMLStanzaStream.XMLElementDecoded element)
		{
			string id;
			KeyValuePair<OnRequestResponse,object> dgPair;
			if (element.attributes.TryGetValue("id", out id) && RequestBindings.TryGetValue(id, out dgPair))
			{
				// The callback runs before its id is removed, so each id is answered once.
				dgPair.Key(element, dgPair.Value);
				RequestBindings.Remove(id);
			}
			
			string from;
			List<OnSourceBoundResponse> delgs;
			if (element.attributes.TryGetValue("from", out from))
			{
                if (sourceBindings.TryGetValue(from, out delgs))
				{
					// duplicate the list for modifications in response to the event 
					List<OnSourceBoundResponse> events = new List<OnSourceBoundResponse>(delgs);
                    foreach (OnSourceBoundResponse resp in events)
                    {
                        resp(element);
                    }
                }
                				
                // try 'from' minus resource
                JID fromJid = new JID(from);
                // The resource check stops the same handlers from running twice when from already
                // has no resource.
                if (fromJid.resource != string.Empty && sourceBindings.TryGetValue(fromJid.StripResource, out delgs))
				{
					// duplicate the list for modifications in response to the event 
					List<OnSourceBoundResponse> events = new List<OnSourceBoundResponse>(delgs);
                    foreach (OnSourceBoundResponse resp in events)
                    {
                        resp(element);
                    }
                }
			}
			
			string xmlns;
			if (element.attributes.TryGetValue("xmlns", out xmlns) && namespaceBindings.TryGetValue(xmlns, out delgs))
			{
				// duplicate the list for modifications in response to the event 
				List<OnSourceBoundResponse> events = new List<OnSourceBoundResponse>(delgs);
                foreach (OnSourceBoundResponse resp in events)
                {
                    resp(element);
                }
			}
			
			// The name is compared in lower case, so the match ignores case.
			if (element.name.ToLower() == "stream:error" && OnStreamError != null)
			{
				OnStreamError(element);
			}
		}
	}
}
