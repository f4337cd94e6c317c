/*
 * Shows a received gift card in a popup. Open fills the body text with the giver's name on a new
 * line, shows the card with a count of one, activates the panel and plays a bounce-in scale tween.
 * Closing shrinks the panel over 0.25 seconds, and then a delayed CloseUI restores the hidden UIs
 * and deactivates it. Calling Open again while the panel is still shown just swaps in the next
 * card.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelReceiveGift : MonoBehaviour {
	public GameObject MainText;
	public CardPackCard CardUI;
	public UILabel MainTextContent;
	public List<GameObject> UIsToHide;
	public void Open(CardInfo ci, bool bShowException )
	{
		MainTextContent.text = Localization.instance.Get("ReceiveGiftBody") + "\n" + ci.GiftGiver;
		MainText.SetActive(!bShowException);
		CardUI.OverrideCount(1);
		CardUI.UpdateParts( ci );
		bool bWasActive = gameObject.activeSelf;
		gameObject.SetActive(true);
		BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
		if(bWasActive == false)
		{
		//call this nly when opened the first time, multiple gifts will keep panel open for next card
				HideUIs(true);
		}
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.BounceIn;
		ts.duration = 0.5f;
		ts.Play(true);
	}
	void OnClose()
	{
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.EaseOut;
		ts.duration = 0.25f;
		ts.Play(false);
		// The delay matches the tween duration, so the panel is only deactivated once the shrink
		// has finished.
		Invoke("CloseUI", 0.25f);
	}
	
	protected void CloseUI()
	{
		HideUIs(false);
		gameObject.SetActive(false);
	}

	void HideUIs(bool on)
	{
		foreach(GameObject go in UIsToHide)
		{
			if( go.activeInHierarchy == true )
				go.BroadcastMessage("SetHidden", on, SendMessageOptions.DontRequireReceiver);
		}
	}
}
