/*
 * Displays the whole card catalog in a scrolling FastDragList of columns, each holding
 * numCardsPerColumn card slots. The static cardLibrary is built lazily from non-transient cards,
 * without hidden ones, and sorted. Slot indexes map into it as column * numCardsPerColumn + slot.
 * The drag list pulls columns through GetNumCards, GetCardContainer and FreeCardContainer, which
 * recycle hidden containers through a stack. Selecting a card, from the grid or the player's hand,
 * fills the detail view and decides whether the buy-now and gift buttons show. A purchase spends
 * currency or sends the player to the credit store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelCardCatalog : MonoBehaviour
{
	/// <summary>
	/// Orders cards by the position of their category in CardInfo.AllCategories, then by rarity,
	/// then by name. A category missing from AllCategories gets index -1 and sorts first.
	/// </summary>
	public class CardSort : IComparer<CardInfo>
	{
		public int Compare(CardInfo x, CardInfo y)
		{
			int xIndex = Array.FindIndex(CardInfo.AllCategories, (CardInfo.eCardCategory v) => v == x.CardCategory);
			int yIndex = Array.FindIndex(CardInfo.AllCategories, (CardInfo.eCardCategory v) => v == y.CardCategory);
			int result = xIndex.CompareTo(yIndex);
			if (result != 0)
			{
				return result;
			}
			result = x.CardRarity.CompareTo(y.CardRarity);
			if (result != 0)
			{
				return result;
			}
			result = x.name.CompareTo(y.name);
			return result;
		}
	}

	public GameObject CardPrefab;

	public UIGrid CategoryGrid;

	public GameObject CategoryPrefab;

	public UILabel LabelNumCards;

	public FastDragList dragList;

	public GameObject containerPrefab;

	public GameObject FullCardLoc;

	public CardDetailUI CardDetail;

	public GameObject NewIndicator;

	public GameObject BuyNowButton;

	public UILabel BuyNowButtonLabel;

	public UISprite BuyNowButtonIcon;

	public GameObject GiftButton;

	public UILabel GiftButtonLabel;

	public UISprite GiftButtonIcon;

	public PanelGiveGift recipientPanel;

	/// <summary>
	/// Card slots per drag-list container. The container prefab needs child slots named "0", "1"
	/// and so on up to this count; any slot that is missing logs an error and is skipped.
	/// </summary>
	public int numCardsPerColumn;

	private CardInventory inv;

	private Dictionary<GameObject, CardInfo.eCardCategory> CategoryButtons;

	private GameObject FullCardObj;

	private Camera mainCamera;

	private List<GameObject> ActiveCardContainers = new List<GameObject>();

	private Stack<GameObject> FreeCardContainers = new Stack<GameObject>();

	/// <summary>
	/// Shared by all instances; it is rebuilt on access whenever it is null or empty.
	/// </summary>
	private static List<CardInfo> cardLibraryInternal;

	private CardInfo SelectedCard;

	public UICheckbox InventoryModeCheckbox;

	public static List<CardInfo> cardLibrary
	{
		get
		{
			// An empty result does not stick, so if every card is hidden the library is reloaded
			// on each access.
			if (cardLibraryInternal == null || cardLibraryInternal.Count == 0)
			{
				cardLibraryInternal = new List<CardInfo>(CardLibrary.GetAllCardsNonTransient());
				cardLibraryInternal.RemoveAll((CardInfo c) => c.HideFromCatalog);
				cardLibraryInternal.Sort(new CardSort());
			}
			return cardLibraryInternal;
		}
	}

	private void Awake()
	{
		inv = GameObject.Find("Player").GetComponent<CardInventory>();
		recipientPanel = GameObject.Find("Player").GetComponent<UIPanelReferences>().GiveGiftPanel;
		// The drag list calls back into these three methods to count columns, supply containers
		// and release them.
		dragList.Init(GetNumCards, GetCardContainer, FreeCardContainer);
	}

	private void OnOpenSessionWait()
	{
		OnClose();
	}

	public void ShowInventory(string source = "unknown")
	{
		InventoryModeCheckbox.isChecked = true;
		// Subscribes on each call and unsubscribes in OnClose, so every ShowInventory needs a
		// matching OnClose or OnCardClicked runs once per extra subscription.
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().OnCardClicked += OnCardClicked;
		GameObject.Find("Player").SendMessage("SetHandWorldMode", false);
		UberNet.PutEventExternal("UI.Inventory.Open." + source, string.Empty);
		if (mainCamera == null)
		{
			mainCamera = Camera.main;
		}
		if (mainCamera != null)
		{
			// TurnOffCamera disables the camera two frames later; OnClose stops it by name and
			// re-enables the camera.
			StartCoroutine("TurnOffCamera");
		}
		if (CategoryButtons == null)
		{
			CreateCategoryButtons();
		}
		UpdateCards();
		NewIndicator.SetActive(false);
		if (SelectedCard == null)
		{
			// Preselects the first library card the inventory may view. If there is none, Find
			// gives null and ShowCardInfo only clears the selection.
			ShowCardInfo(cardLibrary.Find((CardInfo c) => inv.CanViewCard(c)));
		}
		// Centers on the first economy card, then returns to column 0 after 0.1 s.
		StartCoroutine("ScrollCardsStart");
	}

	private IEnumerator ScrollCardsStart()
	{
		SelectCategory(CardInfo.eCardCategory.C_ECON);
		yield return new WaitForSeconds(0.1f);
		SelectCategory(CardInfo.eCardCategory.C_ALL);
	}

	private IEnumerator TurnOffCamera()
	{
		yield return 0;
		yield return 0;
		mainCamera.enabled = false;
	}

	public void OnClose()
	{
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().OnCardClicked -= OnCardClicked;
		GameObject.Find("Player").SendMessage("SetHandWorldMode", true);
		// Hand library mode is set to the opposite of world mode, with a filter that accepts any
		// non-null card.
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().SetHandLibraryMode(!CardHandUI.bIsWorldMode, (CardInfo ci) => ci != null);
		if (mainCamera == null)
		{
			mainCamera = Camera.main;
		}
		StopCoroutine("TurnOffCamera");
		if (mainCamera != null)
		{
			mainCamera.enabled = true;
		}
		gameObject.SetActive(false);
	}

	public void UpdateCards()
	{
		// The label sums copies, not distinct cards: 3 of one card and 2 of another show 5.
		BroadcastMessage("UpdateAllCards", SendMessageOptions.DontRequireReceiver);
		int total = 0;
		foreach (CardInfo item in inv.MyCards)
		{
			total += inv.GetCardCount(item);
		}
		LabelNumCards.text = total.ToString();
	}

	private void CreateCategoryButtons()
	{
		if (CategoryButtons == null)
		{
			CategoryButtons = new Dictionary<GameObject, CardInfo.eCardCategory>();
		}
		// Buttons from an earlier build are destroyed first; on the first call the dictionary is
		// empty.
		foreach (GameObject key in CategoryButtons.Keys)
		{
			key.SetActive(false);
			NGUITools.Destroy(key);
		}
		CategoryButtons.Clear();
		CardInfo.eCardCategory[] allCategories = CardInfo.AllCategories;
		foreach (CardInfo.eCardCategory cat in allCategories)
		{
			CreateCategory(cat);
		}
		CategoryGrid.GetComponent<UIGrid>().Reposition();
	}

	private void CreateCategory(CardInfo.eCardCategory cat)
	{
		GameObject button = NGUITools.AddChild(CategoryGrid.gameObject, CategoryPrefab, false);
		CategoryButtons.Add(button, cat);
		button.GetComponent<CardUICategoryReference>().CatIcon.spriteName = CardInfo.GetCategoryIconName(cat);
		// Routes the button's click message to this panel, where OnClickCategory looks the button
		// up.
		button.GetComponent<UIButtonMessage>().target = base.gameObject;
	}

	private void OnClickCategory(GameObject go)
	{
		// The dictionary indexer throws if go is not a button created by CreateCategory.
		SelectCategory(CategoryButtons[go]);
	}

	public void SelectCategory(CardInfo.eCardCategory cat)
	{
		DragListCenterOnChild centerOnChild = dragList.GetComponent<DragListCenterOnChild>();
		if (cat == CardInfo.eCardCategory.C_ALL)
		{
			// C_ALL, and any category with no cards, scroll to the first column.
			centerOnChild.CenterOnSpecificChild(0);
			return;
		}
		int index = cardLibrary.FindIndex((CardInfo c) => c.CardCategory == cat);
		if (index == -1)
		{
			centerOnChild.CenterOnSpecificChild(0);
		}
		else
		{
			// The column is the index of the category's first card divided by cards per column:
			// index 7 with 3 per column centers column 2.
			centerOnChild.CenterOnSpecificChild(index / numCardsPerColumn);
		}
	}

	private void OnBuyPress()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyBoosterUI.GetComponent<PanelBuyBoosters>().ShowBuyBoosterUI(true);
	}

	private int GetNumCards()
	{
		// Example with 3 per column: 10 cards give (10 + 2) / 3 = 4 columns, and the last column
		// is partly empty.
		return (cardLibrary.Count + 2) / numCardsPerColumn;
	}

	private GameObject GetCardObject(int index, GameObject parent)
	{
		GameObject cardObject = NGUITools.AddChild(parent, CardPrefab, false);
		// An index outside the library gives an empty card instead of throwing.
		if (index < 0 || index >= cardLibrary.Count)
		{
			cardObject.GetComponent<DragListContents>().dragList = dragList;
			cardObject.BroadcastMessage("ClearCard");
		}
		else
		{
			CardInfo cardInfo = cardLibrary[index];
			cardObject.GetComponent<DragListContents>().dragList = dragList;
			cardObject.BroadcastMessage("SetCard", cardInfo);
		}
		return cardObject;
	}

	private GameObject GetCardContainer(int index)
	{
		// Reads the backing list directly, so cardLibrary must already have been accessed or this
		// is null. With 10 cards and 3 per column, index 4 gives 12 >= 10 and is refused; index 3
		// is accepted, and slots 10 and 11 are cleared.
		if (index * numCardsPerColumn >= cardLibraryInternal.Count)
		{
			Debug.LogWarning("CardCatalog requested card container with OOB index " + index + " " + cardLibraryInternal.Count);
			return null;
		}
		// A reused container only rebinds its existing slots with SetCard or ClearCard, while a
		// new container instantiates a card object under each slot.
		if (FreeCardContainers.Count > 0)
		{
			GameObject container = FreeCardContainers.Pop();
			container.SetActive(true);
			ActiveCardContainers.Add(container);
			for (int i = 0; i < numCardsPerColumn; i++)
			{
				int cardIndex = index * numCardsPerColumn + i;
				// Slots are found by child name equal to their position in the column.
				Transform slot = container.transform.FindChild(i.ToString());
				if (slot == null)
				{
					Debug.LogError("Not enough slots for desired cards-per-column");
					continue;
				}
				GameObject slotObject = slot.gameObject;
				if (cardLibrary.Count > cardIndex && cardIndex >= 0)
				{
					CardInfo cardInfo = cardLibrary[cardIndex];
					slotObject.BroadcastMessage("SetCard", cardInfo);
				}
				else
				{
					slotObject.BroadcastMessage("ClearCard");
				}
			}
			return container;
		}
		GameObject newContainer = NGUITools.AddChild(dragList.gameObject, containerPrefab, false);
		ActiveCardContainers.Add(newContainer);
		for (int j = 0; j < numCardsPerColumn; j++)
		{
			Transform newSlot = newContainer.transform.FindChild(j.ToString());
			if (newSlot == null)
			{
				Debug.LogError("Not enough slots for desired cards-per-column");
				continue;
			}
			GetCardObject(index * numCardsPerColumn + j, newSlot.gameObject);
		}
		return newContainer;
	}

	private void FreeCardContainer(GameObject obj)
	{
		// Objects that are not active are ignored, so freeing one twice never pushes it onto the
		// stack twice.
		if (ActiveCardContainers.Contains(obj))
		{
			ActiveCardContainers.Remove(obj);
			obj.SetActive(false);
			FreeCardContainers.Push(obj);
		}
	}

	private void ShowCardInfo(CardInfo ci)
	{
		SelectedCard = ci;
		// A null card clears the selection but leaves the previous detail view showing.
		if (ci == null)
		{
			return;
		}
		if (FullCardObj == null)
		{
			// The full card object is created once, from the first shown card's HandUIPrefab, and
			// reused for later cards.
			FullCardObj = NGUITools.AddChild(FullCardLoc, ci.HandUIPrefab, false);
		}
		else
		{
			FullCardObj.SetActive(true);
		}
		FullCardObj.BroadcastMessage("SetCardRevealed", ci);
		CardDetail.gameObject.SetActive(true);
		CardDetail.UpdateDetailsFromInfo(ci);
		inv.ExamineCard(ci);
		NewIndicator.SetActive(false);
		if (SelectedCard.DirectPurchaseCost.DeltaAmount > 0)
		{
			bool alreadyOwned = false;
			// A super-unit card counts as owned if the player has a building named after its spawn
			// prefab with Unity's "(Clone)" suffix, or holds a copy. An owned card hides buy-now.
			// Other cards with a positive cost always offer it.
			if (SelectedCard.GetComponent<CardGrantSuperUnit>() != null)
			{
				string buildingObjName = SelectedCard.GetComponent<CardGrantSuperUnit>().SpawnPrefab.name + "(Clone)";
				GameObject building = GameObject.Find("Player").GetComponent<PlayerManager>().Buildings.Find((GameObject b) => b.name == buildingObjName);
				if (building != null)
				{
					alreadyOwned = true;
				}
				if (GameObject.Find("Player").GetComponent<CardInventory>().GetCardCount(SelectedCard) > 0)
				{
					alreadyOwned = true;
				}
			}
			if (!alreadyOwned)
			{
				BuyNowButtonIcon.spriteName = GameCurrencyComponent.GetIconString(SelectedCard.DirectPurchaseCost.CurrencyType);
				BuyNowButtonLabel.text = SelectedCard.DirectPurchaseCost.DeltaAmount.ToString();
				BuyNowButton.SetActive(true);
			}
			else
			{
				BuyNowButton.SetActive(false);
			}
		}
		else
		{
			BuyNowButton.SetActive(false);
		}
		if (SelectedCard.GiftPurchaseCost.DeltaAmount > 0)
		{
			GiftButtonIcon.spriteName = GameCurrencyComponent.GetIconString(SelectedCard.GiftPurchaseCost.CurrencyType);
			GiftButtonLabel.text = SelectedCard.GiftPurchaseCost.DeltaAmount.ToString();
			GiftButton.SetActive(true);
		}
		else
		{
			GiftButton.SetActive(false);
		}
		FullCardObj.BroadcastMessage("SetAlwaysCardCount", true);
	}

	private void SetAvatar(GameObject btn)
	{
		if (SelectedCard != null)
		{
			GameObject.Find("Player").GetComponent<AvatarManager>().CurrentAvatarImage = SelectedCard.name;
		}
	}

	private void BuyNow(GameObject btn)
	{
		if (SelectedCard != null)
		{
			GameObject player = GameObject.Find("Player");
			GameCurrencyComponent gameCurrencyComponent = player.GetComponent<PlayerManager>().CurrencyComponents[(int)SelectedCard.DirectPurchaseCost.CurrencyType];
			// On success it spends the cost, gives one copy, autosaves, refreshes the detail view
			// and the count, and replays the owned-count tween. Otherwise it opens the credit
			// store tagged "Inventory".
			if (gameCurrencyComponent.CanSpend(SelectedCard.DirectPurchaseCost))
			{
				gameCurrencyComponent.SpendCurrency(SelectedCard.DirectPurchaseCost);
				player.GetComponent<CardInventory>().GiveCard(SelectedCard, 1);
				player.GetComponent<PlayerManager>().AutoSave();
				ShowCardInfo(SelectedCard);
				UpdateCards();
				UITweener tweener = FullCardObj.GetComponent<CardPackCard>().NumOwnedParent.GetComponent<UITweener>();
				tweener.Reset();
				tweener.Play(true);
			}
			else
			{
				GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Inventory");
			}
		}
	}

	private void GiveAsGift(GameObject btn)
	{
		if (SelectedCard != null)
		{
			GameObject player = GameObject.Find("Player");
			// Only affordability is checked here; this method spends nothing before opening the
			// recipient picker.
			if (player.GetComponent<PlayerManager>().CurrencyComponents[(int)SelectedCard.GiftPurchaseCost.CurrencyType].CanSpend(SelectedCard.GiftPurchaseCost))
			{
				recipientPanel.gameObject.SetActive(true);
				recipientPanel.UpdateRecipientList();
			}
			else
			{
				GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Inventory");
			}
		}
	}

	private void Give(string userId)
	{
		recipientPanel.gameObject.SetActive(false);
		OutgoingGiftManager giftManager = GameObject.Find("GiftManager").GetComponent<OutgoingGiftManager>();
		Dictionary<CardInfo, int> gifts = new Dictionary<CardInfo, int>();
		gifts.Add(SelectedCard, 1);
		// The coroutine runs on the gift manager, so it is not stopped when this panel is
		// deactivated.
		giftManager.StartCoroutine(giftManager.SendGifts(userId, gifts));
	}

	private void OnEscape()
	{
		// Ignored while the tutorial is on rails.
		if (!TutorialManager.instance.IsOnRails())
		{
			GameObject.Find("Player").SendMessage("DisplayBuyBoosterUI");
		}
	}

	private void OnCardClicked(GameObject card)
	{
		ShowCardInfo(card.GetComponent<CardBaseUsage>().PrefabInfo);
	}

	private void SwitchLibraryMode()
	{
		// Library mode lists non-transient, non-hidden cards; SwitchInventoryMode uses the same
		// filter with library mode off.
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().SetHandLibraryMode(true, (CardInfo c) => !c.bIsTransient && !c.HideFromCatalog);
	}

	private void SwitchInventoryMode()
	{
		GameObject.Find("Player").GetComponent<DraggableCardHandUI>().SetHandLibraryMode(false, (CardInfo c) => !c.bIsTransient && !c.HideFromCatalog);
	}
}
