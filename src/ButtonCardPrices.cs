/*
 * Displays the price of the booster at ProductIndex in PanelBuyBoosters. InitBoosterButtons must
 * run first: it stores the panel, reads the product id, draws the cost and subscribes to price
 * changes. SetCost then reruns when the panel opens, after a purchase, and when this product's
 * price changes.
 */
using UnityEngine;

public class ButtonCardPrices : MonoBehaviour
{
    public int ProductIndex;
    private string ProductId;
    private PanelBuyBoosters boosterPanel;
    
    public UILabel PriceLabel;
    public UISprite PriceIcon;

    void InitBoosterButtons(PanelBuyBoosters inBoosterPanel)
    {
        boosterPanel = inBoosterPanel;
        ProductId = boosterPanel.Boosters[ProductIndex].ProductId;
        SetCost();
        UberNet.OnProductPriceChange += HandleLanritroNetOnProductPriceChange;
    }
    void OnDestroy()
    {
        UberNet.OnProductPriceChange -= HandleLanritroNetOnProductPriceChange;
    }
    void HandleLanritroNetOnProductPriceChange(string productId)
    {
        if (productId == ProductId)
        {
            SetCost();
        }
    }
    void OpenBuyBoosters()
    {
        SetCost();
    }
    void OnFinishBuy()
    {
        SetCost();
    }
    void SetCost()
    {
        // Panel-open or purchase messages that arrive before InitBoosterButtons find no panel and
        // draw nothing.
        if (boosterPanel == null) return;

        ModifyCurrencyParam cost = boosterPanel.Boosters[ProductIndex].Cost;
        // The secondary cost replaces the primary only when it exists, is above zero and the
        // primary cannot be spent.
        if (boosterPanel.Boosters[ProductIndex].SecondaryCost != null && boosterPanel.Boosters[ProductIndex].SecondaryCost.DeltaAmount > 0 && !cost.CanSpend())
        {
            cost = boosterPanel.Boosters[ProductIndex].SecondaryCost;
        }

        PriceLabel.text = cost.DeltaAmount.ToString();

        if (PriceIcon != null)
        {
            PriceIcon.spriteName = GameCurrencyComponent.GetIconString(cost.CurrencyType);
        }
    }
}
