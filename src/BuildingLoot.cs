/*
 * Gives an attacking player a building's cards once, when the building is destroyed, and saves
 * those cards along with an index that identifies the building. The index is assigned when the
 * building is first saved, from a static counter. ResetForLoad zeroes the counter before loading,
 * and PostLoadBuilding raises it above every loaded index so that new buildings do not reuse one.
 * SetLootedCards turns looting off for buildings whose index is already in the looted list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildingLoot : MonoBehaviour, ISerializable
{
	/// <summary>
	/// -1 means no index has been assigned yet; Serialize assigns one the first time it writes.
	/// </summary>
	private int buildingIndex = -1;
	private static int buildingIndexCounter = 0;
	
	public List<CardInfo> SpecificCards;
	
	private List<GameObject> LootedCardDisplayObjects;
	private readonly bool AllowDisplayOfLootedCards;
	
	bool bCanLoot = true;
	
	private void HealthDepleted()
	{
		// Looting happens at most once, only in attacking mode, and not while the task manager is
		// in the past.
		if ( bCanLoot && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING && !Task.taskMan.IsInThePast )
		{
			// Sends the building index with its card list as one KeyValuePair.
			GameObject.Find("AttackingPlayer").SendMessage("AddLootedCard", new KeyValuePair<int,List<CardInfo>>(buildingIndex,SpecificCards));
			bCanLoot = false;
			StartCoroutine( DisplayLootedCards(SpecificCards) );
		}
	}

	void PostLoadBuilding()
	{
		// The counter only ever rises, so the load order does not matter, e.g. loaded indices 0
		// and 4 leave the counter at 5 and the next new building gets 5.
		if (buildingIndex >= buildingIndexCounter)
			buildingIndexCounter = buildingIndex + 1;
	}

	public static void ResetForLoad()
	{
		buildingIndexCounter = 0;
	}

	void SetLootedCards(IList<int> buildings)
	{
		if (buildings.Contains(buildingIndex)) bCanLoot = false;
	}

	void OnDestroy()
	{
		if ( LootedCardDisplayObjects != null )
		{
			foreach( GameObject card in LootedCardDisplayObjects )
			{
				card.SetActive(false);
				NGUITools.Destroy(card);
			}
		}
	}
	
	IEnumerator DisplayLootedCards( List<CardInfo> cards )
	{
		// Waits one frame before spawning anything.
		yield return 0;
		
		if ( AllowDisplayOfLootedCards )
		{
			if ( LootedCardDisplayObjects == null )
				LootedCardDisplayObjects = new List<GameObject>();
			
			UIPanelReferences refs = GameObject.Find("Player").GetComponent<UIPanelReferences>();
			GameObject lootPrefab = refs.CardLootDisplayPrefab;
			GameObject mainCamera = Camera.main.gameObject;
			
			foreach( CardInfo info in cards )
			{
				// Each card display is a child of the building's parent, placed at the building
				// and turned to match the camera, with 0.3 seconds between cards.
				GameObject newObj = NGUITools.AddChild( transform.parent.gameObject, lootPrefab, false);
				newObj.transform.position = transform.position;
				newObj.transform.rotation = mainCamera.transform.rotation;
				
				newObj.BroadcastMessage("UpdateParts", info);
				
				LootedCardDisplayObjects.Add( newObj );
				
				yield return new WaitForSeconds(0.3f);
			}
		}
	}

	public bool Serialize( ISerializeContext ctx )
	{
		bool ok = true;
		IList<string> cardStrings = new List<string>();
		// On load the list is rebuilt from card names; an unknown name is logged and skipped and
		// makes the result false, while valid cards are kept. A missing "Cards" entry returns
		// false before the index is read.
		if ( ctx.SerializeMode == ESerializeMode.IN )
		{
			SpecificCards.Clear();
			if ( !ctx.SerializeList( "Cards", ref cardStrings, false ) ) return false;
			foreach( string cardString in cardStrings )
			{
				CardInfo card = CardLibrary.StringToCardChecked( cardString );
				if ( card == null ) 
				{
					ok = false;
					print( "Invalid card loaded in BuildingLoot.Serialize " + cardString );
				}
				else
				{
					SpecificCards.Add( card );
				}
			}
		}
		else
		{
			// An empty list writes no "Cards" entry; CanSerializeOut is also false in that case.
			if ( SpecificCards.Count > 0 )
			{
				foreach( CardInfo card in SpecificCards )
					cardStrings.Add( card.name );
				ok = ctx.SerializeList( "Cards", ref cardStrings, true );
			}
			if ( buildingIndex < 0 )
			{
				// Assigned once and kept, so later saves reuse the same index.
				buildingIndex = buildingIndexCounter++;
			}
		}
		// The index is read or written in both modes.
		ok &= ctx.SerializeValue( "I", ref buildingIndex, true );
		return ok;
	}

	public string SerializedName { get { return "BuildingLoot"; } }
	public bool SerializedDataMissingIsError { get { return false; } }
	public bool CanSerializeOut { get { return SpecificCards.Count > 0; } }
}
