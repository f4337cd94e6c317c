/*
 * Receives card gifts that other players publish to this user's XMPP pubsub gift node, and moves
 * each one through a staged pipeline before granting its cards. After a clan join,
 * CheckGiftNodeExistence finds or creates the node and requests its items. OnGiftMessage parses
 * GIFT items into IncomingGiftData and queues them, and OnLoadChecks reconciles that queue with
 * gifts restored from the player save before starting ProcessLists. Each ProcessLists pass saves
 * newly queued gifts and deletes them from the node. Cards are granted only after
 * OnPubSubItemDeleted confirms a deletion, and a further save follows. bWaitingForSave ties
 * ProcessLists to the save system: it is set before AutoSave and cleared when Serialize or
 * SerializeAllOut runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;
using PriteRen.Pubsub;

/// <summary>
/// One received gift. GiftId is read from the item body, ItemId is the pubsub item id used to find
/// and delete the item on the node, and Cards maps card names to counts. The save stores a list of
/// these under IncomingGiftsSaved.
/// </summary>
public class IncomingGiftData : ISerializable {
	public string GiftId;
	public string ItemId;
	public string FromUser;
	public string FromId;
	public CardDictWrapper CardWrapper;

	/// <summary>
	/// The wrapper is created here so Cards can be written at once, both by OnGiftMessage and on
	/// the blank entries made by CreateIncomingGiftsSaveDel.
	/// </summary>
	public IncomingGiftData() {
		CardWrapper = new CardDictWrapper();
	}

	public Dictionary<string,int> Cards {
		get { return CardWrapper.Cards; }
	}

	public bool Serialize(ISerializeContext ctx) {
		// With &= every field is still attempted after a failure, but the result is false if any
		// one of them failed.
		bool ret = true;
		ret &= ctx.SerializeValue( "GiftId", ref GiftId );
		ret &= ctx.SerializeValue( "ItemId", ref ItemId );
		ret &= ctx.SerializeValue( "FromUser", ref FromUser );
		ret &= ctx.SerializeValue( "FromId", ref FromId );
		ret &= ctx.SerializeObject( "Cards", CardWrapper );
		return ret;
	}

	#region ISerializable implementation
	public string SerializedName {
		get { return "IncomingGift"; }
	}
	public bool SerializedDataMissingIsError {
		get { return true; }
	}
	public bool CanSerializeOut {
		get { return true; }
	}
	#endregion
}

public class IncomingGiftManager : MonoBehaviour,
ISerializable
{
	const int MaxGifts = 4;
	static readonly bool bDebugMode = false;

	public GiftBoxManager giftBoxManager;
	public GameObject giftGenerator;

	public static string giftNode {
		get { return GetUserGiftNode( UberNet.GetUberId() ); }
	}

	/// <summary>
	/// For example, id "abc" gives ".../Users/abc/Gifts". OutgoingGiftManager builds the
	/// sender-side node path in its own way.
	/// </summary>
	public static string GetUserGiftNode( string id ) {
		return "/Toybots/Users/" + id + "/Gifts";
	}

	/// <summary>
	/// Stays false until OnLoadChecks finishes. Until then PENDING items are scheduled for
	/// destruction, and ProcessLists exits at once.
	/// </summary>
	public bool GiftNodeReady { get; protected set; }
	/// <summary>
	/// Set when there is no clan id, so the node cannot be created; OnJoinClan retries setup when
	/// this is true.
	/// </summary>
	public bool GiftNotSetup { get; protected set; }
	public bool bWaitingForSave { get; protected set; }

	bool bProcessingLists = false;

	PubsubNode node;

	/// <summary>
	/// Gifts move from AvailableGifts to SaveInProgress, then to CleanupInProgress once deletion is
	/// requested, then to CleanupCompleted once the node confirms the retract. Only SaveInProgress
	/// is serialized.
	/// </summary>
	List<IncomingGiftData> AvailableGifts;
	List<IncomingGiftData> IncomingGiftsSaveInProgress;
	List<IncomingGiftData> IncomingGiftsCleanupInProgress;
	List<IncomingGiftData> IncomingGiftsCleanupCompleted;
	/// <summary>
	/// Ids of PENDING items. A GIFT with the same id removes its entry here, which cancels the
	/// failure report in DestroyPendingItem.
	/// </summary>
	List<string> PendingItemsAwaitingDestroy;

	GameObject StatusPanel;

	static void dprint (object message)
	{
		if ( bDebugMode ) {
			print ("IncomingGiftManager: " + message.ToString() );
		}
	}

	void Awake () {
		AvailableGifts = new List<IncomingGiftData>();
		IncomingGiftsSaveInProgress = new List<IncomingGiftData>();
		IncomingGiftsCleanupInProgress = new List<IncomingGiftData>();
		IncomingGiftsCleanupCompleted = new List<IncomingGiftData>();
		PendingItemsAwaitingDestroy = new List<string>();
	}

	void Start () {
		ClanManager clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
		clanManager.OnSelfJoinComplete += OnJoinClan;
	}

	void OnJoinClan () {
		if ( GiftNotSetup ) {
			OnLoginAndLoad();
		}
	}

	/// <summary>
	/// IncomingGiftsSaveInProgress is not reset here, so gifts restored by SerializeAllIn remain
	/// for OnLoadChecks to reconcile.
	/// </summary>
	void OnLoginAndLoad () {
		AvailableGifts = new List<IncomingGiftData>();
		IncomingGiftsCleanupInProgress = new List<IncomingGiftData>();
		IncomingGiftsCleanupCompleted = new List<IncomingGiftData>();
		PendingItemsAwaitingDestroy = new List<string>();
		GiftNodeReady = false;
		GiftNotSetup = false;
		bProcessingLists = false;
		bWaitingForSave = false;
		
		node = null;
		//check to make sure node exists
		StopAllCoroutines();
		// StopAllCoroutines above ends any ProcessLists or DestroyPendingItem still running from
		// an earlier setup, which matches the flags just cleared.
		StartCoroutine( CheckGiftNodeExistence() );
	}

	public IEnumerator CheckGiftNodeExistence () {
		yield return 0;
		// Polls every half second until pubsub is initialized and a session exists.
		while ( UberNet.newxmpp.PubSubManager.Initialized == false || !UberNet.HasSession ) {
			yield return new WaitForSeconds(.5f);
		}
		dprint ("XMPP Connected");
		//Node specifics
		node = UberNet.newxmpp.PubSubManager.GetNode ( giftNode );
		// Removing the handler before adding it keeps repeated setups from subscribing
		// OnGiftMessage twice.
		node.ItemUpdateEvent -= OnGiftMessage;
		node.ItemUpdateEvent += OnGiftMessage;
		dprint ("PubSub ready, node owned: " + node.isOwned);
		if ( node.isOwned == false ){
			// Without a clan id no node is created. GiftNotSetup makes OnJoinClan run the setup
			// again later.
			if ( UberNet.clanId != string.Empty ) {
				//Create PubSub node
				dprint ("Node not owned, attempting creation");
				PubsubConfig config = new PubsubConfig( null, giftNode, new JID( "none@none" ));
				config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;
				config.ePublishModel = PubsubConfig.ENodePublishModel.OPEN;
				config.nMaxPayloadSize = 2048;
				config.nItemExpireSeconds = 2419200; //4 Weeks
				dprint ("Calling Create");
				node.Create( config );
				yield return StartCoroutine( node.SubscribeCoroutine( this ));
				if ( node.isOwned == false || node.status == PubsubNode.NodeSubscriptionType.UNKNOWN ) {
					dprint ("Gift node creation failed");
				} else {
					dprint ("done waiting");
				}
			} else {
				GiftNotSetup = true;
				yield break;
			}
		}
		// If creation failed and the node is still not owned, the coroutine ends here without
		// loading items, and GiftNodeReady stays false.
		if ( node.isOwned ) {
			//Wait for node to be ready
			if ( node.status == PubsubNode.NodeSubscriptionType.UNKNOWN ) {
				yield return StartCoroutine( node.SubscribeCoroutine( this ) );
			}
			dprint ("Gift node is ready, waiting for items");
			PriteRen.LanritroXMPP.SendRequestCoroutineContext context = new PriteRen.LanritroXMPP.SendRequestCoroutineContext();
			yield return StartCoroutine( node.GetItemListCoroutine( this, context ));
			// On failure nothing retries here, and GiftNodeReady stays false.
			if ( IQ.IsSuccess( context.response )){
				dprint ("Items retrieved");
				StartCoroutine( OnLoadChecks() );
			} else {
				dprint ("GetItems request failed");
				yield break;
			}
		}
	}

	void OnGiftMessage( PubsubNode changedNode, PubsubItem item, bool isNew ) {
		dprint ("OnGiftMessage " + item.subject + " " + isNew);
		// PENDING items are acted on only before the node is ready. Once ready, the matching GIFT
		// is simply awaited.
		if (item.subject == "PENDING" && isNew ) {
			dprint ("received pending " + item.ID);
			if ( GiftNodeReady == false ) {
				PendingItemsAwaitingDestroy.Add(item.ID);
				// After 180 seconds, DestroyPendingItem reports failure to the sender, unless a
				// GIFT with this id has arrived in the meantime.
				StartCoroutine( DestroyPendingItem( item.ID, item.fromUberId, item.body, 180.0f ) );
			}
		}

		if (item.subject == "GIFT" ) {
			//remove from awaiting destroy list
			PendingItemsAwaitingDestroy.Remove(item.ID);
			//parse data
			try {
				IncomingGiftData newData = new IncomingGiftData();
				object dataObj = Json.Deserialize( item.body );
				if (! (dataObj is IDictionary)) {
					throw new System.Exception("Serialize failed");
				}
				IDictionary dataDict = (IDictionary)dataObj;
				
				newData.GiftId = (string) dataDict["GiftId"];
				// GiftId comes from the JSON body, while the item id and sender come from the
				// pubsub item itself.
				newData.ItemId = item.ID;
				newData.FromUser = item.fromNick;
				newData.FromId  = item.fromUberId;
				IDictionary cards = (IDictionary) dataDict["Cards"];
				foreach ( string cardName in cards.Keys ) {
					// MiniJSON yields integers as long. A non-integer count or a missing Cards
					// entry throws, and the catch below handles it.
					long value = (long) cards[cardName];
					newData.Cards[cardName] = (int)value;
				}
				AvailableGifts.Add( newData );
				StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Receiving );
			} catch ( Exception e ) {
				dprint("OnGiftMessage: Exception thrown " + e.Message);
				//attempt to delete item
				PubsubItem del = changedNode.DeleteItem( item );
				if ( del != null ) {
					del.OnItemRetract -= OnPubSubItemDeleted;
					del.OnItemRetract += OnPubSubItemDeleted;
				}
			}
			//check to see if we are waiting to process lists
			if (AvailableGifts.Count > 0 && !bProcessingLists && GiftNodeReady == true ) {
				StartCoroutine( ProcessLists() );
			}
		}

	}

	IEnumerator OnLoadChecks () {
		yield return 0;
		// Reconciliation waits until the game is in NORMAL mode and checks again every second.
		while ( PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL ) {
			yield return new WaitForSeconds(1.0f);
		}
		//if we had any items already available, take them and remove them
		List<IncomingGiftData> garbageGifts = new List<IncomingGiftData>();
		foreach( IncomingGiftData savedGift in IncomingGiftsSaveInProgress ) {
			IncomingGiftData availableGift = AvailableGifts.Find( g => g.ItemId == savedGift.ItemId );
			// A saved gift that is no longer queued from the node is sent straight to
			// CleanupCompleted, so the next pass grants its cards. The AddStatus here balances the
			// RemoveStatus that ProcessLists issues for each finished gift.
			if ( availableGift == null ) {
				//already saved but no longer on the node, so treat it as completed
				garbageGifts.Add(savedGift);
				StatusPanel.BroadcastMessage("AddStatus", PanelGiftStatus.GiftStatusTypes.GS_Receiving);
			} else {
				// The gift is already in the saved list, so its copy from the node is dropped from
				// the queue.
				AvailableGifts.Remove(availableGift);
			}
		}
		// Removals are collected first and applied here, because the list cannot change while it
		// is being enumerated.
		foreach ( IncomingGiftData garbage in garbageGifts ) {
			IncomingGiftsCleanupCompleted.Add(garbage);
			IncomingGiftsSaveInProgress.Remove(garbage);
		}

		GiftNodeReady = true;
		if ( UberNet.fb != null && UberNet.fb.IsLoggedIn ) {
			StartCoroutine(ClearFacebookGiftRequests());
		}

		if (! bProcessingLists ) {
			StartCoroutine( ProcessLists() );
		}
	}
	
	/// <summary>
	/// Fetches this user's Facebook app requests through the Graph API and sends a DELETE for each
	/// one whose data field is "GIFT".
	/// </summary>
	IEnumerator ClearFacebookGiftRequests() {
		dprint("ClearFacebookGiftRequests");
		WWW apprequest = new WWW("https://graph.facebook.com/me/apprequests?access_token="+UberNet.fb.AccessToken);
		yield return apprequest;
		if ( apprequest.error == null || apprequest.error == string.Empty ) {
            try {
				dprint("ClearFacebookGiftRequests: apprequests suceeded " + apprequest.text);
                //Init Structures
                IDictionary mainDict = Json.Deserialize( apprequest.text ) as IDictionary;
                IList dataList = mainDict["data"] as IList;
				dprint ("ClearFacebookGiftRequests count " + dataList.Count);
                for ( int i = 0; i < dataList.Count; i++ ) {
                    IDictionary dict = dataList[i] as IDictionary;
                    string dataStr = dict["data"] as string;
                    if ( dataStr == "GIFT" ) {
						dprint("ClearFacebookGiftRequests: attempting to delete " + dict["id"] as string);
                        UberNet.fb.PostOpenGraph( this,
                                                 dict["id"] as string,
                                                 "DELETE",
                                                 new List<string>(),
                                                 new List<string>(),
                                                 false );
                    } else {
                        dprint("ClearFacebookGiftRequests: nongift '" + dataStr + "'" );
                    }
                }
            } catch ( Exception e ) {
				// Non-JSON text or missing fields end the loop here, and any remaining requests
				// are skipped.
				dprint("ClearFacebookGiftRequests: exception thrown - " + e.Message);
			}
		} else {
			dprint("ClearFacebookGiftRequests: apprequests error " + apprequest.error );
		}
	}

	IEnumerator ProcessLists() {
		// The flag is set before the first yield, so OnGiftMessage and OnLoadChecks cannot start a
		// second loop in the same frame.
		bProcessingLists = true;
		yield return 0;
		if ( !GiftNodeReady ) {
			bProcessingLists = false;
			yield break;
		}

		GameObject player = GameObject.Find("Player");
		PlayerManager playerManager = player.GetComponent<PlayerManager>();
		CardInventory cardInventory = player.GetComponent<CardInventory>();
		bool bNeedsSave = false;
		//begin loop
		while ( bProcessingLists ) {
			//save progress, and check in again in 10 seconds
			yield return new WaitForSeconds(10.0f);
			//wait for saves
			while ( UberNet.performingSaveCount > 0 ) {
				yield return 0;
			}
			if ( !UberNet.saveSucceeded ) {
				bProcessingLists = false;
				// bProcessingLists is cleared before throwing, which ends this coroutine and lets
				// OnGiftMessage start a new loop.
				throw new Exception("IncomingGiftManager: Save failed.  IGM cannot initialize" );
			}
			//move available gifts to saving, and empty available
			if ( AvailableGifts.Count > 0 ){
				bNeedsSave = true;
			}
			// Newly queued gifts become the list that Serialize writes out.
			IncomingGiftsSaveInProgress = AvailableGifts;
			AvailableGifts = new List<IncomingGiftData>();
			int numGiftsFinished = 0;
			List<PanelGiftStatus.GiftCards> receivedCards = new List<PanelGiftStatus.GiftCards>();
			//move completed save in progress to cleanup
			foreach ( IncomingGiftData gift in IncomingGiftsCleanupCompleted ) {
				numGiftsFinished++;
				bNeedsSave = true;
				//give card to user inventory
				foreach( KeyValuePair<string,int> card in gift.Cards ) {
					// Unknown card names are skipped, but the gift is still counted and announced.
					CardInfo cardInfo = CardLibrary.StringToCardChecked( card.Key );
					if ( cardInfo != null ) {
						cardInfo.GiftGiver = gift.FromUser;
						cardInventory.GiveCard( cardInfo, card.Value );
						//create gift box
						giftGenerator.SendMessage("CreateGiftBox", cardInfo);
					}
				}
				//send notification
				receivedCards.Add( new PanelGiftStatus.GiftCards( gift.FromUser, gift.Cards ) );
			}
			//empty completed
			IncomingGiftsCleanupCompleted.Clear();
			//save
			if ( bNeedsSave == true ) {
				// AutoSave must reach Serialize or SerializeAllOut, which clear bWaitingForSave.
				// Otherwise the loop below waits indefinitely.
				bWaitingForSave = true;
				playerManager.AutoSave();
				dprint ("Waiting for save");
				while ( bWaitingForSave == true ) {
					yield return 0;
				}
				dprint ("Save in progress");
				while ( UberNet.performingSaveCount > 0 ) {
					yield return 0;
				}
				if ( !UberNet.saveSucceeded ) {
					bProcessingLists = false;
					throw new Exception("IncomingGiftManager: Save failed.  IGM cannot initialize" );
				}
				bNeedsSave = false;

				//garbage collect the processed and saved gifts
				for ( int i = 0; i < numGiftsFinished; ++i ) {
					StatusPanel.BroadcastMessage("RemoveStatus", PanelGiftStatus.GiftStatusTypes.GS_Receiving);
				}
				if ( receivedCards.Count > 0 ) {
					//announce
					StatusPanel.BroadcastMessage("OnReceivedCards", receivedCards);
				}
			}
			//delete items from save in progress, and move that list to cleanup in progress
			foreach ( IncomingGiftData gift in IncomingGiftsSaveInProgress ) {
				bNeedsSave = true;
				PubsubItem del = node.DeleteItem( gift.ItemId );
				if ( del != null ) {
					del.OnItemRetract -= OnPubSubItemDeleted; //there could be multiple garbagers!
					del.OnItemRetract += OnPubSubItemDeleted;
				}
			}
			IncomingGiftsCleanupInProgress.AddRange( IncomingGiftsSaveInProgress );
			IncomingGiftsSaveInProgress = new List<IncomingGiftData>();
			//repeat loop
		}
		bProcessingLists = false;
	}

	/// <summary>
	/// The body of a PENDING item is sent back as giftId in a FAILED message to the sender's gift
	/// node.
	/// </summary>
	IEnumerator DestroyPendingItem( string itemId, string fromUserId, string giftId, float delay ) {
		yield return new WaitForSeconds(delay);
		if (PendingItemsAwaitingDestroy.Contains(itemId)) {
			// inform sender that the gift failed
			PubsubNode senderNode = UberNet.newxmpp.PubSubManager.GetNode( OutgoingGiftManager.GetUserGiftNode( fromUserId ) );
			PriteRen.LanritroXMPP.SendRequestCoroutineContext context = new PriteRen.LanritroXMPP.SendRequestCoroutineContext();
			yield return StartCoroutine( senderNode.PostMessageCoroutine( this, UberNet.DisplayName, UberNet.GetUberId(), "FAILED", giftId, null, context ));
			// If the post fails, the id stays in the list and is never retried.
			if ( IQ.IsSuccess( context.response )) {
				//delete item
				IncomingGiftData existItem = AvailableGifts.Find( g => g.ItemId == itemId );
				// An item already parsed as an available gift is not deleted here.
				if ( existItem == null ) {
					UberNet.newxmpp.PubSubManager.GetNode(giftNode).DeleteItem( itemId );
				}
				PendingItemsAwaitingDestroy.Remove(itemId);
			}
		}
	}

	/// <summary>
	/// Confirms a retract by moving the matching gift from CleanupInProgress to CleanupCompleted,
	/// where the next ProcessLists pass grants its cards.
	/// </summary>
	void OnPubSubItemDeleted( PubsubItem deletedItem ) {
		dprint("opsid");
		int index = IncomingGiftsCleanupInProgress.FindIndex( g => g.ItemId == deletedItem.ID );
		if (index >= 0 ) {
			dprint("Found cleaned up item");
			IncomingGiftsCleanupCompleted.Add( IncomingGiftsCleanupInProgress[index] );
			IncomingGiftsCleanupInProgress.RemoveAt(index);
		} else {
			dprint("Item not found!");
		}
	}

	/// <summary>
	/// StatusPanel must be set before gifts arrive, because OnGiftMessage, OnLoadChecks and
	/// ProcessLists broadcast to it without a null check.
	/// </summary>
	void SetStatusPanel( GameObject obj ) {
		StatusPanel = obj;
	}
	
	
	/// <summary>
	/// Restores IncomingGiftsSaveInProgress through CreateIncomingGiftsSaveDel. Parse errors and
	/// exceptions return false.
	/// </summary>
	public bool SerializeAllIn( string dataStr ) {
		try {
			JSONSerializeIn serializeIn = new JSONSerializeIn();
			if ( !serializeIn.BeginSerializeIn( dataStr, "IncomingGiftData") ) {
				return false;
			}
			return Serialize(serializeIn);
		} catch ( Exception e ) {
			dprint("SerializeAllIn exception: " + e.Message );
		}
		return false;
	}
	
	/// <summary>
	/// retStr stays empty on failure. Success also clears bWaitingForSave, which releases
	/// ProcessLists.
	/// </summary>
	public bool SerializeAllOut( out string retStr ) {
		retStr = string.Empty;
		try {
			JSONSerializeOut serializeOut = new JSONSerializeOut();
			if ( !serializeOut.BeginSerializeOut() ) {
				return false;
			}
			Serialize( serializeOut );
			if ( serializeOut.EndSerializeOut( out retStr ) ) {
				bWaitingForSave = false; //we are no longer waiting for save if out serialize succeeds
				return true;
			}
		} catch ( Exception e ) {
			dprint("SerializeAllOut exception: " + e.Message );
		}
		return false;
	}
	
	public bool Serialize( ISerializeContext ctx ) {
		bool ret = true;
		// Clearing the flag in both directions means any call here lets ProcessLists go on to
		// check the save result.
		bWaitingForSave = false;
		IList<IncomingGiftData> list = IncomingGiftsSaveInProgress;
		ret &= ctx.SerializeObjectList<IncomingGiftData>( "IncomingGiftsSaved", ref list, CreateIncomingGiftsSaveDel );
		return ret;
	}
	
	/// <summary>
	/// Grows the list with blank gifts up to index and returns the entry there. For example, index
	/// 2 on an empty list adds three gifts and returns the third.
	/// </summary>
	public IncomingGiftData CreateIncomingGiftsSaveDel ( int index ) {
		while ( IncomingGiftsSaveInProgress.Count <= index ) {
			IncomingGiftsSaveInProgress.Add( new IncomingGiftData() );
		}
		return IncomingGiftsSaveInProgress[index];
	}
	
	#region ISerializable implementation
	public string SerializedName {
		get { throw new Exception("GiftManager serialization not intended for this type of usage!"); }
	}
	public bool SerializedDataMissingIsError {
		get { return false; }
	}
	public bool CanSerializeOut {
		// True only while ProcessLists is waiting for its save.
		get { return bWaitingForSave; }
	}
	#endregion
}
