/*
 * An aura that, every ModPulseRate seconds, gives each attacking unit in its detection range the
 * temp mod for the current level plus every always-add mod. BaseDetection reports arrivals and
 * departures through TryAddTarget and TryRemoveTarget. Every PulsesPerAnim pulses it sets the
 * Animator's "Buffing" bool and plays the cue and particles. The next physics step without a pulse
 * clears it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitModAura : BaseDetection 
{
	public TempModSpec[] ModLevels;
    public TempModSpec[] AlwaysAddMods;

	public float ModPulseRate;
	protected float LastModTime;
	
	protected int CurrentLevel;

    private int AnimPulseCount = 0;
    public int PulsesPerAnim;
    public Animator animator;

    public GameObject EffectPrefab = null;
    public GameObject EffectBone = null;
    private GameObject EffectObj = null;
    private ParticleSystem[] ParticleSystems = null;

	public AudioCue AuraCue = null;

    /// <summary>
    /// true means in range. Leaving only flips the value to false and keeps the key, so entries
    /// stay until OnDisable clears the dictionary.
    /// </summary>
    public Dictionary<GameObject, bool> currentTargets = new Dictionary<GameObject, bool>();

	private void Awake()
	{
		Init();
		
		if( AuraCue == null )
		{
			AuraCue = gameObject.GetComponent<AudioCue>( );
		}
	}

    private void Start()
    {
        if( EffectPrefab != null && EffectBone != null )
        {
            EffectObj = NGUITools.AddChild( EffectBone, EffectPrefab, false );
            ParticleSystems = EffectObj.GetComponentsInChildren<ParticleSystem>();
        }
        else
        {
            ParticleSystems = null;
        }
    }

	protected override void TryRemoveTarget( GameObject go )
	{
		currentTargets[ go ] = false;
	}
	
	protected override bool TryAddTarget( Collider other )
	{
		GameObject go = other.gameObject;
		
		// Only objects tagged "AttackingUnit" become targets.
		if( other.gameObject.tag != "AttackingUnit" )
        {
            return false;
        }
		
		currentTargets[ go ] = true;
		
		return true;
	}
	
	private void FixedUpdate ()
	{
		// LastModTime starts at 0, so the first pulse happens once ModPulseRate seconds have
		// passed since the level loaded.
		if( Time.timeSinceLevelLoad - LastModTime > ModPulseRate )
		{ 
			LastModTime = Time.timeSinceLevelLoad;

            foreach( GameObject go in currentTargets.Keys )
            {
                if( go != null && currentTargets[ go ] )
                {
					// Levels beyond ModLevels get no level mod, but the always-add mods still
					// apply.
					if( CurrentLevel < ModLevels.Length )
					{
                    	go.BroadcastMessage("AddOtherMod", new TempModParam( ModLevels[ CurrentLevel ], name ),  SendMessageOptions.DontRequireReceiver ); 
					}
					
					foreach( TempModSpec spec in AlwaysAddMods )
					{
						go.BroadcastMessage( "AddOtherMod", new TempModParam( spec, name ), SendMessageOptions.DontRequireReceiver ); 
					}
                }  
            }

            if( animator != null )
            {
                if( ++AnimPulseCount >= PulsesPerAnim )
                {
                    animator.SetBool( "Buffing", true );

                    if( AuraCue != null )
                    {
                        AuraCue.Play( );
                    }

                    if( ParticleSystems != null )
                    {
                        foreach( ParticleSystem ps in ParticleSystems )
                        {
                            ps.Play( );
                        }
                    }
                }
            }
		}
        else
        {
            // Example with PulsesPerAnim 3: pulses 1 and 2 only count up, pulse 3 sets "Buffing",
            // and the next non-pulse step resets the count to 0 and clears the bool.
            if( animator != null && AnimPulseCount >= PulsesPerAnim )
            {
                AnimPulseCount = 0;
                animator.SetBool( "Buffing", false );
            }
        }
	}
	
	public override void SetUnitLevel( int newLevel )
	{
		// The level is stored before the base class handles the change.
		CurrentLevel = newLevel;
		
		base.SetUnitLevel( newLevel );
	}

    private void OnDisable( )
    {
        currentTargets.Clear( );
    }
}
