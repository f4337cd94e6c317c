/*
 * On Start, asks the Player object by broadcast to remove this building, then destroys it.
 */
using UnityEngine;

public class DeprecateBuilding : MonoBehaviour
{
    void Start()
    {
        GameObject player = GameObject.Find("Player");
        
        player.BroadcastMessage("RemoveBuilding", gameObject);
        
        GameObject.Destroy(gameObject);
        
    }
}
