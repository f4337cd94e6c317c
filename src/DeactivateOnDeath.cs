/*
 * Turns the whole object off when HealthDepleted is called on it.
 */
using UnityEngine;

public class DeactivateOnDeath : MonoBehaviour
{
    void HealthDepleted()
    {
        gameObject.active = false;
    }
}
