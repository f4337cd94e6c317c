/*
 * Card that spawns a unit by handing itself to an AttackerSpawnPoint. CanUseOn accepts a spawner
 * that supports SpawnPrefab and records it as the attacking army's SelectedSpawner. UseCard,
 * GetValidPlacementLoc and the null-target case all rely on that SelectedSpawner. UseCard consumes
 * the card through CardInventory, then either finishes at once or, when TransitionTime is
 * positive, lets Update slide the placement UI toward the spawner before FinishUseCard sends
 * UseCardOn and records a replay event. ReplayUse rebuilds the effect from a recorded position
 * using a temporary copy of this card.
 */
using UnityEngine;

/// <summary>
/// This card spawns the specified type of unit into the tower defense area when played.
/// The unit will spawn out in front of the attacker.
/// </summary>
public class CardSpawnUnit : CardBaseUsage
{
	public GameObject SpawnPrefab;
	public GameObject SpawnEffectPrefab;
	public int UnitLevel = 0;
	
	public float TransitionTime;
	private bool bTransitioning;
	private float fTransitionStart;
	private Vector3 vStartLoc;
	private Vector3 vMoveDir;
	private GameObject goTargetObj;
	
	protected override bool bCanClickToUse{ get{ return true;}}

	public override bool CanUseOn( GameObject obj, RaycastHit hit )
	{
		AttackerSpawnPoint spawner = obj.GetComponent<AttackerSpawnPoint>();
		
		// Selecting the spawner is a side effect of this check, so a replay probe also changes
		// SelectedSpawner.
		if( spawner != null && spawner.SupportsUnitType( SpawnPrefab ))
		{
			// add the selected spawner to the attacker player
			GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().SelectedSpawner = spawner.gameObject;
			return true;
		}
		return false;
	}
	
	protected override void Update()
	{
		base.Update();
		
		if( bTransitioning )
		{
			TransitionCardIntoPostition();
		}
	}
	
	protected override void UseCard( GameObject obj )
	{
		// If the inventory refuses the play, the card goes back to the hand and nothing else
		// happens.
		if( CardInventory.instance.TryPlayCard() == false )
		{			
			ReturnCardToHand();
			return;
		}
		
		bAutoAddUsedCards = false;
		
		vStartLoc = Info.PlacementUIObj.transform.position;
		goTargetObj = obj;
		
		if( obj == null )
		{
			goTargetObj = GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().SelectedSpawner;
		}
		
		goTargetObj.BroadcastMessage( "PlayCardSound" );
		
		// calc the move dir
		vMoveDir = Vector3.Normalize( goTargetObj.transform.position - vStartLoc );
		// check for a transition time
		if( TransitionTime > 0 )
		{
			bTransitioning = true;
			fTransitionStart = Time.timeSinceLevelLoad;
		}
		else
		{
			FinishUseCard();
		}
	}
	
	private void TransitionCardIntoPostition()
	{
		// Fraction of the transition elapsed: with TransitionTime 0.5 and a start 0.25 seconds
		// ago, fTime is 0.5. The UI then sits halfway along the fixed start direction, measured by
		// the target's current distance.
		float fTime = ( Time.timeSinceLevelLoad - fTransitionStart ) / TransitionTime;
		
		if( fTime < 1.0f )
		{
			float fDist = Vector3.Distance( vStartLoc, goTargetObj.transform.position );
			SetPlacementUIPosition( vStartLoc + vMoveDir * fDist * fTime );
		}
		else
		{
			FinishUseCard();
		}
	}
	
	public override Vector3 GetValidPlacementLoc( bool bValid )
	{
		return GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().SelectedSpawner.transform.position;
	}
	
	void FinishUseCard()
	{
		bTransitioning = false;
		CardInUse = true;
		// DontRequireReceiver keeps a target with no UseCardOn handler from raising an error.
		goTargetObj.SendMessage( "UseCardOn", this, SendMessageOptions.DontRequireReceiver );
		
		if (PrefabInfo != null)
		{
			new ReplayEventCards(PrefabInfo.name, goTargetObj.transform.position);
		}
	}
	
	public override void ReplayUse(Vector3 position)
	{
		// find the target object
		Collider[] colliders = Physics.OverlapSphere(position, 4.0f);
		// Takes the first collider within 4 units of the recorded position that CanUseOn accepts;
		// CanUseOn ignores the default RaycastHit.
		foreach (var collider in colliders)
		{
			if (CanUseOn(collider.gameObject, new RaycastHit()))
			{
				CreateAndUseReplayCard(collider.gameObject);
				break;
			}
		}
	}

	void CreateAndUseReplayCard(GameObject spawner)
	{
		// The clone is parented under ReplayPlayer, given UI objects, marked as a replay card,
		// used on the spawner, then destroyed within this call.
		GameObject obj = GameObject.Instantiate(this.gameObject) as GameObject;
		obj.transform.parent = GameObject.Find( "ReplayPlayer" ).transform;
		obj.name = this.name;
		obj.SetActive(true);
		obj.BroadcastMessage("CreateUIObjects");
		obj.SendMessage("SetPrefab", this.gameObject);
		obj.SendMessage("SetReplayCard", true);
		
		CardInfo replayCardInfo = obj.GetComponent<CardInfo>();
		CardInfo realCardInfo = obj.GetComponent<CardBaseUsage>().PrefabInfo;
		
		// Update the hand and placement parts to reflect the card type rather than the
		//   card instance, as we're mostly concerned with the prefab data at this point.
		CardUIPartsReference parts = replayCardInfo.HandUIObj.GetComponent<CardUIPartsReference>();
		if (parts != null) parts.UpdateParts(realCardInfo); else Debug.Log("ERROR: Card: "+obj+" HandUIObject doesn't have CardUIPartsReference Component on it.");
		parts = replayCardInfo.PlacementUIObj.GetComponent<CardUIPartsReference>();
		if (parts != null) parts.UpdateParts(realCardInfo); else Debug.Log("ERROR: Card: "+obj+" PlacementUIObj doesn't have CardUIPartsReference Component on it.");
		
		spawner.SendMessage("UseCardOn", obj.GetComponent<CardBaseUsage>(), SendMessageOptions.DontRequireReceiver);


		NGUITools.Destroy(obj);
	}
}
