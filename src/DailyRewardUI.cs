/*
 * A daily reward popup. Open shows either the exception text or the main text, a single card, and
 * a bounce-in.
 */
using UnityEngine;

public class DailyRewardUI : MonoBehaviour
{
	public GameObject ExceptionText;
	public GameObject MainText;
	public CardPackCard CardUI;
	
	private DailyRewardManager drManager;
	
	public void Open(CardInfo ci, bool bShowException)
	{
		ExceptionText.SetActive(bShowException);
		MainText.SetActive(!bShowException);
		
		CardUI.OverrideCount(1);
		CardUI.UpdateParts(ci);
		
		gameObject.SetActive(true);
		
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
		// The object is turned off only after the 0.25 s reverse tween, so the shrink stays
		// visible.
		Invoke ("CloseUI", 0.25f);
	}
	
	protected void CloseUI()
	{
        gameObject.SetActive(false);
	}
	
}
