using UnityEngine;

/// <summary>
/// Contains references to the different card UI display items used to build the card graphic
/// </summary>
public class CardUIPartsReference : MonoBehaviour 
{
	public UILabel CardName;
	public UILabel CardText;
	public UILabel CardLevel;
	public UILabel CardRarity;
	public UILabel CardsOwned;
	public UILabel CardDuration;
    
    public UISprite CardImage;
    public UISprite CardRarityBG;
	public UISprite CardCategory;
	public UISprite CardCategoryBG;
	public UISprite CardBGSpriteName; // rotating SunBurst that appears behind rare cards
	public GameObject CardValidPlacement; // object with valid placement animation to play
	public GameObject CardInvalidPlacement; // object with invalid placement animation to play
	public GameObject CardsOwnedBG;
	public GameObject CardDurationBG;
	
	public GameObject CardRequiredLevel;
	public UILabel CardRequiredLevelLabel;
	
	public GameObject CardUnknownLock;
	
	public GameObject CustomUIContainer;
	
	public GameObject CardNewIndicator;
	
	public UISprite BackgroundImg;
	
	protected CardInfo MyCard;
	public bool bForceNoCardCount = false;
	public bool bForceAlwaysCardCount = false;
	public GameObject ReferenceObj;
	
	protected int CountOverride = -1;
	public int CurrentCountValue{ get; protected set; }
	
	public void UpdateParts( CardInfo ci )
	{
		MyCard = ci;
		
		if( CardLevel != null )
		{
			CardLevel.text = ci.CardLevel;
			CardLevel.color = CardInfo.GetTextColor( ci.CardRarity );
		}
		if( CardText != null )
		{
			CardText.text = ci.CardDescription;
			CardText.color = CardInfo.GetTextColor( ci.CardRarity );
		}
		if( CardName != null )
		{	
			CardName.text = ci.CardName;
			CardName.color = CardInfo.GetTextColor( ci.CardRarity );
		}
		if( CardCategory != null )
		{
			CardCategory.spriteName = CardInfo.GetCategoryIconName( ci.CardCategory );
		}
		if( CardCategoryBG != null )
		{
			CardCategoryBG.color = CardInfo.GetCategoryColor( ci.CardCategory );
		}
		if( CardRarity != null )
		{	
			CardRarity.text = CardInfo.GetRarityCode( ci.CardRarity );
			CardRarity.color = CardInfo.GetRarityTextColor( ci.CardRarity );
		}
		if( CardRarityBG != null )
		{
			CardRarityBG.color = CardInfo.GetRarityColor( ci.CardRarity );
		}
        if( BackgroundImg != null )
        {
            BackgroundImg.color = CardInfo.GetBGColor( ci.CardRarity );
        }
        if (CardImage != null)
        {
            if (ci.CardImageName != string.Empty)
            {
                CardImage.spriteName = ci.CardImageName;
            }
            else
            {
                CardImage.spriteName = "CardUnitRobot";
            }
        }
		if( CardBGSpriteName != null )
		{
			CardBGSpriteName.spriteName = CardInfo.GetRarityBGSpriteName( ci.CardRarity );
			CardBGSpriteName.color = CardInfo.GetFoilColor( ci.CardRarity );
		}
		// See if we have an underlying card usage script to look up the prefab card name.
		// Otherwise we are probably a leaderboard card.
		CardBaseUsage usage = ci.gameObject.GetComponent<CardBaseUsage>();
		// Cards without a usage script count as one; usage cards count by their prefab info,
		// falling back to this info when PrefabInfo is null.
		int nNumCards = usage == null ? 1 : GameObject.Find( "Player" ).GetComponent<CardInventory>().GetCardCount( usage.PrefabInfo ?? ci );
		if( CardsOwned != null )
		{
			CurrentCountValue = nNumCards;
			// A count of one or less shows no text unless bForceAlwaysCardCount is set; three
			// cards show "x3".
			CardsOwned.text = ( nNumCards <= 1 && !bForceAlwaysCardCount ) ? string.Empty : "x" + nNumCards;
			CardsOwned.color = CardInfo.GetTextColor( ci.CardRarity );
		}
		if( CardsOwnedBG != null && !bForceNoCardCount )
		{
			CardsOwnedBG.SetActive(( nNumCards > 1 || bForceAlwaysCardCount ) && CardsOwned != null );
		}
		if( CardDuration != null && CardDurationBG != null)
		{
			// An unset duration reads "CardInfo" + object name + "Dur", so that exact string means
			// no duration and hides the duration UI.
			if( ci.CardDuration != "CardInfo" + ci.gameObject.name + "Dur" ) // CardInfo constructs this if it is not set,  so do a check against it first
			{
				CardDurationBG.SetActive(true);
				CardDuration.gameObject.SetActive(true);
				CardDuration.text = ci.CardDuration;
				CardDuration.color = CardInfo.GetTextColor( ci.CardRarity );
			}
			else
			{
				CardDurationBG.SetActive(false);
				CardDuration.gameObject.SetActive(false);
			}
		}
		if( CardRequiredLevel != null && CardRequiredLevelLabel != null )
		{
			// Level locks are zero-based internally; a requirement of 4 is shown to the player as
			// 5.
			if (ci.requiresPlayerLevel > ExperienceManager.Level)
			{
				CardRequiredLevel.SetActive(true);
				CardRequiredLevelLabel.text = (ci.requiresPlayerLevel + 1).ToString();
			}
			else
			{
				CardRequiredLevel.SetActive(false);
			}
		}
		if( CardUnknownLock != null )
		{
			// Unknown cards are locked only in library mode; in other modes the lock is always
			// hidden.
			if( CardHandUI.bIsLibraryMode && !CardInventory.instance.CanViewCard( ci ) )
			{
				CardUnknownLock.SetActive( true );
			}
			else
			{
				CardUnknownLock.SetActive( false );
			}
		}
		if( CustomUIContainer != null )
		{
			CardBaseUsage parentUsage = this.transform.parent.GetComponent<CardBaseUsage>();
			if( parentUsage != null ) // if the card has custom UI (example, larvae 1 vs larvae 4 graphic)
			{
				parentUsage.SetCustomUI( CustomUIContainer );
			}
			else // card doesn't have a custom UI type
			{
				// clear it out, in case we previously switched cards with a custom UI
				for( int i = 0; i < CustomUIContainer.transform.childCount; i++ )
				{
					Transform child = CustomUIContainer.transform.GetChild( i );
					child.gameObject.SetActive( false );
					Object.Destroy( child.gameObject );
				}
			}
		}
		UpdateCardExamined();
		ReferenceObj = ci.gameObject;
	}
	
