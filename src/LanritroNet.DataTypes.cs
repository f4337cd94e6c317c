/*
 * Converts server JSON, already parsed by MiniJSON into IDictionary and IList values, into typed
 * objects for clans, ban lists, inventory items, catalog items, carts and purchases, and adds two
 * coroutines to the partial UberNet class. UpdateCurrentPlayerData folds pending currency deltas
 * into the save JSON, gzips it and posts it, retrying until the save completes or a newer save
 * supersedes it, then applies the returned balances. CompletePurchase posts an order id, fills a
 * CompletePurchaseResult, and on success adds the returned items to InventoryItems. Whole JSON
 * numbers are read as long, so int and uint fields are cast through long.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using MiniJSON;

public class LanritroNetHost : MonoBehaviour
{
	public LanritroNetHost()
	{}
}

public partial class UberNet
{
	public delegate void OnProductPriceChangeDelegate(string productId);
	
    public class ClanData
    {
		public string clanId;
		public string name;
		public Dictionary<string, RankData> ranks;
		public List<ClanMemberData> members;
		public int size;
		public int maxSize;
		public string MOTD;
		public bool bIsPublic;
		
		// when true, this clan's data has properly loaded from the server
        public bool IsDone { get; internal set; }
		
		public ClanData()
		{
			// Populate does not set IsDone, so it stays false until something with internal access
			// sets it.
			IsDone = false;
		}
		
        /// <summary>
        /// Size, MaxSize, Members and Ranks must all be present, or the unboxing casts or the Count
        /// calls throw. A missing ClanId or ClanName only leaves those fields null.
        /// </summary>
        internal void Populate(IDictionary dict)
        {
			clanId = (string)dict["ClanId"];
			name = (string)dict["ClanName"];
			size = (int)(long)dict["Size"];
			maxSize = (int)(long)dict["MaxSize"];
			// This is true only when InviteMode is exactly "Public". Any other value, or a missing
			// key, gives false.
			bIsPublic = (string)dict["InviteMode"] == "Public";
			
			// When the key is absent, MOTD keeps whatever an earlier Populate call stored, because
			// it is assigned only here.
			if(dict.Contains("MOTD"))
			{
				MOTD = (string)dict["MOTD"];
			}
			
			// Members and ranks are rebuilt on every call, so repopulating replaces the lists
			// rather than appending to them.
			members = new List<ClanMemberData>();
			
			IList<object> membersList = (IList<object>)dict["Members"];
			
			for(int i = 0; i < membersList.Count; ++i)
			{
				members.Add(new ClanMemberData((IDictionary)membersList[i]));
			}
			
			ranks = new Dictionary<string, ClanData.RankData>();
			
			IList<object> ranksList = (IList<object>)dict["Ranks"];
			
			for(int i = 0; i < ranksList.Count; ++i)
			{
				// Ranks are keyed by their Name. Two ranks sharing a name make Dictionary.Add
				// throw ArgumentException, which ends Populate partway through.
				ranks.Add((string)(((IDictionary)ranksList[i])["Name"]), 
						  new RankData((IDictionary)ranksList[i]));
			}
		}
		
		public class RankData
		{	
			public string name;
			/// <summary>
			/// This is a bit mask of ClanPermissions values. For example, ["Invite","Kick"] gives 2
			/// | 4 = 6.
			/// </summary>
			public int permissions = 0;
			
			internal RankData(IDictionary dict)
			{
				name = (string)dict["Name"];
				
				IList permissionsList = (IList)dict["Permissions"];
				
				// A null Permissions entry leaves the mask at 0, meaning the rank has no
				// permissions.
				if(permissionsList != null)
				{
					foreach(string perm in permissionsList)
					{
						try
						{
							// Enum.Parse is case-sensitive and throws on unknown names. The catch
							// logs the bad name and skips only that entry, so the remaining
							// permissions are still OR-ed in.
							permissions |= (int)Enum.Parse(typeof(ClanPermissions), perm);
						}
						catch(Exception)
						{
							MonoBehaviour.print("Failed to parse clan permission " + perm);
						}
					}
				}
			}

			public string RankDisplayName
			{
				get
				{
					return ClanManager.GetRankDisplayName(name);
				}
			}
		}
		
		public class ClanMemberData
		{
			public string name; //Display Name
			public string uberId;
			public string rank;
			public bool bIsAdmin;
			
			/// <summary>
			/// Only MemberId is read without a guard. Rank, DisplayName and Admin each sit in their
			/// own try, so a missing key or a value of the wrong type falls back to a default
			/// without affecting the other fields.
			/// </summary>
			internal ClanMemberData(IDictionary dict)
			{
				uberId = (string)dict["MemberId"];
				try
				{
					if(dict.Contains("Rank"))
					{
						rank = (string)dict["Rank"];
					}
					else
					{
						rank = string.Empty;
					}
				}
				catch(Exception)
				{
					rank = string.Empty;
				}

				try
				{
					if(dict.Contains("DisplayName"))
					{
						name = (string)dict["DisplayName"];
					}
					else
					{
						name = "NAME MISSING";
					}
				}
				catch(Exception)
				{
					name = "NAME MISSING";
				}

				try
				{
					if(dict.Contains("Admin"))
					{
						// Admin must be a JSON boolean. Any other type fails the cast and lands in
						// the catch, which sets false.
						bIsAdmin = (bool)dict["Admin"];
					}
					else
					{
						bIsAdmin = false;
					}
				}
				catch(Exception)
				{
					bIsAdmin = false;
				}
			}
			
			public string RankDisplayName
			{
				get
				{
					return ClanManager.GetRankDisplayName(rank);
				}
			}
		}
    }

    public class BanList
    {
		public List<BannedMember> Banlist;

		//when true, this list has properly loaded from the server
        public bool IsDone { get; internal set; }

		public BanList()
		{
		}
		
		/// <summary>
		/// This throws if Banlist is missing. It replaces the list on each call and does not set
		/// IsDone.
		/// </summary>
		public void Populate(IDictionary dict)
		{
			IList<object> members = (IList<object>)dict["Banlist"];
			Banlist = new List<BannedMember>();
			
			for(int i = 0; i < members.Count; ++i)
			{
				Banlist.Add(new BannedMember((IDictionary)members[i]));
			}
		}
		
		public class BannedMember
		{
			public string LanritroId;
			public string Name;		//Display Name
			public string LanritroName;
			/// <summary>
			/// LanritroName and Name stay null when the server omits them.
			/// </summary>
			public BannedMember(IDictionary dict)
			{
				// The server's UberId key is stored as LanritroId.
				LanritroId = (string)dict["UberId"];
				if(dict.Contains("UberName"))
				{
					LanritroName = (string)dict["UberName"];
				}
				
				if(dict.Contains("TitleDisplayName"))
				{
					Name = (string)dict["TitleDisplayName"];
				}
			}
		}
	}
	
	
	public class MatchmakeResult
	{
		public string UberId;
		public double StatVal;
		public string AuthId;
		public string DisplayName;
	}

    public enum HostTypes
    {
        DEFAULT,
        DEV,    // link to a development machine
        LIVE    // Link to the current LIVE servers
    }

	/// <summary>
	/// The values are distinct powers of two, so RankData.permissions can hold several at once.
	/// Test one with (permissions &amp; (int)ClanPermissions.Kick) != 0.
	/// </summary>
	public enum ClanPermissions
	{
		SetRank = 1,
		Invite = 2,
		Kick = 4,
		Ban = 8,
		Unban = 16,
		ApproveJoinRequest = 32,
		RejectJoinRequest = 64,
		SetMOTD = 128
	}
	
	/// <summary>
	/// Success is implicitly 0. The failure cases carry explicit codes 401 and 402.
	/// </summary>
	public enum DisplayNameChangeStatus
	{
		Success,
		NameNotAvailable = 401,
		InsufficientFunds = 402
	}

    public class StringWrapper
    {
        public string str;
    }

    public class BoolWrapper
    {
        public bool val;
    }

    //This class holds very basic information retrieved from the inventory
    public class ItemUnitSummary
    {
        public string ObjectName;
        public string ItemUnitId;
        public string ClassName;
        public string PurchaseDate;
        public string Expiration;
        /// <summary>
        /// This stays null when the server sends no RemainingUses.
        /// </summary>
        public uint? RemainingUses = null;
        public string Annotation;
        public string CatalogVersion;

        public ItemUnitSummary(IDictionary iDict)
        {
            ObjectName = (string)iDict["ObjectName"];
            // ItemUnitIdString is preferred when present. ItemUnitId is read only when
            // ItemUnitIdString is absent.
            ItemUnitId = iDict.Contains("ItemUnitIdString") ? (string)iDict["ItemUnitIdString"] : (string)iDict["ItemUnitId"];
            ClassName = (string)iDict["ClassName"];
            if (iDict.Contains("PurchaseDate")) PurchaseDate = (string)iDict["PurchaseDate"];
            if (iDict.Contains("Expiration")) Expiration = (string)iDict["Expiration"];
            if (iDict.Contains("RemainingUses")) RemainingUses = (uint?)(long)iDict["RemainingUses"];
            if (iDict.Contains("Annotation")) Annotation = (string)iDict["Annotation"];
            CatalogVersion = (string)iDict["CatalogVersion"];
        }
    }

    public class PurchasableItem
    {
        public string ObjectName;
        public string DisplayName;
        public string Description;
        public string ClassName;
        public bool NotForSale;
        /// <summary>
        /// The constructor never sets DropDate, Expiration or ValidUsagePeriod, so they remain null
        /// unless assigned after construction.
        /// </summary>
        public DateTime? DropDate = null;
        public DateTime? Expiration = null;
        public uint? ValidUsageCount = null;
        public TimeSpan? ValidUsagePeriod = null;
        public Dictionary<string, uint> Prices;
        public List<string> BundleContents = new List<string>();
        public List<string> DropTags = new List<string>();

        public PurchasableItem(IDictionary iDict)
        {
            ObjectName = (string)iDict["ObjectName"];
            DisplayName = (string)iDict["DisplayName"];
            Description = (string)iDict["Description"];
            ClassName = (string)iDict["ClassName"];
            NotForSale = (bool)iDict["NotForSale"];
            if (iDict.Contains("ValidUsageCount")) ValidUsageCount = (uint?)(long)iDict["ValidUsageCount"];
            if (iDict.Contains("BundleContents"))
                foreach (string s in (IList)iDict["BundleContents"])
                    BundleContents.Add(s);
            if (iDict.Contains("DropTags"))
                foreach (string s in (IList)iDict["DropTags"])
                    DropTags.Add(s);
            // Prices are keyed by currency code. An item with no Prices key ends up with an empty,
            // non-null dictionary.
            Prices = new Dictionary<string, uint>();
            if (iDict.Contains("Prices"))
            {
                IDictionary dict = iDict["Prices"] as IDictionary;
                foreach (string key in dict.Keys)
                {
                    Prices.Add(key, (uint)(long)dict[key]);
                }
            }
         }

        /// <summary>
        /// This returns null when the item has no price in the requested currency, so callers must
        /// check for null. The stored uint price is cast to int for ModifyCurrencyParam.
        /// </summary>
        public ModifyCurrencyParam GetCost(GameCurrencyComponent.CurrencyTypes cType)
        {
            string code = GetCurrencyCode(cType);
            if (Prices.ContainsKey(code))
            {
                return new ModifyCurrencyParam(cType, (int)Prices[code], ObjectName, true);
            }
            else return null;
        }
    }

    public enum ESessionFailedReason
    {
        ERROR,
        ATTACK
    }

    public class LeaderboardEntryData
    {
        public string DisplayName;
        public int Value;
        public string Id;
        public int index;
        public int rank;
        public PanelLeaderboard.LeaderboardType leaderboardType;
    }

    public class AttackClosestMatchingPlayerResult
    {
        public string DisplayName = "Unknown"; // Target Display Name
        public string AttackId;     // this ID is defined by the client, but the server records it
        public string TargetUberId; // Target Lanritro ID  
        public DateTime Expires; // Expiration of Session
    }

    public class ShieldInfo
    {
        public string ID;
        public DateTime? ExpireTime;
    }

    public class CartItem
    {
        public string Name;
        public uint Quantity;
        public string Annotation;
        public Dictionary<string, object> ToDict()
        {
            Dictionary<string, object> retval = new Dictionary<string, object>();
            retval["Name"] = Name;
            retval["Quantity"] = Quantity;
            // A null Annotation is left out of the dictionary entirely rather than sent as null.
            if (Annotation != null) retval["Annotation"] = Annotation;
            return retval;
        }
    }

    public class PaymentOption
    {
        public string Currency;
        public string ProviderName;
        public long Price;
        public long StoreCredit;
        public PaymentOption(IDictionary dict)
        {
            Currency = (string)dict["Currency"];
            ProviderName = (string)dict["ProviderName"];
            Price = (long)dict["Price"];
            StoreCredit = (long)dict["StoreCredit"];
        }
    }

    public class CreateCartResult
    {
        public class CartItem
        {
            public long ItemId;
            public IDictionary Prices;
            public string ObjectName;
            public IDictionary VCAmount;
            /// <summary>
            /// This stays null when the server omits ValidUsageCount.
            /// </summary>
            public long? ValidUsageCount;
            public string DisplayName;
            public string Description;
            public string ClassName;
            public CartItem(IDictionary dict)
            {
                ItemId = (long)dict["ItemId"];
                Prices = dict["Prices"] as IDictionary;
                ObjectName = (string)dict["ObjectName"];
                VCAmount = (IDictionary)dict["VCAmount"];
                if(dict.Contains("ValidUsageCount")) ValidUsageCount = (long?)(long)dict["ValidUsageCount"];
                DisplayName = (string)dict["DisplayName"];
                Description = (string)dict["Description"];
                ClassName = (string)dict["ClassName"];
            }
        }
        public List<CartItem> Contents = new List<CartItem>();
        public List<PaymentOption> PaymentOptions = new List<PaymentOption>();
        public bool bSucceeded;
    	public bool bFailed;
        public string OrderId;
        public IDictionary VirtualCurrency;
        public string ErrorCode;
		public bool bAttempted;
    }

    /// <summary>
    /// The deltas are added to UnappliedCurrencyDeltas before the session check. Without a session
    /// nothing is sent, but the deltas stay queued and are carried by the next save that has one.
    /// </summary>
    public static IEnumerator UpdateCurrentPlayerData(List<ModifyCurrencyParam> currency, string saveData, string timestampStr)
    {
        foreach (ModifyCurrencyParam m in currency)
            instance.UnappliedCurrencyDeltas[GameCurrencyComponent.GetTwoCharCode(m.CurrencyType)] += m.DeltaAmount;
        if (HasSession)
        {
            // The deltas are snapshotted before being zeroed, so they can be put back if this save
            // is abandoned or session recovery fails.
            Dictionary<string, int> preDeltas = new Dictionary<string, int>(instance.UnappliedCurrencyDeltas);
            // Only the TK and BC entries are cleared here, and only those two are written into the
            // payload.
            instance.UnappliedCurrencyDeltas["TK"] = 0;
            instance.UnappliedCurrencyDeltas["BC"] = 0;
            // For example, TK 5 and BC -2 produce the fragment , "VirtualCurrencyAdjustments": {
            // "TK" : 5, "BC" : -2}.
            string localDeltaStr = ", \"VirtualCurrencyAdjustments\": { \"TK\" : " + preDeltas["TK"] + ", \"BC\" : " + preDeltas["BC"] + "}";
        	// The fragment is spliced in two characters before the end of saveData. That requires
        	// saveData to be at least two characters long, with its last two characters closing
        	// the object the fragment joins.
        	LatestSaveData = saveData.Insert(saveData.Length - 2, localDeltaStr);
            bool bSaveBad = false;
            // The header length is taken from the uncompressed string, before gzip is applied.
            Hashtable headers = CreatePostHeader(LatestSaveData.Length);
            headers.Add("Content-Encoding", "gzip");
            // ASCIIEncoding turns any non-ASCII character in the save into '?'.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] data = encoding.GetBytes(LatestSaveData);
            data = GzipBytes(data);
            performingSaveCount++;
            // Each call takes a new index. A failing older save compares it with currentSaveIndex
            // to see whether a newer save has started since.
            int saveIndex = ++instance.currentSaveIndex;
            // The loop runs until bSaveBad is set. That happens both when a save completes and
            // when an errored save learns a newer one has begun.
            do
            {
                // The URL is rebuilt on each pass, so a session ticket refreshed by RecoverSession
                // is used on the retry.
                string url = protocol + host + "/ToyRush/UpdateCurrentPlayerDataAndVirtualCurrencyBalance?SessionTicket=" + instance.toyRushSessionTicket;
                var w = new WWW(url, data, headers);
                yield return w;
                string responseHeaderString;
                ProcessResponseHeaders(w, out responseHeaderString);
                // On a transport error or an HTML response, the coroutine waits 2 seconds and
                // retries with the same data. If a newer save started during the wait, this one
                // stops and restores its deltas instead.
                if (w.IsError())
                {
                     MonoBehaviour.print("UpdateCurrentPlayerData protocol error " + (w.error ?? w.text));
                     yield return new WaitForSeconds(2.0f);
                     if (instance.currentSaveIndex != saveIndex)
                     {
                        bSaveBad = true;
                        ReapplyCurrencyDeltas(instance.UnappliedCurrencyDeltas, preDeltas);
                     }
                     // In a do-while, continue jumps to the condition, so the loop ends if
                     // bSaveBad was just set and retries otherwise.
                     continue;
                }

                int error = 0;
                IDictionary dict = null;
                // An empty header string leaves error at 0, which the switch treats as a completed
                // save.
                if (responseHeaderString != string.Empty)
                {
                    var response = Json.Deserialize(responseHeaderString);
                    error = GetErrorCode(response);
                    dict = response as IDictionary;
                }

                var emptySession = new BoolWrapper();
                var invalidToken = new BoolWrapper();
                switch (error)
                {
	                // After session recovery succeeds, the loop sends the same data again. If
	                // recovery fails, the deltas are restored and the counter decremented before
	                // the throw ends the coroutine.
	                case 5001: // TooLateLoginToken
	                    yield return instance.MainCoroutineHost.StartCoroutine(RecoverSession(instance.MainCoroutineHost, emptySession, invalidToken));
	                    if (emptySession.val || invalidToken.val) //if recovery fails. break loop and leave some unapplied deltas
	                    {
	                        ReapplyCurrencyDeltas(instance.UnappliedCurrencyDeltas, preDeltas);
	                        performingSaveCount--;
	                        saveSucceeded = false;
	                        throw new System.Exception("Could not save: Session recovery failed!");
	                    }
	                    break;
	                // Every error code other than 5001, including 0, counts as a completed save.
	                default:
	                    MonoBehaviour.print("Save complete " + performingSaveCount);
	                    bSaveBad = true;
	                    saveSucceeded = true;
	                    if(timestampStr != null)
	                    {
	                        instance.timestampStrs.Enqueue(timestampStr);
	                    }
	                    // timestampStrs keeps the 10 most recent entries. When an enqueue brings
	                    // the count to 11, the oldest is dropped.
	                    if(instance.timestampStrs.Count > 10)
	                    {
	                        instance.timestampStrs.Dequeue();
	                    }
	                    break;
                }
				
                //apply the server's vc balance
                if (dict != null && dict.Contains("VirtualCurrencyBalances"))
                {
                    instance.UpdateServerCurrency(dict["VirtualCurrencyBalances"] as IDictionary, true);
                }
            } while (!bSaveBad);

            // This decrement pairs with the increment before the loop. The failed-recovery path
            // decrements on its own before throwing.
            performingSaveCount--;
		}
    }
    
    /// <summary>
    /// Only transport or HTML errors trigger a retry, for up to four requests in all. After each
    /// failure the check runs 3&gt;0, 2&gt;0, 1&gt;0, then 0&gt;0, which stops. Failures while
    /// parsing the response are logged and not retried.
    /// </summary>
    public static IEnumerator CompletePurchase(string orderId, BoolWrapper succeeded = null, CompletePurchaseResult result = null)
    {
        var url = protocol + host + "/GameClient/CompletePurchase";
        var info = new Dictionary<string, object>();
        info.Add("OrderId", orderId);
        var jInfo = Json.Serialize(info);
        var headers = CreatePostHeader(jInfo.Length);
        var encoding = new ASCIIEncoding();
        var data = encoding.GetBytes(jInfo);
        int tries = 3;
        bool retry;
        do
        {
            retry = false;
            // send request
            var w = new WWW(url, data, headers);
            
            // yield until response recieved
            {
                yield return w;   
            }
            
            // get headers
            string responseHeaderString;
            ProcessResponseHeaders(w, out responseHeaderString);

            if (w.IsError())
            {
                MonoBehaviour.print("CompletePurchase protocol failure " + (w.error ?? w.text));
                retry = true;
            }
            else
            {
                try
                {
                    var vInfo = (IDictionary)Json.Deserialize(responseHeaderString);
                    // A null result throws here and the exception is only logged. Callers
                    // therefore need to pass a result to receive any data or success flag.
                    result.FromDict(vInfo);
                    // For any status other than Succeeded, succeeded is left unchanged and no
                    // items are added to the inventory.
                    if (result.Purchase.Status == ETransactionStatus.Succeeded)
                    {
                        if (succeeded != null) succeeded.val = true;
                        foreach(ItemUnitSummary usum in result.Items) InventoryItems.Add(usum.ItemUnitId, usum);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        } while (retry && tries-- > 0);
    }

    public class PurchasableItemResult
    {
        public List<PurchasableItem> items = new List<PurchasableItem>();
        public string catalogVersion;
    }

    public class CompletePurchaseResult
    {
        public class PurchaseData
        {
            public ETransactionStatus Status;
            public PurchaseData(IDictionary dict)
            {
                // The numeric status maps to ETransactionStatus by declaration order. For example,
                // 3 maps to Succeeded.
                Status = (ETransactionStatus)(int)(long)dict["Status"];
            }
        }
        public PurchaseData Purchase;
        public List<ItemUnitSummary> Items = new List<ItemUnitSummary>();
        public string OrderId;
        public IDictionary VirtualCurrency;
        /// <summary>
        /// Items is appended to without being cleared first, so calling FromDict twice duplicates
        /// entries. The server currency is updated on every call.
        /// </summary>
        public void FromDict(IDictionary dict)
        {
            Purchase = new PurchaseData(dict["Purchase"] as IDictionary);
            var ItemsList = dict["Items"] as IList;
            foreach (IDictionary iDict in ItemsList) Items.Add(new ItemUnitSummary(iDict));
            OrderId = (string)dict["OrderId"];
            VirtualCurrency = (IDictionary)dict["VirtualCurrency"];
            //update current player's server virtual currency
            instance.UpdateServerCurrency(VirtualCurrency, false);
        }
    }
    
    /// <summary>
    /// The values are implicit, counting up from 0 in declaration order. Inserting or reordering
    /// members changes how numeric statuses from the server are read.
    /// </summary>
    public enum ETransactionStatus
    {
        CreateCart, //Internal Use Only
        Init,
        /**
        * The transaction is being processed by the provider. 
        */
        Approved,
        /**
        * The transaction was successfully completed. 
        * Items should be provided to the player only with this status.
        */
        Succeeded,
        /**
        * The provider rejected the transaction. 
        * The player should be presented with an error message describing that the transaction failed due to an issue with his payment option.
        */
        FailedByProvider,
        /**
        * A refund has been requested but not yet processed.
        */
        RefundPending,
        /**
        * The transaction was refunded and money returned to the user.
        */
        Refunded,
        RefundFailed,
        /**
        * The provider has initiated a dispute for a credit card charge.
        */
        ChargedBack,
        /**
        * The transaction was rejected by the service. 
        * The user should be presented with an error message that their transaction failed without being given any additional information about the cause. 
        */
        FailedByLanritro,
        /**
        * Depreciated; never occurs. Maps to Refunded. 
        */
        Revoked,
        /**
        * Depreciated; never occurs. Maps to Succeeded. 
        */
        TradePending,
        /**
        * Depreciated; never occurs. Maps to Succeeded. 
        */
        Upgraded,
        /**
        * If the status is Other, the user should be asked to open a support ticket with us and provide the OrderId
        */
        Other,
        Failed
    }
};
