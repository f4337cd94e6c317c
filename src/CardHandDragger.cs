/*
 * Makes a card in the hand act as an item of a horizontal drag list while it sits low, and as a
 * playable card once it is lifted past a height threshold. Start, OnPress and OnDrag feed list
 * dragging only while bHandMode is set. Update watches the card's local y to switch modes, and it
 * moves a shared CardDetailUI panel to follow the card. The SpringToHand coroutine eases y back to
 * 0 after a release or a failed use.
 */
using UnityEngine;
using System.Collections;

public class CardHandDragger : DragListContents
{
	/// <summary>
	/// True while the card behaves as a list item. False while CardBaseUsage handles the input.
	/// </summary>
	private bool bHandMode = true;
	/// <summary>
	/// The card leaves hand mode above this local y and comes back below 80 percent of it (80). The
	/// gap keeps the mode from flickering near one line.
	/// </summary>
	private float modeThreshold = 100f;
	
	private bool bPressed = false;
	private bool bShowingDetails = false;
	
	public CardDetailUI CardDetails;
	
	
	/// <summary>
	/// In NGUI the drag scale of (0,1,0) limits dragging to y. The usage component starts off, so
	/// presses go to list dragging until the card is lifted.
	/// </summary>
	protected override void Start()
	{		
		UIDragObject dragObj = GetComponent<UIDragObject>();
		if (dragObj != null)
			dragObj.scale = new Vector3(0f, 1f, 0f);
		
		CardBaseUsage cbu = GetComponent<CardBaseUsage>();
		if (cbu != null)
			cbu.enabled = false;
		
		base.Start();
	}
	
	protected override void OnPress(bool pressed)
	{
		if (pressed)
		{			
			// Stops a running spring-back so it does not fight the new press.
			StopCoroutine("SpringToHand");
			bShowingDetails = true;
			// The panel is turned on only long enough to receive UpdateDetails and is then hidden.
			// Update shows it once the card is below y 0.
			CardDetails.gameObject.SetActive(true);
			CardDetails.UpdateDetails(GetComponent<CardInfo>().HandUIObj);
			CardDetails.gameObject.SetActive(false);
		}
		else
		{
			bShowingDetails = false;			
		}
		
		if (bHandMode)
		{
			base.OnPress(pressed);
			
			// Acts only on a change of press state, so a repeated release does not start a second
			// spring.
			if (pressed != bPressed)
			{
				bPressed = pressed;
				if (!pressed) 
				{
					// A coroutine cannot start on an inactive object, so y is set straight to 0.
					if (gameObject.activeSelf)
						StartCoroutine("SpringToHand");
					else
					{
						transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);
					}
				}
			}
		}
	}
	
	protected override void OnDrag(Vector2 delta)
	{
		StopCoroutine("SpringToHand");
		
		if (bHandMode)	
			base.OnDrag(delta);
	}
	
	protected override void OnScroll(float delta)
	{
		if (bHandMode)	
			base.OnScroll(delta);
	}

	protected void Update()
	{		
		// An index of 0 or more means the card is still part of the list.
		if (transform.localPosition.y > modeThreshold && bHandMode && dragList.GetIndexFromObject(gameObject) >= 0)
		{
			bool bCanUse = true;
			if (CardHandUI.bIsWorldMode)
			{
				CardInfo cInfo = GetComponent<CardInfo>();
				// In world mode the card must meet its level requirement and be usable in this
				// game mode, and one more play must not pass CardMaximum. For example, with 3
				// played and a maximum of 3, 4 > 3, so the card is held.
				if (!cInfo.MeetsLevelRequirement || 
					!GetComponent<CardBaseUsage>().UsableInGameMode ||
					CardInventory.instance.cardsPlayedInBattle+1 > CardInventory.instance.CardMaximum)
				{
					// Clamping y to the threshold keeps the card from rising any further while it
					// cannot be used.
					transform.localPosition = new Vector3(transform.localPosition.x, modeThreshold, transform.localPosition.z);
					bCanUse = false;
				}
				
			}
			if (bCanUse)
			{
				bHandMode = false;
				UIDragObject dragObj = GetComponent<UIDragObject>();
				if (dragObj != null)
					dragObj.scale = new Vector3(1f,1f,1f);
				CardBaseUsage cbu = GetComponent<CardBaseUsage>();
				if (cbu != null)
				{
					cbu.enabled = true;
					// Passes the current press state, so the usage component takes over the drag
					// that is already in progress.
					cbu.OnPress(bPressed);
				}
			}
		}
		else if (transform.localPosition.y < modeThreshold * 0.8f && !bHandMode)
		{
			CardBaseUsage cbu = GetComponent<CardBaseUsage>();
			if (cbu != null)
			{
				// A card that is being used stays in use mode until that ends.
				if (cbu.CardInUse) return;
				cbu.enabled = false;
				cbu.ReturnCardToHand();
			}
			
			bHandMode = true;
			UIDragObject dragObj = GetComponent<UIDragObject>();
			if (dragObj != null)
				dragObj.scale = new Vector3(0f,1f,0f);				
		}
		
		// The panel follows this card while it is pressed, or while the panel is showing a card
		// with the same name.
		if (bShowingDetails || (CardDetails.currentCardInfo != null && CardDetails.currentCardInfo.name == GetComponent<CardInfo>().name) )
		{
			if (bHandMode)
			{
				Vector3 newPos = CardDetails.transform.position;
				newPos.x = transform.position.x;
				CardDetails.transform.position = newPos;
				Vector3 newLoc = CardDetails.transform.localPosition;
				// The panel's y mirrors the card's: lifting the card by 20 moves the panel 20
				// below StartingY.
				newLoc.y = -transform.localPosition.y + CardDetails.StartingY;
				
				CardDetails.transform.localPosition = newLoc;
			}
			
			// The panel is visible only while the card sits below its rest line.
			CardDetails.gameObject.SetActive(transform.localPosition.y < 0f);
		}
	}
	
	/// <summary>
	/// On a failed use in use mode, the card springs down. Once it drops below 80, Update restores
	/// hand mode.
	/// </summary>
	private void OnCardFail()
	{
		if (!bHandMode)
			StartCoroutine("SpringToHand");
	}
	
	private IEnumerator SpringToHand()
	{
		// Waits one frame before the list repositions its items.
		yield return 0;
		
		dragList.RepositionItems();
		
		while (true)
		{
			Vector3 newPos = transform.localPosition;
			// Each frame covers a share of the remaining distance (deltaTime*15, about a quarter
			// at 60 fps). It snaps to 0 once within 0.0001.
			newPos.y = Mathf.Lerp(newPos.y, 0f, Time.deltaTime*15f);
			
			if (Mathf.Abs (newPos.y) < 0.0001f)
			{
				newPos.y = 0f;
				transform.localPosition = newPos;
				break;
			}
			
			transform.localPosition = newPos;
			yield return 0;
		}
	}
	
	/// <summary>
	/// Outside world mode the hand UI on "Player" is told about the click too. In both modes the
	/// card is examined, and CardExamined is broadcast to this object and its children.
	/// </summary>
	private void OnClick()
	{
		if (!CardHandUI.bIsWorldMode)
		{
			GameObject.Find("Player").GetComponent<DraggableCardHandUI>().CardClicked(gameObject);
		}
		
		CardInventory.instance.ExamineCard(GetComponent<CardInfo>());
		BroadcastMessage ("CardExamined", true);
	}
}
