/*
 * Keeps a label showing the time left on the player's shield, polling the Player's ShieldManager
 * every frame. bHadShield makes the no-shield text get written once when the expiration becomes
 * empty. prevSeconds is compared with the remaining time so that Update can return early without
 * redrawing.
 */
using UnityEngine;
using System;

public class ButtonShield : MonoBehaviour
{
	public UILabel TimerLabel;

	private ShieldManager shields = null;
	private bool bHadShield = false;

	void Start()
	{
		this.shields = GameObject.Find("Player").GetComponent<ShieldManager>();
		// Starting true forces the no-shield text to be written on the first frame without a
		// shield.
		this.bHadShield = true;
	}

	int prevSeconds = -1;
	void Update()
	{
		if (this.shields == null)
		{
			return;
		}

		if (this.shields.ShieldExpiration.HasValue == false)
		{
			if (this.bHadShield)
			{
				this.bHadShield = false;
				
				this.TimerLabel.text = Localization.instance.Get("ShieldNone");
			}
		}
		else
		{
			TimeSpan timeTillExpire = this.shields.ShieldExpiration.Value - UberNet.UtcNow;

			if (prevSeconds == timeTillExpire.TotalSeconds)
			{
				return;
			}
			else
            {
                this.bHadShield = true;
				prevSeconds = timeTillExpire.Seconds;

				// An expiration already in the past shows the no-shield text rather than a
				// negative time.
				if (timeTillExpire.TotalMilliseconds < 0.0)
				{
					this.TimerLabel.text = Localization.instance.Get("ShieldNone");
				}
				else
				{
					this.TimerLabel.text = UITools.GetTimeLeftShortString((int)timeTillExpire.TotalSeconds);
				}
			}
		}
	}
	
	void OnShieldClick(GameObject obj)
	{
		// Only NORMAL game mode opens the shield purchase panel.
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL)
			GameObject.Find("Player").GetComponent<UIPanelReferences>().ShieldBuyPanel.Init();
	}
}
