/*
 * Coroutines for the client side of player-versus-player attacks, loading and saving player data,
 * shields, and recovering a lost session, all against HTTP endpoints built from protocol and host.
 * Each one sends a request with Unity's WWW, passes the reply through ProcessResponseHeaders and
 * reads the JSON with MiniJSON. Most of them retry a few times, two seconds apart, after transport
 * errors. The active attack lives in instance.CurrentAttackClosestMatchingPlayerResult:
 * AttackPlayer fills it, ExtendAttack and the target-data calls read its AttackId, and EndAttack
 * clears it. A SESSIONTICKET_FAILED error code sends callers into RecoverSession, which lets one
 * recovery run at a time and shares its outcome through instance fields. RecoverSession also
 * checks saved Timestamp values against the queue that UpdateCurrentPlayerData fills to decide
 * whether play may resume.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public partial class UberNet
{
    /// <summary>
    /// Starts an attack on targetUberId only when no attack is current and a session exists;
    /// otherwise it returns at once and leaves result untouched. Storing result as the current
    /// attack before the request goes out makes a second call during the request do nothing. On
    /// success it fills AttackId, TargetUberId, the optional DisplayName and Expires, then starts
    /// AutoExtendAttack on the main coroutine host.
    /// </summary>
    public static IEnumerator AttackPlayer(string targetUberId, AttackClosestMatchingPlayerResult result)
    {
        if(instance.CurrentAttackClosestMatchingPlayerResult == null && HasSession) {
            instance.CurrentAttackClosestMatchingPlayerResult = result;
            // Blanked so the catch below can tell whether the server ever handed back an attack
            // id.
            result.AttackId = string.Empty;
            result.TargetUberId = string.Empty;
            
            string URL = protocol + host + "/ToyRush/AttackPlayer?SessionTicket=" + instance.toyRushSessionTicket + "&TargetUberId=" + targetUberId;
            WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            // On a transport error the attack slot is released so a later call can try again;
            // there is no retry here.
            if(WWWExt.IsError(w)) {
                MonoBehaviour.print("AttackPlayer protocol error: " + (w.error ?? w.text));
                instance.CurrentAttackClosestMatchingPlayerResult = null;
                
                PutEventExternal("AttackError.HTTP." + (w.error ?? w.text));
            } else {
                try {
                    IDictionary dict = Json.Deserialize(responseText) as IDictionary;
                    // Both ids must be present to count as a started attack; any other reply is
                    // handled as an error code.
                    if(dict.Contains("AttackId") && dict.Contains("TargetUberId")) {
                        result.AttackId = (string)dict["AttackId"];
                        result.TargetUberId = (string)dict["TargetUberId"];
                        if(dict.Contains("TargetDisplayName")) {
                            result.DisplayName = (string)dict["TargetDisplayName"];
                        }
                        // If Expires is missing or cannot be parsed, the exception lands in the
                        // catch after AttackId was already set, so the catch ends that attack on
                        // the server rather than leaving it open.
                        string expireStr = (string)dict["Expires"];
                        // Every '.' is turned into a space before DateTime.Parse; the same rewrite
                        // is applied wherever Expires is read in this file.
                        expireStr = expireStr.Replace(".", " ");
                        result.Expires = DateTime.Parse(expireStr);
                        instance.MainCoroutineHost.StartCoroutine(AutoExtendAttack());
                    } else {
                        // The slot is released, then the error code, which is 0 when the reply has
                        // none, goes to HandleAttackError.
                        instance.CurrentAttackClosestMatchingPlayerResult = null;
                        
                        // Read error ID
                        int errorCode = GetErrorCode(dict);
                        instance.HandleAttackError(errorCode);
                    }
                } catch(Exception e) {
                    Debug.LogException(e);
                    //Make sure the attack id we got back was valid.
                    if(result.AttackId != null && result.AttackId != string.Empty) {
                        // A non-empty AttackId means the server opened the attack, so EndAttack
                        // closes it; EndAttack also clears the current attack.
                        instance.MainCoroutineHost.StartCoroutine(EndAttack());
                    } else {
                        instance.CurrentAttackClosestMatchingPlayerResult = null;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Pushes the current attack's expiry forward on the server. Only transport errors are retried:
    /// the tail test runs FailCount-- &gt; 0 from 3, so at most four requests go out, two seconds
    /// apart. A reply without Expires is only logged.
    /// </summary>
    public static IEnumerator ExtendAttack()
    {
        if(HasSession && instance.CurrentAttackClosestMatchingPlayerResult != null) {
            int FailCount = 3;
            // The AttackId is read once here, so every retry extends the same attack even if the
            // current attack changes in the meantime.
            string URL = protocol + host + "/ToyRush/ExtendAttack?SessionTicket=" + instance.toyRushSessionTicket + "&AttackId=" + instance.CurrentAttackClosestMatchingPlayerResult.AttackId;
            bool bRetry = false;
            do {
                bRetry = false;
                WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
                yield return w;
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    MonoBehaviour.print("ExtendAttack protocol error: " + (w.error ?? w.text));
                    bRetry = true;

                    yield return new WaitForSeconds(2);
                } else {
                    try {
                        IDictionary dict = Json.Deserialize(responseText) as IDictionary;
                        if(dict.Contains("Expires")) {
                            string expireStr = (string)dict["Expires"];
                            expireStr = expireStr.Replace(".", " ");
                            // Checked again because the current attack may have been cleared while
                            // the request was in flight.
                            if(instance.CurrentAttackClosestMatchingPlayerResult != null) {
                                instance.CurrentAttackClosestMatchingPlayerResult.Expires = DateTime.Parse(expireStr);
                            }
                        } else {
                            Debug.Log("ExtendAttack data incorrect " + responseText);
                        }
                        
                        // Read error ID
                        int errorCode = GetErrorCode(dict);
                        var attackData = new BoolWrapper();
                        // Codes other than the two below leave bRetry false, so any reply that
                        // parses ends the loop.
                        switch(errorCode) {
                        case (int)STATUS.SESSIONTICKET_FAILED:
                            // Recovery is started without being awaited, and the attack is aborted
                            // through a message to the AttackingPlayer object.
                            instance.MainCoroutineHost.StartCoroutine(UberNet.RecoverSession(instance.MainCoroutineHost, attackData));
                            GameObject.Find("AttackingPlayer").SendMessage("AbortAttack");
                            bRetry = false;
                        break;
                            
                        case (int)STATUS.INVALID_ATTACK_ID: 
                            //Attack expired... stop retrying and abort it (might already be dead, but let's do a send message to be sure.
                            GameObject.Find("AttackingPlayer").SendMessage("AbortAttack");
                            // Clearing the current attack here means a later EndAttack does
                            // nothing for it, since EndAttack requires a current attack.
                            instance.CurrentAttackClosestMatchingPlayerResult = null;
                            bRetry = false;
                        break;
                        }
                        
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }
            } while(FailCount-- > 0 && bRetry);
            
            // bRetry is still true only when the last pass was a transport error, that is, when
            // all four tries failed.
            if (bRetry)
            {
                Debug.LogWarning("ExtendAttack Failed: Giving up");
            }
            
            // Cleared only when the guard at the top passed; a call with no session or no current
            // attack leaves the flag as it was.
            UberNet.ExtendSessionInProgress = false;
        }
    }
    
    /// <summary>
    /// Closes the current attack on the server. The body of the reply is ignored; only transport
    /// errors cause a retry.
    /// </summary>
    public static IEnumerator EndAttack()
    {
        if(instance.CurrentAttackClosestMatchingPlayerResult != null && HasSession) {
            // The URL is built first because it needs the AttackId that the next line discards.
            string URL = protocol + host + "/ToyRush/EndAttack?SessionTicket=" + instance.toyRushSessionTicket + "&AttackId=" + instance.CurrentAttackClosestMatchingPlayerResult.AttackId;
                    
            // Clearing before the request means the game sees no attack at once, and AttackPlayer
            // can start a new one while this request is still retrying.
            instance.CurrentAttackClosestMatchingPlayerResult = null;
            
            int FailCount = 3;
            bool bRetry = false;
            do {
                bRetry = false;
                WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
                yield return w;
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    bRetry = true;
                    MonoBehaviour.print("EndAttack protocol error: " + (w.error ?? w.text));
                    yield return new WaitForSeconds(2);
                }
                
                // Success leaves the loop here. Otherwise the tail test, FailCount-- >= 0 starting
                // from 3, passes for 3, 2, 1 and 0, so at most five requests go out.
                if(!bRetry) {
                    break;
                }
            } while(FailCount-- >= 0);
        }
    }
    
    /// <summary>
    /// Fills keys with the names of the user's custom data keys from the GameClient endpoint, using
    /// ticket rather than the session ticket and a plain GET. Up to four tries are made on
    /// transport errors, two seconds apart.
    /// </summary>
    IEnumerator GenerateDefaultKeyList(List<string> keys)
    {
        int FailCount = 3;
        string URL = protocol + host + "/GameClient/UserCustomDataKeys?ticket=" + ticket;
        bool bRetry;
        do {
            bRetry = false;
            WWW w = new WWW(URL);
            yield return w;
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if(WWWExt.IsError(w)) {
                MonoBehaviour.print("GenerateDefaultKeyList protocol error: " + (w.error ?? w.text));
                bRetry = true;

                yield return new WaitForSeconds(2);
            } else {
                try {
                    IDictionary dict = Json.Deserialize(responseText) as IDictionary;
                    IList keyList = dict["Keys"] as IList;
                    // Non-string entries are skipped. A null dict or a missing Keys list throws,
                    // and the catch handles it.
                    for(int i = 0; i < keyList.Count; ++i) {
                        string key = keyList[i] as string;
                        if(key != null) {
                            if(key.Contains("Replay_")) // Skips just "Replay_#", which is replay data.
                                continue;
                            keys.Add(key);
                        }
                    }
                } catch(Exception e) {
                    Debug.LogException(e);
                    // A parse failure empties the whole list, including any entries the caller put
                    // in before the call, and is not retried.
                    keys.Clear();
                }
            }
        } while(FailCount-- > 0 && bRetry);
    }
    
    /// <summary>
    /// Loads the signed-in player's save data into gameData.SaveData. session defaults to the
    /// current ticket. An empty ticket first runs BeginSession and takes the ticket it leaves
    /// behind; if that is still null or empty, nothing is requested and gameData is not touched.
    /// </summary>
    public static IEnumerator GetCurrentPlayerData(MonoBehaviour requester, LoadedGameData gameData, string session = null, List<string> keys = null,
        IList<string> excludeKeys = null)
    {
        if(session == null) {
            session = instance.toyRushSessionTicket;
        }
        if(session == string.Empty) {
            yield return requester.StartCoroutine(BeginSession(requester));
            session = instance.toyRushSessionTicket;
        }
        if(session != null && session != string.Empty) {
            // When the caller names neither keys to fetch nor keys to skip, DefaultExcludeKeys is
            // sent. When keys is given, excludeKeys stays null unless the caller passed it too.
            if(keys == null && excludeKeys == null) {
                excludeKeys = instance.DefaultExcludeKeys;
            }
            int FailCount = 3;
            string URL = protocol + host + "/ToyRush/GetCurrentPlayerData?SessionTicket=" + session;
            bool bRetry;
            do {
                bRetry = false;
                Dictionary<string, object> requestParams = new Dictionary<string, object>();
                // Empty lists are left out of the request, so an empty keys list with no
                // exclusions posts an empty JSON object.
                if(keys != null && keys.Count > 0) {
                    requestParams["Keys"] = keys;
                }
                if(excludeKeys != null && excludeKeys.Count > 0) {
                    requestParams["ExcludeKeys"] = excludeKeys;
                }
                string requestData = Json.Serialize(requestParams);
                // The header length is the string length, which matches the byte count because
                // ASCIIEncoding writes one byte per character; characters outside ASCII become
                // '?'.
                Hashtable header = CreatePostHeader(requestData.Length);
            
                System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();  
                byte[] post = encoding.GetBytes(requestData);  
                WWW w = new WWW(URL, post, header);
                yield return w;
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    MonoBehaviour.print("GetCurrentPlayerData protocol error: " + (w.error ?? w.text));

                    // bFailed is raised on every transport error, so after four failed tries it
                    // stays true for the caller.
                    gameData.bFailed = true;
                    bRetry = true;
                    
                    yield return new WaitForSeconds(2);
                } else {
                    // Any non-error reply is stored as-is; its JSON is not checked here.
                    gameData.SaveData = responseText;
                    gameData.bFailed = false;
                }
            } while(FailCount-- > 0 && bRetry);
        }
    }
    
    /// <summary>
    /// Fetches the attacked player's data while an attack is running, leaving out
    /// DefaultExcludeKeys. Transport errors are retried up to four requests in total. A reply is
    /// accepted only if its text contains the quoted key name BuildingInstances.
    /// </summary>
    public static IEnumerator GetAttackTargetData(LoadedGameData gameData)
    {
        if(HasSession && IsAttacking) {
            string URL = protocol + host + "/ToyRush/GetAttackTargetData?SessionTicket=" + instance.toyRushSessionTicket + "&AttackId=" + instance.CurrentAttackClosestMatchingPlayerResult.AttackId;
            
            int FailCount = 3;
            bool bRetry = false;
            do {
                bRetry = false;
                    
                var requestParams = new Dictionary<string, object>();
                requestParams["ExcludeKeys"] = instance.DefaultExcludeKeys;
                var requestData = Json.Serialize(requestParams);
                Hashtable header = CreatePostHeader(requestData.Length);
            
                var encoding = new ASCIIEncoding();   
                byte[] formData = encoding.GetBytes(requestData);   
                WWW w = new WWW(URL, formData, header); 
                yield return w;
                
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    MonoBehaviour.print("GetAttackTargetData protocol error: " + (w.error ?? w.text));
                    bRetry = true;
                    
                    gameData.bFailed = true;
                    yield return new WaitForSeconds(2);
                } else {
                    MonoBehaviour.print(responseText);
                    // A reply without building data is taken as an unusable target. A shield of
                    // default length is put on the target (seconds -1, so no duration is sent),
                    // the load is marked failed, and there is no retry.
                    if(!responseText.Contains("\"BuildingInstances\"")) {
                        bRetry = false;
                        instance.MainCoroutineHost.StartCoroutine(AddShield(-1, instance.CurrentAttackClosestMatchingPlayerResult.TargetUberId));
                        gameData.bFailed = true;
                    } else {
                        gameData.SaveData = responseText;
                        gameData.bFailed = false;
                    }
                }
            } while(FailCount-- > 0 && bRetry);
        }
    }
    
    /// <summary>
    /// Loads another player's data by obsUberId in a single request with no retry. A non-null keys
    /// list, even an empty one, is sent as Keys; otherwise DefaultExcludeKeys is sent as
    /// ExcludeKeys. With no session it returns without touching gameData.
    /// </summary>
    public static IEnumerator GetObservedPlayerData(string obsUberId, LoadedGameData gameData, IList<string> keys = null)
    {
        if(HasSession) {
            string URL = protocol + host + "/ToyRush/GetObservedPlayerData?PlayerUberId=" + obsUberId + "&SessionTicket=" + instance.toyRushSessionTicket;
            
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            if(keys != null) {
                requestParams["Keys"] = keys;
            } else {
                requestParams["ExcludeKeys"] = instance.DefaultExcludeKeys;
            }
            string requestData = Json.Serialize(requestParams);
            Hashtable header = CreatePostHeader(requestData.Length);
            
            var encoding = new ASCIIEncoding();   
            byte[] formData = encoding.GetBytes(requestData);   
            WWW w = new WWW(URL, formData, header);
            yield return w;
            
            string responseText;
            ProcessResponseHeaders(w, out responseText);
            
            if(WWWExt.IsError(w)) {
                MonoBehaviour.print("GetObservedPlayerData protocol error: " + (w.error ?? w.text));
                gameData.bFailed = true;
            } else {
                gameData.SaveData = responseText;
                gameData.bFailed = false;
            }
        }
    }

    /// <summary>
    /// Adds the TK and BC amounts of from onto to and ignores all other keys. Both dictionaries
    /// must hold both keys, or the indexer throws KeyNotFoundException. Example: to TK 100 plus
    /// from TK 5 leaves to TK 105.
    /// </summary>
    private static void ReapplyCurrencyDeltas(Dictionary<string, int> to, Dictionary<string, int> from)
    {
        to["TK"] += from["TK"];
        to["BC"] += from["BC"];
    }
    
    /// <summary>
    /// Queues a timestamp string that RecoverSession will accept as a known save. Unlike the queue
    /// handling in UpdateCurrentPlayerData, nothing is trimmed here.
    /// </summary>
    public static void AddTimestampStr(string str)
    {
        instance.timestampStrs.Enqueue(str);
    }
    
    /// <summary>
    /// Saves saveData as the current player's data and keeps retrying until the server answers or a
    /// newer save makes this one obsolete. LatestSaveData holds the data being saved.
    /// performingSaveCount goes up for this save and back down when the coroutine ends or throws.
    /// </summary>
    public static IEnumerator UpdateCurrentPlayerData(string saveData, string timestampStr = null)
    {
        if(HasSession) {
            LatestSaveData = saveData;
            
            bool bSucceeded = false;
            // The body and header are built once and reused on every retry. Only the URL is
            // rebuilt, so a ticket replaced by session recovery is picked up.
            Hashtable header = CreatePostHeader(LatestSaveData.Length);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();   
            byte[] post = encoding.GetBytes(LatestSaveData);   
            performingSaveCount++;
            // Each save takes the next index. Example: this save gets 5 and a later save gets 6;
            // this one stops retrying at its next transport error because 6 no longer equals 5.
            int mySaveIndex = ++instance.currentSaveIndex;
            
            // There is no retry limit. Only a server reply, obsolescence or a failed recovery ends
            // the loop.
            while(!bSucceeded) {
                string URL = protocol + host + "/ToyRush/UpdateCurrentPlayerData?SessionTicket=" + instance.toyRushSessionTicket;
                WWW w = new WWW(URL, post, header);
                yield return w;
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    MonoBehaviour.print("UpdateCurrentPlayerData protocol error " + (w.error ?? w.text));
                    yield return new WaitForSeconds(2);
                    //Check if we are obsolete
                    if(instance.currentSaveIndex != mySaveIndex) {
                        bSucceeded = true;
                    }
                } else {
                    int errorCode = 0;
                    // An empty reply counts as error code 0.
                    if(responseText != string.Empty) {
                        var deserialized = Json.Deserialize(responseText);
                        errorCode = GetErrorCode(deserialized);
                    }
                    var attackData = new BoolWrapper();
                    var criticalFailure = new BoolWrapper();
                    
                    // Only a failed session ticket is handled here; any other code falls through
                    // and the save counts as complete.
                    switch(errorCode) {
                    case (int)STATUS.SESSIONTICKET_FAILED:
                        // This recovery is awaited so that the retry uses the ticket it restores.
                        yield return instance.MainCoroutineHost.StartCoroutine(UberNet.RecoverSession(instance.MainCoroutineHost, attackData, criticalFailure));
                        // If recovery found pending attack data or failed outright, the save is
                        // abandoned: saveSucceeded is cleared and the exception ends the
                        // coroutine.
                        if(attackData.val || criticalFailure.val) {
                            performingSaveCount--;
                            UberNet.saveSucceeded = false;
                            throw new Exception("Could not save: Session recovery failed!");
                        }
                        continue;//ok we got the session back, try the save again
                    }
                 
                    MonoBehaviour.print("Save complete " + performingSaveCount);
                    bSucceeded = true;
                    // The timestamp is recorded only after the server accepted the save, so
                    // RecoverSession later treats a saved Timestamp with that value as known.
                    if(timestampStr != null) {
                        instance.timestampStrs.Enqueue(timestampStr);
                    }
                    // Only one entry is dropped per save, which holds the queue near ten items;
                    // entries added through AddTimestampStr can push it past that.
                    if(instance.timestampStrs.Count > 10) {
                        instance.timestampStrs.Dequeue();
                    }
                }
            }
            performingSaveCount--;
        }
    }
    
    /// <summary>
    /// Returns the ErrorCode field of a JSON object, or 0 when val is not a dictionary or has no
    /// such field. The double cast needs the value boxed as a long, which is how MiniJSON returns
    /// whole numbers; any other type makes the cast throw.
    /// </summary>
    static int GetErrorCode(object val)
    {
        IDictionary dict = val as IDictionary;
        if(dict != null && dict.Contains("ErrorCode")) {
            return (int)(long)dict["ErrorCode"];
        }
        return 0;
    }
    
    /// <summary>
    /// Uploads srcData into the attacked player's data while an attack is current. srcData is
    /// inserted raw as the value of Data, so it must already be valid JSON; for example, {"A":1} is
    /// sent as { "Data": {"A":1} }.
    /// </summary>
    public static IEnumerator UpdateAttackTargetData(string srcData)
    {
        if(HasSession && instance.CurrentAttackClosestMatchingPlayerResult != null) {
        //do NOT blow away old format 3rdParty_slot_# lines in the data you are writing to. they must be removed manually.
        //This is done to prevent INSTANT CORRUPTION of the attacked player's base in case of a production bug
            string data = "{ \"Data\": " + srcData + " }";
            string URL = protocol + host + "/ToyRush/UpdateAttackTargetData?SessionTicket=" + instance.toyRushSessionTicket + "&AttackId=" + instance.CurrentAttackClosestMatchingPlayerResult.AttackId;
            
            Hashtable header = CreatePostHeader(data.Length);
            // The body is gzipped once below, outside the loop, so every retry posts the same
            // compressed bytes.
            header.Add("Content-Encoding", "gzip");
            
            var encoding = new ASCIIEncoding();   
            byte[] formData = encoding.GetBytes(data);   
            formData = GzipBytes(formData);

            int FailCount = 3;
            bool bRetry;
            do {
                bRetry = false;
                WWW w = new WWW(URL, formData, header); 
                yield return w;
                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    bRetry = true;
                    MonoBehaviour.print("UpdateAttackTargetData protocol error");
                    yield return new WaitForSeconds(2);
                } else {
                    // A reply that is not JSON is ignored and treated as code 0, which ends the
                    // loop without a retry.
                    int errorCode = 0;
                    try {
                        var deserialized = Json.Deserialize(responseText);
                        errorCode = GetErrorCode(deserialized);
                    } catch(System.Exception) {
                        
                    }
                    var attackData = new BoolWrapper();
                    switch(errorCode) {
                    case (int)STATUS.SESSIONTICKET_FAILED:
                        // Recovery is started without being awaited, and the attack is aborted
                        // rather than retried.
                        instance.MainCoroutineHost.StartCoroutine(RecoverSession(instance.MainCoroutineHost, attackData));

                        GameObject.Find("AttackingPlayer").SendMessage("AbortAttack");
                        bRetry = false;
                    break;

                    case (int)STATUS.INVALID_ATTACK_ID:
                        GameObject.Find("AttackingPlayer").SendMessage("AbortAttack");
                        // The exception ends this coroutine after the abort message, and the
                        // update is not retried.
                        throw new Exception("Could not update attack data: Attack ID is invalid!");
                    }
                }
            } while(FailCount-- > 0 && bRetry);
        }
    }
    
    /// <summary>
    /// Uploads the final target data and then ends the attack. The order matters: EndAttack clears
    /// the current attack, and UpdateAttackTargetData does nothing without one. A null saveData
    /// skips the upload.
    /// </summary>
    public static IEnumerator FinalizeAttack(MonoBehaviour requester, string saveData)
    {
        if(saveData != null) {
            yield return requester.StartCoroutine(UpdateAttackTargetData(saveData));
        }
        yield return requester.StartCoroutine(EndAttack());
    }
    
    /// <summary>
    /// Brings the client back after idling. It returns early when there is no session and bForce is
    /// not set, or when the client version check fails. It starts a friends fetch without waiting
    /// for it and refreshes user info in NORMAL mode. It then tries ExtendSession and falls back to
    /// RecoverSession if extension fails.
    /// </summary>
    public static IEnumerator RecoverFromIdle(bool bForce)
    {
        //being forced into an uninitialized state, this usually happens because we are just idling in the game menu
        if(!HasSession && !bForce) 
        {
            yield break;
        }
        
        //no point in recovering if the client is broken
        var versionOk = new BoolWrapper();
        yield return instance.MainCoroutineHost.StartCoroutine(CheckDesiredClientVersion(versionOk));
        if(!versionOk.val)
        {
            yield break;
        }
        
        instance.MainCoroutineHost.StartCoroutine (instance.GetGameCenterFriends());
        var success = new BoolWrapper();

        if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
            var uid = new UserInfoData();
            yield return instance.MainCoroutineHost.StartCoroutine(GetUserInfo(instance.MainCoroutineHost, uid, null));
            if (!String.IsNullOrEmpty(uid.LanritroId)) {
                // The Player object is told to update currency only when the user info came back
                // with a LanritroId.
                GameObject.Find("Player").SendMessage("UpdateCurrencyFromUbernetValues");
            }
        }

        yield return instance.MainCoroutineHost.StartCoroutine(ExtendSession(success));
        if(!success.val)
        {
            var attackData = new BoolWrapper();
            yield return instance.MainCoroutineHost.StartCoroutine(RecoverSession(instance.MainCoroutineHost, attackData));
        }
        else
        {
            // Idle state ends and placement resumes here only on the extension path; on the
            // recovery path RecoverSession decides both.
            IdleMonitor.IsIdling = false;
            PlayerManager.ResumeSessionPlacement();
        }
    }

    /// <summary>
    /// Restores a lost session, with only one recovery running at a time. A second caller waits for
    /// bRecoverSessionInProgress to clear, then copies the shared SessionRecoveryAttackData and
    /// SessionRecoveryCriticalFailure into its wrappers. bAttackData ends true when the server data
    /// holds 3rdParty_ keys; bCriticalFailure ends true when no session or no usable data could be
    /// had.
    /// </summary>
    public static IEnumerator RecoverSession(MonoBehaviour requester, BoolWrapper bAttackData, BoolWrapper bCriticalFailure=null)
    {
        var versionOk = new BoolWrapper();
        yield return instance.MainCoroutineHost.StartCoroutine(CheckDesiredClientVersion(versionOk));
        // A private wrapper lets the code below write the result unconditionally when the caller
        // passed none.
        if(bCriticalFailure == null)
        {
            bCriticalFailure = new BoolWrapper();
        }
        if(instance.bRecoverSessionInProgress) 
        {
            // yield return 0 waits one frame between checks.
            while(instance.bRecoverSessionInProgress)
            {
                yield return 0;
            }
            
            //Co-opt the session attack data.
            bAttackData.val = instance.SessionRecoveryAttackData;
            bCriticalFailure.val = instance.SessionRecoveryCriticalFailure;
        }
        else
        {
            // The shared results are reset before the flag is raised, so waiting callers never
            // copy values left from an older recovery.
            instance.SessionRecoveryAttackData = false;
            instance.SessionRecoveryCriticalFailure = false;
            instance.bRecoverSessionInProgress = true;
            
            if(instance.BeginSessionInProgress) {
                //Already running... wait until it's done, then assume that if it failed (probably didn't), bad luck, we gave it our best shot. User will just have to restart individually.
                while(instance.BeginSessionInProgress) {
                    yield return 0;
                }
            } else {
                var bHasSession = new BoolWrapper();
                yield return requester.StartCoroutine(GetSession(bHasSession, null));
                // If the server reports an existing session, the player must confirm through the
                // ConfirmGetSession dialog before a new session is begun; cancelling quits the
                // application.
                if(bHasSession.val) {
                    var dialogResponse = new PanelConfirmDialog.DialogResponse();
                    yield return instance.MainCoroutineHost.StartCoroutine(PanelConfirmDialog.OpenLocalized("ConfirmGetSession", dialogResponse, false, true));
                    if(dialogResponse.bCancel) {
                        Application.Quit();
                    }
                }

                yield return requester.StartCoroutine(BeginSession(requester));
            }
            
            if(UberNet.HasSession) {
                // The fresh ticket is kept in a local and passed explicitly to
                // GetCurrentPlayerData. It goes back into toyRushSessionTicket only if the data
                // checks below allow resuming.
                string session = instance.toyRushSessionTicket;
                instance.toyRushSessionTicket = string.Empty; //trick fetch script into ignoring the lock
                var gameData = new LoadedGameData();
                
                var uid = new UserInfoData();
                // User info is fetched alongside the player data and awaited afterwards through
                // its Coroutine handle.
                var cr = requester.StartCoroutine(GetUserInfo(requester, uid, null));
                
                yield return requester.StartCoroutine(GetCurrentPlayerData(requester, gameData, session));
                yield return cr; 

                if(!gameData.bFailed) {
                    int UserInfoRetries = 0;
                    // Up to five more requests are made while LanritroId is still empty.
                    while(string.IsNullOrEmpty(uid.LanritroId) && UserInfoRetries < 5) {
                        UserInfoRetries++;
                        yield return requester.StartCoroutine(GetUserInfo(requester, uid, null));
                    }

                    try {
                        //look at data to determine health
                        bool bCanResume = true;
                        IDictionary dict = Json.Deserialize(gameData.SaveData) as IDictionary;
                        // Saved data without a Data object cannot be judged, so recovery fails as
                        // critical.
                        if(!dict.Contains("Data")) {
                            bCanResume = false;
                            bCriticalFailure.val = true;
                            AbortSessionRecovery(bCriticalFailure);
                        } else {
                            dict = dict["Data"] as IDictionary;
                            //for every key present in current session data
                            foreach(string key in dict.Keys) {
                                if(key.Contains("3rdParty_")) { // Embedded replays are embedded in the AttackData
                                    // Pending attack data stops the resume without marking a
                                    // critical failure. The flag is also stored for callers
                                    // waiting on this recovery.
                                    instance.SessionRecoveryAttackData = bAttackData.val = true;
                                    bCanResume = false;
                                    AbortSessionRecovery(null);
                                    break;
                                } else if(key.Contains("Timestamp")) {
                                    string timestamp = dict[key] as string;
                                    if(timestamp != null) {
                                        // A saved Timestamp that is not in the local queue means
                                        // the server data did not come from a save this client
                                        // recorded, so resuming is refused.
                                        if(!instance.timestampStrs.Contains(timestamp)) {
                                            bCanResume = false;
                                            MonoBehaviour.print("timestampstr not found: " + timestamp);
                                            foreach(string str in instance.timestampStrs) 
                                            {
                                                MonoBehaviour.print("timestampstr: " + str);
                                            }
                                            AbortSessionRecovery(null);
                                        }
                                    }
                                }
                            }
                        }
                        
                        // Resuming puts the kept ticket back, ends idling and resumes placement.
                        if(bCanResume) {
                            IdleMonitor.IsIdling = false;
                            instance.toyRushSessionTicket = session;
                            PlayerManager.ResumeSessionPlacement();
                        }
                    } catch(Exception e) {
                        Debug.LogException(e);
                        // Any exception while reading the data counts as a critical failure; this
                        // includes a Data value that is not an object, which makes the key loop
                        // throw.
                        AbortSessionRecovery(bCriticalFailure);
                    }
                } else {
                    bCriticalFailure.val = true;
                    AbortSessionRecovery(bCriticalFailure);
                }
            } else {
                bCriticalFailure.val = true;
                AbortSessionRecovery(bCriticalFailure);
            }
            
            // This comes after any AbortSessionRecovery call, with no yield in between, so waiting
            // callers resume only after both fields are set.
            instance.SessionRecoveryCriticalFailure = bCriticalFailure.val;
            instance.bRecoverSessionInProgress = false;
        }
    }
    
    /// <summary>
    /// Ends a recovery that cannot resume: it clears idle state and the in-progress flag and
    /// notifies PlayerManager on the Player object, if one exists. A null argument marks a
    /// non-critical abort, such as pending attack data or an unknown timestamp.
    /// </summary>
    static void AbortSessionRecovery(BoolWrapper bCriticalFailure)
    {
        IdleMonitor.IsIdling = false;
        instance.bRecoverSessionInProgress = false;
        if(bCriticalFailure != null)
        {
            bCriticalFailure.val = true;
        }
        var player = GameObject.Find("Player");
        if(player!= null)
        {
            player.GetComponent<PlayerManager>().OnSessionRecoveryFailed();
        }
    }
    
    /// <summary>
    /// Shields the current attack target for seconds, or for a default length when seconds is -1,
    /// and records an event. The shield request runs on requester without being awaited. With no
    /// current target, only an error is logged.
    /// </summary>
    public static void AddShieldToAttackTarget(MonoBehaviour requester, int seconds = -1, ShieldInfo outShieldInfo = null)
    {
        if(instance.CurrentAttackClosestMatchingPlayerResult == null || instance.CurrentAttackClosestMatchingPlayerResult.TargetUberId == null || instance.CurrentAttackClosestMatchingPlayerResult.TargetUberId == string.Empty) {
            Debug.LogError("AddShieldToAttackTarget called with no valid target!");
        } else {
            requester.StartCoroutine(AddShield(seconds, instance.CurrentAttackClosestMatchingPlayerResult.TargetUberId, outShieldInfo));
            PutEventExternal("AddShieldToAttackTarget."+seconds, instance.CurrentAttackClosestMatchingPlayerResult.TargetUberId);
        }
    }

    /// <summary>
    /// Requests a shield for uberId, or for this player through GetUberId when uberId is null; -1
    /// leaves DurationInSeconds out of the URL. It needs both a session and a login. At most four
    /// requests are sent, two seconds apart after transport errors.
    /// </summary>
    public static IEnumerator AddShield(int seconds = -1, string uberId = null, ShieldInfo outShieldInfo = null)
    {
        if(HasSession && IsLoggedIn) {
            string URL = protocol + host + "/ToyRush/AddShield?SessionTicket=" + instance.toyRushSessionTicket +
              (seconds != -1 ? "&DurationInSeconds=" + seconds.ToString() : string.Empty) + 
              "&PlayerUberId=" + (uberId == null ? GetUberId() : uberId);
            
            int FailCount = 3;
            bool bRetry;
            do {
                bRetry = false;
                WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
                yield return w;

                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    bRetry = true;
                    MonoBehaviour.print("AddShield protocol error");
                    yield return new WaitForSeconds(2);
                } else {
                    // The reply is examined only when outShieldInfo is given; otherwise any
                    // non-error reply ends the loop.
                    if(outShieldInfo != null) {
                        bool bFailed = true;
                        IDictionary dict = null;
                        try {
                            dict = Json.Deserialize(responseText) as IDictionary;
                            // A Shield object means success: its ShieldId fills ID and, when
                            // present, Expires fills ExpireTime.
                            if(dict.Contains("Shield")) {
                                bFailed = false;
                                dict = dict["Shield"] as IDictionary;
                                outShieldInfo.ID = (string)dict["ShieldId"];
                                if(dict.Contains("Expires")) {
                                    string expireStr = (string)dict["Expires"];
                                    expireStr = expireStr.Replace(".", " ");
                                    outShieldInfo.ExpireTime = DateTime.Parse(expireStr);
                                }
                            }
                        } catch(Exception e) {
                            bFailed = true;
                            Debug.LogException(e);
                        }
                        
                        // If deserialization itself threw, dict stays null and the loop ends
                        // without a retry.
                        if(bFailed && dict != null) {
                            int errorCode = GetErrorCode(dict);
                            var attackData = new BoolWrapper();
                            var criticalFailure = new BoolWrapper();

                            switch(errorCode) {
                            case (int)STATUS.SESSIONTICKET_FAILED:
                                // Awaited so that a retry uses the restored ticket.
                                yield return instance.MainCoroutineHost.StartCoroutine(RecoverSession(instance.MainCoroutineHost, attackData, criticalFailure));
                                
                                if(attackData.val || criticalFailure.val) {
                                    bRetry = false; //busted session, fall back on some basic counter, it's no biggie
                                } else {
                                    bRetry = true;
                                }
                            break;
                            case (int)STATUS.OK:
                                //multiplayer UI thinks that we succeeded even if something fell through here
                                break;
                            // Any other error code retries, within the four-request limit.
                            default:
                                bRetry = true;
                                break;
                            }
                        }
                    }
                }
            } while(FailCount-- > 0 && bRetry);
        }
    }
    
    /// <summary>
    /// Removes a shield by id under the same rules as AddShield. Transport errors and unknown codes
    /// retry up to four requests in total, OK stops. A failed ticket triggers an awaited recovery,
    /// followed by a retry only if the recovery ended cleanly.
    /// </summary>
    public static IEnumerator RemoveShield(string shieldId)
    {
        if(HasSession && IsLoggedIn) {
            string URL = protocol + host + "/ToyRush/RemoveShield?SessionTicket=" + instance.toyRushSessionTicket + 
                          "&ShieldId=" + shieldId;
            
            int FailCount = 3;
            bool bRetry;
            do {
                bRetry = false;
                WWW w = new WWW(URL, EmptyPostData, EmptyPostDataHeader);
                yield return w;

                string responseText;
                ProcessResponseHeaders(w, out responseText);
                
                if(WWWExt.IsError(w)) {
                    bRetry = true;
                    MonoBehaviour.print("RemoveShield protocol error");
                    yield return new WaitForSeconds(2);
                } else {
                    object deserialized = null;
                    try {
                        deserialized = Json.Deserialize(responseText);
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                    
                    // A reply that cannot be parsed leaves deserialized null and ends the loop
                    // without a retry.
                    if(deserialized != null) {
                        // Read error ID
                        int errorCode = GetErrorCode(deserialized);
                        var attackData = new BoolWrapper();
                        var criticalFailure = new BoolWrapper();

                        switch(errorCode) {
                        case (int)STATUS.SESSIONTICKET_FAILED:
                            yield return instance.MainCoroutineHost.StartCoroutine(RecoverSession(instance.MainCoroutineHost, attackData, criticalFailure));
                            if(attackData.val || criticalFailure.val) {
                                bRetry = false; 
                            } else {
                                //Simply attempt the operation again
                                bRetry = true;
                            }
                            break;
                        case (int)STATUS.OK: {
                                bRetry = false;
                        }
                        break;
                        default:
                            bRetry = true;
                            break;
                        }
                    }
                }
            } while(FailCount-- > 0 && bRetry);
        }
    }
}
