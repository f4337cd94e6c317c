/*
 * Turns off this object's CharacterController, if it has one, when HealthDepleted is received.
 */
using UnityEngine;

public class UnitDeathCleanup : MonoBehaviour
{
	void HealthDepleted()
	{
		CharacterController CC = GetComponent<CharacterController>();
		if(CC != null)
		{
			CC.enabled = false;
		}
	}
}
