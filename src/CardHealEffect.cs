/*
 * Heals a target by sending it HealPercent with the configured fraction.
 */
using UnityEngine;

public class CardHealEffect : MonoBehaviour
{
    public float fraction;

    private void ApplyCardEffect(GameObject obj)
    {
        obj.SendMessage("HealPercent", fraction);
    }
}
