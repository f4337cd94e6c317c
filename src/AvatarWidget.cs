/*
 * Shows an avatar as either a sprite or a texture, hiding the other widget, and fills an optional
 * quote label. The string overloads look up specs on the Player's AvatarManager and pass them to
 * the spec overloads.
 */
using UnityEngine;

public class AvatarWidget : MonoBehaviour {
	public UILabel QuoteLabel;
	public UISprite sprite;
	public UITexture texture;
	
	public void SetAvatarImage(string img) {
		SetAvatarImage(GameObject.Find("Player").GetComponent<AvatarManager>().GetImageSpec(img));
	}
	
	public void SetAvatarImage(AvatarManager.AvatarSpecImage spec) {
		// A non-empty sprite override wins when a sprite widget exists. Otherwise the texture
		// override is used. If neither applies, nothing changes.
		if (spec.spriteOverride != null && spec.spriteOverride != string.Empty && sprite != null) {
			SetAvatarSprite(spec.spriteOverride);
		}
		else if (spec.textureOverride != null && texture != null) {
			SetAvatarTexture(spec.textureOverride);
		}
	}
	
	public void SetAvatarTexture(Texture2D tex) {
		texture.mainTexture = tex;
		if (sprite != null) {
			sprite.gameObject.SetActive(false);
		}
		texture.gameObject.SetActive(true);
	}
	
	public void SetAvatarSprite(string spr) {
		sprite.spriteName = spr;
		if (texture != null) {
			texture.gameObject.SetActive(false);
		}
		sprite.gameObject.SetActive(true);
	}
	
	
	public void SetAvatarQuoteDirect(string quote) {
		if (QuoteLabel != null) {
			QuoteLabel.text = quote;
		}
	}
	
	public void SetAvatarQuote(string quote) {
		SetAvatarQuote(GameObject.Find("Player").GetComponent<AvatarManager>().GetQuoteSpec(quote));
	}
	
	/// <summary>
	/// A null quote spec leaves the label as it is. Otherwise the localized text for its key is
	/// shown.
	/// </summary>
	public void SetAvatarQuote(AvatarManager.AvatarSpecQuote quote) {
		if (quote != null) {
			SetAvatarQuoteDirect(Localization.instance.Get(quote.locKey));
		}
	}
}
