/*
 * Offers a building's pie-menu button only while the building is idle and the game is in normal
 * mode. IsBeingWorkedOn counts it as busy while its Construction is constructing or its
 * BuildingUpgrade has a task. DisplayBuyBoosterUI opens the booster purchase panel and closes the
 * card inventory a frame later.
 */
using UnityEngine;


public class BuildCards : MonoBehaviour
{
	public GameObject        ButtonPrefab;


	public bool IsBeingWorkedOn()
	{
		Construction construct = GetComponent<Construction>();

		if( construct != null && construct.IsConstructing() == true )
		{
			return true;
		}

		BuildingUpgrade upgrade = GetComponent<BuildingUpgrade>();
		
		if( upgrade != null && upgrade.GetTask() != null )
		{
			return true;
		}
			
		return false;
	}
	

	void CallForButtons(BuildingPieMenu bpm)
	{
		// Both conditions must hold; otherwise the menu gets no button from this building.
		if( IsBeingWorkedOn() == false && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			bpm.RecievePieMenuButtons(ButtonPrefab);
		}
	}

	
	void DisplayBuyBoosterUI()
	{
		// Looks up the object named "Player" on every call for its panel references.
		var player = GameObject.Find("Player").GetComponent<UIPanelReferences>();
		GameObject powerUpUI = player.BuyBoosterUI;
		powerUpUI.GetComponent<PanelBuyBoosters>().ShowBuyBoosterUI(true);
		StartCoroutine("CloseInventory");
	}

	System.Collections.IEnumerator CloseInventory()
	{
		// Waits one frame, so OnClose reaches the inventory after the booster panel has been
		// shown.
		yield return 0;
		var player = GameObject.Find("Player").GetComponent<UIPanelReferences>();
		player.PanelCardInventoryUI.SendMessage("OnClose");
	}
}
