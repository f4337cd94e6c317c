/*
 * Tracks one builder reservation, cleared only by the builder holding it.
 */
using UnityEngine;

public class BuilderSlot : MonoBehaviour 
{
	public GameObject CurrentBuilder;
	
	void ReleaseReservation(GameObject obj)
	{
		if(CurrentBuilder == obj)
			CurrentBuilder = null;
	}
}
