/*
 * In attacking mode after load, fills an empty loot list from a booster pack, but only when the
 * pack returns exactly three cards; otherwise it logs a warning and leaves the list empty.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BuildingLoot))]
public class BuildingLootMP : MonoBehaviour 
{
	public CardPackInfo CardPackInfoComp;
	public BuildingLoot LootInfoComp;
	
	void PostLoadBuilding()
	{
		//request loot generation!!!
		if ( LootInfoComp.SpecificCards.Count == 0 && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING )
		{
			List<CardInfo> cards = CardPackInfoComp.OpenBoosterPack();
			if (cards.Count == 3)
			{
				LootInfoComp.SpecificCards = cards;
			}else{
				Debug.LogWarning("BuildingLootMP: CardPack doesn't return exactly 3 cards");
			}
		}
	}
}
