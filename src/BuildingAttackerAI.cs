/*
 * Picks the nearest attackable object among the tagged candidates and broadcasts it to the
 * controlled object as both its attack target and its movement target. Candidates are gathered
 * once in Start by tag, so objects tagged later are never considered. Each frame it searches only
 * while no target is held. It drops the current target once its Attackable reports it can no
 * longer be attacked, and tells the controlled object to clear it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingAttackerAI : MonoBehaviour {
    public string[] AttackableTags;
    public GameObject ControlledObject;
    private List<GameObject> Targets;
    private GameObject CurrentTarget;
    private Attackable CurrentAttackableComp;

    private void Start()
    {
        Targets = new List<GameObject>();

        for (int i = 0; i < AttackableTags.Length; ++i)
        {
            Targets.AddRange(GameObject.FindGameObjectsWithTag(AttackableTags[i]));
        }
    }

    private void Update()
    {
        if (CurrentTarget == null)
        {
            // find a new target
            GameObject NewTarget = null;
            // A large sentinel lets the first valid candidate win; squared distances are enough
            // because only their ordering matters.
            float ClosestDistSqr = 1e9f;
            foreach (GameObject CurrObjective in Targets)
            {
                if (IsValidTarget(CurrObjective))
                {
                    float DistSqr = (CurrObjective.transform.position - transform.position).sqrMagnitude;
                    if (DistSqr < ClosestDistSqr)
                    {
                        NewTarget = CurrObjective;
                        ClosestDistSqr = DistSqr;
                    }
                }
            }
            if (NewTarget != null)
            {
                CurrentTarget = NewTarget;
                // Cached so the per-frame check skips GetComponent; IsValidTarget has already
                // confirmed the component exists.
                CurrentAttackableComp = NewTarget.GetComponent<Attackable>();
                ControlledObject.BroadcastMessage("SetAttackTarget", CurrentTarget);
                ControlledObject.BroadcastMessage("SetMovementTarget", CurrentTarget);
            }
        }
        else if (!CurrentAttackableComp.IsAttackable())
        {
            // we cannot attack our current target
            ControlledObject.BroadcastMessage("ClearAIAttackTarget", CurrentTarget);
            CurrentTarget = null;
            CurrentAttackableComp = null;
        }
    }

    /// <summary>
    /// Clearing the held target makes the next Update search again; the argument is ignored.
    /// </summary>
    void ClearAttackTarget(GameObject targ)
    {
        CurrentTarget = null;
        CurrentAttackableComp = null;
    }
    void ClearAIAttackTarget(GameObject targ)
    {
        ClearAttackTarget(targ);
    }

    /// <summary>
    /// Destroyed objects compare equal to null in Unity, so targets removed since Start are skipped
    /// here.
    /// </summary>
    protected virtual bool IsValidTarget(GameObject g)
    {
        if (g == null)
            return false;
        Attackable attackableComponent = g.GetComponent<Attackable>();
        if (attackableComponent == null)
            return false;
        return attackableComponent.IsAttackable();
    }
    
    void HealthDepleted()
    {
        enabled = false;
    }
}
