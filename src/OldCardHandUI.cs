/*
 * Shows the player's cards as a paged hand of UI objects, filtered by a row of category tabs.
 * Start connects to the inventory and calls SetCategories. SetCategories rebuilds the tab buttons
 * and then the card page through CreateCardsInCategoryEx. That method takes cards from the
 * inventory or, in library mode, from the whole library, sorts them with CardSort and instantiates
 * only the slice for currentPage, keeping later cards in extraCards. Paging handlers slide the old
 * page out inside a temporary container while the new page slides in from the other side.
 * InventoryChange keeps the shown page in step with the inventory.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class OldCardHandUI : MonoBehaviour, ICardHandUI
{
    private GameObject goHandUI;
    /// <summary>
    /// Card UI objects on the page now shown, in display order. Paging code clears this list before
    /// a rebuild, so cards already handed to a slide-out container are not destroyed by that
    /// rebuild.
    /// </summary>
    private List<GameObject> lCurCards = new List<GameObject>();
    private List<GameObject> lCategories;
    private CardInventory ciCardInv;
    private CardUIReference cRefs;
	/// <summary>
	/// Selected category tab. It is set to the first tab created while none is held, and replaced
	/// whenever a tab button is passed to CreateCardsInCategoryEx.
	/// </summary>
	private GameObject goCurCat;
	private GameObject goPlayer;
	/// <summary>
	/// Cards that sorted after the end of the current page, in order. InventoryChange takes from
	/// its head to refill the page when a shown card runs out.
	/// </summary>
	private List<CardInfo> extraCards = new List<CardInfo>();

    private List<GameObject> lCurCats = new List<GameObject>();

    private CardInfo.eCardCategory[] eccCategories;
    /// <summary>
    /// Categories the last page build drew cards from: the single selected category, or the whole
    /// tab set when C_ALL is selected. Count changes for cards outside it are ignored.
    /// </summary>
    private CardInfo.eCardCategory[] currentCategories;

	/// <summary>
	/// Idle card instances per card prefab. The map is created in Start, so AddIdleUI needs Start
	/// to have run first.
	/// </summary>
	Dictionary<GameObject, List<GameObject>> internalCardPrefabToIdleInstanceMap;
	public Dictionary<GameObject, List<GameObject>> CardPrefabToIdleInstanceMap {
		get { return internalCardPrefabToIdleInstanceMap; }
		protected set { internalCardPrefabToIdleInstanceMap = value; }
	}

    /// <summary>
    /// Zero-based page index. Page p shows sorted cards p*CardsPerPage up to, but not including,
    /// (p+1)*CardsPerPage.
    /// </summary>
    private int currentPage = 0;
    public int CardsPerPage = 5;
    private List<GameObject> pageIndicators = new List<GameObject>();
    /// <summary>
    /// Number of page indicators shown. This is 0 when everything fits on one page.
    /// </summary>
    private int NumPages = 0;

    /// <summary>
    /// The mode flags and singleton are stored on CardHandUI, so this class reads and writes the
    /// same shared state as any other code using CardHandUI.
    /// </summary>
    public static bool bIsWorldMode {
        get { return CardHandUI.bIsWorldMode; }
        set { CardHandUI.bIsWorldMode = value; }
    }

    public static bool bIsLibraryMode {
        get { return CardHandUI.bIsLibraryMode; }
        set { CardHandUI.bIsLibraryMode = value; }
    }

    public static ICardHandUI instance {
        get { return CardHandUI.instance; }
        set { CardHandUI.instance = value; }
    }

    void Awake() {
        // Registering in Awake makes the instance available before any Start runs.
        instance = this;
    }

    // Use this for initialization
    void Start () {
		CardPrefabToIdleInstanceMap = new Dictionary<GameObject, List<GameObject>>();

        UIPanelReferences pReferences = GetComponent<UIPanelReferences>();
        ciCardInv = GetComponent<CardInventory>();
        // From here on, InventoryChange runs on every inventory change.
        ciCardInv.OnInventoryChange += InventoryChange;

        goHandUI = pReferences.PanelCardHandUI;
        cRefs = goHandUI.GetComponent<CardUIReference>();
        // Building the tabs needs cRefs, so this call must come after the references are fetched.
        SetCategories(CardInfo.BaseCategories);

        // Points both page buttons at this object so their messages reach this object's handlers.
        cRefs.NextPageButton.target = gameObject;
        cRefs.PrevPageButton.target = gameObject;
        cRefs.NextPageButton.GetComponent<UIButton>().defaultColor = Color.white;
        cRefs.PrevPageButton.GetComponent<UIButton>().defaultColor = Color.white;
    }

    void OnDestroy() {
        // Clears the shared instance only if no other hand UI has replaced it since.
        if(OldCardHandUI.instance == this) {
            OldCardHandUI.instance = null;
        }
    }

    void SetCategories(CardInfo.eCardCategory[] cats) {
        // This compares array references, not contents. Passing the same static array again keeps
        // the page, while any other array, even one with equal contents, returns to page 0.
        if(eccCategories != cats) {
            currentPage = 0;
        }
        eccCategories = cats;
        CreateCategories();

        CreateCardsInCategory(goCurCat);
    }

    void CreateCategories() {
        // Old tabs are deactivated before being destroyed, which hides them right away.
        foreach(GameObject go in lCurCats) {
            go.SetActive(false);
            NGUITools.Destroy(go);
        }
        lCurCats.Clear();

        foreach(CardInfo.eCardCategory cat in eccCategories) {
            CardInfo.eCardCategory tempCat = cat;
            CreateCategory(cat, System.Array.Exists<CardInfo.eCardCategory>(eccCategories, delegate(CardInfo.eCardCategory a) { return a == tempCat; }));
        }
        // If the grid still reports repositionNow after Reposition, the centering pass is delayed
        // by a short Invoke. Otherwise it runs at once.
        cRefs.CategoryGrid.GetComponent<UIGrid>().Reposition();
        if(cRefs.CategoryGrid.GetComponent<UIGrid>().repositionNow) {
            Invoke("FixupCategories", 0.001f);
        } else {
            FixupCategories();
        }
    }

    /// <summary>
    /// Centers the tab row by shifting each tab left by half the row width, plus half the first
    /// tab's collider width. Example: cellWidth 100, 4 tabs and collider width 80 give 100*4/-2 +
    /// 40 = -160 added to every tab's x. Each tab's enabled state is refreshed as well.
    /// </summary>
    void FixupCategories() {
        if(lCurCats.Count > 0) {
            float totalWidth = cRefs.CategoryGrid.GetComponent<UIGrid>().cellWidth * lCurCats.Count / -2.0f;

            totalWidth += lCurCats[0].GetComponent<BoxCollider>().size.x / 2.0f;
            foreach(GameObject go in lCurCats) {
                Vector3 v3Pos = go.transform.localPosition;
                v3Pos.x += totalWidth;
                go.transform.localPosition = v3Pos;
                SetCategoryEnable(go);
            }
        }
    }

    void CreateCategory(CardInfo.eCardCategory cat, bool bEnabledBG) {
        // The new tab's category, icon, centering target and click target are all set here. Clicks
        // and centering notices go to this object.
        GameObject goNewBtn = NGUITools.AddChild(cRefs.CategoryGrid, cRefs.CategoryPrefab, false);
        lCurCats.Add(goNewBtn);
        goNewBtn.GetComponent<CardUICategoryReference>().Category = cat;
        goNewBtn.GetComponent<CardUICategoryReference>().CatIcon.spriteName = CardInfo.GetCategoryIconName(cat);

        goNewBtn.GetComponent<NotifyCentered>().Target = gameObject;
        goNewBtn.GetComponent<UIButtonMessage>().target = gameObject;
		// Only the first tab created while no tab is selected becomes the selection.
		if(goCurCat == null) {
			goCurCat = goNewBtn;
		}

        // bEnabledBG is passed on as SetBGEnabled to the tab and its children.
        goNewBtn.BroadcastMessage("SetBGEnabled", bEnabledBG);
    }

    /// <summary>
    /// The C_ALL tab is always enabled. Any other tab is enabled only if at least one card of its
    /// category is in the inventory, or in the full library when in library mode.
    /// </summary>
    void SetCategoryEnable(GameObject btn) {
        CardInfo.eCardCategory cat = btn.GetComponent<CardUICategoryReference>().Category;

        bool bFilled = true;
        if(cat != CardInfo.eCardCategory.C_ALL) {
            if(!bIsLibraryMode) {
                if(ciCardInv.FindMyCards(delegate(KeyValuePair<CardInfo, int> c) { return c.Key.CardCategory == cat; }).Count == 0) {
                    bFilled = false;
                }
            } else {
                if(!System.Array.Exists<CardInfo>(CardLibrary.AllCards, delegate(CardInfo c) { return c.CardCategory == cat; })) {
                    bFilled = false;
                }
            }
        }

        btn.GetComponent<UIButton>().isEnabled = bFilled;
    }

    void CreateCardsInCategory(GameObject btn) {
        CreateCardsInCategoryEx(btn);
    }

    /// <summary>
    /// Rebuilds the visible page for btn's category. When card use mode is off or the card grid is
    /// inactive, it returns early and leaves the existing cards untouched.
    /// </summary>
    void CreateCardsInCategoryEx(GameObject btn, Vector3 sourceOffset = default(Vector3)) {
        if(!CardBaseUsage.bCardUseMode) {
            return;
        }

        if(!cRefs.CardGrid.activeInHierarchy) {
            return;
        }

        // A null button means "keep the current tab", and its category is used for this build,
        // falling back to C_ALL when no tab exists yet.
        goCurCat = (btn != null) ? btn : goCurCat;
        CardInfo.eCardCategory cat = (goCurCat != null) ? goCurCat.GetComponent<CardUICategoryReference>().Category : CardInfo.eCardCategory.C_ALL;

        // Cards held in a slide-out container are not in lCurCards at this point, so only the
        // cards of the page being replaced are destroyed here.
        foreach(GameObject go in lCurCards) {
            if(go != null) {
                go.SetActive(false);
                NGUITools.Destroy(go);
            }
        }
        lCurCards.Clear();
        extraCards.Clear();

        IList<CardInfo> lToGo;
		CardInfo.eCardCategory[] categoriesToUse;
        // C_ALL expands to every category in the current set. Any C_ALL entry inside that set is
        // skipped below, so only real categories supply cards.
        if(cat == CardInfo.eCardCategory.C_ALL) {
			categoriesToUse = eccCategories;
		} else {
			categoriesToUse = new CardInfo.eCardCategory[]{cat};
		}
        currentCategories = categoriesToUse;

        // count runs over every card in every used category, across all pages, so it ends as the
        // total. Example: with CardsPerPage 5 and currentPage 2, the window is cards 10 to 14, and
        // card 15 onward goes to extraCards.
        int count = 0;
        int ccPage = currentPage * CardsPerPage;
        int ccPageEnd = ccPage + CardsPerPage;

        foreach(CardInfo.eCardCategory ct in categoriesToUse) {
            if(ct == CardInfo.eCardCategory.C_ALL) {
                continue;
            }

            if(!bIsLibraryMode) {
                List<CardInfo> myCards = ciCardInv.FindMyCards(delegate(KeyValuePair<CardInfo, int> c) { return c.Key.CardCategory == ct; });
                myCards.Sort(new CardSort());
                lToGo = myCards;
            } else {
                CardInfo[] cardLib = System.Array.FindAll<CardInfo>(CardLibrary.AllCards, delegate(CardInfo c) { return c.CardCategory == ct; });
                System.Array.Sort(cardLib, new CardSort());
                lToGo = cardLib;
            }
            
            // Cards before the window are only counted, cards inside it are instantiated, and
            // cards after it are kept in extraCards.
            foreach(CardInfo cc in lToGo) {
                if(count >= ccPage) {
                    if(count < ccPageEnd) {
                        CreateCardUI(cc);
                    } else {
                        extraCards.Add(cc);
                    }
                }
                count++;
            }
        }

        // Next is enabled only if some card lies beyond this page. For example, 12 cards on page 1
        // (window 5 to 9) gives 12 > 10, so next is enabled.
        cRefs.NextPageButton.GetComponent<UIButton>().isEnabled = count > ccPageEnd;
        cRefs.PrevPageButton.GetComponent<UIButton>().isEnabled = currentPage > 0;
        cRefs.CardGrid.GetComponent<UIGrid>().Reposition();
        // A nonzero offset means the page was reached by paging. The new cards are gathered into a
        // container, pushed out by the offset and eased back to where the grid placed them over
        // 0.3 seconds. TransferFromContainer then returns them to the grid.
        if(sourceOffset != Vector3.zero) {
            GameObject goContainer = MoveCardsToContainer();

            Vector3 v3Old = goContainer.transform.localPosition;
            goContainer.transform.localPosition += sourceOffset;

            TweenPosition tw = TweenPosition.Begin(goContainer, 0.3f, v3Old);
            tw.callWhenFinished = "TransferFromContainer";
            tw.eventReceiver = gameObject;
            tw.method = UITweener.Method.EaseOut;
        }

        // Page count by integer division. With 5 per page, 12 cards give 11/5+1 = 3 pages and 5
        // cards give 1. 0 cards also give 1, since C# division truncates -1/5 to 0. A single page
        // becomes 0 indicators.
        int iNewPages = ((count - 1) / CardsPerPage) + 1;
        //NOTE: 1 page is considered to need 0 page indicators off to the side
        if(iNewPages == 1) {
            iNewPages = 0;
        }
        // Indicators are rebuilt only when the page count changes.
        if(NumPages != iNewPages) {
            CreatePageIndicators(iNewPages);
        }

        if(pageIndicators.Count > 0 && currentPage < pageIndicators.Count) {
            pageIndicators[currentPage].GetComponent<UICheckbox>().isChecked = true;
        }

        //Correct for removed page if the last card was discarded on the last page
        if(ccPage >= count && currentPage > 0) {
            OnPrevPage(null);
        }
    }

    /// <summary>
    /// Instantiates a card prefab under the card grid and adds it to lCurCards. Both its hand and
    /// placement parts are refreshed from the copy's CardBaseUsage.PrefabInfo. A missing
    /// CardUIPartsReference only logs.
    /// </summary>
    void CreateCardUI(CardInfo ci) {
        GameObject goCard = NGUITools.AddChild(cRefs.CardGrid, ci.gameObject, false);
        goCard.name = ci.gameObject.name;

        goCard.SetActive(true);
        //Card UI Item
        goCard.BroadcastMessage("CreateUIObjects");

        lCurCards.Add(goCard);
        // Prefixes the name with the card's 1-based position on the page. For example, the third
        // card gets "3" before the prefab name.
        goCard.gameObject.name = lCurCards.Count + goCard.gameObject.name;

		goCard.SendMessage("SetPrefab", ci.gameObject);
        //Child script
        CardInfo newInfo = goCard.GetComponent<CardInfo>();
        CardInfo oldInfo = goCard.GetComponent<CardBaseUsage>().PrefabInfo;
        CardUIPartsReference curCardUIParts = newInfo.HandUIObj.GetComponent<CardUIPartsReference>();
        if(curCardUIParts != null) {
            curCardUIParts.UpdateParts(oldInfo);
        } else {
            Debug.Log("ERROR: Card: " + goCard + " HandUIObject doesn't have CardUIPartsReference Component on it.");
        }
        curCardUIParts = newInfo.PlacementUIObj.GetComponent<CardUIPartsReference>();
        if(curCardUIParts != null) {
            curCardUIParts.UpdateParts(oldInfo);
        } else {
            Debug.Log("ERROR: Card: " + goCard + " PlacementUIObj doesn't have CardUIPartsReference Component on it.");
        }
    }

    void RefreshCardUI() {
        CreateCardsInCategory(goCurCat);
    }

	void ApplyCardLostInfo(Dictionary<CardInfo, int> cards) {
		ApplyCardDeltaInfo(cards, true);
	}

	/// <summary>
	/// Forwards each card's count change to the shown cards. Lost counts are negated, so losing 2
	/// becomes -2.
	/// </summary>
	void ApplyCardDeltaInfo(Dictionary<CardInfo, int> cards, bool bNegate) {
		foreach(KeyValuePair<CardInfo, int> kvp in cards) {
			ApplyCardDeltaInternal(kvp.Key, bNegate ? -kvp.Value : kvp.Value);
		}
	}

	void ApplyCardLostStr(Dictionary<string, int> cards) {
		ApplyCardDeltaStr(cards, true);
	}
	
	/// <summary>
	/// Works like ApplyCardDeltaInfo, but looks up each card by its string key through
	/// CardLibrary.StringToCardChecked.
	/// </summary>
	void ApplyCardDeltaStr(Dictionary<string, int> cards, bool bNegate) {
		foreach(KeyValuePair<string, int> kvp in cards) {
			ApplyCardDeltaInternal(CardLibrary.StringToCardChecked(kvp.Key), bNegate ? -kvp.Value : kvp.Value);
		}
	}

	/// <summary>
	/// Skips null cards, zero changes and cards whose category was not used in the last page build.
	/// Everything else is broadcast as CardCountChanged to every object under the card grid.
	/// </summary>
	void ApplyCardDeltaInternal(CardInfo info, int amount) {
		if(info != null && amount != 0 && ((ICollection<CardInfo.eCardCategory>)currentCategories).Contains(info.CardCategory)) {
			cRefs.CardGrid.BroadcastMessage("CardCountChanged", new KeyValuePair<CardInfo, int>(info, amount));
		}
	}

	void LoadComplete() {
        RefreshCardUI();
    }

    void StartAttack() {
        // Switching between the attack and base sets passes a different array, so SetCategories
        // returns to page 0.
        SetCategories(CardInfo.AttackCategories);
    }

    void EndAttack() {
        SetCategories(CardInfo.BaseCategories);
    }

    /// <summary>
    /// The page is rebuilt, in the selected tab, only when the library flag actually changes.
    /// </summary>
    void SetHandLibraryMode(bool bLibraryMode) {
        if(bLibraryMode != bIsLibraryMode) {
            bIsLibraryMode = bLibraryMode;
            CreateCardsInCategory(null);
        }
    }

    /// <summary>
    /// Outside world mode every category is offered. In world mode the set follows the game mode.
    /// Any game mode other than NORMAL or ATTACKING gets an empty set, which builds no tabs and no
    /// cards.
    /// </summary>
    void SetHandWorldMode(bool bWorldMode) {
        bIsWorldMode = bWorldMode;
        if(!bIsWorldMode) {
            SetCategories(CardInfo.AllCategories);
        } else if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
            SetCategories(CardInfo.BaseCategories);
        } else if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) {
            SetCategories(CardInfo.AttackCategories);
        } else {
            SetCategories(new CardInfo.eCardCategory[]{});
        }
    }

    private void EnableHand(bool bEnable) {
        goHandUI.BroadcastMessage("SetHandEnabled", bEnable);
    }

    /// <summary>
    /// Orders cards by category, then rarity, then object name.
    /// </summary>
    public class CardSort : IComparer<CardInfo> {
        public CardSort() {
        }

        public int Compare(CardInfo x, CardInfo y) {
            int retVal = x.CardCategory.CompareTo(y.CardCategory);
            if(retVal != 0) {
                return retVal;
            }

            retVal = x.CardRarity.CompareTo(y.CardRarity);
            if(retVal != 0) {
                return retVal;
            }

            //Default to sort by name
            retVal = x.name.CompareTo(y.name);
            return retVal;
        }
    }

    /// <summary>
    /// Parents the current cards to a new object under OldCardContainer, at zero offset and unit
    /// scale, so they move as one. lCurCards still lists them, and callers clear it when the cards
    /// are leaving.
    /// </summary>
    GameObject MoveCardsToContainer() {
        GameObject container = new GameObject();

        container.transform.parent = cRefs.OldCardContainer.transform;
        container.transform.localPosition = new Vector3(0, 0, 0);
        container.transform.localScale = new Vector3(1, 1, 1);
        foreach(GameObject go in lCurCards) {
            if(go != null) {
                go.transform.parent = container.transform;
            }
        }

        return container;
    }

    /// <summary>
    /// The old page slides 1024 units left in 0.3 seconds and is removed by DestroyContainer when
    /// done. The next page is built and slides in from the right. currentPage is raised before the
    /// build so the new window is used.
    /// </summary>
    void OnNextPage(GameObject button) {
        GameObject container = MoveCardsToContainer();

        lCurCards.Clear();
        Vector3 slideTo = new Vector3(-1024.0f, 0.0f, 0.0f);
        TweenPosition tw = TweenPosition.Begin(container, 0.3f, slideTo);
        tw.method = UITweener.Method.Linear;
        tw.callWhenFinished = "DestroyContainer";
        tw.eventReceiver = gameObject;
        ++currentPage;

        CreateCardsInCategoryEx(goCurCat, new Vector3(1024.0f, 0.0f, 0.0f));

    }

    /// <summary>
    /// Mirror of OnNextPage. The page is clamped at 0, so a call on page 0 rebuilds page 0.
    /// CreateCardsInCategoryEx and InventoryChange also call this to step back once a page runs
    /// empty.
    /// </summary>
    void OnPrevPage(GameObject button) {
        GameObject container = MoveCardsToContainer();

        lCurCards.Clear();
        Vector3 slideTo = new Vector3(1024.0f, 0.0f, 0.0f);
        TweenPosition tw = TweenPosition.Begin(container, 0.3f, slideTo);
        tw.method = UITweener.Method.Linear;
        tw.callWhenFinished = "DestroyContainer";
        tw.eventReceiver = gameObject;
        --currentPage;
        if(currentPage < 0) {
            currentPage = 0;
        }

        CreateCardsInCategoryEx(goCurCat, new Vector3(-1024.0f, 0.0f, 0.0f));
    }

    /// <summary>
    /// Tween finish callback. It removes the container together with the cards still in it.
    /// </summary>
    void DestroyContainer(UITweener tw) {
        tw.gameObject.SetActive(false);
        NGUITools.Destroy(tw.gameObject);
    }

    /// <summary>
    /// Walks children from last to first because reparenting removes each child from the
    /// container's list. The container is removed once it is empty.
    /// </summary>
    void TransferFromContainer(UITweener tw) {
        for(int i = tw.transform.childCount - 1; i >= 0; --i) {
            Transform child = tw.transform.GetChild(i);
            child.parent = cRefs.CardGrid.transform;
        }

        tw.gameObject.SetActive(false);
        NGUITools.Destroy(tw.gameObject);

    }

    /// <summary>
    /// Replaces the indicators with newNumPages checkboxes that share one radio root, so only one
    /// is checked at a time. The row is centered by shifting each indicator left by half the total
    /// width; for example, 3 indicators with cellWidth 20 shift by -30.
    /// </summary>
    private void CreatePageIndicators(int newNumPages) {
        foreach(GameObject go in pageIndicators) {
            go.SetActive(false);
            NGUITools.Destroy(go);
        }
        pageIndicators.Clear();

        for(int i = 0; i < newNumPages; ++i) {
            GameObject go = NGUITools.AddChild(cRefs.PageButtonContainer, cRefs.PageButtonPrefab, false);
            go.GetComponent<UICheckbox>().radioButtonRoot = cRefs.PageButtonContainer.transform;
            go.GetComponent<UICheckbox>().eventReceiver = gameObject;

            pageIndicators.Add(go);
        }

        UIGrid ui = cRefs.PageButtonContainer.GetComponent<UIGrid>();

        ui.Reposition();
        float totalWidth = ui.cellWidth * pageIndicators.Count / -2.0f;

        foreach(GameObject go in pageIndicators) {
            Vector3 v3Pos = go.transform.localPosition;
            v3Pos.x += totalWidth;
            go.transform.localPosition = v3Pos;
        }

        NumPages = newNumPages;
    }

    /// <summary>
    /// Handles a checked indicator. A check on the page already shown does nothing. Otherwise the
    /// view slides toward the chosen page, as OnNextPage or OnPrevPage do, and can jump any number
    /// of pages.
    /// </summary>
    void OnPageEvent(bool mChecked) {
        if(mChecked) {
            int index = pageIndicators.FindIndex(delegate(GameObject i) {
                return i == UICheckbox.current.gameObject;
            });

            if(index >= 0 && index != currentPage) {
                if(index > currentPage) {
                    GameObject container = MoveCardsToContainer();

                    lCurCards.Clear();
                    Vector3 slideTo = new Vector3(-1024.0f, 0.0f, 0.0f);
                    TweenPosition tw = TweenPosition.Begin(container, 0.3f, slideTo);
                    tw.method = UITweener.Method.Linear;
                    tw.callWhenFinished = "DestroyContainer";
                    tw.eventReceiver = gameObject;
                    currentPage = index;

                    CreateCardsInCategoryEx(goCurCat, new Vector3(1024.0f, 0.0f, 0.0f));
                } else {
                    GameObject container = MoveCardsToContainer();

                    lCurCards.Clear();
                    Vector3 slideTo = new Vector3(1024.0f, 0.0f, 0.0f);
                    TweenPosition tw = TweenPosition.Begin(container, 0.3f, slideTo);
                    tw.method = UITweener.Method.Linear;
                    tw.callWhenFinished = "DestroyContainer";
                    tw.eventReceiver = gameObject;
                    currentPage = index;

                    CreateCardsInCategoryEx(goCurCat, new Vector3(-1024.0f, 0.0f, 0.0f));
                }
            }
        }
    }

    /// <summary>
    /// Lifts a card out of the grid onto the hand's root and lowers its z by 50. SetCardClip
    /// reverses both moves and re-lays the grid, so the two must be called in pairs to keep z
    /// balanced.
    /// </summary>
    void SetCardNoClip(CardBaseUsage card) {
        print("Set No Clip");
        card.transform.parent = cRefs.transform;
        Vector3 v3 = card.transform.localPosition;
        v3.z -= 50;
        card.transform.localPosition = v3;
        card.BroadcastMessage("CheckParent");
    }
    void SetCardClip(CardBaseUsage card) {
        print("Set Clip");
        card.transform.parent = cRefs.CardGrid.transform;
        Vector3 v3 = card.transform.localPosition;
        v3.z += 50;
        card.transform.localPosition = v3;
        card.BroadcastMessage("CheckParent");
        cRefs.CardGrid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Build mode hides the whole hand and is passed on to the quick buttons panel.
    /// </summary>
    void OnPathEditMode(bool bBuildMode) {
        goHandUI.SetActive(!bBuildMode);

        GetComponent<UIPanelReferences>().PanelQuickButtons.BroadcastMessage("OnPathEditMode", bBuildMode);
    }

    /// <summary>
    /// Refreshes every tab's enabled state first. A gain rebuilds the page, with any exception
    /// logged rather than passed on. A loss alone, with no gain, updates the shown cards in place.
    /// </summary>
    void InventoryChange(bool gainedCards, bool lostCards) {
        if(lCurCats.Count > 0) {
            foreach(GameObject go in lCurCats) {
                SetCategoryEnable(go);
            }
        }

        if(gainedCards) {
            try {
                CreateCardsInCategory(null);
            } catch(System.Exception ex) {
                Debug.LogException(ex);
            }
        } else if(lostCards) {
            // Handles each shown card whose inventory count differs from the count its parts
            // display. A count of 0 removes the card, and --i makes the loop revisit the index
            // that now holds the next card. A nonzero count only updates the parts.
            for(int i = 0; i < lCurCards.Count; ++i) {
                GameObject goCurCard = lCurCards[i];

                // A null entry logs an error and ends the pass.
                if(goCurCard == null) {
                    Debug.LogError("CardHand null card");
                    return;
                }

                CardInfo PrefabInfo = goCurCard.GetComponent<CardBaseUsage>().PrefabInfo;
                CardUIPartsReference parts = goCurCard.GetComponentInChildren<CardUIPartsReference>();

                int iCurCountVal = ciCardInv.GetCardCount(PrefabInfo);
                if(iCurCountVal != parts.CurrentCountValue) {
                    if(iCurCountVal == 0) {                        
                        lCurCards.RemoveAt(i);
                        --i;
                        goCurCard.SetActive(false);

                        // The backfilled card is appended to lCurCards, so this loop also checks
                        // it later. Once extraCards is empty, next is disabled and the indicators
                        // are rebuilt with one fewer page.
                        if(extraCards.Count > 0) {
                            CreateCardUI(extraCards[0]);
                            extraCards.RemoveAt(0);

                            if(extraCards.Count == 0) {
                                cRefs.NextPageButton.GetComponent<UIButton>().isEnabled = false;
                                --NumPages;
                                CreatePageIndicators(NumPages);

                                if(pageIndicators.Count > 0 && currentPage < pageIndicators.Count) {
                                    pageIndicators[currentPage].GetComponent<UICheckbox>().isChecked = true;
                                }
                            }
                        } else if(lCurCards.Count == 0) {
                            --NumPages;
                            CreatePageIndicators(NumPages);

                            OnPrevPage(null);

                            if(pageIndicators.Count > 0 && currentPage < pageIndicators.Count) {
                                pageIndicators[currentPage].GetComponent<UICheckbox>().isChecked = true;
                            }
                        }

                        Destroy(goCurCard);
                        cRefs.CardGrid.GetComponent<UIGrid>().Reposition();
                    } else {
                        parts.UpdateParts(PrefabInfo);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Records inst as idle for prefab, creating the list on first use, and parents inst under
	/// IdleInstanceContainer. The same instance can be added more than once.
	/// </summary>
	public void AddIdleUI(GameObject prefab, GameObject inst) {
		List<GameObject> idleInstances;
		if(!CardPrefabToIdleInstanceMap.TryGetValue(prefab, out idleInstances)) {
			CardPrefabToIdleInstanceMap[prefab] = idleInstances = new List<GameObject>();
		}
		idleInstances.Add(inst);
		inst.transform.parent = cRefs.IdleInstanceContainer.transform;
	}
}
