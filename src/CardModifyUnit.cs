/*
 * Targets a unit through a child collider: the hit object must have a parent with UnitAttackable,
 * and that parent receives the effect and is passed to CompleteCardUsage.
 */
using UnityEngine;

public class CardModifyUnit : CardBaseUsage
{
    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return obj.transform.parent != null && obj.transform.parent.GetComponent<UnitAttackable>() != null;
    }

    protected override void UseCard(GameObject obj)
    {
        CardInUse = true;
        BroadcastMessage("ApplyCardEffect", obj.transform.parent.gameObject);
        CompleteCardUsage(obj.transform.parent.gameObject);

        PlayGenericUsageSound();
    }
}
