/*
 * Deactivates its object when CardInventory raises OnMaxCardsUsed. The handler is attached on
 * enable and removed on disable, including the disable that it triggers itself.
 */
using UnityEngine;

public class HideWhenLimitHit : MonoBehaviour
{    
    void OnEnable()
    {
        CardInventory.instance.OnMaxCardsUsed += this.HideOnMax;
    }

    void HideOnMax()
    {
        this.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        CardInventory.instance.OnMaxCardsUsed -= this.HideOnMax;
    }
}
