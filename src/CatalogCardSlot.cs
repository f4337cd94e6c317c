/*
 * Shows one catalog slot for a card: its image, owned count, a new badge, and either the revealed
 * content or a blocker. A level requirement is added when the card is viewable but its level is
 * not met. SetCard assigns the card and redraws from the Player's CardInventory, and ClearCard
 * empties the slot and turns its collider off. Clicking a revealed card sends ShowCardInfo upward
 * and hides the new badge.
 */
using UnityEngine;

public class CatalogCardSlot : MonoBehaviour
{
    public UISprite CardImage;
    public GameObject NewBadge;

    public UILabel CountLabel;

    public GameObject Blocker;
    public GameObject ShowWhenRevealed;

    public GameObject RequiredLevel;
    public UILabel LevelLabel;

    CardInfo MyCard = null;

    private void SetCard(CardInfo card)
    {
        MyCard = card;
        UpdateAllCards();
    }

    private void SetRevealed(bool bRevealed)
    {
        ShowWhenRevealed.SetActive(bRevealed);
        Blocker.SetActive(!bRevealed);
        // The collider stays on for hidden cards too; OnClick checks the blocker before acting.
        collider.enabled = true;
    }
    private void ClearCard()
    {
        Blocker.SetActive(false);
        ShowWhenRevealed.SetActive(false);
        collider.enabled = false;
        MyCard = null;
        RequiredLevel.SetActive(false);
    }

    void OnClick()
    {
        if(MyCard != null && !Blocker.activeSelf)
        {
            SendMessageUpwards("ShowCardInfo", MyCard);
            if(NewBadge.activeSelf)
            {
                NewBadge.SetActive(false);
            }
        }
    }

    void UpdateAllCards()
    {
        if (MyCard != null)
        {
            CardInventory inv = GameObject.Find("Player").GetComponent<CardInventory>();
            CardImage.spriteName = MyCard.CardImageName;
            CountLabel.text = inv.GetCardCount(MyCard).ToString();

            SetRevealed(inv.CanViewCard(MyCard));

            NewBadge.SetActive(inv.CardIsNew(MyCard));

            RequiredLevel.SetActive(!MyCard.MeetsLevelRequirement && inv.CanViewCard(MyCard));

            if (!MyCard.MeetsLevelRequirement && inv.CanViewCard(MyCard))
            {
                // The required level is shown plus one, so requiresPlayerLevel 9 displays 10.
                LevelLabel.text = (MyCard.requiresPlayerLevel + 1).ToString();
            }
        }
    }
}
