/*
 * Starts playback of a replay: copies its super units into a new attack army, sends that army to
 * the AttackingPlayer object, then hands the replay to the replay manager.
 */
using UnityEngine;

public class PlayerReplay : MonoBehaviour {
	private Replay replay;
	private ReplayManager manager;

	public static bool bDebugReplay = true;


	private void BeginReplay(Replay inReplay) {
		replay = inReplay;

		// Populate army
		AttackingArmyManager.AttackArmyData armyData = new AttackingArmyManager.AttackArmyData();
		foreach(SuperUnit unit in replay.superUnits)
			armyData.SuperUnits.Add(unit);

		GameObject.Find("AttackingPlayer").SendMessage("ReceiveAttackData", armyData);

		// start Replay Manager
		ReplayManager.instance.BeginPlaying(replay);
	}
}
