/*
 * A super-unit ability that pauses the unit's movement, applies each of its temporary mods to
 * every deployed attacking unit after AnimationLeadTime, and resumes movement after
 * AnimationFinishTime. Its visual effect is created once and afterwards moved and replayed.
 * GetStatDisplayValue turns the first mod's delta into percentage text for the ability UI.
 */
using UnityEngine;

public class SuperUnitAbilityBuffAll : SuperUnitAbilityTempMod
{
    public float AnimationLeadTime;
    public float AnimationFinishTime;
    public GameObject EffectPrefab = null;
    protected GameObject EffectObject = null;

    public override bool CanUse
    {
        get { return !Retired; }
    }

    public override void ExecuteAbility( )
    {
        if( Retired )
        {
            return;
        }

        // Both Invokes are timed from this moment, so AnimationFinishTime is measured from
        // execution, not from when the buff lands.
        SendMessageUpwards( "PauseMovement", true );
        Invoke( "BuffAllAllies", AnimationLeadTime );
        Invoke( "ResumeMovement", AnimationFinishTime );
        base.ExecuteAbility( );
    }

	private void BuffAllAllies( )
	{
		// Skips the buff if the unit died during the lead time.
		if( bHasDied )
		{
			return;
		}

		// Uses the list of active deployed units at the moment the buff lands, so units spawned
		// later do not receive it.
		System.Collections.Generic.List<GameObject> units = GameObject.Find( "AttackingPlayer" ).GetComponent<AttackingArmyManager>().ActiveDeployedUnits;
        foreach( TempModSpec mod in tempModSpec )
        {
            foreach( GameObject go in units )
            {
                if( go != null )
                {
                    // The mod is broadcast into each unit's whole hierarchy, with this component's
                    // object name as its source.
                    go.BroadcastMessage("AddOtherMod", new TempModParam( mod, name ),  SendMessageOptions.DontRequireReceiver ); 
                }
            }
        }

        if( EffectPrefab != null )
        {
            // The effect is made on first use and parented under "FXContainer" if that object
            // exists. Later uses move it to the unit and replay its animations and particles.
            if( EffectObject == null )
            {
                EffectObject = (GameObject)Instantiate( EffectPrefab, transform.position, transform.rotation );
                GameObject fxContainer = GameObject.Find( "FXContainer" );
                if( fxContainer != null )
                {
                    EffectObject.transform.parent = fxContainer.transform;
                }
            }
            else
            {
                EffectObject.transform.position = transform.position;
                EffectObject.transform.rotation = transform.rotation;
                foreach( Animation ani in EffectObject.GetComponentsInChildren<Animation>() )
                {
                    ani.Play( );
                }
                if( (bool)EffectObject.particleSystem )
                {
                    EffectObject.particleSystem.Play( );
                }
            }
        }
    }

    private void ResumeMovement( )
    {
        SendMessageUpwards( "PauseMovement", false );
    }

    /// <summary>
    /// Multiplicative mods show delta*100; any other compositing type shows (delta-1)*100. Example:
    /// an additive delta of 1.25 shows "25%", and a multiplicative 0.25 also shows "25%". For
    /// levels below 9, the difference to the next level's delta is appended as a percentage.
    /// </summary>
    public override string GetStatDisplayValue( int level )
    {
        float thisOne = GetUIAbilityStat( level );
        int valInt;
        if( Specs[ level ].tempModSpec[ 0 ].CompositeType == TempModSpec.eCompositing.MULTIPLICATIVE )
        {
            valInt = Mathf.RoundToInt( thisOne * 100.0f );
        }
        else
        {
            valInt = Mathf.RoundToInt( ( thisOne - 1.0f ) * 100.0f );
        }

        string val = valInt + "%";
        if( level < 9 )
        {
            float nextOne = GetUIAbilityStat( level + 1 );
            string increase = Mathf.RoundToInt( ( nextOne - thisOne ) * 100.0f ) + "%";
            return "+" + val + " (" + Localization.instance.Get( "UIInfoNextLevel" ) + " +" + increase + ")";
        }

        return val;
    }

    public override float GetUIAbilityStat( int level )
    {
        return (float)Specs[ level ].tempModSpec[ 0 ].Delta;
    }
}
