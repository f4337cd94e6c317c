/*
 * Spawned rain effect: on SetDamage it waits, sends ReceiveAttack with the given damage to the
 * target, then destroys itself after DestroyDelay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SuperUnitAbilityRainFireSpawned : MonoBehaviour
{
	public float SecondsToWaitForDamage;
	public float DestroyDelay;
	private float damage;
	private GameObject target;
	private bool bStarted = false;
	
	private void SetDamage ( KeyValuePair<GameObject, float> data )
	{
		target = data.Key;
		damage = data.Value;
		// Only the first SetDamage starts the coroutine; later calls before the wait ends change
		// the target and damage it will use.
		if (!bStarted)
			StartCoroutine(DoDamage());
	}
	
	private IEnumerator DoDamage()
	{
		// Set before the first yield, so it is already true when SetDamage returns.
		bStarted = true;

		yield return new WaitForSeconds(SecondsToWaitForDamage);
		if(target != null)
		target.BroadcastMessage("ReceiveAttack", new AttackInfo(null, damage));
		Destroy(gameObject, DestroyDelay);
	}
}
