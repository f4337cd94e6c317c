/*
 * Drives an idle behaviour in which the unit wanders at random around a stored home point, plus a
 * second routine that walks it home and keeps it feeding while facing its home direction. Both
 * routines steer only through broadcast messages: "SetMovementTargetPosition",
 * "OverrideMaxDistance" and "TurnToPos". They learn of arrival through ReachedDestination, which
 * marks the unit idle and not moving. StartLoiterAI and ReturnToHome each stop every coroutine on
 * this component first, so only one routine runs at a time. While the SuperUnit passed to
 * SetLoiteringSuperUnit reports fatigue, wandering pauses and the fatigue effects and the
 * "Fatigued" animator flag are switched on.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// This class abstracts the concept of an AI unit that aimlessly
/// wanders around their base and shuffles from node to node instead of
/// staying stationary.
/// </summary>
public class LoiterAI : MonoBehaviour
{
    /// <summary>
    /// Copied from the home transform in StartLoiterAI; it is the centre of the wander square and
    /// the goal of ReturnHomeImpl.
    /// </summary>
    private Vector3 vHomeLoc;
    /// <summary>
    /// ReturnHomeImpl turns the unit toward a point 10 units along this direction.
    /// </summary>
    private Vector3 vHomeDir;
    private SuperUnit suMyUnit;
    private Animator anim;
    public float IdleTimeMax = 5f;
    public float IdleTimeMin = 2f;
    /// <summary>
    /// The x and z offsets are drawn separately, so with the defaults the target lies in a 24-by-24
    /// square around home; offsets 5 and -3 from home (0,0,0) give (5,0,-3).
    /// </summary>
    public float WanderDistMax = 12f;
    public float WanderDistMin = -12f;
    public float InitialWaitTime = 5f;
    
    /// <summary>
    /// Set when a wander target is broadcast and cleared only by ReachedDestination, so no new
    /// target is chosen while one is in progress.
    /// </summary>
    private bool bMoving = false;
    /// <summary>
    /// Starts true so the first pass waits an idle period before wandering; ReachedDestination sets
    /// it again after each arrival.
    /// </summary>
    private bool bIdling = true;
    private bool bLoitering = false;

    public GameObject[] FatiguedFX;

    [AudioCueRefAttr]
    public AudioCue LoiterMoveCue;
    [AudioCueRefAttr]
    public AudioCue WakeUpCue;

    // Use this for initialization
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    void SetLoiteringSuperUnit(SuperUnit super)
    {
        suMyUnit = super;
    }

    void StartLoiterAI(Transform homeLoc)
    {
        vHomeLoc = homeLoc.position;
        vHomeDir = homeLoc.forward;

        // Also stops a running ReturnHomeImpl, so a restart never leaves two routines steering the
        // unit.
        StopAllCoroutines();
        StartCoroutine("LoiterAILoop");
    }

    IEnumerator LoiterAILoop()
    {
        bLoitering = true;

        // Skips the opening wait when the unit is already fatigued, so the fatigue effects appear
        // at once.
        if (suMyUnit == null || !suMyUnit.IsFatigued)
        {
            yield return new WaitForSeconds(InitialWaitTime);
        }

        bool bWasFatigued = false;
        // When the game mode leaves NORMAL the loop ends, but bLoitering stays true until
        // StopLoiterAI.
        while (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
            if (suMyUnit != null && suMyUnit.IsFatigued)
            {
                bWasFatigued = true;
                UpdateFatigueFX(true);
                anim.SetBool("Fatigued", true);
                bIdling = false;
                bMoving = false;
                yield return new WaitForSeconds(3f);
            }
            else
            {
                // The wake-up cue plays once, on the first non-fatigued pass after fatigue, and
                // not while the task manager reports it is in the past.
                if (bWasFatigued)
                {
                    bWasFatigued = false;
                    if (!Task.taskMan.IsInThePast && WakeUpCue != null) { WakeUpCue.Play(); }
                }
                UpdateFatigueFX(false);
                anim.SetBool("Fatigued", false);
                if (bIdling)
                {
                    float time = Random.Range(IdleTimeMin, IdleTimeMax);
                    yield return new WaitForSeconds(time);
                    bIdling = false;
                }
                // While still moving, the pass does nothing but wait, polling once a second until
                // ReachedDestination clears bMoving.
                if (!bMoving)
                {
                    Vector3 pos = vHomeLoc;
                    pos.x += Random.Range(WanderDistMin, WanderDistMax);
                    pos.z += Random.Range(WanderDistMin, WanderDistMax);

                    BroadcastMessage("SetMovementTargetPosition", pos);
                    bMoving = true;
                    if (LoiterMoveCue != null) { LoiterMoveCue.Play(); }
                }
            }
            // A fatigued pass therefore waits 3 + 1 = 4 seconds before checking fatigue again.
            yield return new WaitForSeconds(1f);
        }
    }
    
    /// <summary>
    /// causes object to return to its home location and then start feeding there
    /// </summary>
    IEnumerator ReturnHomeImpl()
    {
		while(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL){
	        while (suMyUnit != null && suMyUnit.IsFatigued)
	        {
	            yield return new WaitForSeconds(1f);
	        }
	        // Uses Unity's approximate vector equality; when the unit is already home it starts
	        // feeding without moving.
	        if (vHomeLoc != transform.position)
	        {
	            bIdling = false;
	            bMoving = true;
	            // Makes the movement component also require the collider centre within 1 unit of
	            // home before it reports arrival.
	            BroadcastMessage("OverrideMaxDistance", 1f);
	            BroadcastMessage("SetMovementTargetPosition", vHomeLoc);            
	            // Checks every frame until ReachedDestination clears bMoving.
	            while (bMoving) { yield return 0; }
	        }
	
 	        GetComponent<Animator>().SetBool("Feeding", true);
	        GetComponent<Animator>().SetBool("StartFeeding", true);
	        // StartFeeding stays true for only 0.2 seconds, then EndStartFeeding clears it.
	        Invoke("EndStartFeeding", 0.2f);
	
	        Vector3 turnTarget = transform.position + 10f*vHomeDir;
	        // Keeps the unit facing its home direction every frame until StartLoiterAI,
	        // ReturnToHome or StopLoiterAI stops all coroutines.
	        while (true)
	        {
	            BroadcastMessage("TurnToPos", turnTarget);
	            yield return 0;
	        }
		}
    }

	void EndStartFeeding()
	{
        GetComponent<Animator>().SetBool("StartFeeding", false);
	}
	
    void ReturnToHome()
    {
        StopAllCoroutines();
        StartCoroutine("ReturnHomeImpl");
    }

    void UpdateFatigueFX(bool fatigued)
    {
        foreach (GameObject fatigueEffect in FatiguedFX)
        {
            // Effects change only on a state change, so the once-a-second calls do not restart
            // particle systems that are already playing.
            if (fatigued && !fatigueEffect.activeSelf)
            {
                fatigueEffect.SetActive(true);
                if (fatigueEffect.particleSystem)
                {
                    fatigueEffect.particleSystem.Play();
                }
                
            }
            else if (!fatigued && fatigueEffect.activeSelf)
            {
                if (fatigueEffect.particleSystem)
                {
                    // Cleared before deactivation so re-enabling does not show leftover particles.
                    fatigueEffect.particleSystem.Clear();
                }
                fatigueEffect.SetActive(false);
            }
        }
    }

    void ReachedDestination()
    {
        bIdling = true;
        bMoving = false;
    }

    void StopLoiterAI()
    {
        StopAllCoroutines();
        bLoitering = false;
    }
    public bool IsLoitering() { return bLoitering; }
}
