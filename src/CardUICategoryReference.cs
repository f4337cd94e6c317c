using UnityEngine;

/// <summary>
/// Contains references to the different card UI display items used to build the category buttons
/// </summary>
public class CardUICategoryReference : MonoBehaviour 
{
	public CardInfo.eCardCategory Category;
	public UISprite CatIcon;
	public UISprite SpriteBackground;
	public string BGSpriteNameDisabled = "ButtonOptionsBG"; // name of the BG sprite when not in use
	public string BGSpriteNameEnabled = "ButtonBattleBG"; // name of the BG sprite when in use
	
	private void SetBGEnabled( bool on )
	{
		// The category color is reapplied on every toggle, so only the sprite and alpha differ
		// between states.
		SpriteBackground.color = CardInfo.GetCategoryColor( Category );
		SpriteBackground.spriteName = on ? BGSpriteNameEnabled : BGSpriteNameDisabled;
		
		if( !on )
		{
			// Only the disabled state starts a fade to half alpha over one second; enabling does
			// not tween alpha back.
			TweenAlpha.Begin( CatIcon.gameObject, 1.0f, 0.5f );
			TweenAlpha.Begin( SpriteBackground.gameObject, 1.0f, 0.5f );
		}
	}
}
