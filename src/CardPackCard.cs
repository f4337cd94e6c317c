/*
 * Shows a card face during pack opening, hidden behind a blocker until revealed. SetCard stores
 * the card and reveals it at once when there is no blocker; otherwise it starts a rotation tween
 * from a random Z angle. RevealCard fills the UI parts, reapplies any count override and reports
 * CardIsRevealed upward. UICenteredOnChild, driven by a centring UI, reveals and enlarges the
 * centred card, shrinks a card that lost focus, and reveals cards lying left of the centred one.
 */
using UnityEngine;
using System;

public class CardPackCard : CardUIPartsReference
{
    protected void SetCard(CardInfo card)
    {
        tr = GetComponent<TweenRotation>();

        MyCard = card;

        if (BlockerSprite == null)
        {
            RevealCard();
        }
        else if (tr != null)
        {
            // The tween's start angle is randomised between RotationTweenZMin and
            // RotationTweenZMax so hidden cards sit at varied tilts.
            tr.from = new Vector3(0, 0, UnityEngine.Random.Range(RotationTweenZMin, RotationTweenZMax));

            GetComponent<TweenRotation>().Play(false);
        }
    }

    private void SetCardRevealed(CardInfo card)
    {
        MyCard = card;
        RevealCard();
    }

    private void RevealCard()
    {
        bIsRevealed = true;

        UpdateParts(MyCard);

        // A count set before reveal is stored and applied here, because OverrideCount only updates
        // labels once the card is revealed. A negative value means no override.
        if (CountOverride >= 0)
        {
            OverrideCount(CountOverride);
        }

        if (BlockerSprite != null)
        {
            BlockerSprite.SetActive(false);
        }

        SendMessageUpwards("CardIsRevealed", MyCard, SendMessageOptions.DontRequireReceiver);
    }

    public override void OverrideCount(int num)
    {
        CountOverride = num;

        if (bIsRevealed && !bForceNoCardCount)
        {
            if (CardsOwned != null)
            {
                // Example: num 3 shows "x3", while num 1 shows nothing unless
                // bForceAlwaysCardCount is set. The colour follows the card's rarity.
                CardsOwned.text = (num > 1 || bForceAlwaysCardCount) ? "x" + num : string.Empty;
                CardsOwned.color = CardInfo.GetTextColor(MyCard.CardRarity);
            }

            if (CardsOwnedBG != null)
            {
                BroadcastMessage("SetCardCountVis", (num > 1 || bForceAlwaysCardCount) && CardsOwned != null);
            }
        }
    }

    public void UICenteredOnChild(GameObject obj)
    {
        if (obj == gameObject && !bIsScaled)
        {
            if (!bIsRevealed)
            {
                RevealCard();
                BlockerSprite.SetActive(false);
            }

            GetComponent<TweenScale>().Play(true);

            if (tr != null)
            {
                tr.Play(true);
            }

            bIsScaled = true;

            UIWidget[] widgets = GetComponentsInChildren<UIWidget>();

            foreach (UIWidget w in widgets)
            {
                // Raising every widget depth by 5000 draws the enlarged card above its neighbours.
                // Unscale subtracts the same amount, and bIsScaled keeps the two paired so depths
                // do not drift.
                w.depth += 5000;
            }
        }

        if (obj != gameObject && bIsScaled)
        {
            Unscale();
        }

        if (obj != null && !bIsRevealed)
        {
            // A card whose x is less than the centred card's is revealed as the user scrolls past
            // it.
            if (transform.position.x < obj.transform.position.x)
            {
                RevealCard();
                BlockerSprite.SetActive(false);
            }
        }
    }

    private void Unscale()
    {
        if (bIsScaled)
        {
            GetComponent<TweenScale>().Play(false);
            if (tr != null)
            {
                GetComponent<TweenRotation>().Play(false);
            }
            bIsScaled = false;

            UIWidget[] widgets = GetComponentsInChildren<UIWidget>();

            foreach (UIWidget w in widgets)
            {
                w.depth -= 5000;
            }
        }
    }

    private void OnClick()
    {
        SendMessageUpwards("CardClicked", gameObject);
    }

    private bool bIsScaled = false;
    private bool bIsRevealed = false;

    public GameObject BlockerSprite;

    public float RotationTweenZMin;
    public float RotationTweenZMax;
    private float ActualTweenValue;

    public GameObject NumOwnedParent;
    TweenRotation tr;

    public int GetSpecialSortValue()
    {
        return MyCard.SpecialSortValue;
    }

}
