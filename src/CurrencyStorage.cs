/*
 * Adds this building's per-level capacity to the player's currency storage while enabled and
 * removes it when disabled, broadcasting ModifyStorage to the Player object; level changes
 * broadcast only the difference. In an attack, ReportMaxLostResources sets InitialAttackResources
 * as the most that may be taken. PostAttack reports a share of it, proportional to health lost,
 * after every hit, and ReportLostResources sends the final amount to the player. Offline damage
 * needs PrepareForOfflineDamage before HandleOfflineDamage. Challenge attacks take nothing, and
 * only SinglePlayerTickets is serialized.
 */
using UnityEngine;

public class CurrencyStorage : MonoBehaviour, ISerializable
{
    public int[] Amount;

    public GameCurrencyComponent.CurrencyTypes CurrencyType;

    private BuildingUpgrade UpgradeComponent;

    private GameObject PlayerObj;

    private bool bUnderAttack;

    private Attackable AttackableComp;

    private float InitialAttackHealth;

    private double InitialAttackResources;

    private AttackingArmyManager attackingManager;

    public ParticleSystem AttackTicketEffect;

    public int SinglePlayerTickets;
   
    //max percent to steal from storage to limit battle time.
    public float MaxPercentLostByDamage = 0.30f;
    /// <summary>
    /// The level is clamped to the last entry: with Amount {1000, 2500, 4000}, level 5 reads 4000.
    /// </summary>
    public int CurrentAmount
    {
        get
        {
            if (UpgradeComponent != null)
                return Amount[Mathf.Min(UpgradeComponent.CurrentLevel, Amount.Length - 1)];
            else
                return Amount[0];
        }
    }

    [HideInInspector]
    public int TotalMaxAmount
    {
        get
        {
            if (UpgradeComponent != null)
                return Amount[Mathf.Min(Amount.Length - 1)];
            else
                return Amount[0];
        }
    }

    [HideInInspector]
    public int NextAmount
    {
        get
        {
            if (UpgradeComponent != null)
                return Amount[Mathf.Min(UpgradeComponent.CurrentLevel + 1, Amount.Length - 1)];
            else
                return Amount[0];
        }
    }

    void Awake()
    {
        PlayerObj = GameObject.Find("Player");
        UpgradeComponent = GetComponent<BuildingUpgrade>();
        AttackableComp = GetComponent<Attackable>();
        bUnderAttack = false;
    }

	/// <summary>
	/// Paired with OnDisable, so toggling enabled adds and removes the same capacity. Awake runs
	/// first, so PlayerObj is already set.
	/// </summary>
	void OnEnable() {
		ModifyCurrencyParam param = new ModifyCurrencyParam(CurrencyType, CurrentAmount, "StorageEnabled");
		ModStorage(param);
		
	}
	void OnDisable() {
		ModifyCurrencyParam param = new ModifyCurrencyParam(CurrencyType, -CurrentAmount, "StorageDisabled");
		ModStorage(param);
		
	}

    void ModStorage(ModifyCurrencyParam param)
    {
        if (PlayerObj != null)
        {
            PlayerObj.BroadcastMessage("ModifyStorage", param);
        }
    }

	void SetBuildingOnline(bool bIsOnline) {
		enabled = bIsOnline;
	}

	
	/// <summary>
	/// While disabled the change is skipped, because OnEnable later adds the full new capacity;
	/// level 0 is covered by OnEnable too. The difference assumes a one-level step: Amount {1000,
	/// 2500} at level 1 adds 1500.
	/// </summary>
	void SetBuildingLevel(int NewLevel) {
		if (!enabled) { return; }
		
		if (NewLevel >= Amount.Length) { return; }
		
		if (NewLevel == 0) { return; }
		
		int CapacityChange = Amount[NewLevel] - Amount[NewLevel-1];

        ModifyCurrencyParam param = new ModifyCurrencyParam(CurrencyType, CapacityChange, "StorageLevelChange");

        GameObject.Find("Player").BroadcastMessage("ModifyStorage", param);
	}
	
