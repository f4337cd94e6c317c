/*
 * Keeps a draggable grid of card widgets, one per distinct CardInfo with a count badge, and
 * forwards card drops to a target object. SetCards rebuilds the whole list. AddCard and RemoveCard
 * change one entry's count and create or destroy its widget. Adding or removing a widget
 * repositions the grid. CanAcceptCard and UseCardOn reach UseTarget through SendMessage with the
 * configured function names.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardScrollList : MonoBehaviour, ICardUITarget
{
    /// <summary>
    /// Pairs one CardInfo with its widget and the number of copies it stands for.
    /// </summary>
    private class CardInstance
    {
        public int count = 0;
        public GameObject uiCard = null;
        public CardInfo cardInfo = null;
    }
    /// <summary>
    /// Sent as the SendMessage argument so the receiver can write retVal back; it stays false
    /// unless the receiver sets it.
    /// </summary>
    public class CanAcceptParam
    {
        public CanAcceptParam(CardBaseUsage inUsage)
        {
            usage = inUsage;
        }

        public CardBaseUsage usage;
        public bool retVal = false;
    }

    public UIGrid Grid = null;
    public UIDraggablePanel DragPanel = null;
    public GameObject CardPrefab = null;
    public GameObject UseTarget = null;
    public string UseFunction;
    public string CanAcceptFunction;

    /// <summary>
    /// The order of this list sets each new widget's depth and z offset, and which card Recenter
    /// centers on.
    /// </summary>
    List<CardInstance> Cards = new List<CardInstance>();

    public int Count
    {
        get { return Cards.Count; }
    }

    public void ClearCards()
    {
        foreach(CardInstance c in Cards)
        {
            // Deactivating first hides the widget at once, before the destroy completes.
            c.uiCard.SetActive(false);
            NGUITools.Destroy(c.uiCard);
        }
        Cards.Clear();

        Grid.Reposition();
    }

    public void SetCards(Dictionary<string, int> cards)
    {
        Dictionary<CardInfo, int> myCards = new Dictionary<CardInfo, int>();
        foreach (KeyValuePair<string, int> card in cards)
        {
            // Names that CardLibrary cannot resolve are dropped; two names that resolve to the
            // same CardInfo make Add throw on the duplicate key.
            CardInfo cardInfo = CardLibrary.StringToCardChecked(card.Key);
            if (cardInfo != null)
            {
                myCards.Add(cardInfo, card.Value);
            }
        }
        SetCards(myCards);
    }
    public void SetCards(Dictionary<CardInfo, int> cards)
    {
        // Rebuilding starts from empty, so earlier counts are discarded rather than merged.
        ClearCards();

        foreach(KeyValuePair<CardInfo, int> c in cards)
        {
            //add the card
            CardInstance cardInst = new CardInstance();
            cardInst.cardInfo = c.Key;
            cardInst.uiCard = CreateUICard(c.Key);
            Cards.Add(cardInst);
            cardInst.count = c.Value;
            cardInst.uiCard.GetComponent<CardUIPartsReference>().OverrideCount(c.Value);                              
        }

        //resize grid
        Grid.Reposition();

        //some force panel needed magic
        Invoke("Recenter", 0.1f);
    }

    /// <summary>
    /// Centers on the first entry and does nothing when the list is empty.
    /// </summary>
    private void Recenter()
    {
        if (Cards.Count > 0)
        {
            Grid.GetComponent<UICenterOnChild>().CenterOnSpecificChild(Cards[0].uiCard);
        }
    }

    public void AddCard(CardInfo card)
    {
        //find the card
        CardInstance inst = Cards.Find(delegate(CardInstance c) { return c.cardInfo == card; });

        //if not found, add new one
        if (inst == null)
        {
            inst = new CardInstance();
            inst.cardInfo = card;
            inst.uiCard = CreateUICard(card);
            Cards.Add(inst);
            inst.count = 1;
            // Repositioning is only needed for a new widget; a count change alone leaves the
            // layout as it is.
            Grid.Reposition();
        }
        else
        {
            inst.count++;
        }

        inst.uiCard.GetComponent<CardUIPartsReference>().OverrideCount(inst.count);
    }

    public void RemoveCard(CardInfo info)
    {
        //find the card
        CardInstance inst = Cards.Find(delegate(CardInstance c) { return c.cardInfo == info; });

        //if found, remove it
        if (inst != null)
        {
            // A card not in the list is ignored. Otherwise the count drops by one, and at zero the
            // widget and entry go away; e.g. count 2 becomes 1 and only the badge updates.
            inst.count--;
            if (inst.count == 0)
            {
                inst.uiCard.SetActive(false);
                NGUITools.Destroy(inst.uiCard);
                Cards.Remove(inst);
                Grid.Reposition();
            }
            else
            {
                inst.uiCard.GetComponent<CardUIPartsReference>().OverrideCount(inst.count);
            }
        }
    }

    GameObject CreateUICard(CardInfo info)
    {
        GameObject card = NGUITools.AddChild(Grid.gameObject, CardPrefab, false);
        card.BroadcastMessage("SetCardRevealed", info);
        // Each new widget gets a z offset of 0.01 per card already present, e.g. z 0.03 with three
        // cards in the list.
        card.transform.Translate(new Vector3(50000.0f, 0.0f, Cards.Count * 0.01f));

        if (card.GetComponent<UIDragPanelContents>() == null)
        {
            card.AddComponent<UIDragPanelContents>();
        }
        card.GetComponent<UIDragPanelContents>().draggablePanel = DragPanel;
        card.collider.enabled = true;

        UIWidget[] widgets = card.GetComponentsInChildren<UIWidget>();
        int baseDepth = NGUITools.CalculateNextDepth(card);
        foreach (UIWidget w in widgets)
        {
            // Depths shift down by the existing card count times the next free depth, so later
            // cards draw below earlier ones; e.g. with baseDepth 5 and two cards present, depth 3
            // becomes 3 - 10 = -7.
            w.depth = -Cards.Count*baseDepth + w.depth;
        }

        return card;
    }

    public int NumCard(CardInfo info)
    {
        //find the card
        CardInstance inst = Cards.Find(delegate(CardInstance c) { return c.cardInfo == info; });
        // Returns 0 for a card not in the list.
        return (inst == null) ? 0 : inst.count;
    }

    public Dictionary<string, int> GetCardStrDict()
    {
        Dictionary<string, int> dict = new Dictionary<string, int>();
        foreach (CardInstance c in Cards)
        {
            // Keys are CardInfo names, so two entries with the same name would make Add throw.
            dict.Add(c.cardInfo.name, c.count);
        }
        return dict;
    }

    public bool CanAcceptCard(CardBaseUsage usage)
    {
        if (UseTarget == null)
        {
            return false;
        }

        // An empty CanAcceptFunction accepts every card, as long as UseTarget is set.
        if (CanAcceptFunction == string.Empty)
        {
            return true;
        }

        CanAcceptParam param = new CanAcceptParam(usage);
        UseTarget.SendMessage(CanAcceptFunction, param);
        // SendMessage calls the receiver synchronously, so retVal can be read right after it
        // returns.
        return param.retVal;
    }

    public void UseCardOn(CardBaseUsage usage)
    {
        if (UseTarget != null)
        {
            UseTarget.SendMessage(UseFunction, usage);
        }
    }

    public void ReportHoverOnUI(CardBaseUsage usage)
    {

    }
}
