/*
 * Extends the path follower so that an attack target makes the unit leave its path and chase the
 * target directly. Path updates pause until the target stops being attackable. The component then
 * clears the attack target and resumes the path through ClearMovementTargetPosition.
 */
using UnityEngine;

public class PathFollowerDiveAI : PathFollowerAI
{
    private Attackable DiveTarget;

    /// <summary>
    /// The base Update is skipped while diving, so detour steering does not overwrite the chase.
    /// </summary>
    void Update()
    {
        if (DiveTarget != null && !DiveTarget.IsAttackable())
        {
            ControlledObject.BroadcastMessage("ClearAttackTarget", DiveTarget.gameObject);
            DiveTarget = null;
            ClearMovementTargetPosition();
        }
        if (DiveTarget == null)
        {
            base.Update();
        }
    }

    void SetAttackTarget(GameObject targ)
    {
        if (enabled && PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY)
        {
            SetAttackTargetImpl(targ);
        }
    }

    protected void ReplayTargetSet(GameObject targ)
    {
        if (enabled)
        {
            SetAttackTargetImpl(targ);
        }
    }

    private void SetAttackTargetImpl(GameObject targ)
    {
        DiveTarget = targ.GetComponent<Attackable>();
        // DiveTarget is set first, so a ClearMovementTargetPosition that reaches this component is
        // ignored instead of re-sending a waypoint.
        ControlledObject.BroadcastMessage("ClearMovementTargetPosition");
        ControlledObject.BroadcastMessage("SetMovementTarget", targ);
    }

    /// <summary>
    /// While diving, a cleared position target is ignored so the unit keeps chasing; otherwise the
    /// base path logic applies.
    /// </summary>
    protected void ClearMovementTargetPosition()
    {
        if (DiveTarget == null)
        {
            base.ClearMovementTargetPosition();
        }
    }
}
