/*
 * A paged panel for trades. Pages below TradeMan.NumOfferedTrades show existing trades read-only,
 * with the send button acting as cancel. The page at that count is an edit page for a new trade,
 * where the button publishes. Init waits in a coroutine until the trade node is ready, then
 * FinishInit moves the hand out of world mode and shows page 0. Cards arrive through the UseCardOn
 * messages, and each edit decides again whether sending is allowed.
 */
using UnityEngine;
using System.Collections.Generic;
using Uberstrike;

public class PanelTradePublish : MonoBehaviour
{
	public CardScrollList OfferList;
	public CardScrollList RequestList;
	
	public UIButton SendButton;
	
	public UIButton NextButton;
	public UIButton PrevButton;
	
	public UIButton OfferButton;
	public UIButton RequestButton;
	
	private int CurrentTradeIndex = 0;
	private TradeData CurrentTradeData;
	private bool bCreatingNew = false;

	private TradePublishManager TradeMan;
	
	private int MaxTrades
	{
		get
		{
			// Pages are the offered trades plus one new slot, capped at 3. With 1 offered there
			// are 2 pages (the trade and a new one); with 3 offered there are 3 pages and no new
			// slot.
			return Mathf.Min(3, TradeMan.NumOfferedTrades+1);
		}
	}
	private bool bEditMode
	{
		get
		{
			// Any index at or past the offered count is the edit page. With 2 offered, index 2 is
			// the new trade.
			return CurrentTradeIndex >= TradeMan.NumOfferedTrades;
		}
	}
	public void Init()
	{
		gameObject.SetActive(true);
		if (TradeMan == null)
		{
			TradeMan = GameObject.Find ("TradeManager").GetComponent<TradePublishManager>();
		}
		
		// All buttons stay off while waiting. The OnIndexChange in FinishInit turns the right ones
		// back on.
		if (!TradeMan.TradeNodeReady)
		{
			MonoBehaviour.print ("TradePanel: Waiting for trade node");
			SendButton.isEnabled = false;
			NextButton.isEnabled = false;
			PrevButton.isEnabled = false;
			RequestButton.isEnabled = false;
			OfferButton.isEnabled = false;
			StartCoroutine("WaitForReady");
		}
		else
		{
			FinishInit();
		}

	}
	
	private void OnClose(GameObject obj)
	{
		StopCoroutine("WaitForReady");
		SetHandMode(false);
		GameObject.Find ("Player").SendMessage("SetHandWorldMode", true);
		gameObject.SetActive(false);
	}
	
	
	private System.Collections.IEnumerator WaitForReady()
	{
		while (!TradeMan.TradeNodeReady) 
			yield return 0;
		
		FinishInit();
	}
	
	private void FinishInit()
	{
		MonoBehaviour.print("TradePanel: FinishInit");
		GameObject.Find ("Player").SendMessage("SetHandWorldMode", false);
		
		CurrentTradeIndex = 0;
		OnIndexChange();
	}

	
	private void OnPrev(GameObject go)
	{
		if (CurrentTradeIndex > 0)
		{
			// If trades were removed and the index is past the page count, it jumps to the last
			// page instead of stepping back one.
			if (CurrentTradeIndex > MaxTrades)
				CurrentTradeIndex = MaxTrades - 1;
			else
				CurrentTradeIndex--;
			
			OnIndexChange();
		}
	}
	
	private void OnNext(GameObject go)
	{
		// Next may move up to MaxTrades - 1, which is the slot for creating a new trade while under the limit.
		if (CurrentTradeIndex < MaxTrades - 1)
		{
			CurrentTradeIndex++;
			OnIndexChange();
		}
	}
	
	private void OnIndexChange()
	{
		if (bEditMode)
		{
			SetHandMode (false);
			
			OfferList.ClearCards();
			RequestList.ClearCards();
			
			
			// A fresh TradeData for the new trade. Send stays off until both lists hold cards.
			CurrentTradeData = new TradeData();
			SendButton.isEnabled = false;
			SendButton.GetComponentInChildren<UILabel>().text = Localization.instance.Get ("PUBLISH");
			
			RequestButton.isEnabled = true;
			OfferButton.isEnabled = true;
		}
		else
		{
			SetHandMode(false);
			CurrentTradeData = TradeMan.GetTrade(CurrentTradeIndex);
			
			OfferList.SetCards(CurrentTradeData.OfferedCards);
			RequestList.SetCards(CurrentTradeData.DesiredCards);
			
			SendButton.GetComponentInChildren<UILabel>().text = Localization.instance.Get ("CANCEL");
			// Cancel is off while a cancel of this trade is still pending.
			SendButton.isEnabled = !TradeMan.IsCancelling(CurrentTradeData);
			
			RequestButton.isEnabled = false;
			OfferButton.isEnabled = false;
		}
		
		// Next is off on the last page and on the edit page, which is always last or beyond.
		if (CurrentTradeIndex >= MaxTrades - 1) 	NextButton.isEnabled = false;
		else if (!bEditMode)					NextButton.isEnabled = true;
		else NextButton.isEnabled = false;
		
		PrevButton.isEnabled = CurrentTradeIndex > 0;
	}
	
