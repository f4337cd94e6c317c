/*
 * Lets a card summary be dragged vertically and drives a shared detail panel from it. A press
 * fills the panel from this card, and a release springs the card back to y 0 until another press
 * or drag. Update switches hand mode with hysteresis and, while details are shown or the panel
 * holds this card's info, makes the panel follow the card.
 */
using UnityEngine;
using System.Collections;

public class CardSummaryDragger : MonoBehaviour
{
	bool bPressed = false;
	bool bHandMode = true;
	bool bShowingDetails = false;
	public CardDetailUI CardDetails;
	float modeThreshold = 100f;

	CardInfo info;

	protected void Start()
	{
		UIDragObject dragObject = GetComponent<UIDragObject>();
		// A scale with zero x and z limits dragging to the y axis.
		if (dragObject != null)
			dragObject.scale = new Vector3(0,1,0);

		CardBaseUsage usage = GetComponent<CardBaseUsage>();
		if (usage != null)
		{
			usage.enabled = false;
		}
	}

	protected void OnPress(bool pressed)
	{
		if (pressed) // start showing the Card's details
		{
			StopCoroutine("SpringToHand");
			bShowingDetails = true;
			CardDetails.gameObject.SetActive(true);
			CardDetails.UpdateDetails(gameObject);
			// The panel is active only while it is refilled; Update decides when it is visible.
			CardDetails.gameObject.SetActive(false);
		}
		else // stop showing the details
		{ 
			bShowingDetails = false;
		}
		
		if (pressed != bPressed) // only react when the pressed state actually changes
		{
			bPressed = pressed;
			if (!pressed)
			{
				// A coroutine can't start on an inactive object, so y is reset to 0 at once.
				if(gameObject.activeSelf)
					StartCoroutine("SpringToHand");
				else
				{
					transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
				}
			}
				
		}
	} 

	protected void OnDrag(Vector2 delta)
	{
		StopCoroutine("SpringToHand");
	}
									
	void Update()
	{
		// Hysteresis: with a threshold of 100, hand mode ends above 100 and returns only below 80.
		if (transform.localPosition.y > modeThreshold && bHandMode)
			bHandMode = false;
		else if (transform.localPosition.y < modeThreshold * 0.8f && !bHandMode)
			bHandMode = true;

		if(bShowingDetails || (CardDetails.currentCardInfo != null && (info == null || info.name == CardDetails.currentCardInfo.name )))
		{
			if(bHandMode)
			{
				// NOT Z
				Vector3 newPos = CardDetails.transform.position;
				newPos.x = transform.position.x;
				CardDetails.transform.position = newPos;
				
				Vector3 localPos = CardDetails.transform.localPosition;
				// For example, StartingY 50 and a card y of -30 place the panel at y 80.
				localPos.y = -transform.localPosition.y + CardDetails.StartingY;
				CardDetails.transform.localPosition = localPos;
			} 

			CardDetails.gameObject.SetActive(transform.localPosition.y < 0);
		}
	}

	IEnumerator SpringToHand()
	{
		yield return 0;
		while(true)
		{
			Vector3 newPos = transform.localPosition;
			// At 60 fps the factor is 0.25, so y -40 becomes -30 on the next frame.
			newPos.y = Mathf.Lerp(newPos.y, 0, Time.deltaTime*15);
			if (Mathf.Abs(newPos.y)<0.0001f)
			{
				newPos.y = 0;
				transform.localPosition = newPos;
				break;
			}
			transform.localPosition = newPos;
			yield return 0;
		}
	}

	void SetCardRevealed(CardInfo ci)
	{
		info = ci;
	}
}
