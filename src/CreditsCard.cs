using UnityEngine;

/// <summary>
/// Displays a trading card based on a specified CardInfo.
/// </summary>
public class CreditsCard : CardPackCard
{
	public UITexture portraitTexture;
	
	protected void SetCard( CardInfoCredits card )
	{
		base.SetCard( card );

		// The portrait replaces the card image only when both the UI texture and the card's
		// portrait exist.
		if( portraitTexture != null
			&& card.PortraitTexture != null )
		{
			portraitTexture.gameObject.SetActive( true );
			CardImage.gameObject.SetActive( false );
			portraitTexture.mainTexture = card.PortraitTexture;
		}
		else
		{
			// This branch also runs when portraitTexture is null, so the field is checked first.
			if( portraitTexture != null )
				portraitTexture.gameObject.SetActive( false );
			CardImage.gameObject.SetActive( true );
		}
	}
}
