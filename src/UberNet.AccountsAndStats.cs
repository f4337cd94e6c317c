/*
 * Wraps account, statistics, friend-list and inventory web calls as Unity coroutines on the shared
 * UberNet singleton. Each request builds a JSON body or query string, sends it with WWW, yields
 * until the request completes and passes the response through ProcessResponseHeaders. It then
 * either reports back through BroadcastMessage or SendMessage, fills a caller-supplied wrapper or
 * result object, or stores data in instance fields such as FriendList, InventoryItemsInternal and
 * PurchasableItemsInternal. Most calls carry the login ticket held on the instance, which LogOut
 * clears, and several throw before sending when IsLoggedIn is false. Callers must start these from
 * a live MonoBehaviour, because registration chains further coroutines on it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PriteRen;
using MiniJSON;
using GaldaDex;

/* 
 * UberNet.cs
 * 
 * - Contains common client functions that relate to communicating with a web server and backend.
 */
public partial class UberNet {

    /// <summary>
    /// Runs the platform Facebook login, then reports to FacebookCallbackObject in two steps:
    /// FacebookLoginAuth carries whether the platform login worked, and only if it did does the
    /// backend FacebookLogin run.
    /// </summary>
    private IEnumerator FacebookLoginImpl(MonoBehaviour coroutineHost) {
        yield return coroutineHost.StartCoroutine(facebook.FacebookLogin());
        FacebookCallbackObject.SendMessage("FacebookLoginAuth", facebook.IsLoggedIn);
        if(facebook.IsLoggedIn) {
            yield return coroutineHost.StartCoroutine(FacebookLogin(coroutineHost));
            // The flag is true when the backend login left a non-empty ticket, so listeners get
            // separate answers for platform auth and for server login.
            FacebookCallbackObject.SendMessage("FacebookLoginFinished", instance.ticket != string.Empty);
        }
        // The callback target is cleared on every path, so each new login needs
        // FacebookCallbackObject set again before it starts.
        FacebookCallbackObject = null;
    }
    /// <summary>
    /// Clears the same field FacebookLoginImpl sends its messages through.
    /// </summary>
    public static void CancelFacebookLogin() {
        instance.FacebookCallbackObject = null;
    }
    /// <summary>
    /// The GameObject is stored before the coroutine starts, because TwitterLoginImpl reads
    /// TwitterCallbackObject to report back.
    /// </summary>
    public static void StartTwitterLogin(MonoBehaviour callbackObject) {
        instance.TwitterCallbackObject = callbackObject.gameObject;
        callbackObject.StartCoroutine(instance.TwitterLoginImpl(callbackObject));
    }
    private IEnumerator TwitterLoginImpl(MonoBehaviour coroutineHost) {
        // Waits one frame, so the TwitterLoginAuth message arrives after StartTwitterLogin has
        // returned to its caller.
        yield return 0;
        MonoBehaviour.print("Twitter not supported on platform");
        TwitterCallbackObject.SendMessage("TwitterLoginAuth", false);
    }
    public static void CancelTwitterLogin() {
        instance.TwitterCallbackObject = null;
    }

