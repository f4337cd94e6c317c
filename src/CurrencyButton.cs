/*
 * Shows a cost on a button: the absolute amount (so -50 reads 50) next to the currency's icon. A
 * null parameter or a zero change clears the label and hides the icon.
 */
using UnityEngine;
using Uberstrike;

public class CurrencyButton : MonoBehaviour 
{
	public UILabel costLabel;
	public UISprite costSprite;
	
	public void SetCurrencyButton(ModifyCurrencyParam param)
	{
		if (param == null || param.DeltaAmount == 0)
		{
			costLabel.text = string.Empty;
			costSprite.enabled = false;
		}
		else
		{
			costLabel.text = Mathf.Abs(param.DeltaAmount).ToString ();
			costSprite.spriteName = GameCurrencyComponent.GetIconString (param.CurrencyType);
			costSprite.enabled = true;
		}
	}
}
