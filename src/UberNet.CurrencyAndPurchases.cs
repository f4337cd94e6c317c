/*
 * Client-side server calls for shields, Game Center friends, virtual currency, store carts and
 * purchase validation, plus the classes that hold their parsed replies. Every request is a
 * coroutine that builds a URL from protocol and host, sends a WWW request, passes it through
 * ProcessResponseHeaders, and loops for a fixed number of attempts, stopping as soon as bRetry
 * stays false. Coroutines cannot return values, so results go back through objects the caller
 * owns: a list, a BoolWrapper or a CreateCartResult. Currency replies update ServerVirtualCurrency
 * through UpdateServerCurrency, and cart contents refresh PurchasableItems prices, which can raise
 * OnProductPriceChange. An InvalidSession error code runs RecoverSession, and its two flags decide
 * whether the request is tried again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UberNet
{
    #region GENERAL

    #region SHIELDS

    /// <summary>
    /// Numeric codes the server returns, read through GetErrorCode. Of these, GetShields and
    /// ModifyVirtualCurrencyBalance branch only on InvalidSession; every other code falls into
    /// their default handling.
    /// </summary>
    public class ErrorCodes
    {
		public const int InvalidUberNetTicket  = 5000;
		public const int InvalidSession = 5001;				//no session found on UberNet
		public const int CurrentlyUnderAttack = 5002; 		//player can't have multiple bases under attack
		public const int NoAvailablePlayerToAttack = 5003; 	//used when player asks for an attackable base but there are none available
		public const int TargetAlreadyUnderAttack = 5004; 	//A different player is currently attacking this player
		public const int PlayerIsShielded = 5005; 			// Player id shielded and can't be attacked
		public const int InvalidAttack = 5006; 				// UberName for defender is blank or existing attack for them doesn't exist (story mode), or the TID is greater than the number of story levels
		public const int InvalidPlayer = 5007; 				//Player specified probably doesn't exist
		public const int InvalidShield = 5008; 				//No shield with that id, or you don't own that shield
		public const int ShieldNotAccessible = 5009;		// Shield has been consumed or is not yet available, never used in this release
		public const int InvalidPlayerStatistics = 5010;	// Failed to update statistics for player
		public const int PlayerAlreadyAttacking = 5011;		// Player is already attacking someone, can't start a new attack
		public const int StatUndefinedForPlayer = 5012;		// Player doesn't have a requested stat
		public const int SessionNotFound = 5013;			// no session exists, player needs to log back in
    }
    #endregion

    #region MENUS

    public class UserInfoData
    {
    	public string LanritroName;					//username
    	public string LanritroDisplayName;
        public string GlobalDisplayName;			//display name local to this player if it exists, otherwise a global display name is created
    	public string LanritroId;					//user's id
    	public string FacebookId;
        public string GameCenterId;
    }

    /// <summary>
    /// One friend's display name and platform ids, built either directly or from a server
    /// dictionary by FromDict.
    /// </summary>
    public class FriendData
    {
        public FriendData(string name, string uberid, string fbid, string gamecenterId)
        {
            DisplayName = name;
            UberId = uberid;
            FacebookId = fbid;
            this.GamecenterId = gamecenterId;
        }

        public string DisplayName;
        public string UberId;
        public string FacebookId;
        public string GamecenterId;

        /// <summary>
        /// Missing keys fall back to "unknown" for the name and to empty strings for the ids, so a
        /// dictionary with none of these keys still gives a usable FriendData.
        /// </summary>
        static internal FriendData FromDict(IDictionary dict)
        {
            string dn = "unknown";
            string f = string.Empty;
            string u = string.Empty;
            string g = string.Empty;
            // The name is taken from the first key present, in the order TrueDisplayName,
            // FriendDisplayName, UberName. For example, a dictionary holding both
            // FriendDisplayName and UberName uses FriendDisplayName.
            if (dict.Contains("TrueDisplayName"))
            {
                // "as string" yields null when the key exists but its value is not a string, so in
                // that case the result is null rather than the "unknown" default.
                dn = dict["TrueDisplayName"] as string;
            }
            else if (dict.Contains("FriendDisplayName"))
            {
                dn = dict["FriendDisplayName"] as string;
            }
            else if (dict.Contains("UberName"))
            {
                dn = dict["UberName"] as string;
            }
            if (dict.Contains("FriendUberId"))
            {
                u = dict["FriendUberId"] as string;
            }
            if (dict.Contains("FriendFacebookId")) 
            {
                f = dict["FriendFacebookId"] as string;
            }
            if (dict.Contains("FriendGameCenterId"))
            {
                g = dict["FriendGameCenterId"] as string;
            }
            return new FriendData(dn, u, f, g);
        }
    }

    #endregion

    #region REWARDS

    public class LoadedGameData
    {
        public string SaveData;
        public bool bFailed;
    }


    #endregion

    #endregion

    #region SHIELDS
    /// <summary>
    /// Appends the player's shields to outShields; the list is not cleared first, so whatever the
    /// caller put in it stays. When uberId is null the current player's own id is used. Nothing is
    /// requested unless there is both a session and a login.
    /// </summary>
    public static IEnumerator GetShields(List<ShieldInfo> outShields, string uberId = null)
    {

        Debug.LogWarning("GetShields " + UberNet.HasSession+" "+UberNet.IsLoggedIn);
        if (UberNet.HasSession && UberNet.IsLoggedIn)
        {
            string URL = protocol + host + "/ToyRush/GetShields?SessionTicket=" + UberNet.instance.toyRushSessionTicket + "&PlayerUberId=" + (uberId==null?UberNet.GetUberId():uberId);
            // Up to three attempts: the post-decrement test lets the loop run with FailCount at 3,
            // 2 and 1.
            int FailCount = 3;
            bool bRetry = false;
            while (FailCount-- > 0)
            {
                bRetry = false;
                WWW w = new WWW(URL, UberNet.EmptyPostData, UberNet.EmptyPostDataHeader);
                yield return w;
                string responseText;
                UberNet.ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    bRetry = true;
                    MonoBehaviour.print("GetShields protocol error");
                    // On a transport error, waits two seconds before the next attempt.
                    yield return new WaitForSeconds(2);
                }
                else
                {
                    IDictionary jsonResponse = null;
                    bool bError = false;
                    try
                    {
                        // If the text is not a JSON object, jsonResponse is null and the Contains
                        // call throws. The catch below turns this into bError with a null
                        // jsonResponse, which leads to a plain retry.
                        jsonResponse = MiniJSON.Json.Deserialize(responseText) as IDictionary;
                        if (jsonResponse.Contains("Shields"))
                        {
                            System.Collections.IList shieldList = jsonResponse["Shields"] as System.Collections.IList;
                            // Entries that are not dictionaries are skipped silently. A missing or
                            // badly formed ShieldId or Expires only drops that one shield through
                            // the inner catch.
                            for (int i = 0; i < shieldList.Count; i++)
                            {
                                jsonResponse = shieldList[i] as IDictionary;
                                if (jsonResponse != null)
                                {
                                    try
                                    {
                                        ShieldInfo newShield = new ShieldInfo();
                                        newShield.ID = (string)jsonResponse["ShieldId"];
                                        if (jsonResponse.Contains("Expires"))
                                        {
                                            string expireStr = (string)jsonResponse["Expires"];
                                            // Every '.' in the expiry text is replaced with a
                                            // space before DateTime.Parse sees it, so the date
                                            // must be parseable in that form.
                                            expireStr = expireStr.Replace(".", " "); 
                                            newShield.ExpireTime = DateTime.Parse(expireStr);
                                        }
                                        outShields.Add(newShield);
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A reply without a "Shields" key counts as an error, and its error
                            // code is read below.
                            bError = true;
                        }
                    }
                    catch (Exception e)
                    {
                        bError = true;
                        Debug.LogException(e);
                    }
                    if (bError)
                    {
                        if(jsonResponse!= null)
                        {
                            int errorCode = GetErrorCode(jsonResponse);
                            switch (errorCode)
                            {
                                case ErrorCodes.InvalidSession:
                                    UberNet.BoolWrapper attackData = new UberNet.BoolWrapper();
                                    UberNet.BoolWrapper criticalFailure = new UberNet.BoolWrapper();
                                    // Waits for the session-recovery coroutine on the main host.
                                    // Its two flags decide whether this request is worth trying
                                    // again with the recovered session.
                                    yield return instance.MainCoroutineHost.StartCoroutine(UberNet.RecoverSession(instance.MainCoroutineHost, attackData, criticalFailure));
                                    // If recovery reports attack data or a critical failure, the
                                    // shield request is abandoned; otherwise it is retried.
                                    if (attackData.val || criticalFailure.val)
                                    {
                                        bRetry = false;
                                    }
                                    else
                                    {
                                        bRetry = true;
                                    }
                                    break;
                                default:
                                    // if we don't recognize the error code, but we got valid JSON back, assume it was a temporary failure and try again
                                    bRetry = true;
                                    break;
                            }
                        }
                        else
                        {
                            // With no parsed reply there is no error code to inspect, so the
                            // request is simply tried again.
                            bRetry = true;
                        }
                    }
                }
                // Only retry call if not successful.
                if (!bRetry)
                    break;
            }
        }
        yield break;
    }

    #endregion

    #region GAME CENTER

    /// <summary>
    /// Sends the Game Center player id to the server once the user is logged in. It polls every
    /// frame with no time limit until IsLoggedIn becomes true.
    /// </summary>
    public static IEnumerator RegisterGamecenterId(string playerId)
    {
        while(!IsLoggedIn)
        {
            yield return 0;
        }
        if (UberNet.IsLoggedIn)
        {
            string URL = protocol + host + "/GameClient/RegisterGameCenter?GameCenterId=" + playerId;
            
            // Up to three attempts, two seconds apart. Only a transport error causes a retry; the
            // reply body is never read.
            int FailCount = 3;
            bool bRetry = false;
            while (FailCount-- > 0)
            {
                bRetry = false;
                WWW w = new WWW(URL, UberNet.EmptyPostData, UberNet.EmptyPostDataHeader);
                yield return w;
                string responseText;
                UberNet.ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    bRetry = true;
                    MonoBehaviour.print("RegisterGamecenterId protocol error");
                    yield return new WaitForSeconds(2);
                }
                else
                {
                    bRetry = false;
                }
                // Only retry call if not successful.
                if (!bRetry)
                    break;
            }
        }
        yield break;
    }


    /// <summary>
    /// Loads Game Center friends through Social.localUser at most once every 30 minutes. Whether it
    /// started the load itself or found one already running, it waits frame by frame until
    /// OnLoadFriends clears gettingGameCenterFriends.
    /// </summary>
    IEnumerator GetGameCenterFriends()
    {
        var localUser = UnityEngine.Social.localUser;
        if(localUser.authenticated)
        {
            // don't refresh if we've gotten friends in the past 30 min, friends list from GC only refreshes itself every so often
            if (!lastGotGCFriends.HasValue || (UtcNow - lastGotGCFriends.Value).TotalMinutes > 30)
            {
                // The flag stops a second LoadFriends call while one is pending. A caller arriving
                // then just waits in the loop below.
                if (!gettingGameCenterFriends && UnityEngine.Social.localUser != null)
                {
                    gettingGameCenterFriends = true;
                    try
                    {
						UnityEngine.Social.localUser.LoadFriends(OnLoadFriends);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            while(gettingGameCenterFriends)
            {
                yield return 0;
            }
        }
    }

    /// <summary>
    /// Callback from LoadFriends. It always clears the pending flag so waiting coroutines resume,
    /// and only on success records the time and pushes the friend ids to the server.
    /// </summary>
    void OnLoadFriends(bool bSuccess)
    {
        Debug.Log("OnLoadFriends " + bSuccess);
        gettingGameCenterFriends = false;
        if (bSuccess)
        {
            // The timestamp is set only on success, so after a failed load the next call tries
            // again instead of waiting out the 30 minutes.
            lastGotGCFriends = UtcNow;
            if (UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated)
            {
                // Each friend's id is taken from localUser.friends and the server update runs on
                // the main coroutine host; OnLoadFriends does not wait for it to finish.
                MainCoroutineHost.StartCoroutine(UpdateGameCenterFriends(Array.ConvertAll(UnityEngine.Social.localUser.friends, (u) =>{
					return u.id;
                })));
            }
        }
    }


    /// <summary>
    /// Posts the list of Game Center ids as a JSON body under "GameCenterIds". Up to three
    /// attempts, two seconds apart, retried only on transport errors.
    /// </summary>
    public static IEnumerator UpdateGameCenterFriends(IList<string> playerIds)
    {
        if (UberNet.IsLoggedIn)
        {
            string URL = UberNet.protocol + UberNet.host + "/GameClient/UpdateGameCenterFriends";

            string jsonParams = MiniJSON.Json.Serialize(new Dictionary<string, object>
			                                            {
                { "GameCenterIds", playerIds },
                
            });
            // The header takes the length of the JSON string, which matches the body's byte count
            // because ASCII encoding produces one byte per character.
            Hashtable header = UberNet.CreatePostHeader(jsonParams.Length);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postData = encoding.GetBytes(jsonParams);

            int FailCount = 3;
            bool bRetry = false;
            while (FailCount-- > 0)
            {
                bRetry = false;
                WWW w = new WWW(URL, postData, header);
                yield return w;
                string responseText;
                UberNet.ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    bRetry = true;
                    MonoBehaviour.print("UpdateGameCenterFriends protocol error");
                    yield return new WaitForSeconds(2);
                }
                else
                {
                    bRetry = false;
                }
                // Only retry call if not successful.
                if (!bRetry)
                    break;
            }
        }
        yield break;
    }

    #endregion


    #region STORE

    /// <summary>
    /// For each component, stores its Amount in UnappliedCurrencyDeltas under the two-character
    /// code that GetTwoCharCode gives for its currency type, replacing any value already held for
    /// that code.
    /// </summary>
    public static void FullCurrencyOverride(IList<GameCurrencyComponent> currencyComps)
    {
        foreach (GameCurrencyComponent currencyComp in currencyComps)
        {
            instance.UnappliedCurrencyDeltas[GameCurrencyComponent.GetTwoCharCode(currencyComp.CurrencyType)] = currencyComp.Amount;

        }
    }
    /// <summary>
    /// Turns a target balance into a change against the server's balance and sends that change. For
    /// example, a server value of 120 with a target of 200 sends +80.
    /// </summary>
    public static IEnumerator SetVirtualCurrencyBalance(string currencyCode, int amount)
    {
        // The unapplied entry for this code is zeroed first, so no pending local change is kept on
        // top of the new balance.
        instance.UnappliedCurrencyDeltas[currencyCode] = 0;
        amount = amount - GetServerCurrency(currencyCode);
        yield return instance.MainCoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance(currencyCode, amount));
    }

    /// <summary>
    /// Sets TK and BC to absolute values by sending the difference from the server's current
    /// amounts for each.
    /// </summary>
    public static IEnumerator DebugSetCurrency(int tk, int bc)
    {
        int dtk = tk - GetServerCurrency("TK");
        int dbc = bc - GetServerCurrency("BC");
        // The TK change is started without waiting, then the BC change is awaited, then the TK
        // coroutine. The two requests therefore run at the same time.
        Coroutine tkCo = instance.MainCoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("TK", dtk, null));
        yield return instance.MainCoroutineHost.StartCoroutine(UberNet.ModifyVirtualCurrencyBalance("BC", dbc, null));
        yield return tkCo;
    }

    /// <summary>
    /// Sends a signed change (amount may be negative) for one currency. success, when given, is set
    /// true only on error code 0. Nothing is sent unless there is both a session and a login.
    /// </summary>
    public static IEnumerator ModifyVirtualCurrencyBalance(string currencyCode, int amount, BoolWrapper success = null)
    {
        if (UberNet.HasSession && UberNet.IsLoggedIn)
        {
            // ModifyVCBCount counts calls in flight: it goes up here and comes back down after the
            // loop ends.
            ModifyVCBCount++;
            // Because the test is ">= 0", the loop runs with FailCount at 10 down to 0, which is
            // eleven attempts.
            int FailCount = 10;
            while (FailCount-- >= 0)
            {    
                string URL = UberNet.protocol + UberNet.host + "/ToyRush/ModifyVirtualCurrencyBalance?SessionTicket=" + UberNet.instance.toyRushSessionTicket +
                        "&virtualCurrency=" + currencyCode + "&amount=" + amount.ToString();
                bool bRetry = false;
                WWW w = new WWW(URL, UberNet.EmptyPostData, UberNet.EmptyPostDataHeader);
                yield return w;
                string responseText;
                UberNet.ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    bRetry = true;
                    MonoBehaviour.print("ModifyVirtualCurrencyBalance protocol error");
                    yield return new WaitForSeconds(2);
                }
                else
                {
                    bool bRecoverSession = false;
                    try
                    {
                        IDictionary jsonResponse = MiniJSON.Json.Deserialize(responseText) as IDictionary;

                        int errorCode = UberNet.GetErrorCode(jsonResponse);
                        // A reply that is not a JSON object is marked for retry. The thrown
                        // exception is caught and logged just below, so the next attempt starts
                        // without the two-second wait.
                        if (jsonResponse == null)
                        {
                            bRetry = true;
                            throw new Exception("jsonResponse is null");
                        }
                        else
                        {
                            switch (errorCode)
                            {
                                // An expired session is not retried straight away; recovery runs
                                // first, after the try block.
                                case ErrorCodes.InvalidSession:
                                    bRecoverSession = true;
                                    bRetry = false;
                                    break;

                                // Code 0 is success. Any other code that is not InvalidSession
                                // leaves bRetry false and ends the loop without setting success.
                                case 0: // success
                                    if(success != null)
                                    {
                                        success.val = true;
                                    }
                                    if(jsonResponse.Contains("VirtualCurrencyBalances"))
                                    {
                                        // Partial update: only the currencies in the reply change,
                                        // and the rest of ServerVirtualCurrency keeps its values.
                                        instance.UpdateServerCurrency(jsonResponse["VirtualCurrencyBalances"] as IDictionary, true);
                                    }
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (bRecoverSession)
                    {
                        UberNet.BoolWrapper recoverData = new UberNet.BoolWrapper();
                        UberNet.BoolWrapper criticalFailure = new UberNet.BoolWrapper();
                        yield return instance.MainCoroutineHost.StartCoroutine(UberNet.RecoverSession(instance.MainCoroutineHost, recoverData, criticalFailure));
                        // Retries only when recovery reported neither attack data nor a critical
                        // failure.
                        bRetry = !(recoverData.val || criticalFailure.val);
                    }
                }

                // Only retry call if not successful.
                if (!bRetry)
                    break;
            }
            ModifyVCBCount--;
        }
    }

    /// <summary>
    /// Writes server balances into ServerVirtualCurrency. A full update first zeroes TK and BC, so
    /// a currency missing from dict reads 0 instead of keeping an old value.
    /// </summary>
    void UpdateServerCurrency(IDictionary dict, bool partialUpdate=false)
    {
        if (!partialUpdate)
        {
            ServerVirtualCurrency["TK"] = 0;
            ServerVirtualCurrency["BC"] = 0;
        }
        if (dict != null)
        {
            foreach (string code in dict.Keys)
            {
                // Each value must be boxed as a long, the way the JSON parser returns whole
                // numbers; it is then narrowed to int.
                ServerVirtualCurrency[code] = (int)(long)dict[code];
            }
        }
    }

    /// <summary>
    /// Creates a store order for the items and fills result. Exactly one of result.bSucceeded or
    /// result.bFailed is true when the coroutine ends. result.PaymentOptions and result.Contents
    /// must already exist, since entries are added to them.
    /// </summary>
    public static IEnumerator CreateCart(List<CartItem> items, CreateCartResult result)
    {
        string URL = protocol + host + "/GameClient/CreateCart_V2";



        string jsonParams = MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
                { "CatalogVersion", instance.CatalogVersion },
				{ "Items", items.ConvertAll(i => i.ToDict()) },
			});
        Hashtable header = CreatePostHeader(jsonParams.Length);

        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postData = encoding.GetBytes(jsonParams);

        int failCount = 3;
        // Per-attempt wait before giving up on the replies. It starts at 3 seconds and grows by 10
        // after each timeout, giving 3, 13 and 23 seconds.
        int timeoutTime = 3;
        // Earlier requests stay in this list after they time out, so a late reply to any attempt
        // can still be used.
        List<WWW> wlist = new List<WWW>();
        while (failCount-- > 0)
        {
            bool bRetry = false;
            WWW w = new WWW(URL, postData, header);
            wlist.Add(w);
            DateTime endTime = DateTime.UtcNow.AddSeconds(timeoutTime);
            // Waits until any request sent so far has finished, or until this attempt's deadline
            // passes.
            while (!wlist.Exists(a => a.isDone) && DateTime.UtcNow < endTime)
            {
                yield return 0;
            }
            // The first finished request in the list is used, even when it belongs to an earlier
            // attempt.
            WWW donew = wlist.Find(a => a.isDone);
            if (donew != null)
            {
                w = donew;
            }
            if (!w.isDone)
            {
                MonoBehaviour.print("CreateCart internal timeout ");
                timeoutTime += 10;
                bRetry = true;
            }
            else
            {
                string responseText;
                ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    MonoBehaviour.print("CreateCart protocol failure " + (w.error ?? w.text));
                    bRetry = true;
                    // Records the first three characters of the error text, or "200" when the
                    // request is in error but carries no error text. Then waits two seconds and
                    // retries.
                    result.ErrorCode = w.error != null ? w.error.Substring(0, 3) : "200";
                    yield return new WaitForSeconds(2.0f);
                }
                else
                {
                    try
                    {
                        System.Collections.IDictionary jsonResponse = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(responseText);
                        if (jsonResponse == null)
                        {
                            MonoBehaviour.print("CreateCart json failure ");
                            bRetry = true;
                            result.ErrorCode = "json";
                        }
                        else
                        {
                            // Missing keys or wrong types here throw. The catch sets ErrorCode to
                            // "ex" and leaves bRetry false, so the loop ends and the cart fails.
                            result.OrderId = (string)jsonResponse["OrderId"];
                            result.VirtualCurrency = (IDictionary)jsonResponse["VirtualCurrency"];
                            // A full (not partial) update, so a currency missing from the cart's
                            // balances becomes 0.
                            instance.UpdateServerCurrency(result.VirtualCurrency);

                            IList paymentOptionList = (IList)jsonResponse["PaymentOptions"];
                            foreach (IDictionary paymentDict in paymentOptionList)
                            {
                                result.PaymentOptions.Add(new PaymentOption(paymentDict));
                            }

                            IList contentList = (IList)jsonResponse["Contents"];
                            foreach (IDictionary contentElement in contentList)
                            {
                                CreateCartResult.CartItem item = new CreateCartResult.CartItem(contentElement);
                                result.Contents.Add(item);
                                // Each item's prices from the cart also refresh the catalog copy
                                // of that product, which can fire OnProductPriceChange.
                                instance.UpdateCatalogPrices(item.ObjectName, item.Prices);
                            }

                            result.bSucceeded = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        result.ErrorCode = "ex";
                    }
                }
            }
            // Only retry call if not successful.
            if (!bRetry)
                break;
            continue;
        }
        // Any exit without success, whether attempts ran out, an exception occurred or a timeout
        // came last, marks the result as failed.
        if (!result.bSucceeded)
        {
            result.bFailed = true;
        }
    }

    /// <summary>
    /// Copies the server prices into the known PurchasableItem for productId. Listeners are told
    /// only when a price is new or different.
    /// </summary>
    void UpdateCatalogPrices(string productId, IDictionary priceDict)
    {
        // A null or empty price dictionary leaves the catalog untouched and fires nothing.
        if (priceDict == null || priceDict.Count <= 0)
        {
            return;
        }
        PurchasableItem item;
        bool bSignalChanged = false;
        // Unknown products are ignored, and no event is raised for them.
        if (PurchasableItems.TryGetValue(productId, out item))
        {
            foreach (string code in priceDict.Keys)
            {
                uint newPrice = (uint)(long)priceDict[code];
                // A currency code the item did not have yet counts as a change, just as a
                // different amount does. For example, a price of 50 becoming 60 fires the event,
                // while 50 staying 50 does not.
                if (!item.Prices.ContainsKey(code))
                {
                    bSignalChanged = true;
                }
                else if (item.Prices[code] != newPrice)
                {
                    bSignalChanged = true;
                }
                // Every code in the reply is written, changed or not; codes absent from the reply
                // keep their old prices.
                item.Prices[code] = newPrice;
            }
        }
        // The event fires at most once per call, however many codes changed.
        if (bSignalChanged && OnProductPriceChange != null)
        {
            OnProductPriceChange(productId);
        }
    }

    /// <summary>
    /// Tells the server to start paying for an order in the given currency. succeeded is set true
    /// only when the returned purchase status is Init.
    /// </summary>
    public static IEnumerator InitiatePurchase(string orderId, string currency, BoolWrapper succeeded, string providerName)
    {
        string URL = protocol + host + "/GameClient/InitiatePurchase";

        Dictionary<string, object> cartParams = new Dictionary<string, object>();
        cartParams.Add("OrderId", orderId);
        cartParams.Add("Currency", currency);
        // ProviderName is left out of the request entirely when null, rather than sent empty.
        if (providerName != null)
        {
            cartParams.Add("ProviderName", providerName);
        }
        string jsonParams = MiniJSON.Json.Serialize(cartParams);
        Hashtable header = CreatePostHeader(jsonParams.Length);

        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postData = encoding.GetBytes(jsonParams);

        // Up to fifteen attempts, one second apart. Retries happen only on a transport error or a
        // reply that is not JSON.
        int failCount = 15;
        while (failCount-- > 0)
        {
            bool bRetry = false;
            WWW w = new WWW(URL, postData, header);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("InitiatePurchase protocol failure " + (w.error ?? w.text));
                bRetry = true;
                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                try
                {
                    System.Collections.IDictionary jsonResponse = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(responseText);
                    if (jsonResponse == null)
                    {
                        MonoBehaviour.print("InitiatePurchase json failure ");
                        bRetry = true;
                    }
                    else
                    {
                        System.Collections.IDictionary purchaseData = jsonResponse["Purchase"] as IDictionary;

                        // A missing "Purchase" entry or a status that is not a boxed long throws.
                        // The exception is logged and, with bRetry false, the loop ends without
                        // success.
                        ETransactionStatus status = (ETransactionStatus)(int)(long)purchaseData["Status"];
                        // Any status other than Init ends the loop with succeeded left as it was.
                        if (status == ETransactionStatus.Init)
                        {
                            succeeded.val = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (bRetry)
                {
                    yield return new WaitForSeconds(1.0f);
                }
            }
            // Only retry call if not successful.
            if (!bRetry)
                break;
            continue;
        }
    }

	/// <summary>
	/// Asks the server to validate an Android purchase token. success is set true only when the
	/// server accepts the purchase and the purchase and consumption states both read "0".
	/// </summary>
	public static IEnumerator ConfirmAndroidPurchase(string productId, string purchaseToken, string signature, string accessToken, BoolWrapper success)
	{
		
		string URL = protocol + host + "/GameClient/ValidateAndroidPurchase";

        Dictionary<string, object> validateParams = new Dictionary<string, object>();
        validateParams.Add("titleId", UberNet.TitleId);
        validateParams.Add("packageName", "com.ralnera.toybotsstore");
        validateParams.Add("productId", productId);
        validateParams.Add("purchaseToken", purchaseToken);
        // Signature and access token are sent only when given.
        if (signature != null)
        {
            validateParams.Add("signature", signature);
        }
        if (accessToken != null)
        {
            validateParams.Add("accessToken", accessToken);
        }
        string jsonParams = MiniJSON.Json.Serialize(validateParams);
		Hashtable header = CreatePostHeader(jsonParams.Length);

		
		System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		byte[] postData = encoding.GetBytes(jsonParams);
		
		// Up to three attempts. Unlike the requests above, a transport error retries immediately,
		// with no wait.
		int failCount = 3;
		while (failCount-- > 0)
		{
			bool bRetry = false;
			WWW w = new WWW(URL, postData, header);
			yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);
			
			if (w.IsError())
			{
				MonoBehaviour.print("ValidateGooglePlayPurchase protocol failure " + (w.error??w.text));
				bRetry = true;
			}
			else
			{
				try
				{
					System.Collections.IDictionary jsonResponse = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(responseText);
					if (jsonResponse == null)
					{
						MonoBehaviour.print("ValidateGooglePlayPurchase json failure ");
						bRetry = true;
					}
					else
					{
                        // The status must be "Valid" or "AlreadyUsed". The purchase state is
                        // accepted under either spelling of its key, and consumptionState must
                        // also be present and read "0".
                        if (jsonResponse.Contains("status"))
                        {
                            if(jsonResponse["status"] as string == "Valid" ||
                                jsonResponse["status"] as string == "AlreadyUsed")
                            {
                                if ((jsonResponse.Contains("puchaseState") && jsonResponse["puchaseState"].ToString() == "0") ||
                                    (jsonResponse.Contains("purchaseState") && jsonResponse["purchaseState"].ToString() == "0"))
                                {
                                    if (jsonResponse.Contains("consumptionState") && jsonResponse["consumptionState"].ToString() == "0")
                                    {
                                        success.val = true;
                                    }
                                }
                            }
                        }
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			// Only retry call if not successful.
			if (!bRetry)
				break;
			continue;
		}
	}

	/// <summary>
	/// Sends a base64 App Store receipt, with the object, currency and price, to the server for
	/// validation. success is set true only when Status is "Valid".
	/// </summary>
	public static IEnumerator ConfirmIOSPurchase(string base64EncodedReceipt, string objectName, string currencyCode, string price, BoolWrapper success)
	{
		string URL = protocol + host + "/GameClient/ValidateIOSReceipt";
		string jsonParams = MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
                { "ReceiptData", base64EncodedReceipt },
                { "CurrencyCode", currencyCode },
                { "ObjectName", objectName },
                { "PurchasePrice", price },
			});
		Hashtable header = CreatePostHeader(jsonParams.Length);
		
		System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		byte[] postData = encoding.GetBytes(jsonParams);
		
		// Up to three attempts with no delay. Only a transport error or a reply that is not JSON
		// causes a retry.
		int failCount = 3;
		while (failCount-- > 0)
		{
			bool bRetry = false;
			WWW w = new WWW(URL, postData, header);
			yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);
			
			if (w.IsError())
			{
				MonoBehaviour.print("ValidateReceipt protocol failure " + (w.error??w.text));
				bRetry = true;
			}
			else
			{
				try
				{
					System.Collections.IDictionary jsonResponse = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(responseText);
					if (jsonResponse == null)
					{
						MonoBehaviour.print("ConfirmIOSPurchase json failure ");
						bRetry = true;
					}
					else
					{
						if (jsonResponse.Contains("Status") && (string)jsonResponse["Status"] == "Valid")
						{
                            success.val = true;
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			// Only retry call if not successful.
			if (!bRetry)
				break;
			continue;
		}
	}

    #endregion

    #region CLANS
    /// <summary>
    /// Clan search results: the maximum clan size and the clans found, each with id, size and name.
    /// </summary>
    public class FindResponse
    {
        internal void Populate(IDictionary dict)
        {
            // Populate throws if MaxSize or Clans is missing or of another type, because every
            // value is cast directly.
            MaxSize = (int)(long)dict["MaxSize"];

            Clans = new List<FoundClan>();
            // The cast requires the parser's list object to implement IList<object>.
            IList<object> clanList = (IList<object>)dict["Clans"];

            for (int i = 0; i < clanList.Count; i++)
            {
                Clans.Add(new FoundClan((IDictionary)clanList[i]));
            }
        }
        public class FoundClan
        {
            internal FoundClan(IDictionary dict)
            {
                ClanId = (string)dict["ClanId"];
                Size = (int)(long)dict["Size"];
                ClanName = (string)dict["ClanName"];
            }

            public string ClanId { get; set; }
            public int Size { get; set; }
            public string ClanName { get; set; }
        }

        public List<FoundClan> Clans;
        public int MaxSize;
        public bool IsDone { get; internal set; }
    }
    /// <summary>
    /// The player's clan memberships, each in one of the ClanMemberState states.
    /// </summary>
    public class MembershipInfoResponse
    {
        public enum ClanMemberState
        {
            UserToClanJoin,
            ClanToUserJoin,
            Active,
            Inactive,
            Banned
        }
        public class MembershipInfo
        {
            /// <summary>
            /// Reading an Active membership also sets the static UberNet.clanId. If several
            /// memberships are active, the last one read wins.
            /// </summary>
            internal MembershipInfo(IDictionary dict)
            {
                ClanId = (string)dict["ClanId"];
                ClanName = (string)dict["ClanName"];
                Rank = (string)dict["Rank"];
                Admin = (bool)dict["Admin"];
                string state = (string)dict["State"];
                // The state text must match a ClanMemberState name exactly, case included, or
                // Enum.Parse throws and the whole Populate fails.
                State = (ClanMemberState)Enum.Parse(typeof(ClanMemberState), state);
                if (State == ClanMemberState.Active)
                {
                    UberNet.clanId = ClanId;
                }
            }
            public string ClanId;
            public string ClanName;
            public string Rank;
            public bool Admin;
            public ClanMemberState State;
        }

        internal void Populate(IDictionary jsonObj)
        {
            IList<object> list = (IList<object>)jsonObj["Membership"];
            this.Membership = new List<MembershipInfo>();

            for (int i = 0; i < list.Count; i++)
            {
                this.Membership.Add(new MembershipInfo((IDictionary)list[i]));
            }
            // isDone is set only after every membership has been read, so a failure part way
            // through leaves it false.
            this.isDone = true;
        }
        public bool isDone { get; private set; }
        public List<MembershipInfo> Membership;
    }
    /// <summary>
    /// Pending requests to join a clan, each giving the requester's id and name.
    /// </summary>
    public class ListJoinsResponse
    {
        internal void Populate(IDictionary dict)
        {
            this.Requests = new List<JoinRequest>();
            IList < object > reqList = (IList<object>)dict["Requests"];

            for(int i = 0; i < reqList.Count; i++)
            {
                this.Requests.Add(new JoinRequest((IDictionary)reqList[i]));
            }
        }

		public bool IsDone { get; internal set; }
        public List<JoinRequest> Requests;
        public class JoinRequest
        {
            internal JoinRequest(IDictionary dict)
            {
                this.UberId = (string)dict["UberId"];
                this.UberName = (string)dict["UberName"];
            }
            public string UberId;
            public string UberName;
        }
    }

    #endregion

    /// <summary>
    /// Starts the feedback upload on the coroutine host. comment must not be null, since its length
    /// is read.
    /// </summary>
    public static void SubmitUserFeedback(string uberId, List<string> reportCodes, string comment)
    {
        // Comments longer than 1024 characters keep only their first 1024.
        if (comment.Length > 1024)
        {
            comment = comment.Remove(1024);
        }
        CoroutineHost.StartCoroutine(instance.SubmitUserFeedbackImpl(uberId, reportCodes, comment));
    }

    /// <summary>
    /// Posts the report as gzip-compressed JSON. Up to three attempts with no delay, retried only
    /// on transport errors; the reply is otherwise ignored.
    /// </summary>
    IEnumerator SubmitUserFeedbackImpl(string uberId, List<string> reportCodes, string comment)
    {
        string URL = protocol + host + "/GameClient/SubmitUserFeedback";
        string jsonParams = MiniJSON.Json.Serialize(new Dictionary<string, object> { 
                    { "Reportee", uberId },
                    { "TitleId", UberNet.TitleId },
                    { "ReportCodes", reportCodes },
                    { "Comment", comment },
                });
        Hashtable header = CreatePostHeader(jsonParams.Length);

        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

        // The Content-Encoding header tells the server that the body below is gzip, matching the
        // GzipBytes call.
        header.Add("Content-Encoding", "gzip");
        byte[] postData = GzipBytes(encoding.GetBytes(jsonParams));

        int failCount = 3;
        while (failCount-- > 0)
        {
            bool bRetry = false;
            WWW w = new WWW(URL, postData, header);
            yield return w;
            string responseText;
            UberNet.ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("SubmitUserFeedback protocol failure " + (w.error ?? responseText));
                bRetry = true;
            }
            // Only retry call if not successful.
            if (!bRetry)
                break;
            continue;
        }
    }

    /// <summary>
    /// Opens the account-recovery page for this title in the system browser; nothing waits for the
    /// result.
    /// </summary>
    public static void ResetPassword()
    {
        Application.OpenURL(UberNet.protocol + UberNet.host + "/User/RecoverAccountDialog?TitleId=" + UberNet.TitleId.ToString());
    }
}
