/*
 * Shows the player's quests in a FastDragList, ordered so that completed quests come first.
 * ResetQuestList finds the QuestManager on the "Player" object and builds indexList, a sorted list
 * of positions in QuestMan.quests. The drag list asks GetNumQuests for the count and
 * CreateQuestEntry for each row, and the row maps through indexList. Later refreshes and quest
 * completions re-sort indexList and invalidate the drag list rather than rebuilding it. Refreshes
 * also broadcast "UpdateQuests" and "UIActive" to child objects and scroll to the first completed
 * quest.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class PanelMainQuest : MonoBehaviour
{

	#region instance variables

	public GameObject QuestListEntryPrefab;
	
	public FastDragList dragList;
	/// <summary>
	/// Positions in QuestMan.quests in display order; entry k of the drag list shows
	/// quests[indexList[k]].
	/// </summary>
	List<int> indexList;
	
	private QuestManager QuestMan;
	private bool bListInited = false;
	private QuestManager.QuestData.QuestCategory SelectedCategory = QuestManager.QuestData.QuestCategory.ALL;
	#endregion

	#region inherited methods
	void Awake () 
	{	
		if (bListInited == false)
			ResetQuestList();
	}

	void OnOpenSessionWait()
	{
		OnClose ();
	}
	#endregion

	#region public methods
	/// <summary>
	/// The first call builds the list, and later calls re-sort it because completion states and
	/// percentages may have changed since the last sort.
	/// </summary>
	void UpdateQuestPanel() {
		if(bListInited == false)
			ResetQuestList();
		else{
			Resort ();
			dragList.InvalidateItems(false);
		}
				
		this.BroadcastMessage( "UpdateQuests", SendMessageOptions.DontRequireReceiver );
		this.BroadcastMessage( "UIActive", true, SendMessageOptions.DontRequireReceiver);
		CenterOnCompleted ();
	}
	
	// Centers the drag list on the first completed quest
	void CenterOnCompleted()
	{
		DragListCenterOnChild DLCenter = dragList.GetComponent < DragListCenterOnChild > ();
		if (DLCenter != null) {
			// FindIndex returns a position in the sorted indexList, not in QuestMan.quests.
			// Because Resort puts completed quests first, this is 0 when any quest is complete and
			// -1 otherwise.
			int index = indexList.FindIndex (
				//predicate
				i => QuestMan.quests [i].CompletionState == QuestManager.QuestData.ECompletionState.COMPLETE
			);
			if(index != -1)
				DLCenter.CenterOnSpecificChild (index, false);
		}
	}
	#endregion
	
	#region private methods
	int GetNumQuests() {
		return QuestMan.quests.Count;
	}

	GameObject CreateQuestEntry(int index) {
		GameObject go = null;
		
		if( index >= 0 && index < QuestMan.quests.Count ) {
			// Each call adds a new child, because Init passes no release callback to pool rows.
			go = NGUITools.AddChild(dragList.gameObject, QuestListEntryPrefab);
			go.BroadcastMessage( "UpdateInfo", QuestMan.quests[indexList[index]] );
		}
				
		return go;
	}
	
	void ResetQuestList() {
		// Starts as the identity order 0..n-1 and is then sorted.
		indexList = new List<int>();

		GameObject goPlay = GameObject.Find("Player");
		QuestMan = goPlay.GetComponent<QuestManager>();
		
		for (int i = 0; i < QuestMan.quests.Count; i++) {
			indexList.Add(i);
		}		
		
		Resort ();
		
		// The null third argument means the drag list gets no release callback.
		dragList.Init(GetNumQuests, CreateQuestEntry, null);
		dragList.InvalidateItems(false);
		// The flag is set last, so a failure above leaves the next call to UpdateQuestPanel or
		// Awake to try the rebuild again.
		bListInited = true;
	}
	
	void QuestEntryClicked( QuestManager.QuestData quest ) {
		QuestMan.SetSelectedQuest( quest );
	}

	void OnSelectQuest( QuestManager.QuestData quest ) {
	}

	void OnQuestUpdated( QuestManager.QuestData quest ) {
		// update the GUI
		dragList.gameObject.BroadcastMessage( "OnQuestUpdated", quest );		
	}

	/// <summary>
	/// Returns the first comparison result unless it is a tie, so b acts only as a tie-breaker.
	/// </summary>
	private static int NonZero(int a, int b)
	{
		return (a == 0) ? b : a;
	}

	private void Resort()
	{
		// Order: (1) Complete ; then by completion state ; then by % Complete
		indexList.Sort ((x, y) => QuestCompare (QuestMan.quests [x], QuestMan.quests [y], QuestMan));
	}

	private static int QuestCompare (QuestManager.QuestData x, QuestManager.QuestData y, QuestManager qm)
	{
		// Completed quests sort ahead of all others, whatever their percentages.
		if(x.CompletionState == QuestManager.QuestData.ECompletionState.COMPLETE && y.CompletionState != QuestManager.QuestData.ECompletionState.COMPLETE)
		{
			return -1;
		}
		if(y.CompletionState == QuestManager.QuestData.ECompletionState.COMPLETE && x.CompletionState != QuestManager.QuestData.ECompletionState.COMPLETE)
		{
			return 1;
		}
		// Other quests sort by CompletionState order. Ties go in descending percent, because y is
		// compared to x: for x at 80 and y at 30, 30.CompareTo(80) is negative, so x comes first.
		return NonZero(
			x.CompletionState.CompareTo(y.CompletionState),
			qm.QuestPercentComplete(y).CompareTo(qm.QuestPercentComplete(x)));
	}
	
	void OnQuestCompleted(QuestManager.QuestData quest)
	{
		if (bListInited) {
			Resort ();
			dragList.InvalidateItems(false);
		}
	}

	void SelectQuestCategory( QuestManager.QuestData.QuestCategory Category )
	{
		this.SelectedCategory = Category;
	}

	void OnQuestManagerEnabled( bool bEnable )
	{
		if( bEnable == false )
			gameObject.SetActive(false);
	}
	
	void OnClose() {
		gameObject.SetActive(false);
		BroadcastMessage( "UIActive", false, SendMessageOptions.DontRequireReceiver);
    }
	void OnTabAchievements(bool isActive)
	{		
		// The panel is refreshed before the list is shown, so the rows show current data when they
		// appear.
		if(isActive && !dragList.gameObject.activeSelf)
		{
			UpdateQuestPanel();
			dragList.gameObject.SetActive(true);
		}
		else if(!isActive && dragList.gameObject.activeSelf)
		{
			dragList.gameObject.SetActive(false);
		}
	}

	void OnGooglePlayAchievements()
	{
		// Achievements open only when signed in to Play Games; otherwise the click does nothing.
		if(PlayGameServices.isSignedIn())
		{
			PlayGameServices.showAchievements();
		}
	}
	#endregion
}
