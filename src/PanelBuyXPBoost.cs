/*
 * Opens the XP boost panel. Each frame it shows the active multiplier and the time left, or clears
 * the label when the multiplier is not above 1.
 */
using UnityEngine;

public class PanelBuyXPBoost : MonoBehaviour
{
	public UILabel TimerLabel;

	public void Open()
	{
		gameObject.SetActive(true);
		UberNet.PutEventExternal("UI.XPBoost.Open", string.Empty);
	}

	private void OnClose()
	{
		gameObject.SetActive(false);
	}

	private void Update()
	{
		if (ExperienceManager.CurrentMultiplier > 1f)
		{
			TimerLabel.text = ExperienceManager.ExpMultiplierString + " " + UITools.GetTimeLeftString(ExperienceManager.TotalSecondsLeft);
		}
		else
		{
			TimerLabel.text = string.Empty;
		}
	}
}
