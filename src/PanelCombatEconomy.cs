/*
 * Shows one currency's amount during combat: on Start it subscribes to the attacking army's
 * economy changes, triggers a recalculation, and copies values only for the configured
 * currencyType into the base panel.
 */
using UnityEngine;

public class PanelCombatEconomy : PanelEconomy
{
	public GameCurrencyComponent.CurrencyTypes currencyType;

	private void Awake()
	{
		base.Awake ();
	}
	
	// Use this for initialization
	void Start () 
	{
		AttackingArmyManager am = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>();
		am.OnCombatEconomyChange += OnEconomyChange;
		am.RecalculateLostResourcesImpl();
	}
	
	void OnEconomyChange(GameCurrencyComponent.CurrencyTypes currency, int amount, int max)
	{
		if(currencyType == currency)
		{
			Amount = amount;
			Maximum = max;
		}
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
		base.LateUpdate();
	}
}
