/*
 * Activates the attack unit selection panel held by the Player's panel references, stores the
 * attacking army manager and broadcasts it to the panel's children. Ending the attack calls
 * FinishAttack(false, false) on that stored manager.
 */
using UnityEngine;

public class AttackUnitSelectionPanel : MonoBehaviour {
	
	AttackingArmyManager attackManager;
	
	public static AttackUnitSelectionPanel Open(AttackingArmyManager manager) {
		GameObject panel = GameObject.Find("Player").GetComponent<UIPanelReferences>().AttackUnitSelectionUI;
		panel.SetActive(true);
		
		AttackUnitSelectionPanel thisScript = panel.GetComponent<AttackUnitSelectionPanel>();
		thisScript.attackManager = manager;
		panel.BroadcastMessage("SetAttackManager", manager);
		
		return thisScript;
	}
	
	void EndAttackClicked() {
		attackManager.FinishAttack(false, false);
	}
}
