/*
 * Drives the super unit feeding screen. DisplaySuperUnitUI stores the unit and its building, fills
 * in stats, abilities and experience, and spawns the building's super toy model, whose Animator
 * shows hover, eating and level-up states. Cards fed to it go to EatCard, which grants their
 * experience and autosaves. On a level-up it refreshes everything; otherwise it refreshes only the
 * experience and abilities. Each LateUpdate turns the per-frame hover flag into animation changes
 * and eases the experience bar toward its target. ClosePanel undoes the muting, hiding and hand
 * mode set on open and destroys the toy.
 */
using UnityEngine;
using System.Collections;

public class PanelSuperUnitInfo : UIInfo
{
	public float LevelUpDuration = 4.0f;

	public UILabel BuildingHealthLabel;
	public UISlider BuildingHealthSliderCurrent;
	public UISlider BuildingHealthSliderNext;

	public UILabel ExperienceLabel;
	public UISlider ExperienceSlider;
	
	/// <summary>
	/// Fraction of the remaining gap that UpdateXPBar closes per frame, on top of a fixed step of
	/// one point.
	/// </summary>
	public double XPGainSpeed = 0.25;
	double XPNext = 25.0;
	/// <summary>
	/// Value the bar currently shows, eased toward XPTarget. Because it starts at -1, a first
	/// target of 0 or more is animated in.
	/// </summary>
	double XPCurrent = -1.0f;
	
	public AbilityStatus[] AbilityInfos;
	
	private SuperUnit myUnit;
	private BuildingSuperUnitManager myBuilding;
	public EatCardTarget eatCardTarget;
	
	public UILabel FeedToTitle;
	public UILabel FeedToXPAmount;
	public UILabel LevelUpLevel;
	public GameObject LevelUpObj;
	public GameObject FeedUIHover;
	
	/// <summary>
	/// Set by EatCardHover and cleared at the end of each LateUpdate, so the hover UI stays up only
	/// while a hover call arrives every frame.
	/// </summary>
	private bool bHover = false;
	
	private double XPPrev = 0;
	private double XPTarget = 0;
	private bool bXPMaxxed = false;
	
	public GameObject SuperToyLoc;
	
	private GameObject SuperToyUIObj;
	private ParticleSystemHandle SuperToyMunchEffect;
	public float EatingTime = 1.0f;
	
	private Animator anim;
	private bool bEating = false;
	
	public UIButton ExitButton;
	
