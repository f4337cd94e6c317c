/*
 * Allows recycling only when the player owns another building with the same GameObject name; a
 * request already denied stays denied.
 */
using UnityEngine;

public class DenyRecycleLastInstance : MonoBehaviour {

	void CheckRecyclePermission(UberNet.BoolWrapper allowRecycle) {
		if( !allowRecycle.val) { return; }
		
		PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();
		
		allowRecycle.val = false;

        foreach (GameObject building in player.Buildings)
        {
			if (building == gameObject) {
				continue;
			}
			
			if (building.name == gameObject.name) {
				allowRecycle.val = true;
				return;
			}
		}
		
		return;
    }
}
