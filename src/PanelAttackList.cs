/*
 * Fills a scrolling grid with one row per saved defense entry, rebuilding it from scratch on each
 * Show. It also handles row actions: a revenge attack hands the entry's id to the army manager,
 * and watching a replay plays a stored replay or fetches one by key before closing the attack UI.
 */
using UnityEngine;

public class PanelAttackList : MonoBehaviour {
	public GameObject ElementPrefab;

	public UIDraggablePanel DraggablePanel;
	public UIGrid Grid;

	public void Show() {
		base.gameObject.SetActive(true);
		
		// Walks children backwards so removing them does not shift the indices still to be
		// visited. Each child is deactivated first because Destroy only takes effect later in the
		// frame.
		for (int i = Grid.transform.childCount - 1; i >= 0; i--)
		{
			Transform t = Grid.transform.GetChild(i);
			t.gameObject.SetActive(false);
			Destroy(t.gameObject);
		}

		SavedDefenseData defenseData = GameObject.Find("Player").GetComponent<SavedDefenseData>();
		// Rows get descending four-digit name suffixes: 9999 for the first entry, then 9998, and
		// so on.
		int i_ = 9999;
		foreach (SavedDefenseData.DefenseData defenseData2 in defenseData.DefenseList)
		{
			GameObject obj = NGUITools.AddChild(Grid.gameObject, ElementPrefab, false);
			obj.name += i_.ToString("D4");
			DefenseListElement elem = obj.GetComponent<DefenseListElement>();
			elem.Init(defenseData2);
			i_--;
		}
		Grid.Reposition();
	}

	public void RevengeAttack(SavedDefenseData.DefenseData defenseData) {
		var armyManager = GameObject.Find("Player").GetComponent<ArmyManager>();
		armyManager.InitiateAttackLanritro(defenseData.LanritroId);
	}

	public void WatchReplay(SavedDefenseData.DefenseData defenseData) {
		// Replays start only from NORMAL mode; in any other mode the call does nothing.
		if (PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL) {
			ReplayManager.instance.ReplayAttackerName = defenseData.DisplayName;
			ReplayManager.instance.ReplayDefenderName = UberNet.DisplayName;
			ReplayManager.instance.ReplayTime = defenseData.Timestamp;
            // A replay already held in memory and not empty is played directly; otherwise it is
            // requested by its key.
            if (defenseData.replay != null && !defenseData.replay.IsEmpty)
            {
				GameObject.Find("Player").GetComponent<PlayerManager>().WatchStoredReplay(defenseData.replay, defenseData);
            }
            else
            {
				GameObject.Find("Player").GetComponent<PlayerManager>().WatchReplay(defenseData.replayKey, defenseData);
            }

			SendMessageUpwards("CloseAttackUI");
		}
	}
}
