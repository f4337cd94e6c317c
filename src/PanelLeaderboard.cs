/*
 * Shows a scrolling leaderboard of medals for three modes: global players, the player's own clan,
 * and global clans. Rows are created lazily by the drag list through the callbacks passed in
 * Awake. When a visible row has no cached entry, the panel records the wanted position, and a
 * single SyncBoard loop fetches a window of entries around it through the mode's fetch delegate.
 * Results go into one cache per mode, keyed by rank index. In global mode the list covers only the
 * current division's rank range, so indices are shifted between drag list positions and absolute
 * ranks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelLeaderboard : MonoBehaviour {
	[EnumArrayAttr(typeof(LeaderboardType))]
	public UICheckbox[] ModeTabs;
	
	public enum LeaderboardType{
		GLOBAL,
		MYCLAN,
		GLOBALCLANS,
		MAX
	}
	delegate IEnumerator GetLeaderboardDataDelegate(int index, List<UberNet.LeaderboardEntryData> newData, string uberId);
	public GameObject DragElementPrefab;
	public FastDragList dragList;
	
	public GameObject LeagueFilterSelect;
	
	private const int defaultMaxLeaderboardEntries = 100000000;
	private Stack<GameObject> FreeList = new Stack<GameObject>();
	int currentDivision = -1;
	int currentDivisionMin;
	int currentDivisionMax = 1000000000;
	
	/// <summary>
	/// One cache per leaderboard mode, built lazily by GetCacheData. The index fields hold -1 until
	/// the matching entry has been fetched; max is the row count used for non-global modes and
	/// shrinks once a fetch reaches the end of the board.
	/// </summary>
	class CacheData{
		public SortedList<int, UberNet.LeaderboardEntryData> Data = new SortedList<int, UberNet.LeaderboardEntryData>();
		public System.DateTime LastUpdated = System.DateTime.MinValue;
		public int targetIndex = -1;
		public int playerIndex = -1;
		public int max = 10000000;
	}
	
	/// <summary>
	/// Size of the window requested per fetch; RecalculateIndex starts the window half this far
	/// before the wanted row.
	/// </summary>
	readonly int numEntriesToRetrieve = 51;
	int desiredIndex = -1;
	System.DateTime lastChangeTime = System.DateTime.MinValue;
	GetLeaderboardDataDelegate CurrentLeaderboardFunc;
	private CacheData[] Cache = new CacheData[(int)LeaderboardType.MAX];
	LeaderboardType currentLeaderboardType;
	CacheData GetCacheData(LeaderboardType type)
	{
		int index = (int)type;
		if(Cache[index] == null)
		{
			Cache[index] = new CacheData();
		}
		return Cache[index];
	}
	
	SortedList<int, UberNet.LeaderboardEntryData> LeaderboardData{
		get{
			return (GetCacheData(currentLeaderboardType).Data);
		}
	}
	
	int maxLeaderboardEntries = defaultMaxLeaderboardEntries;
	string JumpToUberId;
	
	void Awake()
	{
		dragList.Init(GetMaxItems, CreateListItem, FreeListItem);
		if (currentLeaderboardType != LeaderboardType.GLOBAL){
			LeagueFilterSelect.SetActive(false);
		}

	}
	
	public static void StaticOpen(LeaderboardType type, string uberId = null)
	{
		GameObject.Find("Player").GetComponent<UIPanelReferences>().Leaderboard.Open(type, uberId);
	}
	
	
	void SetupFilterList()
	{
		UIPopupList popup = LeagueFilterSelect.GetComponent<UIPopupList>();
		if (popup.items.Count <= 1)
		{
			// hasn't been filled out yet
			string[] names = LeaderboardDivisionManager.GetDivisionNameList();
			popup.items = new List<string>(names);
		}
		popup.selection = popup.items[currentDivision];
	}
	
	public void Open(LeaderboardType type, string uberId = null)
	{
		// Tab 1 is the MYCLAN tab, so it is only offered when the player has a clan.
		ModeTabs[1].gameObject.SetActive(GameObject.Find("Player").GetComponent<ClanManager>().HasMyClan);
		ModeTabs[(int)type].isChecked = true;
		currentLeaderboardType = type;
		currentDivision = LeaderboardDivisionManager.GetDivisionIndex();
		LeaderboardDivisionManager.GetDivisionBounds(currentDivision, out currentDivisionMin, out currentDivisionMax);
		switch(type)
		{
		case LeaderboardType.GLOBAL:
			CurrentLeaderboardFunc = GetGlobalLeaderboardData;
			maxLeaderboardEntries = defaultMaxLeaderboardEntries;
			desiredIndex = -1;
			LeagueFilterSelect.SetActive(true);
			// With no explicit id, the first global fetch centres on the local player.
			if (uberId == null){
				uberId = UberNet.GetUberId();
			}
			break;
		case LeaderboardType.MYCLAN:
			CurrentLeaderboardFunc = GetMyClanLeaderboardData;
			maxLeaderboardEntries = defaultMaxLeaderboardEntries;
			desiredIndex = 0;
			LeagueFilterSelect.SetActive(false);
			break;
		case LeaderboardType.GLOBALCLANS:
			CurrentLeaderboardFunc = GetGlobalClanLeaderboardData;
			maxLeaderboardEntries = defaultMaxLeaderboardEntries;
			// For GLOBALCLANS the id is the player's clan id; with no clan, the board loads from
			// the top instead.
			desiredIndex = uberId == null ? 0 : -1;
			LeagueFilterSelect.SetActive(false);
			break;
		}
		SetupFilterList();
		
		// force new data if it's old 
		if(GetCacheData(currentLeaderboardType).LastUpdated.AddMinutes(5f) < UberNet.UtcNow)
		{
			GetCacheData(currentLeaderboardType).Data.Clear();
		}
		
		bool wasActive = gameObject.activeSelf;
		gameObject.SetActive(true);
		dragList.InvalidateItems(true);
		// If a sync loop is already running, this call only hands it the new target and then
		// exits.
		StartCoroutine(SyncBoard(uberId, desiredIndex));
		if(wasActive == false) {
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", true);
		}
		
		// Scrolls to the start of the list, the same position OnTopClick uses.
		dragList.MoveAbsolute(dragList.TotalWidth/2 - dragList.CellSize/2 - dragList.ConstrainPadding);
	}
	
	void OnClose()
	{
		gameObject.SetActive(false);
		// Deactivating the object stops its coroutines before the loop reaches its own reset, so
		// the guard is cleared here to let the next Open start a new loop.
		syncRunning = false;
		GameObject.Find("Player").GetComponent<UIPanelReferences>().ExpUI.BroadcastMessage("SetHidden", false);
	}
	
	void OnOpenSessionWait()
	{
		OnClose();
	}
	
	/// <summary>
	/// For global mode the count is the size of the division's rank range, e.g. min 200 and max 299
	/// give 100 rows.
	/// </summary>
	int GetMaxItems()
	{
		if (currentLeaderboardType == LeaderboardType.GLOBAL){
			return 1 + currentDivisionMax - currentDivisionMin;
		}
		return GetCacheData(currentLeaderboardType).max;
	}
	
	/// <summary>
	/// Global mode maps an absolute rank to a position within the division, e.g. rank 205 with min
	/// 200 becomes row 5; the other modes use ranks directly.
	/// </summary>
	int ConvertToDraglistIndex(int index)
	{
		if (currentLeaderboardType == LeaderboardType.GLOBAL){
			index -= currentDivisionMin;
		}
		return index;
	}
	
	int ConvertFromDraglistIndex(int index)
	{
		if (currentLeaderboardType == LeaderboardType.GLOBAL){
			index += currentDivisionMin;
		}
		return index;
	}
	
	GameObject CreateListItem(int index)
	{
		// Positions outside the current division get no row.
		if (!DivisionOk(index)){
			return null;
		}
		
		index = ConvertFromDraglistIndex(index);
		GameObject ret;
		if(FreeList.Count > 0) {
			ret = FreeList.Pop();
		} else {
			ret = NGUITools.AddChild(dragList.gameObject, DragElementPrefab, false);
		}
		ret.SetActive(true);
		
		if(LeaderboardData.ContainsKey(index)) {
			ret.GetComponent<LeaderboardElement>().SetLeaderboardData(LeaderboardData[index], currentLeaderboardType != LeaderboardType.GLOBALCLANS);
		} else {
			// Missing data: store the wanted row and the time of the request, so SyncBoard fetches
			// it after a one-second pause with no new misses.
			desiredIndex = ConvertToDraglistIndex(index);
			lastChangeTime = System.DateTime.UtcNow;
			ret.SendMessage("SetWaitingForData", index);
		}
		return ret;
	}
	
	bool syncRunning = false;
	/// <summary>
	/// Runs while the panel is active and fetches whenever a target row or id is set. Later calls
	/// only replace the target and return, because of the syncRunning guard.
	/// </summary>
	IEnumerator SyncBoard(string uberId = null, int newTargetPosition = -1)
	{
		JumpToUberId = uberId;
		desiredIndex = newTargetPosition;
		
		// only allow one instance of this running at a time
		if(syncRunning == false) {
			syncRunning = true;
			while(gameObject.activeSelf)
			{
				if ((desiredIndex != -1 || JumpToUberId != null))
				{
					// wait until recent changes are done
					while((System.DateTime.UtcNow - lastChangeTime).TotalSeconds < 1.0)
					{
						yield return 0;
					}
					
					CacheData currentCacheData = GetCacheData(currentLeaderboardType);
					
					// keep a local copy
					int index = desiredIndex;
					desiredIndex = -1;
					List<UberNet.LeaderboardEntryData> newData = new List<UberNet.LeaderboardEntryData>();
					int oldMaxItems = GetMaxItems();
					// The fetch delegates set JumpToUberId to null, so the id is copied first in
					// order to match it in the results.
					string targetUberId = JumpToUberId;
					index = RecalculateIndex(index);
					//do a web call to sync to a specific position or uberid
					yield return StartCoroutine(CurrentLeaderboardFunc(index, newData, JumpToUberId));
					
					currentCacheData.targetIndex = -1;
					foreach(var data in newData)
					{
						currentCacheData.Data[data.index] = data;
						if (targetUberId != null && data.Id == targetUberId)
						{
							currentCacheData.targetIndex = data.index;
							// The division is updated without a refetch, so global mode shows the
							// division that contains the target.
							SetDivision(LeaderboardDivisionManager.GetDivisionIndex(data.index), false);
						}
						if (data.Id == UberNet.GetUberId())
						{
							currentCacheData.playerIndex = data.index;
						}
					}
					
					// A short, non-empty reply means the end of the board was reached, e.g. 30
					// entries ending at rank 129 set max to 130.
					if (newData.Count < numEntriesToRetrieve && newData.Count > 0)
					{
						currentCacheData.max = newData[newData.Count - 1].index+1;
					}
					currentCacheData.LastUpdated = UberNet.UtcNow;
					
					// A changed row count needs the rows rebuilt; otherwise existing rows are
					// updated in place, but only if the user has not switched modes during the
					// fetch.
					if (oldMaxItems != GetMaxItems())
					{
						dragList.InvalidateItems(false);
					}
					else if (currentCacheData == GetCacheData(currentLeaderboardType)){
						// messaging target data to the drag list items if it wasn't invalidated (if it was then they are creating stuff anyway)
						BroadcastMessage("UpdatedData", currentCacheData.Data);
						BroadcastMessage("SetIsPlayers", currentLeaderboardType != LeaderboardType.GLOBALCLANS);
					}
	
					if (currentCacheData.targetIndex != -1)
					{
						dragList.GetComponent<DragListCenterOnChild>().CenterOnSpecificChild(ConvertToDraglistIndex(currentCacheData.targetIndex), true);
					}
				}
				else{
					yield return 0;
				}
			}
			syncRunning = false;
		}
	}
	
	/// <summary>
	/// Turns the wanted row into the start of the fetch window, e.g. 100 becomes 75 and 10 is
	/// clamped to 0; -1 means no position and is passed on unchanged.
	/// </summary>
	int RecalculateIndex(int oldIndex)
	{
		if (oldIndex == -1)
		{
			return -1;
		}
		return Mathf.Max(0, oldIndex - numEntriesToRetrieve/2);
	}
	
	IEnumerator GetFakeLeaderboardData(int index, List<UberNet.LeaderboardEntryData> newData, string uberId)
	{
		JumpToUberId = null;
		//target index is the center of the list, so where does the list start?
		
		yield return new WaitForSeconds(2f);
		int baseIndex = index - 25;
		if(baseIndex < 0) {
			baseIndex = 0;
		}
		for(int i=0; i<50; ++i) {
			UberNet.LeaderboardEntryData newEntry = new UberNet.LeaderboardEntryData();
			newEntry.DisplayName = "abcd "+(baseIndex+i).ToString();
			newEntry.Id = "1234";
			newEntry.index = baseIndex+i;
			newEntry.Value = UnityEngine.Random.Range(1, 10000);
			newData.Add(newEntry);
		}
	}
	
	IEnumerator GetMyClanLeaderboardData(int index, List<UberNet.LeaderboardEntryData> newData, string uberId)
	{
		JumpToUberId = null;
		ClanManager manager = GameObject.Find("Player").GetComponent<ClanManager>();
		if(manager.HasMyClan == true) {
			yield return StartCoroutine(UberNet.GetClanLeaderboard("Medals", manager.MyClan.clanId, newData));
		}
	}
	
	IEnumerator GetGlobalLeaderboardData(int index, List<UberNet.LeaderboardEntryData> newData, string uberId)
	{
		JumpToUberId = null;
		// The window start is still a drag list position here, so it is converted back to an
		// absolute rank.
		yield return StartCoroutine(UberNet.GetGlobalLeaderboard("Medals", newData, ConvertFromDraglistIndex(index), uberId, numEntriesToRetrieve));
	}
	
	IEnumerator GetGlobalClanLeaderboardData(int index, List<UberNet.LeaderboardEntryData> newData, string clanId)
	{
		JumpToUberId = null;
		yield return StartCoroutine(UberNet.GetGlobalClanLeaderboard("Medals", newData, index, clanId, numEntriesToRetrieve));
	}
	
	/// <summary>
	/// Hidden rows are pooled and reused by CreateListItem instead of being destroyed.
	/// </summary>
	void FreeListItem(GameObject item)
	{
		item.SetActive(false);
		FreeList.Push(item);
	}
	
	void OnClan(bool isChecked)
	{
		if(isChecked && currentLeaderboardType != LeaderboardType.MYCLAN) {
			Open(LeaderboardType.MYCLAN);
		}
	}
	
	void OnGlobal(bool isChecked)
	{
		if(isChecked && currentLeaderboardType != LeaderboardType.GLOBAL) {
			Open(LeaderboardType.GLOBAL, UberNet.GetUberId());
		}
	}
	
	void OnClanGlobal(bool isChecked)
	{
		ClanManager clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
		if(isChecked && currentLeaderboardType != LeaderboardType.GLOBALCLANS) {
			Open(LeaderboardType.GLOBALCLANS, clanManager.HasMyClan ? clanManager.MyClan.clanId : null);
		}
	}
	
	/// <summary>
	/// Jumps to the player's row if its position is cached; otherwise fetches around the player's
	/// id, or around the clan id in clan mode, and does nothing when the player has no clan.
	/// </summary>
	void OnMeClick(GameObject btn)
	{
		if (GetCacheData(currentLeaderboardType).playerIndex != -1)
		{
			dragList.GetComponent<DragListCenterOnChild>().CenterOnSpecificChild(ConvertToDraglistIndex(GetCacheData(currentLeaderboardType).playerIndex), true);
		}
		else if (currentLeaderboardType != LeaderboardType.GLOBALCLANS)
		{
			StartCoroutine(SyncBoard(UberNet.GetUberId()));
		}
		else
		{
			ClanManager clanManager = GameObject.Find("Player").GetComponent<ClanManager>();
			if (clanManager.HasMyClan)
			{
				StartCoroutine(SyncBoard(clanManager.MyClan.clanId));
			}
		}
	}
	
	void OnTopClick(GameObject btn)
	{
		dragList.MoveAbsolute(dragList.TotalWidth/2 - dragList.CellSize/2 - dragList.ConstrainPadding);
		dragList.DisableSpring();
	}
	
	void OnLeagueFilter(string selectedLeague)
	{
		// The selection is expected to be the prefix followed by a division number; if parsing
		// fails, TryParse leaves division 0.
		if (selectedLeague.StartsWith("DivisionName"))
		{
			string selectedDivisionString = selectedLeague.Substring(12);
			int selectedDivision = 0;
			int.TryParse(selectedDivisionString, out selectedDivision);
			SetDivision(selectedDivision, true);
		}
	}
	
	/// <summary>
	/// Changes the division bounds only on a real change. With sync set, the rows are rebuilt and
	/// loading starts at the top of the new division.
	/// </summary>
	void SetDivision(int index, bool sync)
	{
		if (currentDivision != index)
		{
			currentDivision = index;
			LeagueFilterSelect.GetComponent<UIPopupList>().selection = LeaderboardDivisionManager.GetDivisionName(index);
			LeaderboardDivisionManager.GetDivisionBounds(index, out currentDivisionMin, out currentDivisionMax);
			if (sync)
			{
				dragList.InvalidateItems(true);
				StartCoroutine(SyncBoard(newTargetPosition: 0));
			}
		}
	}
	
	bool DivisionOk(int index)
	{
		// Only global mode with a known division limits rows to the division's range.
		if (currentLeaderboardType == LeaderboardType.GLOBAL && currentDivision >= 0)
		{
			return index >= 0 && index <= currentDivisionMax - currentDivisionMin;
		}
		return true;
	}
	
}
