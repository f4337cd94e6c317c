/*
 * Replay overlay whose speed slider maps 0 to 1 onto a time scale of 1 to 3 (0.5 gives 2), applied
 * only while the overlay is active in replay mode.
 */
using UnityEngine;

public class ReplayUI : MonoBehaviour {
	
	public UISlider speedSlider;
	
	public void Show()
	{
		gameObject.SetActive(true);
		speedSlider.sliderValue = 0f;
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
		speedSlider.sliderValue = 0f;
	}
	
	void OnSpeedSliderChange(float val)
	{
		if(gameObject.activeSelf && PlayerManager.CurrentGameMode == PlayerManager.EGameMode.REPLAY)
			Time.timeScale = val * 2.0f + 1.0f;
	}
}
