/*
 * Buys a timed XP boost when clicked in normal game mode, spending Cost from the player's matching
 * currency. If the player cannot afford it, the credits purchase panel opens instead.
 */
using UnityEngine;

using Fabric;
using Card;

public class XPBoostButton : MonoBehaviour
{
#pragma warning disable 649
	public float DurationSeconds;
	public float BoostPercent;
	public ModifyCurrencyParam Cost;

	public UILabel PriceLabel;
#pragma warning restore 649

	private void Awake()
	{
		// Shows Cost.DeltaAmount as the price.
		this.PriceLabel.text = Cost.DeltaAmount.ToString();
	}

	private void OnClick()
	{
		if( PlayerManager.CurrentGameMode != PlayerManager.EGameMode.NORMAL )
		{
			return;
		}

		GameObject player = GameObject.Find( "Player" );
		// CurrencyType is used as an index into the player's currency components.
		GameCurrencyComponent currencyComponent = player.GetComponent<PlayerManager>().CurrencyComponents[ ( int ) Cost.CurrencyType ];
		if( currencyComponent.CanSpend( Cost ) )
		{
			currencyComponent.SpendCurrency( Cost );
			ExperienceManager.AddExpModifier( DurationSeconds, BoostPercent );

			// Saves right after spending and adding the modifier.
			player.GetComponent<PlayerManager>().AutoSave();
		}
		else
		{
			GameObject.Find( "Player" ).GetComponent<UIPanelReferences>().PanelBuyCredits.GetComponent<PanelBuyCredits>().Open( "XPBoost" );
		}
	}
}
