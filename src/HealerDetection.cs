/*
 * Heals every healable Attackable inside the detection area once per PulseTime seconds. The
 * TryAddTarget and TryRemoveTarget overrides keep the set of targets as colliders come and go. The
 * HealPulse coroutine, restarted in OnEnable, sends each target an AttackInfo carrying the current
 * level's heal rate, but only outside NORMAL and VISITING modes. Every PulsesPerAnim qualifying
 * pulses it also triggers the "Healing" animation along with the effect and sound. Disabling the
 * component clears the targets, and the loop stops the next time it wakes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

// Sends Heal values to all objects in its Detection range
public class HealerDetection : BaseDetection
{
    /// <summary>
    /// Used as a set; each key maps to itself.
    /// </summary>
    Dictionary<Attackable, Attackable> currentTargets;

    /// <summary>
    /// Heal amount per pulse, indexed by the upgrade level, or by CurrentLevel (set through
    /// SetUnitLevel) when there is no upgrade component.
    /// </summary>
    public float[] HealRateLevels;

    public double PulseTime = 1.0d;
    /// <summary>
    /// Counts qualifying pulses since the animation last played.
    /// </summary>
    int AnimPulseCount = 0;

    // Play animation only every few pulses
    public int PulsesPerAnim;
    public Animator animator;
    // Only play animation if something was healed
    public bool AnimateOnlyOnHeal;

    public ParticleSystemAutoDeactivate HealEffect;
    public AudioCue HealCue;

    protected int CurrentLevel = 0;
    // Get Heal Rate for the appropriate upgrade level
    protected float HealRate
    {
        get
        {
            // With an upgrade component, a too-short array logs an error and yields 1.
            if (UpgradeComponent != null)
            {
                if (HealRateLevels.Length <= UpgradeComponent.CurrentLevel)
                {
                    Debug.LogError("ERROR: HealerDetection: Missing HealRateLevels info for upgrade level: " + UpgradeComponent.CurrentLevel + " in: " + gameObject);
                    return 1;
                }
                return HealRateLevels[UpgradeComponent.CurrentLevel];
            }
            
            return HealRateLevels[CurrentLevel];
        }
    }
    protected float HealRateNext
    {
        get
        {
            // Returns the next level's rate while the upgrade component can still level up;
            // otherwise it falls through to the entry at CurrentLevel.
            if (UpgradeComponent != null)
            {
                if (HealRateLevels.Length <= UpgradeComponent.CurrentLevel)
                {
                    Debug.LogError("ERROR: HealerDetection: Missing HealRateLevels info for upgrade level: " + UpgradeComponent.CurrentLevel + " in: " + gameObject);
                    return 1;
                }

                // Check if we're at best upgrade
                if (!UpgradeComponent.IsAtMaxLevel())
                    return HealRateLevels[UpgradeComponent.CurrentLevel + 1];
            }

            return HealRateLevels[CurrentLevel];
        }
    }

    void Awake()
    {
        Init();
        currentTargets = new Dictionary<Attackable, Attackable>();
        
        // Get default audio cue if none is set
        if(HealCue == null)
        {
            HealCue = GetComponent<AudioCue>();
        }
    }

    void OnEnable()
    {
        // Stopping the coroutine by name first keeps a single pulse loop when the component is
        // enabled again.
        StopCoroutine("HealPulse");
        StartCoroutine("HealPulse");
    }

    protected override void TryRemoveTarget(GameObject go)
    {
        if (go == null)
            return;

        // Checks the object and then its direct parent, matching the lookup in TryAddTarget, so
        // the same key is removed.
        Attackable a = go.GetComponent<Attackable>();
        if (a == null && go.transform.parent != null)
            a = (go.transform.parent.gameObject).GetComponent<Attackable>();
        
        if (a != null)
        {
            currentTargets.Remove(a);
        }
    }
    
    protected override bool TryAddTarget(Collider other)
    {
        Attackable a = other.gameObject.GetComponent<Attackable>();
        if (a == null && other.transform.parent != null)
            a = (other.transform.parent.gameObject).GetComponent<Attackable>();
        // Accepts only objects flagged CanBeHealed that are not already tracked, and returns true
        // when one is added.
        if (a != null && a.CanBeHealed && !currentTargets.ContainsKey(a))
        {
            currentTargets[a] = a;
            return true;
        }
        return false;
    }

    IEnumerator HealPulse()
    {
        // The coroutine ends the first time it wakes to find the component disabled, and
        // OnEnable starts it again.
        while (enabled == true)
        {
            // In NORMAL and VISITING modes the loop keeps waiting without healing.
            if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.VISITING)
            {
                bool healedSomething = false;

                // One AttackInfo is shared by every target in this pulse; RecieveHealth only reads
                // its DamageAmount.
                AttackInfo info = new AttackInfo(null, HealRate);
                foreach (Attackable target in currentTargets.Keys)
                {
                    // Skips the healer's own parent Attackable, and heals nothing when this object
                    // has no parent transform.
                    if (transform.parent &&
                        target != transform.parent.GetComponent<Attackable>() &&
                        target.RecieveHealth(info) == true)
                    {
                        healedSomething = true;
                    }
                }

                // Spin animation
                if (!AnimateOnlyOnHeal || healedSomething)
                {
                    if (animator != null)
                    {
                        // With PulsesPerAnim set to 3, the animation plays on every third
                        // qualifying pulse. The effect and cue only play inside this branch, so
                        // without an animator they never play.
                        if (++AnimPulseCount >= PulsesPerAnim)
                        {
                            animator.SetBool("Healing", true);
                            AnimPulseCount = 0;
                            // Resets "Healing" after 0.1 s.
                            Invoke("StopHealAnim", 0.1f);

                            if (HealEffect != null)
                                HealEffect.Play();
                            if (HealCue != null)
                                HealCue.Play();
                        }
                        else
                        {
                            animator.SetBool("Healing", false);
                        }
                    }
                }
            }
            
            yield return new WaitForSeconds((float)PulseTime);
        }
    }
    
    void StopHealAnim()
    {
        animator.SetBool("Healing", false);
    }
    
    /// <summary>
    /// Also stops the heal particle effect.
    /// </summary>
    protected override void HealthDepleted()
    {
        base.HealthDepleted();
        if(HealEffect)
        {
            HealEffect.Stop();
        }
    }

    void OnDisable()
    {
        // The coroutine also ends the next time it wakes, because the component is disabled.
        currentTargets.Clear();
    }

    public override void SetUnitLevel(int newLevel)
    {
        // Used by HealRate when no upgrade component is present.
        CurrentLevel = newLevel;
        base.SetUnitLevel(newLevel);
    }

    void GetUpgradeInfos(List<BuildingUpgrade.BuildingUpgradeInfo> infos)
    {
        if (UpgradeComponent != null && !UpgradeComponent.IsAtMaxLevel())
        {
            // Reported under the HEALTH info type: a rate rising from 10 to 15 shows "+5".
            infos.Add(new BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.HEALTH, ("+" + (HealRateNext - HealRate))));
        }
    }
}
