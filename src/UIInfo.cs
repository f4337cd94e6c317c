using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Info popup for a building or super unit. It shows level stats with a preview of the next level,
/// the lifetime left, and a recycle option.
/// </summary>
public class UIInfo : MonoBehaviour
{
	public GameObject CardLoc;

	public UILabel LabelDesc;

	public UILabel LabelName;

	public UILabel LabelLevel;

	public GameObject LifetimeGO;

	public UILabel LabelLifetime;

	public UISlider SliderLifetime;

	public UILabel LabelHealth;

	public UISlider SliderHealthCurrent;

	public UISlider SliderHealthNext;

	public UILabel LabelDamage;

	public UISlider SliderDamageCurrent;

	public UISlider SliderDamageNext;

	public UILabel LabelCurrencyGen;

	public UISlider SliderCurrencyGenCurrent;

	public UISlider SliderCurrencyGenNext;

	public UILabel LabelHealRate;

	public UISlider SliderHealRateCurrent;

	public UISlider SliderHealRateNext;

	public GameObject RecycleButton;

	public List<GameObject> UIsToHide;

	private Task TimeLeftTask;

	private GameObject goCard;

	private BuildingInfo currentBuilding;

	public void SetInfo(GameObject infoObj)
	{
		// The recycle button is hidden on every open and shown again only if SetBuildingInfo
		// grants permission.
		if (this.RecycleButton != null)
		{
			this.RecycleButton.SetActive(false);
		}
		TweenScale tween = base.GetComponent<TweenScale>();
		tween.method = UITweener.Method.BounceIn;
		tween.duration = 0.5f;
		tween.Play(true);
		// Every SetHidden(true) sent here must be matched by a false, because UIHide counts them.
		this.HideUIs(true);
		BuildingInfo buildingInfo = infoObj.GetComponent<BuildingInfo>();
		if (buildingInfo != null)
		{
			this.SetBuildingInfo(buildingInfo, infoObj);
		}
	}

