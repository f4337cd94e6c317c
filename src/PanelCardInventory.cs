/*
 * Lists the cards the player owns in the current category, using the card display inherited from
 * PanelOpenBoosterFast with card counts turned on. Opening records an event, disables the main
 * camera two frames later, rebuilds the category buttons and refreshes the cards. Closing stops
 * that coroutine and re-enables the camera. Buttons for categories with no owned cards are
 * disabled. Choosing a category refreshes the list only when it differs from the current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelCardInventory : PanelOpenBoosterFast
{
	public UIGrid CategoryGrid;

	public GameObject CategoryPrefab;

	public UILabel LabelNumCards;

	private CardInventory inv;

	private Dictionary<GameObject, CardInfo.eCardCategory> CategoryButtons;

	private Camera mainCamera;

	private CardInfo.eCardCategory CurrentCategory = CardInfo.eCardCategory.C_ALL;

	protected override void Awake()
	{
		// Set before base.Awake, so it is already true during the base class's Awake.
		bUseCardCount = true;
		inv = GameObject.Find("Player").GetComponent<CardInventory>();
		base.Awake();
	}

	public void ShowInventory(string source = "unknown")
	{
		UberNet.PutEventExternal("UI.Inventory.Open." + source, string.Empty);
		if (mainCamera == null)
		{
			mainCamera = Camera.main;
		}
		// OnClose stops this coroutine by its string name, so the two names must match.
		StartCoroutine("TurnOffCamera");
		CreateCategoryButtons();
		UpdateCards();
	}

	private IEnumerator TurnOffCamera()
	{
		yield return 0;
		yield return 0;
		mainCamera.enabled = false;
	}

	public void OnClose()
	{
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
		// C_ALL matches every owned card. The label then sums copies of the filtered cards only,
		// so a category holding 2 and 4 copies shows 6.
		List<CardInfo> cards = inv.FindMyCards((KeyValuePair<CardInfo, int> c) => CurrentCategory == CardInfo.eCardCategory.C_ALL || c.Key.CardCategory == CurrentCategory);
		SetCards(cards, true);
		int total = 0;
		foreach (CardInfo item in cards)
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
		button.GetComponent<UIButtonMessage>().target = base.gameObject;
		bool isEnabled = true;
		// The C_ALL button stays enabled even when the player owns no cards.
		if (cat != CardInfo.eCardCategory.C_ALL && inv.FindMyCards((KeyValuePair<CardInfo, int> c) => c.Key.CardCategory == cat).Count == 0)
		{
			isEnabled = false;
		}
		button.GetComponent<UIButton>().isEnabled = isEnabled;
	}

	private void OnClickCategory(GameObject go)
	{
		SelectCategory(CategoryButtons[go]);
	}

	public void SelectCategory(CardInfo.eCardCategory cat)
	{
		// Selecting the category that is already current does nothing.
		if (CurrentCategory != cat)
		{
			CurrentCategory = cat;
			UpdateCards();
		}
	}

	private void OnBuyPress()
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyBoosterUI.SetActive(true);
	}
}
