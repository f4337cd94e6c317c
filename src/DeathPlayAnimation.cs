/*
 * Plays AnimName on AnimObj when HealthDepleted arrives, if AnimObj is assigned.
 */
using UnityEngine;

public class DeathPlayAnimation : MonoBehaviour 
{
	public Animation AnimObj;
	public string AnimName;

	void HealthDepleted()
	{
		if(AnimObj)
		{
			AnimObj.Play(AnimName);
		}
	}
}
