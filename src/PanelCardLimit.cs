using UnityEngine;

/// <summary>
/// Card-limit indicator of the inventory and the shop: the cards held against CardMaximum, shown
/// only while the inventory limit is enabled.
/// </summary>
public class PanelCardLimit : MonoBehaviour
{
    public UILabel CountLabel;

    /// <summary>
    /// Listens only while enabled, like HideWhenLimitHit; ModifyCardStorage also raises
    /// OnInventoryChange, so a new maximum shows at once.
    /// </summary>
    void OnEnable()
    {
        CardInventory.instance.OnInventoryChange += InventoryChange;
        InventoryChange(false, false);
    }

    void OnDisable()
    {
        CardInventory.instance.OnInventoryChange -= InventoryChange;
    }

    void InventoryChange(bool bGainedCards, bool bLostCards)
    {
        CardInventory inventory = CardInventory.instance;
        CountLabel.enabled = inventory.bEnableInventoryLimit;
        CountLabel.text = inventory.NumberOfCards() + "/" + inventory.CardMaximum;
    }
}
