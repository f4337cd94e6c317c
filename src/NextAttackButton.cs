/*
 * Shows the price of moving to the next attack target and enables the button only while the server
 * "TK" currency covers it. The cost is read from the Player's ArmyManager each time it is needed.
 * The button hides when an attack actually begins.
 */
using UnityEngine;

public class NextAttackButton : MonoBehaviour
{
	
	public UILabel CostLabel;
	
	
	public void Start()
	{
		GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().OnAttackStarted += HandleOnAttackStarted;
		GameObject.Find("Player").GetComponent<ArmyManager>().OnAttackStart += HandleOnAttackStart;	
		// Called once here so the label and the enabled state are right before any event fires.
		HandleOnAttackStart();
	}
	
	//BUTTON
	public void Show()
	{
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING)
		{
			gameObject.SetActive(true);
		}
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public void OnClick()
	{
		int cost = GameObject.Find("Player").GetComponent<ArmyManager>().MultiplayerAttackCost.DeltaAmount;

		// Checks again on click, because the balance, the game mode or the target may have changed
		// since the label was last set.
		if(UberNet.GetServerCurrency("TK") >= cost 
		   && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.ATTACKING
		   && !string.IsNullOrEmpty(GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().AttackData.BaseUberId))
		{
			GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().NextAttack();
		}
	}
	
	
	private void HandleOnAttackStarted()
	{
		Hide();
	}
	
	private void HandleOnAttackStart()
	{
		int cost = GameObject.Find("Player").GetComponent<ArmyManager>().MultiplayerAttackCost.DeltaAmount;
		CostLabel.text = cost.ToString();
		
		this.GetComponent<UIButton>().isEnabled = UberNet.GetServerCurrency("TK") >= cost;
	}
}
