 /*
  * Tracks a mark buff flag from TowerMarkBuff messages and shows its effect object while active;
  * depleted health clears it.
  */
 using UnityEngine;

public class TowerMarkModEffect : MonoBehaviour {
	protected bool markActive = false;
	public bool isMarkActive {
		get{return markActive;}
		protected set{markActive = value;}
	}
	public GameObject markEffect;
		
	void TowerMarkBuff(bool on) {
		markActive = on;
		if (markEffect)
			markEffect.active = on;
	}
	
	void HealthDepleted() {
		TowerMarkBuff(false);
	}
}
