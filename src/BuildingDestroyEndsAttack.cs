/*
 * Answers CheckBaseAlive by adding this object to the list while its BuildingInfo is not dead.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingDestroyEndsAttack : MonoBehaviour {
	
	void CheckBaseAlive(List<GameObject> buildings)
	{
		// check that we're not dead.
		if (!GetComponent<BuildingInfo>().IsDead())
		{
			buildings.Add(gameObject);
		}
	}
}
