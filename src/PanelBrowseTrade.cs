/*
 * Shows one trade at a time for a given player id, filling an offer list and a request list from
 * what TradeBrowsingManager returns, with previous and next buttons stepping through the list.
 * Init opens the panel and hooks the manager's data event once. It then either shows the first
 * trade or, when nothing is cached, clears the view and asks the manager for fresh data.
 * OnIndexChange is the one place that redraws everything from CurrentTradeIndex, so navigation,
 * accepting and data refreshes each set the index first and then call it. When the manager reports
 * new data for the shown player, the panel finds the same trade again by id and clamps the index,
 * closing itself once the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using PriteRen.Pubsub;
using System;

public class PanelBrowseTrade : MonoBehaviour {
    public CardScrollList OfferList;
    public CardScrollList RequestList;
    public UIButton AcceptButton;
    public UIButton NextButton;
    public UIButton PrevButton;
    public UILabel FromLabel;
    public UILabel StatusLabel;

    /// <summary>
    /// Position in TradeList of the trade on screen; OnIndexChange indexes TradeList with it, so it
    /// must lie within 0..Count-1 before each call.
    /// </summary>
    private int CurrentTradeIndex;
    private BrowseTradeData CurrentTradeData;
    private TradeBrowsingManager TradeMan;
    private List<BrowseTradeData> TradeList;

    /// <summary>
    /// Player id from the last Init; OnItemList matches it against the node path because the
    /// callback receives no id of its own.
    /// </summary>
    private string currentUberId;

    public void Init(string uberId, string defaultName = "") {
        currentUberId = uberId;
        gameObject.SetActive(true);
        // The manager is looked up only on the first Init, so the handler is added once however
        // often the panel is reopened.
        if (TradeMan == null) {
            TradeMan = GameObject.Find("TradeManager").GetComponent<TradeBrowsingManager>();
            TradeMan.OnTradeDataReceived += OnTradeDataChanged;
        }

        CurrentTradeIndex = 0;
        TradeList = TradeMan.GetTrades(uberId);
        // With an empty list the view is blanked and all three buttons are disabled, so nothing
        // indexes into it, and a checking status shows until OnItemList answers.
        if (TradeList.Count == 0) {
            FromLabel.text = defaultName;
            NextButton.isEnabled = false;
            PrevButton.isEnabled = false;
            AcceptButton.isEnabled = false;
            OfferList.SetCards(new Dictionary<string, int>());
            RequestList.SetCards(new Dictionary<string, int>());
            StatusLabel.text = Localization.instance.Get("TradeChecking");
            CheckForTrades(uberId);
        } else {
            OnIndexChange();
        }
    }

    void OnClose(GameObject obj) {
        gameObject.SetActive(false);
    }
    
    void OnPrev(GameObject go) {
        if (CurrentTradeIndex > 0) {
            // The index can sit past the end after the list shrinks; e.g. index 5 with 3 trades
            // moves to 2, not 4.
            if (CurrentTradeIndex >= TradeList.Count)
                CurrentTradeIndex = TradeList.Count - 1;
            else
                CurrentTradeIndex--;
            if (CurrentTradeIndex < 0)
                CurrentTradeIndex = 0;
            OnIndexChange();
        }
    }

    void OnNext(GameObject go) {
        // With 3 trades this steps only from 0 or 1, stopping at 2.
        if (CurrentTradeIndex < (TradeList.Count - 1)) {
            CurrentTradeIndex++;
            OnIndexChange();
        }
    }

    void OnIndexChange() {
        StatusLabel.text = string.Empty;
        CurrentTradeData = TradeList[CurrentTradeIndex];
        OfferList.SetCards(CurrentTradeData.OfferedCards);
        RequestList.SetCards(CurrentTradeData.DesiredCards);
        // Accept is offered only when the local player holds the requested cards and the manager
        // is not already running this trade; TryAcceptTrade redraws right after StartTrade so the
        // button updates.
        AcceptButton.isEnabled = CurrentTradeData.LocalPlayerHasDesiredCards && !TradeMan.IsTradeInProgress(CurrentTradeData);
        FromLabel.text = CurrentTradeData.UserName;
        NextButton.isEnabled = CurrentTradeIndex < (TradeList.Count - 1);
        PrevButton.isEnabled = CurrentTradeIndex > 0;
    }

    void OnAcceptClick(GameObject obj) {
        TryAcceptTrade();
    }

    void TryAcceptTrade() {
        TradeMan.StartTrade(CurrentTradeData.TradeId, CurrentTradeData.UberId);
        OnIndexChange();
    }

    void OnTradeDataChanged(string uberId) {
        // Updates are ignored while hidden, before any trade has been shown, or for another
        // player.
        if (gameObject.activeInHierarchy && CurrentTradeData != null && CurrentTradeData.UberId == uberId) {
            TradeList = TradeMan.GetTrades(uberId);
            // Keeps the same trade on screen if it still exists at a new position; otherwise the
            // old index stays and is clamped below.
            var index = TradeList.FindIndex(t => { return t.TradeId == CurrentTradeData.TradeId && t.UberId == CurrentTradeData.UberId; });
            if (index != -1)
                CurrentTradeIndex = index;

            if (CurrentTradeIndex > TradeList.Count - 1)
                CurrentTradeIndex = TradeList.Count - 1;
            // The index is only negative here when the new list is empty, and then the panel
            // closes.
            if (CurrentTradeIndex < 0) {
                CurrentTradeIndex = 0;
                OnClose(null);
            }
            else
                OnIndexChange();
        }
    }

    void CheckForTrades(string uberId) {
        TradeMan.RequestTradeDataImmediate(uberId, OnItemList);
    }

    void OnItemList(PubsubNode node) {
        // Unsubscribes first, so this handler runs at most once per request.
        node.ItemListEvent -= OnItemList;
        // Replies for a player other than the one last passed to Init are ignored.
        if (node.path.Contains("/" + currentUberId + "/")) {
            TradeList = TradeMan.GetTrades(currentUberId);
            if (TradeList.Count == 0) {
                StatusLabel.text = Localization.instance.Get("TradeNoneFound");
            }
            else {
                OnIndexChange();
            }
        }
    }
}
