/*
 * Keeps the player's list of offered challenges in step with server title data and downloads each
 * challenge's definition and localized text. GetCurrentChallenges runs from LoadComplete when
 * nothing has been fetched since loading, and from Update every four hours in NORMAL game mode. It
 * reconciles ChallengeSaveData with the offered list, then starts RetrieveChallengeData, which
 * fills the Challenges dictionary in batches. Update also drops expired entries once
 * nextExpireTime has passed. bRetrievingChallenges keeps ChallengeSaveData unchanged while a
 * retrieval walks it by index. LoadChallenge fetches a loaded challenge's base and rule data and
 * hands the rule sets to ActiveChallengeManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public partial class ChallengeManager : MonoBehaviour, ISerializable {
    /// <summary>
    /// Most keys requested per batch; each key is also requested with its locKey suffix, so one
    /// request asks for up to 100 title data entries.
    /// </summary>
    private const int challengesToRetriveCount = 50;
    // Title data entry listing the challenges on offer: a JSON array of {"key", "expires"}.
    private const string currentChallengesKey = "CurrentChallenges";

    /// <summary>
    /// Assigned in Awake, so it holds the most recently awoken instance.
    /// </summary>
    public static ChallengeManager instance;
    
    /// <summary>
    /// Raised by UpdateCompletedChallengeCounter, and only when a listener is attached.
    /// </summary>
    public event ChallengeCountChangeDelegate onChallengeCountChange;
    /// <summary>
    /// Raised after every batch pass of RetrieveChallengeData, even when that pass downloaded
    /// nothing.
    /// </summary>
    public event ChallengeListDownloadDelegate onChallengeListDownload;

    public enum ChallengeDifficulty {
        DIFF0,
        DIFF1,
        DIFF2,
        DIFF3,
        DIFF4
    }

    /// <summary>
    /// MaxValue means no fetch since startup or since Serialize loaded data; Update's four-hour
    /// test is never true for it, so LoadComplete starts the first fetch.
    /// </summary>
    private DateTime lastUpdated = DateTime.MaxValue;
    /// <summary>
    /// Earliest expiry among saved entries; it stays MaxValue when only starter challenges, which
    /// never expire, are saved.
    /// </summary>
    private DateTime nextExpireTime = DateTime.MaxValue;

    /// <summary>
    /// Offered challenges in order, with the saved rating. It stays null until Serialize or
    /// GetCurrentChallenges creates it.
    /// </summary>
    private List<ChallengeSavedData> ChallengeSaveData;

    /// <summary>
    /// Set by GetCurrentChallenges once ChallengeSaveData matches the offered list;
    /// RetrieveChallengeData waits for it.
    /// </summary>
    private bool bHasCurrentChallenges = false;

    /// <summary>
    /// Holds only keys whose definition parsed and whose localized entry has both "name" and
    /// "desc".
    /// </summary>
    private Dictionary<string, ChallengeData> Challenges = new Dictionary<string, ChallengeData>();
    /// <summary>
    /// Returns a new list, so callers can change it without touching Challenges.
    /// </summary>
    public List<string> AllChallengeKeys {
        get {
            return new List<string>(Challenges.Keys);
        }
    }

    /// <summary>
    /// Default starter keys, used only while StarterChallengeOverrides is empty;
    /// GetCurrentChallenges also accepts null here.
    /// </summary>
    public List<string> StarterChallenges;

    /// <summary>
    /// Filled only from save data by Serialize; when it is non-empty it replaces StarterChallenges.
    /// </summary>
    private List<string> StarterChallengeOverrides;

    /// <summary>
    /// True while RetrieveChallengeData runs. A second retrieval waits on it, as do
    /// GetCurrentChallenges's changes to the list and CheckExpirations.
    /// </summary>
    private bool bRetrievingChallenges = false;

    public bool bDebugResetRatings;
    
    /// <summary>
    /// Set by LoadChallenge only when the rule sets parsed and ActiveChallengeManager was
    /// initialized.
    /// </summary>
    public static string CurrentChallengeKey = string.Empty;
    /// <summary>
    /// Base text fetched by the last LoadChallenge whose challenge has a BaseKey; read by
    /// ChallengeData.baseText.
    /// </summary>
    internal static string CurrentBaseText = string.Empty;

    /// <summary>
    /// Suffix for localized title data keys: with currentLanguage "fr", key "abc" is requested as
    /// "abc_fr".
    /// </summary>
    public static string locKey {
        get {
            return "_" + Localization.instance.currentLanguage;
        }
    }

    void Awake() {
        // Created here, since Serialize and GetCurrentChallenges read it and only Serialize fills
        // it.
        StarterChallengeOverrides = new List<string>();

        instance = this;
    }

    /// <summary>
    /// Returns null for keys not offered or not yet downloaded.
    /// </summary>
    public ChallengeData GetChallengeData( string key ) {
        if ( Challenges.ContainsKey( key ) ) {
            return Challenges[key];
        }
        return null;
    }

    /// <summary>
    /// Starts once the list has been reconciled and no other retrieval runs. Each pass scans
    /// forward from index and takes up to 50 keys not yet in Challenges. Example: 120 saved
    /// entries, none loaded, index 0: the passes scan 0–49, 50–99 and 100–119, and the last pass
    /// ends the loop because currentIndex reaches 120.
    /// </summary>
    public IEnumerator RetrieveChallengeData( int index ) {
        while( !bHasCurrentChallenges || bRetrievingChallenges ) {
            yield return null;
        }

        bRetrievingChallenges = true;

        bool teamRequestFinished = false;
        while ( !teamRequestFinished ) {
            List<string> keysToRequest = new List< string >();
            // A negative start index is treated as 0.
            int currentIndex = Mathf.Max( index, 0 );
            while ( keysToRequest.Count < challengesToRetriveCount && currentIndex < ChallengeSaveData.Count ) {
                if ( !Challenges.ContainsKey( ChallengeSaveData[currentIndex].key ) ) {
                    keysToRequest.Add( ChallengeSaveData[currentIndex].key );
                }
                ++currentIndex;
            }
            // Decided before the download, so the last batch is still processed before the loop
            // ends.
            if ( currentIndex >= ChallengeSaveData.Count ) {
                teamRequestFinished = true;
            }

            if ( keysToRequest.Count > 0 ) {
                Dictionary<string, string> extraDataDict = new Dictionary<string, string>();
                List<string> locKeys = keysToRequest.ConvertAll<string>( k => k + locKey );
                List<string> allKeys = new List<string>( keysToRequest );
                allKeys.AddRange( locKeys );
                UberNet.BoolWrapper success = new UberNet.BoolWrapper();
                // Login is awaited before every batch, not only the first.
                while ( !UberNet.IsLoggedIn ) {
                    yield return null;
                }
                yield return StartCoroutine( UberNet.GetLargeTitleData(allKeys, extraDataDict, success) );
                // When the request fails, nothing changes and index still moves past the batch, so
                // those keys are not retried in this run.
                if ( success.val ) {
                    foreach ( string key in keysToRequest ) {
                        ChallengeSavedData savedData = ChallengeSaveData.Find( (ChallengeSavedData sd) => sd.key == key );
                        // A key whose definition or localized entry is absent from the response,
                        // or that has left the save data, is treated as stale.
                        if ( extraDataDict.ContainsKey( key ) && extraDataDict.ContainsKey( key + locKey ) && savedData != null ) {
                            ChallengeData newChallengeData = new ChallengeData();
                            JSONSerializeIn serializeIn = new JSONSerializeIn();
                            // If the definition does not parse, the key stays out of Challenges
                            // but stays in the save data.
                            if ( serializeIn.BeginSerializeIn( extraDataDict[key] ) ) {
                                serializeIn.SerializeObject( key, newChallengeData );
                                IDictionary locDict = Json.Deserialize( extraDataDict[key + locKey] ) as IDictionary;
                                // Localized text lacking "name" or "desc" keeps the challenge out
                                // of Challenges.
                                if ( locDict != null && locDict.Contains( "name" ) && locDict.Contains( "desc" ) ) {
                                    newChallengeData.locDict = locDict;
                                    newChallengeData.SaveData = savedData;
                                    Challenges[key] = newChallengeData;
                                }
                            }
                        } else {
                            // this block invalidates old challenges from the server, since this key should be updated to have the current expire time
                            Challenges.Remove( key );
                            // Removing from ChallengeSaveData here shrinks the list the outer loop
                            // indexes. currentIndex is moved back by the number of removed entries,
                            // so the next pass resumes at the first unscanned entry.
                            currentIndex -= ChallengeSaveData.RemoveAll( ( ChallengeSavedData c ) => c.key == key );
                        }
                    }
                }
            }

            // The next pass continues where this scan stopped.
            index = currentIndex;

            if ( onChallengeListDownload != null ) {
                onChallengeListDownload();
            }

            // The pause also follows the final pass, so bRetrievingChallenges stays true for five
            // more seconds.
            yield return new WaitForSeconds( 5f );
        }

        bRetrievingChallenges = false;
    }
    
    /// <summary>
    /// For a key not in Challenges this returns at once and leaves success unchanged. Otherwise it
    /// fetches the base text (when BaseKey is set) and the rule text, and sets success only if both
    /// arrived and the "ruleset" list parsed.
    /// </summary>
    public IEnumerator LoadChallenge( string key, UberNet.BoolWrapper success ) {
        if ( Challenges.ContainsKey( key ) ) {
            PanelBlockingDialog.OpenLocalized( "DownloadChallengeDialog", false );
            List< string > additionalKeys = new List<string>();
            if ( Challenges[key].BaseKey != string.Empty ) {
                additionalKeys.Add( Challenges[key].BaseKey );
            }
            additionalKeys.Add( Challenges[key].RuleKey );

            Dictionary<string, string> extraDataDict = new Dictionary<string, string>();

            // No success wrapper is passed; the presence of each key in extraDataDict is the only
            // check.
            yield return StartCoroutine( UberNet.GetLargeTitleData( additionalKeys, extraDataDict ) );
            PanelBlockingDialog.Close();

            if ( Challenges[key].BaseKey == string.Empty || extraDataDict.ContainsKey( Challenges[key].BaseKey ) ) {
                if ( extraDataDict.ContainsKey( Challenges[key].RuleKey ) ) {
                    CurrentChallengeKey = key;
                    if ( Challenges[key].BaseKey != string.Empty ) {
                        CurrentBaseText = extraDataDict[Challenges[key].BaseKey];
                    }
                    string ruleStr = extraDataDict[Challenges[key].RuleKey];

                    JSONSerializeIn ctx = new JSONSerializeIn();
                    ctx.BeginSerializeIn( ruleStr );
                    IList< ChallengeRuleSet > ruleSets = new List<ChallengeRuleSet>();
                    // CreateRuleSetObj supplies a fresh ChallengeRuleSet for each list element.
                    if ( ctx.SerializeObjectList< ChallengeRuleSet >( "ruleset", ref ruleSets, CreateRuleSetObj, true ) ) {
                        UberNet.PutEventExternal( "Challenge.Init." + key );
                        ActiveChallengeManager.instance.Init( ruleSets as List<ChallengeRuleSet>, Challenges[key] );
                        success.val = true;	
                    }
                }
            }

            PanelBlockingDialog.Close();
        }
    }

    public void DebugChallenge( string key, ChallengeData data, List<ChallengeRuleSet> ruleSets, Dictionary<string, string> strings ) {
    }

    private ChallengeRuleSet CreateRuleSetObj( int index ) {
        return new ChallengeRuleSet();
    }

    // Use this for initialization
    void Start() {
    }
    
    // Update is called once per frame
    void Update() {
        // Skipped while a retrieval runs, because CheckExpirations removes entries from the list
        // that RetrieveChallengeData indexes.
        if ( UberNet.UtcNow > nextExpireTime && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL && !bRetrievingChallenges ) {
            CheckExpirations();
        }
        
        // lastUpdated is set to MaxValue first, so only one fetch starts; GetCurrentChallenges
        // sets it to the current time once its request returns.
        if ( lastUpdated < UberNet.UtcNow.AddHours( -4 ) && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL ) {
            lastUpdated = DateTime.MaxValue;
            StartCoroutine( GetCurrentChallenges() );
        }
    }

    /// <summary>
    /// Starts a fetch only if none has happened since startup or since Serialize loaded data.
    /// </summary>
    void LoadComplete() {
        if ( lastUpdated == DateTime.MaxValue ) {
            StartCoroutine( GetCurrentChallenges() );
        }
    }

    /// <summary>
    /// Fetches the challenges on offer and makes the save data match them: new keys start at
    /// rating 0, known keys take the new expiry, keys no longer offered are dropped, and the
    /// starter challenges (the saved overrides when there are any) stay without expiry. Then it
    /// loads the challenges' own data through RetrieveChallengeData.
    /// </summary>
    IEnumerator GetCurrentChallenges() {
        // The offered list is title data, so login is needed first.
        while ( !UberNet.IsLoggedIn ) {
            yield return null;
        }

        Dictionary<string, string> extraDataDict = new Dictionary<string, string>();
        UberNet.BoolWrapper success = new UberNet.BoolWrapper();
        yield return StartCoroutine( UberNet.GetLargeTitleData( new List<string> { currentChallengesKey }, extraDataDict, success ) );

        // The next refresh is due 4 hours after this attempt, whether or not it worked.
        lastUpdated = UberNet.UtcNow;

        // If the request failed, the entry is missing or it is not a JSON array, the method logs
        // and stops. Save data and bHasCurrentChallenges stay as they were until the next
        // four-hourly attempt.
        IList currentList = null;
        if ( success.val && extraDataDict.ContainsKey( currentChallengesKey ) ) {
            currentList = Json.Deserialize( extraDataDict[currentChallengesKey] ) as IList;
        }
        if ( currentList == null ) {
            Debug.LogError( "Current challenge list missing from title data" );
            yield break;
        }

        // Starter keys go in first with no expiry; a starter key that the server also lists takes
        // the server's expiry, because the later write wins.
        Dictionary<string, DateTime> offered = new Dictionary<string, DateTime>();
        List<string> starters = StarterChallengeOverrides.Count > 0 ? StarterChallengeOverrides : StarterChallenges;
        if ( starters != null ) {
            foreach ( string key in starters ) {
                offered[key] = DateTime.MaxValue;
            }
        }
        foreach ( object item in currentList ) {
            IDictionary entry = item as IDictionary;
            if ( entry != null && entry.Contains( "key" ) && entry.Contains( "expires" ) ) {
                // Entries missing "key" or "expires" are skipped. Expiry times are read as UTC
                // when they carry no offset, and are converted to UTC when they do.
                offered[(string)entry["key"]] = DateTime.Parse( (string)entry["expires"], System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal );
            }
        }

        // RetrieveChallengeData walks ChallengeSaveData by index, so the list is changed only
        // between retrievals.
        while ( bRetrievingChallenges ) {
            yield return null;
        }
        // A player whose save has no challenge data yet starts with an empty list.
        if ( ChallengeSaveData == null ) {
            ChallengeSaveData = new List<ChallengeSavedData>();
        }

        // FindAll returns a separate list, so removing from ChallengeSaveData inside this loop
        // does not disturb the iteration.
        foreach ( ChallengeSavedData sd in ChallengeSaveData.FindAll( ( ChallengeSavedData c ) => !offered.ContainsKey( c.key ) ) ) {
            Challenges.Remove( sd.key );
            ChallengeSaveData.Remove( sd );
        }
        bool bHasNewChallenges = false;
        // Recomputed from scratch over everything still offered.
        nextExpireTime = DateTime.MaxValue;
        // Saved entries keep their ratings; new keys are appended with rating 0.
        foreach ( KeyValuePair<string, DateTime> kv in offered ) {
            ChallengeSavedData sd = ChallengeSaveData.Find( ( ChallengeSavedData c ) => c.key == kv.Key );
            if ( sd == null ) {
                sd = new ChallengeSavedData();
                sd.key = kv.Key;
                ChallengeSaveData.Add( sd );
                bHasNewChallenges = true;
            }
            // Expiry is not written by ChallengeSavedData.Serialize, so after loading a save every
            // entry has MaxValue until this line sets it again.
            sd.expires = kv.Value;
            if ( sd.expires < nextExpireTime ) {
                nextExpireTime = sd.expires;
            }
        }

        // Releases any RetrieveChallengeData waiting on this flag.
        bHasCurrentChallenges = true;
        UpdateCompletedChallengeCounter( bHasNewChallenges );
        // Starts at 0; keys already in Challenges are skipped, so only new or missing definitions
        // are downloaded.
        StartCoroutine( RetrieveChallengeData( 0 ) );
    }
    
    /// <summary>
    /// Counts entries rated below 3 as incomplete: ratings 0, 3 and 2 give 2.
    /// </summary>
    public void UpdateCompletedChallengeCounter( bool bHasNewChallenges = false ) {
        if ( onChallengeCountChange != null ) {
            int numIncompleteChallenges = 0;
            foreach ( ChallengeSavedData sd in ChallengeSaveData ) {
                if ( sd.rating < 3 ) ++numIncompleteChallenges;
            }
            onChallengeCountChange( numIncompleteChallenges, bHasNewChallenges );
        }
    }

    /// <summary>
    /// Removes entries whose expiry is strictly before now; starters, with MaxValue, are never
    /// removed here. Update calls this only after reconciliation has set nextExpireTime, so
    /// ChallengeSaveData is not null by then.
    /// </summary>
    void CheckExpirations() {
        DateTime nowTime = UberNet.UtcNow;
        List<ChallengeSavedData> expireList = ChallengeSaveData.FindAll( ( ChallengeSavedData c ) => c.expires < nowTime );
        foreach ( ChallengeSavedData sd in expireList ) {
            Challenges.Remove( sd.key );
            ChallengeSaveData.Remove( sd );
        }
        if ( expireList.Count > 0 ) {
            UpdateCompletedChallengeCounter();
        }

        // Recomputed so Update waits for the next earliest expiry among the remaining entries.
        nextExpireTime = DateTime.MaxValue;
        foreach ( ChallengeSavedData sd in ChallengeSaveData ) {
            if ( sd.expires < nextExpireTime ) {
                nextExpireTime = sd.expires;
            }
        }
    }

    /// <summary>
    /// Saved state of one offered challenge; a rating below 3 counts as incomplete in
    /// UpdateCompletedChallengeCounter.
    /// </summary>
    public class ChallengeSavedData : ISerializable {
        public string key;
        public int rating;
        public DateTime expires = DateTime.MaxValue;

        public ChallengeSavedData() { }
        /// <summary>
        /// Only key and rating are persisted; expires is rebuilt by GetCurrentChallenges.
        /// </summary>
        public bool Serialize( ISerializeContext ctx ) {
            bool success = true;
            success = ctx.SerializeValue<string>( "key", ref key, true ) && success;
            success = ctx.SerializeValue<int>( "rating", ref rating, true ) && success;
            return success;
        }
        public string SerializedName { get { return "ChallengeManager"; } }
        public bool SerializedDataMissingIsError { get { return false; } }
        public bool CanSerializeOut { get { return true; } }
    }
    
    /// <summary>
    /// When reading, it clears the saved entries and the downloaded definitions and sets
    /// lastUpdated to MaxValue, so LoadComplete fetches again. The list is created here if null, so
    /// the context never receives null.
    /// </summary>
    public bool Serialize( ISerializeContext ctx ) {
        bool success = true;
        if ( ChallengeSaveData == null ) {
            ChallengeSaveData = new List<ChallengeSavedData>();
        }
        if ( ctx.SerializeMode == ESerializeMode.IN ) {
            lastUpdated = DateTime.MaxValue;
            ChallengeSaveData.Clear();
            Challenges.Clear();
        }
        
        IList<ChallengeSavedData> getChallenges = ChallengeSaveData;
        success = ctx.SerializeObjectList< ChallengeSavedData >( "Data", ref getChallenges, CreateSaveDataObj, true ) && success;

        // Its result is not combined into success, so a missing StarterOverrides entry does not
        // make this method return false.
        IList<string> dummyOverride = StarterChallengeOverrides;
        ctx.SerializeList( "StarterOverrides", ref dummyOverride, true );

        return success;
    }

    private ChallengeSavedData CreateSaveDataObj( int index ) {
        return new ChallengeSavedData();
    }
    
    public string SerializedName { get { return "ChallengeManager"; } }
    public bool SerializedDataMissingIsError { get { return false; } }
    public bool CanSerializeOut { get { return true; } }

    /// <summary>
    /// Definition of one challenge, parsed from its title data entry; RetrieveChallengeData then
    /// attaches locDict and SaveData.
    /// </summary>
    public class ChallengeData : ISerializable {
        public class ChallengeReward : ISerializable {
            public enum RewardType {
                TK,
                BC,
                CARD
            }

            public RewardType rewardType;
            public string rewardValue;
            public int requiredRating;
            public ChallengeReward() { }

            /// <summary>
            /// TK adds WOOD and BC adds CREDITS, each through a ModifyCurrency message broadcast to
            /// the "Player" object. Any exception, such as rewardValue not parsing as an int or
            /// "Player" not being found, is logged, and the reward is not granted.
            /// </summary>
            public void GrantReward() {
                try {
                    switch( rewardType ) {
                    case RewardType.TK:
                        ModifyCurrencyParam tkParam = new ModifyCurrencyParam( GameCurrencyComponent.CurrencyTypes.WOOD, int.Parse( rewardValue ), "ChallengeReward", false );
                        GameObject.Find( "Player" ).BroadcastMessage( "ModifyCurrency", tkParam );
                        break;
                    case RewardType.BC:
                        ModifyCurrencyParam bcParam = new ModifyCurrencyParam( GameCurrencyComponent.CurrencyTypes.CREDITS, int.Parse( rewardValue ), "ChallengeReward", false );
                        GameObject.Find( "Player" ).BroadcastMessage( "ModifyCurrency", bcParam );
                        break;
                    case RewardType.CARD:
                        // When the card lookup yields null, no card is given.
                        CardInfo rewardCard = CardLibrary.StringToCardChecked( rewardValue );
                        if ( rewardCard != null ) {
                            GameObject.Find( "Player" ).GetComponent<CardInventory>().GiveCard( rewardCard, 1 );
                        }
                        break;
                    }
                } catch (Exception e) {
                    Debug.LogException( e );
                }
            }

            public CardInfo RewardCard {
                get {
                    if ( rewardType == RewardType.CARD ) {
                        return CardLibrary.StringToCardChecked( rewardValue );
                    }
                    return null;
                }
            }
            /// <summary>
            /// Returns an empty string when a CARD reward's card lookup yields null.
            /// </summary>
            public string RewardSprite {
                get {
                    switch( rewardType ) {
                    case RewardType.TK:
                        return "IconEconTickets";
                    case RewardType.BC:
                        return "IconEconBottleCap";
                    case RewardType.CARD:
                        CardInfo card = CardLibrary.StringToCardChecked( rewardValue );
                        if ( card != null ) {
                            return card.CardImageName;
                        }
                        break;
                    default:
                        break;
                    }
                    return string.Empty;
                }
            }
            /// <summary>
            /// A TK reward with value "50" shows "+50"; card rewards show no text.
            /// </summary>
            public string RewardValueStr {
                get {
                    switch( rewardType ) {
                    case RewardType.TK:
                        return "+" + rewardValue;
                    case RewardType.BC:
                        return "+" + rewardValue;
                    case RewardType.CARD:
                        return string.Empty;
                    default:
                        return rewardValue;
                    }
                }
            }
            public bool Serialize( ISerializeContext ctx ) {
                bool success = true;
                // The enum passes through an int, which is written from the field when writing and
                // stored back into the field after reading.
                int rewardTypeInt = (int)rewardType;
                success = ctx.SerializeValue<int>( "type", ref rewardTypeInt, true ) && success;
                success = ctx.SerializeValue<string>( "value", ref rewardValue, true ) && success;
                success = ctx.SerializeValue<int>( "rating", ref requiredRating, true ) && success;
                rewardType = (RewardType)rewardTypeInt;
                return success;
            }
            public string SerializedName { get { return "ChallengeManager"; } }
            public bool SerializedDataMissingIsError { get { return true; } }
            public bool CanSerializeOut { get { return true; } }
        }

        public DateTime DateCreated;
        public ChallengeDifficulty Difficulty;
        public List<ChallengeReward> Rewards = new List<ChallengeReward>();
        public string BaseKey = string.Empty;
        public string NPCBase = string.Empty;
        public string RuleKey;
        public string SpritePortraitName = string.Empty;
        public IDictionary locDict;

        /// <summary>
        /// Looked up by name on the Player's NPCBaseManager at every access; null when NPCBase is
        /// empty or no base matches.
        /// </summary>
        private NPCBaseManager.BaseData npcBaseData {
            get {
                if( NPCBase == string.Empty ) return null;
                NPCBaseManager npcBaseMan = GameObject.Find( "Player" ).GetComponent<NPCBaseManager>();
                return Array.Find( npcBaseMan.Bases, (NPCBaseManager.BaseData b) => { return b.BaseName == NPCBase; } );
            }
        }

        public Texture2D Portrait {
            get {
                NPCBaseManager.BaseData bd = npcBaseData;
                if ( bd != null ) {
                    return bd.Portrait;
                } else {
                    return null;
                }
            }
        }

        internal bool bDebugMode = false;
        /// <summary>
        /// Uses the NPC base file first. Without one, debug mode serializes the whole current
        /// player state, and otherwise the text stored by the last LoadChallenge is returned.
        /// </summary>
        public string baseText {
            get {
                NPCBaseManager.BaseData bd = npcBaseData;
                if ( bd != null ) {
                    return bd.BaseFile.text;
                } else {
                    if ( bDebugMode ) {
                        string ret = GameObject.Find( "Player" ).GetComponent<PlayerManager>().SerializeAllOut( null );
                        return ret;
                    } else {
                        return CurrentBaseText;
                    }
                }
            }
        }

        /// <summary>
        /// Empty when there is no localized text or "name" is not a string.
        /// </summary>
        public string ChallengeName {
            get {
                if ( locDict == null ) {
                    return string.Empty;
                }
                if ( !locDict.Contains( "name" ) ) return string.Empty;
                string ret = locDict["name"] as string;
                return ret ?? string.Empty;
            }
        }
        public string ChallengeDesc {
            get {
                if ( locDict == null ) {
                    return string.Empty;
                }
                if ( !locDict.Contains( "desc" ) ) return string.Empty;
                string ret = locDict["desc"] as string;
                return ret ?? string.Empty;
            }
        }

        /// <summary>
        /// Link to this challenge's saved entry, set when the definition is downloaded.
        /// </summary>
        public ChallengeSavedData SaveData;

        /// <summary>
        /// locDict and SaveData are not serialized here; they come from the localized entry and the
        /// save list.
        /// </summary>
        public bool Serialize( ISerializeContext ctx ) {
            bool success = true;
            success = ctx.SerializeValue<DateTime>( "Created", ref DateCreated, true ) && success;
            
            IList<ChallengeReward> getRewards = Rewards;
            success = ctx.SerializeObjectList< ChallengeReward >( "Rewards", ref getRewards, CreateRewardObj, true ) && success;
            
            int difficultyInt = (int)Difficulty;
            success = ctx.SerializeValue<int>( "Difficulty", ref difficultyInt, true ) && success;
            Difficulty = (ChallengeDifficulty)difficultyInt;
            
            success = ctx.SerializeValue<string>( "BaseKey", ref BaseKey, true ) && success;
            success = ctx.SerializeValue<string>( "NPCBase", ref NPCBase, true ) && success;
            success = ctx.SerializeValue<string>( "RuleKey", ref RuleKey, true ) && success;                        
            success = ctx.SerializeValue<string>( "SpritePortrait", ref SpritePortraitName, true ) && success;            
            return success;
        }

        private ChallengeReward CreateRewardObj( int index ) {
            return new ChallengeReward();
        }

        public string SerializedName { get { return "ChallengeManager"; } }
        public bool SerializedDataMissingIsError { get { return true; } }
        public bool CanSerializeOut { get { return true; } }
    }

    public delegate void ChallengeCountChangeDelegate( int numIncompleteChallenges, bool bHasNewChallenges );
    public delegate void ChallengeListDownloadDelegate();
}
