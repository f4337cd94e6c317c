/*
 * Forwards every object that enters or stays in this trigger to the parent as a DetectedEnemy
 * message, with no filtering.
 */
using UnityEngine;

public class BuilderDetector : MonoBehaviour
{

    void OnTriggerEnter(Collider coll)
    {
        transform.parent.gameObject.SendMessage("DetectedEnemy", coll.gameObject);
    }

    void OnTriggerStay(Collider coll)
    {
        transform.parent.gameObject.SendMessage("DetectedEnemy", coll.gameObject);
    }
}
