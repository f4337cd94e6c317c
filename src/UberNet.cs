/*
 * Client-side calls to a game web service: storing and loading the save blob, managing clans, and
 * starting Game Center, Google Play Games and Facebook sign-in. Each network method is a Unity
 * coroutine. It builds a URL from protocol and host, sends a WWW request, yields until the request
 * finishes and passes it through ProcessResponseHeaders. Requests are either a GET with the ticket
 * in the query string or a JSON POST with headers from CreatePostHeader. Afterwards the method
 * logs the failure, fills a result object the caller passed in, or updates state on the singleton
 * instance. That state includes the ticket, ClanId (empty meaning no clan), MyClanData and the
 * performingClanOperation flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaldaDex;
using PriteRen;
using PriteRen.JabberStanza;
using PriteRen.JabberStanza.IQ;
using PriteRen.Pubsub;
using MiniJSON;

public partial class UberNet
{
    /// <summary>
    /// Posts the save blob gzip-compressed, using the given ticket or, when ticketOverride is
    /// empty, the session ticket. On failure it waits two seconds and tries again. Because the
    /// method is an iterator, the not-logged-in exception is thrown on its first step under
    /// StartCoroutine, not when it is called, and before performingSaveCount is raised.
    /// </summary>
    public static IEnumerator SaveGame(string SaveData, string ticketOverride = "")
    {
        if (ticketOverride == string.Empty)
        {
            ticketOverride = instance.ticket;
        }

        // LatestSaveData is shared between calls, and every attempt below re-encodes it. A retry
        // therefore sends whatever save was most recently stored, not necessarily this call's
        // argument.
        LatestSaveData = SaveData;
        string URL = protocol + host + "/GameClient/UserCustomData";

        if (IsLoggedIn)
        {
            // performingSaveCount counts SaveGame calls in flight. It is raised only after the
            // login check and lowered once the loop ends, and the failure branch reads it to
            // decide whether to give up.
            performingSaveCount++;
            bool bSucceeded = false;
            while (!bSucceeded)
            {
                Hashtable header = new Hashtable();

                header.Add("Content-Type", "application/json");
                header.Add("x-authorization", ticketOverride);
                header.Add("Device-Identifier", instance.DeviceId);                     //must match identifier used on token grant
                header.Add("Accept-Encoding", "gzip");  

                // ASCIIEncoding turns every non-ASCII character into '?' before the bytes are
                // gzipped. The Content-Encoding header tells the server that the body is
                // compressed.
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
                byte[] postBytes = encoding.GetBytes(LatestSaveData);

                header.Add("Content-Encoding", "gzip");

                postBytes = GzipBytes(postBytes);

                WWW w = new WWW(URL, postBytes, header);
                yield return w;

                string responseText;
                // ProcessResponseHeaders runs before the error check, as in every request in this
                // class, and fills responseText for the steps that follow.
                ProcessResponseHeaders(w, out responseText);

                if (w.IsError())
                {
                    MonoBehaviour.print("Error saving game " + (string.IsNullOrEmpty(w.error)? w.text : w.error));
                    yield return new WaitForSeconds(2f);

                    // A failure ends this call only when another SaveGame is also running, which
                    // the newer call's retries cover. With a count of 1 the loop keeps retrying
                    // until the request succeeds. Example: save A fails while save B is in flight;
                    // after the two-second wait A sees a count of 2 and stops, leaving B to
                    // finish.
                    if (performingSaveCount > 1)
                    {
                        bSucceeded = true;
                    }
                }
                else
                {
                    MonoBehaviour.print("Save complete " + performingSaveCount);
                    bSucceeded = true;
                }
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }

        performingSaveCount--;
    }

    /// <summary>
    /// Synchronous save: makes a single uncompressed POST with CreatePostHeader and loops on
    /// isDone, so the caller does not regain control until the request ends. Returns false on an
    /// HTTP error and true otherwise. It does not touch LatestSaveData or performingSaveCount. A
    /// missing login throws at once, because this is an ordinary method.
    /// </summary>
    public static bool SaveGameBlocking(string SaveData)
    {
        string URL = protocol + host + "/GameClient/UserCustomData";

        if (IsLoggedIn)
        {
            // The payload is inserted as raw JSON. Example: {"a":1} becomes { "Data": {"a":1} },
            // so SaveData must itself be valid JSON.
            SaveData = "{ \"Data\": " + SaveData + " }";

            Hashtable header = CreatePostHeader(SaveData.Length);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(SaveData);

            WWW w = new WWW(URL, postBytes, header); 

            while(!w.isDone){ }

            if (w.IsError())
            {
                MonoBehaviour.print("Error saving game!!!");
                return false;
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
        return true;
    }
    
    /// <summary>
    /// Fetches the save with a GET that carries the ticket in the query string instead of a header.
    /// On success SaveData receives the response body and bFailed is false. On error only bFailed
    /// is set, so SaveData keeps its previous value. Here a null ticketOverride selects the session
    /// ticket, whereas SaveGame tests for an empty string.
    /// </summary>
    public static IEnumerator LoadGame(LoadedGameData gameData, string ticketOverride = null)
    {
        if (ticketOverride == null)
        {
            ticketOverride = instance.ticket;
        }
        string URL = protocol + host + "/GameClient/UserCustomData?ticket=" + ticketOverride;

        if (IsLoggedIn)
        {
            WWW w = new WWW(URL);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("LoadGame failed " + (w.error ?? w.text));
                gameData.bFailed = true;
            }
            else
            {
                gameData.SaveData = responseText;
                gameData.bFailed = false;
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Returns the instance's LanritroId; InitialClanMessage posts the first clan message under
    /// this id.
    /// </summary>
    public static string GetUberId()
    {
        return instance.LanritroId;
    }
    

    /// <summary>
    /// An empty ClanId is how the class marks "not in a clan". CreateClan and JoinClan run only
    /// when it is empty, and ClanListJoins, ClanAcceptJoin and ClanRejectJoin throw when it is.
    /// </summary>
    public static void ClearClanData()
    {
        clanId = string.Empty;
    }

    /// <summary>
    /// Reports failures through error.str rather than exceptions, and returns the new id through
    /// outClanId[0]. Callers therefore pass a one-element array and a wrapper whose str starts null
    /// or empty. The three precondition checks run in order and each overwrites error.str, so only
    /// the last failing check's message survives. Any message at all skips the request.
    /// </summary>
    public static IEnumerator CreateClan(MonoBehaviour requester, string name, ClanInviteMode inviteMode, string[] outClanId, StringWrapper error)
    {
        string URL = protocol + host + "/Clan/Create";

        if (!IsLoggedIn)
        {
            error.str = Localization.instance.Get("LogInTroubleRetryBody");
        }
        if (instance.performingClanOperation)
        {
            error.str = Localization.instance.Get("ClanOperationInProgress");
        }
        if (instance.ClanId != string.Empty)
        {
            error.str = Localization.instance.Get("CreateClanInClan");;
        }
        if (string.IsNullOrEmpty(error.str))
        {
            string ClanData = "{ \"ClanName\": \"" + name + "\", \"InviteMode\": \""+ inviteMode.ToString() + "\" }";
            Hashtable header = CreatePostHeader(ClanData.Length);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(ClanData);

            // performingClanOperation is raised just before the request and cleared as soon as the
            // response arrives, covering only the network wait. LeaveClan and JoinClan throw while
            // it is set, and CreateClan reports ClanOperationInProgress.
            instance.performingClanOperation = true;
            WWW w = new WWW(URL, postBytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            instance.performingClanOperation = false;
            if (w.IsError())
            {
                MonoBehaviour.print("CreateClan: " + (w.error ?? w.text));
                // A transport error whose text contains "400", such as "400 Bad Request", is read
                // as a duplicate clan name. Any other transport error gets the generic retry
                // message.
                if (!string.IsNullOrEmpty(w.error) && w.error.Contains("400"))
                {
                    error.str = Localization.instance.Get("CreateClanNameExists");
                }
                else
                {
                    error.str = Localization.instance.Get("LogInTroubleRetryBody");
                }
            }
            else
            {
                object jsonResponse = Json.Deserialize(responseText);

                if (jsonResponse is IDictionary)
                {
                    IDictionary dict = jsonResponse as IDictionary;

                    // A ClanId in the body takes precedence over the error code. A code of 400
                    // maps to the name-exists message and any other nonzero code to the generic
                    // one. A code of 0 with no ClanId leaves error.str empty and outClanId
                    // untouched.
                    int errorCode = GetErrorCode(dict);

                    if (dict.Contains("ClanId"))
                    {
                        instance.ClanId = (string)dict["ClanId"];
                        outClanId[0] = instance.ClanId;

                        // Waits one frame at a time, with no time limit, until PubSubManager
                        // reports Initialized. It then creates an open-access pub-sub node for the
                        // clan. clanId already holds the new id, because instance.ClanId was set
                        // just above; for example, ClanId "abc" gives the node
                        // "/Toybots/Clans/abc".
                        while(!newxmpp.PubSubManager.Initialized){ yield return 0; }

                        string nodeStr = "/Toybots/Clans/" + clanId;
                        PubsubConfig config = new PubsubConfig(null, nodeStr, new PriteRen.JID("none@none"));
                        config.eAccessModel = PubsubConfig.ENodeAccessModel.OPEN;

                        PubsubNode node = newxmpp.PubSubManager.CreateNode(nodeStr, config);
                        // InitialClanMessage runs on requester, so it stops if that behaviour's
                        // object is destroyed or deactivated. CreateClan itself finishes without
                        // waiting for the message.
                        requester.StartCoroutine(InitialClanMessage(node));
                    }
                    else if (errorCode == 400)
                    {
                        error.str = Localization.instance.Get("CreateClanNameExists");
                    }
                    else if (errorCode != 0)
                    {
                        error.str = Localization.instance.Get("LogInTroubleRetryBody");
                    }
                } 
                else
                {
                    MonoBehaviour.print("CreateClan: bad response " + responseText);
                    error.str = Localization.instance.Get("LogInTroubleRetryBody");
                }
            }
        }


    }

    /// <summary>
    /// Polls once a second, up to 120 times, for the node to exist, then posts a CREATE message
    /// under DisplayName and GetUberId only if max is still positive. Because of the post-decrement
    /// in the condition, a node that already exists skips the loop with max at 120. A node that
    /// never appears leaves max at -1, and nothing is posted.
    /// </summary>
    static IEnumerator InitialClanMessage(PubsubNode node)
    {
        int max = 120;
        while(!node.exists && max-- > 0){    
            yield return new WaitForSeconds(1f);
        }
        if (max > 0)
        {
            node.PostMessage(DisplayName, GetUberId(), "CREATE", "unused", null);
        }
    }

    /// <summary>
    /// Static shortcut to instance.ClanId. Both names read and write the same value, which the clan
    /// methods use in URLs, request bodies and their in-clan checks.
    /// </summary>
    public static string clanId
    {
        get
        {
            return instance.ClanId;
        }
        set
        {
            instance.ClanId = value;
        }
    }
    
    /// <summary>
    /// GET with the ticket, ActiveOnly and an optional UberId. A null uberId leaves the UberId
    /// parameter out, and concatenating the bool writes "True" or "False". On success the body is
    /// logged and passed to outData.Populate. Transport errors, non-object JSON and parse or
    /// Populate failures are only logged, and unlike FindClans no IsDone flag is set.
    /// </summary>
    public static IEnumerator GetClanMembershipData(MembershipInfoResponse outData, string uberId = null, bool bActiveOnly = false)
    {
        string URL = protocol + host + "/Clan/MembershipInfo?ticket=" + instance.ticket + "&ActiveOnly=" + bActiveOnly;
        if (uberId != null)
        {
            URL += "&UberId=" + uberId;
        }

        if (IsLoggedIn)
        {
            WWW w = new WWW(URL);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            // The inner try catches failures inside Populate, and this outer one catches anything
            // else thrown while parsing. Malformed responses are therefore logged instead of being
            // thrown out of the coroutine.
            try
            {
                if (!w.IsError())
                {
                    object jsonResponse = Json.Deserialize(responseText);
                    MonoBehaviour.print(responseText);
                    if (jsonResponse is IDictionary)
                    {
                        IDictionary dict = jsonResponse as IDictionary;

                        try
                        {
                            outData.Populate(dict);
                        }
                        catch (Exception e)
                        {
                            MonoBehaviour.print("GetClanMembershipData: unable to create outData " + responseText);
                        }
                    }
                    else
                    {
                        MonoBehaviour.print("GetClanMembershipData: bad response " + responseText);
                    }
                }
                else
                {
                    MonoBehaviour.print("GetClanMembershipData http error: " + (w.error ?? w.text));

                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("GetClanMembershipData (failed to parse): " + responseText);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Throws if the player is not logged in, if a clan operation is in progress, or if clanId is
    /// null or empty. Otherwise it posts {"ClanId": ...} built with Json.Serialize. On success
    /// ClanId is emptied, whichever id was passed. An error is only logged and leaves ClanId
    /// unchanged. This method does not raise performingClanOperation itself.
    /// </summary>
    public static IEnumerator LeaveClan(string clanId)
    {
        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");
        }
        if (instance.performingClanOperation)
        {
            throw new Exception("Clan operation in progress");
        }
        if (clanId == null || clanId == string.Empty)
        {
            throw new Exception("Invalid clan ID");
        }

        string URL = protocol + host + "/Clan/Leave";
        Dictionary<string, object> leaveParams = new Dictionary<string, object>();
        leaveParams["ClanId"] = clanId;
        string jsonParams = Json.Serialize(leaveParams);
        Hashtable header = CreatePostHeader(jsonParams.Length);

        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(jsonParams);

        bool bRetry = false;
        int retryCount = 3;

        do
        {
            WWW w = new WWW(URL, postBytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("LeaveClan: " + (w.error ?? w.text));
            }
            else
            {
                instance.ClanId = string.Empty;
            }
        } while (bRetry && retryCount-- > 0);
    }

    /// <summary>
    /// Leaves the current clan. It repeats the checks against instance.ClanId so that they throw in
    /// this coroutine, then runs the string overload on caller as a nested coroutine and waits for
    /// it to finish.
    /// </summary>
    public static IEnumerator LeaveClan(MonoBehaviour caller)
    {
        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");;
        }
        if (instance.performingClanOperation)
        {
            throw new Exception("Clan operation in progress");
        }
        if (instance.ClanId == null || instance.ClanId == string.Empty)
        {
            throw new Exception("Invalid clan ID");
        }


        yield return caller.StartCoroutine(LeaveClan(instance.ClanId));

    }

    /// <summary>
    /// Requests the clan list with a GET whose URL carries the ticket, and hands the parsed object
    /// to response.Populate. Errors are only logged.
    /// </summary>
    public static IEnumerator FindClans(FindResponse response, string searchString, int startIndex)
    {
        string URL = protocol + host + "/Clan/Find?ticket=" + instance.ticket;
        Dictionary<string, object> findParams = new Dictionary<string, object>();
        if (!String.IsNullOrEmpty(searchString))
        {
            findParams["NameStartsWith"] = searchString;
        }
        if (startIndex > 0)
        {
            findParams["StartIndex"] = startIndex;
        }
        string jsonParams = Json.Serialize(findParams);
        Hashtable header = CreatePostHeader(jsonParams.Length);

        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(jsonParams);

        if (IsLoggedIn)
        {
            WWW w = new WWW(URL);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);
            // IsDone is set before parsing, but both happen in the same coroutine step. Code
            // polling IsDone on a later frame therefore sees it only after Populate has run or
            // failed.
            response.IsDone = true;
            try
            {
                if (!w.IsError())
                {
                    object jsonResponse = Json.Deserialize(responseText);

                    if (jsonResponse is IDictionary)
                    {
                        IDictionary dict = jsonResponse as IDictionary;

                        try
                        {
                            response.Populate(dict);
                        }
                        catch (Exception e)
                        {
                            MonoBehaviour.print("FindClans: unable to create outData " + responseText);
                        }
                    }
                    else
                    {
                        MonoBehaviour.print("FindClans: bad response " + responseText);

                    }
                }
                else
                {
                    MonoBehaviour.print("FindClans http error: " + (w.error ?? w.text));

                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("FindClans (failed to parse): " + responseText);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    
    }

    /// <summary>
    /// Asks to join inClanId. It throws if the player is not logged in, if a clan operation is in
    /// progress, or if ClanId is already set. On success ClanId becomes inClanId locally, so the
    /// player counts as in that clan once the server accepts the request.
    /// </summary>
    public static IEnumerator JoinClan(string inClanId)
    {
        string URL = protocol + host + "/Clan/RequestJoin";

        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");;
        }
        if (instance.performingClanOperation)
        {
            throw new Exception("Clan operation in progress");
        }
        if (instance.ClanId != string.Empty)
        {
            throw new Exception("Cannot join clan while in one");
        }
        
        string ClanData = "{ \"ClanId\": \"" + inClanId + "\" }";
        Hashtable header = CreatePostHeader(ClanData.Length);
        
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(ClanData);

        instance.performingClanOperation = true;
        WWW w = new WWW(URL, postBytes, header);
        yield return w;
        
        string responseText;
        ProcessResponseHeaders(w, out responseText);
        
        // The flag is cleared before the result is examined, so it is down on both the success and
        // the error path.
        instance.performingClanOperation = false;
        if (w.IsError())
        {
            MonoBehaviour.print("JoinClan: " + (w.error ?? w.text));

        }
        else
        {
            instance.ClanId = inClanId;
        }
    }

    /// <summary>
    /// Posts the current ClanId to the admin list-joins endpoint and fills response through
    /// Populate. It raises and clears performingClanOperation around the request. IsDone is set
    /// once the response arrives, whatever the outcome.
    /// </summary>
    public static IEnumerator ClanListJoins(ListJoinsResponse response)
    {
        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");
        }
        if (clanId == string.Empty)
        {
            throw new Exception("Not in clan");
        }
        string URL = protocol + host + "/Clan/Admin/ListJoins";
        
        string ClanData = "{ \"ClanId\": \"" + instance.ClanId + "\" }";
        Hashtable header = CreatePostHeader(ClanData.Length);
        
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(ClanData);

        instance.performingClanOperation = true;
        WWW w = new WWW(URL, postBytes, header);
        yield return w;
        
        string responseText;
        ProcessResponseHeaders(w, out responseText);

        response.IsDone = true;
        
        instance.performingClanOperation = false;
        if (w.IsError())
        {
            MonoBehaviour.print("ClanListJoins: " + (w.error ?? w.text));

        }
        else
        {
            try
            {
                object jsonResponse = Json.Deserialize(responseText);

                if (jsonResponse is IDictionary)
                {
                    IDictionary dict = jsonResponse as IDictionary;
                
                    try
                    {
                        response.Populate(dict);
                    }
                    catch (Exception e)
                    {
                        MonoBehaviour.print("FindClans: unable to create outData " + responseText);
                    }
                }
                else
                {
                    MonoBehaviour.print("ClanListJoins: bad response " + responseText);

                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("ClanListJoins (failed to parse): " + responseText);
            }

        }
    }

    /// <summary>
    /// Approves the pending join of joinerUberId into the current clan. The result is only logged,
    /// and no local clan or member data changes.
    /// </summary>
    public static IEnumerator ClanAcceptJoin(string joinerUberId)
    {
        
        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");
        }
        if (clanId == string.Empty)
        {
            throw new Exception("Not in clan");
        }
        string URL = protocol + host + "/Clan/Admin/ApproveJoin";
        
        string ClanData = "{ \"ClanId\": \"" + instance.ClanId + "\", \"UberId\": \"" + joinerUberId + "\" }";
        Hashtable header = CreatePostHeader(ClanData.Length);
        
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(ClanData);

        instance.performingClanOperation = true;
        WWW w = new WWW(URL, postBytes, header);
        yield return w;
        
        string responseText;
        ProcessResponseHeaders(w, out responseText);
        
        instance.performingClanOperation = false;
        if (w.IsError())
        {
            MonoBehaviour.print("ClanListJoins: " + (w.error ?? w.text));

        }
        else
        {
            MonoBehaviour.print("Join accepted");
        }
    }

    /// <summary>
    /// Rejects the pending join of joinerUberId for the current clan. The request has the same
    /// shape as ClanAcceptJoin, and the outcome is only logged.
    /// </summary>
    public static IEnumerator ClanRejectJoin(string joinerUberId)
    {
        
        if (!IsLoggedIn)
        {
            throw new Exception("Not logged in");
        }
        if (clanId == string.Empty)
        {
            throw new Exception("Not in clan");
        }
        string URL = protocol + host + "/Clan/Admin/RejectJoin";
        
        string ClanData = "{ \"ClanId\": \"" + instance.ClanId + "\", \"UberId\": \"" + joinerUberId + "\" }";
        Hashtable header = CreatePostHeader(ClanData.Length);
        
        System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        byte[] postBytes = encoding.GetBytes(ClanData);

        instance.performingClanOperation = true;
        WWW w = new WWW(URL, postBytes, header);
        yield return w;
        
        string responseText;
        ProcessResponseHeaders(w, out responseText);
        
        instance.performingClanOperation = false;
        if (w.IsError())
        {
            MonoBehaviour.print("ClanRejectJoin: " + (w.error ?? w.text));
            
        }
        else
        {
            MonoBehaviour.print("rejection OK");
        }
    }

    /// <summary>
    /// GET by clan id with the ticket. outData.IsDone is set as soon as the response arrives.
    /// Within this class, this is the only place MyClanData is assigned, and SetMOTD, ClanKick and
    /// ClanBan later modify that cache. A failed Populate logs the exception message and skips the
    /// caching.
    /// </summary>
    public static IEnumerator GetClanDetails(ClanData outData, string clanIdParam)
    {
        string URL = protocol + host + "/Clan/Details?ClanId=" + clanIdParam + "&ticket=" + instance.ticket;

        if (IsLoggedIn)
        {
            WWW w = new WWW(URL);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);
            outData.IsDone = true;
            try
            {
                if (!w.IsError())
                {
                    object jsonResponse = Json.Deserialize(responseText);

                    if (jsonResponse is IDictionary)
                    {
                        IDictionary dict = jsonResponse as IDictionary;

                        try
                        {
                            outData.Populate(dict);
                            // When the requested clan is the player's current one, the populated
                            // outData object itself becomes instance.MyClanData. The comparison
                            // uses the clan id current at the time the response arrives.
                            if (clanIdParam == clanId)
                            {
                                instance.MyClanData = outData;
                            }
                            MonoBehaviour.print("clan details: " + responseText);
                        }
                        catch (Exception e)
                        {
                            MonoBehaviour.print("GetClanDetails: unable to create outData " + responseText);
                            MonoBehaviour.print(e.Message);
                        }
                    }
                    else
                    {
                        MonoBehaviour.print("GetClanDetails: bad response " + responseText);

                    }
                }
                else
                {
                    MonoBehaviour.print("GetClanDetails http error: " + (w.error ?? w.text));

                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("GetClanDetails (failed to parse): " + responseText);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Posts the new message of the day for inClanId, with the body built by Json.Serialize. On
    /// success, if inClanId is the current clan, the cached MyClanData.MOTD is updated to match.
    /// For other clans nothing local changes.
    /// </summary>
    public static IEnumerator SetMOTD(string newMOTD, string inClanId)
    {
        string URL = protocol + host + "/Clan/Admin/SetMOTD";

        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", inClanId},
                {"MOTD", newMOTD}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);

            WWW w = new WWW(URL, postBytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("Error setting MOTD");
            }
            else if (inClanId == clanId)
            {
                instance.MyClanData.MOTD = newMOTD;
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Sets rank for memberData.uberId in the current clan. On success the rank is written into
    /// memberData itself, which is the cached member when the caller took it from
    /// MyClanData.members.
    /// </summary>
    public static IEnumerator ClanSetRank(ClanData.ClanMemberData memberData, string rank)
    {
        string URL = protocol + host + "/Clan/Admin/SetRank";

        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", clanId},
                {"UberId", memberData.uberId},
                {"Rank", rank}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);

            WWW w = new WWW(URL, postBytes, header);
            yield return w;

            string responseText;
            ProcessResponseHeaders(w, out responseText);

            if (w.IsError())
            {
                MonoBehaviour.print("Error setting rank");
            }
            else
            {
                memberData.rank = rank;
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Kicks memberData.uberId from the current clan with a reason. On success it removes
    /// memberData from the cached MyClanData.members. Pass an entry taken from that collection so
    /// that the removal reaches the cache.
    /// </summary>
    public static IEnumerator ClanKick(ClanData.ClanMemberData memberData, string reason)
    {
        string URL = protocol + host + "/Clan/Admin/Kick";
        
        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", clanId},
                {"UberId", memberData.uberId},
                {"Reason", reason}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);
            
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);
            
            WWW w = new WWW(URL, postBytes, header);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if (w.IsError())
            {
                MonoBehaviour.print("Error kicking player");
            }
            else
            {
                instance.MyClanData.members.Remove(memberData);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Same request shape as ClanKick, sent to the Ban endpoint. On success the member is likewise
    /// removed from the cached MyClanData.members.
    /// </summary>
    public static IEnumerator ClanBan(ClanData.ClanMemberData memberData, string reason)
    {
        string URL = protocol + host + "/Clan/Admin/Ban";
        
        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", clanId},
                {"UberId", memberData.uberId},
                {"Reason", reason}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);
            
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);
            
            WWW w = new WWW(URL, postBytes, header);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if (w.IsError())
            {
                MonoBehaviour.print("Error banning player");
            }
            else
            {
                instance.MyClanData.members.Remove(memberData);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    
    /// <summary>
    /// Invites uberId to the current clan. Only a failure is logged, and no local state changes.
    /// </summary>
    public static IEnumerator ClanInvite(string uberId)
    {
        string URL = protocol + host + "/Clan/Admin/Invite";
        
        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", clanId},
                {"UberId", uberId}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);
            
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);
            
            WWW w = new WWW(URL, postBytes, header);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if (w.IsError())
            {
                MonoBehaviour.print("Error inviting player");
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Sends memberData.LanritroId as the UberId to unban. On success it removes memberData from
    /// banList.Banlist, the list the caller passed in, such as one filled by GetBanlist.
    /// </summary>
    public static IEnumerator ClanUnban(BanList.BannedMember memberData, BanList banList)
    {
        string URL = protocol + host + "/Clan/Admin/Unban";
        
        if (IsLoggedIn)
        {
            string jsonText = Json.Serialize(new Dictionary<string, string>{
                {"ClanId", clanId},
                {"UberId", memberData.LanritroId}
            });
            Hashtable header = CreatePostHeader(jsonText.Length);
            
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] postBytes = encoding.GetBytes(jsonText);
            
            WWW w = new WWW(URL, postBytes, header);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if (w.IsError())
            {
                MonoBehaviour.print("Error unbanning player");
            }
            else
            {
                banList.Banlist.Remove(memberData);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// GET of the current clan's ban list. outList.IsDone is set once the response arrives, before
    /// parsing in the same step. Populate fills the list, and its failures log both the body and
    /// the exception message.
    /// </summary>
    public static IEnumerator GetBanlist(BanList outList)
    {
        string URL = protocol + host + "/Clan/Admin/Banlist?ClanId=" + clanId + "&ticket=" + instance.ticket;
        
        if (IsLoggedIn)
        {
            WWW w = new WWW(URL);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            outList.IsDone = true;
            try
            {
                if (!w.IsError())
                {
                    object jsonResponse = Json.Deserialize(responseText);
                    
                    if (jsonResponse is IDictionary)
                    {
                        IDictionary dict = jsonResponse as IDictionary;
                        
                        try
                        {
                            outList.Populate(dict);
                            MonoBehaviour.print("banlist: " + responseText);
                        }
                        catch (Exception e)
                        {
                            MonoBehaviour.print("GetBanlist: unable to create outData " + responseText);
                            MonoBehaviour.print(e.Message);
                        }
                    }
                    else
                    {
                        MonoBehaviour.print("GetBanlist: bad response " + responseText);
                        
                    }
                }
                else
                {
                    MonoBehaviour.print("GetBanlist http error: " + (w.error ?? w.text));
                    
                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("GetBanlist (failed to parse): " + responseText);
            }
        }
        else
        {
            throw new Exception("Not logged in");
        }
    }

    /// <summary>
    /// Headers shared by the JSON POSTs. The declared charset matches the ASCIIEncoding the callers
    /// use for bodies. The auth ticket and Device-Identifier are added only when a ticket exists,
    /// so without one the request goes out unauthenticated instead of failing here. Unlike
    /// SaveGame, no Content-Encoding is set and bodies travel uncompressed.
    /// </summary>
    private static Hashtable CreatePostHeader(int length)
    {
        Hashtable header = new Hashtable();
        
        header.Add("Content-Type", "application/json; charset=us-ascii");
        if (!String.IsNullOrEmpty(instance.ticket))
        {
            header.Add("x-authorization", instance.ticket);
        }
        if (!String.IsNullOrEmpty(instance.ticket))
        {
            header.Add("Device-Identifier", instance.DeviceId);                     //must match identifier used on token grant
        }
        header.Add("Accept-Encoding", "gzip");
        
        return header;
    }

    /// <summary>
    /// Stores callbackObject for ProcessGameCenterAuth, then starts Social.localUser
    /// authentication, which reports back through that method.
    /// </summary>
    public static void StartGameCenterLogin(GameObject callbackObject)
    {
        instance.GameCenterCallbackObject = callbackObject;
        Social.localUser.Authenticate(instance.ProcessGameCenterAuth);
    }

    /// <summary>
    /// A GooglePlayNoLogin value of 1 skips silent sign-in and sets bFailedSilentAuth, so any later
    /// OnGPGAuthFailed only records the pref and does not escalate. Otherwise it clears the flag
    /// and tries silent sign-in, whose first failure leads OnGPGAuthFailed to start interactive
    /// sign-in.
    /// </summary>
    public static void StartGooglePlayGamesLogin()
    {
        if (PlayerPrefs.GetInt("GooglePlayNoLogin", 0) == 1)
        {
            bFailedSilentAuth = true;
        }
        else
        {
            Debug.Log("GPG silent auth attempt " + PlayerPrefs.GetInt("GooglePlayNoLogin", 0));
            bFailedSilentAuth = false;
            PlayGameServices.attemptSilentAuthentication();
        }
    }

    /// <summary>
    /// Signs out and saves GooglePlayNoLogin as 1, so the next StartGooglePlayGamesLogin skips
    /// silent sign-in. It then raises GooglePlaySignoutEvent if anything subscribes.
    /// </summary>
    public static void SignOutGooglePlayGames()
    {
        Debug.Log("GPG sign out request");

        PlayGameServices.signOut();
        PlayerPrefs.SetInt("GooglePlayNoLogin", 1);
        PlayerPrefs.Save();

        Debug.Log("Set PlayerPrefs " + PlayerPrefs.GetInt("GooglePlayNoLogin", 0));

        if (null != GooglePlaySignoutEvent) { GooglePlaySignoutEvent(); }
    }

    /// <summary>
    /// On a successful sign-in, resets GooglePlayNoLogin to 0 and saves it, so the next
    /// StartGooglePlayGamesLogin tries silent sign-in again.
    /// </summary>
    private void OnGPGAuthSucceeded(string user_id)
    {
        Debug.Log("GPG auth succeeded");
        PlayerPrefs.SetInt("GooglePlayNoLogin", 0);
        PlayerPrefs.Save();

        Debug.Log("Clear PlayerPrefs " + PlayerPrefs.GetInt("GooglePlayNoLogin", 0));
    }

    /// <summary>
    /// Failure handling has two stages. The first failure after a silent attempt sets
    /// bFailedSilentAuth and starts interactive sign-in. A failure with the flag already set stores
    /// GooglePlayNoLogin as 1, so later starts skip silent sign-in.
    /// </summary>
    private void OnGPGAuthFailed(string reason)
    {
        Debug.Log("GPG auth failed: " + reason);
        if (!bFailedSilentAuth)
        {
            bFailedSilentAuth = true;
            PlayGameServices.authenticate();
        }
        else
        {
            PlayerPrefs.SetInt("GooglePlayNoLogin", 1);
        }
    }

    /// <summary>
    /// Broadcasts GameCenterLoginFinished with the result to the stored object and all its
    /// children. On success it starts the friends fetch and the registration of localUser.id on
    /// MainCoroutineHost, so they do not run on the callback object.
    /// </summary>
    private void ProcessGameCenterAuth(bool bSucceeded)
    {
        if (GameCenterCallbackObject != null)
        {
            GameCenterCallbackObject.BroadcastMessage("GameCenterLoginFinished", bSucceeded);
        }
        if (bSucceeded)
        {
            MainCoroutineHost.StartCoroutine(GetGameCenterFriends());
            MainCoroutineHost.StartCoroutine(RegisterGamecenterId(Social.localUser.id));
            MonoBehaviour.print("GameCenter ID " + Social.localUser.id);
        }
    }

#region Facebook methods

    /// <summary>
    /// Starts fb.FacebookLogout as a coroutine on MainCoroutineHost and returns at once, without
    /// waiting for it.
    /// </summary>
    public static void FacebookLogout()
    {
        instance.MainCoroutineHost.StartCoroutine(fb.FacebookLogout());
    }

    /// <summary>
    /// Stores the callback's GameObject and runs FacebookLoginImpl on the callback behaviour
    /// itself. The login coroutine therefore stops if that behaviour's object is destroyed or
    /// deactivated.
    /// </summary>
    public static void StartFacebookLogin(MonoBehaviour callbackObject)
    {
        instance.FacebookCallbackObject = callbackObject.gameObject;
        callbackObject.StartCoroutine(instance.FacebookLoginImpl(callbackObject));
    }

#endregion
}
