/*
 * Runs a shop panel where the player picks a booster pack, can upgrade it to one of two boost
 * options, pays for it and watches it open. A click goes through BuyBooster and
 * ShowFakeBoosterOptions to lay out the pack models. ClickedBoosterOption then either charges
 * local currency at once (offline) or creates a server cart, spends currency, finishes the cart
 * purchase and grants the cards (online). When the primary currency falls short but a secondary
 * cost exists, TaskExceptionUI asks the player and the purchase resumes in ResolveTaskException.
 * Granted cards are kept in LastCardsGiven. ShowBoosterCards waits for the pack animation before
 * handing those cards to the open-booster panel, while bOpening blocks repeat purchases until
 * EndShowCards or an abort path clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements ITaskExceptionHandler so that TaskExceptionUI can call ResolveTaskException back once
/// the player answers a secondary-currency or card-limit prompt raised here.
/// </summary>
public class PanelBuyBoosters : MonoBehaviour, ITaskExceptionHandler
{
    /// <summary>
    /// One purchasable pack as set up in the inspector; its prices are not stored here but read
    /// from PackInfo's catalog values on each access, so changing the catalog changes what is
    /// charged.
    /// </summary>
    [System.Serializable]
    public class BoosterElement
    {
        public ModifyCurrencyParam Cost
        {
            get { return PackInfo.CatalogCost; }
        }
        public ModifyCurrencyParam SecondaryCost
        {
            get { return PackInfo.CatalogSecondaryCost; }
        }

        /// <summary>
        /// An upgraded variant of a pack; when one is selected in an online purchase, its own
        /// AdditionalCost is spent in place of the base pack's Cost, and its own PackInfo is
        /// opened.
        /// </summary>
        [System.Serializable]
        public class BoostOption
        {
            public ModifyCurrencyParam AdditionalCost
            {
                get { return PackInfo.CatalogCost; }
            }
            public ModifyCurrencyParam SecondaryCost
            {
                get { return PackInfo.CatalogSecondaryCost; }
            }

            public CardPackInfo PackInfo;
            public string ProductId;
            public string LocTag;
            public bool IsUltra;
        }

        public CardPackInfo PackInfo;
        public Material PackMaterial;

        public string ProductId;

        public BoostOption Boost0;
        public BoostOption Boost1;
    }

    /// <summary>
    /// Seconds a clicked pack model takes to move to OpenPositionObject; ShowBoosterCards divides
    /// by it, so it must stay above zero.
    /// </summary>
    public float BoosterTweenToCenterTime = 1f;
    /// <summary>
    /// Factor by which a second click speeds up an opening: remaining tween and wait times are
    /// divided by it and the pack model's animation speed is set to it.
    /// </summary>
    private float AccelerationCoefficient = 10f;

    public BoosterElement[] Boosters;

    public GameObject BoosterSelector;
    public GameObject CardDetailObj;
    public GameObject CardPackDetailObj;
    public GameObject OpenPositionObject;

    public ParticleSystemAutoDeactivate OpenBoosterFX;
    public AudioCue OpenBoosterSoundFlash;

    /// <summary>
    /// Pack chosen by the last ShowFakeBoosterOptions call; read by every later purchase step, by
    /// ResolveTaskException and for the experience award after a reveal.
    /// </summary>
    BoosterElement CurrentBooster;
    /// <summary>
    /// Boost option the player picked, or null for the plain pack; reset in ShowFakeBoosterOptions
    /// and replaced from the clicked selector in ClickedBoosterOptionImpl.
    /// </summary>
    BoosterElement.BoostOption BoostedBooster;

    Camera mainCamera;
    /// <summary>
    /// Minimum seconds ShowBoosterCards waits, counted from its start, before handing cards to the
    /// open-booster panel.
    /// </summary>
    public float BoosterAnimDurationShowCardOffset;

    /// <summary>
    /// True from the start of a purchase until EndShowCards or an abort path; purchase entry points
    /// return early while it is set, and a further click only speeds the animation up.
    /// </summary>
    public bool bOpening;

    public AudioCue SpecialCardReveal;
    [AudioCueRefAttr]
    public AudioCue PacksFalling;
    [AudioCueRefAttr]
    public AudioCue PreopenPack;

    public Transform ExpSpawnLoc;

    /// <summary>
    /// Set by ClickedBoosterOptionAgain during an opening and consumed once by ShowBoosterCards,
    /// which clears it after shortening its timings; EndShowCards also clears it.
    /// </summary>
    bool bAccelerateOpen = false;

    public List<TweenPosition> BannerTweeners; // These are shown when the user can see their options
    public List<TweenScale> UpsellTweeners;
    public List<TweenPosition> PackButtonTweeners;
    public GameObject BankUpgradeHint;

    public GameObject BoostBooster0;
    public GameObject BoostParent0;
    public UILabel BoostLabel0;
    public GameObject BoostBooster1;
    public GameObject BoostParent1;
    public UILabel BoostLabel1;

    public UIPanel BoosterOptionUIPanel;    // this disables clicking accept/cancel while the shop is stuck
    public GameCurrencyComponent CardLimitComponent;
    public bool enableCardLimit = false;

    /// <summary>
    /// Cart of the online purchase in progress; ClosePanel sets it to null, and
    /// ClickedBoosterOptionImpl compares it with its own copy to notice that the panel was closed
    /// or another cart started while it waited.
    /// </summary>
    UberNet.CreateCartResult CurrentCartResult;
    /// <summary>
    /// Handle of the cart coroutine, which runs on UberNet.CoroutineHost, so deactivating this
    /// panel does not stop it.
    /// </summary>
    Coroutine createCartCoroutine;

    /// <summary>
    /// Looked up by name on every access, so an object named Monetization carrying this component
    /// must exist whenever a cart is created or finished.
    /// </summary>
    private UberNetProductManager productManager
    {
        get
        {
            return GameObject.Find("Monetization").GetComponent<UberNetProductManager>();
        }
    }
    /// <summary>
    /// Order ids of purchases this panel already granted itself; ApplyProduct removes a matching id
    /// and returns, so the same order is not granted twice.
    /// </summary>
    List<string> ExpectedTransactionIds = new List<string>();

    public UILabel TitleField;
    public GameObject DisableIfTitleTooLong;

    /// <summary>
    /// Entry point from a pack price button; the button's ProductIndex selects the entry in
    /// Boosters, so it must be a valid index into that array.
    /// </summary>
    void BoosterClicked(GameObject g)
    {
        HideBoostButtons();
        BuyBooster(Boosters[g.GetComponent<ButtonCardPrices>().ProductIndex]);
    }

    void Start()
    {
        // Hands this panel to each child that handles InitBoosterButtons; with no options given,
        // BroadcastMessage logs an error if no child handles it.
        BroadcastMessage("InitBoosterButtons", this);

        // Some localized buy booster titles are very long; just lose the chiron entirely in that case.
        if (TitleField.processedText.Contains("\n"))
        {
            DisableIfTitleTooLong.SetActive(false);
        }
    }

    void HideBoostButtons()
    {
        TweenBoostBooster(0, false);
        TweenBoostBooster(1, false);
    }

    /// <summary>
    /// Plays banner and upsell tweens forward with a one-second bounce when down is true, and
    /// backward with a quarter-second linear tween otherwise.
    /// </summary>
    void TweenBanners(bool down)
    {
        foreach (TweenPosition button in BannerTweeners)
        {
            if (down)
            {
                button.duration = 1;
                button.method = UITweener.Method.BounceIn;
            }
            else
            {
                button.duration = 0.25f;
                button.method = UITweener.Method.Linear;
            }
            button.Play(down);
        }

        foreach (TweenScale button in UpsellTweeners)
        {
            if (down)
            {
                button.duration = 1;
                button.method = UITweener.Method.BounceIn;
            }
            else
            {
                button.duration = 0.25f;
                button.method = UITweener.Method.Linear;
            }
            button.Play(down);
        }
    }

    void TweenPackButtons(bool up)
    {
        foreach (TweenPosition button in PackButtonTweeners)
        {
            button.Play(up);
        }
    }

    /// <summary>
    /// Any value other than 1 targets the first boost button, so only 0 and 1 are meaningful.
    /// </summary>
    void TweenBoostBooster(int boosterNum, bool show)
    {
        TweenScale parent = BoostParent0.GetComponent<TweenScale>();
        if (boosterNum == 1) parent = BoostParent1.GetComponent<TweenScale>();

        if (show)
        {
            parent.Play(true);
        }
        else
        {
            parent.Play(false);
        }        
    }

    /// <summary>
    /// Fades out the pack choices and clears bOpening before closing, so reopening does not find
    /// the panel still marked as opening.
    /// </summary>
    void OnOpenSessionWait()
    {
        if (bOpening)
        {
            HideFakeBoosterOptions(null);
            bOpening = false;
        }
        ClosePanel();
    }

    /// <summary>
    /// Does nothing while an opening runs, or when the player is neither logged in nor in offline
    /// mode.
    /// </summary>
    void BuyBooster(BoosterElement e)
    {
        if (bOpening) return;   // just don't do it twice

        if (!UberNet.IsLoggedIn
            && !UberNet.OfflineMode)
        {
            return;
        }
        // Re-enables the option panel that ClickedBoosterOptionImpl disables while a cart is
        // pending.
        BoosterOptionUIPanel.enabled = true;
        ShowFakeBoosterOptions(e);

        CardDetailObj.SetActive(false);
        TweenBanners(false);
    }

    /// <summary>
    /// Resets and shows the pack choice view for e: stops particle effects, clears any shown cards,
    /// records e as CurrentBooster and fades each selector child in over 0.1 seconds.
    /// </summary>
    void ShowFakeBoosterOptions(BoosterElement e)
    {
         Array.ForEach(BoosterSelector.GetComponentsInChildren<ParticleSystem>(), (ps) => { ps.Stop(); } );

        BoostedBooster = null;
        HideBoostButtons();
        // An empty list clears cards left over from a previous reveal without revealing anything.
        SendMessage("SetCardsWithoutReveal", new List<CardInfo>(), SendMessageOptions.DontRequireReceiver);


        CurrentBooster = e;
        BoosterSelector.SetActive(true);
        BroadcastMessage("RestartAnimations", SendMessageOptions.DontRequireReceiver);

        CardPackDetailObj.SetActive(true);
        CardPackDetailObj.GetComponent<CardPackDetailUI>().UpdatePackDetailUI(e.PackInfo);

        GameObject tutorialObj = GameObject.Find("Tutorial");
        if (tutorialObj != null && tutorialObj.activeSelf)
        {
            tutorialObj.BroadcastMessage("ShowingBoosterOptions", true);
        }

        for (int i = 0; i < BoosterSelector.transform.childCount; i++)
        {
            var child = BoosterSelector.transform.GetChild(i).gameObject;

            NGUITools.SetActiveChildren(child, true);

            TweenAlpha fade = child.GetComponentInChildren<TweenAlpha>();
            if (fade != null)
            {
                fade.Reset();
                fade.from = 0f;
                fade.to = 1f;
                fade.duration = 0.1f;
                fade.Play(true);
                // Cleared after Play so that a fade-out callback left by HideFakeBoosterOptions
                // cannot deactivate the child when this fade-in finishes.
                fade.onFinished = null;
            }
       }

        // Apply material
        BroadcastMessage("SetBoosterMaterial", e.PackMaterial, SendMessageOptions.DontRequireReceiver);
        // Unlike the material message above, this one requires a receiver.
        BroadcastMessage("SetBoosterPackData", e);

        PacksFalling.Play();
        TweenPackButtons(true);
    }

    /// <summary>
    /// Selects the first boost option; online this also starts creating a cart for it immediately.
    /// </summary>
    void BoostBooster()
    {
        if (CurrentBooster != null && CurrentBooster.Boost0 != null)
        {
            SwitchToBoostedBooster(CurrentBooster.Boost0);
            HideBoostButtons();
        }
    }

    void UltraboostBooster()
    {
        if (CurrentBooster != null && CurrentBooster.Boost1 != null)
        {
            SwitchToBoostedBooster(CurrentBooster.Boost1);
            HideBoostButtons();
        }
    }

    /// <summary>
    /// Offline mode only records the option; online the cart is created in the background and its
    /// result lands in CurrentCartResult.
    /// </summary>
    void SwitchToBoostedBooster(BoosterElement.BoostOption option)
    {
        BoostedBooster = option;
        if (!UberNet.OfflineMode)
        {
            CurrentCartResult = new UberNet.CreateCartResult();
            createCartCoroutine = UberNet.CoroutineHost.StartCoroutine(productManager.CreateCart(option.ProductId, CurrentCartResult));
        }
    }

    /// <summary>
    /// Fades out every selector child except the one holding clickedObj over 0.25 seconds and
    /// deactivates each child when its fade ends; passing null fades out all of them.
    /// </summary>
    void HideFakeBoosterOptions(GameObject clickedObj)
    {
        for (int idx = 0; idx < BoosterSelector.transform.childCount; idx++)
        {
            var child = BoosterSelector.transform.GetChild(idx).gameObject;
            // A non-null clickedObj must have a parent, since its parent is compared against each
            // selector child.
            if (clickedObj != null && child == clickedObj.transform.parent.gameObject)
            {
                continue;
            }

            TweenAlpha fade = child.GetComponentInChildren<TweenAlpha>();
            if (fade != null)
            {
                fade.Reset();
                fade.from = 1f;
                fade.to = 0f;
                fade.duration = 0.25f;
                fade.Play(true);
                fade.onFinished = SetFakeBoosterInactive;
            }
        }

        CardPackDetailObj.SetActive(false);

        GameObject tutorialObj = GameObject.Find("Tutorial");
        if (tutorialObj != null && tutorialObj.activeSelf)
        {
            tutorialObj.BroadcastMessage("ShowingBoosterOptions", false);
        }

        TweenPackButtons(false);
        HideBoostButtons();
    }

    void SetFakeBoosterInactive(UITweener t)
    {
        t.gameObject.SetActive(false);
    }

    /// <summary>
    /// Offline purchases are charged locally at once; online ones run as a coroutine on
    /// UberNet.CoroutineHost, so the server round trip is not stopped by deactivating this panel.
    /// </summary>
    void ClickedBoosterOption(GameObject go)
    {
        if (bOpening) return;   // don't do it twice

        if (UberNet.OfflineMode)
        {
            ClickedBoosterOptionOffline(go);
        }
        else
        {
            UberNet.CoroutineHost.StartCoroutine(ClickedBoosterOptionImpl(go));
        }

    }

    /// <summary>
    /// A second click during an opening asks ShowBoosterCards to speed up instead of starting
    /// another purchase.
    /// </summary>
    void ClickedBoosterOptionAgain(GameObject go)
    {
        if (bOpening)
        {
            bAccelerateOpen = true;
        }
    }

    /// <summary>
    /// Grants a pack for a product delivered to this panel from elsewhere. Ids already in
    /// ExpectedTransactionIds were granted locally and are only removed. Otherwise the Boosters
    /// entry with that ProductId is opened and revealed, with no pack model to move.
    /// </summary>
    public void ApplyProduct(string productId, string transactionId)
    {
        if (ExpectedTransactionIds.Exists(s => s == transactionId))
        {
            ExpectedTransactionIds.Remove(transactionId);
            return;
        }

        // find the booster for this product ID!
        BoosterElement booster = Array.Find(Boosters, (b) => { return b.ProductId == productId; });
        if (booster == null)
        {
            Debug.LogError("Unknown booster type " + productId);
            return;
        }

        // Opens the panel without banners so the reveal has a visible place to play.
        if (!gameObject.activeSelf)
        {
            ShowBuyBoosterUI(false);
        }

		GiveCards(booster);

        var param = new ShowBoosterCardsParams() { time = BoosterAnimDurationShowCardOffset, fakeBoosterObj = null };
        // Started by name so that AbortShowCards can stop it with StopCoroutine using the same
        // name.
        StartCoroutine("ShowBoosterCards", param);

        bOpening = true;


        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
        // No pack animation runs in this path, so setting this lets ShowBoosterCards wait only for
        // BoosterAnimDurationShowCardOffset.
        PackOpenTime = true;
   }

    /// <summary>
    /// Grants an explicit card list instead of rolling a pack; names that do not resolve to a card
    /// are dropped, so three names with one unknown give two cards.
    /// </summary>
    public void ApplyProductCardList(List<string> cards)
    {
        if (!gameObject.activeSelf)
        {
            ShowBuyBoosterUI(false);
        }

        List<CardInfo> cardList = cards.ConvertAll(c => CardLibrary.StringToCardCheckedCaseInsensitive(c));
        cardList.RemoveAll(c => (c == null));

        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
        LastCardsGiven = cardList;
        manager.BroadcastMessage("GiveCards", cardList);

        var param = new ShowBoosterCardsParams() { time = BoosterAnimDurationShowCardOffset, fakeBoosterObj = null };
        StartCoroutine("ShowBoosterCards", param);

        bOpening = true;

        GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
        PackOpenTime = true;
    }

	/// <summary>
	/// Cards from the most recent grant, handed to the open-booster panel when ShowBoosterCards
	/// finishes; cleared at the start of each clicked purchase.
	/// </summary>
	List<CardInfo> LastCardsGiven;
    /// <summary>
    /// Offline purchase of the base pack only. Charges Cost if affordable. Otherwise it offers the
    /// secondary cost for credit-priced packs, or else clears bOpening and opens the credits shop.
    /// </summary>
    void ClickedBoosterOptionOffline(GameObject go)
    {
        bOpening = true;
        LastCardsGiven = null;
        // Tells the reveal which transform the cards come from.
        SendMessage("SetCardSource", go.transform);

        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();

        GameCurrencyComponent cc = manager.getCurrencyComponent((int)CurrentBooster.Cost.CurrencyType);
        if (cc.CanSpend(CurrentBooster.Cost))
        {
            GiveCards(CurrentBooster);
            GameObject.Find("Player").BroadcastMessage("SpendCurrency", CurrentBooster.Cost);
            FinishBuy(go, CurrentBooster);
        }
        else if (CurrentBooster.Cost.CurrencyType == GameCurrencyComponent.CurrencyTypes.CREDITS && CurrentBooster.SecondaryCost != null && CurrentBooster.SecondaryCost.DeltaAmount != 0) // purchase process only checks bank for additional currency check - will not handle additional candy currency purchase
        {
            // The clicked object and pack travel in ExtraData so that ResolveTaskException can
            // finish this exact purchase once the player answers.
            IList<ModifyCurrencyParam> parm = new List<ModifyCurrencyParam>();
            parm.Add(CurrentBooster.Cost);
            BroadcastMessage("CompressModel", true);
            TaskExceptionUI.AddException(new SecondaryCurrencyInfo(this, CurrentBooster.Cost, CurrentBooster.SecondaryCost) 
            { ExtraData = new KeyValuePair<GameObject,BoosterElement> (go, CurrentBooster) as System.Object }); 
        }
        else
        {
            bOpening = false;

            GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Shop");
        }

    }

    bool CanSpend(ModifyCurrencyParam param)
    {
        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
        GameCurrencyComponent cc = manager.getCurrencyComponent((int)param.CurrencyType);
        return cc.CanSpend(param);
    }

   /// <summary>
   /// Online purchase coroutine. It starts the pack animation and card reveal at once, then waits
   /// for the server cart. The result decides whether to charge, prompt about another currency or
   /// the card limit, or undo the reveal.
   /// </summary>
   IEnumerator ClickedBoosterOptionImpl(GameObject go)
   {
       bOpening = true;        
       // Blocks accept and cancel clicks until the cart result decides the outcome.
       BoosterOptionUIPanel.enabled = false;
       LastCardsGiven = null;

       BoosterPackSelector selector = go.GetComponentInChildren<BoosterPackSelector>();
       // The clicked selector's option replaces whatever BoostBooster or UltraboostBooster chose
       // earlier.
       BoostedBooster = selector.GetBoostOption();
       // Cleared so that the reveal also waits for OpenTrigger, not only for the time offset.
       PackOpenTime = false;
       var showBoostParams = new ShowBoosterCardsParams() { fakeBoosterObj = go, time = BoosterAnimDurationShowCardOffset };
       go.GetComponent<BoosterPackSelector>().BeginOpenAnimation();
       StartCoroutine("ShowBoosterCards", showBoostParams);
       HideFakeBoosterOptions(go);

       CurrentCartResult = new UberNet.CreateCartResult();
       createCartCoroutine = UberNet.CoroutineHost.StartCoroutine(productManager.CreateCart(selector.GetProductId(), CurrentCartResult));
       // Keeps this attempt's cart so the check below can tell whether ClosePanel or another
       // attempt replaced CurrentCartResult during the wait.
       var currentResult = CurrentCartResult;
       // The cart coroutine may already have finished inside StartCoroutine; only wait when it has
       // neither succeeded nor failed.
       if (!CurrentCartResult.bSucceeded && !CurrentCartResult.bFailed)
       {
           yield return createCartCoroutine;
       }
       HideBoostButtons();


       // Aborts when the cart was cleared or replaced, failed, or the panel was closed meanwhile;
       // only a failed cart gets an error dialog.
       if (CurrentCartResult == null || currentResult != CurrentCartResult || CurrentCartResult.bFailed || !gameObject.activeSelf)
       {
           // didn't finish on the server? maybe we suspended the app while it was buying?
           if (CurrentCartResult != null && CurrentCartResult.bFailed)
           {
               string title, body, accept, decline;

               PanelConfirmDialog.GetLocalizedStrings("BoosterCreateCartFailed", out title, out body, out accept, out decline);
               // The dialog body's %s is replaced by the server error code, or by the word none
               // when the code is null.
               body = body.Replace("%s", CurrentCartResult.ErrorCode ?? "none");
               StartCoroutine(PanelConfirmDialog.Open(title, body, accept, null, null));
           }

           HideFakeBoosterOptions(null);
           TweenBanners(true);
           AbortShowCards();
       }
       else
       {
           SendMessage("SetCardSource", go.transform);
           PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
           GameCurrencyComponent cc = manager.getCurrencyComponent((int)CurrentBooster.Cost.CurrencyType);
           bool bBoostOk = true;

           bool bSkipNormalCostCheck = false;
           
           if (bBoostOk)
           {
               // With the inventory limit enabled, the branches below raise card-limit prompts
               // only for a pack that would overflow and has a secondary cost.
               if (CardInventory.instance.bEnableInventoryLimit)   
               {
                   // Overflow example: 95 held cards plus a 10-card pack against a maximum of 100
                   // gives 105, which is over the limit and raises an ExceedLimitInfo prompt.
                   if (BoostedBooster == null && CardInventory.instance.NumberOfCards() + CurrentBooster.PackInfo.NumberOfCards() > CardInventory.instance.CardMaximum && CurrentBooster.SecondaryCost != null && CurrentBooster.SecondaryCost.DeltaAmount != 0)
                   {
                        IList<ModifyCurrencyParam> parm = new List<ModifyCurrencyParam>();
                        parm.Add(CurrentBooster.Cost);
                        BroadcastMessage("CompressModel", true);
                        TaskExceptionUI.AddException(new ExceedLimitInfo(this, CurrentBooster.Cost, CurrentBooster.SecondaryCost)
                        { ExtraData = new KeyValuePair<GameObject, BoosterElement>(go, CurrentBooster) as System.Object });
                   }
                   else if (BoostedBooster != null && CardInventory.instance.NumberOfCards() + BoostedBooster.PackInfo.NumberOfCards() > CardInventory.instance.CardMaximum && CurrentBooster.SecondaryCost != null && CurrentBooster.SecondaryCost.DeltaAmount != 0)
                   {
                       // Boosted case: the option's own pack size is checked, and the prompt
                       // carries its AdditionalCost and SecondaryCost.
                       IList<ModifyCurrencyParam> parm = new List<ModifyCurrencyParam>();
                       parm.Add(BoostedBooster.AdditionalCost);
                       BroadcastMessage("CompressModel", true);
                       TaskExceptionUI.AddException(new ExceedLimitInfo(this, BoostedBooster.AdditionalCost, BoostedBooster.SecondaryCost)
                       { ExtraData = new KeyValuePair<GameObject, BoosterElement.BoostOption>(go, BoostedBooster) as System.Object });
                   }
               }
               else if (bSkipNormalCostCheck || (BoostedBooster == null && cc.CanSpend(CurrentBooster.Cost)) || (BoostedBooster != null && BoostedBooster.AdditionalCost.CanSpend()))
               {
                   // Reached when the plain pack's Cost or the boost option's AdditionalCost is
                   // affordable; charges directly.
                   UberNet.BoolWrapper purchaseSucceeded = new UberNet.BoolWrapper();
                   UberNet.BoolWrapper purchaseFailed = new UberNet.BoolWrapper();
                   UberNet.CompletePurchaseResult purchaseResult = new UberNet.CompletePurchaseResult();

                   // The chosen option's Currency also becomes part of the purchase event name
                   // below.
                   UberNet.PaymentOption paymentOption = CurrentCartResult.PaymentOptions.Find(p => p.Currency == "TK");
                   if (paymentOption == null)
                   {
                       paymentOption = CurrentCartResult.PaymentOptions.Find(p => p.Currency == "BC");
                   }

                   // Recorded before completion so that ApplyProduct skips this order id when it
                   // comes back.
                   ExpectedTransactionIds.Add(CurrentCartResult.OrderId);
                   // Completion runs on the Player object and is not awaited; cards and currency
                   // change locally right away.
                   GameObject.Find("Player").GetComponent<PlayerManager>().StartCoroutine(productManager.FinishCartPurchase(CurrentCartResult, paymentOption, purchaseSucceeded,
                       purchaseFailed, purchaseResult));

                   if (BoostedBooster == null)
                   {
				        GiveCards(CurrentBooster);
                       GameObject.Find("Player").BroadcastMessage("SpendCurrency", CurrentBooster.Cost);
                   }
                   else
                   {
                        GameObject.Find("Player").BroadcastMessage("SpendCurrency", BoostedBooster.AdditionalCost);
				        GiveBoostedCards(BoostedBooster);
                   }

                    // Event name joins product id, currency code and amount; a cost of 50 yields
                    // Purchase.Game.<ProductId>.<Currency>.50.
                    if (BoostedBooster != null && BoostedBooster.PackInfo != null)
                    {
                        string eventString = "Purchase.Game." + BoostedBooster.ProductId + "." + paymentOption.Currency + "." + BoostedBooster.AdditionalCost.DeltaAmount;
                        UberNet.PutEventExternal(eventString, String.Empty);
                    }
                    else
                    {
                        string eventString = "Purchase.Game." + CurrentBooster.ProductId + "." + paymentOption.Currency + "." + CurrentBooster.Cost.DeltaAmount;
                        UberNet.PutEventExternal(eventString, String.Empty);
                    }
                   // CurrentBooster is passed even for boosted purchases; this FinishBuy overload
                   // does not read its booster argument.
                   FinishBuy(go, CurrentBooster);

               }
               else if (BoostedBooster == null && CurrentBooster.Cost.CurrencyType == GameCurrencyComponent.CurrencyTypes.CREDITS 
                   && CurrentBooster.SecondaryCost != null && CurrentBooster.SecondaryCost.DeltaAmount != 0)
               {
                   // Plain credit-priced pack the player cannot afford but which has a secondary
                   // cost: ask the player through TaskExceptionUI.
                   IList<ModifyCurrencyParam> parm = new List<ModifyCurrencyParam>();
                   parm.Add(CurrentBooster.Cost);
                   BroadcastMessage("CompressModel", true);
                   TaskExceptionUI.AddException(new SecondaryCurrencyInfo(this, CurrentBooster.Cost, CurrentBooster.SecondaryCost) 
                   { ExtraData = new KeyValuePair<GameObject, BoosterElement>(go, CurrentBooster) as System.Object }); 
               }
               else if (BoostedBooster != null && BoostedBooster.AdditionalCost.CurrencyType == GameCurrencyComponent.CurrencyTypes.CREDITS
                   && BoostedBooster.SecondaryCost != null && BoostedBooster.SecondaryCost.DeltaAmount != 0)
               {
                   // Same prompt for a credit-priced boost option, carrying the BoostOption pair
                   // so that ResolveTaskException takes the boosted path.
                   IList<ModifyCurrencyParam> parm = new List<ModifyCurrencyParam>();
                   parm.Add(BoostedBooster.AdditionalCost);
                   BroadcastMessage("CompressModel", true);
                   TaskExceptionUI.AddException(new SecondaryCurrencyInfo(this, BoostedBooster.AdditionalCost, BoostedBooster.SecondaryCost) 
                   { 
                       ExtraData = new KeyValuePair<GameObject, BoosterElement.BoostOption>(go, BoostedBooster) as System.Object 
                   }); 
               }
               else
               {
                   // Nothing payable: undo the started reveal, send the player to the credits shop
                   // and restore the pack choice view.
                   AbortShowCards();
                   bOpening = false;
                   GameObject.Find("Player").GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open("Shop");
                   HideFakeBoosterOptions(null);
                   TweenBanners(true);
               }
           }
       }
   }

   /// <summary>
   /// Rolls the pack's cards through OpenBoosterPack, keeps them for the reveal and sends them to
   /// the player's GiveCards handlers.
   /// </summary>
   void GiveCards(BoosterElement booster)
   {
       PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
       LastCardsGiven = booster.PackInfo.OpenBoosterPack();
       manager.BroadcastMessage("GiveCards", LastCardsGiven);
   }
   
   /// <summary>
   /// Same as GiveCards, but opens the boost option's own pack.
   /// </summary>
   void GiveBoostedCards(BoosterElement.BoostOption booster)
   {
        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
        LastCardsGiven = booster.PackInfo.OpenBoosterPack();
        manager.BroadcastMessage("GiveCards", LastCardsGiven);
    }
   
   /// <summary>
   /// Marks the pack model ready to open, sets bOpening, saves the player and notifies children;
   /// the booster argument only selects the overload.
   /// </summary>
   void FinishBuy(GameObject fakeBoosterObj, BoosterElement booster)
    {
        fakeBoosterObj.SendMessage("SetReadyToOpen");
        bOpening = true;
       GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
       BroadcastMessage("OnFinishBuy");
       PreopenPack.Play();
   }
   /// <summary>
   /// Same as the overload above; ResolveTaskException calls it with the BoostOption from its pair.
   /// </summary>
   void FinishBuy(GameObject fakeBoosterObj, BoosterElement.BoostOption booster)
   {
       fakeBoosterObj.SendMessage("SetReadyToOpen");
	   bOpening = true;
       GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
       BroadcastMessage("OnFinishBuy");
       PreopenPack.Play();
    }

    /// <summary>
    /// Sets PackOpenTime, one of the two conditions ShowBoosterCards waits on.
    /// </summary>
    void OpenTrigger()
    {
        PackOpenTime = true;
    }

    bool PackOpenTime = false;     // for the anim to hit the impact point; this lets the model wait for that for a while

    /// <summary>
    /// Disables every button and, when a pack model is given, moves it to OpenPositionObject over
    /// BoosterTweenToCenterTime. It then waits until param.time seconds have passed and
    /// PackOpenTime is set, before handing LastCardsGiven to the open-booster panel.
    /// </summary>
    IEnumerator ShowBoosterCards(ShowBoosterCardsParams param)
    {
        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        foreach (var b in buttons) b.isEnabled = false;

        float tweenToCenterStart = Time.timeSinceLevelLoad;
        float tweenToCenterFinish = tweenToCenterStart + BoosterTweenToCenterTime;
        float animFinishTime = param.time + Time.timeSinceLevelLoad;
        bool bAccelerating = false;
        bool bShouldRevealCards = false;

        Vector3 endPos = OpenPositionObject.transform.position;
        if (param.fakeBoosterObj != null)
        {
            Vector3 startPos = param.fakeBoosterObj.transform.position;
            while (Time.timeSinceLevelLoad < tweenToCenterFinish)
            {
                // Fraction is elapsed over total: with a 1 second tween and 0.4 seconds left, 1 -
                // 0.4/1 gives 0.6 of the way.
                param.fakeBoosterObj.transform.position = Vector3.Lerp(startPos, endPos, 1.0f - ((tweenToCenterFinish - Time.timeSinceLevelLoad) / BoosterTweenToCenterTime));

                // First speed-up request: the move restarts from the current position and
                // remaining times are divided by AccelerationCoefficient, so 0.6 seconds left
                // becomes 0.06 with the default of 10.
                if (bAccelerateOpen && !bAccelerating)
                {
                    bAccelerating = true;
                    bShouldRevealCards = true;
                    param.fakeBoosterObj.GetComponent<BoosterPackSelector>().SetAnimSpeed(AccelerationCoefficient);

                    startPos = param.fakeBoosterObj.transform.position;

                    // accelerate tweening on Position
                    float remainingTime = (tweenToCenterFinish - Time.timeSinceLevelLoad) / AccelerationCoefficient;
                    tweenToCenterFinish = Time.timeSinceLevelLoad + remainingTime;

                    // accelerate fake pack open time
                    remainingTime = (animFinishTime - Time.timeSinceLevelLoad) / AccelerationCoefficient;
                    animFinishTime = Time.timeSinceLevelLoad + remainingTime;

                    bAccelerateOpen = false;
                }
                yield return 0;
            }
            // Snaps to the end because the last frame of the loop may stop short of it.
            param.fakeBoosterObj.transform.position = endPos;
        }

        // Both conditions must be met to leave the loop, so the reveal waits for the time offset
        // and for PackOpenTime.
        while (animFinishTime > Time.timeSinceLevelLoad || PackOpenTime == false)
        {
            // A speed-up during this wait shortens only the remaining time; 2 seconds left becomes
            // 0.2 with the default coefficient.
            if (bAccelerateOpen && !bAccelerating)
            {
                bAccelerating = true;
                bShouldRevealCards = true;
                param.fakeBoosterObj.GetComponent<BoosterPackSelector>().SetAnimSpeed(AccelerationCoefficient);

                // accelerate fake pack open time
                float remainingTime = (animFinishTime - Time.timeSinceLevelLoad) / AccelerationCoefficient;
                animFinishTime = Time.timeSinceLevelLoad + remainingTime;
            }
            yield return 0;
        }
        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
        GameObject openBoosterPanel = manager.GetComponent<UIPanelReferences>().PanelOpenBoosterUI;
        openBoosterPanel.SetActive(true);
        // bShouldRevealCards is true only if the player clicked to speed up, and is passed along
        // with the cards.
        openBoosterPanel.GetComponent<PanelOpenBoosterFast>().SetCards(LastCardsGiven, bShouldRevealCards);
        OpenBoosterSoundFlash.Play();

        // Experience comes from the base pack's value, also when a boost option was bought.
        if (CurrentBooster != null)
            ExperienceManager.ExpEvent(CurrentBooster.PackInfo.ExperienceValue, ExpSpawnLoc.position, false);

        EndShowCards();
    }

    /// <summary>
    /// Stops the reveal coroutine by name, which only affects runs started with the string
    /// overload, then resets animations and restores buttons.
    /// </summary>
    void AbortShowCards()
    {
        StopCoroutine("ShowBoosterCards");
        BroadcastMessage("RestartAnimations", SendMessageOptions.DontRequireReceiver);

        EndShowCards();
    }

    /// <summary>
    /// Clears the opening state, re-enables buttons, restores normal animation speed and drops any
    /// pending speed-up request.
    /// </summary>
    void EndShowCards()
    {
        bOpening = false;
        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        foreach (var b in buttons) b.isEnabled = true;

        BroadcastMessage("SetAnimSpeed", 1.0f);
        bAccelerateOpen = false;
    }

 	/// <summary>
 	/// Called back by TaskExceptionUI. On acceptance, the type of the ExtraData pair decides
 	/// whether the base pack or the boost option is granted and charged its SecondaryCost. On
 	/// refusal, the started reveal is undone and the pack choices restored.
 	/// </summary>
 	public void ResolveTaskException(bool bSuccessful, TaskExceptionInfo taskException)
	{
        BroadcastMessage("CompressModel", false);
        if (bSuccessful)
        {
            KeyValuePair<GameObject, BoosterElement>? boosterChoice = null;
            KeyValuePair<GameObject, BoosterElement.BoostOption>? boostChoice = null;
            // Any ExtraData that is not a BoosterElement pair is cast to a BoostOption pair, so
            // prompts must carry one of these two types.
            if (taskException.ExtraData is KeyValuePair<GameObject, BoosterElement>)
            {
                boosterChoice = (KeyValuePair<GameObject, BoosterElement>)taskException.ExtraData;
            }
            else 
            {
                boostChoice = (KeyValuePair<GameObject, BoosterElement.BoostOption>)taskException.ExtraData;
            }

            // Online with an open cart, the cart is completed with the BC payment option and its
            // order id recorded so that ApplyProduct skips it.
            if (!UberNet.OfflineMode && CurrentCartResult != null)
            {
                UberNet.BoolWrapper purchaseSucceeded = new UberNet.BoolWrapper();
                UberNet.BoolWrapper purchaseFailed = new UberNet.BoolWrapper();
                UberNet.CompletePurchaseResult purchaseResult = new UberNet.CompletePurchaseResult();

                ExpectedTransactionIds.Add(CurrentCartResult.OrderId);
                GameObject.Find("Player").GetComponent<PlayerManager>().StartCoroutine(productManager.FinishCartPurchase(CurrentCartResult, CurrentCartResult.PaymentOptions.Find(p => p.Currency == "BC"), purchaseSucceeded,
                    purchaseFailed, purchaseResult));
            }

            // Event names here always use the BC code, matching the payment option chosen above.
            if (boosterChoice.HasValue)
            {
                GiveCards(CurrentBooster);
                GameObject.Find("Player").BroadcastMessage("SpendCurrency", CurrentBooster.SecondaryCost);
                string eventString = "Purchase.Game." + CurrentBooster.ProductId + ".BC." + CurrentBooster.SecondaryCost.DeltaAmount;
                UberNet.PutEventExternal(eventString, String.Empty);
                FinishBuy(boosterChoice.GetValueOrDefault().Key, boosterChoice.GetValueOrDefault().Value);
            }
            else
            {
                GiveBoostedCards(BoostedBooster);
                GameObject.Find("Player").BroadcastMessage("SpendCurrency", BoostedBooster.SecondaryCost);
                string eventString = "Purchase.Game." + BoostedBooster.ProductId + ".BC." + BoostedBooster.SecondaryCost.DeltaAmount;
                UberNet.PutEventExternal(eventString, String.Empty);
                FinishBuy(boostChoice.GetValueOrDefault().Key, boostChoice.GetValueOrDefault().Value);
            }
        }
        else
        {
            AbortShowCards();
            bOpening = false;
            HideFakeBoosterOptions(null);
            TweenBanners(true);   
        }
    }

    private struct ShowBoosterCardsParams
    {
        public float time;
        public GameObject fakeBoosterObj;
    }

    /// <summary>
    /// Opens the shop in its starting state: banners shown as requested, boost and pack buttons
    /// hidden, choice and detail views off, store music on and ambient and base noise muted.
    /// </summary>
    public void ShowBuyBoosterUI(bool showBanners = true)
    {
        PlayerManager manager = GameObject.Find("Player").GetComponent<PlayerManager>();
        GameCurrencyComponent cc = manager.getCurrencyComponent((int)GameCurrencyComponent.CurrencyTypes.WOOD);
        // Boosters needs at least three entries; the hint shows when the wood maximum is below the
        // third pack's cost, for example a maximum of 500 against a cost of 800.
        if (cc.Maximum < Boosters[2].Cost.DeltaAmount)
        {

            BankUpgradeHint.SetActive(true);
        }
        else
        {
            BankUpgradeHint.SetActive(false);
        }

        TweenBoostBooster(0, false);
        TweenBoostBooster(1, false);

        TweenBanners(showBanners);
        TweenPackButtons(false);

        gameObject.SetActive(true);
        BoosterSelector.SetActive(false);
        CardDetailObj.SetActive(false);
        CardPackDetailObj.SetActive(false);

        UberNet.PutEventExternal("UI.Shop.Open", String.Empty);

        AudioManager.OnSetAmbientMute(true);
        // Captured once and reused by TurnOffCamera and ClosePanel.
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        PlayHavenEventHandler.PlayHavenPlacement("store_open");
        GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.STORE);
        if (mainCamera != null)
        {
            // The camera is switched off two frames later rather than at once.
            StartCoroutine("TurnOffCamera");
        }
        SendMessage("SetCardsWithoutReveal", new List<CardInfo>(), SendMessageOptions.DontRequireReceiver);
        AudioManager.MuteCategory(AudioManager.AudioCueCategories.BASENOISE, true);

        BroadcastMessage("OpenBuyBoosters", SendMessageOptions.DontRequireReceiver);
    }

    IEnumerator TurnOffCamera()
    {
        yield return 0;
        yield return 0;
        mainCamera.enabled = false;
    }

    /// <summary>
    /// Drops CurrentCartResult so a pending online purchase notices and aborts, restores audio,
    /// buttons and the main camera, then hides the panel and asks the player to refresh card UI.
    /// </summary>
    public void ClosePanel()
    {
        CurrentCartResult = null;

        TweenBanners(false);
        CardDetailObj.SetActive(false);
        CardPackDetailObj.SetActive(false);

        AudioManager.OnSetAmbientMute(false);
        AudioManager.MuteCategory(AudioManager.AudioCueCategories.BASENOISE, false);
        GameObject.Find("AudioManager").GetComponent<AudioMusicManager>().SwitchMusic(AudioMusicManager.MusicModes.BASE);

        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        foreach (var b in buttons) b.isEnabled = true;

        // Stops a pending camera shutdown so it cannot turn the camera off after it is re-enabled
        // below.
        StopCoroutine("TurnOffCamera");
        // mainCamera is set only in ShowBuyBoosterUI, and is null when the camera was off then.
        if (mainCamera != null)
        {
            mainCamera.enabled = true;
        }
        gameObject.SetActive(false);
        GameObject.Find("Player").BroadcastMessage("RefreshCardUI");
    }

    /// <summary>
    /// Plays the special reveal cue only for the two rarities checked here.
    /// </summary>
    void CardIsRevealed(CardInfo card)
    {
        if (card.CardRarity == CardInfo.eCardRarity.R_AWESOME || card.CardRarity == CardInfo.eCardRarity.R_UNIT5)
        {
            SpecialCardReveal.Play();
        }
    }

   /// <summary>
   /// Escape closes the panel unless the tutorial is on rails.
   /// </summary>
   void OnEscape()
    {
        if (!TutorialManager.instance.IsOnRails())
        {
            ClosePanel();
        }
    }
}
