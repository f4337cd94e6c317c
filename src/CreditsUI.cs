/*
 * A credits panel built on the booster-opening panel. Each Show method fills the view with one
 * group's cards through SetCards and points CardDeck at that group's transform. Start shows the
 * first group.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreditsUI : PanelOpenBoosterFast
{	
	public Transform SpecialThanks;
	public Transform ToyRush;
	public Transform DravaRio;
	public Transform Lanritro;
	
	public List<CardInfo> ToyRushCards;
	public List<CardInfo> DravaRioCards;
	public List<CardInfo> LanritroCards;
	public List<CardInfo> SpecialThanksCards;
	
	private void ShowToyRush()
	{
		SetCards(ToyRushCards, true);
		CardDeck = ToyRush;
	}
	
	private void ShowDravaRio()
	{
		SetCards(DravaRioCards, true);
		CardDeck = DravaRio;
	}
	
	private void ShowLanritro()
	{
		SetCards(LanritroCards, true);
		CardDeck = Lanritro;
	}
	
	private void ShowSpecialThanks()
	{
		SetCards(SpecialThanksCards, true);
		CardDeck = SpecialThanks;		
	}
	
	
	protected override void SortCards(List<CardInfo> newCards)
	{		
		// Sorts by SpecialSortValue from high to low, with ties ordered by name. For example,
		// values 5, 2 and 5 give the two 5s in name order, then the 2.
		newCards.Sort( (x,y) => x.SpecialSortValue.CompareTo(y.SpecialSortValue) == 0 ? 
			x.CardName.CompareTo(y.CardName) : -x.SpecialSortValue.CompareTo(y.SpecialSortValue));
	}

	void Start() 
    {
		ShowToyRush();
	}
	
	private void UpdateCards(List<CardInfo> cis)
	{
		SetCards(cis, true);
	}
	
	
	private void OnClose()
	{
		gameObject.SetActive (false);	
	}
	
	/// <summary>
	/// Shows the panel and plays a half-second bounce-in scale tween.
	/// </summary>
	public void Init()
	{
		gameObject.SetActive(true);
		TweenScale ts = GetComponent<TweenScale>();
		ts.method = UITweener.Method.BounceIn;
		ts.duration = 0.5f;
		ts.Play (true);
	}
}
