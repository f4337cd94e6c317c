using UnityEngine;

using System;
using System.Collections.Generic;

public class PanelOpenBoosterFast : MonoBehaviour
{
	
	#region instance variables
	
	// This is the prefab that we will use to make each card object
	public GameObject CardPrefab;
	public GameObject CardDetailObj;
	public Transform CardDeck;
	
	// this is the collection of card info which will exist in the contents of the drag list
	private List<CardInfo> CardInfoList;
	// This will contain the dynamically instantiated cards as they appear - DO NOT USE FOR INDEXING
	private List<GameObject> VisibleCardObjects;
	
	// This is the drag list which we will fill with card widgets
	private FastDragList dragList;
	
	// this is where the card tweens start from
	private Transform CardSource;
	
	// this is whether or not to reveal the cards 
	private bool bRevealCards;
	/// <summary>
	/// This is the highest index centered on so far. Cards that are rebuilt at or below it come
	/// back already revealed.
	/// </summary>
	private int LastRevealed;
	

	// set to true to show card count
	protected bool bUseCardCount = false;
	#endregion
	
	#region inherited methods
	protected virtual void Awake () 
	{
		dragList = this.gameObject.GetComponentInChildren < FastDragList >();
		dragList.Init(GetNumCards, GetCardObject, FreeCardObject);
		
		this.CardInfoList = new List<CardInfo>();
		this.VisibleCardObjects = new List<GameObject>();		
	}
	#endregion
	
	#region public methods
	
	void SetCardsWithoutReveal( List<CardInfo> newCards ) {
		SetCards( newCards, false );
	}
	
	// FastDragList callbacks
	
	int GetNumCards() {
		return CardInfoList.Count;
	}
	
	GameObject GetCardObject( int index ) {
		if(index < 0 || index >= CardInfoList.Count) {
			Debug.LogWarning("CardList requested card with OOB index " + index);
			return null;
		}

		CardInfo card = CardInfoList[ index ];
		
		GameObject cardObj = NGUITools.AddChild( dragList.gameObject, CardPrefab );
		cardObj.GetComponent< DragListContents >().dragList = dragList;
		cardObj.BroadcastMessage( "SetCard", card );
		// Each card gets a tiny z offset by index, so overlapping cards keep a stable order.
		cardObj.transform.Translate( new Vector3( 0, 0, index * 0.001f ) );
		cardObj.GetComponent< BoxCollider >().enabled = true;
		
		cardObj.GetComponent<CardPackCard>().BlockerSprite.SetActive( !bRevealCards );
		
		Vector3 currentLocal = cardObj.GetComponent<BoxCollider>().center;
		// The collider is pulled 130 units toward the camera so clicks hit the card ahead of
		// anything drawn over it.
		cardObj.GetComponent<BoxCollider>().center = currentLocal + new Vector3(0f, 0f,-130f);
		
		// Index 0 always counts as revealed, because LastRevealed starts at 0.
		if( bRevealCards || index <= this.LastRevealed ) {
			cardObj.BroadcastMessage( "SetCardRevealed", card );
		}
		
		if( this.bUseCardCount == false )
			cardObj.BroadcastMessage( "SetNoCardCount" );
		
		VisibleCardObjects.Add (cardObj);
		UIWidget[] widgets = cardObj.GetComponentsInChildren< UIWidget >();
		int myDepth = NGUITools.CalculateNextDepth( cardObj );
		
		// set layer based on order
		foreach( UIWidget widget in widgets )
			widget.depth = (-index * myDepth) + widget.depth;
		return cardObj;
	}
	
	void FreeCardObject( GameObject obj ) {
		// Objects this panel did not build, or has already let go of, are ignored.
		if(VisibleCardObjects.Contains(obj))
		{
			VisibleCardObjects.Remove(obj);
			obj.SetActive (false);
			GameObject.Destroy( obj );
		}			
	}
	
	// Routines for the card details
	 
