using System;
using UnityEngine;

public class ShieldBuyButton : MonoBehaviour
{
	public ModifyCurrencyParam cost;

	public int seconds;

	public int cooldown;

	public GameObject timer;

	public UILabel timerLabel;

	public UISlider timerSlider;

	private bool enableSet;

	private void Start()
	{
		base.transform.FindChild("Price").GetComponent<UILabel>().text = this.cost.DeltaAmount.ToString();
		base.transform.FindChild("Label").GetComponent<UILabel>().text = UITools.GetTimeLeftShortString(this.seconds);
	}

	/// <summary>
	/// enableSet keeps the last request so Update can check it again each frame as time passes.
	/// </summary>
	private void EnableShieldButtons(bool bEnable)
	{
		this.enableSet = bEnable;
		if (bEnable)
		{
			DateTime? shieldExpiration = GameObject.Find("Player").GetComponent<ShieldManager>().ShieldExpiration;
			// The button stays enabled unless an active shield already lasts longer than this
			// option would give.
			if (!(shieldExpiration.HasValue && shieldExpiration.Value > UberNet.UtcNow.AddSeconds((double)this.seconds)))
			{
				base.GetComponent<UIButton>().isEnabled = true;
				return;
			}
		}
		base.GetComponent<UIButton>().isEnabled = false;
	}

	private void Update()
	{
		this.EnableShieldButtons(this.enableSet);
	}

	private void CheckActiveShieldsImpl(ShieldManager shieldMan)
	{
		// Cooldowns are keyed by the shield duration in seconds as a string, for example "3600".
		string key = this.seconds.ToString();
		bool canBuy = shieldMan.CanBuy(key);
		this.EnableShieldButtons(canBuy);
		if (!canBuy && shieldMan.Cooldowns.ContainsKey(key))
		{
			this.timer.SetActive(true);
			DateTime cooldownEnd = shieldMan.Cooldowns[key];
			// The slider shows the fraction of the cooldown left. For example, 1800 s left of a
			// 3600 s cooldown gives 0.5.
			this.timerSlider.sliderValue = (float)(cooldownEnd - UberNet.UtcNow).TotalSeconds / (float)this.cooldown;
			this.timerLabel.text = UITools.GetTimeLeftOneUnitString((int)(cooldownEnd - UberNet.UtcNow).TotalSeconds);
		}
		else
		{
			this.timer.SetActive(false);
		}
	}
}
