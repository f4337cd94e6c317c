/*
 * When used on any non-null object, opens the bullseye panel at the card's placement UI position,
 * then runs the base usage and completes the card.
 */
using UnityEngine;

public class CardOpenBullseyeUI : CardBaseUsage
{
    public override bool CanUseOn(GameObject obj, RaycastHit hit)
    {
        return obj != null;
    }

    protected override void UseCard(GameObject obj)
    {
        (GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBullseye.GetComponent<PanelBullseye>() as PanelBullseye).Open( Info.PlacementUIObj.transform.position);   

        base.UseCard(obj);

        CompleteCardUsage(obj);
    }
}