	public void SetCards( List<CardInfo> newCards, bool RevealCards = false ) {
		// reset all fields
		this.LastRevealed = 0;
		
		this.bRevealCards = RevealCards;		
		this.CardInfoList.Clear();
		
		// The old visible cards are cleared before the new list is filled, so the drag list
		// callbacks never mix the two sets.
		this.ClearCardsAway(true);

		SortCards (newCards);		
		this.CardInfoList.AddRange(newCards);
		
		// Right after ClearCardsAway the visible list is empty, so this block does not run in
		// SetCards.
		if(VisibleCardObjects.Count > 0)
		{
			this.VisibleCardObjects[0].SendMessage("UICenteredOnChild", this.VisibleCardObjects[0]);
			UICenteredOnChild( this.VisibleCardObjects[0] );
		}

		// Rebuilding the items fills VisibleCardObjects again, so the tween loop below covers the
		// new cards.
		dragList.InvalidateItems( true );
		
		if( this.CardSource != null ) {
			Vector3 loc = this.CardSource.position;
			loc = dragList.transform.InverseTransformPoint(loc);
			
			foreach(GameObject card in this.VisibleCardObjects) {
				TweenPosition tween = TweenPosition.Begin(card, 0.5f, loc);
				Vector3 oldFrom = tween.from;
				tween.from = tween.to;
				tween.to = oldFrom;
				tween.method = UITweener.Method.EaseOut;
			}
		}
	}
	
	/// <summary>
	/// Cards are ordered by rarity and then by name. A subclass can override this to order them
	/// differently.
	/// </summary>
	protected virtual void SortCards (List<CardInfo> newCards)
	{
		//we are packPanel, so actually sort by card rarity
		newCards.Sort(
			//comparison
			(x, y) => 
			x.CardRarity.CompareTo(y.CardRarity) == 0 ?
			x.CardName.CompareTo(y.CardName) :
			x.CardRarity.CompareTo(y.CardRarity)
			);
	}
	#endregion
	
	#region private methods
	void CardClicked( GameObject obj ) {
		dragList.gameObject.GetComponent < DragListCenterOnChild >().CenterOnSpecificChild(obj);
		dragList.gameObject.BroadcastMessage("UICenteredOnChild", obj);
	}
	
	void ClearCardsAway( bool tween = true ) {
		
		foreach( GameObject card in this.VisibleCardObjects ) {
			if( CardDeck == null || !tween ) {
				card.SetActive(false);
				NGUITools.Destroy(card);
			} else {
				card.transform.parent = CardDeck;
				TweenPosition tPos = TweenPosition.Begin(card, 0.5f, new Vector3(0,0,0));
				tPos.method = UITweener.Method.EaseInOut;
				tPos.eventReceiver = this.gameObject;
				tPos.callWhenFinished = "CardTweenOut";
				card.SendMessage( "Unscale", SendMessageOptions.DontRequireReceiver );
			}
		}
		
		this.VisibleCardObjects.Clear();
	}
	
	void ClosePanel( GameObject g ) {
		this.CardInfoList.Clear();
		this.dragList.InvalidateItems(true);
		this.gameObject.SetActive(false);
	}
	
	void CardTweenOut( UITweener tween ) {
		tween.gameObject.SetActive(false);
		NGUITools.Destroy(tween.gameObject);
	}
	
	void SetCardSource( Transform src ) {
		this.CardSource = src;
	}
	
	void UICenteredOnChild( GameObject obj ) {
		int index = dragList.GetIndexFromObject(obj);
		// LastRevealed only ever goes up, so a card once revealed stays revealed when it is
		// rebuilt.
		if(index > LastRevealed )
			LastRevealed = index;
		
		CardPackCard thecard = obj.GetComponent < CardPackCard >();
		if( thecard != null ) {
			thecard.UICenteredOnChild( obj );
			if( CardDetailObj.activeSelf == false )
				CardDetailObj.SetActive( true );
			CardDetailObj.BroadcastMessage("UpdateDetails", obj);
		}
	}
	#endregion
}
