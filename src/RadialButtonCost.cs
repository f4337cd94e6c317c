/*
 * Shows a radial button's cost. When given its owner, it asks the owner to call back through
 * GetButtonCost. SetCost then writes the amount to the CostLabel child, in red when the player
 * cannot afford it.
 */
using UnityEngine;

public class RadialButtonCost : MonoBehaviour {
	void SetButtonOwner( GameObject obj )
	{
		obj.SendMessage("GetButtonCost", this);
	}
	
	public void SetCost(ModifyCurrencyParam costParam)
	{
		PlayerManager pm = GameObject.Find("Player").GetComponent<PlayerManager>();
		GameCurrencyComponent comp = pm.getCurrencyComponent((int)costParam.CurrencyType);
		GameObject go = transform.FindChild("CostLabel").gameObject;
		UILabel label = go.GetComponent<UILabel>();
		label.text = costParam.DeltaAmount.ToString();
		label.color = (comp.CanSpend(costParam))?Color.white:Color.red;
	}
}