	protected void HideUIs(bool on)
	{
		foreach (GameObject ui in this.UIsToHide)
		{
			ui.BroadcastMessage("SetHidden", on, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnOpenSessionWait()
	{
		this.CloseUI();
	}

	public void SetInfo(SuperUnit infoObj)
	{
		if (this.RecycleButton != null)
		{
			this.RecycleButton.SetActive(false);
		}
		this.TimeLeftTask = null;
		int currentLevel = infoObj.CurrentLevel;
		if (this.LabelName != null)
		{
			this.LabelName.text = Localization.instance.Get("UIInfoName").Replace("%d", infoObj.CardPrefabSpawn.CardName);
		}
		this.LabelDesc.text = infoObj.CardPrefabSpawn.CardDescription;
		// Levels are zero-based, so the label shows one more.
		this.LabelLevel.text = Localization.instance.Get("UIInfoLevel").Replace("%d", (currentLevel + 1).ToString());
		Attackable attackable = infoObj.CardPrefabSpawn.GetComponent<CardSpawnSuperUnit>().SpawnPrefab.GetComponent<Attackable>();
		this.SetBuildingHealth(this.SliderHealthCurrent, this.SliderHealthNext, this.LabelHealth, attackable, "UIInfoHealth", currentLevel);
	}

	/// <summary>
	/// level -1 means the attackable's own current level. Slider values are relative to the health
	/// at the top level. For example, 500 at current against 2000 at the top level gives 0.25.
	/// </summary>
	protected void SetBuildingHealth(UISlider current, UISlider next, UILabel label, Attackable at, string locString = "UIInfoHealth", int level = -1)
	{
		if (at != null)
		{
			if (level == -1)
			{
				level = at.CurrentLevel;
			}
			float health = at.MaxHealthAtLevel[level];
			float maxHealth = at.MaxHealthAtLevel[at.MaxHealthAtLevel.Length - 1];
			current.sliderValue = health / maxHealth;
			string healthText = health.ToString();
			label.gameObject.SetActive(true);
			// The current-level slider is shown only for things that have upgrades or are units.
			if (at.GetComponent<BuildingUpgrade>() == null && at.GetComponent<UnitInfo>() == null)
			{
				current.gameObject.SetActive(false);
			}
			else
			{
				current.gameObject.SetActive(true);
			}
			// There is no next-level preview at the top level, or for buildings that cannot be
			// upgraded.
			if (level >= at.MaxHealthAtLevel.Length - 1 || (at.GetComponent<BuildingUpgrade>() == null && at.GetComponent<BuildingInfo>() != null))
			{
				next.gameObject.SetActive(false);
			}
			else
			{
				next.gameObject.SetActive(true);
				float nextHealth = at.MaxHealthAtLevel[level + 1];
				next.sliderValue = nextHealth / maxHealth;
				// For example, 500 now and 700 next reads "500 (next level +200)".
				healthText = healthText + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextHealth - health) + ")";
			}
			label.text = Localization.instance.Get(locString).Replace("%d", healthText);
		}
		else
		{
			label.gameObject.SetActive(false);
			current.gameObject.SetActive(false);
			next.gameObject.SetActive(false);
		}
	}

	protected void SetCardFromInfo(CardInfo ci, int level)
	{
		if (ci != null)
		{
			if (this.goCard == null)
			{
				this.goCard = NGUITools.AddChild(this.CardLoc, ci.HandUIPrefab, false);
			}
			else
			{
				this.goCard.SetActive(true);
			}
			this.goCard.BroadcastMessage("OverrideCount", 1);
			this.goCard.BroadcastMessage("SetCardRevealed", ci);
			if (level > -1)
			{
				this.goCard.GetComponent<CardUIPartsReference>().CardRarity.text = level.ToString();
			}
		}
	}

	private void SetBuildingInfo(BuildingInfo bi, GameObject go)
	{
		this.LabelName.text = Localization.instance.Get("UIInfoName").Replace("%d", bi.LocalizedName);
		this.LabelDesc.text = bi.LocalizedDescription;
		Attackable attackable = go.GetComponent<Attackable>();
		this.SetBuildingHealth(this.SliderHealthCurrent, this.SliderHealthNext, this.LabelHealth, attackable, "UIInfoHealth", -1);
		this.LabelLevel.gameObject.SetActive(true);
		BuildingUpgrade upgrade = go.GetComponent<BuildingUpgrade>();
		if (upgrade != null)
		{
			this.LabelLevel.text = Localization.instance.Get("UIInfoLevel").Replace("%d", (upgrade.CurrentLevel + 1).ToString());
		}
		else
		{
			this.LabelLevel.gameObject.SetActive(false);
		}
		this.TimeLeftTask = bi.GetComponent<BuildingPlacement>().LifetimeTask;
		this.SetLifetimeUI();
		CardInfo cardInfo = go.GetComponent<CardInfo>();
		// Falls back to the card that created the building when the building has no CardInfo of
		// its own.
		if (cardInfo == null && bi.CreatedByCardInfo != null)
		{
			cardInfo = bi.CreatedByCardInfo.GetComponent<CardInfo>();
		}
		BuildingSuperUnitManager superUnitManager = go.GetComponent<BuildingSuperUnitManager>();
		// The card badge shows the level as one-based when it is known. Otherwise it tries the
		// rarity code as a number, and stays 0 if that does not parse.
		int cardLevel = 0;
		if (upgrade != null)
		{
			cardLevel = upgrade.CurrentLevel + 1;
		}
		else if (superUnitManager != null)
		{
			cardLevel = superUnitManager.GetSuperUnit().CurrentLevel + 1;
		}
		else if (bi.CreatedByCardInfo != null)
		{
			int.TryParse(CardInfo.GetRarityCode(bi.CreatedByCardInfo.GetComponent<CardInfo>().CardRarity), out cardLevel);
		}
		this.SetCardFromInfo(cardInfo, cardLevel);
		bool hasCurrencyGen = this.SetCurrencyGeneratorInfo(bi, go);
		bool hasHealing = this.SetHealingInfo(bi, go);
		// The short-circuit matters because these setters share the damage label and sliders. Only
		// the first one that matches writes them, and storage is never shown for a generator.
		bool showDamage = hasCurrencyGen || this.SetCurrencyStorageInfo(bi, go) || this.SetDamageInfo(bi, go) || this.SetCardStorageInfo(bi, go);
		if (showDamage)
		{
			this.LabelDamage.gameObject.SetActive(true);
			this.SliderDamageCurrent.gameObject.SetActive(true);
			this.SliderDamageNext.gameObject.SetActive(true);
		}
		else
		{
			this.LabelDamage.gameObject.SetActive(false);
			this.SliderDamageCurrent.gameObject.SetActive(false);
			this.SliderDamageNext.gameObject.SetActive(false);
		}
		if (hasCurrencyGen)
		{
			this.LabelCurrencyGen.gameObject.SetActive(true);
			this.SliderCurrencyGenCurrent.gameObject.SetActive(true);
			this.SliderCurrencyGenNext.gameObject.SetActive(true);
		}
		else
		{
			this.LabelCurrencyGen.gameObject.SetActive(false);
			this.SliderCurrencyGenCurrent.gameObject.SetActive(false);
			this.SliderCurrencyGenNext.gameObject.SetActive(false);
		}
		if (hasHealing)
		{
			this.LabelHealRate.gameObject.SetActive(true);
			this.SliderHealRateCurrent.gameObject.SetActive(true);
			this.SliderHealRateNext.gameObject.SetActive(true);
		}
		else
		{
			this.LabelHealRate.gameObject.SetActive(false);
			this.SliderHealRateCurrent.gameObject.SetActive(false);
			this.SliderHealRateNext.gameObject.SetActive(false);
		}
		if (bi.CreatedByCardInfo != null && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
		{
			// Recycling starts allowed. Components on the building may clear the flag through
			// CheckRecyclePermission.
			UberNet.BoolWrapper permission = new UberNet.BoolWrapper();
			permission.val = true;
			bi.SendMessage("CheckRecyclePermission", permission, SendMessageOptions.DontRequireReceiver);
			if (permission.val)
			{
				this.currentBuilding = bi;
				if (this.RecycleButton != null)
				{
					this.RecycleButton.SetActive(true);
				}
			}
		}
	}

	private void OnRecycle(GameObject obj)
	{
		if (this.currentBuilding != null)
		{
			base.StartCoroutine(this.RecycleBuildingImpl(this.currentBuilding));
		}
	}

	private IEnumerator RecycleBuildingImpl(BuildingInfo bi)
	{
		PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
		// Waits for the player to answer the confirm dialog before doing anything.
		yield return base.StartCoroutine(PanelConfirmDialog.OpenLocalized("RecycleDialog", response, false, false));
		bool bAcceptClicked = response.bAcceptClicked;
		if (bAcceptClicked)
		{
			CardInfo cardInfo = bi.CreatedByCardInfo.GetComponent<CardInfo>();
			PlayerManager playerManager = GameObject.Find("Player").GetComponent<PlayerManager>();
			// The card goes back to the inventory before the building is marked deprecated, and
			// then the game is saved.
			playerManager.GetComponent<CardInventory>().GiveCard(cardInfo, 1);
			this.currentBuilding.gameObject.AddComponent<DeprecateBuilding>();
			playerManager.AutoSave();
			this.CloseUI();
		}
		yield break;
	}

	private bool SetDamageInfo(BuildingInfo bi, GameObject go)
	{
		WeaponBase weapon = bi.gameObject.GetComponentInChildren<WeaponBase>();
		return this.SetDamageInfo(weapon, -1);
	}

	protected bool SetDamageInfo(WeaponBase weap, int level = -1)
	{
		bool result;
		if (weap != null)
		{
			if (level == -1)
			{
				level = weap.Level;
			}
			// level -1 means the weapon's own level, which must be within DamageLevels.
			float damage = weap.DamageLevels[level];
			float maxDamage = weap.DamageLevels[weap.DamageLevels.Length - 1];
			string damageText = damage.ToString();
			// With fewer than 9 levels there is no preview, and the sliders keep their earlier
			// values. The label is then overwritten by the formatted text below.
			if (weap.DamageLevels.Length < 9)
			{
				this.LabelDamage.text = damageText;
			}
			else
			{
				// The preview index is capped at 9.
				float nextDamage = weap.DamageLevels[(level >= 9) ? 9 : (level + 1)];
				this.SliderDamageNext.sliderValue = nextDamage / maxDamage;
				this.SliderDamageCurrent.sliderValue = damage / maxDamage;
				damageText = damageText + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextDamage - damage) + ")";
			}
			this.LabelDamage.text = Localization.instance.Get("UIInfoDamage").Replace("%d", damageText);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private bool SetCurrencyGeneratorInfo(BuildingInfo bi, GameObject go)
	{
		bool result;
		if (go.GetComponent<CurrencyGenerator>() != null)
		{
			CurrencyGenerator generator = go.GetComponent<CurrencyGenerator>();
			BuildingUpgrade upgrade = go.GetComponent<BuildingUpgrade>();
			int maximumCapacity = generator.MaximumCapacity;
			int totalMaximumCapacity = generator.TotalMaximumCapacity;
			int nextMaximumCapacity = generator.NextMaximumCapacity;
			// The generator's capacity is shown in the shared damage row.
			this.SliderDamageCurrent.sliderValue = (float)maximumCapacity / (float)totalMaximumCapacity;
			this.SliderDamageNext.sliderValue = (float)nextMaximumCapacity / (float)totalMaximumCapacity;
			string capacityText = maximumCapacity.ToString();
			double generationRate = generator.GenerationRate;
			double nextGenerationRate = generator.NextGenerationRate;
			double totalMaximumGenerationRate = generator.TotalMaximumGenerationRate;
			this.SliderCurrencyGenCurrent.sliderValue = (float)(generationRate / totalMaximumGenerationRate);
			this.SliderCurrencyGenNext.sliderValue = (float)(nextGenerationRate / totalMaximumGenerationRate);
			// The rate is per second and shown per hour. For example, 0.5 per second gives 1800.
			string rateText = ((int)(generationRate * 3600.0)).ToString();
			if (upgrade != null && !upgrade.IsAtMaxLevel())
			{
				capacityText = capacityText + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextMaximumCapacity - maximumCapacity) + ")";
				rateText = rateText + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + ((int)(nextGenerationRate * 3600.0 - generationRate * 3600.0)).ToString() + ")";
			}
			this.LabelDamage.text = Localization.instance.Get("UIInfoCurrencyCap").Replace("%d", capacityText);
			this.LabelCurrencyGen.text = Localization.instance.Get("UIInfoCurrencyGen").Replace("%d", rateText);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private bool SetCurrencyStorageInfo(BuildingInfo bi, GameObject go)
	{
		CurrencyStorage storage = bi.gameObject.GetComponent<CurrencyStorage>();
		bool result;
		if (storage != null)
		{
			int currentAmount = storage.CurrentAmount;
			int totalMaxAmount = storage.TotalMaxAmount;
			int nextAmount = storage.NextAmount;
			string text = currentAmount.ToString();
			this.SliderDamageNext.sliderValue = (float)nextAmount / (float)totalMaxAmount;
			this.SliderDamageCurrent.sliderValue = (float)currentAmount / (float)totalMaxAmount;
			text = text + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextAmount - currentAmount) + ")";
			this.LabelDamage.text = Localization.instance.Get("UIInfoCurrencyStorage").Replace("%d", text);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private bool SetCardStorageInfo(BuildingInfo bi, GameObject go)
	{
		CardStorage storage = bi.gameObject.GetComponent<CardStorage>();
		bool result;
		if (storage != null)
		{
			int currentAmount = storage.CurrentAmount;
			int totalMaxAmount = storage.TotalMaxAmount;
			int nextAmount = storage.NextAmount;
			string text = currentAmount.ToString();
			this.SliderDamageNext.sliderValue = (float)nextAmount / (float)totalMaxAmount;
			this.SliderDamageCurrent.sliderValue = (float)currentAmount / (float)totalMaxAmount;
			text = text + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextAmount - currentAmount) + ")";
			this.LabelDamage.text = Localization.instance.Get("UIInfoCardStorage").Replace("%d", text);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private bool SetHealingInfo(BuildingInfo bi, GameObject go)
	{
		HealerDetection healer = bi.GetComponentInChildren<HealerDetection>();
		bool result;
		if (healer != null)
		{
			// Without BuildingUpgrade, level 0 is used.
			int level = 0;
			if (bi.GetComponent<BuildingUpgrade>())
			{
				level = bi.GetComponent<BuildingUpgrade>().CurrentLevel;
			}
			float healRate = healer.HealRateLevels[level];
			float maxHealRate = healer.HealRateLevels[healer.HealRateLevels.Length - 1];
			string str = healRate.ToString();
			if (healer.HealRateLevels.Length < 9)
			{
				this.LabelHealRate.text = str;
			}
			else
			{
				float nextHealRate = healer.HealRateLevels[(level >= 9) ? 9 : (level + 1)];
				this.SliderHealRateNext.sliderValue = nextHealRate / maxHealRate;
				this.SliderHealRateCurrent.sliderValue = healRate / maxHealRate;
				str = str + " (" + Localization.instance.Get("UIInfoNextLevel") + " +" + (nextHealRate - healRate) + ")";
			}
			this.LabelHealRate.text = Localization.instance.Get("UIInfoHealing").Replace("%d", str);
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	private void Update()
	{
		this.SetLifetimeUI();
	}

	/// <summary>
	/// The close tween runs first, and CloseUI is invoked after 0.25 s so the tween can finish.
	/// </summary>
	private void OnClose()
	{
		TweenScale tween = base.GetComponent<TweenScale>();
		tween.method = UITweener.Method.EaseOut;
		tween.duration = 0.25f;
		tween.Play(false);
		base.Invoke("CloseUI", 0.25f);
	}

	/// <summary>
	/// Destroys the card preview so the next open creates a new one.
	/// </summary>
	protected void CloseUI()
	{
		base.gameObject.SetActive(false);
		NGUITools.Destroy(this.goCard);
		this.goCard = null;
		this.HideUIs(false);
	}

	private void SetLifetimeUI()
	{
		if (this.LifetimeGO == null)
		{
			return;
		}
		if (this.TimeLeftTask != null)
		{
			if (!this.LifetimeGO.activeSelf)
			{
				this.LifetimeGO.SetActive(true);
			}
			this.LabelLifetime.text = Localization.instance.Get("UIInfoLifetime").Replace("%d", UITools.GetTimeLeftOneUnitString((int)this.TimeLeftTask.TimeLeft));
			// The slider shows the fraction of lifetime left, so 0.25 complete shows as 0.75.
			this.SliderLifetime.sliderValue = 1f - this.TimeLeftTask.PercentComplete;
		}
		else if (this.LifetimeGO.activeSelf)
		{
			this.LifetimeGO.SetActive(false);
		}
	}
}
