using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// A signed change to one currency with a reason string used in balance events; bAppliedByUbernet
/// marks a change the server already knows about.
/// </summary>
[Serializable]
public class ModifyCurrencyParam
{
    public GameCurrencyComponent.CurrencyTypes CurrencyType;
    public int DeltaAmount;

    public bool bAppliedByUbernet;

    public string ChangeReason;

    public ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes InType, int InDelta, string reason, bool appliedByUbernet = false) 
    {
        CurrencyType = InType;
        DeltaAmount = InDelta;
        bAppliedByUbernet = appliedByUbernet;
        ChangeReason = reason;
    }

    public ModifyCurrencyParam(ModifyCurrencyParam other)
    {
        CurrencyType = other.CurrencyType;
        DeltaAmount = other.DeltaAmount;
        bAppliedByUbernet = other.bAppliedByUbernet;
        ChangeReason = other.ChangeReason;
    }

    public bool CanSpend()
    {
        GameCurrencyComponent CurrencyComp = GameObject.Find("Player").GetComponent<PlayerManager>().CurrencyComponents[(int)this.CurrencyType];
        return CurrencyComp.CanSpend(this);
    }

    public string BasicString()
    {
        // Index 0 is WOOD; every other type is shown as CREDITS.
        string curStr = "" + DeltaAmount + " " + Localization.instance.Get((int)CurrencyType == 0 ? "WOOD" : "CREDITS");
        
        return curStr;
    }
} // End of class ModifyCurrencyParam


/// <summary>
/// Balance of one currency, clamped to [0, Maximum]. Keeps the net local change the server has not
/// yet seen, and the loot taken during a raid.
/// </summary>
public class GameCurrencyComponent : MonoBehaviour, ISerializable
{
    public int Maximum;

    private int internalCurrencyAmount;

    /// <summary>
    /// Net local change since the last sync; it is reset to zero when read by
    /// GetUbernetUnappliedDelta or overwritten by a server override.
    /// </summary>
    public int UbernetUnappliedDelta { get; private set; }

    public CurrencyTypes CurrencyType;
    public PanelEconomy EconomyUI;

    private double AttackResourcesGainedInternal;
    private double DefenderResourcesLostInternal;

    public class ResourcesTakenParam
    {
        public CurrencyTypes CurrencyType;
        public double DeltaAmount;

        public ResourcesTakenParam(CurrencyTypes InType, double InDelta)
        {
            CurrencyType = InType;
            DeltaAmount = InDelta;
        }
    }

    private double ResourceTransferPercent = 1.0;

    public enum CurrencyTypes
    {
        WOOD,
        CREDITS
    }

    // Use this for initialization
    void Awake()
    {
        AttackResourcesGainedInternal = 0.0;
    }

    // Use this for initialization
    void Start()
    {
        // Starts full; a loaded save replaces this value.
        Amount = Maximum;
        EconomyUI.Maximum = Maximum;
        EconomyUI.iDisplayAmount = Amount;
    }

    /// <summary>
    /// Retrieves the currency name.
    /// </summary>
    /// <returns>The currency name.</returns>
    public string CurrencyName
    {
        get
        {
            return Localization.instance.Get(CurrencyType.ToString());
        }
    }

    /// <summary>
    /// Set the Amount of Currency for this component.
    /// </summary>
    public int Amount
    {
        get { return internalCurrencyAmount; }
        private set
        {
            // Negative values clamp to 0, so a spend larger than the balance records the whole
            // request in events even though less left the balance.
            internalCurrencyAmount = Mathf.Max(value, 0);

			if(EconomyUI != null)
	            EconomyUI.Amount = internalCurrencyAmount;
        }
    }

    public void EditorClear()
    {

    }

    public string SerializedName { get { return "Currency_" + CurrencyType.ToString(); } }

    /// <summary>
    /// Server codes: CREDITS is "BC", anything else is "TK". GetFromTwoCharCode throws on any other
    /// code.
    /// </summary>
    public static string GetTwoCharCode(GameCurrencyComponent.CurrencyTypes type)
    {
        return type == GameCurrencyComponent.CurrencyTypes.CREDITS ? "BC" : "TK"; 
    }

    public static GameCurrencyComponent.CurrencyTypes GetFromTwoCharCode(string type)
    {
        if (type == "BC")
        {
            return GameCurrencyComponent.CurrencyTypes.CREDITS;
        }
        else if (type == "TK")
        {
            return GameCurrencyComponent.CurrencyTypes.WOOD;
        }
        else
        {
            throw new Exception("Unknown currency type " + type);
        }
    }

    public static string GetIconString(GameCurrencyComponent.CurrencyTypes type)
    {
        return type == GameCurrencyComponent.CurrencyTypes.CREDITS ? "IconEconBottleCap" : "IconEconTickets";
    }

