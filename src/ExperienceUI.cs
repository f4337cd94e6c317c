/*
 * Runs the experience bar. Every frame, UpdateUI moves a displayed value toward the player's total
 * experience and shows it as progress through the current level, along with the level number and
 * display name. Static ExperienceManager events restart the bar's color flash on gain. On level-up
 * they play a timed effect and hold the level-up dialog until nothing blocks it. A league icon is
 * built once a division is known, and the game mode gates the boost button and the click handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExperienceUI : MonoBehaviour {
	public float LevelUpTime = 4f;
	/// <summary>
	/// Share of the level's range added to the displayed value each frame: a 1000-exp level gives
	/// 10 per frame, so a full bar takes 100 frames.
	/// </summary>
	private float pctPerUpdate = 0.01f;
	private long ExpCurrent;

	public UILabel ExpUIName;
	public UISlider ExpUISlider;
	public UILabel ExpUILevel;

	public GameObject LevelUpObj;
	public ParticleSystem LevelUpPS;

	private bool bNameSet;

	private TweenColor tsSliderTweener;

	public GameObject LevelUpOverlayUI; // link UI for Moonshot overlay level up UI
	public List<GameObject> OffOverlayUIs; // list of UIs that prevent Level Up UI from popping up

	public GameObject XPBoostButton;
	private bool BoostWasActive;

	// league icon stuff
	public GameObject LeagueLoc;//where the icon will be anchored to 
	private GameObject leagueIcon;//the instantiated icon 
	

	private void Start()
	{
		// Starting at the level's first exp makes the bar fill from there up to the real total.
		ExpCurrent = ExperienceManager.GetTotalExpForLevel(ExperienceManager.Level);
		ExperienceManager.OnExpChange += ExpChanged;
		ExperienceManager.OnLevelChange += LevelChanged;

		tsSliderTweener = ExpUISlider.GetComponentInChildren<TweenColor>();

		//init last
		UpdateUI();

		PlayerManager.OnGameModeChange += HandleOnGameModeChange;

		SetLeagueIcon();
	}

	private void OnDestroy()
	{
		// These events are static, so if left subscribed they would keep calling this destroyed
		// component.
		ExperienceManager.OnExpChange -= ExpChanged;
		ExperienceManager.OnLevelChange -= LevelChanged;
		PlayerManager.OnGameModeChange -= HandleOnGameModeChange;
	}

	public static void UpdateLeagueIcon()
	{
		GameObject panelBuildingUI = GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI;
		panelBuildingUI.BroadcastMessage("SetLeagueIcon");
	}

	private void SetLeagueIcon()
	{
		StartCoroutine("TrySetLeagueIcon");
	}

	System.Collections.IEnumerator TrySetLeagueIcon()
	{
		if (leagueIcon != null)
		{
			Destroy(leagueIcon);
		}

		// Polls every quarter second, because the icon prefab comes from the division and nothing
		// can be built before one exists.
		while(LeaderboardDivisionManager.GetDivision() == null)
		{
			yield return new WaitForSeconds(0.25f);
		}
		
		leagueIcon = NGUITools.AddChild(LeagueLoc, LeaderboardDivisionManager.GetDivision().IconPrefab);
		if(leagueIcon != null)
			leagueIcon.BroadcastMessage("SetLeagueNumber", LeaderboardDivisionManager.GetDivisionString());
	}
	
	private void ExpChanged(long newExp) {
		// Calling Reset before Play restarts the flash from its beginning, even while one is still
		// running.
		tsSliderTweener.Reset();
		tsSliderTweener.Play(true);
	}

	private void LevelChanged(int newLevel) {		
		ExpUILevel.text = ExperienceManager.UILevel.ToString();
		ShowLevelUp();
	}

	private void ShowLevelUp() {
		// Unity can't start coroutines on an inactive object, so a level-up while this UI is
		// hidden shows neither the effect nor the dialog.
		if (gameObject.activeSelf) {
			StartCoroutine("ShowLevelUpImpl");
			StartCoroutine("ShowLevelUpOverlay");
		}
	}

	private IEnumerator ShowLevelUpOverlay() {

		// Waits in quarter-second steps for normal mode and no blocking panel, then waits one more
		// quarter second before opening.
		while ( ! CanOpenOverlay()) {
			yield return new WaitForSeconds(0.25f);
		}

		yield return new WaitForSeconds(0.25f);
		LevelUpOverlayUI.GetComponent<DialogLevelUpInfo>().OpenUI(ExperienceManager.UILevel);

	}

	private bool CanOpenOverlay() {
		
		if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL) {
			return false;
		}
		
		foreach (GameObject go in OffOverlayUIs) {
			if (go.activeInHierarchy) {
				return false;
			}
		}
				
		return true;
	}
	
	private IEnumerator ShowLevelUpImpl() {
		TweenPosition tp = LevelUpObj.GetComponent<TweenPosition>();
		tp.Play(true);
		LevelUpPS.gameObject.SetActive(true);
		LevelUpPS.Play();
				
		yield return new WaitForSeconds(LevelUpTime);
		
		tp.Play(false);
		LevelUpPS.gameObject.SetActive(false);
	}
	
	private void Update()
	{
		UpdateUI();
	}

	private void UpdateUI() {
		
		// For example, totals of 2000 and 3000 give a range of 1000, and a displayed 2250 puts the
		// slider at 0.25.
		long expLastLevel = ExperienceManager.GetTotalExpForLevel(ExperienceManager.Level);
		long expNextLevel = ExperienceManager.GetTotalExpForLevel(ExperienceManager.Level + 1);
		long levelEXPBase = expNextLevel - expLastLevel;

		// ExpCurrent needs to be reset if we have selected a different town hall
		if (ExpCurrent < expLastLevel || ExpCurrent > expNextLevel) {
			ExpCurrent = expLastLevel;
		}
		
		// With a zero or negative range, the slider and the displayed value are both left
		// unchanged.
		if (levelEXPBase > 0)
		{	          	      
			float sliderPct = (float)(ExpCurrent - expLastLevel) / (float)levelEXPBase;                      
			ExpUISlider.sliderValue = sliderPct;            

			// slow diplay        
			ExpCurrent += (long)(pctPerUpdate * levelEXPBase);
			// Clamping stops the climb at the real total instead of overshooting it.
			if(ExpCurrent >= ExperienceManager.TotalExperience)
			{
				ExpCurrent = ExperienceManager.TotalExperience;
			}
		}
		
		ExpUILevel.text = ExperienceManager.UILevel.ToString();
				
		if(UberNet.DisplayName != null)
		{
			ExpUIName.text = UberNet.DisplayName;
		}
		else
		{
			ExpUIName.text = Localization.instance.Get("DisplayNameDefault");
		}

		// Runs only when the multiplier crosses 1.0. Updating the TweenColor's from color makes
		// later flashes use the new color.
		if( (ExperienceManager.CurrentMultiplier > 1.0f) != BoostWasActive)
		{
			BoostWasActive = ExperienceManager.CurrentMultiplier > 1.0f;
			ExpUISlider.foreground.GetComponent<UISprite>().color = ExperienceManager.ExpUIColor;
			ExpUISlider.foreground.GetComponent<TweenColor>().from = ExperienceManager.ExpUIColor;
		}
	}

	void OnPathEditMode( bool bBuildMode)
	{
	}
	
    void StartAttack(){
    }

    void EndAttack(){
	}

	void OpenXPBoostPanel( GameObject btn )
	{
		if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL ) {
			var panelBuildingUI = GameObject.Find("Player").GetComponent<UIPanelReferences>().BuyXPBoostPanel;
			panelBuildingUI.Open();
		}
	}

	private void HandleOnGameModeChange()
	{
		XPBoostButton.SetActive( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL );
	}

	private void OnClick()
	{
		if( PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL ) 
		{
			// GameObject.Find sees only active objects, so the login panel opens only while
			// neither of these panels is shown.
			if (GameObject.Find("PanelBuyBoostersFast") == null && GameObject.Find("PanelCardCatalog") == null)
			{
				GameObject loginPanel = GameObject.Find("Player").GetComponent<UIPanelReferences>().LoginPanel;		
				loginPanel.GetComponent<LoginUI>().OpenLogin(null);
			}
		}
	}
}
