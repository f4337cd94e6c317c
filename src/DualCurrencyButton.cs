/*
 * Extends a currency button with a second cost label and icon.
 */
using UnityEngine;

public class DualCurrencyButton : CurrencyButton {

	public UILabel costLabelExtra;
	public UISprite costSpriteExtra;

	public void SetCurrencyButtonSecondary(ModifyCurrencyParam param)
	{
		// A negative delta still shows as a positive amount, so -25 shows 25.
		costLabelExtra.text = Mathf.Abs(param.DeltaAmount).ToString();
		costSpriteExtra.spriteName = GameCurrencyComponent.GetIconString(param.CurrencyType);
	}
}
