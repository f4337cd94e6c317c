/*
 * A level-up dialog. OpenUI shows the new level, plays a particle effect, fills a grid with the
 * cards tied to that level and tweens the level box. If no cards match, a booster pack from
 * PostUnlockCPI is opened and given instead. Every card object it creates is kept in TrashBag.
 * OnClose reverses the tweens and shows the hidden UIs again; 0.25 s later CloseUI destroys those
 * objects and turns the dialog off. Awake must run before OpenUI, since it caches the grid, its
 * start position, the inventory and the tween.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogLevelUpInfo : MonoBehaviour
{
	public GameObject CardUIPrefab;
	public GameObject CurrentLevelGrid;
	public GameObject CurrentLevelPanel;
	public UILabel CurrentLevelLabel;
	public UILabel RewardsTitleLabel;
	
	public ParticleSystem OpeningPS;
	
	public List<GameObject> UIsToHide;
	
	public int DebugTestLevel = -1;
	public Transform XPLevelUITransform;
	public GameObject LevelBoxUI;
	public CardPackInfo PostUnlockCPI;
	
	private int iLevel;
	/// <summary>
	/// Card objects made for the grid, destroyed in CloseUI.
	/// </summary>
	private List<GameObject> TrashBag = new List<GameObject>();
	
	private UIGrid curLevelGrid;
	public CardDetailUI DetailUI;
	
	public bool DebugReopenScene;
	
	private Vector3 initialPos;
	private CardInventory ciInventory;
	
	private Vector3 vLevelBoxInitialPos;
	private Vector3 vXPLevelBoxInitialPos;

	private Vector3 vLevelBoxTweenPos;
	private TweenPosition tpLevelBoxTween;

	void Awake()
	{
		curLevelGrid = CurrentLevelGrid.GetComponent<UIGrid>();
		initialPos = CurrentLevelGrid.transform.localPosition;
		ciInventory = GameObject.Find("Player").GetComponent<CardInventory>();
		
		vLevelBoxTweenPos = XPLevelUITransform.position - LevelBoxUI.transform.position;
		// The box's starting local position is the end point of the position tween in OpenUI.
		vLevelBoxInitialPos = LevelBoxUI.transform.localPosition;
		vLevelBoxTweenPos += vLevelBoxInitialPos;
		
		tpLevelBoxTween = LevelBoxUI.GetComponent<TweenPosition>();
	}
	
	public void OpenUI(int newLevel)
	{
		// Only an open from the closed state hides other UIs. A second level-up while the dialog
		// is open does not hide them again.
		bool bOpenFromClosed = !gameObject.activeSelf;
		
		gameObject.SetActive(true);
		BroadcastMessage("UIActive", true, SendMessageOptions.DontRequireReceiver);
		
		iLevel = newLevel;
		
		CurrentLevelLabel.text = newLevel.ToString();
		OpeningPS.gameObject.SetActive(true);
		OpeningPS.Play();

		SetupCurrentLevelCards();
		if (bOpenFromClosed) HideUIs(true);
		
		// Over one second the box bounces to twice its size and tweens to its initial position.
		// OnClose plays the position tween backward and scales the box back to 1.
		TweenScale.Begin(LevelBoxUI, 1f, Vector3.one*2f).method = UITweener.Method.BounceIn;
		
		tpLevelBoxTween.duration = 1f;
		tpLevelBoxTween.to = vLevelBoxInitialPos;
		tpLevelBoxTween.Play (true);
	}
	
	private void HideUIs(bool on)
	{
		foreach (GameObject go in UIsToHide)
		{
			// Only objects active in the hierarchy get SetHidden.
			if (go.activeInHierarchy)
				go.BroadcastMessage("SetHidden", on, SendMessageOptions.DontRequireReceiver);
		}	
	}
	

	private void SetupCurrentLevelCards()
	{
		List<CardInfo> cards = new List<CardInfo>();
		foreach (CardInfo ci in CardLibrary.AllCards)
		{
			// Reaching level 5 lists the cards whose requiresPlayerLevel is 4.
			if (ci.requiresPlayerLevel == iLevel-1)
			{
				GameObject go = NGUITools.AddChild(CurrentLevelGrid, CardUIPrefab, false);
				// Each listed card can be dragged only along y, and its summary dragger shares the
				// dialog's detail panel.
				UIDragObject dragger = go.AddComponent<UIDragObject>();
				dragger.scale = new Vector3(0f, 1f, 0f);
				dragger.target = go.transform;
				
				CardSummaryDragger csd = go.AddComponent<CardSummaryDragger>();
				csd.CardDetails = DetailUI;
				
				go.SendMessage("SetCardRevealed", ci);
				go.SendMessage("SetNoCardCount");
				go.GetComponent<BoxCollider>().enabled = true;

				cards.Add(ci);
				TrashBag.Add(go);
			}
		}
		if (cards.Count == 0)
		{
			RewardsTitleLabel.text = Localization.instance.Get("PlayerXPLevelUpRewardsNoUnlock");
			cards = PostUnlockCPI.OpenBoosterPack();
			
			PlayerManager pm = GameObject.Find("Player").GetComponent<PlayerManager>();
			pm.BroadcastMessage("GiveCards", cards);
			
			foreach (CardInfo c in cards)
			{
				GameObject go = NGUITools.AddChild(CurrentLevelGrid, CardUIPrefab, false);
				go.GetComponent<CardUIPartsReference>().UpdateParts(c);
				go.SendMessage("SetNoCardCount");
				go.GetComponent<BoxCollider>().enabled = true;
				TrashBag.Add(go);
			}
		}
		else
		{
			RewardsTitleLabel.text = Localization.instance.Get("PlayerXPLevelUpRewards");
			
			// Unlocked cards are added to the inventory here; booster cards were already given
			// through the GiveCards broadcast.
			ciInventory.GiveCards(cards);
		}
		
		curLevelGrid.Reposition();
		
		Vector3 newPos = initialPos;
		// The grid shifts left by a quarter cell width per child. For example, 4 cards with a
		// cellWidth of 200 move it 4*0.25*200 = 200 units.
		newPos.x -= CurrentLevelGrid.transform.childCount*0.25f*curLevelGrid.cellWidth;
		
		CurrentLevelGrid.transform.localPosition = newPos;
		CurrentLevelGrid.BroadcastMessage("UpdateCardExamined");
	}
	
	private void OnClose()
	{
		HideUIs(false);
		
		TweenScale ts = TweenScale.Begin(LevelBoxUI, 0.25f, Vector3.one);
		ts.method = UITweener.Method.Linear;
		
		tpLevelBoxTween.duration = 0.25f;
		tpLevelBoxTween.Play(false);
		
		// CloseUI waits for the 0.25 s tweens started above.
		Invoke ("CloseUI", 0.25f);		
	}
	
	private void CloseUI()
	{
		foreach (GameObject go in TrashBag)
		{
			NGUITools.Destroy(go);
		}
		TrashBag.Clear();
		
		gameObject.SetActive(false);
	}
	
}