    /// <summary>
    /// Modifies the amount of this currency, capped at the maximum.
    /// </summary>
    /// <param name="currencyParam">Currency parameters.</param>
    /// <returns>The amount of overflow extra (amount lost).</returns>
	public int ModifyCurrency(ModifyCurrencyParam currencyParam)
    {
        // Returns the overflow clipped by the cap. The pending delta and the flow event record
        // only the amount actually kept.
        int overflow = 0;
        var oldValue = Amount;
        if (currencyParam.CurrencyType == CurrencyType)
        {
            Amount += currencyParam.DeltaAmount;
            EconomyUI.TweenEconIcon();
        }
        else
        {
            return overflow;
        }

        if (Amount > Maximum)
        {
            overflow = Amount - Maximum;
            Amount = Maximum;
        }

        if (!currencyParam.bAppliedByUbernet)
        {
            UbernetUnappliedDelta += Amount - oldValue;
            PutFlowEvent(currencyParam.CurrencyType, Amount - oldValue, currencyParam.ChangeReason);
        }

        return overflow;
    } // End of method ModifyCurrency

    public void SpendCurrency(ModifyCurrencyParam currencyParam)
    {
        if (currencyParam.CurrencyType == CurrencyType)
        {
            EconomyUI.TweenEconIcon();

            //If you are spending wood, always subtract
            //If you are spending credits, there are only incentive events for gaining credits, so always subtract as well

            int adjAmount = currencyParam.DeltaAmount;
            // The sign of the delta is ignored: a spend always takes away its magnitude.
            if (adjAmount > 0)
            {
                adjAmount = -(adjAmount);
            }

            Amount += adjAmount;
            PutFlowEvent(currencyParam.CurrencyType, adjAmount, currencyParam.ChangeReason);

            if (!currencyParam.bAppliedByUbernet)
            {
                UbernetUnappliedDelta += adjAmount;
            }
        }
    }

    /*
     * Check that a spend param is valid for this currency component
     */
    public bool CanSpend(ModifyCurrencyParam param)
    {
        int deltaAmount = param.DeltaAmount;
        if (deltaAmount < 0)
        {
            deltaAmount = -deltaAmount;
        }

        return (param.CurrencyType == CurrencyType) && (deltaAmount <= Amount);
    }

    /// <summary>
    /// Modify Storage of this resource
    /// </summary>
    /// <param name="currencyParam">Currency parameter.</param>
    public void ModifyStorage(ModifyCurrencyParam currencyParam)
    {
        if (currencyParam.CurrencyType == CurrencyType)
        {
            Maximum += currencyParam.DeltaAmount;
            this.EconomyUI.Maximum = Maximum;
        }
    }

    void GainAttackCurrency()
    {
        // Loot is added before capping. Overflow is taken back from the pending delta, so the
        // server sees only what was kept. The flow event records the amount kept.
        Amount += AttackResourcesGained;
        UbernetUnappliedDelta += AttackResourcesGained;

        int overflow = 0;
        if (Amount > Maximum)
        {
            overflow = Amount - Maximum;
            Amount = Maximum;
            UbernetUnappliedDelta -= overflow;
        }

        // Actually gained
        PutFlowEvent(CurrencyType, AttackResourcesGained - overflow, "GainAttackCurrency");
        AttackResourcesGainedInternal = 0;
        DefenderResourcesLostInternal = 0;        
    } // End of method GainAttackCurrency

    /// <summary>
    /// Enables the player.
    /// </summary>
    /// <param name="bEnable">If set to <c>true</c> b enable.</param>
    private void EnablePlayer(bool bEnable)
    {
        this.enabled = bEnable;

        AttackResourcesGainedInternal = 0;
        DefenderResourcesLostInternal = 0;

        EconomyUI.gameObject.SetActive(bEnable);
    }

    private void GetUbernetUnappliedDelta(List<ModifyCurrencyParam> deltas)
    {
        if (UbernetUnappliedDelta != 0)
        {
            deltas.Add(new ModifyCurrencyParam(this.CurrencyType, UbernetUnappliedDelta, string.Empty, false));
            UbernetUnappliedDelta = 0;
        }
    } // End of method GetUbernetUnappliedDelta  

    private void OverrideDeltasFromUbernet(Dictionary<string, int> values)
    {
        if (values.ContainsKey(GetTwoCharCode(CurrencyType)))
        {
            // The server value replaces the local one and discards pending changes. Anything above
            // the cap is clipped, and the clip is queued as a negative delta so the server is
            // corrected on the next sync.
            Amount = values[GetTwoCharCode(CurrencyType)];
            UbernetUnappliedDelta = 0; // Seems like where we want to clear since we're taking the value down from ubernet
            if (Amount > Maximum)
            {
                int overflow = Amount - Maximum;
                Amount = Maximum;
                UbernetUnappliedDelta = -overflow;
            }
        }
    }  // End of method OverrideDeltasFromUbernet  

    public bool Serialize(ISerializeContext ctx)
    {
        bool retVal = true;
        retVal &= ctx.SerializeValue("Amount", ref internalCurrencyAmount, true);
        return retVal;
    }

    public bool SerializedDataMissingIsError { get { return true; } } 
    public bool CanSerializeOut { get { return true; } }

