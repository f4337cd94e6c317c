/*
 * Each ReceiveAttack message broadcasts every mod in Mods to this object and its children, with
 * this object's name as the source.
 */
using UnityEngine;

public class UnitModOnDamage : MonoBehaviour 
{
	public TempModSpec[] Mods;
	
	private void ReceiveAttack( AttackInfo info )
	{
		ApplyEffect( );
	}
	
	private void ApplyEffect( )
	{
		foreach( TempModSpec mod in Mods )
		{
			gameObject.BroadcastMessage( "AddOtherMod", new TempModParam( mod, name ),  SendMessageOptions.DontRequireReceiver ); 
		}
	}
}
