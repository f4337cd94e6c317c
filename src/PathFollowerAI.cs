/*
 * Walks a unit along a list of waypoint objects by broadcasting SetMovementTargetPosition to the
 * controlled object, advancing when the unit's trigger touches the current waypoint. If it bumps
 * into a non-trigger Attackable and gap routing is on, it asks the grid for a detour. Update then
 * feeds those detour points one at a time and returns to the waypoint when they run out.
 * SetPathSpawn must arrive before anything moves, and SetPathGrid before a detour is needed.
 * Reaching the end clears movement, reports DestinationReached, optionally enables another AI and
 * disables this one.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathFollowerAI : MonoBehaviour
{
    public GameObject ControlledObject;
    public MonoBehaviour AIToEnableOnFinish;
    public float SpawnDelaySeconds;
    private List<GameObject> CurrentPath;
    /// <summary>
    /// Index of the waypoint currently steered toward; it equals the path count once the path is
    /// finished.
    /// </summary>
    private int CurrentNodeIndex;
    private BuildGridPath PathGrid;
    private Attackable PriorityTarget;
    public int MaximumGapWidth;
    public int MaximumLookAhead;
    public bool bInterruptibleByTargeting;
    /// <summary>
    /// Detour points from the grid; null means no detour is active, and the first entry is the
    /// point currently steered toward.
    /// </summary>
    private List<Vector3> SubPath;

    void Start()
    {
	}

    protected void Update()
    {
        if (PriorityTarget != null && !PriorityTarget.IsAttackable())
        {
            PriorityTarget = null;
        }

        if (SubPath != null)
        {
            // Arrival at a detour point is tested on x and z only, within 0.2 units, so height
            // differences do not block progress.
            if (SubPath.Count == 0 || Vector2.Distance(new Vector2(SubPath[0].x, SubPath[0].z), new Vector2(transform.position.x, transform.position.z)) < .2f)
            {
                // The last detour point has been reached, so steering returns to the current
                // waypoint.
                if (SubPath.Count <= 1)
                {
                    SubPath = null;
                    ControlledObject.BroadcastMessage("SetMovementTargetPosition", CurrentPath[CurrentNodeIndex].transform.position);
                }
                else
                {
                    SubPath.RemoveAt(0);
                    ControlledObject.BroadcastMessage("SetMovementTargetPosition", SubPath[0]);
                }
            }
        }
    }

    /// <summary>
    /// Handles a cleared position target by advancing the detour the same way Update does, or by
    /// re-sending the current waypoint, so movement resumes after another component clears it.
    /// </summary>
    protected void ClearMovementTargetPosition()
    {
        if (SubPath != null)
        {
            if (SubPath.Count <= 1)
            {
                SubPath = null;
                ControlledObject.BroadcastMessage("SetMovementTargetPosition", CurrentPath[CurrentNodeIndex].transform.position);
            }
            else
            {
                SubPath.RemoveAt(0);
                ControlledObject.BroadcastMessage("SetMovementTargetPosition", SubPath[0]);
            }
        }
        else if (CurrentPath != null && CurrentNodeIndex < CurrentPath.Count)
        {
            ControlledObject.BroadcastMessage("SetMovementTargetPosition", CurrentPath[CurrentNodeIndex].transform.position);
        }
    }

    protected void OnTriggerEnter(Collider other)
    {
        if (!enabled || CurrentPath == null)
            return;
        // An empty path finishes on the first trigger contact; the short-circuit keeps
        // CurrentPath[CurrentNodeIndex] from being read out of range.
        if (CurrentPath.Count == 0 || other.gameObject == CurrentPath[CurrentNodeIndex])
        {
            SubPath = null;
            // Any active detour is dropped once the waypoint itself is reached.
            ++CurrentNodeIndex;
            if (CurrentNodeIndex >= CurrentPath.Count)
            {
                FinishPath();
            }
            else
            {
                ControlledObject.BroadcastMessage("SetMovementTargetPosition", CurrentPath[CurrentNodeIndex].transform.position);
            }
        }
        else if (MaximumGapWidth > 0 && !other.isTrigger && other.GetComponent<Attackable>() != null && SubPath == null)
        {
            GameObject Dest;
            // Requests a route from the current position to the current waypoint, limited by gap
            // width and look-ahead; a non-null Dest is forwarded as a priority target.
            Dest = PathGrid.FindPathThroughGrid(transform.position, CurrentPath[CurrentNodeIndex].transform.position, MaximumGapWidth, 4, MaximumLookAhead, out SubPath);
            if (SubPath.Count > 0)
            {
                ControlledObject.BroadcastMessage("SetMovementTargetPosition", SubPath[0]);
            }

            if (Dest != null)
            {
                ControlledObject.BroadcastMessage("SetPriorityTarget", Dest);
            }
        }
    }

    void FinishPath()
    {
        // Both the object target and the position target are cleared before arrival is announced;
        // DontRequireReceiver lets objects without a DestinationReached handler ignore the message
        // without an error.
        ControlledObject.BroadcastMessage("ClearMovementTarget");
        ControlledObject.BroadcastMessage("ClearMovementTargetPosition");
        ControlledObject.BroadcastMessage("DestinationReached", SendMessageOptions.DontRequireReceiver);
        if (AIToEnableOnFinish != null)
        {
            AIToEnableOnFinish.enabled = true;
        }
        enabled = false;
    }

    /// <summary>
    /// Resets the index, then takes one of three paths: a null path clears the position target, a
    /// non-empty path waits SpawnDelaySeconds before heading to the first node, and an empty path
    /// finishes at once.
    /// </summary>
    protected void SetPathSpawn(List<GameObject> NewPath)
    {
        enabled = true;

        CurrentNodeIndex = 0;
        CurrentPath = NewPath;
        if (NewPath == null)
        {
            ControlledObject.BroadcastMessage("SetMovementTargetPosition", null);
        }
        else if (CurrentPath.Count > 0)
        {
            Invoke("OnSpawnDelayTime", SpawnDelaySeconds);
        }
        else
        {
            FinishPath();
        }
    }

    /// <summary>
    /// Re-checks the path because SetPathSpawn may have replaced it during the delay.
    /// </summary>
    void OnSpawnDelayTime()
    {
        if (CurrentPath != null && CurrentPath.Count > 0)
        {
            ControlledObject.BroadcastMessage("SetMovementTargetPosition", CurrentPath[0].transform.position);
        }
    }

    protected void SetPathGrid(BuildGridPath newGrid)
    {
        PathGrid = newGrid;
    }

    void HealthDepleted()
    {
        enabled = false;
    }

    /// <summary>
    /// Draws the active detour in the editor as a line from the unit through each point in turn.
    /// </summary>
    void OnDrawGizmos()
    {
        if (SubPath != null && SubPath.Count > 0)
        {
            Gizmos.DrawLine(transform.position, SubPath[0]);
            for (int i = 1; i < SubPath.Count; ++i)
            {
                Gizmos.DrawLine(SubPath[i - 1], SubPath[i]);
            }
        }
    }

    void SetPriorityTarget(GameObject targ)
    {
        Debug.LogWarning("SetPriorityTarget is deprecated.  It is an artifact of when we had walls.");
        PriorityTarget = targ.GetComponent<Attackable>();
    }

    protected void SetAttackTarget(GameObject targ)
    {
        // Outside replay mode, an attack target pulls an interruptible unit toward the target's
        // position; during replay, ReplayTargetSet does the same without the mode check.
        if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && bInterruptibleByTargeting && enabled)
        {
            ControlledObject.BroadcastMessage("SetMovementTargetPosition", targ.transform.position);
        }
    }

    protected void ReplayTargetSet(GameObject targ)
    {
        if (bInterruptibleByTargeting && enabled)
        {
            ControlledObject.BroadcastMessage("SetMovementTargetPosition", targ.transform.position);
        }
    }
}
