/*
 * Tracks an object's health and applies damage and healing that arrive through Unity's
 * BroadcastMessage("ReceiveAttack"). It also drives the on-screen feedback: a health bar that
 * follows the object, floating combat numbers, and a glow tint on the object's renderers. Maximum
 * health is looked up per level in MaxHealthAtLevel, and the level comes from a BuildingUpgrade
 * component when one is attached. When health reaches zero outside replay playback, the object is
 * marked dead, challenge and replay events are recorded, and "HealthDepleted" is broadcast so
 * other components can react. Every damaging attack ends with a "PostAttack" broadcast, and only
 * current health is serialized.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Receive damage from Attack
public class Attackable : MonoBehaviour, ISerializable
{
    /// <summary>
    /// When false, the health bar is destroyed once healing or repair brings health back up to the
    /// maximum; when true, the bar stays.
    /// </summary>
    public bool HealthBarAlwaysOn = false;
    public GameObject HealthBarPrefab;
    UISlider HealthBarSlider;
    /// <summary>
    /// A non-null HealthBar means a bar already exists, and CreateHealthBar relies on that to avoid
    /// making a second one.
    /// </summary>
    GameObject HealthBar;
    /// <summary>
    /// Set by SetBattleEndMode; from then on ReceiveAttack ignores every incoming attack.
    /// </summary>
    bool bBattleEnded = false;

    public string SerializedName{
        get{ return "Attackable"; }
    }

    int internalLevel = 0;
    /// <summary>
    /// Reads the BuildingUpgrade component's level when one is attached, and the locally stored
    /// level otherwise. The setter only writes the local value, so assignments do not change what
    /// the getter returns while an upgrade component is present.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            if (UpgradeComponent != null)
                return UpgradeComponent.CurrentLevel;
            
            else
                return internalLevel;
        }
        set
        {
            internalLevel = value;
        }
    }

    /// <summary>
    /// Renderers that receive the glow tint; if the inspector leaves this empty, Awake fills it
    /// with every child renderer.
    /// </summary>
    public Renderer[] FlashingRendererComponents;
	
    /// <summary>
    /// Created lazily on the first frame that needs a tint and reused afterwards, together with the
    /// "_GlowColor" shader ID below.
    /// </summary>
    MaterialPropertyBlock MatProps;
    int MatPropColorID;
    /// <summary>
    /// ColorFlashTime is the length in seconds of the damage and heal flashes and also the period
    /// of the buff pulse. ColorFlashRate is the minimum time that must pass before a heal flash may
    /// restart.
    /// </summary>
    float ColorFlashTime = .5f, ColorFlashRate = 0.2f;
    protected Color ColorFlashDamageColor = new Color(1f, 0.0f, 0.0f, 0.25f);
    protected Color ColorFlashHealColor = new Color(0f, 1f, 0.0f, 0.75f);
    protected Color ColorFlashBuffColor = new Color(0.25f, 0.75f, 1, 0.75f);
    /// <summary>
    /// Countdowns in seconds. Zero means idle, and a value that drops below zero is reset to zero
    /// on the next frame.
    /// </summary>
    float ColorFlashDamageTimeRemaining, ColorFlashHealTimeRemaining, ColorFlashBuffTimeRemaining;
	
    [AudioCueRefAttr] public AudioCue HealthDepletedCue;
	
    float prevSliderVal;
	
    [EnumArrayAttr(typeof(BuildingData.eBuildData))]
    public float[] MaxHealthAtLevel;
    public float MaxHealth
    {
        // Indexed by CurrentLevel. If the array is too short, an error is logged and 1 is
        // returned, so callers still get a positive divisor: with 3 entries and level 3, the
        // result is 1.
        get
        {
            if (MaxHealthAtLevel.Length <= CurrentLevel)
            {
                Debug.LogError("ERROR: Missing health for Upgrade Level in: " + gameObject);
                return 1;
            }
			
            return MaxHealthAtLevel[CurrentLevel];
        }
    }
    public float MaxHealthNext
    {
        // Returns the current maximum when no next entry exists, so GetUpgradeInfos sees a
        // difference of zero at the last level.
        get
        {
            if (CurrentLevel + 1 >= MaxHealthAtLevel.Length)
                return MaxHealth;

            return MaxHealthAtLevel[CurrentLevel + 1];
        }
    }
    float InternalHealth;
    public float CurrentHealth
    {
        get { return InternalHealth; }
        protected set { InternalHealth = value; }
    }
    public float CurrentHealthPercent
    {
        // For example, 150 health out of 600 gives 0.25.
        get { return CurrentHealth / MaxHealth; }
    }
    /// <summary>
    /// Read only by IsAttackable, where a value of zero makes the object untargetable.
    /// </summary>
    protected double AttackableMod = 1.0d;
    /// <summary>
    /// Multiplies incoming damage in ReceiveAttack and is exposed as DamageMod. A value that makes
    /// the result negative turns the attack into healing.
    /// </summary>
    protected double TakenDamageMod = 1.0d;
    public double DamageMod
    {
        get
        {
            return TakenDamageMod;
        }
        set
        {
            TakenDamageMod = value;
        }
    }
    public bool IsDead
    {
        get { return bHasDied; }
    }

    /// <summary>
    /// Optional sibling components fetched in Awake; either may be null.
    /// </summary>
    BuildingUpgrade UpgradeComponent;
    BuildingRepair RepairComponent;

    /// <summary>
    /// HealerDetection checks this before it accepts the object as a heal target.
    /// </summary>
    public bool CanBeHealed;
    protected bool bHasDied = false;

    HUDText HUDTextComp = null;

    /// <summary>
    /// Set by ReplayDestroy; during replay playback, a lethal hit only kills the object once this
    /// is true.
    /// </summary>
    bool bReplayDestroyed = false;

    public bool bDealDamageToSelf = false;

    void Awake()
    {
        prevSliderVal = -1f;

        UpgradeComponent = GetComponent<BuildingUpgrade>();
        RepairComponent = GetComponent<BuildingRepair>();

        // Must come after UpgradeComponent is fetched, because MaxHealth reads CurrentLevel, which
        // depends on that component.
        CurrentHealth = MaxHealth;

        if (FlashingRendererComponents.Length == 0)
            FlashingRendererComponents = GetComponentsInChildren<Renderer>();
    }

    /// <summary>
    /// Creates a combat-text widget under the panel referenced by the "Player" object and makes it
    /// follow this transform. Until this runs, HUDTextComp is null and ShowDamage and ShowHeal do
    /// nothing.
    /// </summary>
    protected void Start()
    {
        UIPanelReferences panelRefs = GameObject.Find("Player").GetComponent<UIPanelReferences>();
        GameObject ParentPanel = panelRefs.CombatTextPanel;
        GameObject combatText = NGUITools.AddChild(ParentPanel, panelRefs.CombatTextPrefab);
        HUDTextComp = combatText.GetComponent<HUDText>();
        UIFollowTarget followTarget = combatText.GetComponent<UIFollowTarget>();
        followTarget.target = transform;
    }

    public void Update()
    {
        UpdateHealthBar();
        UpdateColorFlash();
    }

    private void UpdateColorFlash()
    {
        if (FlashingRendererComponents.Length == 0)
            return;

        bool updateColor = false;
        Color outColor = new Color(0,0,0,0);
        float timeRatio = 0f;
        // The damage flash takes priority: a heal flash is only drawn once the damage countdown
        // has reached zero.
        if (ColorFlashDamageTimeRemaining != 0f)
        {
            // An overshot countdown is reset here, but updateColor is still set. The renderers
            // therefore receive the fully transparent outColor, which clears the tint.
            if (ColorFlashDamageTimeRemaining < 0f)
            {
                ColorFlashDamageTimeRemaining = 0f;
            }
            else
            {
                outColor = ColorFlashDamageColor;
                timeRatio = ColorFlashDamageTimeRemaining / ColorFlashTime;
                // Alpha fades with the fifth power of the remaining fraction. At 0.25 s left of
                // 0.5 s the ratio is 0.5, and the alpha is multiplied by 0.03125.
                outColor.a *= Mathf.Pow(timeRatio, 5f);

                ColorFlashDamageTimeRemaining -= Time.deltaTime;
            }
            updateColor = true;
        }
        else if (ColorFlashHealTimeRemaining != 0f)
        {
            if (ColorFlashHealTimeRemaining < 0f)
            {
                ColorFlashHealTimeRemaining = 0f;
            }
            else
            {
                outColor = ColorFlashHealColor;
                timeRatio = ColorFlashHealTimeRemaining / ColorFlashTime;
                outColor.a *= Mathf.Pow(timeRatio, 5f);

                ColorFlashHealTimeRemaining -= Time.deltaTime;
            }
            updateColor = true;
        }
        
        // The buff pulse can run alongside a damage or heal flash, but it is skipped once the
        // object is dead.
        if (ColorFlashBuffTimeRemaining != 0f && !IsDead)
        {
            if (ColorFlashBuffTimeRemaining < 0f)
            {
                ColorFlashBuffTimeRemaining = 0f;
            }
            else
            {
                Color var = ColorFlashBuffColor;
                float flashOffset = transform.position.x * .03f; //Apply a small time offset per unit position
                // PingPong over ColorFlashTime runs from 0 to 0.5 and back, so SmoothStep yields
                // at most 0.5. With the default buff color, the alpha therefore peaks at 0.375.
                var.a *= Mathf.SmoothStep(0, 1, Mathf.PingPong(Time.timeSinceLevelLoad + flashOffset, ColorFlashTime));
                
                //If we we time ratio from the previous damage colors, blend it in
                if (timeRatio > 0f)
                    outColor = Color.Lerp(var, outColor, timeRatio);
                else
                    outColor = var;

                ColorFlashBuffTimeRemaining -= Time.deltaTime;
            }
            updateColor = true;
        }

        if (updateColor)
        {
            // After the first use, the block is cleared before the color is added, so only the
            // glow color is set on it.
            if (MatProps == null)
            {
                MatProps = new MaterialPropertyBlock();
                MatPropColorID = Shader.PropertyToID("_GlowColor");
            }
            else
            {
                MatProps.Clear();
            }

            MatProps.AddColor(MatPropColorID, outColor);

            // Renderers that are inactive or disabled keep their previous block. Null entries only
            // log a warning.
            foreach(Renderer rend in FlashingRendererComponents)
            {
                if (rend != null)
                { 
                    if (rend.gameObject.activeInHierarchy && rend.enabled)
                        rend.SetPropertyBlock(MatProps);
                }
                else
                {
                    Debug.LogWarning(gameObject + " has bad FlashingRendererComponents in Attackable.");
                }
            }
        }
    }

    /// <summary>
    /// These three handlers take an on/off flag. Only true starts a buff pulse; false leaves the
    /// current pulse to run out on its own.
    /// </summary>
    void UnitBuffedHalfSecond(bool on)
    {
        if (on)
            UnitBuffed(0.5f);
    }

    void UnitBuffedTwoSeconds(bool on)
    {
        if (on)
            UnitBuffed(2f);
    }

    void UnitBuffedFiveSeconds(bool on)
    {
        if (on)
            UnitBuffed(5f);
    }

    void UnitBuffed(float buffDuration)
    {
        // A shorter buff never cuts a longer one short: a 0.5 s buff arriving with 3 s remaining
        // leaves 3 s.
        ColorFlashBuffTimeRemaining = Mathf.Max(buffDuration, ColorFlashBuffTimeRemaining);
    }

    /// <summary>
    /// The incoming AttackInfo is the same object every receiver of the broadcast sees. In the
    /// healing case its DamageAmount is overwritten, and the method returns before "PostAttack" is
    /// sent.
    /// </summary>
    void ReceiveAttack(AttackInfo info)
    {
        // Battle ended, HALT
        if (bBattleEnded)
            return;
		
        // 40 damage with a modifier of 0.5 gives 20. With a modifier of -1 it gives -40, which
        // becomes a 40-point heal.
        float localDamage = info.DamageAmount * (float)TakenDamageMod;

        if (localDamage < 0f)
        {
            info.DamageAmount = -localDamage;
            RecieveHealth(info);
            return;
        }
        
        // A dead object still loses health, clamped to zero below, but shows no flash.
        if (!bHasDied)
        {
            ColorFlashDamageTimeRemaining = ColorFlashTime;
        }

        CurrentHealth -= (localDamage);
        if (CurrentHealth <= 0f)
        {
            CurrentHealth = 0f;

            if (!bHasDied)
            {
                // In REPLAY mode, a lethal hit leaves health at zero without killing the object
                // unless ReplayDestroy ran first.
                if (PlayerManager.CurrentGameMode != PlayerManager.EGameMode.REPLAY || bReplayDestroyed)
                {
                    // Must run before the health bar step below: bHasDied is true from here on, so
                    // no bar or damage number is shown for the killing hit.
                    SetHasDied();

                    // Award XP to attacker
                    if (this as UnitAttackable != null)
                    {
                        // Kill rewards need a non-null Source. Attacks created by ReplayDestroy
                        // and by battle end pass null, so they award nothing.
                        if (info.Source != null)
                        {
                            if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING
                                || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.DEFENDING)
                            {
                                (this as UnitAttackable).AwardKillRewards();
                            }
                        }
                        
                        // Add replay event
                        new ReplayEventHealthDepleted(GetComponent<UnitInfo>().SetSpawnedIndex(), false); 
                    }
                    else
                    {
                        // Objects other than units are expected to carry BuildingPlacement; its
                        // reference ID identifies the building in the replay event.
                        new ReplayEventHealthDepleted(GetComponent<BuildingPlacement>().SerializedReferenceId, true); 
                    }
                    // DontRequireReceiver prevents an error when no component on this object or
                    // its children handles the message.
                    BroadcastMessage("HealthDepleted", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        // Health Bars
        if (!bHasDied)
        {
            CreateHealthBar();
            ShowDamage(localDamage);
        }

        // Inform Repair that we're being attacked
        if (RepairComponent != null)
        {
            // Reported on every hit, including the killing one, with the already clamped health.
            RepairComponent.ReportDamage(CurrentHealth);
        }

        // Since this is a non-callback message, Anyone who needs to sense
        // damage and handle things can listen for this.
        BroadcastMessage("PostAttack", info, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Routes a replay death through the normal damage path by sending an attack equal to current
    /// health, which brings health to exactly zero when TakenDamageMod is 1. If the object is still
    /// alive afterwards, for example because a smaller modifier left health above zero,
    /// "HealthDepleted" is broadcast directly, and that handler calls SetHasDied.
    /// </summary>
    void ReplayDestroy()
    {
        AttackInfo info = new AttackInfo(null, CurrentHealth);
        bReplayDestroyed = true;
        BroadcastMessage("ReceiveAttack", info);

        if (!bHasDied)
        {
            BroadcastMessage("HealthDepleted", SendMessageOptions.DontRequireReceiver);
        }
    }

    void ShowDamage(float damage)
    {
        if (HUDTextComp != null)
            ShowHUDText(((int)System.Math.Abs(damage)).ToString(), Color.red, 0.05f);
    }

    void ShowHeal(float heal)
    {
        if (HUDTextComp != null)
            ShowHUDText(((int)System.Math.Abs(heal)).ToString(), Color.green, 0.05f);
    }

    /// <summary>
    /// Requires HUDTextComp to be set; both callers check it first.
    /// </summary>
    void ShowHUDText(string s, Color c, float stayTime)
    {
        HUDTextComp.Add(s, c, stayTime);
    }

    /// <summary>
    /// Only the first call records anything. A unit kill counts toward the total and the
    /// unit-specific challenges in every mode, while a building counts only in ATTACKING mode. The
    /// building key is the object name with "(Clone)" removed.
    /// </summary>
    protected void SetHasDied()
    {
        if (!bHasDied)
        {
            bHasDied = true;

            UnitInfo unitInfo = GetComponent<UnitInfo>();
            if (unitInfo != null)
            {
                ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.TotalUnitsKilledCount, string.Empty);
                ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.SpecificUnitsKilledCount, unitInfo.SpawnStat.ToString());
                ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.SpecificUnitsKilledCount, unitInfo.SpawnCategoryStat.ToString());
            }

            BuildingInfo buildingInfo = GetComponent<BuildingInfo>();
            if (buildingInfo != null && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
            {
                ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.SpecificBuildingTypeDestroyedCount, name.Replace("(Clone)", string.Empty));
                ActiveChallengeManager.ChallengeEventRelative(ChallengeRule.RuleValueTypes.BuildingDestroyedCount, string.Empty);
            }  
        }
    }

    /// <summary>
    /// Reached through the "HealthDepleted" broadcast. SetHasDied does nothing if the object is
    /// already dead, so calling it again here is harmless.
    /// </summary>
    protected void HealthDepleted()
    {
        SetHasDied();

        if(HealthDepletedCue != null)
        {
            HealthDepletedCue.Play();
        }

        DestroyHealthBar();
    }

    /// <summary>
    /// Returns true only if health was below the maximum before the heal; HealerDetection uses this
    /// to decide whether anything was healed. A dead object receives nothing.
    /// </summary>
    public bool RecieveHealth(AttackInfo info)
    {
        bool retVal = false;
        // Early out
        if (bHasDied)
            return retVal;

        if (CurrentHealth < MaxHealth)
        {
            retVal = true;
            // With the defaults, a heal flash restarts only when less than 0.3 s of the previous
            // one remains, that is, after at least 0.2 s.
            if (ColorFlashTime - ColorFlashHealTimeRemaining > ColorFlashRate)
                ColorFlashHealTimeRemaining = ColorFlashTime;
        }

        CurrentHealth += info.DamageAmount;
        // Overhealing is clamped. When health reaches the maximum, no heal number is shown and the
        // bar is removed unless HealthBarAlwaysOn is set.
        if (CurrentHealth >= MaxHealth)
        {
            CurrentHealth = MaxHealth;
            if (HealthBarAlwaysOn == false)
                DestroyHealthBar();
        }
        else
        {
            ShowHeal(info.DamageAmount);
        }

        return retVal;
    }

    // A mode during which ONLY interactions with other buildings are allowed
    void SetPlacementMode(bool bMode)
    {
        // While in placement mode we turn off interaction
        enabled = !bMode;
    }

    public bool IsAttackable()
    {
        // All three conditions must hold: health above zero, a nonzero AttackableMod, and not
        // dead.
        return CurrentHealth > 0 && AttackableMod != 0d && IsDead == false;
    }

    /// <summary>
    /// Re-enables the component, which resumes Update, and sets health directly without clamping it
    /// to the maximum. The bar stays visible while health is below the maximum.
    /// </summary>
    public void RepairToHealth(float NewHealth)
    {
        enabled = true;

        CurrentHealth = NewHealth;
        if (CurrentHealth < MaxHealth)
            CreateHealthBar();
        else if (HealthBarAlwaysOn == false)
            DestroyHealthBar();
    }

    void HealPercent(float percent)
    {
        // The percent is a fraction of the maximum. With MaxHealth 400, current health 300 and
        // percent 0.5, the sum is 500, which is clamped to 400.
        float healAmount = MaxHealth*percent + CurrentHealth;
        if (healAmount > MaxHealth)
        {
            healAmount = MaxHealth;
        }

        RepairToHealth(healAmount);
    }

    void SetBuildingLevel(int NewLevel)
    {
        // Refills health to the maximum of whatever level CurrentLevel reports.
        CurrentHealth = MaxHealth;
    }

    public bool Serialize(ISerializeContext ctx)
    {
        bool bSuccess = true;
        // Only InternalHealth is read or written, under the key "CurrentHealth"; the result is
        // false if that call fails.
        bSuccess = ctx.SerializeValue<float>("CurrentHealth", ref InternalHealth) && bSuccess;
        return bSuccess;
    }

    public bool SerializedDataMissingIsError
    {
        get { return true; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }

    /// <summary>
    /// Called with the loaded building object. It lowers stored health if the maximum has since
    /// dropped, and keeps the component enabled only for finished buildings that still have health.
    /// The object b must carry a BuildingInfo component.
    /// </summary>
    public void PostLoadBuilding(GameObject b)
    {
        // Fix if Max changes
        if (CurrentHealth > MaxHealth)
            CurrentHealth = MaxHealth;
			
        BuildingInfo buildingInfo = b.GetComponent<BuildingInfo>();
        enabled = buildingInfo.bIsBuilt && CurrentHealth > 0;
    }

    private void UpdateHealthBar()
    {
        if (HealthBar == null)
            return;
		
        // Called every frame from Update while a bar exists, and also once from CreateHealthBar to
        // set the initial value.
        float cur = CurrentHealth / MaxHealth;
        if (cur != prevSliderVal)
        {
            HealthBarSlider.sliderValue = cur;
        }
    }

    protected void CreateHealthBar()
    {
        if (HealthBar != null)
            return;
		
        // Nothing is created when no "PANEL_DYNAMIC" object exists, and later hits will try again.
        GameObject panel = GameObject.Find("PANEL_DYNAMIC");
        if (panel != null)
        {
            HealthBar = NGUITools.AddChild(panel, HealthBarPrefab);
            HealthBarSlider = HealthBar.GetComponent<UISlider>();

            HealthBar.transform.rotation = panel.transform.rotation;

            UIFollowTarget follow = HealthBar.GetComponent<UIFollowTarget>();
            follow.target = gameObject.transform;

            UpdateHealthBar();

            // Super Unit
            SuperUnitComponent superUnitInfo = GetComponent<SuperUnitComponent>();
            // The super unit's level is zero-based, so level 0 is shown as "1".
            if (superUnitInfo != null)
                HealthBar.GetComponentInChildren<UILabel>().text = (superUnitInfo.SuperUnitDef.CurrentLevel + 1).ToString();
        }
    }

    public void DestroyHealthBar()
    {
        if (HealthBar != null)
            NGUITools.Destroy(HealthBar);
    }

    /// <summary>
    /// The widget is deactivated first so the text vanishes at once. Then it is destroyed and the
    /// reference is dropped, so later Show calls skip it.
    /// </summary>
    public void DestroyHUDText()
    {
        if (HUDTextComp != null)
        {
            HUDTextComp.gameObject.SetActive(false);
            NGUITools.Destroy(HUDTextComp.gameObject);
            HUDTextComp = null;
        }
    }

    /// <summary>
    /// The bar and the combat text live under separate UI panels, so they would outlast this object
    /// if not destroyed here.
    /// </summary>
    void OnDestroy()
    {
        DestroyHealthBar();
        DestroyHUDText();
    }

    protected void SetBattleEndMode(bool bAttackerWins)
    {
        // From now on, attacks are ignored.
        bBattleEnded = true;
        DestroyHealthBar();
    }

    void GetUpgradeInfos(List<BuildingUpgrade.BuildingUpgradeInfo> infos)
    {
        if (MaxHealthNext > MaxHealth)
        {
            // Adds a "+N" health entry only when the next level raises the maximum: going from 500
            // to 650 gives "+150".
            infos.Add(new BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.HEALTH, ("+" + (MaxHealthNext - MaxHealth))));
        }
    }
}
