using UnityEngine;
using System;
using System.Collections.Generic;

public class PanelMainChallenges: MonoBehaviour
{
	/// <summary>
	/// This is the prefab used to create the list entry objects.
	/// </summary>
	public GameObject ChallengeListEntryPrefab;

	/// <summary>
	/// This is the drag list to fill.
	/// </summary>
	public FastDragList dragList;

	/// <summary>
	/// Challenge keys to display
	/// </summary>
	private List<string> challengeKeys;

	/// <summary>
	/// This is the collider that blocks input while the challenge UI is locked.
	/// </summary>
	public Collider BlockingCollider;

	/// <summary>
	/// This is the pool of elements to reuse.
	/// </summary>
	private List<GameObject> listElementPool;

	/// <summary>
	/// True if this has been initialized.
	/// </summary>
	private bool bInitialized = false;
	

	// These functions set up the panel and watch for events.
	void Awake()
	{
		if (!bInitialized)
		{
			challengeKeys = new List<string>();

			// The flag is set before the drag list and events are hooked up, so a later
			// UpdateChallengeList never subscribes a second time.
			bInitialized = true;
			listElementPool = new List<GameObject> ();
			dragList.Init(GetMaxItems, CreateChallengeEntry, this.OnReleaseEntry);			

			ChallengeManager.instance.onChallengeListDownload += OnChallengeListDownload;
			ChallengeManager.instance.onChallengeCountChange += OnChallengeCountChange;
		}
	}
	
	/// <summary>
	/// Released entries are hidden and pooled rather than destroyed, and CreateChallengeEntry takes
	/// from the end of this pool.
	/// </summary>
	void OnReleaseEntry(GameObject entry)
	{
		listElementPool.Add (entry);
		entry.SetActive (false);
	}

	/// <summary>
	/// Updates the challenges list.
	/// </summary>
	void UpdateChallengeList()
	{
		// The list is sorted in place, so the manager's own key list ends up in ascending rating
		// order too.
		challengeKeys = ChallengeManager.instance.AllChallengeKeys;
		challengeKeys.Sort(
			(x,y) => ChallengeManager.instance.GetChallengeData(x).SaveData.rating.CompareTo(
				ChallengeManager.instance.GetChallengeData(y).SaveData.rating
			)
		);
		
		// This runs when UpdateChallengeList is reached before Awake, so the pool and drag list
		// callbacks exist before any entry is built.
		if (!bInitialized)
		{
			listElementPool = new List<GameObject>();
			bInitialized = true;
			dragList.Init(GetMaxItems, CreateChallengeEntry, this.OnReleaseEntry);		
			
			ChallengeManager.instance.onChallengeListDownload += OnChallengeListDownload;
			ChallengeManager.instance.onChallengeCountChange += OnChallengeCountChange;
		}
		else
		{
			// Once initialized, only the items are rebuilt, against the freshly sorted keys.
			dragList.InvalidateItems(false);
		}
	}
	
	int GetMaxItems()
	{
		return challengeKeys.Count;
	}
	
	GameObject CreateChallengeEntry(int index)
	{
		GameObject go = null;
		// An index out of range returns null and takes nothing from the pool.
		if (index >= 0 && index < challengeKeys.Count)
		{
			if(listElementPool.Count > 0)
			{
				// A pooled entry is reused from the end of the list, so the RemoveAt below costs
				// nothing to shift.
				go = listElementPool [listElementPool.Count - 1];
				go.SetActive (true);
				listElementPool.RemoveAt (listElementPool.Count - 1);
				ChallengeListEntry cle = go.GetComponent<ChallengeListEntry> ();
				cle.Init(challengeKeys[index]);
				
			}
			else
			{
				go = NGUITools.AddChild (dragList.gameObject, ChallengeListEntryPrefab);
				ChallengeListEntry cle = go.GetComponent<ChallengeListEntry> ();
				cle.Init(challengeKeys[index]);
				
			}
		}
		return go;
	}

	/// <summary>
	/// Refresh the challenge list and open the panel.
	/// </summary>
	public void Open ()
	{
		UberNet.PutEventExternal("Challenge.UI.Open", "", null);
		UpdateChallengeList ();
		gameObject.SetActive(true);
	}

	public void OnClose() {
		gameObject.SetActive(false);
    }

	/// <summary>
	/// Updates the challenge panel.
	/// </summary>
	void UpdateQuestPanel()
	{
		if(this.bInitialized && dragList.gameObject.activeSelf)
		{
			dragList.InvalidateItems (false);	
		}
	}

	/// <summary>
	/// Lock current challenge UI
	/// </summary>
	void LockChallengeUI(bool bLock)
	{
		BlockingCollider.enabled = bLock;
	}

	/// <summary>
	/// Called from Challenge manager.
	/// </summary>
	private void OnChallengeListDownload() {
		// Downloads and count changes while the panel is hidden are skipped, because Open rebuilds
		// the list anyway.
		if (gameObject.activeInHierarchy) {
			UpdateChallengeList ();
		}		
	}

	private void OnChallengeCountChange(int count, bool bNew) {
		if (gameObject.activeInHierarchy) {
			UpdateChallengeList ();
		}		
	}
}