    /// <summary>
    /// Creates a new account, then broadcasts UberNetRegisterFailed or UberNetRegisterSucceeded to
    /// requester. On success it ends the current session, disconnects chat and starts a fresh Login
    /// with the same username and password.
    /// </summary>
    public static System.Collections.IEnumerator RegisterUser(string username, string email, string password, string confirmPassword, MonoBehaviour requester)
    {
        string URL = protocol + host + "/GameClient/RegisterUser";
        Dictionary<string, object> loginParams = new Dictionary<string, object>();
        loginParams["TitleId"] = TitleId;
        loginParams["UserName"] = username;
        loginParams["Email"] = email;
        loginParams["Password"] = password;
        loginParams["ConfirmPassword"] = confirmPassword;
        string

        jsonParams = MiniJSON.Json.Serialize(loginParams);
        Hashtable header = new Hashtable();
        header.Add("Content-Type", "application/json");
        // Only Content-Type and Device-Identifier are sent here; no x-authorization ticket header
        // is attached, unlike the inventory and display-name calls.
        header.Add("Device-Identifier", instance.DeviceId);
        // ASCIIEncoding replaces any character outside ASCII with '?', so non-ASCII names or
        // passwords reach the server altered.
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print(w.error ?? w.text);
            string error;
            // The status is found by substring search in the error text, checked in the order 401,
            // 500, 502. A null error, or any other code, gives the generic message.
            if (w.error != null && w.error.Contains("401")) {
                error = "401?";
            } else if(w.error != null && w.error.Contains("500")) {
                error = "Internal server error";
            } else if(w.error != null && w.error.Contains("502")) {
                error = "Could not find server";
            } else {
                error = "Failed to register, unhandled error";
            }
            requester.BroadcastMessage("UberNetRegisterFailed", error);
        }
        else
        {
            object jsonResponse = Json.Deserialize(responseText);
            MonoBehaviour.print("Register: " + responseText);
            // A response that does not deserialize to a dictionary falls through with no message
            // broadcast at all.
            if (jsonResponse is IDictionary) {
                IDictionary dict = (IDictionary)jsonResponse;
                if (dict.Contains("ErrorCode")) {
                    requester.BroadcastMessage("UberNetRegisterFailed", dict["ErrorCode"].ToString());
                } else if (!dict.Contains("UberId")) {
                    requester.BroadcastMessage("UberNetRegisterFailed", "unknown");
                } else {
                    requester.BroadcastMessage("UberNetRegisterSucceeded");
                    // The session is ended and awaited before chat disconnects and Login starts,
                    // so the new login does not overlap the old session.
                    yield return requester.StartCoroutine(EndSession());
                    newxmpp.Disconnect();
                    // Login is started but not awaited, so this coroutine finishes before the
                    // login result arrives.
                    requester.StartCoroutine(Login(username, password, requester));
                }
            }
        }
    }

    /// <summary>
    /// Finishes registration for an account that is logged in but has no UberName. It makes sure a
    /// display name exists, posts the credentials, and on success rejoins chat rooms and reruns the
    /// login checks.
    /// </summary>
    public static IEnumerator CompleteRegistration(string username, string email, string password, string confirmPassword, string displayName, MonoBehaviour requester) {

        // Iterator bodies run only when first advanced, so these exceptions are thrown once the
        // coroutine starts, not when the method is called.
        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }
        if ((UberName != null) && (UberName != string.Empty))
        {
            throw new System.Exception("Already have a ubername for the logged in user.  CompleteRegistration should not be attempted.");
        }
        // UpdateDisplayName is only run when the account has no display name yet. With an empty
        // displayName, a default is generated and sent in its place.
        if ((DisplayName == null) || (DisplayName == string.Empty))
        {
            if ((displayName == null) || (displayName == string.Empty))
            {
                displayName = LoginUI.GenerateDefaultDisplayName();
            }
            yield return requester.StartCoroutine(UpdateDisplayName(displayName));
        }
        // Checked after the optional update, so it catches both an update that failed and an
        // account that never had a name.
        if ((instance.internalDisplayName == null) || (instance.internalDisplayName == string.Empty))
        {
            Debug.LogError("Could not set display name");
            requester.BroadcastMessage("UberNetRegisterFailed", "unknown");
        }
        else
        {
            string URL = protocol + host + "/GameClient/CompleteUserRegistration";
            Dictionary<string, object> loginParams = new Dictionary<string, object>();
            loginParams["TitleId"] = TitleId;
            loginParams["UserName"] = username;
            loginParams["Email"] = email;
            loginParams["Password"] = password;
            loginParams["ConfirmPassword"] = confirmPassword;
            string

            jsonParams = MiniJSON.Json.Serialize(loginParams);
            // The length passed is the character count, which equals the byte count here because
            // ASCII encodes each character as one byte.
            Hashtable header = CreatePostHeader(jsonParams.Length);
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(jsonParams);

            WWW w = new WWW(URL, bytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print(w.error ?? w.text);
                string error;
                if (w.error != null && w.error.Contains("401")) {
                    error = "401?";
                } else if (w.error != null && w.error.Contains("500")) {
                    error = "Internal server error";
                } else if (w.error != null && w.error.Contains("502")) {
                    error = "Could not find server";
                } else {
                    error = "Failed to register, unhandled error";
                }
                requester.BroadcastMessage("UberNetRegisterFailed", error);
            }
            else
            {
                object jsonResponse = Json.Deserialize(responseText);
                MonoBehaviour.print("Register: " + responseText);
                if (jsonResponse is IDictionary)
                {
                    IDictionary dict = (IDictionary)jsonResponse;
                    if (dict.Contains("ErrorCode"))
                    {
                        requester.BroadcastMessage("UberNetRegisterFailed", dict["ErrorCode"].ToString());
                    }
                    else if (!dict.Contains("UberId"))
                    {
                        requester.BroadcastMessage("UberNetRegisterFailed", "unknown");
                    }
                    else
                    {
                        requester.BroadcastMessage("UberNetRegisterSucceeded");
                        // Chat rooms are rejoined only when the XMPP client exists and is ready;
                        // otherwise this step is skipped.
                        if ((instance.uberxmpp != null) && (instance.uberxmpp.IsReady))
                        {
                            instance.uberxmpp.MucManager.JoinAll(DisplayName);
                        }
                        // Awaited, so the coroutine finishes only after the login checks complete.
                        yield return requester.StartCoroutine(instance.DoLoginUserInfoChecks(requester, null));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Posts integer statistics tagged with the ToyRush session ticket, retrying on transport
    /// errors. The server reply is read only to tell success from error.
    /// </summary>
    public static IEnumerator WriteStatToyRush(Dictionary<string, int> statDict)
    {
        string URL = protocol + host + "/ToyRush/UpdatePlayerStatistics";

        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }
        if (!HasSession)
        {
            throw new System.Exception("Session unavailable!");
        }

        Dictionary<string, object> mainDict = new Dictionary<string, object>();
        // Uses toyRushSessionTicket rather than the login ticket, which is why HasSession is
        // required as well as IsLoggedIn.
        mainDict["SessionTicket"] = instance.toyRushSessionTicket;
        mainDict["UserStatistics"] = statDict;

        string jsonParams = MiniJSON.Json.Serialize(mainDict);
        Hashtable header = CreatePostHeader(jsonParams.Length);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        // The counter is tested before it decrements. Three failures in a row leave it at 0 and
        // allow a fourth try; if that fails, 0 > 0 ends the loop, so at most four requests go out,
        // 2 seconds apart.
        int failCount = 3;
        bool bRetry;
        do
        {
            bRetry = false;

            WWW w = new WWW(URL, bytes, header);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print("WriteStatToyRush protocol error");

                bRetry = true;
                yield return new WaitForSeconds(2.0f);
            }

        } while (failCount-- > 0 && bRetry);
    }

    /// <summary>
    /// Same request and retry pattern as WriteStatToyRush, at most four attempts, but the
    /// statistics go to the attack-target endpoint.
    /// </summary>
    public static IEnumerator WriteAttackTargetStat(Dictionary<string, int> statDict)
    {
        string URL = protocol + host + "/ToyRush/UpdateAttackTargetStatistics";

        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }
        if (!HasSession)
        {
            throw new System.Exception("Session unavailable!");
        }

        Dictionary<string, object> mainDict = new Dictionary<string, object>();
        mainDict["SessionTicket"] = instance.toyRushSessionTicket;
        mainDict["UserStatistics"] = statDict;

        string jsonParams = MiniJSON.Json.Serialize(mainDict);
        Hashtable header = CreatePostHeader(jsonParams.Length);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        int failCount = 3;
        bool bRetry;
        do
        {
            bRetry = false;

            WWW w = new WWW(URL, bytes, header);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print("WriteAttackTargetStat protocol error");

                bRetry = true;
                yield return new WaitForSeconds(2.0f);
            }

        } while (failCount-- > 0 && bRetry);
    }

    /// <summary>
    /// Posts double-valued statistics once, using the login session only. A failure is logged and
    /// the stats are dropped, with no retry and no report to the caller.
    /// </summary>
    public static IEnumerator WriteStat(Dictionary<string, double> statDict)
    {
        string URL = protocol + host + "/GameClient/UpdateUserStatisticsV2";

        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }

        Dictionary<string, object> mainDict = new Dictionary<string, object>();
        mainDict["UserStatistics"] = statDict;

        string jsonParams = MiniJSON.Json.Serialize(mainDict);
        Hashtable header = CreatePostHeader(jsonParams.Length);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;
        string responseText;
        ProcessResponseHeaders(w, out responseText);
        
        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("Error writing stats!!!");
        }
    }

    /// <summary>
    /// Asks the server for an opponent ranked on the MatchmakeValue statistic and copies the reply
    /// into result. On a network error or an unexpected reply, result is left as it was.
    /// </summary>
    public static IEnumerator GetMatchmakeUsers(MatchmakeResult result, string forceId = "")
    {
        string URL = protocol + host + "/GameAcquisition/MatchmakeWithPlayer";

        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }

        Dictionary<string, object> statParams = new Dictionary<string, object>();
        statParams["StatName"] = "MatchmakeValue";

        // forceId defaults to the empty string, so ForceMatch is only sent when a caller passes an
        // id.
        if (forceId != string.Empty) {
            Debug.LogWarning("Attacking an uberid directly is dev-only functionality in UberNet right now!");
            statParams["ForceMatch"] = forceId;
        }

        string

        jsonParams = MiniJSON.Json.Serialize(statParams);
        Hashtable header = CreatePostHeader(jsonParams.Length);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;
        string responseText;
        ProcessResponseHeaders(w, out responseText);
        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("Error matchmaking");
        }
        else
        {
            object jsonResponse = Json.Deserialize(responseText);

            if (jsonResponse is IDictionary)
            {
                IDictionary dict = (IDictionary)jsonResponse;
                // A reply without "UberId" leaves result untouched, so callers must check UberId
                // to tell a match from no match. The string casts throw if the server sends other
                // JSON types. StatValue is converted from any numeric type.
                if (dict.Contains("UberId"))
                {
                    result.UberId = (string)dict["UberId"];

                    if (dict.Contains("StatValue"))
                    {
                        result.StatVal = Convert.ToDouble(dict["StatValue"]);
                    }
                    if (dict.Contains("AuthId"))
                    {
                        result.AuthId = (string)dict["AuthId"];
                    }
                    if (dict.Contains("DisplayName"))
                    {
                        result.DisplayName = (string)dict["DisplayName"];
                    }
                }
            }
        }
    }


    /// <summary>
    /// Fetches another user's custom data by AuthId with a GET request, passing the login ticket in
    /// the query string.
    /// </summary>
    public static IEnumerator GetCustomData3rdPartyBlocking(string authId, MonoBehaviour requester, StringWrapper baseData)
    {
        // The URL, including the current ticket, is built before the login check runs.
        string URL = protocol + host + "/GameClient/GetUserCustomData3rdParty?AuthId=" + authId + "&ticket=" + instance.ticket;

        if (!IsLoggedIn)
        {
            throw new System.Exception("Not logged in");
        }

        WWW w = new WWW(URL);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print(w.error ?? w.text);
        }
        else
        {
            // The raw response text is stored only on success; on error baseData keeps its
            // previous value.
            baseData.str = responseText;
        }
    }

    /// <summary>
    /// Posts custom data for the user given by authId and logs the server reply or error.
    /// </summary>
    public static IEnumerator WriteCustomData3rdParty(string authId, string srcData) {
        
        string URL = protocol + host + "/GameClient/UpdateUserCustomData3rdParty";
        // The body is assembled by string concatenation: srcData is inserted unquoted as the Data
        // value, so it must already be valid JSON. authId is placed inside quotes without
        // escaping, so it must not contain characters that need JSON escaping.
        string data = "{ \"AuthId\": \""+authId+"\", \"Data\": " + srcData + " }";

        if(!IsLoggedIn) {
            throw new System.Exception("Not logged in");
        }

        Hashtable header = CreatePostHeader(data.Length);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(data);

        WWW w = new WWW(URL, bytes, header);
        yield return w;
        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if(WWWExt.IsError(w)) {
            MonoBehaviour.print(w.error ?? w.text);
        } else {
            MonoBehaviour.print(responseText);
        }
    }

    /*
     * Friend list handling 
     */
    public static List<FriendData> GetFriendList() {
        // Returns the list cached by RequestFriendList; it stays null until a fetch returns a JSON
        // array.
        return internalInstance.FriendList;
    }

    /// <summary>
    /// Loads the friend list once and caches it on internalInstance; the outcome is only logged,
    /// never sent to requester.
    /// </summary>
    public static IEnumerator RequestFriendList(MonoBehaviour requester) {
        // Once any list has been stored, even an empty one, later calls return at once without a
        // request.
        if (internalInstance.FriendList == null) {
            string URL;
            // A Facebook access token is added when the Facebook client is logged in, so the
            // server can include Facebook friends.
            if( fb != null && fb.IsLoggedIn) {
                URL = protocol + host + "/GameClient/GetUberFriendsList?FacebookAccessToken=" 
                    + fb.AccessToken + "&ticket=" + instance.ticket;
            } else {
                URL = protocol + host + "/GameClient/GetUberFriendsList?ticket=" + instance.ticket;
            }

            WWW w = new WWW(URL);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print(w.error ?? w.text);
                if (w.error != null && w.error.Contains("500"))
                {
                    MonoBehaviour.print("Internal server error");
                }
                else
                {
                    MonoBehaviour.print("Failed to login, unhandled error");
                }
            }
            else
            {
                try {
                    object jsonResponse = Json.Deserialize(responseText);
                    if (jsonResponse is IList) {
                        IList jsonFriendList = (IList)jsonResponse;
                        List<FriendData> finalList = new List<FriendData>();
                        // The list is stored before it is filled. This is safe because the loop
                        // has no yield, so no other coroutine sees a partly built list.
                        internalInstance.FriendList = finalList;
                        for(int i=0; i<jsonFriendList.Count; ++i) {
                            try {
                                IDictionary dict = jsonFriendList[i] as IDictionary;
                                FriendData newData = FriendData.FromDict(dict);
                                finalList.Add(newData);
                            } catch (Exception e) {
                                Debug.LogException(e);
                            }
                        }
                    }
                }catch (Exception e) {
                    MonoBehaviour.print ("Failed to deserialize JSON " + e.Message);
                    MonoBehaviour.print (responseText);
                }
            }
        }
    }

    /*
     * Currency and purchasables
     */
    public static string GetCurrencyCode(GameCurrencyComponent.CurrencyTypes cType) {
        // WOOD maps to "TK"; every other currency type maps to "BC".
        return cType == GameCurrencyComponent.CurrencyTypes.WOOD ? "TK" : "BC";
    }

    /// <summary>
    /// Returns the current dictionary reference. GetPurchasableItems replaces the whole dictionary,
    /// so a reference held from before a refresh goes stale.
    /// </summary>
    public static Dictionary<string, PurchasableItem> PurchasableItems {
        get {
            return instance.PurchasableItemsInternal;
        }
    }

    /// <summary>
    /// Returns the live dictionary, which UserInventory clears and refills in place and
    /// RedeemCoupon adds to.
    /// </summary>
    public static Dictionary<string, ItemUnitSummary> InventoryItems {
        get {
            return instance.InventoryItemsInternal;
        }
    }

    /// <summary>
    /// Redeems a coupon for the current catalog version. Each granted item is added to the local
    /// inventory and its id is appended to newIds; any failure sets isError.val.
    /// </summary>
    public static IEnumerator RedeemCoupon(MonoBehaviour requester, string couponStr, List<string> newIds, BoolWrapper isError) {
        string URL = protocol + host + "/GameClient/RedeemCoupon";
        Dictionary<string, object> redeemParams = new Dictionary<string,object>();
        redeemParams["CouponCode"] = couponStr;
        redeemParams["CatalogVersion"] = instance.CatalogVersion;
        string jsonParams = MiniJSON.Json.Serialize(redeemParams);

        Hashtable header = new Hashtable();
        header.Add("Content-Type","application/json");
        header.Add("x-authorization",instance.ticket);
        header.Add("Device-Identifier", instance.DeviceId);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);
        WWW w = new WWW(URL, bytes, header);
        yield return w;
        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("RedeemCoupon error " + (w.error ?? w.text));
            isError.val = true;
        }
        else
        {
            string jsonResponseStr = responseText;
            try {
                IDictionary jsonDict = MiniJSON.Json.Deserialize(jsonResponseStr) as IDictionary;
                if (jsonDict == null)
                {
                    throw new Exception("jsonDict is null");
                }
                IList GrantedItems = jsonDict["GrantedItems"] as IList;

                // If GrantedItems is missing or not a list, the cast yields null, Count throws,
                // and the catch below sets isError.
                for (int i = 0; i < GrantedItems.Count; ++i)
                {
                    ItemUnitSummary newItemGranted = new ItemUnitSummary(GrantedItems[i] as IDictionary);
                    // Dictionary.Add throws on an id that is already present. Items added before
                    // that entry stay in the inventory and in newIds, and the rest are not added.
                    instance.InventoryItemsInternal.Add(newItemGranted.ItemUnitId, newItemGranted);
                    newIds.Add(newItemGranted.ItemUnitId);
                }
            } catch (Exception e) {
                MonoBehaviour.print("RedeemCoupon: Failed to parse/handle json " + e.Message);
                isError.val = true;
            }

        }
    }

    /// <summary>
    /// Downloads the user's inventory for the current catalog version and replaces
    /// InventoryItemsInternal with it; on error isError.val is set.
    /// </summary>
    public static IEnumerator UserInventory(MonoBehaviour requester, BoolWrapper isError) {
        string URL = protocol + host + "/GameClient/UserInventory";
        Dictionary<string, object> invParams = new Dictionary<string, object>();
        invParams["CatalogVersion"] = instance.CatalogVersion;
        string jsonParams = MiniJSON.Json.Serialize(invParams);

        Hashtable header = new Hashtable();
        header.Add("Content-Type","application/json");
        header.Add("x-authorization",instance.ticket);
        header.Add("Device-Identifier", instance.DeviceId);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL,bytes,header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);
        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("UserInventory error " + (w.error ?? w.text));
            isError.val = true;
        }
        else
        { 
            string jsonResponseStr = responseText;
            try {
                IDictionary jsonDict = MiniJSON.Json.Deserialize(jsonResponseStr) as IDictionary;
                if (jsonDict == null)
                {
                    throw new Exception("jsonDict is null");
                }
                IList invItems = jsonDict["Inventory"] as IList;
                // The clear happens before the loop. If Inventory is not a list, invItems is null
                // and Count throws after the clear, leaving the inventory empty with isError set.
                instance.InventoryItemsInternal.Clear();
                for (int i = 0; i < invItems.Count; ++i)
                {
                    ItemUnitSummary newItemGranted = new ItemUnitSummary(invItems[i] as IDictionary);
                    // The existing dictionary is cleared before loading, so each load replaces the
                    // inventory. A repeated id keeps the last entry.
                    instance.InventoryItemsInternal[newItemGranted.ItemUnitId] = newItemGranted;
                }
            } catch (Exception e) {
                Debug.LogException(e);
                MonoBehaviour.print("UserInventory: Failed to parse/handle json " + e.Message);
                isError.val = true;
            }
        }
    }

    /// <summary>
    /// Downloads the purchasable catalog into a new dictionary keyed by ObjectName and swaps it in
    /// only once the whole list has been read.
    /// </summary>
    public static IEnumerator GetPurchasableItems(MonoBehaviour requester, BoolWrapper isError)
    {
        string URL = protocol + host + "/GameClient/PurchasableItems";
        Dictionary<string, object> invParams = new Dictionary<string, object>();
        invParams["CatalogVersion"] = instance.CatalogVersion;
        string jsonParams = MiniJSON.Json.Serialize(invParams);

        Hashtable header = new Hashtable();
        header.Add("Content-Type","application/json");
        header.Add("x-authorization",instance.ticket);
        header.Add("Device-Identifier", instance.DeviceId);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL,bytes,header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);
        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("PurchasableItems error " + (w.error ?? w.text));
            isError.val = true;
        }
        else
        {
            string jsonResponseStr = responseText;
            try {
                IDictionary jsonDict = MiniJSON.Json.Deserialize(jsonResponseStr) as IDictionary;
                if (jsonDict == null)
                {
                    throw new Exception("jsonDict is null");
                }

                IList purchasableListJson = jsonDict["Catalog"] as IList;

                var newItemsList = new Dictionary<string, PurchasableItem>(purchasableListJson.Count);

                for (var i = 0; i < purchasableListJson.Count; ++i)
                {
                    try
                    {
                        var dict = purchasableListJson[i] as IDictionary;
                        PurchasableItem newItem = new PurchasableItem(dict);

                        // A second item with the same ObjectName makes Add throw; the inner catch
                        // logs it and keeps the first one.
                        newItemsList.Add(newItem.ObjectName, newItem);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to handle item " + i + " " + e.Message);
                        Debug.LogException(e);
                    }
                }

                // Assigned only after every entry is processed. If the outer parse fails, the
                // previous catalog stays in place.
                instance.PurchasableItemsInternal = newItemsList;
            } catch (Exception e){
                MonoBehaviour.print("PurchasableItems: Failed to parse/handle json " + e.Message);
                isError.val = true;
            }
        }
    }

    /// <summary>
    /// Asks the server to consume consumeCount units, default 1, of one item unit. Only isError is
    /// set; the local InventoryItemsInternal is left unchanged, so a later UserInventory call is
    /// needed to reflect the change.
    /// </summary>
    public static IEnumerator ConsumeItem(MonoBehaviour requester, string ItemUnitId, BoolWrapper isError, int consumeCount=1)
    {
        string URL = protocol + host + "/GameClient/ConsumeItem";
        Dictionary<string, object> invParams = new Dictionary<string, object>();
        invParams["ItemUnitId"] = ItemUnitId;
        invParams["ConsumeCount"] = consumeCount;
        string jsonParams = MiniJSON.Json.Serialize(invParams);

        Hashtable header = new Hashtable();
        header.Add("Content-Type","application/json");
        header.Add("x-authorization",instance.ticket);
        header.Add("Device-Identifier", instance.DeviceId);
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);
        
        WWW w = new WWW(URL,bytes,header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);
        if (WWWExt.IsError(w))
        {
            MonoBehaviour.print("ConsumeItem error " + (w.error ?? w.text));
            isError.val = true;
        }
    }

    // Cleans up and logs out
    public static void LogOut() {
        // Resets only the two tickets, the matchmaking result and clan data. Other cached state,
        // such as FriendList, the inventory and the display name, is kept.
        instance.ticket = string.Empty;
        instance.toyRushSessionTicket = string.Empty;
        instance.CurrentAttackClosestMatchingPlayerResult = null;
        instance.ClanId = string.Empty;
        instance.MyClanData = null;
    }

    /// <summary>
    /// Sets the user's display name on the server, truncated to 25 characters. When autoFixup is
    /// on, a name conflict (409) is retried with a random number appended, and other errors are
    /// retried after 2 seconds. On success the stored name is updated and chat rooms are rejoined.
    /// </summary>
    public static IEnumerator UpdateDisplayName(string newDisplayName, bool autoFixup = true, StringWrapper error = null) {
        // Remove(25) keeps only the first 25 characters, so a 30-character name loses its last
        // five.
        if(newDisplayName.Length > 25) {
            Debug.LogWarning("Display names cannot be more than 25 characters - hardcoded in UberNet");
            newDisplayName = newDisplayName.Remove(25);
        }
        // The comparison uses the truncated name, so a long name whose first 25 characters match
        // the current one sends no request.
        if(newDisplayName == DisplayName) {
            Debug.Log("DisplayNameMatchesCurrent");
            yield break;
        }

        // Kept so every conflict retry rebuilds from the original name instead of stacking
        // numbers.
        string startingDisplayName = newDisplayName;
        string URL = protocol + host + "/GameClient/UpdateUserTitleDisplayName";

        // Tested before decrementing, so up to eleven requests can go out.
        int failCount = 10;
        bool bRetry;
        do
        {
            Dictionary<string, object> nameParams = new Dictionary<string, object>();
            nameParams["DisplayName"] = newDisplayName;
            string jsonParams = MiniJSON.Json.Serialize(nameParams);

            Hashtable header = new Hashtable();
            header.Add("Content-Type", "application/json");
            header.Add("x-authorization", instance.ticket);
            header.Add("Device-Identifier", instance.DeviceId);
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(jsonParams);

            bRetry = false;
            WWW w = new WWW(URL, bytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print("UpdateDisplayName protocol error: " + (w.error ?? w.text));

                // With autoFixup off, a conflict fills error, when one is given, and ends the loop
                // without retrying.
                if (w.error != null && w.error.Contains("409"))
                {
                    if (error != null && !autoFixup)
                    {
                        error.str = Localization.instance.Get("DisplayNameConflict");
                    }
                    if (autoFixup)
                    {
                        //This name is taken, so we try to add a random number instead
                        int randVal = UnityEngine.Random.Range(0, 9999999);
                        string randValStr = randVal.ToString();

                        //Use the original name as the base so we don't keep getting bigger
                        newDisplayName = startingDisplayName;

                        //Adjust for length so if the original name is already 25, we remove enough chars for the random number
                        if (newDisplayName.Length + randValStr.Length > 25)
                        {
                            // Example: a 25-character name with suffix "4821" is cut to its first
                            // 21 characters, giving 25 again. Random.Range with int arguments
                            // excludes the upper bound, so the suffix has at most seven digits.
                            newDisplayName = newDisplayName.Remove(25 - randValStr.Length);
                        }

                        //Set the new random name and edit post data in preparation for another request
                        newDisplayName = newDisplayName + randValStr;

                        bRetry = true;
                    }
                }
                else
                {
                    // Errors other than 409 retry the same name after 2 seconds, whatever
                    // autoFixup is set to.
                    bRetry = true;


                    yield return new WaitForSeconds(2.0f);
                }
            }
            else
            {
                try {

                    IDictionary dict = Json.Deserialize(responseText) as IDictionary;
                    // A reply without Result changes nothing. A reply that is not a dictionary
                    // throws on Contains and is only logged.
                    if (dict.Contains("Result"))
                    {
                        string result = (string)dict["Result"];

                        if (result != "Success")
                        {
                            Debug.LogWarning("Failed to change name: " + result);
                            if (error != null)
                            {
                                error.str = Localization.instance.Get("DisplayNameOtherFailure");
                            }
                        }
                        else
                        {
                            // The name the server returns is stored, not the one requested, since
                            // it may differ.
                            string returnedDisplayName = (string)dict["DisplayName"];
                            instance.internalDisplayName = returnedDisplayName;

                            if ((instance.uberxmpp != null) && (instance.uberxmpp.IsReady))
                            {
                                instance.uberxmpp.MucManager.JoinAll(returnedDisplayName);
                            }

                            Debug.Log("DisplayName Updated " + DisplayName);
                        }
                    }
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }

        } while (failCount-- > 0 && bRetry);
    }

    /// <summary>
    /// Returns the bytes of an empty JSON object, "{}", for POST requests that need a body but no
    /// fields.
    /// </summary>
    private static byte[] CreateEmptyPostData()
    {
        string post = "{}";
        ASCIIEncoding encoding = new ASCIIEncoding();
        return encoding.GetBytes(post);
    }

    /// <summary>
    /// Lets code without a MonoBehaviour log an event: PutEvent runs on MainCoroutineHost and this
    /// call returns at once.
    /// </summary>
    public static void PutEventExternal(string context, string message = "", DateTime? optionalTimestamp = null) {
        instance.MainCoroutineHost.StartCoroutine(PutEvent(context, message, optionalTimestamp));
    }

    /// <summary>
    /// Adds the OS and device model to an outgoing dictionary; both DeviceModel and AndroidDevice
    /// are set to SystemInfo.deviceModel.
    /// </summary>
    private static void AddPlatformInfo(Dictionary<string, object> dict) {
        dict["OS"] = SystemInfo.operatingSystem;
        dict["DeviceModel"] = SystemInfo.deviceModel;
        dict["AndroidDevice"] = SystemInfo.deviceModel;
    }
}
