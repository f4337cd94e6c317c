/*
 * Offers a card-inventory pie-menu button through CallForButtons, only outside placement mode and
 * in NORMAL game mode. DisplayCardInventoryUI opens the Player's panel on the "Building"
 * inventory. IsBeingWorkedOn reports construction or an active upgrade task.
 */
using UnityEngine;

public class BuildingCardInventory : MonoBehaviour
{

	public GameObject ButtonPrefab;

	bool bPlaceMode;
	
	public bool IsBeingWorkedOn()
	{
		Construction cons = GetComponent<Construction>();
		if (cons != null && cons.IsConstructing())
		{
			return true;
		}
		
		BuildingUpgrade upg = GetComponent<BuildingUpgrade>();
		if (upg != null && upg.GetTask() != null)
		{
			return true;
		}
		return false;
	}

	void CallForButtons(BuildingPieMenu bpm)
	{
		if (bPlaceMode || PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
		{
			// bail
			return;
		}
		bpm.RecievePieMenuButtons(ButtonPrefab);
	}
	
	void DisplayCardInventoryUI()
	{
		GameObject g = GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelCardInventoryUI;
		g.SetActive(true);
		g.SendMessage("ShowInventory", "Building");
	}
	
	void SetPlacementMode(bool bPlacementMode)
	{
		bPlaceMode = bPlacementMode;
	}

}
