/*
 * Moves an object to follow the mouse on a horizontal plane at height YPos. On a left click
 * outside UI mode, it hands itself and its prefab to the attacking army manager, broadcasts
 * placement and online messages, and disables itself.
 */
using UnityEngine;

public class SuperWeaponPlacementFloating : MonoBehaviour {
	private GenericSelection SelectionManager;
	private GameObject MyPrefab;
	
	public float YPos;
	
	// Use this for initialization
	void Awake () {
		SelectionManager = GameObject.Find("Player").GetComponent<GenericSelection>();
	}
	
	// Update is called once per frame
	void Update () {
		Ray HitPoint = Camera.main.ScreenPointToRay (Input.mousePosition);
		// Ray distance that reaches y = YPos: origin y 10, direction y -0.5 and YPos 0 give
		// (0-10)/-0.5 = 20.
		float Scale = (YPos - HitPoint.GetPoint(0).y) / HitPoint.direction.y;
		Vector3 Temp = HitPoint.GetPoint (Scale);
		transform.position = Temp;
		
		if(SelectionManager.UIMode == false) {
			if(Input.GetMouseButtonDown(0)) {
				GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().SpawnedSuperweapon(MyPrefab,gameObject);
				BroadcastMessage("SuperweaponPlaced",SendMessageOptions.DontRequireReceiver);
				BroadcastMessage("SetBuildingOnline",true,SendMessageOptions.DontRequireReceiver);
				// Disabling stops both following and further clicks, so placement happens only
				// once.
				enabled = false;
			}
		}
	}
	
	void InitialSuperweaponSpawn(GameObject inPrefab) {
		// MyPrefab stays null unless this message arrives before the click.
		MyPrefab = inPrefab;
	}
}
