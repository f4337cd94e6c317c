/*
 * Queues spawn-unit cards played onto this spawner as a stacked deck of UI cards, moves the front
 * card into the spawner and spawns its unit there. UseCardOn feeds AddToDeck, which builds a deck
 * card carrying a PreSpawnUnitInfo, and Update then advances each card's transition every frame.
 * When the front card arrives, DoSpawnUnit asks the attacking army manager for the unit, waits the
 * unit's spawn time, drops the card and promotes the next through StartSpawningNextCard.
 * UnitsToSpawn is the shared queue: index 0 is the card being spawned, and its count sets deck
 * heights, widget depths and the shield scale.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AttackerSpawnPoint : MonoBehaviour, ICardTarget 
{
	public GameObject[] ThingsToSpawn;
	public List<GameObject> PathNodes;
	
	private BuildGridPath PathGrid;

	AttackingArmyManager attackingArmyManager;
	
	public AttackerSpawnPoint LinkedSpawnPoint;
	public bool bIsSecondarySpawn = false;
	
	/// <summary>
	/// Static, so every instance's Awake rewrites them; AttackMode puts a primary spawner on the
	/// normal layer only while attacking.
	/// </summary>
	private static int ignoreRaycastLayer = 0;
	private static int normalLayer = 0;

	/// <summary>
	/// Experience for a normal unit, indexed by card rarity; a rarity past the array's end awards
	/// nothing.
	/// </summary>
	private int[] unitExp = new int[] { 5, 10, 20, 40, 70 };

	/// <summary>
	/// Shared by all spawners, so each ShowPathNode run takes the next of five colours, wrapping
	/// through the modulo.
	/// </summary>
	private static int CurrentNodeColorIndex = 0;
	private bool bShowingPath = false;
	
	/// <summary>
	/// Set through SetLocked; while true, AttackMode keeps the spawner disabled.
	/// </summary>
	public bool bIsLocked { get; private set; }

	[HideInInspector]
	public GameObject OwningTile;
	
	void Awake()
	{
		ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
		normalLayer =  LayerMask.NameToLayer("Spawner");
		
		// AttackMode never changes a secondary spawner's layer, so it stays out of raycasts.
		if(bIsSecondarySpawn)
			gameObject.layer = ignoreRaycastLayer;

		// If we have a UIDragCamera plugin use the main camera in the scene
		if ( GetComponent<UIDragCamera>() != null && Camera.main != null )
			GetComponent<UIDragCamera>().draggableCamera = Camera.main.GetComponent<UIDraggableCamera>();
	}
	
	public void UseCardOn(CardBaseUsage inCard)
	{
		CardSpawnUnit card;
		card = inCard as CardSpawnUnit;
		// Other card kinds are ignored and are not used up.
		if ( null != card )
		{
			AddToDeck( card );

			// Call CompleteCardUsage to do the exact minimum required to use the card up.
			inCard.CompleteCardUsage( gameObject );
		}
	}
	
	void AddToDeck(CardSpawnUnit card)
	{
		card.SetPlacementUI( false );
		
		// instantiate sprites for the deck
		GameObject deckObj = Instantiate( card.Info.SpawnDeckUIPrefab ) as GameObject;
		
		deckObj.transform.position = card.Info.PlacementUIObj.transform.position;
		
		// Deck visuals come from the card's prefab info, falling back to the CardInfo on the card
		// itself.
		CardInfo refInfo = card.gameObject.GetComponent<CardBaseUsage>().PrefabInfo;
		if ( null == refInfo )
		{
			refInfo = card.GetComponent<CardInfo>();
		}

		CardUIPartsReference cuiPartRef = deckObj.GetComponent<CardUIPartsReference>();

		cuiPartRef.UpdateParts(refInfo);

		if (!deckObj.activeSelf) deckObj.SetActive(true);

		PreSpawnUnitInfo psui = deckObj.AddComponent<PreSpawnUnitInfo>();
		psui.PrefabUnit = card.SpawnPrefab;
		// With an empty queue the new card becomes the front card and heads straight for the
		// spawner; otherwise it slides into the deck and waits.
		if (UnitsToSpawn.Count == 0)
		{
			psui.TransToSpawn = true;
			SpawnTarget.SetActive(true);
		}
		else
		{
			psui.TransToDeck = true;
		}
		// Start time and position anchor the time-based moves in both transition methods.
		psui.TransStartTime = Time.timeSinceLevelLoad;
		psui.TransStartPos = deckObj.transform.position;
		psui.SpawnEffectPrefab = card.SpawnEffectPrefab;
		psui.UsagePrefab = card.PrefabInfo.GetComponent<CardBaseUsage>();
		psui.Rarity = card.Info.CardRarity;
		psui.TotalSpawnTime = card.SpawnPrefab.GetComponent<UnitInfo>().SpawnTime;
		psui.UnitLevel = card.UnitLevel;
		psui.SpawnCardDestroyTime = card.DestroyTime;
		
		// make sure the layer is the same so the prefab is drawn in the correct camera
		NGUITools.SetLayer(deckObj, SpawnDeck.layer);
		
		// set it to the draw parent
		deckObj.transform.parent = psui.TransToSpawn ? SpawnTarget.transform : SpawnDeck.transform;
		
		// remove the panel if one exists
		UIPanel panel = deckObj.GetComponent<UIPanel>();
		// Without its own panel the card's widgets are drawn by a panel above it in the hierarchy.
		if(panel != null)
			Destroy(panel);
		
		if ( card is CardSpawnSuperUnit )
		{
			psui.SuperUnitRef = card.GetSuperUnitRef();
		}
		
		// Added after the check above, so a count of 0 there meant this card is the front card.
		UnitsToSpawn.Add(deckObj);


		if (!SpawnDeck.activeSelf)
		{
			SpawnDeck.SetActive(true);
			cardShield.SetActive(true);
		}

		UpdateCardShield();
	}

	void Update()
	{
		UpdateCardPositions();
	}

	void UpdateCardPositions()
	{
		// Marks that no base depth is captured yet; reset per card so each card is rebased on its
		// own first widget.
		int iLastObjDepth = -1000;

		int iNumCards = UnitsToSpawn.Count;

		if (iNumCards == 0) return;

		for (int i = 0; i < iNumCards; ++i)
		{
			iLastObjDepth = -1000;

			GameObject objCard = UnitsToSpawn[i];
			if (null == objCard) continue;

			PreSpawnUnitInfo info = objCard.GetComponent<PreSpawnUnitInfo>();

			if (info.TransToSpawn)
			{
				TransitionCardToSpawn(objCard, info);
			}
			else if (info.TransToDeck)
			{
				TransitionCardToDeck(objCard, info, i);
			}

			// reset the depths when we add or remove a card
			if (iLastCardCount != iNumCards)
			{
				// Only runs on frames where the queue size changed. Index 0 keeps the position its
				// spawn tween gives it. With three cards the depth bases are 30, 20 and 10, so
				// cards nearer the front draw on top.
				if (i > 0) AdjustDeckPosition(objCard, i);
				// setup the depths to match their place in the stack
				int curCardCount = iNumCards - i;
				UIWidget[] widgets = objCard.GetComponentsInChildren<UIWidget>();
				foreach (UIWidget widget in widgets)
				{
					if (iLastObjDepth == -1000)
					{
						iLastObjDepth = widget.depth;
					}

					// Keeps each widget's offset from the card's first widget; depths 5 and 7 with
					// curCardCount 2 become 20 and 22.
					widget.depth = (widget.depth - iLastObjDepth) + (curCardCount * 10);
				}
			}
		}

		iLastCardCount = iNumCards;
	}
	
	void TransitionCardToDeck(GameObject go, PreSpawnUnitInfo psui, int curPos)
	{
		// Progress runs from 0 to 1 over TransToDeckTime; 0.1 s into a 0.25 s move gives 0.4,
		// putting the card 40% of the way to its slot.
		float tweenTime = (Time.timeSinceLevelLoad - psui.TransStartTime) / TransToDeckTime;
		if (tweenTime < 1)
		{
			// The slot is recomputed every frame because it depends on the current queue count.
			Vector3 endPos = GetDeckPos(curPos);
			Vector3 pos = psui.TransStartPos;
			
			float dist = Vector3.Distance(psui.TransStartPos, endPos);
			Vector3 dir = Vector3.Normalize(endPos - pos);
			
			pos = pos + dir * dist * tweenTime;
			if (pos.y < 1)
				pos.y = 1;
			go.transform.position = pos;
		}
		else
		{
			// Snaps to the exact slot once time runs out, so the card is not left short of it.
			psui.TransToDeck = false;
			go.transform.position = GetDeckPos(curPos);
		}
	}

	void TransitionCardToSpawn(GameObject go, PreSpawnUnitInfo psui)
	{
		float tweenTime = (Time.timeSinceLevelLoad - psui.TransStartTime) / TransToSpawnTime;
		
		if (tweenTime < 1)
		{
			// The two-stage tween is started once; the existing TweenPosition shows it is under
			// way, and onFinishTweenAboveSpawn drives the second stage.
			if(psui.GetComponent<TweenPosition>() == null)
			{
				if (PositionCardForSpawningCue != null)
					PositionCardForSpawningCue.Play();

				// since we're using a transform for the card update (since that's all we've got in NGUI)
				// we need to do it in 2 stages, tween up about the spawner 
				// and  then fall into the spawner
				Vector3 pos =  psui.TransStartPos;
				Vector3 targetPos = transform.position;
				targetPos.y = pos.y;
				
				// The first stage takes what remains of the first 30% of TransToSpawnTime, at
				// least 0.01 s; with 0.25 s and progress 0.1 it lasts 0.25 × 0.2 = 0.05 s.
				float time = TransToSpawnTime * (0.3f - tweenTime);
				if (time < 0.01f)
					time = 0.01f;
				// tween up to the spawn position
				
				targetPos = SpawnDeck.transform.InverseTransformPoint(targetPos);
				TweenPosition tp = TweenPosition.Begin(psui.gameObject, time, targetPos);
				tp.onFinished = onFinishTweenAboveSpawn;
				tp.ignoreTimeScale = false;
			}
		}
		else
		{
			// Clearing the flag first stops Update from starting DoSpawnUnit again next frame.
			psui.TransToSpawn = false;
			go.transform.position = transform.position;
			StartCoroutine(DoSpawnUnit(go, psui));
		}
	}
	
	void onFinishTweenAboveSpawn(UITweener tweener)
	{
		TweenPosition TP = tweener as TweenPosition;
		PreSpawnUnitInfo psui = tweener.GetComponent<PreSpawnUnitInfo>();
		
		// calculate a time considering the last tween
		float tweenTime = (Time.timeSinceLevelLoad - psui.TransStartTime) / TransToSpawnTime;
		// The fall gets whatever is left of TransToSpawnTime, so both stages end close to when
		// TransitionCardToSpawn reaches progress 1.
		float time = TransToSpawnTime * (1 - tweenTime);
		
		// fall into the spawner
		Vector3 targetPos = SpawnDeck.transform.InverseTransformPoint(transform.position);
		TP = TweenPosition.Begin(psui.gameObject, time, targetPos);
		TP.method = UITweener.Method.EaseIn;
		// Cleared so that the fall does not chain into itself.
		TP.onFinished = null;
		TP.ignoreTimeScale = false;
	}

	void DoSpawnEffect(GameObject go, PreSpawnUnitInfo psui)
	{
		if (SpawnCue != null)
			SpawnCue.Play();

		if (psui.SpawnEffectPrefab != null)
		{
			// Placed at the card's x and z just above the ground, with every particle system
			// tinted by the rarity's background colour.
			GameObject effect = (GameObject)Instantiate(psui.SpawnEffectPrefab, new Vector3(go.transform.position.x, .05f, go.transform.position.z),  Quaternion.Euler(-90,0,0));
			ParticleSystem[] pss = effect.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem ps in pss)
			{
				ps.startColor = CardInfo.GetBGColor(psui.Rarity);
			}
		}
	}
	
	IEnumerator DoSpawnUnit(GameObject go, PreSpawnUnitInfo psui)
	{
		DoSpawnEffect(go, psui);

		// Try and spawn the unit
		GameObject unit = attackingArmyManager.TrySpawnUnit(psui.PrefabUnit, this);
		// The card counts as used even if TrySpawnUnit returned null.
		psui.UsagePrefab.AddUsedCard();
		
		// DestroyDeck refunds only cards whose HasSpawned is still false.
		psui.HasSpawned = true;

		if(unit != null)
		{
			// Super units take their level from the reference and give level × 100 experience, so
			// level 3 gives 300.
			if ( psui.SuperUnitRef != null )
			{
				// turn the super unit off of the deck
				psui.SuperUnitRef.OnDeploy(unit);
				unit.SendMessage("SetSuperUnitRef", psui.SuperUnitRef);
				unit.BroadcastMessage("SetUnitLevel", psui.SuperUnitRef.CurrentLevel);

				// give experiance points
				ExperienceManager.ExpEvent(psui.SuperUnitRef.CurrentLevel * 100, transform.position, true, PlayerManager.EGameMode.ATTACKING);
			}
			else
			{
				unit.BroadcastMessage("SetUnitLevel", psui.UnitLevel);
				if (unitExp.Length > (int)psui.Rarity)
					ExperienceManager.ExpEvent(unitExp[(int)psui.Rarity], transform.position, true, PlayerManager.EGameMode.ATTACKING);
			}

			// start the countdown for destroying the prefabs waiting around
			StartCoroutine(PreSpawnCardLifetime(go, psui, unit));
		}
		// The card stays at the head of the queue for the unit's spawn time, even when spawning
		// failed, before the next card is promoted.
		yield return new WaitForSeconds(psui.TotalSpawnTime);
		
		UnitsToSpawn.Remove(go);
		StartSpawningNextCard();
	}
	
	/// <summary>
	/// Runs on its own timer, so either object may be gone by the end, hence the null checks.
	/// </summary>
	IEnumerator PreSpawnCardLifetime(GameObject go, PreSpawnUnitInfo psui, GameObject unit)
	{
		// wait until the card is supposed to be destroyed
		yield return new WaitForSeconds(psui.SpawnCardDestroyTime);
		
		if(go != null)
			go.SendMessage("SpawnComplete");
		if(unit != null)
			unit.BroadcastMessage("SpawnComplete", SendMessageOptions.DontRequireReceiver);
	}
	
	void StartSpawningNextCard()
	{
		// An empty queue hides the deck and the shield.
		if (UnitsToSpawn.Count == 0)
		{
			SpawnDeck.SetActive(false);
			cardShield.SetActive(false);
			return;
		}

		SpawnTarget.SetActive(true);
		// The new front card moves under SpawnTarget and restarts its timing from its current
		// position, so TransitionCardToSpawn begins afresh.
		PreSpawnUnitInfo psui = UnitsToSpawn[0].GetComponent<PreSpawnUnitInfo>();
		psui.TransToSpawn = true;
		psui.TransStartPos = UnitsToSpawn[0].transform.position;
		psui.TransStartTime = Time.timeSinceLevelLoad;
		psui.gameObject.transform.parent = SpawnTarget.transform;
		psui.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);
		UpdateCardShield();
	}
	
	void AdjustDeckPosition(GameObject go, int curPos)
	{
		go.transform.position = GetDeckPos(curPos); 
	}
	
	void UpdateCardShield()
	{
		Vector3 scale = cardShield.transform.localScale;
		// The shield grows 0.5 per queued card, so three cards give a y scale of 1.5.
		scale.y = 0.5f * UnitsToSpawn.Count;
		if (scale.y > 0.0f) cardShield.SetActive(true);
		else cardShield.SetActive(false);
		cardShield.transform.localScale = scale;
	}

	Vector3 GetDeckPos(int curPos)
	{
		Vector3 ret = SpawnDeck.transform.position;
		// Only y changes; cards nearer the front sit higher. With 3 cards and 0.25 spacing, index
		// 1 is at y 0.5 and index 2 at 0.25.
		ret.y = (UnitsToSpawn.Count - curPos) * SingleCardSpace;
		return ret;
	}

	#region cardTarget functions
	public void SetCardTarget(CardBaseUsage usage)
	{
		// The renderer serves as a highlight while a card targets this spawner.
		renderer.enabled = true;
	}
	
	public void ClearCardTarget(CardBaseUsage usage)
	{
		renderer.enabled = false;
	}
	#endregion
	
	// returns the unit that was spawned
	public GameObject SpawnUnit(GameObject obj)
	{
		// See if this spawner supports this kind of unit
		if(Array.Exists(ThingsToSpawn, o => o == obj))
		{
			// Spawn this unit
			GameObject unit = (GameObject)Instantiate(obj, transform.position, transform.rotation);

			// Path nodes and grid are sent before StartAttack, so the unit has both when it
			// starts.
			unit.BroadcastMessage("SetPathSpawn", PathNodes);

			// give the unit the grid data
			unit.BroadcastMessage("SetPathGrid", PathGrid);
			
			// start 'em off
			unit.BroadcastMessage("StartAttack", null, SendMessageOptions.DontRequireReceiver);
			
			return unit;
		}
		else
		{
			// if this spawner is an alternate spawn site, forward to the primary
			return LinkedSpawnPoint.SpawnUnit(obj);
		}
	}

	void OnDrawGizmos()
	{
		foreach ( GameObject obj in  PathNodes )
			Gizmos.DrawIcon( obj.transform.position, "compass" );
	}
	
	void AttackMode(bool bAttacking)
	{
		// A locked spawner stays disabled, which also stops Update and freezes the card
		// transitions.
		bAttacking = bAttacking && !bIsLocked;
		enabled = bAttacking;
		
		if(!bIsSecondarySpawn)
		{
			// The renderer is hidden in both modes; only the collider and layer follow the attack
			// state.
			renderer.enabled = false;
			collider.enabled = bAttacking;
			
			gameObject.layer = bAttacking ? normalLayer : ignoreRaycastLayer;
		}

		// Looked up on the first AttackMode call; DoSpawnUnit depends on that call having
		// happened.
		if(attackingArmyManager == null)
			attackingArmyManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
	}
	
	void EndAttack()
	{
		// Stops pending spawns and promotions before the deck they work on is destroyed.
		StopAllCoroutines();
		DestroyDeck();
	}
	
	void DestroyDeck()
	{
		CardInventory playerInven = GameObject.Find("Player").GetComponent<CardInventory>();
		foreach(GameObject unit in UnitsToSpawn)
		{
			if(unit == null)
				continue;
			PreSpawnUnitInfo info = unit.GetComponent<PreSpawnUnitInfo>();
			// Cards still waiting are returned to the player's inventory, one each.
			if(!info.HasSpawned)
			{
				// Give back the card
				playerInven.GiveCard(info.UsagePrefab.Info, 1);
			}
			NGUITools.Destroy(unit);
		}
		UnitsToSpawn.Clear();
	}
	
	void SetLocked(bool bLock)
	{
		bIsLocked = bLock;
	}
	
	void SetPathGrid(BuildGridPath path)
	{
		PathGrid = path;
	}
	
	public bool SupportsUnitType(GameObject obj)
	{
		// Checks this spawner and then one linked spawner, the first step of SpawnUnit's
		// forwarding.
		return Array.Exists(ThingsToSpawn, o => o == obj) 
				|| (LinkedSpawnPoint != null && Array.Exists(LinkedSpawnPoint.ThingsToSpawn, o => o == obj));
	}
	
	void StartShowPathNode()
	{
		// The flag blocks overlapping displays until the four-second display ends.
		if ( !bShowingPath )
		{
			bShowingPath = true;
			LineRenderer lr = GetComponent<LineRenderer>();
			if(lr == null)
				return;
			StartCoroutine( ShowLinePath( lr ) );
		}
	}

	IEnumerator ShowLinePath(LineRenderer lr)
	{
		// Waits one frame, then draws a line from the spawner through each path node in order.
		yield return 0;

		 lr.SetVertexCount( PathNodes.Count + 1 );
		 lr.SetPosition( 0, transform.position );

		for ( int i = 0; i < PathNodes.Count; ++i )
		 lr.SetPosition( i + 1, PathNodes[ i ].transform.position );

		 lr.enabled = true;

		yield return new WaitForSeconds( 4 );
		
		lr.enabled = false;

		bShowingPath = false;
	}
	
	IEnumerator ShowPathNode()
	{
		yield return 0;
		
		// Each run takes the next colour; the sixth call gets index 5 % 5 = 0.
		int myColorIndex = CurrentNodeColorIndex++;
		myColorIndex %= 5;
		
		Color[] colors = {
			new Color( 1, 0, 0, 1 ),
			new Color( 0, 1, 0, 1 ),
			new Color( 0, 0, 1, 1 ),
			new Color( 1, 1, 0, 1 ),
			new Color( 1, 0, 1, 1 )
		};

		 if ( PathNodes.Count > 0 )
		 {
			 int i = 0;
			 // Lights one node at a time, moving on every 0.2 s, and keeps going only while this
			 // component is disabled.
			 while ( enabled == false )
			 {
				PathNodes[ i % PathNodes.Count ].renderer.enabled = false;
				i++;
				PathNodes[ i % PathNodes.Count ].renderer.enabled = true;
				PathNodes[ i % PathNodes.Count ].renderer.material.SetColor( "_Color", colors[ myColorIndex] );
				yield return new WaitForSeconds( 0.2f );
			}
		 }
		
	}

	void  PlayCardSound()
	{
		if (InitialPlayCardCue != null)
			InitialPlayCardCue.Play();
	}
	
	/// <summary>
	/// Spawn queue in deck order; index 0 is the card moving into or waiting at the spawner.
	/// </summary>
	public List<GameObject> UnitsToSpawn;
	public GameObject SpawnDeck;
	public GameObject SpawnTarget;
	
	/// <summary>
	/// Queue size seen on the previous UpdateCardPositions pass, used to find frames where cards
	/// were added or removed.
	/// </summary>
	int iLastCardCount = 0;

	public GameObject cardShield;
	public float SingleCardSpace = 0.25f;
	public float TransToDeckTime = 0.25f;
	public float TransToSpawnTime = 0.25f;

	[AudioCueRefAttr]
	public AudioCue SpawnCue = null;
	[AudioCueRefAttr]
	public AudioCue PositionCardForSpawningCue = null;
	[AudioCueRefAttr]
	public AudioCue InitialPlayCardCue = null;

	void SetOwningTile(GameObject obj)
	{
		OwningTile = obj;
	}
}