    /// <summary>
    /// Tries to get a total credit cost for filling to input amount.
    /// </summary>
    /// <returns>The credit cost to fill to.</returns>
    /// <param name="fillAmount">Fill amount.</param>
    /// <param name="ignoreCurrentAmount">If set to <c>true</c> uses the input amount instead of the delta. Useful if you are comparing after making a purchase that will effectively be canceled.</param>
    public int GetCreditCostToFillTo(int fillAmount, bool ignoreCurrentAmount)
    {
        // No sense over filling
        if (fillAmount <= Amount)
        {
            return 0;
        }

        int creditCost = 0;
        double fillDelta = ignoreCurrentAmount ? fillAmount : fillAmount - Amount;
        //first 10% resources, 50 credits each
        if (fillDelta < (0.10 * Maximum))
        {
            creditCost += (int)Math.Ceiling(50 * (fillDelta / (0.10 * Maximum)));
            return creditCost;
        }
        else
        {
            creditCost += 50;
            fillDelta -= 0.10 * Maximum;
        }

        //next 15% resources, 50 credits each
        if (fillDelta < (0.15 * Maximum))
        {
            creditCost += (int)Math.Ceiling(50 * (fillDelta / (0.15 * Maximum)));
            return creditCost;
        }
        else
        {
            creditCost += 50;
            fillDelta -= 0.15 * Maximum;
        }

        //next 25% resources, 50 credits each
        if (fillDelta < (0.25 * Maximum))
        {
            creditCost += (int)Math.Ceiling(50 * (fillDelta / (0.25 * Maximum)));
            return creditCost;
        }
        else
        {
            creditCost += 50;
            fillDelta -= 0.25 * Maximum;
        }

        creditCost += (int)Math.Ceiling(50 * (fillDelta / (0.25 * Maximum)));

        return creditCost;
    }  // End of method GetCreditCostToFillTo

    // takes the percent the player get's of this specific currency
    private void SetResourceTransferPercents(AttackingArmyManager.AttackArmyData attackData)
    {
        int index = (int)CurrencyType;
        if (index >= attackData.resourcePercents.Length)
        {
            return;
        }

        // Fraction of raw loot the attacker actually keeps; types missing from the array keep the
        // previous value.
        ResourceTransferPercent = attackData.resourcePercents[(int)CurrencyType];
    }

    // While attacking, this gets called every time "you" take resources from loot isntances.
    private void ResourcesTaken(ResourcesTakenParam param)
    {
        if (param.CurrencyType == CurrencyType)
        {
            AttackResourcesGainedInternal += param.DeltaAmount;
        }
    } // End of method ResourcesTaken  

    // While attacking, this gets called every time "you" take resources from loot isntances.
    private void StoredResourcesTaken(ResourcesTakenParam param)
    {
        if (param.CurrencyType == CurrencyType)
        {
            AttackResourcesGainedInternal += param.DeltaAmount;
            DefenderResourcesLostInternal += param.DeltaAmount;
        }
    } // End of method StoredResourcesTaken  

    /// <summary>
    /// Gets the saved amount of resources you would gain from your current attack.
    /// </summary>
    /// <value>The attack resources gained.</value>
    public int AttackResourcesGained
    {
        get
        {
            return (int)Math.Round(AttackResourcesGainedInternal * ResourceTransferPercent);
        }
    } // End of AttackResourcesGained  

    /// <summary>
    /// Gets the saved amount of resources the defender would lose from your current attack.
    /// </summary>
    /// <value>The defender resources lost.</value>
    public int DefenderResourcesLost
    {
        get
        {
            return (int)Math.Round(DefenderResourcesLostInternal * ResourceTransferPercent);
        }
    } // End of DefenderResourcesLost  

    private void LoadComplete()
    {
        // Runs the setter again after loading so the clamp and the UI pick up the loaded value.
        Amount = Amount;
    }

    public void UpdateUbernetCurrency()
    {
        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
            StartCoroutine(
            UberNet.ModifyVirtualCurrencyBalance(
            (int)CurrencyType == (int)CurrencyTypes.WOOD ? "TK" : "BC",
            this.Amount));
        }
    } // End of method UpdateUbernetCurrency   

    private void PutFlowEvent(CurrencyTypes ctype, int delta, string reason)
    {
        if (delta == 0)
        {
            return;
        }

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
        {
            if (string.IsNullOrEmpty(reason))
            {
                Debug.LogError("Missing PutFlowEvent reason");
                if (UnityEngine.Debug.isDebugBuild)
                {
                    PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
                    StartCoroutine(
                        PanelConfirmDialog.Open("PutFlowEvent reason missing", "PutFlowEvent reason missing!", "ok", "cancel", response));
                }                
            }

            // Event text has the form BalanceUpdate.<code>.<reason>.<delta>.<new amount>, e.g.
            // "BalanceUpdate.TK.Build.-50.950".
            string desc = "BalanceUpdate." + GetTwoCharCode(ctype) + "." + reason + "." + delta + "." + Amount;
            UberNet.PutEventExternal(desc, string.Empty, null);
        }
    } // End of method PutFlowEvent   

} // End of class GameCurrencyComponent
