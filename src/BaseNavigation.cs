/*
 * Provides steering helpers that subclasses call each frame to turn toward a point or direction
 * and to move forward. When a CharacterController is attached, it drives that controller;
 * otherwise it sets the rigidbody or transform directly. Awake caches the controller and Start
 * records the starting height, so a subclass that hides Start must call base.Start for the height
 * lock to work. A pause counter blocks MoveToPos, and the battle-end and health-depleted messages
 * disable the component, which also stops Unity from calling a subclass's Update.
 */
using UnityEngine;

public class BaseNavigation : MonoBehaviour
{
    protected CharacterController Controller;
    public double speed;
    public float turnSpeed;
    public bool bUnlockY;
    /// <summary>
    /// When false, vertical components are dropped from steering, so units turn and move only in
    /// the horizontal plane.
    /// </summary>
    protected bool bUseY;
    /// <summary>
    /// Compared against a squared length, so this is a squared threshold; under it the current
    /// forward is kept instead of a near-zero direction.
    /// </summary>
    protected float minDist;
    protected float baseYPos;
    /// <summary>
    /// A counter rather than a flag: each PauseMovement(true) needs a matching PauseMovement(false)
    /// before MoveToPos moves again. For example, two pauses and one unpause leave it at 1, still
    /// paused.
    /// </summary>
    private int Paused;

    /// <summary>
    /// The speed the last move call applied; MoveToPos sets it to 0 while paused.
    /// </summary>
    public double RealCurrentSpeed;

    protected void Awake()
    {
        Controller = GetComponent<CharacterController>();
    }

    protected void Start()
    {
        baseYPos = transform.position.y;
    }

    void PauseMovement(bool bPause)
    {
        Paused += bPause ? 1 : -1;
        // Without a controller the rigidbody carries the motion, so its velocities are zeroed at
        // once; with a controller, movement stops because SimpleMove is no longer called.
        if (Controller == null)
        {
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.velocity = Vector3.zero;
        }
    }

    protected void MoveToPos(Vector3 dest)
    {
        if (Paused > 0)
        {
            RealCurrentSpeed = 0;
            return;
        }
        Vector3 dir = dest - transform.position;
        // Near the destination the difference vector is too short to give a stable look direction,
        // so the current facing is kept.
        if (dir.sqrMagnitude < minDist)
        {
            dir = transform.forward;
        }
        if (!bUseY)
        {
            dir[1] = 0;
        }

        dir.Normalize();
        Quaternion lookRot = Quaternion.LookRotation(dir);
        // Slerp by deltaTime times turnSpeed covers only part of the turn each frame; for example,
        // turnSpeed 5 at 60 fps closes about 8% of the remaining angle per frame.
        lookRot = Quaternion.Slerp(transform.rotation, lookRot, Time.deltaTime * turnSpeed);
        if (Controller != null)
        {
            transform.rotation = lookRot;
            // SimpleMove takes a speed in units per second and applies gravity itself, so no
            // deltaTime scaling or y handling is needed on this path.
            Controller.SimpleMove((float)speed * transform.forward);
            RealCurrentSpeed = speed;
        }
        else
        {
            transform.rotation = lookRot;
            Vector3 newDir = transform.forward;
            if (!bUseY)
            {
                newDir[1] = 0;
                newDir.Normalize();
                // Unless bUnlockY is set, height is snapped back to the height recorded in Start
                // and pitch and roll are cleared, holding the body level.
                if (!bUnlockY)
                {
                    transform.position = new Vector3(transform.position.x, baseYPos, transform.position.z);
                    Vector3 cacheEuler = transform.eulerAngles;
                    cacheEuler.x = 0;
                    cacheEuler.z = 0;
                    transform.eulerAngles = cacheEuler;
                }
            }
            // Velocity is overwritten every call, so the physics engine does not accumulate speed
            // between frames.
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.velocity = (float)speed * newDir;
            RealCurrentSpeed = speed;
        }
    }

    protected void TurnToPos(Vector3 dest)
    {
        Vector3 dir = dest - transform.position;
        if (!bUseY)
        {
            dir[1] = 0;
        }
        // Here the vertical part is dropped before the minDist test, unlike in MoveToPos, so with
        // bUseY false a target straight overhead counts as reached and the facing is kept.
        if (dir.sqrMagnitude < minDist)
        {
            dir = transform.forward;
        }

        dir.Normalize();
        TurnToDirection(dir);
    }

    protected void TurnToDirection(Vector3 normalizedDir)
    {
        Quaternion lookRot = Quaternion.LookRotation(normalizedDir);
        lookRot = Quaternion.Slerp(transform.rotation, lookRot, Time.deltaTime * turnSpeed);
        if (Controller != null)
        {
            transform.rotation = lookRot;
        }
        else
        {
            transform.rotation = lookRot;
        }
    }

    protected void MoveForward()
    {
        if (Controller != null)
        {
            Controller.SimpleMove((float)speed * transform.forward);
            RealCurrentSpeed = speed;
        }
        else
        {
            Vector3 dir = transform.forward;
            if (!bUseY)
            {
                dir.y = 0;
                dir.Normalize();
            }
            // Re-aiming at the flattened forward gradually levels out any pitch when bUseY is
            // false.
            Quaternion lookRot = Quaternion.LookRotation(dir);
            lookRot = Quaternion.Slerp(transform.rotation, lookRot, Time.deltaTime * turnSpeed);
            transform.rotation = lookRot;
            // The transform is moved directly, so the per-frame step is scaled by deltaTime,
            // unlike the per-second velocity set in MoveToPos.
            transform.position += (float)speed * transform.forward * Time.deltaTime;
            RealCurrentSpeed = speed;
        }
    }

    public virtual void SetTarget(GameObject NewTarget)
    {
    }
	
	/// <summary>
	/// Disabling the component also stops the Update of derived navigation components.
	/// </summary>
	public virtual void HealthDepleted()
    {
        enabled = false;	
	}
    
    void SetBattleEndMode(bool bAttackerWins)
    {
        if (rigidbody != null)
        {
            // Velocities are cleared before the body is made kinematic, so it freezes where it
            // stands.
            if (!rigidbody.isKinematic)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                rigidbody.isKinematic = true;
            }
            Vector3 flattenedforward = transform.forward;
            flattenedforward.y = 0;
            flattenedforward.Normalize();
            // Pitch and roll are cleared so the unit ends standing upright.
            Vector3 eulers = transform.eulerAngles;
            eulers.x = 0;
            eulers.z = 0;
            transform.eulerAngles = eulers;
        }
        enabled = false;
    }
}
