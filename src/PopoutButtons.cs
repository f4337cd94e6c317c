/*
 * Slides a button group in or out with a rotating arrow and tells its children the new state.
 * HideTime schedules a toggle, and any manual toggle cancels it.
 */
using UnityEngine;

public class PopoutButtons : MonoBehaviour {
	public TweenRotation RotatingArrow;
	[HideInInspector]
	public bool bOut = false;
	
	public void OnToggleClick()
	{
		GetComponent<TweenPosition>().Play(!bOut);
		RotatingArrow.Play(!bOut);
		
		bOut = !bOut;
		
		CancelInvoke("OnToggleClick");
		BroadcastMessage("PopoutButtonsOut", bOut, SendMessageOptions.DontRequireReceiver);
	}
	
	public void HideTime(float time)
	{
		Invoke("OnToggleClick", time);
	}
}