	/// <summary>
	/// The unit and building must be stored before UpdateAll and before the toy is spawned, since
	/// both read them. The spawned toy is destroyed again in ClosePanel.
	/// </summary>
	public void DisplaySuperUnitUI( SuperUnit unit, BuildingSuperUnitManager building)
	{
		HideUIs(true);
		GameObject.Find ("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
		
		AudioManager.MuteCategory(AudioManager.AudioCueCategories.BASENOISE, true);
		
		myUnit = unit;
		myBuilding = building;
		
		GameObject.Find("Player").SendMessage("SetHandWorldMode", false);

		UpdateAll();
		
		myBuilding.FeedMeVO.Play();
		
		string title = Localization.instance.Get("SuperUnitFeedXPHoverTitle");
		title = title.Replace("%s",myUnit.CardPrefabSpawn.CardName);
		FeedToTitle.text = title;
		
		SuperToyUIObj = NGUITools.AddChild(SuperToyLoc, myBuilding.SuperToyUIPrefab, false);
		anim = SuperToyUIObj.GetComponentInChildren<Animator>();
		anim.SetBool("FeedIdle", true);
		
		SuperToyMunchEffect = SuperToyUIObj.GetComponentInChildren<ParticleSystemHandle>();
	}
	
	void UpdateAll()
	{
		SetInfo(myUnit);
		GameObject prefab = myUnit.CardPrefabSpawn.GetComponent<CardSpawnSuperUnit>().SpawnPrefab;
		WeaponBase weapon = prefab.GetComponent<UnitInfo>().PrimaryWeapon;
		SetDamageInfo(weapon, myUnit.CurrentLevel);
		
		SetExperience(myUnit);
		UpdateAbilities();
		
		CardInfo cardInfo = myUnit.CardPrefabSpawn;
		
		gameObject.SetActive(true);
		
		SetCardFromInfo(cardInfo, -1);
	}
	
	void UpdateAbilities()
	{
		// Walks only as far as the shorter of the UI slots and the unit's abilities. A null
		// ability leaves its slot's content unchanged, but the slot is still positioned after the
		// previous one.
		for(int i = 0; i < AbilityInfos.Length && i < myUnit.Abilities.Length; ++i)
		{
			SuperUnitAbilityInstance ability = myUnit.Abilities[i];
			if( ability != null )
			{
				AbilityInfos[i].SetAbility( ability );
			}
			
			if( i > 0 )
			{
				AbilityInfos[i].SetPositionFrom(AbilityInfos[i-1]);
			}
		}
	}
	
	/// <summary>
	/// XPPrev is the threshold already reached (0 at level 0) and XPNext is the next one. Past the
	/// last entry of ExpToLevel, the final band is reused and the bar is flagged as full.
	/// </summary>
	void SetExperience( SuperUnit unit )
	{
		XPTarget = myUnit.TotalExperience;
		int level = myUnit.CurrentLevel;
		if(level < SuperUnit.ExpToLevel.Length)
		{
			XPNext = SuperUnit.ExpToLevel[level];
			XPPrev = (level == 0) ? 0 : SuperUnit.ExpToLevel[level-1];
			bXPMaxxed = false;
		}
		else
		{
			XPNext = SuperUnit.ExpToLevel[level-1];
			XPPrev = SuperUnit.ExpToLevel[level-2];
			bXPMaxxed = true;
		}
	}
	
	void UpdateXPBar()
	{
		if(bXPMaxxed)
		{
			ExperienceSlider.sliderValue = 1.0f;
			ExperienceLabel.text = Localization.instance.Get("UIInfoExperienceMax").Replace("%current", ((int)XPNext).ToString());
		}
		
		if(XPCurrent != XPTarget)
		{
			// Closes XPGainSpeed of the gap plus one point per frame, so it reaches the target in
			// finite steps. With a speed of 0.25, going from 0 toward 100 gives 26, then 45.5, and
			// so on until the clamp. A value above the target snaps straight to it.
			XPCurrent += XPGainSpeed * (XPTarget - XPCurrent) + 1.0;
			if(XPCurrent >= XPTarget)
			{
				XPCurrent = XPTarget;
			}
			// Position within the current band. For example, prev 25, next 60 and current 40 give
			// 15/35, about 0.43.
			ExperienceSlider.sliderValue = (float)((XPCurrent - XPPrev)/(XPNext - XPPrev));
			string format = Localization.instance.Get("UIInfoExperience").Replace("%current", ((int)XPCurrent).ToString()).Replace("%next", ((int)XPNext).ToString());
			ExperienceLabel.text = format;
		}
	}

	void ClosePanel(GameObject btn = null)
	{
		if(gameObject.activeSelf)
		{
			GameObject.Find ("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);

			AudioManager.MuteCategory(AudioManager.AudioCueCategories.BASENOISE, false);
			
			NGUITools.Destroy( SuperToyUIObj );
			
			// A coroutine started by name can be stopped by name, so a level-up sequence that is
			// still running is cut off here.
			StopCoroutine("DisplayLevelUpImpl");
			
			GameObject.Find("Player").SendMessage ("SetHandWorldMode", true);
			
			myBuilding.AllowUnitLoiter();
			
			CloseUI();
		}
	}
	
	void OnEscape()
	{
		// Escape is also ignored while the level-up sequence has the exit button disabled.
		if( ExitButton.isEnabled )
		{
			ClosePanel(null);
		}
	}
	
	System.Collections.IEnumerator CameraTarget()
	{
		TweenFOV tween = TweenFOV.Begin(Camera.main.gameObject, 0.1f, 15.0f);
		tween.method = UITweener.Method.EaseInOut;
		yield return StartCoroutine(TutorialManager.CenterCamera(myBuilding.transform.position, Vector3.zero, 1000, -0.5f, -0.5f));
	}
	
	void EatCard(CardBaseUsage usage)
	{
		if(usage.Info.bCannotEat)	//don't eat code cards, or sphinx card
			return;
		// Restarting the loop makes the eating animation last EatingTime from the most recent
		// card.
		StopCoroutine("EatingLoop");
		anim.SetBool("Eating", true);
		anim.SetBool("ReadyToFeed", false);
		// The level is read before the experience is granted, so a difference afterwards means a
		// level-up.
		int level = myUnit.CurrentLevel;
		
		myBuilding.ChompVO.Play();
		
		myUnit.GiveExperience(usage.PrefabInfo.ExpValue);
		usage.CompleteCardUIUsage(gameObject);
		
		if(level != myUnit.CurrentLevel)
		{
			UpdateAll();
			myBuilding.OnLevelUp();
			DisplayLevelUp();
			myBuilding.LevelUpCue.Play();
		}
		else
		{
			SetExperience( myUnit );
			UpdateAbilities();
		}
		
		if(SuperToyMunchEffect != null)
		{
			SuperToyMunchEffect.Play();
			Color col = CardInfo.GetBGColor(usage.Info.CardRarity);
			foreach(ParticleSystem part in SuperToyMunchEffect.GetComponentsInChildren<ParticleSystem>())
			{
				part.startColor = col;
			}
		}
		
		GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		
		StartCoroutine("EatingLoop");
	}
	
	System.Collections.IEnumerator EatingLoop()
	{
		bEating = true;
		yield return new WaitForSeconds(EatingTime);
		
		anim.SetBool("Eating", false);
		anim.SetBool("FeedIdle", true);
		bEating = false;
		
		if(SuperToyMunchEffect != null)
		{
			SuperToyMunchEffect.Stop();
		}
	}
	
	public void EatCardHover(CardBaseUsage usage)
	{
		if(usage.Info.bCannotEat)	//don't eat code cards, or sphinx card
			return;
		string text = Localization.instance.Get("SuperUnitFeedXPAmount");
		text = text.Replace("%d", usage.PrefabInfo.ExpValue.ToString());
		FeedToXPAmount.text = text;
		bHover = true;
	}
		
	void LateUpdate()
	{
		if(bHover)
		{
			if(!FeedUIHover.activeSelf)
			{
				FeedUIHover.SetActive(true);
				anim.SetBool("ReadyToFeed", true);
				anim.SetBool("FeedIdle", false);
			}
		}
		else
		{
			if(FeedUIHover.activeSelf)
			{
				FeedUIHover.SetActive(false);
				anim.SetBool("ReadyToFeed", false);
				
				if(!bEating)
				{
					anim.SetBool("FeedIdle", true);
				}
			}
		}
		UpdateXPBar();
		
		bHover = false;
	}
	
	void DisplayLevelUp()
	{
		StartCoroutine("DisplayLevelUpImpl");
	}
	
	/// <summary>
	/// Keeps the exit button disabled for the whole 3.25 seconds of the sequence (0.5 + 0.25 +
	/// 2.5).
	/// </summary>
	System.Collections.IEnumerator DisplayLevelUpImpl()
	{
		ExitButton.isEnabled = false;
		StopCoroutine("EatingLoop");
		LevelUpLevel.text = ( myUnit.CurrentLevel + 1).ToString();
		LevelUpObj.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		anim.SetBool("LevelUp", true);
		
		yield return new WaitForSeconds(0.25f);
		anim.SetBool("LevelUp", false);
		anim.SetBool("FeedIdle", true);
		
		yield return new WaitForSeconds(2.5f);
		LevelUpObj.SetActive(false);
		ExitButton.isEnabled = true;
	}
}
