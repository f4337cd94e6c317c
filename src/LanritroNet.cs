/*
 * Client-side networking core for the game's account service: a lazily created single instance
 * holds the login ticket, session ticket, account id, names and cached currency balances, and
 * static members expose them. Each login entry point (password, Facebook token, device id) posts
 * JSON over WWW and passes the reply through ProcessResponseHeaders, which handles clock skew and
 * gzip. The parsed reply then goes to PostLogin, which either adopts the new ticket or, during an
 * account transfer, moves save data and currency off the old account before switching.
 * DoLoginUserInfoChecks then fetches UserInfo, fills identity fields, picks a default display
 * name, starts XMPP and broadcasts the outcome. Coroutines run on a persistent host object so they
 * outlive scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.IO;
using MiniJSON;
using System.Security.Cryptography;
using LanritroRest;
using LanritroRest.Messages;
using UnityEngine.SocialPlatforms;
using LanritroGamecenter;
using PriteRen;

using ICSharpCode.SharpZipLib.GZip;

public partial class UberNet
{

    public static readonly bool OfflineMode = false;
    private const int TitleId = 5;

    private static readonly bool UseHttps = true;
    /// <summary>
    /// Login ticket: stored in PlayerPrefs under "ticket" plus playerPrefTicketKeyExtra, sent with
    /// UserInfo requests, and used as the XMPP password. IsLoggedIn needs both this and LanritroId
    /// to be non-empty.
    /// </summary>
    private string ticket = String.Empty;
    /// <summary>
    /// Separate game-session ticket; HasSession reports only whether this one is non-empty,
    /// independent of the login ticket.
    /// </summary>
    private string toyRushSessionTicket  = String.Empty;
    private DateTime toyRushSessionExpires = new DateTime();
    private static UberNet internalInstance = null;
    private string LanritroId = String.Empty;
    private string ClanId = String.Empty;
    private string internalDisplayName = String.Empty;
    private string internalLanritroName = String.Empty;
    private string UserInfoFacebookId = String.Empty;
    private string internalDeviceId = String.Empty;

    private bool performingClanOperation = false;

    public static bool saveSucceeded = true;
    
    public static bool LoginForAccountTransfer = false;

    /// <summary>
    /// Local cache of balances keyed by currency code; the constructor seeds "TK" and "BC" with 0,
    /// and GetUserInfo refreshes it through UpdateServerCurrency.
    /// </summary>
    private Dictionary<string, int> ServerVirtualCurrency = new Dictionary<string, int>();
    /// <summary>
    /// Per-currency amounts read through GetUnappliedCurrency; the constructor seeds "TK" and "BC"
    /// with 0, so reads of those two codes never miss.
    /// </summary>
    private Dictionary<string, int> UnappliedCurrencyDeltas;

    /// <summary>
    /// Ten fixed keys, Replay_0 through Replay_9.
    /// </summary>
    private readonly string[] DefaultExcludeKeys = new string[] { "Replay_0", "Replay_1", "Replay_2", "Replay_3", "Replay_4", "Replay_5", "Replay_6", "Replay_7", "Replay_8", "Replay_9" };
    private Dictionary<string, UberNet.ItemUnitSummary> InventoryItemsInternal = new Dictionary<string, UberNet.ItemUnitSummary>();
    private readonly string CatalogVersion = "871961";
    private Queue<string> timestampStrs = new Queue<string>();

    public UberNet.ClanData MyClanData;
    private static bool bFailedSilentAuth;
    private Dictionary<string, UberNet.PurchasableItem> PurchasableItemsInternal;
    private bool BeginSessionInProgress;
    private bool AutoExtendSessionRunning;
    public static bool CancelExtendSession;
    private static bool ExtendSessionInProgress;
    private UberNet.AttackClosestMatchingPlayerResult CurrentAttackClosestMatchingPlayerResult;
    private int currentSaveIndex;
    private bool SessionRecoveryAttackData;
    private bool SessionRecoveryCriticalFailure;
    private bool bRecoverSessionInProgress;
    private bool gettingGameCenterFriends;
    private DateTime? lastGotGCFriends;
    public static int ModifyVCBCount;

    public static int performingSaveCount { get; private set; }

    public static event Action GooglePlaySignoutEvent;
    public static event OnProductPriceChangeDelegate OnProductPriceChange;

    GameObject GameCenterCallbackObject = null;
    GameObject FacebookCallbackObject = null;
    GameObject TwitterCallbackObject = null;

    public static readonly int ClientVersion = 11;

    static string LatestSaveData;

    private LanritroXMPP uberxmpp = null;

    public GaldaDex.IFacebookWrapper facebook = null;
    public Twitter.ITwitterWrapper twitter = null;

    /// <summary>
    /// This accessor and the ones after it read through instance, so the first access to any of
    /// them creates the shared UberNet object.
    /// </summary>
    public static LanritroXMPP newxmpp
    {
        get { return instance.uberxmpp; }
    }

    public static GaldaDex.IFacebookWrapper fb
    {
        get { return instance.facebook; }
    }

    public static Twitter.ITwitterWrapper twit
    {
        get { return instance.twitter; }
    }

    public static string DisplayName
    {
        get { return instance.internalDisplayName; }
    }

    public static string UberName
    {
        get { return instance.internalLanritroName; }
    }

    /// <summary>
    /// True when either an account name or a Facebook id is known. PostLogin only offers the
    /// account-transfer overwrite path when this is false.
    /// </summary>
    public static bool HasPersistentLogin
    {
        get { return (((UberName != null) && (UberName != string.Empty))
                 || (((instance.UserInfoFacebookId != null) && (instance.UserInfoFacebookId != string.Empty)))); }
    }

    public static bool HasDisplayName
    {
        get { return (DisplayName != null) && (DisplayName != string.Empty); }
    }
    public static string SessionTicket
    {
        get { return instance.toyRushSessionTicket; }
    }

    public static string UberNetFacebookId
    {
        get
        {
            return instance.UserInfoFacebookId;
        }
    }

    public List<UberNet.FriendData> FriendList { get; protected set; }

    MonoBehaviour MainCoroutineHostInternal = null;
    /// <summary>
    /// Created lazily on first use. The field is assigned before DontDestroyOnLoad reads the
    /// property again, so that nested read returns the new host instead of recursing.
    /// </summary>
    private MonoBehaviour MainCoroutineHost
    {
        get {
            if (MainCoroutineHostInternal == null)
            {
                MainCoroutineHostInternal = new GameObject("LanritroNetHost").AddComponent<LanritroNetHost>();
                // Keeps the host alive across scene changes, so coroutines started on it, such as
                // the login and transfer steps, are not stopped by a level load.
                GameObject.DontDestroyOnLoad(MainCoroutineHost.gameObject);
            }
            return MainCoroutineHostInternal;
        }
    }

    public static MonoBehaviour CoroutineHost
    {
        get { return instance.MainCoroutineHost;  }
    }

    /// <summary>
    /// Header sized for the two-character "{}" body.
    /// </summary>
    private static Hashtable EmptyPostDataHeader
    {
        get
        {
            string emptyJson = "{}";
            return CreatePostHeader(emptyJson.Length);
        }
    }

    /// <summary>
    /// Seconds to add to the device clock to match the server; ProcessResponseHeaders sets it from
    /// each reply's DATE header.
    /// </summary>
    public static double SecondsOffset { get; protected set; }

    public static DateTime UtcNow
    {
        // Server-aligned current time. For example, with SecondsOffset at 20 this is twenty
        // seconds ahead of DateTime.UtcNow.
        get { return DateTime.UtcNow.AddSeconds(SecondsOffset); }
    }

    /// <summary>
    /// A code that was never stored yields 0, not -1, because TryGetValue writes default(int) into
    /// the out variable on a miss.
    /// </summary>
    public static int GetServerCurrency(string type)
    {
        int amount = -1;
        instance.ServerVirtualCurrency.TryGetValue(type, out amount);
        return amount;
    }

    /// <summary>
    /// Changes only the local cache. For example, TK at 100 with a delta of -30 becomes 70, and an
    /// unknown code starts from 0.
    /// </summary>
    public static void ModifyServerCurrency(string type, int delta)
    {
        int amount = 0;
        instance.ServerVirtualCurrency.TryGetValue(type, out amount);
        amount += delta;
        instance.ServerVirtualCurrency[type] = amount;
    }

    public static int GetUnappliedCurrency(string currencyCode)
    {
        int amount = 0;
        instance.UnappliedCurrencyDeltas.TryGetValue(currencyCode, out amount);
        return amount;
    }

    /// <summary>
    /// Read once from SystemInfo and cached; sent as the Device-Identifier header on logins and as
    /// the device id for device login.
    /// </summary>
    private string DeviceId
    {
        get
        {
            if (string.IsNullOrEmpty(internalDeviceId))
            {
                internalDeviceId = SystemInfo.deviceUniqueIdentifier;
            }
            return internalDeviceId;
        }
    }

    private static string LiveHost
    {
        get { return "://5.service.example"; }
    }
    private static string DevHost
    {
        get { return "://dev.service.example"; }
    }
    // GAME_SERVER_URL (e.g. http://127.0.0.1:8642) and GAME_XMPP_HOST point the client at other servers; unset, the hosts below stay.
    private static string host
    {
        get { string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL"); return string.IsNullOrEmpty(url) ? LiveHost : url.TrimEnd('/').Substring(url.IndexOf("://")); }
    }

    public static string xmppHost
    {
        get { return Environment.GetEnvironmentVariable("GAME_XMPP_HOST") ?? "xmpp.service.example"; }
    }

    public static string playerPrefTicketKeyExtra
    {
        get { return "_live"; }
    }


    private static string protocol
    {
        // Takes everything before "://" from the same variable, so the variable must contain "://"
        // for both this and host to work. When it is unset, UseHttps makes this "https".
        get { string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL"); return string.IsNullOrEmpty(url) ? (UseHttps ? "https" : "http") : url.Substring(0, url.IndexOf("://")); }
    }

    /// <summary>
    /// Replaces any earlier client object; newxmpp returns whichever one was created last.
    /// </summary>
    public static void StartNewXMPP(MonoBehaviour requester)
    {
        instance.uberxmpp = new LanritroXMPP(requester);
    }
    /// <summary>
    /// Created on first access. Because the constructor subscribes to the GPG authentication
    /// events, they are wired up exactly once for the lifetime of this object.
    /// </summary>
    private static UberNet instance
    {
        get
        {
            if (internalInstance == null)
            {
                internalInstance = new UberNet();
            }
            return internalInstance;
        }
    }

    private UberNet()
    {
        facebook = new GaldaDex.FacebookPrimeiOS();
        // EmptyPostData is static but is filled here, so it stays unset until something first
        // touches instance.
        EmptyPostData = CreateEmptyPostData();
        ticket = string.Empty;
        toyRushSessionTicket = string.Empty;
        ClanId = string.Empty;
        performingClanOperation = false;
        performingSaveCount = 0;
        ServerVirtualCurrency["TK"] = 0;
        ServerVirtualCurrency["BC"] = 0;
        UnappliedCurrencyDeltas = new Dictionary<string, int>();
        UnappliedCurrencyDeltas["TK"] = 0;
        UnappliedCurrencyDeltas["BC"] = 0;
        // Subscribed in the constructor so Google Play sign-in results reach this object even
        // before any login coroutine runs.
        GPGManager.authenticationSucceededEvent += OnGPGAuthSucceeded;
        GPGManager.authenticationFailedEvent += OnGPGAuthFailed;
    }

    public static bool IsLoggedIn
    {
        // A stored ticket on its own does not count as logged in; DoLoginUserInfoChecks must also
        // fill LanritroId from UserInfo.
        get { return ((instance.ticket != null) && (instance.ticket != string.Empty) &&
                      (instance.LanritroId != null) && (instance.LanritroId != string.Empty)); }
    }

    public static bool HasSession
    {
        get
        {
            return ((instance.toyRushSessionTicket != null) &&
                    (instance.toyRushSessionTicket != String.Empty));
                  
        }
    }

    public static bool IsAttacking
    {
        get
        {
            // An attack result with an empty AttackId counts as not attacking.
            return ((instance.CurrentAttackClosestMatchingPlayerResult != null) &&
                    (instance.CurrentAttackClosestMatchingPlayerResult.AttackId != String.Empty));
        }
    }

    private static byte[] EmptyPostData;

    private static byte[] GzipBytes(byte[] bytes)
    {
        // The inner using block closes the gzip stream first, which writes the gzip trailer.
        // ToArray then still works on the MemoryStream even after it has been closed.
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (GZipOutputStream gZipOutputStream = new GZipOutputStream(memoryStream))
            {
                gZipOutputStream.Write(bytes, 0, bytes.Length);
            }

            return memoryStream.ToArray();
        }
    }

    private static void ProcessResponseHeaders(WWW w, out string decodedText)
    {
        // Stays null when the reply has no headers or carries an error, so callers must check
        // WWWExt.IsError before using it.
        decodedText = null;

        if(w.responseHeaders != null)
        {
            string dateStr = null;
            // Clock skew is taken from the HTTP Date header. A gap of 15 seconds or less counts as
            // zero. For example, a server 20 s ahead sets SecondsOffset to 20, while 10 s ahead
            // resets it to 0.
            if (w.responseHeaders.TryGetValue("DATE", out dateStr))
            {
                DateTime serverTime;
                if(DateTime.TryParse(dateStr, out serverTime))
                {
                    serverTime = serverTime.ToUniversalTime();
                    TimeSpan offset = serverTime - DateTime.UtcNow;
                    if(Math.Abs(offset.TotalSeconds) > 15.0)
                    {
                        SecondsOffset = offset.TotalSeconds;
                    }
                    else
                    {
                        SecondsOffset = 0.0;
                    }
                }
            }

            string encoding = null;
            if( string.IsNullOrEmpty(w.error) && w.responseHeaders.TryGetValue("CONTENT-ENCODING", out encoding) )
            {
                // encoded on the server (to save bandwidth)
                if(encoding.ToLower() == "gzip")
                {
                    // Decompresses the raw bytes, since w.text would hold the compressed data.
                    GZipInputStream zippedStream = new GZipInputStream(new MemoryStream(w.bytes));

                    int buffSize = 4096;
                    byte[] data = new byte[buffSize];
                    MemoryStream writer = new MemoryStream();
     
                    int size;
                    // Reads in 4096-byte chunks until Read returns 0, appending each chunk to the
                    // MemoryStream.
                    do
                    {
                        size = zippedStream.Read(data, 0, buffSize);
                        if(size > 0)
                        {
                            writer.Write(data, 0, size);
                        }
                    } while(size > 0);

                    string type = "utf-8";
                    // TryGetValue sets type to null on a miss, so the default is written again; a
                    // missing content type is treated as UTF-8.
                    if (!w.responseHeaders.TryGetValue("CONTENT-TYPE", out type))
                    {
                        type = "utf-8";
                    }
                    // When the content type names another charset, decodedText stays null even
                    // though decompression succeeded.
                    if(type.ToLower().Contains("utf-8"))
                    {
                        UTF8Encoding utf8 = new UTF8Encoding();
                        decodedText = utf8.GetString(writer.ToArray());
                    }

                    zippedStream.Close();
                    writer.Close();
                }
                else
                {
                    // Any non-gzip content encoding falls back to the text WWW already decoded.
                    decodedText = w.text;
                }
            }
            else if(string.IsNullOrEmpty(w.error))
            {
                decodedText = w.text;
            }
        }
    }

    /// <summary>
    /// Applies a login reply. Without account transfer it stores and persists the new ticket, then
    /// runs DoLoginUserInfoChecks. With account transfer it loads the new account's save,
    /// optionally pushes local progress and currency to it, and then switches to the new ticket. If
    /// the reply is not a dictionary or the ticket is empty, neither login message is broadcast.
    /// </summary>
    IEnumerator PostLogin(MonoBehaviour requester, object jsonResponse, string error)
    {
        string newTicket = string.Empty;
        string oldLanritroId = null; // [SELF-35]

        Dictionary<string, int> currencyDelta = new Dictionary<string, int>();

        // Runs before the reply is inspected and needs a "Player" object holding a PlayerManager
        // with a TutorialManager.
        GameObject.Find("Player").GetComponent<PlayerManager>().TutorialMan.GetComponent<TutorialManager>().ResetFirstLoad();

        var dict = jsonResponse as IDictionary;
        if (dict != null)
        {
            newTicket = (string)dict["SessionTicket"];
            if (newTicket != string.Empty)
            {
                if (LoginForAccountTransfer == false)
                {
                    instance.ticket = newTicket;
                    PlayerPrefs.SetString("ticket" + playerPrefTicketKeyExtra, instance.ticket);
                    PlayerPrefs.Save();

                    yield return requester.StartCoroutine(DoLoginUserInfoChecks(requester, error));
                }
                else if (LoginForAccountTransfer == true)
                {
                    LoadedGameData gameData = new LoadedGameData();
                    // Loads with the new ticket, so gameData describes the account being moved to,
                    // not the one in use.
                    yield return requester.StartCoroutine(LoadGame(gameData, newTicket));

                    if (gameData.bFailed)
                    {
                        Debug.Log("LoadGame failed in PostLogin");
                        error = "Failed to access account data";
                        requester.BroadcastMessage("LanritroNetLoginFailed", error);
                    }
                    else
                    {
                        bool bDoOverwrite = false;

                        // Only an account without a name or Facebook link offers the transfer.
                        // Otherwise it goes straight to ending the session and switching tickets.
                        if (HasPersistentLogin == false)
                        {
                            // A target save that is empty or has no building instances is
                            // overwritten without asking. Only a real save triggers the
                            // confirmation dialog.
                            if (gameData.SaveData == null || !gameData.SaveData.Contains("\"BuildingInstances\""))
                            {
                                bDoOverwrite = true;
                            }
                            else
                            {

                                PanelConfirmDialog.DialogResponse response = new PanelConfirmDialog.DialogResponse();
                                yield return requester.StartCoroutine(PanelConfirmDialog.OpenLocalized(
                                    "AccountTransferOverwrite",
                                    response, false, false));

                                // Set only when the dialog was shown, so the transfer log event at
                                // the end is written only in that case.
                                oldLanritroId = LanritroId;

                                if (response.bAcceptClicked)
                                {
                                    bDoOverwrite = true;
                                }
                            }

                            // Runs while the old ticket is still active, so LanritroId still names
                            // the account being left.
                            yield return CoroutineHost.StartCoroutine(AddShield(0, LanritroId, null));

                            UserInfoData infodata = new UserInfoData();
                            // Marks the old account's id on PlayerManager while the old-account
                            // requests below run; it is cleared once they finish.
                            GameObject.Find("Player").GetComponent<PlayerManager>().previousAccountId = LanritroId;
                            // Started without waiting. GetUserInfo refreshes ServerVirtualCurrency
                            // from the old account, which the currency snapshot below relies on.
                            Coroutine userinfoCr = CoroutineHost.StartCoroutine(GetUserInfo(CoroutineHost, infodata));

                            if (bDoOverwrite)
                            {

                                // Wraps the full serialized local state in a Data object and saves
                                // it under the new ticket.
                                string SaveData = "{ \"Data\": " + GameObject.Find("Player").GetComponent<PlayerManager>().SerializeAllOut() + " }";

                                Coroutine saveCr = CoroutineHost.StartCoroutine(SaveGame(SaveData, newTicket));

                                // Waits for UserInfo first, so GetServerCurrency returns the old
                                // account's balances, not stale ones.
                                yield return userinfoCr;

                                currencyDelta["TK"] = GetServerCurrency("TK");
                                currencyDelta["BC"] = GetServerCurrency("BC");

                                // Zeroes the old account by subtracting each balance. For example,
                                // TK 250 and BC 40 become deltas of -250 and -40. The two requests
                                // run concurrently and both are awaited.
                                Coroutine subtractCurrencyCr = CoroutineHost.StartCoroutine(ModifyVirtualCurrencyBalance("TK", -currencyDelta["TK"]));
                                yield return CoroutineHost.StartCoroutine(ModifyVirtualCurrencyBalance("BC", -currencyDelta["BC"]));
                                yield return subtractCurrencyCr;

                                // Waited on last so the save and both currency updates have
                                // finished before the session ends.
                                yield return saveCr;
                            }
                            else
                            {
                                // no transfer, wait for the infodata to return then carry on
                                yield return userinfoCr;
                            }

                            // Cleared once all old-account requests are done.
                            GameObject.Find("Player").GetComponent<PlayerManager>().previousAccountId = null;
                            // The info above is the old account's; the pointer below needs the new
                            // account's id, asked for with the new ticket.
                            infodata = new UserInfoData();
                            yield return CoroutineHost.StartCoroutine(GetUserInfo(CoroutineHost, infodata, newTicket));
                            // Keeps requesting, two seconds apart, until an id arrives, because the
                            // metadata save below needs it. This loop has no limit on retries.
                            while (string.IsNullOrEmpty(infodata.LanritroId))
                            {
                                yield return new WaitForSeconds(2.0f);
                                yield return CoroutineHost.StartCoroutine(GetUserInfo(CoroutineHost, infodata, newTicket));
                            }

                            yield return CoroutineHost.StartCoroutine(SaveGame("{ \"Data\": { \"NextAccountId\": \"" + infodata.LanritroId +
                                                                               "\", \"Player\": {} } }", String.Empty)); //< This is metadata, not actual save
                        }

                        // The old session and chat connection are closed before the ticket
                        // changes, so nothing keeps using the old account's credentials.
                        yield return CoroutineHost.StartCoroutine(EndSession());
                        newxmpp.Disconnect();
                        instance.ticket = newTicket;
                        PlayerPrefs.SetString("ticket" + playerPrefTicketKeyExtra, instance.ticket);
                        PlayerPrefs.Save();

                        // This also broadcasts its own success or failure, so on this path the
                        // requester receives a second login message further down.
                        yield return instance.MainCoroutineHost.StartCoroutine(DoLoginUserInfoChecks(CoroutineHost, error));
                        Debug.LogWarning("AfterUserInfoLoginChecks");

                        // currencyDelta has entries only when an overwrite happened, so this block
                        // runs only for a real transfer.
                        if (instance.ticket != null && currencyDelta.Count > 0)
                        {
                            yield return CoroutineHost.StartCoroutine(BeginSession(CoroutineHost));

                            foreach (var element in currencyDelta)
                            {
                                // Only positive balances are written to the new account. For
                                // example, TK 250 and BC 0 gives one call, setting TK to 250.
                                if (element.Value > 0)
                                {
                                    yield return CoroutineHost.StartCoroutine(SetVirtualCurrencyBalance(element.Key, element.Value));
                                }
                            }

                            yield return CoroutineHost.StartCoroutine(EndSession());
                            Debug.LogWarning("Currency updated");
                        }

                        if (oldLanritroId != null) // [SELF-35] we need to write a log event if an account was transfered
                        {
                            if (bDoOverwrite)
                            {
                                // Event name is the action plus the old account id, for example
                                // AccountTransfer.Overwrite.<id>.
                                PutEventExternal("AccountTransfer.Overwrite." + oldLanritroId, string.Empty);
                            }
                            else
                            {
                                PutEventExternal("AccountTransfer.Ignore." + oldLanritroId, string.Empty);
                            }
                        }

                        if (instance.ticket != string.Empty && requester != null)
                        {
                            requester.BroadcastMessage("LanritroNetLoginSucceeded");
                        }
                        else
                        {
                            requester.BroadcastMessage("LanritroNetLoginFailed", error);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks the current ticket by fetching UserInfo. An empty LanritroId clears the ticket, and
    /// AutoLogin reads that as a failed check. When the ticket survives, it sets a default display
    /// name if there is none, starts XMPP, and always ends by broadcasting success or failure to
    /// the requester.
    /// </summary>
    IEnumerator DoLoginUserInfoChecks(MonoBehaviour requester, string error)
    {
        if (UnityEngine.Social.localUser.authenticated)
        {
            // Started without waiting, so registration runs alongside the checks below.
            MainCoroutineHost.StartCoroutine(RegisterGamecenterId(UnityEngine.Social.localUser.id));
        }

        // Cleared so a friend list from an earlier account is not reused.
        instance.FriendList = null;

        // Pull UserInfo
        UserInfoData userinfo = new UserInfoData();
        yield return requester.StartCoroutine(GetUserInfo(requester, userinfo));
        instance.UserInfoFacebookId = userinfo.FacebookId;
        instance.LanritroId = userinfo.LanritroId;
        instance.internalLanritroName = (userinfo.LanritroName != null) ? userinfo.LanritroName : string.Empty;
        // The title-specific display name wins; without one the account name is used, which may
        // leave the display name null.
        instance.internalDisplayName = (userinfo.LanritroDisplayName != null) ? userinfo.LanritroDisplayName : userinfo.LanritroName;

        if (instance.LanritroId == string.Empty)
        {
            error = "Failed to get UserInfo";
            instance.ticket = string.Empty;
        }

        Debug.Log("Setting up Apsalar request");
        // Builds an analytics event from the identity just loaded. Each entry is also logged;
        // facebook_id is added only when an id exists.
        Dictionary<string, object> apsalarDict = new Dictionary<string, object>();
        apsalarDict["user_id"] = instance.LanritroId;
        apsalarDict["has_gcaccount"] = UnityEngine.Social.localUser.authenticated;
        apsalarDict["has_fbaccount"] = !string.IsNullOrEmpty(userinfo.FacebookId);
        if (!string.IsNullOrEmpty(userinfo.FacebookId)) apsalarDict["facebook_id"] = userinfo.FacebookId;
        apsalarDict["userName"] = userinfo.LanritroName;
        apsalarDict["device_type"] = SystemInfo.deviceModel;
        apsalarDict["os"] = SystemInfo.operatingSystem;

        foreach (string key in apsalarDict.Keys)
            Debug.Log(key + ": " + apsalarDict[key]);

        Debug.Log("Sending Apsalar request");
        Apsalar.SendEvent(apsalarDict, "OnLoginUserInfo");

        if (instance.ticket != string.Empty)
        {
            // Default name order: the account's global display name, then the Facebook first name,
            // then the account name. It is saved only if non-empty.
            if ((instance.internalDisplayName == null) || (instance.internalDisplayName == string.Empty))
            {
                // default display name to fb first name or lanritro name
                string newDisplayName = instance.internalLanritroName;
                if ((userinfo.GlobalDisplayName != null) && (userinfo.GlobalDisplayName != ""))
                    newDisplayName = userinfo.GlobalDisplayName;
                else if (fb != null && fb.IsLoggedIn)
                {
                    // The user might have a facebook account but didn't actually sign in yet, so try to make a silent
                    // first name request
                    const int kFbFirstNameWaitCount = 120;
                    // Polls every half second, 120 times, so it waits at most about 60 seconds for
                    // the Facebook profile request.
                    for (int fbWait = kFbFirstNameWaitCount; !fb.MeRequestComplete && fbWait > 0; fbWait--)
                        yield return new WaitForSeconds(0.5f);
                    object newDisplayNameObj = fb.GetMeInfo("first_name");
                    // The first name is used only when the profile holds it as a string.
                    if (newDisplayNameObj != null && newDisplayNameObj is string)
                        newDisplayName = newDisplayNameObj as string;
                }

                if ((newDisplayName != null) && (newDisplayName != string.Empty))
                {
                    yield return requester.StartCoroutine(UpdateDisplayName(newDisplayName, true));
                }
            }
            
            if (!newxmpp.IsConnectionRequested)
            {
                // Uses port 5222 with the account id as user and the login ticket as password. It
                // is skipped when a connection was already requested, so repeated checks do not
                // reconnect.
                newxmpp.Connect(UberNet.xmppHost, 5222, instance.LanritroId, instance.ticket);
            }
        }

        if (instance.ticket != string.Empty && requester != null)
        {
            requester.BroadcastMessage("LanritroNetLoginSucceeded");
            
        }
        else
        {
            requester.BroadcastMessage("LanritroNetLoginFailed", error);
        }

        Debug.LogWarning("EndOfUserInfoLoginChecks");
    }

    /// <summary>
    /// Password sign-in. Results are reported to the requester through the LanritroNetLoginSucceeded
    /// and LanritroNetLoginFailed messages, never through a return value.
    /// </summary>
    public static IEnumerator Login(string username, string password, MonoBehaviour requester)
    {
        string error = string.Empty;
        // protocol plus host yields the full base URL, for example https followed by the live
        // host.
        string URL = protocol + host + "/GC/Authenticate";
        Dictionary<string, object> loginParams = new Dictionary<string, object>();
        loginParams["TitleId"] = TitleId;
        loginParams["AuthMethod"] = "LanritroCredentials";
        loginParams["UberName"] = username;
        loginParams["Password"] = password;
        loginParams["SessionTicket"] = string.Empty; // empty means no merge
        AddPlatformInfo(loginParams);

        string jsonParams = Json.Serialize(loginParams);
        Hashtable header = new Hashtable();
        header.Add("Content-Type", "application/json");
        header.Add("Device-Identifier", instance.DeviceId);

        ASCIIEncoding encoding = new ASCIIEncoding();
        // ASCIIEncoding turns any character above 127 into '?', so the body carries only ASCII
        // text.
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;

        string responseText;
        // Run before the error check so the clock offset is updated even on failed replies.
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            string text = w.error ?? w.text;
            MonoBehaviour.print(text);

            // Maps HTTP status codes found in the error text to user messages: 401 means bad
            // credentials, 500 a server fault, 502 an unreachable server; anything else gets a
            // generic message.
            if(w.error != null && w.error.Contains("401"))
            {
                error = "Invalid username or password";
            }
            else if(w.error != null && w.error.Contains("500"))
            {
                error = "Internal server error";
            }
            else if (w.error != null && w.error.Contains("502"))
            {
                error = "Could not find server";
            }
            else
            {
                error = "Failed to login, unhandled error";
            }

            requester.BroadcastMessage("LanritroNetLoginFailed", error);
        }
        else
        {
            object jsonResponse =  Json.Deserialize(responseText);
            
            // Runs on the persistent host so the ticket handling finishes even if the requester
            // goes away.
            yield return instance.MainCoroutineHost.StartCoroutine(instance.PostLogin(requester, jsonResponse, error));
        }
    }

    /// <summary>
    /// Exchanges the Facebook access token for a login reply, then finishes through PostLogin like
    /// the other login paths.
    /// </summary>
    static IEnumerator FacebookLogin(MonoBehaviour requester)
    {
        string error = string.Empty;
        string URL = protocol + host + "/GameClient/FacebookLogin";
        Dictionary<string, object> loginParams = new Dictionary<string, object>();
        loginParams["TitleId"] = TitleId;
        loginParams["AccessToken"] = fb.AccessToken;
        AddPlatformInfo(loginParams);

        string jsonParams = Json.Serialize(loginParams);
        Hashtable header = new Hashtable();
        header.Add("Content-Type", "application/json");
        // An existing ticket is sent as x-authorization, so the server can tie the Facebook login
        // to the account already in use.
        if ((instance.ticket != null) && (instance.ticket != string.Empty))
        {
            header.Add("x-authorization", instance.ticket);
        }
        header.Add("Device-Identifier", instance.DeviceId);

        if (LoginForAccountTransfer == true)
        {
            // Wait for the fb request to complete (hack) so we can get a valid first name
            const int kFbFirstNameWaitCount = 120;
            // During a transfer, waits up to 120 half-second polls for the Facebook profile so a
            // first name is ready for later display-name defaults.
            for (int fbWait = kFbFirstNameWaitCount; !fb.MeRequestComplete && fbWait > 0; fbWait--)
                yield return new WaitForSeconds(0.5f);
        }

        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            string text = w.error ?? w.text;
            MonoBehaviour.print(text);

            error = "Failed to login, unhandled error";
            requester.BroadcastMessage("LanritroNetLoginFailed", error);
        }
        else
        {
            object jsonResponse =  Json.Deserialize(responseText);
            
            yield return instance.MainCoroutineHost.StartCoroutine(instance.PostLogin(requester, jsonResponse, error));
        }
    }

    /// <summary>
    /// Login keyed on the device identifier, used when there is no stored ticket or the stored one
    /// failed its check. Success and failure are handled the same way as the other login paths.
    /// </summary>
    IEnumerator DeviceIdLogin(MonoBehaviour requester)
    {
        string error = string.Empty;
        Dictionary<string, object> loginParams = new Dictionary<string, object>();
        string URL = protocol + host + "/GameClient/LoginFromAndroidDevice";
        // The device id goes both in the body and in the Device-Identifier header.
        loginParams["AndroidDeviceId"] = DeviceId;
        loginParams["TitleId"] = TitleId;
        AddPlatformInfo(loginParams);

        string jsonParams = Json.Serialize(loginParams);
        Hashtable header = new Hashtable();
        header.Add("Content-Type", "application/json");
        header.Add("Device-Identifier", instance.DeviceId);

        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonParams);

        WWW w = new WWW(URL, bytes, header);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);

        if (WWWExt.IsError(w))
        {
            string text = w.error ?? w.text;
            MonoBehaviour.print(text);

            error = "Failed to login, unhandled error";
            requester.BroadcastMessage("LanritroNetLoginFailed", error);
        }
        else
        {
            object jsonResponse =  Json.Deserialize(responseText);
            
            yield return instance.MainCoroutineHost.StartCoroutine(instance.PostLogin(requester, jsonResponse, error));
        }
    }

    // <summary>
    //   Sets iOS Push Notification APNS token in lanritro.
    // </summary>
    public static IEnumerator SetIOSAPNSToken(byte[] tokenBytes)
    {
        // Polls every five seconds with no limit until both the ticket and the account id are set.
        while (!UberNet.IsLoggedIn)
        {
            yield return new UnityEngine.WaitForSeconds(5.0f);
        }

        string URL = protocol + host + "/GameClient/iOSDevicePushNotificationRegistration";

        // BitConverter gives dash-separated hex, and the dashes are removed. For example, bytes
        // 0x1A,0x2B give "1A-2B", then "1A2B".
        string token = BitConverter.ToString(tokenBytes);
        token = token.Replace("-", string.Empty);
        Debug.Log("hex APNS token " + token);
        string jsonText = Json.Serialize(
            new Dictionary<string, string>() { {"DeviceToken", token}}
            );
        // Header length is the string length, which equals the byte count here because the body is
        // ASCII.
        Hashtable header = CreatePostHeader(jsonText.Length);

        var encoding = new ASCIIEncoding();
        byte[] bytes = encoding.GetBytes(jsonText);

        const int kMaxRetry = 3;
        int retryCount = kMaxRetry;
        bool bRetry = false;
        do //< Retry loop
        {
            WWW w = new WWW(URL, bytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (WWWExt.IsError(w))
            {
                MonoBehaviour.print("SetIOSAPNSToken protocol error: " + (w.error ?? w.text));
                bRetry = true;
                yield return new WaitForSeconds(2.0f);
            }
            else
            {
                bRetry = false;
                MonoBehaviour.print("SetIOSAPNSToken succeeded?");
            }

        } while (bRetry && (0 < retryCount--));
    }

    public static bool CanAutoLogin()
    {
        // True when a ticket is stored or the device reports any unique identifier, either of
        // which AutoLogin can use.
        return
            PlayerPrefs.HasKey("ticket" + playerPrefTicketKeyExtra) ||
            ((SystemInfo.deviceUniqueIdentifier != null) && (SystemInfo.deviceUniqueIdentifier != String.Empty));
    }

    public static IEnumerator AutoLogin(MonoBehaviour requester)
    {
        var VersionOk = new BoolWrapper();
        // The version check is awaited before any ticket is read.
        yield return instance.MainCoroutineHost.StartCoroutine(CheckDesiredClientVersion(VersionOk));

        string error = string.Empty;

        instance.ticket = PlayerPrefs.GetString("ticket" + playerPrefTicketKeyExtra);
        if((instance.ticket == null) || (instance.ticket == string.Empty))
        {
            // No stored ticket: go straight to device login.
            yield return requester.StartCoroutine(instance.DeviceIdLogin(requester));
        }
        else
        {
            // validate the ticket
            yield return requester.StartCoroutine(instance.DoLoginUserInfoChecks(requester, error));

            if ((instance.ticket == null) || (instance.ticket == string.Empty))
            {
                yield return requester.StartCoroutine(instance.DeviceIdLogin(requester));
            }
        }
    }

    /// <summary>
    /// Fills outData from the UserInfo endpoint, using the given ticket or the current one. Parse
    /// errors are swallowed, leaving outData partly filled, so callers check LanritroId.
    /// </summary>
    public static IEnumerator GetUserInfo(MonoBehaviour requester, UserInfoData outData, string ticket = null)
    {
        // The ticket travels in the query string. Passing a ticket lets PostLogin ask about the
        // new account while the old ticket is still active.
        string URL = protocol + host + "/GC/UserInfo?ticket=" + (ticket ?? instance.ticket); 

        WWW w = new WWW(URL);
        yield return w;

        string responseText;
        ProcessResponseHeaders(w, out responseText);
        if (!WWWExt.IsError(w))
        {
            try
            {
                MonoBehaviour.print("UserInfo: \n" + responseText);

                object jsonResponse = Json.Deserialize(responseText);
                var dict = jsonResponse as IDictionary;
                if (dict != null)
                {
                    // Read outside the inner try, so a bad value here aborts the whole parse and
                    // leaves LanritroId unset.
                    outData.LanritroId = (string)dict["UberIdString"];
                    // The inner try keeps LanritroId when a later field has an unexpected type;
                    // only the fields after the failing one are lost.
                    try
                    {
                        bool bFoundCurrency = false;
                        if (dict.Contains("UberName"))
                        {
                            outData.LanritroName = (string)dict["UberName"];
                        }

                        if (dict.Contains("DisplayName"))
                        {
                            outData.GlobalDisplayName = (string)dict["DisplayName"];
                        }

                        if (dict.Contains("UserTitleData"))
                        {
                            var userTitleData = dict["UserTitleData"] as IDictionary;
                            if (userTitleData != null && userTitleData.Contains("DisplayName"))
                            {
                                string titleDisplayName = userTitleData["DisplayName"] as string;
                                if (titleDisplayName != null && titleDisplayName != string.Empty)
                                {
                                    outData.LanritroDisplayName = titleDisplayName;
                                }
                            }

                            if (userTitleData != null && userTitleData.Contains("VirtualCurrency"))
                            {
                                bFoundCurrency = true;
                                var currencyDict = userTitleData["VirtualCurrency"] as IDictionary;
                                // The second argument is false for both calls here.
                                instance.UpdateServerCurrency(currencyDict, false);
                            }
                        }

                        // With no VirtualCurrency in the reply, UpdateServerCurrency is still
                        // called, with null.
                        if (!bFoundCurrency)
                        {
                            instance.UpdateServerCurrency(null, false);
                        }

                        // FacebookId
                        if (dict.Contains("FacebookId"))
                        {
                            outData.FacebookId = (string)dict["FacebookId"];
                        }

                        if (dict.Contains("GameCenterId"))
                        {
                            outData.GameCenterId = (string)dict["GameCenterId"];
                        }

                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception)
            { }
        }

        // Logged on every path, including failed requests.
        MonoBehaviour.print("lanritro id: " + outData.LanritroId);
    }
}