	public void PostLoadBuilding(GameObject b) {
		BuildingInfo info = b.GetComponent<BuildingInfo>();
		enabled = info.bIsBuilt;
		
		InitialAttackHealth = AttackableComp.CurrentHealth;
	}
	

	void PostAttack(AttackInfo info) {
	    if (!bUnderAttack) {
		    // On the first hit, health before that hit becomes the baseline, replacing the
		    // MaxHealth value set by ReportMaxLostResources.
		    InitialAttackHealth = AttackableComp.CurrentHealth + info.DamageAmount;
            bUnderAttack = true;
		}

        if (attackingManager == null)
        {
            attackingManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
        }

        // Don't steal resources in challenge attack modes.
        if (attackingManager.IsChallengeAttack())
        {
            return;
        }

        int resourcesToRemove;
        // Keeps the division below away from a zero baseline.
        if (InitialAttackHealth < 0.1)
        {
            resourcesToRemove = 0;
        }
        else
        {
            // Loss grows with the fraction of baseline health lost: 600 resources, baseline 1000
            // and health 750 give 600 × 0.25 = 150.
            resourcesToRemove = (int)(InitialAttackResources * (1f - (AttackableComp.CurrentHealth / InitialAttackHealth)));
            
        }
		resourcesToRemove = Mathf.Clamp(resourcesToRemove, 0, (int)InitialAttackResources);
        attackingManager.SetLostResources(this, CurrencyType, resourcesToRemove);

        if (AttackTicketEffect != null && resourcesToRemove > 0)
        {
            AttackTicketEffect.gameObject.SetActive(true);
            // Improves appearance by keeping them around for longer.
            // Play may be called repeatedly, so don't restart the timer every frame.
            if (!IsInvoking("StopAttackTicketEffect"))
            {
                AttackTicketEffect.Play();
            }
            else
            {
                CancelInvoke("StopAttackTicketEffect");
            }
            // The stop is pushed back on every hit, so the effect plays through a run of hits and
            // ends 0.25 seconds after the last.
            Invoke("StopAttackTicketEffect", 0.25f);
        }
	}

    void StopAttackTicketEffect()
    {
        AttackTicketEffect.Stop();
    }
	
	
	void ReportLostResources(AttackingArmyManager.AttackArmyData attackData) {
        GameObject playerObj = GameObject.Find("Player");

        if (bUnderAttack)
        {

            if (attackingManager == null)
            {
                attackingManager = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
            }

            // Don't steal resources in challenge attack modes.
            if (attackingManager.IsChallengeAttack())
            {
                return;
            }

            // Clearing the flag makes this report happen once per attack and lets the next attack
            // set a new baseline in PostAttack.
            bUnderAttack = false;


            double resourcesToRemove = InitialAttackResources * (1f - (AttackableComp.CurrentHealth / InitialAttackHealth));
		    if (resourcesToRemove <= 0)
		    {
                return;
		    }

            // Note: this is already limited by MaxPercentLostByDamage because of ReportMaxLostResources
		    if (resourcesToRemove > InitialAttackResources)
		    {
			    resourcesToRemove = InitialAttackResources;
		    }
		
		    GameCurrencyComponent.ResourcesTakenParam param = new GameCurrencyComponent.ResourcesTakenParam(CurrencyType, resourcesToRemove);
		    playerObj.SendMessage("StoredResourcesTaken", param);
        }
	}
	
