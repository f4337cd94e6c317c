/*
 * Replays a targeting change: either a tower picks a unit target or a unit picks a tower target.
 * The change is sent to the weapon object as ReplayTargetSet, or as ClearReplayTarget when the
 * target is missing.
 */
using UnityEngine;

public class ReplayEventTarget : ReplayEvent
{
    public int WeaponId;
    public int TargetId;
    public bool bIsTower;

    public ReplayEventTarget() {         
    }

    public ReplayEventTarget(int weaponId, int targetId, bool isTower) {
        this.WeaponId = weaponId;
        this.TargetId = targetId;
        this.bIsTower = isTower;
    }

    public override bool Fire() {

        if ( bIsTower ) {
            BuildingPlacement tower = GetTower(WeaponId);

            if (tower != null) {
                UnitInfo unit = GetUnit(TargetId);
                // If the target id is non-negative but its unit has not appeared yet, this event
                // is re-queued with ReplayManager so it is retried on a later frame. The tower's
                // target is cleared in the meantime.
                if (unit == null && TargetId >= 0) {
                    ReplayManager.instance.AddAdditionalEvent(this);
                }

                if (unit != null) {
                    tower.BroadcastMessage("ReplayTargetSet", unit.gameObject);
                } else {
                    tower.BroadcastMessage("ClearReplayTarget");
                }
            }
            
        } else {
            UnitInfo unit = GetUnit(WeaponId);

            if (unit != null) {
                BuildingPlacement tower = GetTower(TargetId);
                if (tower != null) {
                    unit.BroadcastMessage("ReplayTargetSet", tower.gameObject);
                } else {
                    unit.BroadcastMessage("ClearReplayTarget");
                }
            }
        }

        // Always reports success, including when the weapon object is missing.
        return true;
    }

    public override bool Serialize(ISerializeContext ctx) {
        bool b = true;
        // Each value is read or written before && b, so one failure does not skip the rest.
        b = base.Serialize(ctx) && b;
        b = ctx.SerializeValue<int>("weapon", ref WeaponId) && b;
        b = ctx.SerializeValue<int>("target", ref TargetId) && b;
        b = ctx.SerializeValue<bool>("tower", ref bIsTower) && b;

        return b;
    }
}
