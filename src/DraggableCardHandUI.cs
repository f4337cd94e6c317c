/*
 * Runs the card hand panel: it builds a row of category tabs from a category array, fills
 * lCurInfos with the inventory's or the card library's cards for the chosen tab, sorts them with
 * CardSort, and feeds them to a drag list through three callbacks that report the count, create a
 * card object by index and free one. The mode flags and the shared instance live in CardHandUI, so
 * both classes read and write the same state. Start must run before the other methods, since it
 * resolves cRefs and ciCardInv and subscribes to inventory changes. After that, game-mode messages
 * swap the tab set, and inventory events either rebuild the list or remove cards that are used up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class DraggableCardHandUI : MonoBehaviour, ICardHandUI
{
	public static bool bIsWorldMode
	{
		get
		{
			return CardHandUI.bIsWorldMode;
		}
		set
		{
			CardHandUI.bIsWorldMode = value;
		}
	}
	
	public static bool bIsLibraryMode
	{
		get
		{
			return CardHandUI.bIsLibraryMode;
		}
		set
		{
			CardHandUI.bIsLibraryMode = value;
		}
	}

	private GameObject goHandUI = null;
	private List<GameObject> lCategories = null;
	
	/// <summary>
	/// Cards listed in the current tab, kept sorted by CardSort; the drag list's indices point into
	/// this list through GetCardInfoCount and CreateCardObject.
	/// </summary>
	private List<CardInfo> lCurInfos = new List<CardInfo>();
	/// <summary>
	/// Tab objects in the order of eccCategories, blank spacers included; index 0 serves as the
	/// fallback tab and as the left end for centering.
	/// </summary>
	private List<GameObject> lCurCats = new List<GameObject>();

	private CardInventory ciCardInv = null;
	private CardUIReference cRefs = null;
	/// <summary>
	/// The selected tab; CreateCategory sets it to the first real tab whenever it is null.
	/// </summary>
	private GameObject goCurCat = null;
	private GameObject goPlayer = null;

	private CardInfo.eCardCategory[] eccCategories = null;
	/// <summary>
	/// Categories whose cards are listed right now; it stays null until CreateCardsInCategoryEx
	/// gets past its two early returns.
	/// </summary>
	private CardInfo.eCardCategory[] currentCategories = null;

	public static ICardHandUI instance
	{
		get
		{
			return CardHandUI.instance;
		}
		set
		{
			CardHandUI.instance = value;
		}
	}

	public delegate void CardClickDelegate(GameObject card);
	public event CardClickDelegate OnCardClicked;

	public Dictionary<GameObject, List<GameObject>> CardPrefabToIdleInstanceMap
	{
		get
		{
			return internalCardPrefabToIdleInstanceMap;
		}

		protected set
		{
			internalCardPrefabToIdleInstanceMap = value;
		}
	}
	private Dictionary<GameObject, List<GameObject>> internalCardPrefabToIdleInstanceMap = null;
	/// <summary>
	/// One card object is kept alive when the drag list frees it while the card is in use;
	/// CreateCardObject hands it back when the same index is asked for again.
	/// </summary>
	private GameObject inUseCardObj = null;
	private int inUseIndex = -1;
	
	/// <summary>
	/// Tracks whether a lifted card sits under the clipped drag list (true) or under the panel
	/// root; SetCardNoClip and SetCardClip each act only on the opposite state.
	/// </summary>
	private bool bClip = true;

	/// <summary>
	/// Extra test a card must pass to be listed; null lets every card through.
	/// </summary>
	private System.Predicate<CardInfo> libraryFilter = null;

	private void Awake()
	{
		// Registering in Awake makes the shared instance available before any Start runs.
		instance = this;
	}
		
	void Start()
	{
		CardPrefabToIdleInstanceMap = new Dictionary<GameObject, List<GameObject>>();
		
		UIPanelReferences refs = GetComponent<UIPanelReferences>();
		ciCardInv = GetComponent<CardInventory>();
		ciCardInv.OnInventoryChange += InventoryChange;

		goHandUI = refs.PanelCardHandUI;
		cRefs = goHandUI.GetComponent<CardUIReference>();

		// Scales the width to a screen 768 units high, so a 1920x1080 screen gives 1920 * 768 /
		// 1080 ≈ 1365.3.
		cRefs.CardDragList.TotalWidth = Screen.width * (768f / Screen.height);
		
		cRefs.CardDragList.Init(GetCardInfoCount, CreateCardObject, FreeCardObject);
		SetCategories(CardInfo.BaseCategories);
		// Captured after the first build; SetHandHidden always offsets from this position, so
		// repeated hides do not add up.
		initialPos = goHandUI.transform.localPosition;
	}

	public Vector3 initialPos;

	public void SetHandHidden(bool hid)
	{
		// Hidden means 384 units below initialPos, so an initialPos.y of -300 tweens to -684 over
		// half a second.
		Vector3 pos = new Vector3(0, -384, 0);

		if (hid)
		{
			pos += initialPos;
		}
		else
		{		
			pos = initialPos;
		}
		TweenPosition.Begin(goHandUI, 0.5f, pos);
	}

	void OnDestroy()
	{
		// Clears the shared instance only if it still points here, so a newer hand that has
		// registered is left in place.
		if (instance == this)
		{
			instance = null;
		}
	}
	
	/// <summary>
	/// The old goCurCat may belong to the previous tab set; CreateCardsInCategoryEx falls back to
	/// the first tab when its category is not in the new set.
	/// </summary>
	void SetCategories(CardInfo.eCardCategory[] cats)
	{
		eccCategories = cats;
		CreateCategories();

		CreateCardsInCategory(goCurCat);
	}
	
	public void CreateCategories()
	{
		foreach (GameObject go in lCurCats)
		{
			go.SetActive(false);
			NGUITools.Destroy(go);
		}
		
		lCurCats.Clear();
		
		foreach (CardInfo.eCardCategory cat in eccCategories)
		{
			// The copy gives each lambda its own variable. The Exists test looks for a value taken
			// from the same array, so it is true for every entry and each tab gets its background
			// enabled.
			CardInfo.eCardCategory temp = cat;
			CreateCategory(cat, Array.Exists<CardInfo.eCardCategory>(eccCategories, a => a == temp));
		}
		
		// This throws an index error at lCurCats[0] if eccCategories is empty.
		cRefs.CategoryGrid.GetComponent<UITable>().Reposition();
		
		// Move the table so it's centered
		lCurCats[0].GetComponent<UICheckbox>().isChecked = true;
		// While the table still has a reposition pending, or is inactive, tab positions are not
		// final, so centering is put off by a short Invoke.
		if (cRefs.CategoryGrid.GetComponent<UITable>().repositionNow || !cRefs.CategoryGrid.activeInHierarchy)
		{
			Invoke("FixupCategories", 0.001f);
		}
		else
		{
			FixupCategories();
		}
	}
	
	void FixupCategories()
	{
		if (lCurCats.Count > 0)
		{
			// Takes the left edge of the first tab and the right edge of the last, then shifts
			// every tab by minus half their difference. For example, if the first tab is centered
			// at 50 with width 100 and the last is centered at 450, the edges are 0 and 500, spot
			// is -250, and the row ends up spanning -250 to 250.
			float width = lCurCats[0].transform.localPosition.x - lCurCats[0].GetComponent<BoxCollider>().size.x / 2;
			float width2 = lCurCats[lCurCats.Count - 1].transform.localPosition.x + lCurCats[lCurCats.Count - 1].GetComponent<BoxCollider>().size.x / 2;
			float spot = (width - width2) / 2;
			
			foreach (GameObject go in lCurCats)
			{
				Vector3 pos = go.transform.localPosition;
				
				pos.x += spot;
				go.transform.localPosition = pos;
				SetCategoryEnable(go);
			}
		}
	}
	
	void CreateCategory(CardInfo.eCardCategory cat, bool bEnabledBG)
	{
		// A blank category gets an empty child that only copies the prefab's layer and name. It
		// has no CardUICategoryReference, so lookups by category and SetCategoryEnable pass over
		// it.
		if (cat == CardInfo.eCardCategory.C_BLANK)
		{
			GameObject go = NGUITools.AddChild(cRefs.CategoryGrid);
			
			go.layer = cRefs.CategoryPrefab.layer;
			go.name = cRefs.CategoryPrefab.name + "(Clone)";
			
			lCurCats.Add(go);
		}
		else
		{
		
			GameObject go = NGUITools.AddChild(cRefs.CategoryGrid, cRefs.CategoryPrefab, false);
			lCurCats.Add(go);

			go.GetComponent<CardUICategoryReference>().Category = cat;
			go.GetComponent<CardUICategoryReference>().CatIcon.spriteName = CardInfo.GetCategoryIconName(cat);
			
			go.GetComponent<NotifyCentered>().Target = this.gameObject;
			go.GetComponent<UIButtonMessage>().target = this.gameObject;
			// Sharing one radio root makes the tabs behave as a group, so checking one unchecks
			// the others.
			go.GetComponent<UICheckbox>().radioButtonRoot = cRefs.CategoryGrid.transform;

			if (goCurCat == null)
			{
				goCurCat = go;
			}

			go.BroadcastMessage("SetBGEnabled", bEnabledBG, SendMessageOptions.DontRequireReceiver);
		}

	}

	/// <summary>
	/// C_ALL is always enabled; any other tab is enabled when the inventory (or the library, in
	/// library mode) has at least one card of that category. libraryFilter is not applied here, so
	/// a filtered list can be empty under an enabled tab.
	/// </summary>
	void SetCategoryEnable(GameObject btn)
	{
		if (btn.GetComponent<CardUICategoryReference>() == null)
		{	return;	}

		CardInfo.eCardCategory cat = btn.GetComponent<CardUICategoryReference>().Category;
		bool enabled = true;
		if (cat != CardInfo.eCardCategory.C_ALL)
		{
			if (!bIsLibraryMode)
			{
				if (ciCardInv.FindMyCards(c => c.Key.CardCategory == cat).Count == 0)
				{
					enabled = false;
				}
			}
			else
			{
				if (!Array.Exists<CardInfo>(CardLibrary.AllCards, c => c.CardCategory == cat))
				{
					enabled = false;
				}
			}
		}

		btn.GetComponent<UIButton>().isEnabled = enabled;
	}

	void CreateCardsInCategory(GameObject btn)
	{
		CreateCardsInCategoryEx(btn);
	}

	public void TutorialSetCategory(CardInfo.eCardCategory cat)
	{
		if (CardBaseUsage.bCardUseMode == false)
		{
			return;
		}

		if (cRefs.CardDragList.gameObject.activeInHierarchy == false)
		{
			return;
		}

		// If no tab has the category, btn is null and the list shows every category without a
		// popup.
		var btn = lCurCats.Find(b => b != null && b.GetComponent<CardUICategoryReference>() != null && b.GetComponent<CardUICategoryReference>().Category == cat);
		CreateCardsInCategoryEx(btn);
	}

	void CreateCardsInCategoryEx(GameObject btn)
	{
		if (CardBaseUsage.bCardUseMode == false)
		{
			return;
		}

		if (cRefs.CardDragList.gameObject.activeInHierarchy == false)
		{
			return;
		}
		
		// A null btn stands for the all-categories list.
		CardInfo.eCardCategory cat = btn != null ? btn.GetComponent<CardUICategoryReference>().Category : CardInfo.eCardCategory.C_ALL;

		// Some cases hitting the wrong category, so handle it here rather than above.
		if (!Array.Exists<CardInfo.eCardCategory>(eccCategories, c => c == cat))
		{
			cat = CardInfo.eCardCategory.C_ALL;
			btn = lCurCats[0];
		}
		
		// A null btn lists all categories but leaves goCurCat as it was, so a later RefreshCardUI
		// returns to the tab chosen last.
		goCurCat = btn != null ? btn : goCurCat;

		
		// The checked tab follows the category actually listed, including after the fallback or a
		// null btn; cur is null if no tab carries that category.
		GameObject cur = lCurCats.Find(b => b.GetComponent<CardUICategoryReference>() != null && b.GetComponent<CardUICategoryReference>().Category == cat);
		if (cur != null && !cur.GetComponent<UICheckbox>().isChecked)
		{
			cur.GetComponent<UICheckbox>().isChecked = true;
		}
		
		// The popup is shown only when a tab is given explicitly.
		if( btn != null )
		{
			ShowCategoryPopup(cat);
		}

		// The parked in-use card is dropped because its index refers to the list being replaced.
		if (inUseCardObj != null)
		{
			inUseCardObj.SetActive(false);
			Destroy(inUseCardObj);
			inUseIndex = -1;
			inUseCardObj = null;
		}
			
		lCurInfos.Clear();

		cRefs.CardDetail.gameObject.SetActive(false);
		
		
		CardInfo.eCardCategory[] cats;
		// C_ALL expands to the whole tab set, and the loop below skips the C_ALL entry itself.
		if (cat == CardInfo.eCardCategory.C_ALL)
		{
			cats = eccCategories;
		}
		else
		{
			cats = new CardInfo.eCardCategory[] { cat };
		}

		currentCategories = cats;

		foreach (CardInfo.eCardCategory ct in cats)
		{
			if (ct != CardInfo.eCardCategory.C_ALL)
			{
				if (!bIsLibraryMode)
				{
					// Inventory entries are key/value pairs whose Key is the card; each category's
					// matches are appended before the single sort.
					List<CardInfo> l = ciCardInv.FindMyCards(c => c.Key.CardCategory == ct && (libraryFilter == null || libraryFilter(c.Key)));
					lCurInfos.AddRange(l);
				}
				else
				{
					CardInfo[] l = Array.FindAll(CardLibrary.AllCards, c => c.CardCategory == ct && (libraryFilter == null || libraryFilter(c)));
					lCurInfos.AddRange(l);
				}
			}
		}

		lCurInfos.Sort(new CardSort()); 
		
		// Marks the drag list's items as out of date and springs it back near its left end: with a
		// TotalWidth of 1365.3 the target is -682.7 + 100 = -582.7.
		cRefs.CardDragList.InvalidateItems(false);
		cRefs.CardDragList.Spring(-cRefs.CardDragList.TotalWidth / 2f + 100f,
		                          cRefs.CardDragList.SpringStrength);
	}
		
	int GetCardInfoCount()
	{
		return lCurInfos.Count;
	}
	
	GameObject CreateCardObject(int index)
	{
		// Returns null for an index outside the list rather than throwing.
		if(index < 0 || index >= lCurInfos.Count)
		{
			// This can happen sometimes while the sort order is changing.
			Debug.LogWarning("CreateCardObject for invalid index " + index + ", count: " + lCurInfos.Count);
			return null;
		}
		
		// The parked in-use object is returned, and the slot is emptied, instead of building a
		// second copy of the card.
		if (inUseIndex == index)
		{
			GameObject go = inUseCardObj;
			inUseCardObj = null;
			inUseIndex = -1;
			return go;
		}
		else
		{
			GameObject go = CreateCardUI(lCurInfos[index]);
			return go;
		}
	}
	
	void FreeCardObject(GameObject cardObj)
	{
		if (cardObj != null)
		{
			// A card still in use is parked while its prefab is still listed; any other card is
			// deactivated and destroyed.
			if (cardObj.GetComponent<CardBaseUsage>().CardInUse)
			{
				int index = lCurInfos.FindIndex(i => i == cardObj.GetComponent<CardBaseUsage>().PrefabInfo);
				if (index != -1)
				{
					inUseIndex = index;
					inUseCardObj = cardObj;
					return;
				}
			}
			{
				cardObj.SetActive(false);
				Destroy(cardObj);
			}
		}
	}

	GameObject CreateCardUI(CardInfo ci)
	{
		// Clones the card prefab under the drag list, builds its UI pieces, and passes it the
		// prefab; both the hand view and the placement view are then drawn from the prefab's info.
		// A missing parts component is only logged.
		GameObject go = NGUITools.AddChild(cRefs.CardDragList.gameObject, ci.gameObject, false);
		go.name = ci.gameObject.name;
		go.SetActive(true);
		go.BroadcastMessage("CreateUIObjects");
		go.SendMessage("SetPrefab", ci.gameObject);

		CardInfo info = go.GetComponent<CardInfo>();
		CardInfo prefabInfo = go.GetComponent<CardBaseUsage>().PrefabInfo;

		CardUIPartsReference parts = info.HandUIObj.GetComponent<CardUIPartsReference>();
		if (parts != null)
		{
			parts.UpdateParts(prefabInfo);
		}
		else
		{
			Debug.Log("ERROR: Card: " + go + " HandUIObject doesn't have CardUIPartsReference Component on it.");
		}

		parts = info.PlacementUIObj.GetComponent<CardUIPartsReference>();
		if (parts != null)
		{
			parts.UpdateParts(prefabInfo);
		}
		else
		{
			Debug.Log("ERROR: Card: " + go + " PlacementUIObj doesn't have CardUIPartsReference Component on it.");
		}

		// Reuses a dragger if the prefab already carries one, and always points it at the shared
		// detail panel.
		CardHandDragger dragger = go.GetComponent<CardHandDragger>();
		if (dragger == null)
		{
			dragger = go.AddComponent<CardHandDragger>();
		}
		dragger.CardDetails = cRefs.CardDetail;

		return go;
	}
	
	/// <summary>
	/// Orders cards by four keys in turn: cards that meet the level requirement first, then
	/// category rank ascending, then rarity descending, then name.
	/// </summary>
	public class CardSort : IComparer<CardInfo>
	{
		private int[] CategoryHelper = null;
		public CardSort()
		{
			// Sized by C_COUNT so any category value can index it. Categories not set below keep
			// the rank 0, which ties them with C_SPELL; blanks sort last at 10000.
			CategoryHelper =  new int[(int)CardInfo.eCardCategory.C_COUNT];
			
			CategoryHelper[(int)CardInfo.eCardCategory.C_MONSTER] = 1;
			CategoryHelper[(int)CardInfo.eCardCategory.C_SPELL] = 0;
			CategoryHelper[(int)CardInfo.eCardCategory.C_SPECIAL] = 10;
			CategoryHelper[(int)CardInfo.eCardCategory.C_EXPAND] = 5;
			CategoryHelper[(int)CardInfo.eCardCategory.C_FORMATION] = 7;
			CategoryHelper[(int)CardInfo.eCardCategory.C_WEAPON] = 6;
			CategoryHelper[(int)CardInfo.eCardCategory.C_ENCHANT] = 2;
			CategoryHelper[(int)CardInfo.eCardCategory.C_BLANK] = 10000;
		}
		
		public int Compare(CardInfo x, CardInfo y)
		{
            // Comparing y to x puts true before false: x meeting the requirement and y not gives
            // false.CompareTo(true) = -1, so x comes first.
            int result = y.MeetsLevelRequirement.CompareTo(x.MeetsLevelRequirement);
            if (result != 0)
            {
                return result;
            }

			// A spell (0) against a monster (1) gives -1, so spells come before monsters.
			result = CategoryHelper[(int)(x.CardCategory)].CompareTo(CategoryHelper[(int)(y.CardCategory)]);
			if (result != 0)
			{
				return result;
			}
			
			// Negating the comparison sorts higher rarity first.
			result = -x.CardRarity.CompareTo(y.CardRarity);
			if (result != 0)
			{
				return result;
			}
			
			result = x.name.CompareTo(y.name);
			return result;
		}	
	
	}
		
	void RefreshCardUI()
	{
		CreateCardsInCategory(goCurCat);
	}
	
	void ApplyCardLostInfo(Dictionary<CardInfo, int> cards)
	{
		ApplyCardDeltaInfo(cards, true);
	}
	
	/// <summary>
	/// bNegate flips each amount, so a loss entry of 2 for a card is applied as -2.
	/// </summary>
	void ApplyCardDeltaInfo(Dictionary<CardInfo, int> cards, bool bNegate)
	{
		foreach (var pair in cards)
		{
			ApplyCardDeltaInternal(pair.Key, bNegate ? -pair.Value : pair.Value);
		}
	}
	
	void ApplyCardLostStr(Dictionary<string, int> cards)
	{
		ApplyCardDeltaStr(cards, true);
	}
	
	void ApplyCardDeltaStr(Dictionary<string, int> cards, bool bNegate)
	{
		foreach (var pair in cards)
		{
			// Names are resolved through the library; entries that resolve to null are ignored by
			// ApplyCardDeltaInternal.
			ApplyCardDeltaInternal(CardLibrary.StringToCardChecked(pair.Key), bNegate ? -pair.Value : pair.Value);
		}
	}
	
	void ApplyCardDeltaInternal(CardInfo info, int amount)
	{
		if (info != null && amount != 0)
		{
			// Count changes are only broadcast for categories currently shown; this throws if no
			// category build has run yet. A card gone to zero is left to InventoryChange, which takes
			// it out of the list; its face would destroy the card and itself behind the list's back.
			if (currentCategories.Contains(info.CardCategory) && ciCardInv.GetCardCount(info) > 0)
			{
				cRefs.CardDragList.BroadcastMessage("CardCountChanged", new KeyValuePair<CardInfo, int>(info, amount));
			}
		}
	}
	
	void LoadComplete()
	{
		RefreshCardUI();
	}
	
	void StartAttack()
	{
		// Defending uses the defense tab set; any other mode at attack start uses the attack set.
		SetCategories(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING ? CardInfo.DefenseCategories : CardInfo.AttackCategories);
	}
	
	void EndAttack()
	{
		SetCategories(CardInfo.BaseCategories);
	}

	public void SetHandLibraryMode(bool bLibraryMode, System.Predicate<CardInfo> filter)
	{
		// Acts only when the mode or the filter changes, with delegates compared by equality. It
		// then lists all categories and re-evaluates each tab.
		if (bLibraryMode != bIsLibraryMode || filter != libraryFilter)
		{
			libraryFilter = filter;
			bIsLibraryMode = bLibraryMode;
			CreateCardsInCategory(null);
			foreach (GameObject go in lCurCats)
			{
				SetCategoryEnable(go);
			}
		}
	}
	
	void SetHandWorldMode(bool bWorldMode)
	{
		// The filter is cleared before SetCategories rebuilds the list, so the rebuilt list is
		// unfiltered.
		libraryFilter = null;
		bIsWorldMode = bWorldMode;
		if (!bIsWorldMode)
		{
			SetCategories(CardInfo.BaseCategories);
		}
		else
		{
			if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
			{
				SetCategories(CardInfo.BaseCategories);
			}
			else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
			{
				SetCategories(CardInfo.AttackCategories);
			}
			else if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
			{
				SetCategories(CardInfo.DefenseCategories);
			}
			else
			{
				// Any other game mode falls back to the base categories so a first tab exists.
				SetCategories(CardInfo.BaseCategories);
			}
		}
	}
	
	void EnableHand(bool bEnable)
	{
		// Requests to enable the hand are ignored during a replay and while defending.
		if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY && 
		    PlayerManager.CurrentGameMode != PlayerManager.EGameMode.DEFENDING)
		{
			goHandUI.BroadcastMessage("SetHandEnabled", bEnable);
		}
	}
	
	void SetCardNoClip(CardBaseUsage card)
	{
		if (bClip)
		{
			bClip = false;
			// Lifts the card out of the clipped drag list to the panel root and moves it 50 units
			// in z; SetCardClip undoes both. CheckParent lets the card's parts react to the new
			// parent.
			card.transform.parent = cRefs.transform;
			Vector3 pos = card.transform.localPosition;
			pos.z -= 50;
			card.transform.localPosition = pos;
			card.BroadcastMessage("CheckParent");
		}
	}
	
	void SetCardClip(CardBaseUsage card)
	{
		if (!bClip)
		{
			bClip = true;
			card.transform.parent = cRefs.CardDragList.transform;
			Vector3 pos = card.transform.localPosition;
			pos.z += 50;
			card.transform.localPosition = pos;
			card.BroadcastMessage("CheckParent");
		}
	}
	
	void OnPathEditMode(bool bBuildMode)
	{
		// The hand is hidden while path editing is on, and the quick buttons get the same message.
		goHandUI.SetActive(!bBuildMode);
		GetComponent<UIPanelReferences>().PanelQuickButtons.BroadcastMessage("OnPathEditMode", bBuildMode, SendMessageOptions.DontRequireReceiver);
	}
	
	void InventoryChange(bool gainedCards, bool lostCards)
	{
		// Tabs are re-evaluated first, so a category that has just emptied or filled changes state
		// even when the list itself is left alone.
		if (lCurCats.Count > 0)
		{
			foreach (GameObject go in lCurCats)
			{
				SetCategoryEnable(go);
			}
		}
		
		if (gainedCards)
		{
			try
			{
				// A gain rebuilds the all-categories list; errors are logged so they do not
				// propagate into the inventory's change event.
				CreateCardsInCategory(null);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		else if (lostCards)
		{
			List<GameObject> lCards = cRefs.CardDragList.GetItems();
			// Walks backwards so ItemRemoved(i) only shifts items that have already been visited:
			// removing index 3 of five leaves indices 0 to 2 unchanged.
			for (int i = lCards.Count - 1; i >= 0; i--)
			{
				GameObject go = lCards[i];
				if (go == null)
				{
					continue;
				}
				
				CardInfo card = go.GetComponent<CardBaseUsage>().PrefabInfo;
				CardUIPartsReference part = go.GetComponentInChildren<CardUIPartsReference>();
				// use the prefab info instead of modified card info
				int count = ciCardInv.GetCardCount(card);
				
				// only check cards that have been lost
				if (count != part.CurrentCountValue)
				{
					if (count == 0)
					{
						// The detail panel is hidden only when it shows the card that ran out,
						// compared by name.
						if (cRefs.CardDetail.currentCardInfo && card.name == cRefs.CardDetail.currentCardInfo.name)
						{
							cRefs.CardDetail.gameObject.SetActive(false);
						}
						
						lCurInfos.Remove(card);
						cRefs.CardDragList.ClearDrag();
						cRefs.CardDragList.ItemRemoved(i);
					}
					else
					{
						// The card is still held, so only its displayed count and parts are
						// redrawn.
						part.UpdateParts(card);
					}
				}
			}
		}
	}

	public void AddIdleUI(GameObject prefab, GameObject inst)
	{
		List<GameObject> idleInstances;
		if(!CardPrefabToIdleInstanceMap.TryGetValue(prefab, out idleInstances))
		{
			// Creates the prefab's list on first use; the instance is moved under the idle
			// container, and adding the same instance twice stores it twice.
			CardPrefabToIdleInstanceMap[prefab] = idleInstances = new List<GameObject>();
		}

		idleInstances.Add(inst);
		inst.transform.parent = cRefs.IdleInstanceContainer.transform;
	}

	void ShowCategoryPopup(CardInfo.eCardCategory cat)
	{
		cRefs.CategoryLabel.text = CardInfo.GetCategoryDisplayName(cat);

		// A stop time of 0 means no popup is showing, so one is started along with the coroutine
		// that hides it. Otherwise only the deadline moves: with a duration of 1.5, clicks at 10
		// and 11 hide the popup at 12.5.
		if( categoryPopupStopTime == 0.0f )
		{
			cRefs.CategoryPopup.BroadcastMessage("Play", true);
			categoryPopupStopTime = Time.realtimeSinceStartup + categoryPopupDuration;
			
			StartCoroutine(HidePopup());
		}
		else
		{
			categoryPopupStopTime = Time.realtimeSinceStartup + categoryPopupDuration;
		}
	}
	
	IEnumerator HidePopup()
	{
		// Polls once per frame against real time, so time scaling does not stretch the popup.
		while(categoryPopupStopTime > Time.realtimeSinceStartup)
		{
			yield return 0;
		}
		
		cRefs.CategoryPopup.BroadcastMessage("Play", false);

		// Resetting to 0 lets the next ShowCategoryPopup start a new popup.
		categoryPopupStopTime = 0.0f;
	}
	
	public void CardClicked(GameObject card)
	{
		// Without subscribers a click does nothing.
		if (OnCardClicked != null)
		{
			OnCardClicked(card);
		}
	}
	
	float categoryPopupStopTime = 0.0f;
	public float categoryPopupDuration;

}