	private void OnEditOffered(GameObject obj=null)
	{
		SetHandMode(false);

		// Publishing needs at least one card in each list.
		if (OfferList.Count > 0 && RequestList.Count > 0)
		{
			SendButton.isEnabled = true;
		}
		else
			SendButton.isEnabled = false;
	}
	
	private void OnEditDesired(GameObject obj=null)
	{	
		SetHandMode(false);
		
		if (OfferList.Count > 0 && RequestList.Count > 0)
		{
			SendButton.isEnabled = true;
		}
		else
			SendButton.isEnabled = false;
	}
	
	private void SetHandMode(bool bLibrary)
	{
		// The filter keeps cards marked bCannotTrade out of the hand. The library view is on only
		// while choosing requested cards.
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().SetHandLibraryMode(bLibrary, ci => !ci.bCannotTrade);
	}

	private void UseCardOnOffered(CardBaseUsage usage)
	{
		if (usage.Info.bCannotTrade) return;
		
		CardInventory inv = GameObject.Find("Player").GetComponent<CardInventory>();
		// Offered copies are capped at the number owned: with 2 owned, a third drop is not added.
		if (OfferList.NumCard(usage.PrefabInfo) < inv.GetCardCount(usage.PrefabInfo))
			OfferList.AddCard(usage.PrefabInfo);			
		
		// The card is only recorded in the list; its use is then ended as failed instead of being
		// played.
		usage.FailCardUsage(gameObject);		
		OnEditOffered(null);
	}
	
	
	private void UseCardOnRequested(CardBaseUsage usage)
	{
		if (usage.Info.bCannotTrade) return;
		
		RequestList.AddCard(usage.PrefabInfo);
		usage.FailCardUsage(gameObject);
		OnEditDesired(null);
	}
	
	private void OnAcceptClick(GameObject obj)
	{
		
		if (bEditMode)
		{
			OnTryPublishTrade();
		}
		else
		{
			OnCancelTrade();
		}
	}
	
	private void OnTryPublishTrade()
	{		
		// Publishes only a new trade with an empty TradeId. Both lists are wrapped as string
		// dictionaries first, and the page is then refreshed.
		if (bEditMode && CurrentTradeData.TradeId == string.Empty)
		{			
			CurrentTradeData.OfferedCardWrapper = new CardDictWrapper(OfferList.GetCardStrDict());
			CurrentTradeData.DesiredCardWrapper = new CardDictWrapper(RequestList.GetCardStrDict());
					
			TradeMan.TryPublishTrade(CurrentTradeData);	
			OnIndexChange();
		}
	}
	
	private void OnCancelTrade()
	{
		if (!bEditMode && CurrentTradeData.TradeId != string.Empty)
		{
			TradeMan.CancelTrade(CurrentTradeData.TradeId);
			OnIndexChange();
		}
	}
	
	private void CanAcceptOffered(CardScrollList.CanAcceptParam param)
	{
		// Below a Count of 10 any card is accepted. At 10, only cards the list already holds are
		// accepted.
		param.retVal = OfferList.Count < 10 || OfferList.NumCard(param.usage.PrefabInfo) > 0;
	}
	
	private void CanAcceptRequested(CardScrollList.CanAcceptParam param)
	{		
		param.retVal = RequestList.Count < 10 || RequestList.NumCard(param.usage.PrefabInfo) > 0;
	}

	
	private void OnOfferClick(GameObject obj)
	{
		if (bEditMode)
			SetHandMode(false);
	}
	
	private void OnRequestClick(GameObject obj)
	{
		if (bEditMode)
			SetHandMode(true);
	}
	
	public void NotifyTradeChange()
	{
		// Refreshes only while the panel is visible.
		if (gameObject.activeInHierarchy)
		{
			OnIndexChange();
		}
	}
}
