/*
 * Lays out a set of cards in a UIGrid inside a draggable panel, sorted by rarity and then name,
 * and centers the first card. Cards that are replaced either fly back to CardDeck and are
 * destroyed when their tween ends, or are destroyed at once. Centering a card, by click or by the
 * centering component, updates CardDetailObj. SetCardSource sets a point from which new cards fly
 * in.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class PanelOpenBooster : MonoBehaviour
{
	
	#region instance variables
	
	public GameObject CardPrefab;
	public GameObject CardDetailObj;
	public Transform CardDeck;
	
	private List<GameObject> Cards;
	
	private UIGrid Grid;
	
	private Transform CardSource;
	#endregion
	
	#region inherited methods
	protected virtual void Awake () 
	{
		this.Grid = this.gameObject.GetComponentInChildren < UIGrid >();
		this.Cards = new List<GameObject>();
	}
	#endregion
	
	#region public methods
	void SetCardsWithoutReveal( List<CardInfo> newCards ) {
		SetCards( newCards, false );
	}
	 
	public void SetCards( List<CardInfo> newCards, bool bRevealCards = false ) {
		// Old cards are cleared first, with tweening, so they fly back to the deck while new cards
		// arrive.
		this.ClearCardsAway( true );
		
		// Sorts by rarity first and by name only when rarities are equal.
		newCards.Sort(
				//comparison
				(x, y) => 
					x.CardRarity.CompareTo(y.CardRarity) == 0 ?
						x.CardName.CompareTo(y.CardName) :
						x.CardRarity.CompareTo(y.CardRarity)
		);
		UIDraggablePanel dragPanel = this.gameObject.GetComponentInChildren<UIDraggablePanel>();
		//and populate all the cards
		int i = 0;
		foreach( CardInfo card in newCards ) {
			GameObject cardObj = NGUITools.AddChild( this.Grid.gameObject, this.CardPrefab );
			cardObj.GetComponent< UIDragPanelContents >().draggablePanel = dragPanel;
			cardObj.BroadcastMessage( "SetCard", card );
			// The argument i++ yields the old i for x and then increments it, so z uses the new i:
			// the first card goes to x 0, z 0.01 and the second to x 1, z 0.02.
			cardObj.transform.Translate( new Vector3( i++, 0, i * 0.01f ) );
			cardObj.GetComponent< BoxCollider >().enabled = true;
			
			cardObj.GetComponent<CardPackCard>().BlockerSprite.SetActive( !bRevealCards );
			if( bRevealCards ) {
				cardObj.BroadcastMessage( "SetCardRevealed", card );
			}
			cardObj.BroadcastMessage( "SetNoCardCount" );
			this.Cards.Add( cardObj );
			
			UIWidget[] widgets = cardObj.GetComponentsInChildren< UIWidget >();
			int myDepth = NGUITools.CalculateNextDepth( cardObj );
			
			// Here i has already been incremented, so the first card's widgets drop by one myDepth
			// step and each later card drops by one more step, which draws earlier cards over
			// later ones.
			foreach( UIWidget widget in widgets )
				widget.depth = (-i * myDepth) + widget.depth;
		}
		
		if( this.Cards.Count > 0 ) {
			this.Grid.gameObject.GetComponent< UICenterOnChild >().CenterOnSpecificChild( this.Cards[0] );
			this.Cards[0].SendMessage("UICenteredOnChild", this.Cards[0]);
			// The centering component, the card and this panel are all told about the first card,
			// so the detail view fills at once.
			UICenteredOnChild( this.Cards[0] );
		}
		this.Grid.Reposition();
		
		if( this.CardSource != null ) {
			Vector3 loc = this.CardSource.position;
			// The source is converted to grid-local space because TweenPosition works in local
			// coordinates.
			loc = this.Grid.transform.InverseTransformPoint(loc);
			
			foreach(GameObject card in this.Cards) {
				TweenPosition tween = TweenPosition.Begin(card, 0.5f, loc);
				Vector3 oldFrom = tween.from;
				// Begin tweens from the current position to the target. Swapping the two makes
				// each card fly from the source to its grid slot.
				tween.from = tween.to;
				tween.to = oldFrom;
				tween.method = UITweener.Method.EaseOut;
			}
		}
	}
	#endregion
	
	#region private methods
	void CardClicked( GameObject obj ) {
		this.Grid.gameObject.GetComponent < UICenterOnChild >().CenterOnSpecificChild(obj);
		this.Grid.gameObject.BroadcastMessage("UICenteredOnChild", obj);
	}
	
	void ClearCardsAway( bool tween = true ) {
		foreach( GameObject card in this.Cards ) {
			// Without a deck or with tweening off, cards are destroyed at once. Otherwise they are
			// reparented to the deck and destroyed in CardTweenOut when the tween finishes.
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
		
		// Tweening cards leave the list here and are no longer tracked; CardTweenOut is what
		// removes them.
		this.Cards.Clear();
	}
	
	void ClosePanel( GameObject g ) {
		this.gameObject.SetActive(false);
		// Closing destroys the cards without tweening, because the panel is already inactive.
		ClearCardsAway(false);
	}
	
	void CardTweenOut( UITweener tween ) {
		tween.gameObject.SetActive(false);
		NGUITools.Destroy(tween.gameObject);
	}
	

	void SetCardSource( Transform src ) {
		this.CardSource = src;
	}
	
	void UICenteredOnChild( GameObject obj ) {
		CardPackCard thecard = obj.GetComponent < CardPackCard >();
		if( thecard != null ) {
			thecard.UICenteredOnChild( obj );
			// The detail object is switched on the first time a card is centered, and then told
			// which card to show.
			if( CardDetailObj.activeSelf == false )
				CardDetailObj.SetActive( true );
			CardDetailObj.BroadcastMessage("UpdateDetails", obj);
		}
	}
	#endregion
}
