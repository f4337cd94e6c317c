/*
 * Defines the popups a task raises when it is blocked: a missing builder, too little currency, too
 * low a level, an upgrade, a speed-up, a wake-up or a card purchase. Each subclass works out its
 * cost from live player state, says whether the player can pay, fills the shared TaskExceptionUI
 * card and level widgets, and reports the result back to its source. OnFinish checks affordability
 * again and, where the subclass charges credits, sends a SpendCurrency message to the Player
 * object before calling ResolveTaskException(true). Cancelling, or failing that check, calls
 * ResolveTaskException(false).
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Base for one blocked-task prompt. Subclasses supply the text, cost and affordability check; the
/// defaults here hide the card and level widgets and report a cancel as unresolved.
/// </summary>
public abstract class TaskExceptionInfo
{
	public ITaskExceptionHandler source; // the source of the task trying to access
	public object ExtraData;
	public abstract string Title{get;}
	
	public abstract int ResolveCost{get;}
	public abstract string ResolveString{get;}
	
	public abstract bool CanResolve{get;}
	
	public abstract string AcceptButtonString{get;}

	/// <summary>
	/// Every override here returns true whatever happened; the outcome reaches the source through
	/// ResolveTaskException instead.
	/// </summary>
	public abstract bool OnFinish();
	
	public TaskExceptionInfo(ITaskExceptionHandler inSource)
	{
		source = inSource;
	}
	
	public virtual void OnCancel()
	{
		source.ResolveTaskException(false, this);
	}
	
	/// <summary>
	/// Default hides the card panel, so a subclass that never overrides this shows no card.
	/// </summary>
	public virtual void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CardParts.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Default hides the level panel; only the level and upgrade prompts turn it on.
	/// </summary>
	public virtual void SetLevel(TaskExceptionUI exceptionUI)
	{
		exceptionUI.LevelContainer.SetActive(false);
	}
}

/// <summary>
/// Offers to finish the builder task that will end soonest, freeing a builder. The task is chosen
/// once, when the prompt is built.
/// </summary>
public class BuilderRequiredInfo : TaskExceptionInfo
{
	private Task task;
	private bool bCanFinish;
	private int cost;
	private BuilderManager builderMan;
	public BuilderRequiredInfo(ITaskExceptionHandler inSource) : base(inSource)
	{
		builderMan = GameObject.Find("Player").GetComponent<BuilderManager>();
		// Taken as a snapshot, so if a different task becomes the soonest later, this prompt still
		// finishes the one it picked.
		task = builderMan.GetSoonestTask();
		bCanFinish = (task != null ? true : false);
		// With no task the cost is -1 and CanResolve is false.
		cost = bCanFinish ? task.FinishCost : -1;
	}	
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionBuilderTitle"); }
	}	
	public override string AcceptButtonString
	{
		// Returns the raw key; unlike Title it is not passed through Localization here.
		get {return "TaskExceptionFinish";}
	}
	public override int ResolveCost
	{
		get {return cost;}
	}
	public override string ResolveString
	{
		get {return Localization.instance.Get("TaskExceptionInsufficentUberPoints");}
	}

	public override bool CanResolve
	{
		get {return bCanFinish;}
	}
	
	/// <summary>
	/// Calls CompleteTask on the chosen task and charges no currency itself.
	/// </summary>
	public override bool OnFinish()
	{
		// CanFinish is checked again at click time because the task may have changed while the
		// popup was open.
		if (task != null && task.CanFinish) 
		{
			task.CompleteTask();
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}

/// <summary>
/// Checks whether the player holds at least secondaryCost of its currency type. OnFinish spends
/// nothing itself; it only reports the result of that check to the source.
/// </summary>
public class SecondaryCurrencyInfo : TaskExceptionInfo
{
	public ModifyCurrencyParam primaryCost;
	public ModifyCurrencyParam secondaryCost;
	
	private PlayerManager playerMan;
	
	public SecondaryCurrencyInfo(ITaskExceptionHandler inSource, ModifyCurrencyParam inPrimaryCost, ModifyCurrencyParam inSecondaryCost) : base(inSource)
	{
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		primaryCost = inPrimaryCost;
		secondaryCost = inSecondaryCost;
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionCurrencyRequiredTitle"); }
	}	
	public override string AcceptButtonString
	{
		get {return "TaskExceptionCurrencyFinish";}
	}

	public override bool CanResolve
	{
		get {return playerMan.getCurrencyComponent((int)secondaryCost.CurrencyType).Amount >= secondaryCost.DeltaAmount;}
	}

	public override int ResolveCost
	{
		get {return secondaryCost.DeltaAmount;}
	}
	
	/// <summary>
	/// Shows the currency card with a count of 1 and writes "+amount" as its name; for example a
	/// DeltaAmount of 30 shows "+30".
	/// </summary>
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CardParts.gameObject.gameObject.SetActive(true);
		exceptionUI.CardParts.OverrideCount(1);
		exceptionUI.CardParts.UpdateParts(exceptionUI.CurrencyCard.GetComponent<CardInfo>());
		exceptionUI.CardParts.CardName.text = "+" + secondaryCost.DeltaAmount;	
	}
	
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)secondaryCost.CurrencyType).Amount >= secondaryCost.DeltaAmount)
			{
				return Localization.instance.Get("TaskExceptionCurrencyRequiredResolve");
			}
			return Localization.instance.Get("TaskExceptionInsufficentUberPoints");
		}
	}
	
	public override bool OnFinish()
	{
		if (CanResolve) 
		{
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}

/// <summary>
/// Same check and card as SecondaryCurrencyInfo, with the exceed-limit title and text keys.
/// </summary>
public class ExceedLimitInfo : TaskExceptionInfo
{
	public ModifyCurrencyParam primaryCost;
	public ModifyCurrencyParam secondaryCost;
	
	private PlayerManager playerMan;
	
	public ExceedLimitInfo(ITaskExceptionHandler inSource, ModifyCurrencyParam inPrimaryCost, ModifyCurrencyParam inSecondaryCost) : base(inSource)
	{
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		primaryCost = inPrimaryCost;
		secondaryCost = inSecondaryCost;
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionExceedLimitTitle"); }
	}	
	public override string AcceptButtonString
	{
		get {return "TaskExceptionExceedLimitFinish";}
	}
	
	public override bool CanResolve
	{
		get {return playerMan.getCurrencyComponent((int)secondaryCost.CurrencyType).Amount >= secondaryCost.DeltaAmount;}
	}

	public override int ResolveCost
	{
		get {return secondaryCost.DeltaAmount;}
	}
	
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CardParts.gameObject.gameObject.SetActive(true);
		exceptionUI.CardParts.OverrideCount(1);
		exceptionUI.CardParts.UpdateParts(exceptionUI.CurrencyCard.GetComponent<CardInfo>());
		exceptionUI.CardParts.CardName.text = "+" + secondaryCost.DeltaAmount;	
	}
	
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)secondaryCost.CurrencyType).Amount >= secondaryCost.DeltaAmount)
			{
				return Localization.instance.Get("TaskExceptionExceedLimitResolve");
			}
			return Localization.instance.Get("TaskExceptionInsufficentUberPoints");
		}
	}
	
	public override bool OnFinish()
	{
		if (CanResolve) 
		{
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}

/// <summary>
/// Lets the player pay credits for missing wood. Both totals are fixed when the prompt is built.
/// </summary>
public class CurrencyRequiredInfo : TaskExceptionInfo
{
	protected int totalSoftCost;
	protected int totalCreditCost;
	public IList<ModifyCurrencyParam> costs;
	
	private PlayerManager playerMan;
	
	/// <summary>
	/// An empty list leaves both totals at 0, so CanResolve holds whenever the credit balance is
	/// not negative.
	/// </summary>
	public CurrencyRequiredInfo(ITaskExceptionHandler inSource, IList<ModifyCurrencyParam> inCosts) : base(inSource)
	{
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		totalCreditCost = 0;
		totalSoftCost = 0;
		for (int i = 0; i < inCosts.Count; ++i) 
		{
			// Any non-WOOD entry throws, so the whole prompt fails to build.
			if (inCosts[i].CurrencyType != GameCurrencyComponent.CurrencyTypes.WOOD)
				throw new Exception("CurrencyRequired taskexceptions currently only support soft currency parameters");
			// Abs lets a cost be given as either a positive or a negative delta.
			totalSoftCost += Math.Abs(inCosts[i].DeltaAmount);
			// The credit price comes from the currency component's fill-to rule, once per entry,
			// and the results are added together.
			totalCreditCost += playerMan.getCurrencyComponent((int)inCosts[i].CurrencyType).GetCreditCostToFillTo(Math.Abs(inCosts[i].DeltaAmount), true);						
		}
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionCurrencyRequiredTitle"); }
	}	
	public override string AcceptButtonString
	{
		get {return "TaskExceptionFinish";}
	}
	public override int ResolveCost
	{
		get {return totalCreditCost;}
	}

	public override bool CanResolve
	{
		get {return playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= totalCreditCost;}
	}

	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CardParts.gameObject.SetActive(false);
		exceptionUI.CapsIcon.SetActive(true);
	}
	
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost)
			{
				return Localization.instance.Get("TaskExceptionCurrencyRequiredResolve");
			}
			return Localization.instance.Get("TaskExceptionInsufficentUberPoints");
		}
	}
	
	public override bool OnFinish()
	{
		if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= totalCreditCost) 
		{
			// Credits go out through a SpendCurrency message on the Player object, tagged
			// "CurrencyRequired", before the source hears of success.
			GameObject.Find("Player").BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, totalCreditCost, "CurrencyRequired"));
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}

/// <summary>
/// Lets the player skip a level requirement by paying credits, and optionally by spending one card.
/// </summary>
public class LevelRequiredInfo : TaskExceptionInfo
{
	private int requiredLevel;
	private CardInfo CardToShow;
	private CardInfo CardToConsume;
	
public LevelRequiredInfo(ITaskExceptionHandler inSource, int requiredlevel, CardInfo cardToShow, CardInfo cardToConsume) : base(inSource) {
		requiredLevel = requiredlevel;
		CardToShow = cardToShow;
		CardToConsume = cardToConsume;
	}

	public override string Title {
		get { return Localization.instance.Get("TaskExceptionLevelRequiredTitle"); }
	}	
	public override string AcceptButtonString {
		get { return "TaskExceptionLevelFinish"; }
	}
	/// <summary>
	/// Recomputed on every read from current experience. Missing 2500 exp gives ceil(2.5) = 3, so
	/// the cost is 50 + 3 = 53.
	/// </summary>
	public override int ResolveCost {
		get { 
			long vcCost = ExperienceManager.GetTotalExpForLevel(requiredLevel) - ExperienceManager.TotalExperience;
			// If the level is already reached, the cost drops to 1 rather than to the base of 50.
			if (vcCost <= 0) { return 1; }
			int clampCost = ( 50 + Mathf.CeilToInt((float)vcCost/1000) );

			int value = clampCost;
			return value;
		}
	}
	/// <summary>
	/// Needs enough credits and, if a consumable card was given, at least one of it in
	/// CardInventory.
	/// </summary>
	public override bool CanResolve {
		get {
			GameObject Player = GameObject.Find("Player");
			return (Player.GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost &&
			 ( CardToConsume == null || Player.GetComponent<CardInventory>().GetCardCount(CardToConsume) > 0 ) );
		}
	}
	public override void SetCard(TaskExceptionUI exceptionUI) {
		exceptionUI.CurrencyCard.SetActive(true);
		exceptionUI.CapsIcon.SetActive(false);
		exceptionUI.CardParts.gameObject.SetActive(true);
		exceptionUI.CardParts.UpdateParts(CardToShow);
	}
	public override void SetLevel(TaskExceptionUI exceptionUI) {
		exceptionUI.LevelContainer.SetActive(true);
		// The label shows requiredLevel + 1; ResolveString substitutes the same +1 value for %d.
		exceptionUI.LevelLabel.text = (requiredLevel+1).ToString();
	}
	
	public override string ResolveString
	{
		get {
			if (CanResolve)
			{
				return Localization.instance.Get("TaskExceptionLevelRequiredBody").Replace("%d", (requiredLevel+1).ToString());
			}
			return Localization.instance.Get("TaskExceptionLevelNoCapsRequiredBody").Replace("%d", (requiredLevel+1).ToString());
		}
	}
	
	/// <summary>
	/// Logs the bypass with its cost, spends the credits, consumes one card if set, and only then
	/// resolves with true.
	/// </summary>
	public override bool OnFinish() {
		if (CanResolve) {
			// ResolveCost is read again for the spend, so it follows experience at click time.
			UberNet.PutEventExternal("LevelRequirementBypass" + "." + ResolveCost);
			GameObject.Find("Player").BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, ResolveCost, "LevelRequired"));
			if (CardToConsume != null) {
				GameObject.Find("Player").GetComponent<CardInventory>().ConsumeCard(CardToConsume, 1);
			}
			source.ResolveTaskException(true, this);
		} else {
			source.ResolveTaskException(false, this);
		}
		return true;
	}
}

/// <summary>
/// Prices a building upgrade in credits: a flat 240, plus a charge for missing experience when
/// underLevel is set.
/// </summary>
public class UpgradeButtonInfo : TaskExceptionInfo
{
	private int requiredLevel;
	private CardInfo CardToShow;
	private CardInfo CardToConsume;
	private bool underLevel = false;
	
	public UpgradeButtonInfo(ITaskExceptionHandler inSource, int requiredlevel, CardInfo cardToShow, bool underlevel) : base(inSource)
	{
		requiredLevel = requiredlevel;
		CardToShow = cardToShow;
		underLevel = underlevel;
		// Logged at construction, so requiredLevel and underLevel must already be assigned before
		// ResolveCost reads them.
		UberNet.PutEventExternal("UpgradeButtonInfo" + "." + ResolveCost);
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionUpgradeTitle"); }
	}
	public override string AcceptButtonString
	{
		get {return "TaskExceptionUpgradeFinish";}
	}
	/// <summary>
	/// With underLevel false the cost is 240. With underLevel true and 2500 exp missing it is 240 +
	/// ceil(2.5) = 243.
	/// </summary>
	public override int ResolveCost
	{
		get {
			int flatCost = 240;
		
			if (underLevel) {
				long missingExp = ExperienceManager.GetTotalExpForLevel(requiredLevel) - ExperienceManager.TotalExperience;
				// When underLevel is true but the level is already met, this returns 241, not 240.
				if (missingExp <= 0) { return flatCost + 1; }
				flatCost += Mathf.CeilToInt((float)missingExp/1000);
			}
			
			return flatCost;
		}
	}
	
	/// <summary>
	/// The experience part alone, for the %d in the under-level texts; it is 0 once the level is
	/// reached.
	/// </summary>
	public int LevelCost
	{
		get { 
			long missingExp = ExperienceManager.GetTotalExpForLevel(requiredLevel) - ExperienceManager.TotalExperience;
			if (missingExp <= 0) { return 0; }
			return Mathf.CeilToInt((float)missingExp/1000);
		}
	}
	public override bool CanResolve
	{
		get {
			GameObject Player = GameObject.Find("Player");
			return (Player.GetComponent<PlayerManager>().getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost );
		}
	}
	
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CurrencyCard.SetActive(true);
		exceptionUI.CapsIcon.SetActive(false);
		exceptionUI.CardParts.gameObject.SetActive(true);
		exceptionUI.CardParts.UpdateParts(CardToShow);
	}
	
	public override void SetLevel(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.LevelContainer.SetActive(true);
		exceptionUI.LevelLabel.text = (requiredLevel+1).ToString();
	}
	
	/// <summary>
	/// Picks one of four text keys from two facts: whether the player can pay and whether
	/// underLevel is set.
	/// </summary>
	public override string ResolveString
	{
		get {
			if (CanResolve)
			{
				if (underLevel)
					return Localization.instance.Get("TaskExceptionUpgradeNoLevelBody").Replace("%d", LevelCost.ToString());
				else
					return Localization.instance.Get("TaskExceptionUpgradeBody");
			}
			if (underLevel)
				return Localization.instance.Get("TaskExceptionUpgradeNoLevelNoCapsBody").Replace("%d", LevelCost.ToString());
			else
				return Localization.instance.Get("TaskExceptionUpgradeNoCapsBody");
		}
	}
	
	/// <summary>
	/// Logs the event with the current cost, then spends that cost as credits tagged
	/// "UpgradeButton".
	/// </summary>
	public override bool OnFinish()
	{
		if (CanResolve) 
		{
			UberNet.PutEventExternal("UpgradeButtonBypass" + "." + ResolveCost);
			GameObject.Find("Player").BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, ResolveCost, "UpgradeButton"));
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}


/// <summary>
/// Finishes a timed task early for credits, with the price taken from the seconds left.
/// </summary>
public class CurrencyToSpeedUpInfo : TaskExceptionInfo
{
	public double TimeLeft;
	public PlayerManager playerMan;
	public CardInfo CardToShow;
	public string PutEventStringOverride;
	
	public CurrencyToSpeedUpInfo(ITaskExceptionHandler inSource, double time, string putEventString = "FinishBuild") : base(inSource)
	{
		TimeLeft = time;
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		CardToShow = CardLibrary.StringToCardChecked("CardUpgradeAccel1");
		PutEventStringOverride = putEventString;
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionSpeedUpTitle"); }
	}	
	public override string AcceptButtonString
	{
		get {return "TaskExceptionFinish";}
	}
	
	/// <summary>
	/// Static so other code can price a speed-up without building a prompt.
	/// </summary>
	public static int GenericSpeedUpCapsCost(double timeLeft)
	{
		// The minimum is 8. For example, 10000 s gives 10000^0.75 = 1000, times 0.0443 = 44.3,
		// truncated to 44, plus 8 = 52.
		return Mathf.Max(8, (int)(.0443 * Math.Pow(timeLeft, .75)) + 8);
	}
	
	public override int ResolveCost
	{
		get {
			return GenericSpeedUpCapsCost(TimeLeft);
		}
	}

	public override bool CanResolve
	{
		get {return playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost;}
	}
	
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CardParts.gameObject.SetActive(false);
		exceptionUI.CapsIcon.SetActive(true);
	}
	
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost)
			{
				return Localization.instance.Get("TaskExceptionFinishBody");
			}
			return Localization.instance.Get("TaskExceptionInsufficentUberPoints");
		}
	}
	
	public override bool OnFinish()
	{
		if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost) 
		{
			UberNet.PutEventExternal("SpeedUp" + "." + ResolveCost);
			// PutEventStringOverride (default "FinishBuild") becomes the reason tag on the credit
			// spend.
			GameObject.Find("Player").BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, ResolveCost, PutEventStringOverride));
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}

/// <summary>
/// Speed-up priced the same way, but shown as waking a unit. The base constructor passes "WakeUp"
/// as the spend tag.
/// </summary>
public class CurrencyToWakeUpInfo : CurrencyToSpeedUpInfo
{
	public string UnitName;
	/// <summary>
	/// The base constructor already sets TimeLeft and playerMan; here CardToShow is replaced by the
	/// unit's card.
	/// </summary>
	public CurrencyToWakeUpInfo(ITaskExceptionHandler inSource, double time, CardInfo ci) : base(inSource, time, "WakeUp")
	{
		TimeLeft = time;
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		CardToShow = CardLibrary.StringToCardChecked(ci.name);
		UnitName = ci.CardName;
	}
	
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionWakeUpTitle"); }
	}
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CurrencyCard.SetActive(true);
		exceptionUI.CapsIcon.SetActive(false);
		exceptionUI.CardParts.gameObject.SetActive(true);
		exceptionUI.CardParts.UpdateParts(CardToShow);
		// Overwrites the card name set by UpdateParts with the localized wake-up text, putting the
		// unit name in for %s.
		exceptionUI.CardParts.CardName.text = Localization.instance.Get("TaskExceptionWakeUpNow").Replace("%s", UnitName);
	}	

	public override string AcceptButtonString
	{
		get {return "TaskExceptionWakeUpButton";}
	}

	
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost)
			{
				return Localization.instance.Get("TaskExceptionWakeUpBody").Replace("%s", UnitName);
			}
			return Localization.instance.Get("TaskExceptionInsufficentUberPoints");
		}
	}
}

/// <summary>
/// Buys one card for credits at its DirectPurchaseCost.
/// </summary>
public class CurrencyToPurchaseCardInfo : TaskExceptionInfo
{
	public ModifyCurrencyParam Cost;
	private PlayerManager playerMan;
	public CardInfo CardToShow;
	public CurrencyToPurchaseCardInfo(ITaskExceptionHandler inSource, CardInfo ci) : base(inSource)
	{
		playerMan = GameObject.Find("Player").GetComponent<PlayerManager>();
		CardToShow = CardLibrary.StringToCardChecked(ci.name);
		// Only DeltaAmount is read, and it is always treated as credits whatever CurrencyType it
		// holds.
		Cost = ci.DirectPurchaseCost;
	}
	
	public override string Title
	{
		get { return Localization.instance.Get("TaskExceptionBuyCardTitle"); }
	}	
	public override string AcceptButtonString
	{
		get {return "TaskExceptionBuyCardButton";}
	}
	
	public override int ResolveCost
	{
		get {
			return Cost.DeltaAmount;
		}
	}

	public override bool CanResolve
	{
		get {return playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= Cost.DeltaAmount;}
	}
	public override void SetCard(TaskExceptionUI exceptionUI) 
	{
		exceptionUI.CurrencyCard.SetActive(true);
		exceptionUI.CapsIcon.SetActive(false);
		exceptionUI.CardParts.gameObject.SetActive(true);
		exceptionUI.CardParts.UpdateParts(CardToShow);
	}
	public override string ResolveString
	{
		get {
			if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= ResolveCost)
			{
				// The amount shown comes from the card looked up in the library, which may differ
				// from the Cost taken from ci.
				return Localization.instance.Get("TaskExceptionBuyCardBody").Replace("%s", CardToShow.DirectPurchaseCost.DeltaAmount.ToString());
			}
			return Localization.instance.Get("TaskExceptionBuyCardsNoEnoughCaps").Replace("%d", CardToShow.DirectPurchaseCost.DeltaAmount.ToString());
		}
	}
	/// <summary>
	/// Charges Cost.DeltaAmount tagged "PurchaseCard". Adding the card is left to the source's
	/// ResolveTaskException.
	/// </summary>
	public override bool OnFinish()
	{
		if (playerMan.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.CREDITS).Amount >= Cost.DeltaAmount) {			
			GameObject.Find("Player").BroadcastMessage("SpendCurrency", new ModifyCurrencyParam(GameCurrencyComponent.CurrencyTypes.CREDITS, Cost.DeltaAmount, "PurchaseCard"));
			source.ResolveTaskException(true, this);
		}
		else
			source.ResolveTaskException(false, this);
		return true;
	}
}
