/*
 * Base class for super-unit ability components that sit as siblings under one parent. A timer
 * fires ExecuteAbilityTimer every SecondsToFire seconds. The ability starts if it may run and no
 * sibling is running; otherwise it waits and retries when the last running sibling reports
 * finishing. Siblings track each other through AbilityExecuted and AbilityFinished broadcasts on
 * the parent. An ability runs for Duration seconds, or finishes at once when Duration is zero, and
 * then the timer is rearmed. SpawnComplete, HealthDepleted and SetBattleEndMode arrive as messages
 * and set the flags that gate execution.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class SuperUnitAbilityComponentBase : MonoBehaviour
{

    public GameObject OwningObject;
	public string AnimStateName;
	public bool AnimOneShot;
	public float Duration;
	public float SecondsToFire;
	public string StringToBroadcast;
    public float ExecutionDelay;
    public bool bPlayAudioBeforeExecute = false;

    protected bool bHasDied, bRunning, bUnitSpawned;
    protected List<SuperUnitAbilityComponentBase> AbilitiesRunning;
    protected bool bWaitingForOtherAbility = false;
    protected bool bAttackEnded = false;

    public bool Retired { get; protected set; }
    public SuperUnitAbilityInstance ability { get; protected set; }

    public abstract bool CanUse { get; }
    public abstract float GetUIAbilityStat( int level );

    /// <summary>
    /// Must be called before the timer fires, because the timer handlers read AbilitiesRunning.
    /// ResetAbilityTimer only schedules when SecondsToFire is above zero, so a value of zero or
    /// less leaves the ability without a timer.
    /// </summary>
    public virtual void Init( SuperUnitAbilityInstance inst, GameObject owner )
    {
        AbilitiesRunning = new List<SuperUnitAbilityComponentBase>();
        ability = inst;
        OwningObject = owner;

        if( SecondsToFire >= 0.0f )
        {
            ResetAbilityTimer( );
        }
    }

    /// <summary>
    /// If the ability is blocked (dead, retired, running, not yet spawned, or attack ended), the
    /// timer is rearmed to try again. If only a sibling is busy, the waiting flag is set and
    /// AbilityFinished restarts the attempt.
    /// </summary>
    private void ExecuteAbilityTimer( )
    {
        if( CanExecuteAbility( ) )
        {
            if( AbilitiesRunning.Count == 0 )
            {
                bWaitingForOtherAbility = false;
                ExecuteAbilityDelayed( );
            }
            else
            {
                bWaitingForOtherAbility = true;
            }
        }
        else
        {
            ResetAbilityTimer( );
        }
    }

    protected void ExecuteAbilityDelayed( )
    {
        if( GetComponent<AudioCue>() != null && bPlayAudioBeforeExecute )
        {
            GetComponent<AudioCue>().Play();
        }

        // Siblings record this ability as running until AbilityFinished is broadcast when it
        // finishes.
        transform.parent.BroadcastMessage( "AbilityExecuted", this, SendMessageOptions.DontRequireReceiver );
        SetAnimState( true );

        // A delay of zero or less runs at once; a positive delay calls ExecuteAbility by name.
        if( ExecutionDelay <= 0.0f )
        {
            ExecuteAbility( );
        }
        else
        {
            Invoke( "ExecuteAbility", ExecutionDelay );
        }
    }
    
    public virtual bool CanExecuteAbility( )
    {
        return !bHasDied && !Retired && !bRunning && bUnitSpawned && !bAttackEnded;
    }

    private void SpawnComplete( )
    {
        bUnitSpawned = true;
    }

    public virtual void ExecuteAbility( )
    {
        ExecuteAbilityBase( );
    }

    /// <summary>
    /// One-shot animations are switched off after 0.1 s. With a positive Duration the ability is
    /// marked running until EndDuration. With no duration, the timer is rearmed and the finish is
    /// broadcast immediately.
    /// </summary>
    protected void ExecuteAbilityBase( )
    {
        if( GetComponent<AudioCue>() != null && !bPlayAudioBeforeExecute )
        {
            GetComponent<AudioCue>().Play();
        }

        if( AnimOneShot )
        {
            Invoke( "TurnOffAnimState", 0.1f );
        }

        if( Duration > 0.0f )
        {
            bRunning = true;
            Invoke( "EndDuration", Duration );
        }
        else
        {
            if( SecondsToFire >= 0.0f )
            {
                ResetAbilityTimer( );
            }

            transform.parent.BroadcastMessage( "AbilityFinished", this, SendMessageOptions.DontRequireReceiver );
        }
    }

    /// <summary>
    /// The pending call is cancelled first, so at most one timer is queued.
    /// </summary>
    public virtual void ResetAbilityTimer( )
    {
        if( SecondsToFire > 0.0f )
        {
            CancelInvoke( "ExecuteAbilityTimer" );
            Invoke( "ExecuteAbilityTimer", SecondsToFire );
        }
    }

    protected virtual void EndDuration( )
    {
        bRunning = false;
        SetAnimState( false );
        if( SecondsToFire >= 0.0f )
        {
            ResetAbilityTimer( );
        }

        transform.parent.BroadcastMessage( "AbilityFinished", this, SendMessageOptions.DontRequireReceiver );
    }

    protected virtual void SetAnimState( bool on )
    {
        if( on )
        {
            OwningObject.BroadcastMessage( "SkillAnimStateOn", AnimStateName, SendMessageOptions.DontRequireReceiver );
        }
        else
        {
            OwningObject.BroadcastMessage( "SkillAnimStateOff", AnimStateName, SendMessageOptions.DontRequireReceiver );
        }
    }

    protected virtual void TurnOffAnimState( )
    {
        SetAnimState( false );
    }

    private void HealthDepleted( )
    {
        bHasDied = true;
    }

    public int Level
    {
        get { return ability.Level; }
    }

    /// <summary>
    /// In debug builds, warns when the same ability is added twice; the list still gets the
    /// duplicate.
    /// </summary>
    private void AbilityExecuted( SuperUnitAbilityComponentBase abil )
    {
        if( Debug.isDebugBuild && AbilitiesRunning.Contains( abil ) )
        {
            Debug.LogWarning( "Ability already in running list! " + abil );
        }

        AbilitiesRunning.Add( abil );
    }

    private void AbilityFinished( SuperUnitAbilityComponentBase abil )
    {
        AbilitiesRunning.Remove( abil );
        // Only restarts once every recorded ability has finished. The 0.1 s delay lets other
        // components process the same finish broadcast first.
        if( bWaitingForOtherAbility && AbilitiesRunning.Count == 0 )
        {
            // Invoke instead of directly calling ExecuteAbilityDelayed so that other abilities can signal they've stopped
            Invoke( "ExecuteAbilityTimer", 0.1f );
        }
    }

    /// <summary>
    /// Levels below 9 append the next level's increase. Example: stats of 10 and 15 give "10
    /// (&lt;localized next level&gt; +5)".
    /// </summary>
    public virtual string GetStatDisplayValue( int level )
    {
        float thisOne = GetUIAbilityStat( level );
        if( level < 9 )
        {
            float nextOne = GetUIAbilityStat( level + 1 );
            return thisOne + " (" + Localization.instance.Get( "UIInfoNextLevel" ) + " +" + ( nextOne - thisOne ) + ")";
        }

        return thisOne.ToString( );
    }

    /// <summary>
    /// Once this is set, CanExecuteAbility stays false, which stops all further timed executions.
    /// </summary>
    protected void SetBattleEndMode(bool bAttackerWins)
    {
        bAttackEnded = true;
    }

}
