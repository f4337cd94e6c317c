/*
 * Stores the player's defense history and the ids of recently attacked players, and moves both
 * through the save context. Each DefenseData record reads and writes its own fields. A record
 * whose serialization throws has its LanritroId cleared, and the outer Serialize drops such
 * records after loading and sorts the rest oldest first. Saving first prunes old records, and
 * SerializeUnsavedReplays writes record replays into a fixed ring of keyed slots. Recent attack
 * ids go out as a snapshot and come back into use only through LoadComplete on a new login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SavedDefenseData : MonoBehaviour, ISerializable {

	public class DefenseData : ISerializable {
		public string LanritroId;
		public string DisplayName;
		public string AvatarImgAttacker;
		public string AvatarImgDefender;
		public string AvatarQuoteAttacker;
		public string AvatarQuoteDefender;
		public string ClanNameAttacker;
		public string ClanNameDefender;
		public System.DateTime Timestamp;
		public int Tickets;
		public bool bRevengeTaken;
		public Replay replay;
		public string replayKey;

		/// <summary>
		/// Created with an empty Replay so a load has an object to read the replay into.
		/// </summary>
		public DefenseData() {
			replay = new Replay();
		}

		#region ISerializable implementation

		public bool Serialize (ISerializeContext ctx)
		{
			try {
				bool bRet = true;
				// The four required fields feed bRet with the call placed before && bRet, so every
				// field is still processed after one fails, and the record still reports the
				// failure.
				bRet = ctx.SerializeValue<string>("UberId", ref LanritroId, true) && bRet;
				bRet = ctx.SerializeValue<string>("DisplayName", ref DisplayName, true) && bRet;
				bRet = ctx.SerializeValue<int>("Tickets", ref Tickets, true) && bRet;
				bRet = ctx.SerializeValue<System.DateTime>("Timestamp", ref Timestamp, true) && bRet;
				// Optional fields: their results are ignored, so a missing value does not fail the
				// record.
				ctx.SerializeValue<bool>("Revenge", ref bRevengeTaken, false);
				ctx.SerializeValue<string>("ReplayKey", ref replayKey, false);
				ctx.SerializeValue<string>("AvatarImgAttacker", ref AvatarImgAttacker, false);
				ctx.SerializeValue<string>("AvatarImgDefender", ref AvatarImgDefender, false);
				ctx.SerializeValue<string>("AvatarQuoteAttacker", ref AvatarQuoteAttacker, false);
				ctx.SerializeValue<string>("AvatarQuoteDefender", ref AvatarQuoteDefender, false);
				ctx.SerializeValue<string>("ClanNameAttacker", ref ClanNameAttacker, false);
				ctx.SerializeValue<string>("ClanNameDefender", ref ClanNameDefender, false);
				
				try
				{
					// The replay is always read on load but only written while attacking; in other
					// modes it is left out of the save.
					if(ctx.SerializeMode == ESerializeMode.IN || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING) {
						ctx.SerializeObject("Replay", replay, false);
					}
				}
				catch(System.Exception e)
				{
					// A bad replay only nulls the replay; the record itself still returns the
					// result of its required fields.
					Debug.LogException(e);
					replay = null;
				}
				return bRet;
			} catch(System.Exception e) {
				Debug.LogException(e);
				Debug.Log (LanritroId + ", " + DisplayName + ", " + Timestamp +", " + Tickets + ", " + bRevengeTaken);
			}
			// A null LanritroId marks the record as bad, so the list loader removes it.
			LanritroId = null;
			DisplayName = null;
			return false;
		}
		
		public string SerializedName {
			get { return "DefenseData"; }
		}
		
		public bool SerializedDataMissingIsError {
			get { return false; }
		}

		public bool CanSerializeOut { get { return true; } }

		#endregion
	}


	public List<DefenseData> DefenseList;
	public List<string> RecentAttackIds;
	/// <summary>
	/// Upper bound on RecentAttackIds; AddAttackId drops the oldest ids beyond it.
	/// </summary>
	public int MaxToAvoid;
	private List<string> SavedAttackIds;
	/// <summary>
	/// Number of replay slots, keyed Replay_0 through Replay_9 by SerializeUnsavedReplays.
	/// </summary>
	private readonly int max_replays = 10;

	public void Awake() {
		DefenseList = new List<DefenseData>();
		RecentAttackIds = new List<string>();
		SavedAttackIds = new List<string>();
	}

	public bool Serialize(ISerializeContext ctx) {
		// Old records are pruned before writing, so they are never saved.
		if(ctx.SerializeMode == ESerializeMode.OUT) {
			ClearOldData();
		}

		IList<DefenseData> origList = DefenseList;
		// Loaded records are filled in place through CreateDefenseData, which grows DefenseList as
		// needed.
		bool bRet = ctx.SerializeObjectList<DefenseData>("DefenseData", ref origList, (index) => { return this.CreateDefenseData(index); }, true);

		if(ctx.SerializeMode == ESerializeMode.IN) {
			// Walks backward so RemoveAt does not shift records that are not yet checked.
			for(int i=DefenseList.Count-1;i>=0;i--) {
				if(DefenseList[i].LanritroId == null) DefenseList.RemoveAt(i);
			}
			Sort();
		}

		// Writes a snapshot of RecentAttackIds; on load the saved ids land only in SavedAttackIds,
		// and the live list stays untouched until LoadComplete.
		if(ctx.SerializeMode == ESerializeMode.OUT) {
			SavedAttackIds.Clear();
			SavedAttackIds.AddRange(RecentAttackIds);
		}
		IList<string> savedIds = SavedAttackIds;
		ctx.SerializeList<string>("RecentAttackIds", ref savedIds, false);
		return bRet;
	}

	private void LoadComplete() {
		//	When first logging in, sync up the local recent attacks to what's saved on the server
		if(GetComponent<PlayerManager>().bNewLogin) {
			// Replaces rather than merges, so ids added locally before the load are dropped.
			RecentAttackIds.Clear();
			RecentAttackIds.AddRange(SavedAttackIds);
		}
	}

	#region ISerializable implementation
	public string SerializedName {
		get { return "SavedDefenseData"; }
	}
	
	public bool SerializedDataMissingIsError {
		get { return false; }
	}
	
	public bool CanSerializeOut { get { return true; } }
	#endregion

	#region Handlers

	/// <summary>
	/// Pads DefenseList with empty records until the index exists, then returns the record there,
	/// reusing existing ones; with 2 records and index 4, three are added and the fifth is
	/// returned.
	/// </summary>
	private DefenseData CreateDefenseData(int index) {
		while(index >= DefenseList.Count) {
			DefenseList.Add(new DefenseData());
		}
		return DefenseList[index];
	}


	#endregion // Handlers

	/// <summary>
	/// Drops records more than 14 days old, then trims to 30 by removing from the front; with 35
	/// left, the first 5 go, which are the oldest once Sort has run.
	/// </summary>
	public void ClearOldData() {
		DefenseList.RemoveAll(x => (UberNet.UtcNow - x.Timestamp).TotalDays > 14);
		if(DefenseList.Count > 30) {
			DefenseList.RemoveRange(0, DefenseList.Count - 30);
		}
	}

	/// <summary>
	/// Gives each record that holds a non-empty replay but no key a slot key, and writes the replay
	/// under it. The first pass marks which slots are taken and the timestamp of the record holding
	/// each; the second pass picks the first free slot, or else the slot with the oldest timestamp.
	/// </summary>
	public  bool SerializeUnsavedReplays(ISerializeContext ctx) {
		System.DateTime?[] usedReplayKeys = new System.DateTime?[max_replays];
		
		// Update the list of usedReplayKeys from what we're currently serializing
		foreach(var def in DefenseList) {
			if(def.replayKey != null) {
				string keyIndStr = def.replayKey.Replace("Replay_", string.Empty);
				int keyIndInd = -1;
				if(int.TryParse(keyIndStr, out keyIndInd)) {
					usedReplayKeys[keyIndInd] = def.Timestamp;
				}
			}
		}

		foreach(var def in DefenseList) {
			if(def.replay != null && !def.replay.IsEmpty) {
				if(def.replayKey == null || def.replayKey == string.Empty) {
					// need to serialize off this replay and generate a key
					int bestNextKeyInd = -1;
					System.DateTime bestKeyTime = System.DateTime.MaxValue;
					
					// Either find an empty slot or take the oldest one if no empty slots
					for(int j=0;j<max_replays;j++) {
						// A free slot gets MinValue, so any record timestamp beats it and the
						// replay is written.
						if(usedReplayKeys[j] == null) {
							bestNextKeyInd = j;
							bestKeyTime = System.DateTime.MinValue;
							break;
						} else if(usedReplayKeys[j] != null) {
							if(usedReplayKeys[j].Value < bestKeyTime) {
								bestNextKeyInd = j;
								bestKeyTime = usedReplayKeys[j].Value;
							}
						}
					}
					
					// A taken slot is reused only by a newer record. With all ten slots full and
					// Replay_3 holding the oldest time, a newer record takes Replay_3 and every
					// other record keyed Replay_3 loses its key. A record older than every slot
					// stays keyless and is not written.
					if(def.Timestamp > bestKeyTime) {
						string newReplayKey = "Replay_" + bestNextKeyInd;
						// We're going to replace an existing key with this
						// For every replay that's using this key, set it to no key
						
						List<DefenseData> defensesWithThisKey = DefenseList.FindAll(d => d.replayKey == newReplayKey);
						defensesWithThisKey.ForEach(o => o.replayKey = null);
						
						// Updating the slot time makes later records in this pass compete against
						// this record.
						usedReplayKeys[bestNextKeyInd] = def.Timestamp;
						def.replayKey = newReplayKey;
						
						ctx.SerializeObject (newReplayKey, def.replay, true);
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Ascending by timestamp, oldest first.
	/// </summary>
	public void Sort() {
		DefenseList.Sort((x, y) => x.Timestamp.CompareTo(y.Timestamp));
	}

	public void AddAttackId(string id) {
		RecentAttackIds.Add(id);
		// Keeps only the newest MaxToAvoid ids, dropping from the front.
		while(RecentAttackIds.Count > MaxToAvoid) {
			RecentAttackIds.RemoveAt(0);
		}
	}

	private void EditorClear() {
	}

	private void UpdateRevenge(string uberid) {
		// Marks every record from that id, not just the newest.
		foreach(DefenseData datum in DefenseList) {
			if(datum.LanritroId == uberid) datum.bRevengeTaken = true;
		}
	}
}