	void ReportMaxLostResources(AttackingArmyManager attackMan) {
        // Don't steal resources in challenge attack modes.
        if (attackMan.IsChallengeAttack())
        {
            return;
        }

		// determine initial resource available to take
		float damagePercentage = AttackableComp.CurrentHealth / AttackableComp.MaxHealth;

        // don't let health be above 1.0f. In range, but not converted to %.
        if (damagePercentage > 1)
        {
            damagePercentage = 1;
        }

		
		PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();

        int maxCurrency = player.CurrencyComponents[(int)CurrencyType].Maximum;
        int playerCurrencyAmount = player.CurrencyComponents[(int)CurrencyType].Amount;

        // Setting MaxPercentLostByDamage to 1 in this branch persists on the component and also
        // scales later HandleOfflineDamage results.
        if (SinglePlayerTickets > 0)
        {
            // Scan gun needs to steal Lost & Found Tickets from NPC base. Can't use the normal method since storage amount is always zero.
            InitialAttackResources = SinglePlayerTickets * damagePercentage;

            // This low levels have not been balanced, so make sure it is not limited.
            MaxPercentLostByDamage = 1f;
        }
        else
        {
            // start with the lowest capacity for this resource type that may be used.
            float storagePercentAvailable = (float)CurrentAmount / maxCurrency;
            float resourcesAvailableAtMax = playerCurrencyAmount * damagePercentage;

            // Based on the storage available within the percent damage
            // this will be the max that will be taken.
            InitialAttackResources = (storagePercentAvailable * resourcesAvailableAtMax * MaxPercentLostByDamage);
        }
		InitialAttackHealth = AttackableComp.MaxHealth;
		
		attackMan.SetMaxLostResources(this, CurrencyType, (int)InitialAttackResources);
	}

    /// <summary>
    /// Sets this storage's share of held currency, weighted by its share of total capacity: 2000 of
    /// 10000 with 5000 held gives 1000.
    /// </summary>
    void PrepareForOfflineDamage() 
    {
        PlayerManager player = GameObject.Find("Player").GetComponent<PlayerManager>();

        int maxCurrency = player.CurrencyComponents[(int)CurrencyType].Maximum;
        int playerCurrencyAmount = player.CurrencyComponents[(int)CurrencyType].Amount;

        float storagePercentAvailable = (float)CurrentAmount / maxCurrency;

        InitialAttackResources = storagePercentAvailable * playerCurrencyAmount;
    }

	void HandleOfflineDamage(float damagePercent) 
    {
        // With 1000 prepared, MaxPercentLostByDamage 0.3 and damagePercent 0.5, 150 is removed;
        // the int cast drops fractions.
        double stolenResources = MaxPercentLostByDamage * InitialAttackResources * damagePercent;

        PlayerManager playerObj = GameObject.Find("Player").GetComponent<PlayerManager>();
        playerObj.BroadcastMessage("ModifyCurrency", new ModifyCurrencyParam(CurrencyType, -((int) stolenResources), "OfflineDamage"));
        
        // A second call without a new PrepareForOfflineDamage takes nothing.
        InitialAttackResources = 0;
        
        playerObj.ReportStolenResources(CurrencyType, (int)stolenResources);
	}

    void GetUpgradeInfos(System.Collections.Generic.List<BuildingUpgrade.BuildingUpgradeInfo> infos)
    {
        // At the last level NextAmount equals CurrentAmount, so nothing is reported.
        if (NextAmount > CurrentAmount)
        {
            float capacity = NextAmount - CurrentAmount;
            // The capacity gain replaces the %d placeholder in the localized text.
            infos.Add(new BuildingUpgrade.BuildingUpgradeInfo(BuildingUpgrade.UpgradeInfoTypes.TICKETS, Localization.instance.Get("UpgradeInfoStorage").Replace("%d", capacity.ToString())));
        }
    }

    #region ISerializable Members
    public string SerializedName
    {
        get 
        {
            return "CurrencyStorage_" + this.CurrencyType.ToString(); 
        }
    }
    public bool Serialize(ISerializeContext ctx)
    {
        bool result = true;
        // Always read on load, but written only when tickets are set, matching CanSerializeOut.
        if (ctx.SerializeMode == ESerializeMode.IN || this.SinglePlayerTickets > 0)
        {
            ctx.SerializeValue("SinglePlayerTickets", ref this.SinglePlayerTickets);
        }

        return result;
    }

    public bool SerializedDataMissingIsError 
    {
        get { return false; }
    }

    public bool CanSerializeOut 
    {
        get { return this.SinglePlayerTickets > 0; }
    }

    #endregion
}
