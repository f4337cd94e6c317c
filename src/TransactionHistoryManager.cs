/*
 * Keeps a record of completed purchase transaction IDs per platform, the time each UBER-platform
 * ID was recorded, a count of missed transactions, and a list of purchased product IDs. Awake
 * creates the collections and publishes the component through the static instance; the static
 * helpers do nothing until then. Serialize reads or writes every platform list and the other
 * records, then prunes UBER entries older than 21 days. The UBER ID list and UberTransactionTimes
 * are parallel by index, and every add, load and prune keeps their counts equal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransactionHistoryManager : MonoBehaviour, ISerializable {
	public enum TransactionPlatform {
		NONE,
		IOS,
		ANDROID,
		UBER,
		MAX
	}

	/// <summary>
	/// Serialize clears this flag, so a caller can set it, trigger a save and poll until a save
	/// pass has reached this component.
	/// </summary>
	public static bool bWaitingForSave;
	
	/// <summary>
	/// Each list holds IDs without duplicates; the UBER list lines up index for index with
	/// UberTransactionTimes.
	/// </summary>
	protected Dictionary<TransactionPlatform, List<string>> CompletedTransactionIDs;
	protected IList<DateTime> UberTransactionTimes;
    public List<string> PurchasedList;
	public static TransactionHistoryManager instance;
	private int missedTransactions;

    public static bool BoughtConversionPack
    {
        get { 
            if (instance == null || instance.PurchasedList == null) {
                return false;
            }
            return instance.PurchasedList.Find(s => s == "CONVERSIONPACK02") != null;
        }
    }
	
	public static void BoughtProduct(string id)
	{
		if (instance == null || instance.PurchasedList == null) {
			return;
		}
		// Skipping IDs already present keeps the list free of duplicates.
		if (instance.PurchasedList.Find(s => s == id) == null) {
        	instance.PurchasedList.Add(id);
		}
	}
	
	void Awake()
	{
		CompletedTransactionIDs = new Dictionary<TransactionPlatform, List<string>>();
		UberTransactionTimes = new List<DateTime>();
        PurchasedList = new List<string>();
		instance = this;
	}
	
	public void AddTransaction(TransactionPlatform platform, string transactionId)
	{
		List<string> Transactions;
		
		if (!CompletedTransactionIDs.TryGetValue(platform, out Transactions)) {
			Transactions = new List<string>();
			
			CompletedTransactionIDs[platform] = Transactions;
		}
		// A time is added only when a new UBER ID is added, which keeps the ID and time lists the
		// same length.
		if (!Transactions.Exists(s => s == transactionId)) {
			Transactions.Add(transactionId);
			if (platform == TransactionPlatform.UBER) {
				UberTransactionTimes.Add(UberNet.UtcNow);
			}
		}
	}
	
	public bool HasTransaction(TransactionPlatform platform, string transactionId)
	{
		List<string> Transactions;
		
		if (!CompletedTransactionIDs.TryGetValue(platform, out Transactions)) {
			return false;
		}
		
		return Transactions.Exists(s => s == transactionId);
	}
	
	public void AddMissedTransaction()
	{
		missedTransactions++;
	}
	
	public bool Serialize(ISerializeContext ctx)
	{
		bool result = true;
		
		bWaitingForSave = false;
		
		// Walks NONE, IOS, ANDROID and UBER, creating empty lists where missing, so every platform
		// key is written or read and the UBER lookups below cannot miss.
		for (TransactionPlatform platform = TransactionPlatform.NONE; platform < TransactionPlatform.MAX; ++platform) {
			List<string> Transactions;
			
			if (!CompletedTransactionIDs.TryGetValue(platform, out Transactions)) {
				Transactions = new List<string>();
				
				CompletedTransactionIDs[platform] = Transactions;
			}
			
			IList<string> transList = Transactions;
			result = ctx.SerializeList(platform.ToString(), ref transList, true);
		}


		// Clearing before a read means the loaded values replace the in-memory ones instead of
		// adding to them.
		if (ctx.SerializeMode == ESerializeMode.IN) {
			UberTransactionTimes.Clear();
			missedTransactions = 0;
		}
		ctx.SerializeValue("missed", ref missedTransactions);
		ctx.SerializeList("UberTimes", ref UberTransactionTimes, true);

		// Saves without time data get the current time for each UBER ID, so those IDs expire 21
		// days after this load.
		if (ctx.SerializeMode == ESerializeMode.IN && UberTransactionTimes.Count == 0 && CompletedTransactionIDs[TransactionPlatform.UBER].Count != 0) {
			// We didn't have the TransactionTimes set when we had Transactions saved, so assume they all happened recently
			UberTransactionTimes = CompletedTransactionIDs[TransactionPlatform.UBER].ConvertAll(x => UberNet.UtcNow);
		}

        IList<string> list = PurchasedList;
		// If reading the purchase list fails, it is emptied.
		if (!ctx.SerializeList("PurchaseList", ref list, true)) {
            if (ctx.SerializeMode == ESerializeMode.IN) {
                list.Clear();
            }
        }

		// Pruning runs after both saving and loading.
		ClearOldTransactions();
		return result;
	}
	
	private void ClearOldTransactions()
	{
		// On a mismatch, every UBER time is reset to now and nothing is pruned this pass.
		if (UberTransactionTimes.Count != CompletedTransactionIDs[TransactionPlatform.UBER].Count)
		{
			// Something went wrong here, guess when the transactions happened now so we don't get infinite looping
			UberTransactionTimes = CompletedTransactionIDs[TransactionPlatform.UBER].ConvertAll(x => UberNet.UtcNow);
			Debug.LogError("Transaction time/count mismatch");
			return;	
		}
		
		// Walking backwards keeps the indices not yet visited valid after RemoveAt.
		for (int i = UberTransactionTimes.Count - 1; i >= 0; i--)
		{
			// Example: an entry recorded on day 0 is removed on the first pass after day 21 has
			// passed.
			if (UberTransactionTimes[i].AddDays(21) < UberNet.UtcNow)
			{
				// Transaction is too old to be handed back to us again
				UberTransactionTimes.RemoveAt(i);
				CompletedTransactionIDs[TransactionPlatform.UBER].RemoveAt(i);
			}
		}
	}

    public string SerializedName
    {
        get { return "TransactionHistoryManager"; }
    }

    public bool SerializedDataMissingIsError
    {
        get { return false; }
    }

    public bool CanSerializeOut
    {
        get { return true; }
    }
}