	private void CardExamined( bool bIsExamined )
	{
		if( CardNewIndicator != null )
		{
			CardNewIndicator.SetActive(!bIsExamined);
		}
	}

	private void UpdateCardExamined()
	{
		if ( CardNewIndicator != null )
		{
			// The new-card marker stays hidden while the tutorial is on rails, even for new cards.
			CardNewIndicator.SetActive( CardInventory.instance.CardIsNew( MyCard ) && !TutorialManager.instance.IsOnRails() );
		}
	}

	private void SetNoCardCount()
	{
		bForceNoCardCount = true;
		bForceAlwaysCardCount = false;
		SetCardCountVis( false );
	}

	private void SetAlwaysCardCount()
	{
		bForceAlwaysCardCount = true;
		bForceNoCardCount = false;
		SetCardCountVis( true );
	}

	public void SetCardCountVis( bool on )
	{
		// bForceNoCardCount should only affect how this function handles the 'on == true' case
		on = ( ! bForceNoCardCount && on ) || bForceAlwaysCardCount;
        CardsOwned.gameObject.SetActive( on );
        CardsOwnedBG.gameObject.SetActive( on );
	}
	
	public virtual void OverrideCount( int num )
	{
		CountOverride = num;
		if( CardsOwned != null )
		{
			CardsOwned.text = ( num <= 1 && !bForceAlwaysCardCount ) ? string.Empty : "x" + num;
		}
		if( CardsOwnedBG != null )
		{
			this.BroadcastMessage( "SetCardCountVis", ( ( num > 1 || bForceAlwaysCardCount ) && CardsOwned != null ));
		}
	}
	
	public void SetValidPlacement( bool valid, Vector3 loc, bool overrideLoc = false )
	{
		// Position is reset before any override, so a later non-override call returns the marker
		// to its local origin.
		if( CardValidPlacement != null ) CardValidPlacement.transform.localPosition = Vector3.zero;
		if( valid && overrideLoc && CardValidPlacement != null )
		{
			CardValidPlacement.transform.position = loc;
		}
		
		if( CardValidPlacement != null && ( CardValidPlacement.activeSelf != ( valid )))
		{
			CardValidPlacement.SetActive( valid );
		}
		if( CardInvalidPlacement != null && ( CardInvalidPlacement.activeSelf == ( valid ))) 
		{
			CardInvalidPlacement.SetActive( !valid );
		}
	}
	
	void CardCountCheck( CardInfo card )
	{
		if( card.name == MyCard.name )
		{
			// If we have a card count override set by some presentation, don't attempt a check for the parts.
			if( CountOverride < 0 )
			{
				CardCountCheckImpl();
			}
		}
	}

	void CardCountCheckImpl()
	{
		CardInventory inventory = GameObject.Find( "Player" ).GetComponent<CardInventory>();
		int nNumCards = inventory.GetCardCount( MyCard );
		
		// At zero copies this UI object is deactivated, its owner is asked to drop it, and it is
		// destroyed, so UpdateParts is not called.
		if( nNumCards == 0 )
		{
			// no longer have this type of card
			gameObject.SetActive( false );
			SendMessageUpwards( "CardRequestDestroy", MyCard, SendMessageOptions.DontRequireReceiver );
			NGUITools.Destroy( gameObject );
		}
		else
		{
			UpdateParts( MyCard );
		}
	}
	
	protected void CardCountChanged( System.Collections.Generic.KeyValuePair< CardInfo, int > card )
	{
		if( card.Key.name == MyCard.name )
		{
			if( CountOverride >= 0 ) // we're looking for a specific number of the same card, based on some presentation state, so don't do a full check for this text
			{
				// Under an override the change is added to the shown count, so a delta of -1 on 3
				// displays 2.
				OverrideCount( CountOverride + card.Value );
			}
			else
			{
				CardCountCheckImpl();
			}
		}
	}

	public CardInfo GetCardInfo()
	{
		return MyCard;
	}
}
