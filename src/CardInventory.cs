/*
 * Keeps the player's card counts in a dictionary keyed by CardInfo, plus two lists of card names:
 * ones revealed but not yet looked at, and ones already examined. GiveCard, ConsumeCard and
 * RemoveTransientCards change the counts and set dirty flags. LateUpdate turns those flags into at
 * most one OnInventoryChange and one OnRevealChange per frame. RevealCard and ExamineCard autosave
 * through the PlayerManager on the same GameObject whenever they change a list. Serialize writes
 * or reads counts by card name together with both lists, and TryPlayCard and IncrementCardsUsed
 * apply a per-battle play limit against CardMaximum.
 */
using System.Linq;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Com.P31.SerializationAssistant;
using UnityEngine.Assertions;

public class CardInventory : MonoBehaviour, ISerializable
{

    /// <summary>
    /// Assigned in Awake, so it is null until then and refers to whichever instance woke last.
    /// </summary>
    public static CardInventory instance;

    /// <summary>
    /// The flags report which kinds of change happened since the last dispatch; ModifyCardStorage
    /// raises it with both false.
    /// </summary>
    public delegate void InventoryChangeEvent(bool gainedCards, bool lostCards);
    public event InventoryChangeEvent OnInventoryChange;
    public delegate void RevealChangeEvent();
    public event RevealChangeEvent OnRevealChange;

    public delegate void MaxCardsUsedEvent();
    public event MaxCardsUsedEvent OnMaxCardsUsed;

    /// <summary>
    /// Inspector hook: when set, Update grants DebugAddCardAmount copies once, saves, and clears
    /// the field.
    /// </summary>
    public CardInfo DebugAddCard;
    public int DebugAddCardAmount = 100;

    /// <summary>
    /// Dirty flags, so that many changes within one frame produce a single notification in
    /// LateUpdate.
    /// </summary>
    private bool bHasGainedCards;
    private bool bHasLostCards;
    private bool bRevealChanged;

    //the thing that player owns
    private Dictionary<CardInfo, int> internalCards = null;

    /// <summary>
    /// RevealCard and ExamineCard keep a name in at most one of these two lists; entries are names,
    /// not CardInfo references.
    /// </summary>
    private IList<string> examinedRevealedCards = new List<string>();
    private IList<string> newRevealedCards = new List<string>();

    /// <summary>
    /// Card frame color modifiers for each card rarity
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public Color[] RarityColor = new Color[]
    {
        Color.white,
        Color.yellow,
        Color.green,
        Color.cyan,
        Color.magenta
    };

    /// <summary>
    /// Card background color modifiers for each card rarity
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public Color[] CardBGColor = new Color[]
    {
        Color.white,
        Color.yellow,
        Color.green,
        Color.cyan,
        Color.magenta
    };

    /// <summary>
    /// Card text color modifiers for each card rarity
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public Color[] CardTextColor = new Color[]
    {
        Color.white,
        Color.yellow,
        Color.green,
        Color.cyan,
        Color.magenta
    };

    /// <summary>
    /// Sprite names of the background gradient images for each card rarity
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public String[] CardRarityBGSpriteName;

    /// <summary>
    /// Card rarity text color modifiers for each card rarity
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public Color[] CardRarityTextColor = new Color[]
    {
        Color.white,
        Color.yellow,
        Color.green,
        Color.cyan,
        Color.magenta
    };

