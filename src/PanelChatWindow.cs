/*
 * Runs a chat panel with two modes: a global room chat and a clan feed. On Start it subscribes to
 * clan events and starts a coroutine that joins a random room whose name starts with a
 * language-based prefix and has fewer than 50 members, or else creates a new room with a random
 * suffix. Incoming room and clan messages go through AddEntry into per-mode caches capped at the
 * number of pre-built row objects. Only the current mode's cache is drawn; switching modes hides
 * every row and replays the other cache. Rows are recycled by renaming them so that sorting by
 * name keeps them in message order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PriteRen.MUC;
using PriteRen;

using ColorConverter;

public class PanelChatWindow : MonoBehaviour 
{
	const float SendInterval = 0f;
	/// <summary>
	/// Seed for the generated row names. Appended messages count down from it and prepended older
	/// messages count up from it, so name order follows message time. For example, two appends give
	/// "9998999" and "9998998", and a reversed insert then gives "9999000".
	/// </summary>
	const int defaultTableIndex = 9998999;
	int tableIndex = defaultTableIndex;
	int reversedTableIndex = defaultTableIndex;
	
	string MUCRoomBaseName;			// note that the 'real' room is derived from what we can successfully join. It's dynamically assigned (and can change)
	/// <summary>
	/// Name of the room currently joined or being tried; OnMessageReceived drops messages from any
	/// other room. It is static, so every instance shares it.
	/// </summary>
	public static string MUCRoom = "tbtd";
	
	public UITable chatTable;
	public UIGrid chatGrid;
	public UIInput inputField;
	public GameObject chatTableContainer;
	public GameObject combinedWindowContainer;
	public UILabel ModeGlobalLabel;
	public UISprite ModeGlobalSprite;
	public UILabel ModeClanLabel;
	public UISprite ModeClanSprite;
	public UIPanel ChatWindowPanel;
	public UICheckbox GlobalCheckbox;
	public UICheckbox ClubCheckbox;
	public GameObject ChatPopupPrefab;
	public GameObject ShareButton;
	
	public PanelChatMinimized MinimizedPanel;
	public float maximizeXOffset = 256;
	
	public Color32 FromNameColor;
	public Color32 FromMessageColor;
	public Color32 SelfFromNameColor;
	public Color32 SelfFromMessageColor;
	public Color32 SystemMessageColor;
	
	public Color32 ActiveTabColor;
	public Color32 InactiveTabColor;
	
	public Color32 ActiveTabNameColor;
	public Color32 InactiveTabNameColor;
 
	/// <summary>
	/// When true, OnSubmit locks the input field for five seconds after each send; otherwise the
	/// field is just cleared.
	/// </summary>
	private bool bUseSendInterval;
	
	enum ChatMode { CHAT, CLAN }
	
	/// <summary>
	/// Copy of one message kept per mode so its row can be rebuilt when the player switches back to
	/// that mode.
	/// </summary>
	struct CachedMessage
	{
		public string fromStr;
		public string bodyStr;
		public System.DateTime timeStamp;
		public string lanritroId;
		public string displayName;
		public Color fromColor;
		public Color messageColor;
		public XMLElement extra;
		
		public string timeStr
		{
			// Uses DateTime's default ToString, so the format follows the current culture.
			get { return timeStamp.ToString(); }
		}
		
		public CachedMessage ( string frm, string bdy, string id, System.DateTime timestamp, Color fromCol, Color mesCol, string userDisplayName, XMLElement inExtra ) {
			fromStr = frm;
			bodyStr = bdy;
			lanritroId = id;
			timeStamp = timestamp;
			fromColor = fromCol;
			messageColor = mesCol;
			displayName = userDisplayName;
			extra = inExtra;
		}
	};
	
	/// <summary>
	/// Pool of row transforms. Its Count is also the maximum number of messages each cache holds.
	/// </summary>
	private List<Transform> tableChildren = null;
	private GameObject popup;
	
	private bool bHasSentChat = false;
    private XMLElement ShareData;

    /// <summary>
    /// Both caches are ordered oldest first; index 0 is the message dropped when a cache overflows.
    /// </summary>
    private List<CachedMessage> ChatMessages;
    private List<CachedMessage> ClanMessages;
    private ChatMode CurrentMode;
	
	private ClanManager clanManager;
	
	/// <summary>
	/// Null until the first join attempt, and OnSubmit ignores all input while it is null.
	/// </summary>
	private MUC MUCRoomRef;
	/// <summary>
	/// bJoiningRoom stops a second FindAndJoinRoom from running at the same time; bRestartJoinRoom
	/// asks the running one to start over.
	/// </summary>
	private bool bJoiningRoom = false;
	private bool bRestartJoinRoom = false;

	void Awake()
	{
		print( "Current language " + Localization.instance.currentLanguage );
		// The language name is lowercased into the room prefix, e.g. "English" becomes
		// "toyrush_english".
		MUCRoomBaseName = ("toyrush_" + Localization.instance.currentLanguage).ToLower();
	}
	
    void Start()
    {
		// Needs a GameObject named "Player" that carries a ClanManager; the later subscriptions
		// and mode checks all go through this reference.
		clanManager = GameObject.Find( "Player" ).GetComponent<ClanManager>();
        ChatMessages = new List<CachedMessage>();
        ClanMessages = new List<CachedMessage>();
	
		StartCoroutine( FindAndJoinRoom() );
		
		clanManager.OnClanEvent += OnClanMessageReceived;
		clanManager.OnSelfJoiningClan += HandleOnSelfJoiningClan;
		
        // Rows come from the table's children, or from the grid's children sorted by name so the
        // list order matches the grid's.
        if( chatTable.enabled )
        {
	        tableChildren = chatTable.children;
    	}
		else
		{
			tableChildren = new List<Transform>( chatGrid.transform.childCount );
			for (int i = 0; i < chatGrid.transform.childCount; ++i)
			{
				tableChildren.Add( chatGrid.transform.GetChild(i) );
			}
			
			tableChildren.Sort(UIGrid.SortByName);
		}
        // Every row starts hidden, and the list stays closed until OnMaximize.
        HideAllEntries();
        chatTableContainer.SetActive(false);
        
        ModeGlobalLabel.color = this.ActiveTabNameColor;
        if( ModeGlobalSprite != null )
        	ModeGlobalSprite.color = this.ActiveTabColor;
        
        ModeClanLabel.color = this.InactiveTabNameColor;
        ModeClanSprite.color = this.InactiveTabColor;
        
        UberNet.newxmpp.MucManager.OnJoinAll += OnJoinAll;   
    }
	
	/// <summary>
	/// Joining a new clan empties the clan cache, so the old clan's messages are not restored on
	/// the next switch to clan mode.
	/// </summary>
	void HandleOnSelfJoiningClan() {
		ClanMessages.Clear();
	}
	
	void OnJoinAll() {
		
		// Rejoins only when no join is running and no room is held. A signal that arrives during a
		// join instead flags a restart.
		if( bJoiningRoom == false && UberNet.newxmpp.MucManager.rooms.Count == 0 )
			// if we've been thrown(?) out of the room for 'inactivity'
			StartCoroutine( FindAndJoinRoom() );
		else if( bJoiningRoom )
			// note that sometimes the server will respond to OnJoinAll even when we're in the process of joining
			bRestartJoinRoom = true;
	}
	
	/// <summary>
	/// The outer loop starts over whenever OnJoinAll sets bRestartJoinRoom. The inner loop repeats
	/// until a room is joined: it refreshes member counts, tries up to three random rooms that are
	/// not full, then falls back to creating a new room. bJoiningRoom is cleared only after a join
	/// completes with no restart pending.
	/// </summary>
	IEnumerator FindAndJoinRoom()
	{
		if( bJoiningRoom )
			yield break;
		
		bJoiningRoom = true;
		
		do
		{
			bRestartJoinRoom = false;
			
			yield return StartCoroutine( UberNet.newxmpp.MucManager.RefreshServerList() );
			print ("MUC: Server list refreshed");
			if( bRestartJoinRoom ) {
				print ("MUC: continue");
				// The do-while condition is bRestartJoinRoom, which is true here, so this continue
				// restarts from a fresh server list.
				continue;
			}
					
			// get the ServerRooms with the baseRoomName at the beginning
			List<MUCManager.ServerRoom> filteredRooms =
				UberNet.newxmpp.MucManager.FindRooms( r => r.jid.userName.IndexOf( MUCRoomBaseName ) == 0 );
			
			do
			{
				// Refreshes member counts for the candidates before they are filtered.
				yield return StartCoroutine( UberNet.newxmpp.MucManager.UpdateRoomData( filteredRooms ) );
				print( "MUC: Room data updated" );
				if( bRestartJoinRoom ) {
					print ("MUC: break");
					break;
				}
				
				// Keeps only rooms with 0 to 49 members, so counts of 12, 50 and -1 leave just the
				// room with 12. The list is reassigned, so each pass narrows the previous result.
				filteredRooms = filteredRooms.FindAll( r => (r.currentMemberCount < 50 && r.currentMemberCount >= 0) );			
				
				if( filteredRooms.Count > 0 )
				{
					for (int i=0; i < 3; ++i)
					{			
						// Random.Range with ints excludes the upper bound, so any candidate can be
						// drawn, including the same room more than once.
						int roomIndex = Random.Range( 0, filteredRooms.Count );			
						
						MUCRoom = filteredRooms[ roomIndex ].jid.userName;
						MUCRoomRef = UberNet.newxmpp.MucManager.JoinRoom( MUCRoom, UberNet.DisplayName );
						// Subscribes before waiting so that messages arriving during the join are
						// received.
						MUCRoomRef.MessageEvent += OnMessageReceived;
						
						// Waits one frame at a time until the join succeeds or reports an error.
						while( MUCRoomRef.JoinError == false && MUCRoomRef.IsJoined == false ) {
							yield return 0;
						}

						if( MUCRoomRef.IsJoined )
						{
							// Setting i past the limit ends the retry loop once a room is joined.
							i = 4; // break
						}
						else
						{
							// Unsubscribes from a room that failed so it cannot add entries later.
							MUCRoomRef.MessageEvent -= OnMessageReceived;
						}
					}
				}
				
				// A restart request abandons an unfinished join; the continue below then restarts
				// the outer loop.
				if( bRestartJoinRoom )
					if( MUCRoomRef == null || MUCRoomRef.IsJoined == false ) {
						print ("MUC: break");
						break;
					}
				
				if( MUCRoomRef == null || MUCRoomRef.IsJoined == false )
				{
					// The new name keeps the prefix, so later searches find it, e.g.
					// "toyrush_english" plus 4821 gives "toyrush_english4821".
					string newRoomName = MUCRoomBaseName + Random.Range( 0, 999999999 );
					
					MUCRoom = newRoomName;					
					MUCRoomRef = UberNet.newxmpp.MucManager.JoinRoom( MUCRoom, UberNet.DisplayName );
					MUCRoomRef.MessageEvent += OnMessageReceived;
					
					while( MUCRoomRef.JoinError == false && MUCRoomRef.IsJoined == false )
						yield return 0;
					
					if( MUCRoomRef.IsJoined == false )
					{
						MUCRoomRef.MessageEvent -= OnMessageReceived;
					}
				}
			} while( MUCRoomRef.IsJoined == false );
			
			// Reached after a join when a restart was requested meanwhile, so the search runs
			// again.
			if( bRestartJoinRoom ) {
				continue;
			}
			
			bJoiningRoom = false;
			
		} while( bRestartJoinRoom );

	}
	
	/// <summary>
	/// Hides rows only; the caches stay intact for RestoreCachedMessages.
	/// </summary>
	public void HideAllEntries()
	{
		foreach (Transform child in tableChildren)
		{
			child.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Holds an element to attach to the next sent message; the share button is visible only while
	/// one is pending.
	/// </summary>
	public void SetShareData( XMLElement e ) {
		ShareData = e;
		ShareButton.SetActive( ShareData != null );
	}
	
	/// <summary>
	/// Pressing the share button discards the pending attachment.
	/// </summary>
	void OnShareButton( GameObject obj ) {
		SetShareData( null );
	}
	
	void OnSubmit( string inputText )
	{
		// This early return also blocks clan posts until a room object exists.
		if( MUCRoomRef == null )
			return;
		
		// clear out the whitespace
		inputText = inputText.Trim();

		if( inputText.Length > 0 ) 
		{			
			if( CurrentMode == ChatMode.CHAT )
			{
				// Global messages are sent only once the room is joined; otherwise the text is
				// dropped and the input is still reset below.
				if( MUCRoomRef.IsJoined )
				{
						List<XMLElement> extra = null;
	                    extra = new List<XMLElement>();
	                    if (ShareData != null)
	                    {
	                        extra.Add(ShareData);
	                        // Stamps the sender's id onto the shared element, then clears it so it
	                        // goes out with only this message.
	                        ShareData.attributes.Add("uberid", UberNet.GetUberId());
	                        SetShareData(null);
	                    }
						// Every global message carries an uberid child; AddMessageToTable reads it
						// back when the sender id is missing.
						XMLElement uberidNode = new XMLElement(null);
						uberidNode.name = "uberid";
						uberidNode.attributes.Add("xmlns", "http://jabber.studio.example/protocol/uberid");
						uberidNode.contentStr = UberNet.GetUberId();
						extra.Add( uberidNode );
	
						MUCRoomRef.SendChat( inputText, extra );
	
						// Completes the "SentChat" quest on the first global send made by this
						// panel instance.
						if( !bHasSentChat ) {
							bHasSentChat = true;
							GameObject.Find( "Player" ).GetComponent<QuestManager>().CompleteQuest( "SentChat" );
						}
				}
			}
			else if( CurrentMode == ChatMode.CLAN )
			{	
				// Clan posts go through ClanManager rather than the room, with any pending
				// attachment added and then cleared.
				if( ShareData != null )
				{
					List<XMLElement> extra = new List<XMLElement>();
					extra.Add( ShareData );
					clanManager.PostMessage( "MESSAGE", inputText, extra );
                    SetShareData(null);
				}
				else
				{	
					clanManager.PostMessage( "MESSAGE", inputText, null );
				}
			}
		}
		
		// Runs even when the trimmed text was empty, so blank input is also cleared.
		if( bUseSendInterval )
		{
			inputField.text = "Waiting...";
			inputField.enabled = false;
			Invoke("EnableInputField", 5f);
		}
		else
			inputField.text = string.Empty;
	}

	/// <summary>
	/// Appends to the mode's cache, or inserts at the front when bReversed marks an older message,
	/// dropping the oldest entry once the cache exceeds the row count. For example, with 20 rows
	/// and 20 cached messages, an append grows the cache to 21 and index 0 is removed. A reversed
	/// insert returns early if the cache is already larger than the row count.
	/// </summary>
	void AddEntry( ChatMode mode, string fromstr, string bodystr, System.DateTime timestamp, Color fromColor, Color bodyColor, string lanritroId, string displayName, XMLElement extra, bool bReversed = false)
	{
		List<CachedMessage> cache = GetModeCache( mode );
		CachedMessage newMessage = new CachedMessage( fromstr, bodystr, lanritroId, timestamp, fromColor, bodyColor, displayName, extra );
		
		
		if( bReversed ) {			
			if( cache.Count > tableChildren.Count )
				return;
		
			cache.Insert( 0, newMessage );
		} else {
		
			cache.Add( newMessage );
		}
		
		if( cache.Count > tableChildren.Count ) // Maximum entries reached
		{
			cache.RemoveAt(0);
		}
		
		// Only the visible mode draws immediately; the other mode's message waits in its cache.
		if( mode == CurrentMode )
		{			
			if( bReversed )
				AddMessageToTable( newMessage, true );
			else
				AddMessageToTable( newMessage, false );
		}
	}
	
	void AddMessageToTable( CachedMessage msg, bool bReversed = false ) 
	{		
		// Reuses the last row in the name-sorted list, which holds the largest name and so the
		// oldest shown message once all rows are in use.
		GameObject entry = tableChildren[tableChildren.Count-1].gameObject;
		entry.SetActive(true);
		// Falls back to the uberid child of the extra data when the sender id is missing or "0".
		// msg is a struct copy, so the cached entry keeps its original id.
		if (string.IsNullOrEmpty(msg.lanritroId) || msg.lanritroId == "0")
		{
			if (msg.extra != null)
			{
				XMLElement uberidNode = msg.extra.FindFirstChild("uberid", true);
				if (uberidNode != null)
				{
					msg.lanritroId = uberidNode.contentStr;
				}
			}
		}
		entry.GetComponent<ChatEntry>().SetContents( msg.fromStr, msg.bodyStr, msg.timeStr, msg.fromColor, msg.messageColor, msg.lanritroId, msg.displayName, msg.extra );

		if( bReversed ) {
			// Older messages get increasing names and newer ones decreasing names, so sorting by
			// name keeps time order.
			entry.name = (++reversedTableIndex).ToString("0000000");
		} else {
			entry.name = tableIndex.ToString("0000000");
			--tableIndex;
		}
		
		// The table path removes the used row from the pool, while the grid path re-sorts so the
		// renamed row moves into place.
		if( chatTable.enabled )
		{
			tableChildren.RemoveAt( tableChildren.Count-1 );
			chatTable.Reposition();
		}
		else
		{
			tableChildren.Sort(UIGrid.SortByName);
			chatGrid.Reposition();	
		}
	}
	
	/// <summary>
	/// Called by Invoke five seconds after a send when the send interval is on.
	/// </summary>
	void EnableInputField()
	{
		inputField.enabled = true;
		inputField.text = string.Empty;
	}
				
	void OnMessageReceived(string roomName, string fromNick, string message, string lanritroId, System.DateTime timeStamp, bool bWasDelayed, XMLElement extra )
	{
		// Messages from rooms other than the current one are ignored.
		if( roomName == PanelChatWindow.MUCRoom )
		{
			// An empty nick marks a server notice, shown as "SYSTEM" in the system colour with no
			// sender id.
			if( string.IsNullOrEmpty( fromNick ) )
				AddEntry( ChatMode.CHAT, "SYSTEM", message,	timeStamp.ToLocalTime(), SystemMessageColor, SystemMessageColor, string.Empty, fromNick, null );
			else
			{			
				AddEntry( ChatMode.CHAT, fromNick, message, timeStamp.ToLocalTime(), FromNameColor, FromMessageColor, lanritroId, fromNick, extra );
				// Delayed messages are history replays and are not forwarded to the minimized
				// panel.
				if( !bWasDelayed )
					MinimizedPanel.OnMessageReceived( roomName, fromNick, message, lanritroId );
			}
		}
	}
	
	void OnClanMessageReceived( string eventSource, ClanManager.ClanEventType eventType, string fromNick, string fromLanritroId, string body, System.DateTime timeStamp, bool bRecent, string displayName, XMLElement extra )
	{	
		Color fromCol, bodyCol;
		// OTHER events use the system colour; otherwise the colour depends on whether the sender
		// id matches the local player's id.
		if (eventType == ClanManager.ClanEventType.OTHER )
		{
			fromCol = SystemMessageColor;
			bodyCol = SystemMessageColor;
		}
		else if (fromLanritroId != UberNet.GetUberId())
		{
			fromCol = FromNameColor;
			bodyCol = FromMessageColor;
		}
		else
		{
			fromCol = SelfFromNameColor;
			bodyCol = SelfFromMessageColor;
		}
		
		// Compares against the oldest cached clan message. For example, with the oldest at 10:00,
		// a message at 09:30 is prepended as history and one at 10:05 is appended. Unlike room
		// messages, these timestamps are not converted to local time.
		if (ClanMessages.Count == 0 || ClanMessages[0].timeStamp < timeStamp )
			AddEntry( ChatMode.CLAN, fromNick, body, timeStamp, fromCol, bodyCol, fromLanritroId, displayName, extra );
		else
			AddEntry( ChatMode.CLAN, fromNick, body, timeStamp, fromCol, bodyCol, fromLanritroId, displayName, extra, true );

	}
	
	void OnMinimize(GameObject src)
	{
		// The panel is disabled at 0.32 s, just after the 0.3 s slide back to x 0 ends.
		Invoke("FinishMinimize", 0.32f);
		Vector3 newPos = new Vector3(0, combinedWindowContainer.transform.localPosition.y, combinedWindowContainer.transform.localPosition.z);
		TweenPosition.Begin(combinedWindowContainer, 0.3f, newPos).method = UITweener.Method.EaseInOut;
		GameObject.Find ("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
	}

	void OnMaximize(GameObject src)
	{
		// Cancels a pending FinishMinimize so that reopening during the slide does not hide the
		// panel.
		CancelInvoke("FinishMinimize");
		if (clanManager.HasMyClan)
		{
			// Opens in clan mode when the player has a clan, else in global mode; the switch runs
			// on a short Invoke.
			Invoke ("SwitchModeClan", 0.01f);
		}
		else
		{
			Invoke ("SwitchModeGlobal", 0.01f);
		}
		ChatWindowPanel.enabled = true;
		chatTableContainer.SetActive(true);
        // The list was inactive while minimized, so its layout is rebuilt on reopening.
        if( chatTable.enabled )
        {
			chatTable.Reposition();
        }
        else
        {
			tableChildren.Sort(UIGrid.SortByName);
			chatGrid.Reposition();	
        }
		Vector3 newPos = new Vector3(maximizeXOffset, combinedWindowContainer.transform.localPosition.y, combinedWindowContainer.transform.localPosition.z);
		TweenPosition.Begin(combinedWindowContainer, 0.3f, newPos).method = UITweener.Method.EaseInOut;
		GameObject.Find ("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
			
	}
	
	void FinishMinimize()
	{
		ChatWindowPanel.enabled = false;
		chatTableContainer.SetActive(false);
	}
	
	void SwitchModeGlobal()
	{
		Debug.Log("SwitchModeGlobal: Mode: " + CurrentMode);
		// Acts only when leaving clan mode; the global checkbox is set either way.
		if( CurrentMode == ChatMode.CLAN ) // switch away from clan
		{
			HideAllEntries();
			CurrentMode = ChatMode.CHAT;
			
			ModeClanSprite.color = InactiveTabColor;
            RestoreCachedMessages(); 		
		}
		GlobalCheckbox.isChecked = true;
	}

	void SwitchModeClan()
	{
		Debug.Log("SwitchModeClan: Mode: " + CurrentMode);
		// Acts only when coming from global mode.
		if( CurrentMode == ChatMode.CHAT ) // switch to this mode only from the other mode
		{
			if( clanManager.HasMyClan )
			{
				HideAllEntries();
				CurrentMode = ChatMode.CLAN;
				
				ModeGlobalLabel.color = InactiveTabNameColor;
		        if( ModeGlobalSprite != null )
		        	ModeGlobalSprite.color = InactiveTabColor;
		        
		        ClubCheckbox.isChecked = true;
		        RestoreCachedMessages();
			}
			else
			{
				// Without a clan, it may open the clan screen and then falls back to global mode.
				if (UberNet.HasDisplayName && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
				{
					GameObject.Find ("Player").GetComponent<UIPanelReferences>().ClanUI.BroadcastMessage("OpenClanUI", "MainUI");
				}
				Invoke ("SwitchModeGlobal", 0.01f);
			}
		}
	}
	
	void ShareReplay(SavedDefenseData.DefenseData defData)
	{
		// Falls back to global mode when in clan mode without a clan, so the share goes to the
		// room.
		if (!clanManager.HasMyClan && CurrentMode == ChatMode.CLAN)
		{
			SwitchModeGlobal();
		}
		XMLElement replayData = new XMLElement(null);
		replayData.name = "replay";
		replayData.attributes.Add("xmlns", "http://jabber.studio.example/protocol/replay");
		replayData.attributes.Add("timestamp", defData.Timestamp.ToString());
		replayData.attributes.Add("key", defData.replayKey);
		replayData.attributes.Add("attackername", defData.DisplayName);
		// Optional avatar and clan attributes are added only when present.
		if (defData.AvatarImgAttacker != null)
		{
			replayData.attributes.Add("attackerImg", defData.AvatarImgAttacker);
		}
		if (defData.AvatarQuoteAttacker != null)
		{
			replayData.attributes.Add("attackerQuote", defData.AvatarQuoteAttacker);
		}
		if (defData.AvatarImgDefender != null)
		{
			replayData.attributes.Add("defenderImg", defData.AvatarImgDefender);
		}
		if (defData.AvatarQuoteDefender != null)
		{
			replayData.attributes.Add("defenderQuote", defData.AvatarQuoteDefender);
		}
		if (defData.ClanNameAttacker != null)
		{
			replayData.attributes.Add("attackerClan", defData.ClanNameAttacker);
		}
		if (defData.ClanNameDefender != null)
		{
			replayData.attributes.Add("defenderClan", defData.ClanNameDefender);
		}
		SetShareData(replayData);
		// Attaches the replay as pending share data and opens the window so the player can send
		// it.
		MinimizedPanel.Maximize();
	}

	void RestoreCachedMessages() 
	{
		List<CachedMessage> modeCache = GetModeCache( CurrentMode );
		// Replays oldest first; each row gets the next lower name, so the newest ends up first in
		// name order.
		foreach( CachedMessage msg in modeCache ) {
			AddMessageToTable( msg );
		}
	}
	
	List<CachedMessage> GetModeCache( ChatMode mode )
	{
		switch( mode ) 
		{
			case ChatMode.CHAT:	return ChatMessages;
			case ChatMode.CLAN: return ClanMessages;
			// Unreachable for the two defined modes.
			default: return null;
		}
	}
	
	void ChatEntryClicked(ChatEntry entry)
	{
        // Only entries with a real sender id open the popup.
        if (entry.sourceUberId != null && entry.sourceUberId != string.Empty && entry.sourceUberId != "0")
        {
            // The popup is created on first use and then reused.
            if (popup == null) { popup = NGUITools.AddChild(gameObject, ChatPopupPrefab, false); }
            popup.SendMessage("ShowPopupMenu", entry.sourceUberId);
            popup.SendMessage("SetPlayerName", entry.sourceDisplayName);
            popup.SendMessage("SetReportData", entry.FromLabel.text + " " + entry.BodyLabel.text + " " + entry.TimestampLabel.text);
            
            Bounds bounds1 = NGUIMath.CalculateAbsoluteWidgetBounds(entry.transform);
            Bounds bounds2 = NGUIMath.CalculateAbsoluteWidgetBounds(popup.transform);
            
            // Places the popup at the entry's right edge, raised by half the popup's height.
            Vector3 newpos = bounds1.center;
            newpos.x += bounds1.extents.x;
            newpos.y += bounds2.extents.y;
            popup.transform.position = newpos;
		}

	}
}
