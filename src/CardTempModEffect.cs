using UnityEngine;

/// <summary>
/// Applies a temporary modification to a card target.
/// The target of the card above needs a TempModState component to handle modifications to it.
/// </summary>
public class CardTempModEffect : MonoBehaviour 
{
	// The data structure indicating the mod details
	public TempModSpec Mod;
	
	public void ApplyCardEffect( GameObject obj )
	{
		// Send this card's info componet to the target, which needs to know about it and decide
		//	if it wants the mod applied to it or not.
		obj.BroadcastMessage( "AddCardMod", this, SendMessageOptions.DontRequireReceiver);
	}
}
