/*
 * Feeds an Animator from the object's motion and from incoming messages. In each LateUpdate it
 * writes the current speed to "Speed" and scales playback speed in states tagged "variablespeed".
 * It also optionally writes a random value and clears flags registered by ClearFlagOnChange once
 * the base layer changes state. The other methods are message handlers that set animator bools.
 * anim is fetched in Start, so StartBuilding retries every 0.01 seconds until Start has run, while
 * EndBuilding and HealthDepleted do nothing before then.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class UnitAnimator : MonoBehaviour
{
    private Animator anim;
    private CharacterController charctrl;
    private Rigidbody rbody;
    private float BaseMoveSpeed = 1.0f;
    public bool bIdleRestricted = false;
    private bool bSetDead = false;
    public bool bNeedsRandom = false;
    private bool bAttackEnd = false;
    private List<string> FlagsToClearOnChange = new List<string>();
    private int ChangeNameHash;

    static int variableSpeedHash = Animator.StringToHash("variablespeed");

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        charctrl = GetComponent<CharacterController>();
        rbody = GetComponent<Rigidbody>();
        if (bIdleRestricted)
        {
            StartCoroutine(InitAnim());
        }

        BaseNavigation bn = GetComponent<BaseNavigation>();
        // Base speed comes from the first BaseNavigation component, or 1 if there is none; with
        // base 4 and a current speed of 2, a tagged state plays at speed 0.5.
        BaseMoveSpeed = bn!=null ? (float)bn.speed : 1;
    }

    void LateUpdate()
    {
        if (charctrl != null || rbody != null)
        {
            float fSpeed;
            if (bAttackEnd)
            {
                // After SetBattleEndMode the speed is forced to 0, so speed-driven animations
                // stop.
                fSpeed = 0;
            }
            else if (charctrl != null)
            {
                fSpeed = Vector3.Magnitude(charctrl.velocity);
                BaseNavigation[] navigators = GetComponents<BaseNavigation>();

                // Each enabled navigator overwrites the controller velocity, so the last enabled
                // one in component order wins.
                foreach (BaseNavigation bn in navigators)
                {
                    if (bn.enabled)
                        fSpeed = (float)bn.RealCurrentSpeed;
                }
            }
            else
            {
                fSpeed = Vector3.Magnitude(rbody.velocity);
            }
            anim.SetFloat("Speed", fSpeed);
            AnimatorStateInfo curanimstateinfo = anim.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo newanimstateinfo = anim.GetNextAnimatorStateInfo(0);

            // The scaled rate applies in a tagged state that is either not in transition or moving
            // into another tagged state; otherwise playback runs at the normal rate of 1.
            if (curanimstateinfo.tagHash == variableSpeedHash &&
                (!anim.IsInTransition(0) || newanimstateinfo.tagHash == variableSpeedHash))
            {
                //adjust animspeed for states within the variable speed tag
                anim.speed = fSpeed/BaseMoveSpeed;
            }
            else
            {
                anim.speed = 1;
            }
        }
        if(bNeedsRandom)
        {
            anim.SetFloat("Random",Random.value);
        }
        if(FlagsToClearOnChange.Count>0)
        {
            // All pending flags share one captured hash, so they are all cleared together on the
            // first state change.
            if (ChangeNameHash!=anim.GetCurrentAnimatorStateInfo(0).nameHash)
            {
                foreach (string flag in FlagsToClearOnChange)
                {
                    anim.SetBool(flag, false);
                }
                FlagsToClearOnChange.Clear();
            }
        }
    }

    void StartBuilding()
    {
        if (anim != null)
        {
            anim.SetBool("bIsBuilding", true);
        }
        else
        {
            //animator not set up yet
            Invoke("StartBuilding", 0.01f); //try next tick
        }
    }

    void EndBuilding()
    {
        if (anim != null)
        {
            anim.SetBool("bIsBuilding", false);
        }
    }

    void HealthDepleted()
    {
        // bSetDead stops repeated HealthDepleted calls from restarting the pulse during its two
        // frames.
        if (anim!=null && !bSetDead)
        {
            anim.SetBool("Dead", true);
            bSetDead = true;
            StartCoroutine("ClearDead");
        }
    }

    IEnumerator ClearDead()
    {
        // "Dead" stays true for two frames, long enough for the animator to read it, and is then
        // cleared.
        yield return 0;
        yield return 0;

        if (bSetDead)
        {
            bSetDead = false;
            anim.SetBool("Dead", false);
        }
    }

    void SkillAnimStateOn(string animstate)
    {
        // An empty name means the skill has no animator parameter, so nothing is set.
        if (animstate != string.Empty)
        {
            anim.SetBool(animstate, true);
        }
    }

    void SkillAnimStateOff(string animstate)
    {
        if (animstate != string.Empty)
        {
            anim.SetBool(animstate, false);
        }
    }

    /// <summary>
    /// waits two ticks before allowing the idle animation
    /// </summary>
    /// <returns></returns>
    private IEnumerator InitAnim()
    {
        // "yield return 0;" == "call me on next tick"
        yield return 0;
        // The two-frame delay is only used when bIdleRestricted is set in Start.
        yield return 0;

        anim.SetBool("AllowIdle", true);
    }

    //NEW BATTLE MODE STUFF:

    private void SetBattleEndMode(bool bAttackerWins)
    {
        bAttackEnd = true;
        // Either outcome sets bAttackEnd, but only an attacker win sets the winning flag and
        // trigger.
        if(bAttackerWins)
        {
            anim.SetBool("winning", true);
            ClearFlagOnChange("winning");
            anim.SetTrigger("winningtrigger");
        }
    }
    private void ClearFlagOnChange(string flag)
    {
        // A later call overwrites this hash, so flags registered earlier then wait for a change
        // away from the newest state.
        ChangeNameHash = anim.GetCurrentAnimatorStateInfo(0).nameHash;
        FlagsToClearOnChange.Add(flag);
    }
}
