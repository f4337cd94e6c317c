using UnityEngine;

public class CardAccelerateConstruction : CardBaseUsage
{
    public int Seconds;

    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        //check to see if the object is a structure that is being constructed
        BuildingUpgrade bUpgrade = obj.GetComponent<BuildingUpgrade>();
        // Only buildings with active work can be targeted; anything without a BuildingUpgrade is
        // refused.
        if (bUpgrade != null && bUpgrade.IsBeingWorkedOn())
        {
            return true;
        }
        else
            return false;
    }

    protected override void UseCard(GameObject obj)
    {
        // Marks the card as busy before any early exit, so the fail and complete paths both run
        // with it set.
        CardInUse = true;
        Task taskToAccelerate;
        Construction constToAccelerate = obj.GetComponent<Construction>();
        BuildingUpgrade bUpgrade = obj.GetComponent<BuildingUpgrade>();

        // Assumes a Construction component exists. The construction task is preferred over an
        // upgrade task.
        if ( constToAccelerate.IsConstructing() )
        {
            taskToAccelerate = constToAccelerate.GetTask();
        }
        else
        {
            taskToAccelerate = bUpgrade.GetTask();
        }

        //check if we got a valid task, if not, then return out of hte script
        if (taskToAccelerate == null)
        {
            FailCardUsage(obj);
            return;
        }

        //make it faster right here
        taskToAccelerate.AdjustTime(-Seconds);
        CompleteCardUsage(obj);
        // Saves right after use so the spent card and the shortened task are kept together.
        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
    }
}
