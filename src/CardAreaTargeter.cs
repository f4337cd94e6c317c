using UnityEngine;

/* our usage area script is attached to a trigger for a usage area indicating what it will affect */
public class CardAreaTargeter : MonoBehaviour
{
    CardBaseUsage Usage;

    private void SetUsageSource(CardBaseUsage usage)
    {
        Usage = usage;
        // Scales the trigger to the card's range on all three axes, so the area matches
        // Usage.Range.
        transform.localScale = new Vector3(Usage.Range, Usage.Range, Usage.Range);
    }

    void OnTriggerEnter(Collider coll)
    {
        // Usage must have been set by SetUsageSource before any contact arrives.
        Usage.ObjectAddedToArea(coll.gameObject);
    }

    void OnTriggerExit(Collider coll)
    {
        Usage.ObjectRemovedFromArea(coll.gameObject);
    }

    void OnCollisionEnter(Collision coll)
    {
        Usage.ObjectAddedToArea(coll.gameObject);
    }

    void OnCollisionExit(Collision coll)
    {
        Usage.ObjectRemovedFromArea(coll.gameObject);
    }
}
