/*
 * Disables path-hazard buildings, meaning those with a BuildingPathDefense. In normal play,
 * UseCard spends the card and CompleteCardUsage shows the effect, records a replay event and
 * disables the target. ReplayUse instead finds the first usable hazard within one unit of a
 * position. DefenseUse supplies that position from a randomly chosen hazard of the requested kind.
 */
using UnityEngine;

public class CardDisablePath : CardBaseUsage
{
	public enum PreferredTargetType
	{
		PATHHAZARD_ANY						= 0,
		/// <summary>
		/// WEAPON_DEBUFF matches only hazards whose object name contains "DmgDebuff";
		/// PATHHAZARD_ANY matches every hazard.
		/// </summary>
		PATHHAZARD_WEAPON_DEBUFF			= 1,
	}

    public AudioCue PlayCue = null;
    public GameObject PlayEffectPrefab;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        // Usable only on an active object with BuildingPathDefense, and only while no card
        // inhibitor covers the placement marker's valid-placement point.
        bool bInhibited = CheckForCardInhibitor( Info.PlacementUIObj.GetComponent<CardUIPartsReference>().CardValidPlacement.transform.position );
        BuildingPathDefense BPD = obj.GetComponent<BuildingPathDefense>();
        return (BPD != null && obj.activeSelf && bInhibited == false);
    }

    protected override void UseCard( GameObject obj )
    {
        if(CardInventory.instance.TryPlayCard() == false)
        {
            ReturnCardToHand();
            return;
        }

        if( CheckForCardInhibitor( Info.PlacementUIObj.GetComponent<CardUIPartsReference>().CardValidPlacement.transform.position ) == true )
        {
            ReturnCardToHand();
            return;
        }

        CardInUse = true;

        // If the target became inactive in the meantime, the usage fails instead of completing.
        if( obj.activeSelf == true )
        {
            CompleteCardUsage( obj );
        }
        else
        {
            FailCardUsage( obj );
        }

        PlayGenericUsageSound();
    }

    public override void CompleteCardUsage(GameObject obj)
    {
        if( PlayCue != null )
        {
            PlayCue.SetSource( AudioManager.CreateProxy( obj.transform.position ).audio );
            PlayCue.Play();
        }

        if(PlayEffectPrefab)
        {
            // Places the effect at the target's x and z at a fixed height of 0.05, and parents it
            // to FXContainer when that exists.
            GameObject EffectClone = (GameObject)Instantiate(PlayEffectPrefab, new Vector3(obj.transform.position.x,0.05f,obj.transform.position.z), Quaternion.Euler(0,0,0));
            GameObject FXContainer = GameObject.Find("FXContainer");
            if( FXContainer != null )
            {
                EffectClone.transform.parent = FXContainer.transform;
            }
        }
        
        // Recording the event, disabling the path and starting the attack all happen before the
        // base completion runs.
        new ReplayEventCards( this.PrefabInfo.name, obj.transform.position );
        obj.GetComponent<BuildingPathDefense>().DisablePath();
        GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().CardStartAttack();

        base.CompleteCardUsage( obj );
    }

    public override void ReplayUse( Vector3 position )
    {
        // Tests colliders within radius 1 in order and disables only the first usable one; no
        // replay event is recorded here.
        Collider[] cols = Physics.OverlapSphere( position, 1.0f );
        foreach( Collider col in cols )
        {
            if( CanUseOn( col.gameObject, new RaycastHit() ) == true )
            {
                GameObject tower = col.gameObject;
                if(PlayEffectPrefab)
                {
                    GameObject EffectClone = (GameObject)Instantiate(PlayEffectPrefab, new Vector3(tower.transform.position.x,0.05f,tower.transform.position.z), Quaternion.Euler(0,0,0));
                    GameObject FXContainer = GameObject.Find("FXContainer");
                    if( FXContainer != null )
                    {
                        EffectClone.transform.parent = FXContainer.transform;
                    }
                }
                if( PlayCue != null )
                {
                    PlayCue.SetSource( AudioManager.CreateProxy( tower.transform.position ).audio );
                    PlayCue.Play();
                }

                tower.GetComponent<BuildingPathDefense>().DisablePath();
                break;
            }
        }
    }

	public void DefenseUse( PreferredTargetType overrideType = PreferredTargetType.PATHHAZARD_ANY )
	{
		PlayerManager Player = GameObject.Find( "Player" ).GetComponent<PlayerManager>();
		
		// First go through our preferred targets.
		var preferred = Player.Buildings.FindAll( ( GameObject b ) =>
		{ return ( b.GetComponent<BuildingPathDefense>() != null &&
                   !b.GetComponent<BuildingPathDefense>().IsBeingDisabled &&
                   HazardMatches( b, overrideType ) ); } );

        // If the requested kind finds nothing, the search repeats with PATHHAZARD_ANY; both passes
        // skip hazards that are already being disabled.
        if (preferred.Count == 0 && overrideType != PreferredTargetType.PATHHAZARD_ANY)
        {
            preferred = Player.Buildings.FindAll((GameObject b) =>
            { return (b.GetComponent<BuildingPathDefense>() != null &&
                  !b.GetComponent<BuildingPathDefense>().IsBeingDisabled &&
                  HazardMatches(b, PreferredTargetType.PATHHAZARD_ANY)); });
        }

        if( preferred.Count > 0 )
        {
            // Example: three eligible hazards give a random index from 0 to 2. ReplayUse then
            // disables the first usable collider within one unit of the chosen hazard's position.
            GameObject selectedHazard = preferred[ Random.Range( 0, preferred.Count ) ];
            ReplayUse( selectedHazard.transform.position );
        }
	}

    private bool HazardMatches(GameObject hazard, PreferredTargetType targetType)
    {
        if (targetType == PreferredTargetType.PATHHAZARD_WEAPON_DEBUFF)
        {
            // The kind is judged only by the object's name.
            var name = hazard.name;
            return name.Contains("DmgDebuff");
        }
        return true;
    }
}