    /// <summary>
    /// Colors of each card rarity's foil sheen
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardRarity))]
    public Color[] CardFoilColor = new Color[]
    {
        Color.white,
        Color.yellow,
        Color.green,
        Color.cyan,
        Color.magenta
    };

    /// <summary>
    /// The card category colors
    /// </summary>
    [EnumArrayAttr(typeof(CardInfo.eCardCategory))]
    public Color[] CardCategoryColor;

    /// <summary>
    /// Incremented by failed ConsumeCard calls and by OverSp, and saved with the inventory.
    /// </summary>
    private int ExtraCards = 0; //used for random debug purposes for tracking an overflow error

    void Awake()
    {
        instance = this;
        
        CardLibrary.ClearCache();
        // The inventory starts empty; a successful load replaces this dictionary.
        internalCards = new Dictionary<CardInfo, int>();
    }

    void Start()
    {
        TutorialManager.instance.OnEndTutorial += HandleOnEndTutorial;
    }

    void HandleOnEndTutorial()
    {
        // The loop ends because each ExamineCard call removes the first name from
        // newRevealedCards, so every new card becomes examined when the tutorial ends.
        while (newRevealedCards.Count > 0)
        {
            ExamineCard(newRevealedCards[0]);
        }
    }

    /// <summary>
    /// Counts copies, not distinct cards. Example: 2 of an attack card and 3 of a defense card give
    /// 2 when bIgnoreDefenseCount is set, otherwise 5. Cards above the player's level are also
    /// skipped when bIgnoreLockedCount is set.
    /// </summary>
    public int NumberOfCards()
    {
        //hacky: iter through to skip defense cards
        int sum = 0;
        IEnumerator<KeyValuePair<CardInfo, int>> it = internalCards.GetEnumerator();
        while (it.MoveNext())
        {
            KeyValuePair<CardInfo, int> curPair = it.Current;
            //skip defense cards
            if (bIgnoreDefenseCount && (curPair.Key.CardCategory == CardInfo.eCardCategory.C_DEFENSE || curPair.Key.CardCategory == CardInfo.eCardCategory.C_ECON || curPair.Key.CardCategory == CardInfo.eCardCategory.C_STRUCTURE))
            {
                continue;
            }
            if (bIgnoreLockedCount && curPair.Key.requiresPlayerLevel > ExperienceManager.Level)
            {
                continue;
            }
            sum += curPair.Value;
        }
        return sum;
    }

    /// <summary>
    /// A live view of the dictionary keys; changing the inventory while enumerating it throws.
    /// </summary>
    public Dictionary<CardInfo, int>.KeyCollection MyCards
    {
        get
        {
            return internalCards.Keys;
        }
    }

    public SortedList<CardInfo, int> MyCardsByName
    {
        get
        {
            // SortedList throws on keys that compare equal, so two owned cards with the same name
            // make this getter fail.
            var toRet = new SortedList<CardInfo, int>(internalCards, new GameObjectByNameComparer());
            return toRet;
        }
    }

    public class GameObjectByNameComparer : IComparer<CardInfo>
    {
        public int Compare(CardInfo A, CardInfo B)
        {
            // string.CompareTo is culture-sensitive, so the order can depend on the current
            // culture.
            return A.name.CompareTo(B.name);
        }
    }

    public List<CardInfo> FindMyCards(Predicate<KeyValuePair<CardInfo, int>> pred)
    {
        List<CardInfo> toRet = new List<CardInfo>();
        foreach (KeyValuePair<CardInfo, int> p in internalCards)
        {
            if (pred(p))
                toRet.Add(p.Key);
        }
        return toRet;
    }

    public SortedList<CardInfo, int> FindMyCards(Predicate<KeyValuePair<CardInfo, int>> pred, IComparer<CardInfo> sort)
    {
        // Same rule as MyCardsByName: the comparer must not rank two matching cards as equal.
        var toRet = new SortedList<CardInfo, int>(sort);
        foreach (KeyValuePair<CardInfo, int> p in internalCards)
        {
            if (pred(p))
                toRet.Add(p.Key, p.Value);
        }
        return toRet;
    }

    void Update()
    {
        if (DebugAddCard != null)
        {
            GiveCard(DebugAddCard, DebugAddCardAmount);
            BroadcastMessage("RefreshCardUI");
            DebugAddCard = null;
            // Saves right away so the debug grant persists.
            gameObject.GetComponent<PlayerManager>().AutoSave();
        }
    }

    void LateUpdate()
    {
        
        if (bHasGainedCards || bHasLostCards)
        {
            // Flags are cleared only when there is a listener; until one subscribes they stay set,
            // and the first LateUpdate after that reports them.
            if (OnInventoryChange != null)
            {
                try
                {
                    int nCards = NumberOfCards();
                    OnInventoryChange(bHasGainedCards, bHasLostCards);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // Cleared even if a handler threw, because the exception is caught and logged
                // above.
                bHasGainedCards = false;
                bHasLostCards = false;
            }

        }

        if (bRevealChanged)
        {
            // Unlike the inventory flags, this one is cleared whether or not anyone listens.
            bRevealChanged = false;
            if (OnRevealChange != null)
            {
                OnRevealChange();
            }
        }
    }

    public int GetCardCount(CardInfo card)
    {
        int num;
        // A card that is not owned counts as 0.
        return internalCards.TryGetValue(card, out num) ? num : 0;
    }

    public void ClearHistory()
    {
        // Touches only the reveal history; counts, flags and the save are left alone.
        newRevealedCards.Clear();
        examinedRevealedCards.Clear();
    }

    public int GiveCard(CardInfo card, int amount = 1)
    {
        int q = 0;
        internalCards.TryGetValue(card, out q);
        // The amount is not checked. Example: holding 2 and giving 3 stores and returns 5.
        q += amount;
        internalCards[card] = q;
        bHasGainedCards = true;
        // Transient cards are never revealed; RemoveTransientCards strips them after a battle.
        if (!card.bIsTransient)
        {
            RevealCard(card);
        }
        return q;
    }

    public void GiveCards(IList<CardInfo> cards)
    {
        foreach (var c in cards)
        {
            GiveCard(c, 1);
        }
    }
        
    /// <summary>
    /// Only checks the limit; the caller must call IncrementCardsUsed after a card is played.
    /// Example: with CardMaximum 3 and 3 already played, 4 &gt; 3 refuses, but only in ATTACKING
    /// mode with bEnableBattleLimit set.
    /// </summary>
    public bool TryPlayCard()
    {
        // not in defense mode and cardmaximum (cards played per turn reached)
        if (bEnableBattleLimit && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING &&
            cardsPlayedInBattle + 1 > CardMaximum)
        {
            return false;
        }

        return true;
    }

    public void IncrementCardsUsed()
    {
        cardsPlayedInBattle++;
        // Fires only when the counter equals the limit exactly, so once until LoadComplete resets
        // the counter.
        if (cardsPlayedInBattle == CardMaximum)
        {
            if (OnMaxCardsUsed != null)
            {
                OnMaxCardsUsed();
            }
        }
    }

    /// <summary>
    /// Consumes a card
    /// </summary>
    /// <param name="card"></param>
    /// <param name="amount"></param>
    /// <returns>Number left after the consumption</returns>
    public int ConsumeCard(CardInfo card, int amount = 1)
    {
        //Because battle mode isn't really in handling an inventory, we have unique mode behavior here.
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
        {
            // During replay the inventory is left unchanged and 1 is returned.
            return 1;
        }

        int q = 0; //number of cards
        if (!internalCards.TryGetValue(card, out q))
        {
            // Before throwing, prints every owned card name to help trace the mismatch.
            foreach (var x in MyCards)
            {
                print(x.name);
            }
            ExtraCards++;
            throw new Exception("Tried to consume card, had none! " + card.name);
        }
        else
        {
            // Example: holding 2 and consuming 3 gives -1 and throws with the dictionary
            // unchanged; consuming 2 gives 0, removes the key, and returns 0.
            q -= amount;
            if (q < 0)
            {
                ExtraCards++;
                
                throw new Exception("Insufficient quantity of card " + card.name);
            }
            else
            {
                if (q == 0)
                {
                    internalCards.Remove(card);
                }
                else
                {
                    internalCards[card] = q;
                }
                bHasLostCards = true;
                return q;
            }
        }
    }

    public bool HasCards(Dictionary<string, int> cards)
    {
        foreach (var kvp in cards)
        {
            // A name the library does not know counts as missing; an empty request returns true.
            CardInfo c = CardLibrary.StringToCardChecked(kvp.Key);
            if (c == null || GetCardCount(c) < kvp.Value) { return false; }
        }
        return true;
    }

    public void RevealCard(CardInfo ci)
    {
        // Each newly revealed name triggers an autosave.
        if (!newRevealedCards.Contains(ci.name) && !examinedRevealedCards.Contains(ci.name)) //can't be new && already examined
        {
            bRevealChanged = true;
            newRevealedCards.Add(ci.name);
            gameObject.GetComponent<PlayerManager>().AutoSave();
        }
    }

    public void ExamineCard(CardInfo ci)
    {
        ExamineCard(ci.name);
    }

    public void ExamineCard(string cardName)
    {
        // Removing first moves the name from new to examined; a name that was never revealed still
        // ends up as examined.
        newRevealedCards.Remove(cardName);
        if (!examinedRevealedCards.Contains(cardName)) //one less new card!
        {
            bRevealChanged = true;
            examinedRevealedCards.Add(cardName);
            gameObject.GetComponent<PlayerManager>().AutoSave();
        }
    }

    public bool CanViewCard(CardInfo ci)
    {
        // A card is viewable once revealed, whether or not it has been examined.
        return
            examinedRevealedCards.Contains(ci.name) || newRevealedCards.Contains(ci.name);
    }

    public bool CardIsNew(CardInfo ci)
    {
        return newRevealedCards.Contains(ci.name);
    }

    public bool HasNewCards()
    {
        return newRevealedCards.Count > 0;
    }

    /// <summary>
    /// There's absolutely no reason for revealed/examined cards to be saved with ISerializable anymore, could be string list. No need to do anything about it.
    /// </summary>
    public bool Serialize(ISerializeContext ctx)
    {
        bool success = true;
        if (ctx.SerializeMode == ESerializeMode.OUT)
        {
            // Writes one integer per owned card, keyed by the card's name.
            foreach (CardInfo c in internalCards.Keys)
            {
                int qty = internalCards[c];
                ctx.SerializeValue(c.name, ref qty);
            }
        }
        else
        {
           
            // On read the history is cleared and both change flags are set, so LateUpdate notifies
            // listeners after the load.
            newRevealedCards.Clear();
            examinedRevealedCards.Clear();
            bHasLostCards = true; //flag that we should update after loading
            bHasGainedCards = true;
            IList<string> names;
            success = ctx.GetNames(out names) && success;
            if (success)
            {
                // The old counts are replaced only after GetNames succeeds; otherwise they stay as
                // they were.
                internalCards = new Dictionary<CardInfo, int>();
                foreach (string key in names)
                {
                    int qty = 0;
                    CardInfo c = CardLibrary.StringToCardChecked(key);

                    if (c == null)
                    {
                        // Unknown names are skipped without marking the load as failed.
                        print("unknown card prefab " + key);
                    }
                    else
                    {
                        if (ctx.SerializeValue<int>(key, ref qty))
                        {
                            internalCards[c] = qty;
                        }
                        else
                        {
                            // A failed read marks the load as failed but the remaining names are
                            // still read.
                            success = false;
                        }
                    }
                }
            }
        }

        // Runs in both directions after the counts; the ref lets a read replace the lists.
        ctx.SerializeList("newCards", ref newRevealedCards);
        ctx.SerializeList("examinedCards", ref examinedRevealedCards);
        ctx.SerializeValue("ExtraCards",ref ExtraCards, false);

        return success;
    }

    public string SerializedName { get { return "CardInventory"; } }

    public bool SerializedDataMissingIsError
    { get { return true; } }

    public bool CanSerializeOut
    { get { return true; } }

    void LoadComplete()
    {
        // Starts every loaded session with no cards played in battle.
        cardsPlayedInBattle = 0;

        // A save with no reveal history reveals every owned card as new, and each reveal
        // autosaves.
        if (newRevealedCards.Count == 0 && examinedRevealedCards.Count == 0)
        {
            CardInfo[] cardArr = MyCards.ToArray();
            for (int i = 0; i < cardArr.Length; i++ )
            {
                RevealCard(cardArr[i]);
            }
        }

		// Raised directly rather than through bRevealChanged, so listeners update in the same
		// call.
		if (OnRevealChange != null)
        {
            OnRevealChange();
        }
        
    }

	/// <summary>
	/// Removes the transient cards.
	/// </summary>
    public void RemoveTransientCards()
    {
        // Both flags are set even if nothing is removed, so listeners are always notified.
        bHasGainedCards = true;
        bHasLostCards = true;
        //using list because can't remove while iterating
        List<CardInfo> toRemove = new List<CardInfo>();
        foreach (CardInfo c in MyCards)
        {
            if (c.bIsTransient)
            {
                toRemove.Add(c);
            }
        }

        // Removal happens in a second pass because a dictionary cannot change while its keys are
        // being enumerated.
        foreach (CardInfo c in toRemove)
        {
            internalCards.Remove(c);
        }
    }


	/// <summary>
	/// Returns the from attack.
	/// </summary>
    void ReturnFromAttack()
    {
        RemoveTransientCards();
    }

	/// <summary>
	/// Returns the from defense.
	/// </summary>
    void ReturnFromDefense()
    {
        // Returning from defense does the same cleanup as returning from attack.
        ReturnFromAttack();
    }

    void DisplayCardInventoryUI()
    {

        GameObject temp = GetComponent<UIPanelReferences>().PanelCardInventoryUI;
        temp.SetActive(true);
        // Opens the inventory panel with the "Shop" argument.
        temp.SendMessage("ShowInventory", "Shop");

        StartCoroutine("CloseBuyBoosters");
    }

    IEnumerator CloseBuyBoosters()
    {
        // Waits one frame before closing the booster panel.
        yield return 0;

        GetComponent<UIPanelReferences>().BuyBoosterUI.GetComponent<PanelBuyBoosters>().ClosePanel();
    }

    public void OverSp(CardInfo info)
    {
        // Ignores its argument and only increments ExtraCards.
        ExtraCards++;
    }

    public bool bEnableInventoryLimit;
    public bool bEnableBattleLimit;
    public bool bIgnoreDefenseCount;
    public bool bIgnoreLockedCount;

    /// <summary>
    /// Compared against CardMaximum by TryPlayCard and IncrementCardsUsed, and reset to 0 in
    /// LoadComplete.
    /// </summary>
    public int cardsPlayedInBattle;

    public int CardMaximum;


    public void ModifyCardStorage(int delta)
    {
		// Only in NORMAL mode; the argument replaces CardMaximum rather than being added to it.
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) 
        {
			this.CardMaximum = delta;
			if (this.OnInventoryChange != null)
			{
				// Raised directly with both flags false, bypassing the dirty flags used by
				// LateUpdate.
				this.OnInventoryChange(false, false);
			}
		}

    }
}
