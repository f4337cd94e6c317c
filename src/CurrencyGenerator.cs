/*
 * Accumulates one currency type in the building's own storage over time, up to the capacity of its
 * upgrade level, and pays it out to the player's currency on collection. Earning is modelled by a
 * single Task whose duration is the time to fill the remaining capacity at the current rate. The
 * amount earned so far is therefore PercentComplete times that remaining capacity.
 * GenerateResources folds that share into AmountStored and aborts the task, and
 * StartGenerationTask sizes a new one. Collection, upgrades and attacks follow this
 * fold-then-restart order around the shared AmountStored and GenerationTask. Attack handlers
 * snapshot storage and health when an attack starts and derive losses from the health lost, while
 * Update drives the collect icon and fill visuals.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CurrencyGenerator : MonoBehaviour, ISerializable, ITaskable
{
	/// <summary>
	/// Also indexes the player's CurrencyComponents array and makes this component's save name
	/// unique per type.
	/// </summary>
	public GameCurrencyComponent.CurrencyTypes GeneratesType;
	/// <summary>
	/// Projected stored amounts below this never show the collect icon unless storage is full.
	/// </summary>
	public int MinAmountToShow = 10;
	/// <summary>
	/// One entry per upgrade level, indexed by BuildingUpgrade.CurrentLevel; entry 0 is used when
	/// there is no upgrade component.
	/// </summary>
	public LevelGenerationInfo[] GenerationInfo;
	public GameObject UIEconReadyPrefab;
	public GameObject IconLocObj;
	public GameObject FXRetrieve;
	public GameObject ButtonCollect;
	public GameObject HUDTextPrefab;
	/// <summary>
	/// The fraction of capacity the projected amount must reach before the icon appears; e.g. 0.25
	/// with capacity 200 needs 50.
	/// </summary>
	public float ShowIconMult;
	public AudioCue[] SoundCues;
	public AudioCue SpitSoundCue;
	/// <summary>
	/// Limits the storage-full floating text to once per 5 seconds; AllowGenFullMsg resets it.
	/// </summary>
	private bool bGenFullMsg = true;
	public Color32 FloatingTextColor;
	public float FloatingTextDuration;
	/// <summary>
	/// When positive, this pool replaces stored currency as the loot pool in ReportMaxLostResources
	/// and lifts the storage cap in ReportLostResources; it is saved by Serialize.
	/// </summary>
	public int SinglePlayerTickets;
	public bool bDebugFill;
	
///////////////////////////////////Serializable/////////////////////////////////
	public int SerializedReferenceId { get; set; }
	/// <summary>
	/// One name per currency type, so saved data is keyed by what the generator produces.
	/// </summary>
	public string SerializedName { get { return "CurrencyGenerator_" + GeneratesType.ToString(); } }

////////////////////////Get from Current Upgrade Level//////////////////////////
	[HideInInspector]public double GenerationRate
	{
		get
		{
			if(UpgradeComponent != null)
			{	
				// A level past the end of the table is logged and yields 1.
				if(GenerationInfo.Length <= UpgradeComponent.CurrentLevel)
				{
					Debug.LogError("ERROR: CurrencyGenerator: Missing generation info for upgrade Level in: " + this.gameObject);
					return 1;
				}
				return GenerationInfo[UpgradeComponent.CurrentLevel].GenerationRate;
			}
				
			return GenerationInfo[0].GenerationRate;
		}
	}
	
	[HideInInspector]public double NextGenerationRate
	{
		get
		{
			if(UpgradeComponent != null)
			{
				// At max level the next value equals the current one, so GetUpgradeInfos adds no
				// line for it.
				if(UpgradeComponent.IsAtMaxLevel())
					return GenerationInfo[UpgradeComponent.CurrentLevel].GenerationRate;
				else
					return GenerationInfo[UpgradeComponent.CurrentLevel+1].GenerationRate;
			}
				
			return GenerationInfo[0].GenerationRate;
		}
	}
	
	[HideInInspector] public double TotalMaximumGenerationRate
	{
		get
		{
			// The last table entry holds the highest-level value.
			if(UpgradeComponent != null)
				return GenerationInfo[GenerationInfo.Length-1].GenerationRate;
			
			return GenerationInfo[0].GenerationRate;
		}
	}
	
	public int MaximumCapacity
	{
		get
		{
			if(UpgradeComponent != null)
			{
				if(GenerationInfo.Length <= UpgradeComponent.CurrentLevel)
				{
					Debug.LogError("ERROR: CurrencyGenerator: Missing MaximumCapacity info for upgrade Level in: " + this.gameObject);
					return 1;
				}
				return GenerationInfo[UpgradeComponent.CurrentLevel].MaximumCapacity;
			}
				
			return GenerationInfo[0].MaximumCapacity;
		}
	}

	[HideInInspector] public int NextMaximumCapacity
	{
		get
		{
			if(UpgradeComponent != null)
			{
				if(UpgradeComponent.IsAtMaxLevel())
					return GenerationInfo[UpgradeComponent.CurrentLevel].MaximumCapacity;
				else
					return GenerationInfo[UpgradeComponent.CurrentLevel+1].MaximumCapacity;
			}
				
			return GenerationInfo[0].MaximumCapacity;
		}
	}

	[HideInInspector] public int TotalMaximumCapacity
	{
		get
		{
			if(UpgradeComponent != null)
				return GenerationInfo[GenerationInfo.Length-1].MaximumCapacity;
			
			return GenerationInfo[0].MaximumCapacity;
		}
	}

//////////////////////////////////////Data//////////////////////////////////////
	private ParticleSystem PSRetrieve;
	private Animator animBlg;
	private bool bPlaceMode = false;

	private double AmountStoredInternal = 0;
	/// <summary>
	/// Every assignment is clamped to [0, MaximumCapacity]; e.g. setting 130 with capacity 100
	/// stores 100.
	/// </summary>
	private double AmountStored
	{
		get { return AmountStoredInternal; }
		set	{ 
				AmountStoredInternal = value;
				if(value < 0)
					AmountStoredInternal = 0;
				
				if(value > MaximumCapacity)
					AmountStoredInternal = MaximumCapacity;
			}
	}
	
	/// <summary>
	/// Its duration is the time to fill the capacity that was left when it started, so
	/// PercentComplete times the remaining capacity is what has been earned; null while generation
	/// is stopped.
	/// </summary>
	private Task GenerationTask = null;
	private BuildingUpgrade UpgradeComponent = null;
	private bool bIsUpgrading = false;
	
	//for attack damage.
	private bool bUnderAttack = false;
	private Attackable AttackableComp = null;
	/// <summary>
	/// Health before the first hit of an attack, or max health after ReportMaxLostResources; losses
	/// scale with the fraction of it lost.
	/// </summary>
	private float InitialAttackHealth = 0;
	/// <summary>
	/// Storage snapshot taken when an attack starts; it is the base for every loss calculation.
	/// </summary>
	private double InitialAttackResources = 0;
	public ParticleSystem AttackTicketEffect = null;
	
	//----Cache.
	private GameObject goCollectUI = null;
	private GameObject playerObj = null;
    private PlayerManager pmPlayerMan = null;
    private AttackingArmyManager attackingManager = null;
	
////////////////////////////////////////////////////////////////////////////////	
	void Awake ()
	{
		bIsUpgrading = false;
		bUnderAttack = false;
		UpgradeComponent = GetComponent<BuildingUpgrade>();
		AttackableComp = GetComponent<Attackable>();
		// Requires an object named Player with a PlayerManager; both are cached for collection and
		// saving.
		playerObj = GameObject.Find("Player");
		pmPlayerMan = playerObj.GetComponent<PlayerManager>();
		if(FXRetrieve != null)
			PSRetrieve = FXRetrieve.GetComponent<ParticleSystem>();
	}
	
	void Start()
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
			BroadcastMessage("SelectionOverride", this);
		
		animBlg = GetComponent<Animator>();
	}
	
	void OnDestroy()
	{
		HideResourceIcon();
	}

	////////////////////////////////////////////////////////////////////////////
	private void EditorUpload()
	{
	}

	//Syncs changes to the amount generated since the last time threshold.
	void GenerateResources()
	{
		if(GenerationTask == null)
			return;
		
		// Example: 20 stored, capacity 100 and a task 50% done add 40, giving 60.
		AmountStored += GetResourceDelta();
		
		// The old task was sized for the old remaining capacity, so it is aborted; callers restart
		// with StartGenerationTask, which sizes a new one from the new amount.
		GenerationTask.AbortTask();
		GenerationTask = null;
		// The scheduled fill notification belonged to the aborted task.
		NotificationManager.instance.CancelNotification("CurrencyGeneration");
	}
	
	//Free currency for this building.
	private double GetResourceDelta()
	{
		if(GenerationTask == null)
			return 0;
		
		double delta = GenerationTask.PercentComplete * (MaximumCapacity - AmountStored);

		//Enforce range.
		if(delta + AmountStored > MaximumCapacity)
			delta = MaximumCapacity - AmountStored;
		
		if(delta < 0)
			delta = 0;
		
		return delta;
	}
	
	public void TaskComplete( Task CompletedTask )
	{
		// Reaching the task's end means the whole remaining capacity has been earned.
		AmountStored = MaximumCapacity;
		GenerationTask = null;
	}
	////////////////////////////////////////////////////////////////////////////
	
	private void RetrieveResources()
	{
		//--Since we can't directly manipulate current.
		double preflooredValue	= AmountStored - System.Math.Floor(AmountStored);
		double oldAmountStored = AmountStored;

		// Only whole units go to the player's currency component. Its return value becomes the new
		// stored amount, and the fraction is added back; e.g. 42.7 stored sends 42 and keeps 0.7
		// on top of the returned value.
		AmountStored = pmPlayerMan.CurrencyComponents[(int)GeneratesType].ModifyCurrency( new ModifyCurrencyParam(GeneratesType, 
			(int)System.Math.Floor(AmountStored), "CurrencyGenerator", false ));
		
		AmountStored += preflooredValue;
		
		// An unchanged amount means nothing moved to the player.
		if(oldAmountStored != AmountStored)
		{
			// Picks a cue by what remains stored: with 4 cues, 50 of 100 left gives index 2, and
			// an empty store gives 0.
			int SoundIndex = (int)Mathf.Clamp( (float)AmountStored/MaximumCapacity * SoundCues.Length, 0f, SoundCues.Length-1);
			SoundCues[ SoundIndex ].Play();
			HideResourceIcon();
			PlayRetrieveFX(oldAmountStored-AmountStored);
			//Log single econ sink event
			UberNet.PutEventExternal("Currency." + GameCurrencyComponent.GetTwoCharCode(GeneratesType) 
					+ ".Generator." + (oldAmountStored-AmountStored).ToString(), string.Empty, null);
		}
		else
		{
			// Min holds the currency's maximum and Max its current amount, so the storage-full
			// text plays only when the player's currency has reached its maximum.
			double Min = pmPlayerMan.CurrencyComponents[(int)GeneratesType].Maximum;
			double Max = pmPlayerMan.CurrencyComponents[(int)GeneratesType].Amount;
			if(Min <= Max)
				PlayRetrieveFX(0, true);
			
			BroadcastMessage("ShowPieMenu");
		}
		
		double amount = oldAmountStored - AmountStored;
		// One experience point per 50 units moved, truncated: 120 moved gives 2.
		ExperienceManager.ExpEvent((int)(amount/50), transform.position, true, PlayerManager.EGameMode.NORMAL);
		playerObj.GetComponent<StatManager>().StatEvent(GameStat.EStats.ResourcesBanked, oldAmountStored - AmountStored, false);
		playerObj.GetComponent<PlayerManager>().AutoSave();
	}
	////////////////////////////////////////////////////////////////////////////
	private void PlayRetrieveFX(double Amount, bool bAtMax = false)
	{
		GameObject HudObj = GameObject.Find("PANEL_DYNAMIC");
		GameObject TextObj = NGUITools.AddChild(HudObj, HUDTextPrefab);
		
		if(TextObj)
		{
			HUDText textComponent = TextObj.GetComponent<HUDText>();
			if(bAtMax)
			{
				if(bGenFullMsg)
				{
	            	textComponent.Add(Localization.instance.Get("CurrencyStorageFull"), FloatingTextColor, FloatingTextDuration);
					TextObj.transform.localScale = new Vector3(0.5f, 0.5f, 1);
	            	bGenFullMsg = false;
					Invoke("AllowGenFullMsg", 5.0f);
				}
			}
			else
			{
	        	textComponent.Add("+" + Amount.ToString(), FloatingTextColor, FloatingTextDuration);
				TextObj.transform.localScale = new Vector3(1, 1, 1);
			}
			
			//Follow location
			TextObj.GetComponent<UIFollowTarget>().target = IconLocObj.transform;
			
			//Destroy
			StartCoroutine(DestroyHUDText(TextObj, FloatingTextDuration));
			
		}
		
		//Stop after the right duration;
		float RetrieveFXTime;
		// Payouts smaller than one second of emission run for amount / emissionRate seconds.
		// Larger ones run 1 to 2.9 seconds by thirds of capacity: 50 of 100 gives floor(1.5) = 1,
		// and a full 100 gives 2.9.
		if(PSRetrieve != null && Amount < PSRetrieve.emissionRate)
			RetrieveFXTime = (float)Amount / PSRetrieve.emissionRate;
		else
		{
			float FillPercent = (float)(Amount / MaximumCapacity);
			float Sections = 1f / 3;
			RetrieveFXTime = Mathf.Clamp(Mathf.Floor(FillPercent / Sections), 1, 2.9f);
		}
		if(PSRetrieve != null)
			PSRetrieve.Play();
		if(animBlg != null)
			animBlg.SetBool("Firing", true);
		
		Invoke("StopRetrieveFX", RetrieveFXTime);
	}
	////////////////////////////////////////////////////////////////////////////
	void StopRetrieveFX()
	{
		if(PSRetrieve != null)
			PSRetrieve.Stop();
		if(animBlg != null)
			animBlg.SetBool("Firing", false);
	}
	
	////////////////////////////////////////////////////////////////////////////
	void AllowGenFullMsg()
	{
		bGenFullMsg = true;
	}
	
	////////////////////////////////////////////////////////////////////////////
	IEnumerator DestroyHUDText(GameObject go, float time)
    {
		yield return new WaitForSeconds(time);
		Destroy(go);
    }
	////////////////////////////////////////////////////////////////////////////
	public float MaxPercentLostByDamage = 0.7f;
	////////////////////////////////////////////////////////////////////////////
	void Update()
	{
		// Runs every frame while enabled, so the icon appears and disappears as storage fills or
		// building state changes.
		if(CanShowCollectIcon())
			ShowResourceIcon();
		else
			HideResourceIcon();
	}
	////////////////////////////////////////////////////////////////////////////
	bool CanShowCollectIcon()
	{
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			return false;
		
		if(bIsUpgrading)
			return false;
				
		if(!CanSingleClickCollect())
			return false;
		
		return true;
		
	}
	////////////////////////////////////////////////////////////////////////////
	//Tests if the particular settings of this building in its current state allow for instant retrieval.
	bool CanSingleClickCollect()
	{
		BuildingUpgrade up = gameObject.GetComponent<BuildingUpgrade>();
		if(up != null && up.IsUpgrading())
			return false;
		
		if(bPlaceMode == true)
			return false;
		
		BuildingInfo buildInfo = gameObject.GetComponent<BuildingInfo>();
		if(buildInfo != null && buildInfo.IsDead())
			return false;
		
		// Full storage is collectable even with no running task. Otherwise the projected amount,
		// stored plus the task's earned share, must reach both MinAmountToShow and ShowIconMult of
		// capacity.
		if(AmountStored >= MaximumCapacity)
			return true;
		
		//Resource generation isn't happening.
		if(GenerationTask == null)
			return false;
		
		//Amount that will be restored with this retrieval.
		double FinalAmountStored = AmountStored + GenerationTask.PercentComplete*(MaximumCapacity - AmountStored);
		
		//Too little to show data to player.
		if(FinalAmountStored < MinAmountToShow)
			return false;
		
		//Not enough to warrant retrieval action.
		if(FinalAmountStored < ShowIconMult * MaximumCapacity)
			return false;
		
		return true;
	}
////////////////////////////////////////////////////////////////////////////	
	void ShowResourceIcon()
	{
		// The icon is created once and forwards clicks and events to this object; creation is
		// skipped while the PANEL_DYNAMIC panel is missing.
		if(goCollectUI == null)
		{
            GameObject playerpanel = GameObject.Find("PANEL_DYNAMIC");
            if (playerpanel != null)
            {
                goCollectUI = NGUITools.AddChild(playerpanel, UIEconReadyPrefab);
                goCollectUI.GetComponent<UIFollowTarget>().target = IconLocObj.transform;
                goCollectUI.GetComponent<UIButtonMessage>().target = this.gameObject;
                goCollectUI.GetComponent<UIForwardEvents>().target = this.gameObject;
            }
		}
		
        //Visualization of the stored amount and the little ticket spit effect.
		if (CurrencyVisObjs.Length > 0)
		{
			if(CurrencyVisDelay < Time.time)
			{
				bool bNewOne = false;
				float interval = 1.0f / CurrencyVisObjs.Length;
				double valuePercent = (AmountStored / MaximumCapacity);
				// With N objects, index i is wanted when i <= floor(fill / (1/N)); e.g. 4 objects
				// at 60% give 2, so indices 0 to 2. Index 0 is wanted even when storage is empty.
				int amount = (int)(valuePercent / interval);
				for (int i = 0; i < CurrencyVisObjs.Length; i++)
				{
					// Objects above the fill index are hidden at once, while missing lower ones
					// only raise a flag; ShowNewTicket activates one of them later.
					if(i <= amount)
					{
						if(!CurrencyVisObjs[i].activeSelf)
							bNewOne = true;
					}
					else 
						if(CurrencyVisObjs[i].activeSelf)
							CurrencyVisObjs[i].SetActive(false);
				}
				
				//only play anim once per refresh
				if(bNewOne && animBlg != null)
				{
					// At most one object is added per 1.5 seconds, after a 0.075-second delay for
					// the spit animation.
					CurrencyVisDelay = Time.time + 1.5f;
					animBlg.SetBool("NewTicket", true);
					Invoke("ShowNewTicket",0.075f);
					SpitSoundCue.Play();
				}
			}
		}
	}
	void ShowNewTicket()
	{
		animBlg.SetBool("NewTicket", false);
		// Activates the first inactive object in array order, so the visuals fill from index 0
		// upward.
		foreach (GameObject vis in CurrencyVisObjs)
		{
			if(!vis.activeSelf)
			{
				vis.SetActive(true);
				break;
			}
		}
		
	}
	void HideResourceIcon()
	{
		if(goCollectUI != null)
		{
			NGUITools.Destroy(goCollectUI);
			goCollectUI = null;
		}
		foreach (GameObject vis in CurrencyVisObjs)
		{
			if (vis.activeSelf)
				vis.SetActive(false);
		}
	}
	
	////////////////////////////////////////////////////////////////////////////
	void OnClick()
	{
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			return;
		
		// Collection always runs in this order: fold earned currency into storage, pay it out,
		// then start a new task sized to the now-empty capacity.
		if(CanSingleClickCollect())
		{
			GenerateResources();
			RetrieveResources();
			StartGenerationTask();
		}
		//So you can show the build pie menu when you can't collect
		else if(bPlaceMode == false)
		{
			BroadcastMessage("ShowPieMenu");
		}
	}

	////////////////////////////////////////////////////////////////////////////
	void OnCollectResources()
	{
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			return;
		
		if(bPlaceMode == true)
			return;
		
		//Dead buildings cannot be harvested.
		BuildingInfo buildInfo = gameObject.GetComponent<BuildingInfo>();
		if(buildInfo != null && buildInfo.IsDead())
			return;

		// Unlike OnClick, this path skips the amount thresholds in CanSingleClickCollect, so any
		// earned amount is collected.
		GenerateResources();
		RetrieveResources();
		StartGenerationTask();
	}
////////////////////////////////////////////////////////////////////////////////
	void SetBuildingOnline(bool bIsOnline)
	{
		if(bIsOnline)
		{
			enabled = true;
			// StartGenerationTask does nothing if a task already exists, such as one restored from
			// a save.
			StartGenerationTask();
		}
		else
		{
			//finish current block of generation work.
			if(enabled == true)
				GenerateResources();
			// Going offline banks the earned share and aborts the task without restarting it.
			enabled = false;
		}
	}
////////////////////////////////////////////////////////////////////////////////
	void PostAttack(AttackInfo info)
	{
        if (attackingManager == null)
        {
            // Requires an object named AttackingPlayer; it is looked up once and cached.
            attackingManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        }
		
		if (attackingManager.IsChallengeAttack())
            return;
		
		// First hit of this attack: bank the earned share, then snapshot storage and the health
		// before this hit (current health plus the damage just taken).
		if(bUnderAttack == false)
		{
			GenerateResources();
			InitialAttackResources = AmountStored;
			InitialAttackHealth = AttackableComp.CurrentHealth + info.DamageAmount;
			bUnderAttack = true;
			// Generation restarts from the new stored amount, so the building keeps earning during
			// the attack.
			if(enabled == true)
				StartGenerationTask();
		}
		
		//work out how much you'd lose
		int amount = (int)(InitialAttackResources * (1 - AttackableComp.CurrentHealth/InitialAttackHealth));
		// Loss scales with the health lost: 100 stored, 500 health before the attack and 300 now
		// give 100 * (1 - 0.6) = 40, clamped to [0, snapshot].
		amount = Mathf.Clamp(amount, 0, (int)InitialAttackResources);
        attackingManager.SetLostResources(this, GeneratesType, amount);

        if (AttackTicketEffect != null && amount > 0)
        {
            AttackTicketEffect.gameObject.SetActive(true);
            // Hits within 0.25 seconds of each other keep the effect running by pushing its stop
            // back instead of replaying it.
            if (!IsInvoking("StopAttackTicketEffect"))
            {
                AttackTicketEffect.Play();
            }
            else
            {
                CancelInvoke("StopAttackTicketEffect");
            }
            Invoke("StopAttackTicketEffect", 0.25f);
        }
	}
    void StopAttackTicketEffect()
    {
        AttackTicketEffect.Stop();
    }

////////////////////////////////////////////////////////////////////////////////
	void HandleOfflineDamage( float damagePercent )
	{
		//Stop earning anything (because the building is destroyed).
		GenerateResources();
		
		// Loss is MaxPercentLostByDamage of storage scaled by damage: 0.7 with 100 stored and 0.5
		// damage loses 35.
		double startingAmount = AmountStored;
		
		//Clamp to max percent lost by damage.
		double loss = MaxPercentLostByDamage * startingAmount * damagePercent;
		
		//Subtract that amount from storage, up to MaxPercentLostByDamage of the max amount.
		AmountStored -= loss;
		
		if(AmountStored < 0)
			AmountStored = 0;
		
		//If we're still supposed to, restart generation.
		if(enabled == true)
			StartGenerationTask();
		
		//Notify the world outside of us if necessary.
		GameObject.Find("Player").GetComponent<PlayerManager>().ReportStolenResources
		(GeneratesType, (int)loss);
	}
////////////////////////////////////////////////////////////////////////////////	
	void ReportLostResources(AttackingArmyManager.AttackArmyData attackData)
	{
		GameObject player = GameObject.Find("Player");
		// Acts only on an attack that PostAttack or ReportMaxLostResources opened, and clears the
		// flag so the loss is applied once.
		if(bUnderAttack == true)
		{
            if (attackingManager == null)
            {
                attackingManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
            }
			
			if (attackingManager.IsChallengeAttack())
                return;
            
			bUnderAttack = false;
			
			//Clamp to max percent lost by damage.
			double amount;
            
            // A near-zero health baseline would mean dividing by almost zero, so no loss is
            // counted.
            if (InitialAttackHealth < 0.1)
            {
                amount = 0;
            }
            else
            {
                amount = InitialAttackResources * (1 - (AttackableComp.CurrentHealth / InitialAttackHealth));
            }
            
            amount = System.Math.Round(amount);
			
			if (amount <= 0)
				return;
			
			//safeguard - shouldn't happen?
			if(amount > AmountStored && SinglePlayerTickets <= 0)
			{
				// Without single-player tickets, the loss cannot exceed what is stored.
				amount = AmountStored;
			}
			
			// Storage drops by this type's share from the attack data, while the full rounded
			// amount is reported to the player; e.g. 40 with a share of 0.5 removes 20 and reports
			// 40.
			AmountStored -= attackData.resourcePercents[(int)GeneratesType] * amount;
			GameCurrencyComponent.ResourcesTakenParam resourceData =
				new GameCurrencyComponent.ResourcesTakenParam(GeneratesType, amount);
			player.SendMessage("ResourcesTaken", resourceData);
		}
	}
////////////////////////////////////////////////////////////////////////////////	
	void ReportMaxLostResources(AttackingArmyManager attackMan)
	{
        if (attackMan.IsChallengeAttack())
            return;
		//pretend it's lost the most it could
		float perc = AttackableComp.CurrentHealth / AttackableComp.MaxHealth;
		// Health fraction, capped at 1.
		if(perc > 1) perc = 1;
		if(SinglePlayerTickets > 0)
		{
			// Single-player: the whole ticket pool is at stake, and MaxPercentLostByDamage stays 1
			// for later offline damage.
			MaxPercentLostByDamage = 1;
			InitialAttackResources = SinglePlayerTickets;
		}
		else
		{
			//Stop earning anything (because the building is destroyed).
			GenerateResources();
			// E.g. 100 stored at full health with 0.7 gives 70, kept within [0, stored].
			InitialAttackResources = AmountStored * perc * MaxPercentLostByDamage;
			InitialAttackResources = (InitialAttackResources < 0) ? 0 : InitialAttackResources;
			InitialAttackResources = (InitialAttackResources > AmountStored) ? AmountStored : InitialAttackResources;
		}
		// The baseline becomes max health, so a later PostAttack, which skips its own snapshot
		// while bUnderAttack is set, measures loss from full health.
		InitialAttackHealth = AttackableComp.MaxHealth;
		bUnderAttack = true;
		//If we're still supposed to, restart generation.
		if(enabled == true && SinglePlayerTickets <= 0)
			StartGenerationTask();
		
		attackMan.SetMaxLostResources(this, GeneratesType, (int)InitialAttackResources);
	}
////////////////////////////////////////////////////////////////////////////////
	void SetUpgradeMode(bool bNewUpgrade)
	{
		// Starting an upgrade banks the earned share and stops. Finishing banks again and
		// restarts, so the new task uses the new level's rate and capacity.
		if(bNewUpgrade)
			GenerateResources();
		else
		{
			//restart
			GenerateResources();
			StartGenerationTask();
		}
		bIsUpgrading = bNewUpgrade;
	}
	////////////////////////////////////////////////////////////////////////////
	void HealthDepleted()
	{
		//Stop earning anything (because the building is destroyed).
		if(PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL)
			GenerateResources();
	}
	
	//----Refresh our production if required.
	////////////////////////////////////////////////////////////////////////////
	void RepairFinished( GameObject building )
	{
        // Repair restarts generation only for fully built buildings.
        if (GetComponent<BuildingInfo>().bIsBuilt)
			SetBuildingOnline(true);
	}
/////////////////////////////////////////////////////////////////////
	//Sets up th work.
	void StartGenerationTask()
	{
		if (GenerationTask == null)
		{
			// Duration is the time to fill what is left: capacity 100, 60 stored and 0.5 per
			// second give 80 seconds.
			GenerationTask = new Task((float)((MaximumCapacity - AmountStored)/GenerationRate),this);
		
			// Only one fill notification is kept; it is replaced whenever a new task starts.
			NotificationManager.instance.CancelNotification("CurrencyGeneration");
			NotificationManager.NotificationData notification = new NotificationManager.NotificationData();
			notification.title = Localization.instance.Get("CurrencyGeneratorNotificationTitle");
			notification.body = Localization.instance.Get("CurrencyGeneratorNotificationBody");
			notification.fireDateUtc = GenerationTask.CompletesAtWhatTime;
			notification.hasAction = true;
			notification.id = "CurrencyGeneration";
			NotificationManager.instance.ScheduleNotification(notification);
		}
	}
/////////////////////////////////////////////////////////////////////
	
	public bool Serialize(ISerializeContext ctx)
	{
        bool result = true;
		// Each serialize call is placed before the &&, so an earlier failure does not skip it; the
		// result is false if any call failed.
		result = Task.taskMan.SerializeTaskRef(this, ctx) && result;
		// ref needs a field, so the loaded value goes in without the setter's capacity clamp.
		result = ctx.SerializeValue("AmountStored", ref AmountStoredInternal, true) && result;
		//tickets belong to BuildingInfo, but serialize here for single player
		if(ctx.SerializeMode == ESerializeMode.IN || SinglePlayerTickets > 0)
		{
			// Always read on load, but written only when there are tickets.
			ctx.SerializeValue("SinglePlayerTickets", ref SinglePlayerTickets, false);
		}
        return result;
	}
	////////////////////////////////////////////////////////////////////////////
	public bool SerializedDataMissingIsError { get { return true; } }
	public bool CanSerializeOut { get { return true; } }
	public void TaskLoaded(Task task)
	{
		// The saved task is restored as is; StartGenerationTask keeps it, since it only creates a
		// task when none exists.
		GenerationTask = task;
	}
	////////////////////////////////////////////////////////////////////////////
    public void PostLoadBuilding(GameObject b)
    {
        BuildingInfo info = b.GetComponent<BuildingInfo>();
		// Unbuilt buildings stay disabled, so Update shows no icon for them.
		enabled = info.bIsBuilt;
		// Seeds the attack baseline from the loaded health.
		InitialAttackHealth = AttackableComp.CurrentHealth;
    }
	////////////////////////////////////////////////////////////////////////////
	public void ReportPendingTasks(List<Task> tasks)
	{
		
	}
	////////////////////////////////////////////////////////////////////////////
	public bool DrawTaskPopup()
	{
		if(GenerationTask != null)
		{
			// Same projection as CanSingleClickCollect, passed as a fill fraction.
			double StoredAmount = AmountStored + GenerationTask.PercentComplete*(MaximumCapacity - AmountStored);
			return BuildingPopupUI.DrawGenericTaskDetails(GenerationTask, "MINING", "full", (float)StoredAmount / MaximumCapacity);
		}

		return false;
	}
	////////////////////////////////////////////////////////////////////////////
	public GameObject[] CurrencyVisObjs;
	/// <summary>
	/// Time before which ShowResourceIcon skips its visual refresh.
	/// </summary>
	private float CurrencyVisDelay = 0.0f;
	////////////////////////////////////////////////////////////////////////////
	void OnInitialBaseLoad()
	{
        StartGenerationTask();
	}
	////////////////////////////////////////////////////////////////////////////
	void CallForButtons(BuildingPieMenu bpm)
	{
		//Dead buildings cannot be harvested.
		BuildingInfo buildInfo = gameObject.GetComponent<BuildingInfo>();
		if(buildInfo != null && buildInfo.IsDead())
			return;
		
		//This only shows harvest button if not placing or upgrading the building.
		if(bPlaceMode == false && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && (UpgradeComponent == null || UpgradeComponent.IsUpgrading() == false))
			bpm.RecievePieMenuButtons(ButtonCollect);
	}
	////////////////////////////////////////////////////////////////////////////
	void SetPlacementMode(bool bPlacementMode)
	{
		bPlaceMode = bPlacementMode;
	}
	////////////////////////////////////////////////////////////////////////////
	void GetUpgradeInfos(List<BuildingUpgrade.BuildingUpgradeInfo> infos)
	{
		if(NextGenerationRate > GenerationRate)
		{
			float val = (float)(NextGenerationRate - GenerationRate);
			// Rates are per second, so the difference is shown per hour: 0.05 more per second
			// becomes 180.
			val = Mathf.Round(val * 3600);
			infos.Add(new  BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.TICKETS, 
				Localization.instance.Get("UpgradeInfoGeneration").Replace("%d", val.ToString())));
		}	
		if(NextMaximumCapacity > MaximumCapacity)
		{
			float val = (float)(NextMaximumCapacity - MaximumCapacity);
			infos.Add(new  BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.TICKETS, 
				Localization.instance.Get("UpgradeInfoStorage").Replace("%d", val.ToString())));
		}	
	}

	//Vals are as of level 0.
////////////////////////////////////////////////////////////////////////////////
	[System.Serializable]
	public class LevelGenerationInfo
	{
		public int MaximumCapacity;	//Largest value this can store.
		public double GenerationRate;	//Amount generated per second.
	}
	
}
