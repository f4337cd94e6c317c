/*
 * An ability that pauses movement and, after AnimationLeadTime, deals DamageAmount[Level] to every
 * collider on the "BaseBuildings" or "Tower" layers within Radius[Level]. Movement resumes after
 * AnimationFinishTime. The damage effect is created once and afterwards moved and replayed.
 */
using UnityEngine;

public class SuperUnitAbilityDamagePBArea : SuperUnitAbilityComponentBase
{
    /// <summary>
    /// Indexed by the ability's Level, so the array must have an entry for the highest level the
    /// ability can reach.
    /// </summary>
    [EnumArrayAttr(typeof(BuildingData.eBuildData))]
    public float[ ] DamageAmount;

	[EnumArrayAttr(typeof(BuildingData.eBuildData))]
	public float[ ] Radius;

    public float AnimationLeadTime;
    public float AnimationFinishTime;

    public GameObject DamageEffectPrefab = null;
    protected GameObject DamageEffect = null;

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

        SendMessageUpwards( "PauseMovement", true );
        Invoke( "DamagePulse", AnimationLeadTime );
        Invoke( "ResumeMovement", AnimationFinishTime );
        base.ExecuteAbility( );
    }

    private void DamagePulse( )
    {
		// The first argument is null; only the damage amount is filled in.
		AttackInfo attack = new AttackInfo( null, DamageAmount[Level] );
        // Builds one layer mask from two layers; << binds tighter than |, so each shift happens
        // before the OR.
        Collider[] attacked = Physics.OverlapSphere( transform.position, Radius[ Level ], 1 << LayerMask.NameToLayer( "BaseBuildings" ) | 1 << LayerMask.NameToLayer( "Tower" ) );
        foreach( Collider hit in attacked )
        {
            // SendMessage requires a receiver, so a hit object without ReceiveAttack makes Unity
            // log an error.
            hit.gameObject.SendMessage( "ReceiveAttack", attack );
        }

        if( DamageEffectPrefab != null )
        {
            // The effect is instantiated once and kept under "FXContainer" when present; later
            // pulses reposition and replay it.
            if( DamageEffect == null )
            {
                DamageEffect = (GameObject)Instantiate( DamageEffectPrefab, transform.position, transform.rotation );
                GameObject fxContainer = GameObject.Find( "FXContainer" );
                if( fxContainer != null )
                {
                    DamageEffect.transform.parent = fxContainer.transform;
                }
            }
            else
            {
                DamageEffect.transform.position = transform.position;
                DamageEffect.transform.rotation = transform.rotation;
                foreach( Animation ani in DamageEffect.GetComponentsInChildren<Animation>() )
                {
                    ani.Play( );
                }
                if( (bool)DamageEffect.particleSystem )
                {
                    DamageEffect.particleSystem.Play( );
                }
            }
        }
    }

    private void ResumeMovement( )
    {
        SendMessageUpwards( "PauseMovement", false );
    }

    public override float GetUIAbilityStat( int level )
    {
        return DamageAmount[level];
    }
}
