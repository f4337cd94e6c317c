/*
 * Describes a card pack: its costs, store product id, and a list of slots that each draw a number
 * of cards by weighted rarity. OpenBoosterPack returns a tutorial-curated list when the pack
 * allows curation and the tutorial is curating. Otherwise each slot appends its random cards to
 * one shared list. The catalog cost properties prefer the store's price for ProductId and fall
 * back to the serialized cost when the catalog or the product is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CardPackInfo : MonoBehaviour
{
    public string DisplayName
    {
        get
        {
            return Localization.instance.Get("CardPack" + name + "Name");
        }
    }

    public ModifyCurrencyParam Cost;
    public ModifyCurrencyParam SecondaryCost;

    public string ProductId;
    public int ExperienceValue;

    public string DescriptionLocKey;
    public bool CanBeCurated;

    public string UpsellLocKey;

    public CardSlot[] Cards;

    public ModifyCurrencyParam CatalogCost
    {
        get
        {
            UberNet.PurchasableItem item;
            if (UberNet.PurchasableItems == null ||
                !UberNet.PurchasableItems.TryGetValue(ProductId, out item))
            {
                return Cost;
            }

            // When the product is listed but has no price in this currency, the result is null
            // rather than the serialized cost, so callers must handle null.
            if (!item.Prices.ContainsKey(UberNet.GetCurrencyCode(Cost.CurrencyType)))
            {
                return null;
            }

            return item.GetCost(Cost.CurrencyType);
        }
    }

    public ModifyCurrencyParam CatalogSecondaryCost
    {
        get
        {
            UberNet.PurchasableItem item;
            if (UberNet.PurchasableItems == null ||
                !UberNet.PurchasableItems.TryGetValue(ProductId, out item))
            {
                return SecondaryCost;
            }

            if (!item.Prices.ContainsKey(UberNet.GetCurrencyCode(SecondaryCost.CurrencyType)))
            {
                return null;
            }

            return item.GetCost(SecondaryCost.CurrencyType);
        }
    }

    public int NumberOfCards()
    {
        int numCards = 0;
        // The total is the sum of slot counts; for example, slots of 5 and 1 give 6.
        foreach (CardSlot slot in Cards)
        {
            numCards += slot.Count;
        }

        return numCards;
    }

    [Serializable]
    public class CardSlot
    {
        [Serializable]
        public class CardOption
        {
            public CardInfo.eCardRarity Rarity;
            public float Weight;
        }

        public int Count;
        public CardOption[] options;

        public void AddCards(List<CardInfo> outCards)
        {
            float weightSum = 0;
            foreach (CardOption option in options)
            {
                weightSum += option.Weight;
            }

            var possibleCardsCache = new Dictionary<CardInfo.eCardRarity, CardInfo[]>();

            for (int i = 0; i < Count; ++i)
            {
                // Example: weights 70, 25 and 5 sum to 100. For a roll of 80, subtracting 70
                // leaves 10 and subtracting 25 gives -15, so the second option's rarity is chosen.
                // If the roll is still above zero after all options, the last option's rarity
                // stands.
                float rarityChoice = Random.Range(0, weightSum);
                CardInfo.eCardRarity chosenRarity = CardInfo.eCardRarity.R_COMMON;

                foreach (CardOption option in options)
                {
                    chosenRarity = option.Rarity;
                    rarityChoice -= option.Weight;
                    if (rarityChoice <= 0.0f)
                    {
                        break;
                    }
                }

                if (!possibleCardsCache.ContainsKey(chosenRarity))
                {
                    // The cache lives for one AddCards call, so each rarity is filtered from the
                    // library at most once per slot. Transient cards are left out by the library's
                    // default.
                    possibleCardsCache[chosenRarity] = CardLibrary.GetAllCardsWithRarity(chosenRarity);
                }

                // The integer Random.Range excludes its upper bound, so the index stays inside the
                // array. If no card has the chosen rarity, indexing the empty array throws.
                int chosenCardId = Random.Range(0, possibleCardsCache[chosenRarity].Length);
                outCards.Add(possibleCardsCache[chosenRarity][chosenCardId]);
            }
        }
    }

    public List<CardInfo> OpenBoosterPack()
    {
        var newCards = new List<CardInfo>();

        if (CanBeCurated && TutorialManager.instance.IsCuratingCardPacks())
        {
            // The curated list replaces the slot draw entirely; the pack's slots are not
            // consulted.
            newCards = TutorialManager.instance.GetCuratedCardPack();
        }
        else
        {       
            foreach (CardSlot slot in Cards)
            {
                slot.AddCards(newCards);
            }
        }

        return newCards;
    }
}
