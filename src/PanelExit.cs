/*
 * Exit confirmation panel that scales in when opened, scales out before hiding, and quits the
 * application through ExitApp.
 */
using UnityEngine;

public class PanelExit : MonoBehaviour
{
	private void ExitApp()
	{
		Debug.Log("Calling Appliaction Quit");
		Application.Quit();
	}

	public void Init()
	{
		base.gameObject.SetActive(value: true);
		TweenScale component = GetComponent<TweenScale>();
		component.method = UITweener.Method.BounceIn;
		component.duration = 0.5f;
		component.Play(forward: true);
	}

	public void OnClose()
	{
		TweenScale component = GetComponent<TweenScale>();
		component.method = UITweener.Method.EaseOut;
		component.duration = 0.25f;
		component.Play(forward: false);
		// The delay matches the 0.25 s tween, so the panel hides only after it has shrunk.
		Invoke("ClosePanel", 0.25f);
	}

	private void ClosePanel()
	{
		base.gameObject.SetActive(value: false);
	}

	public void OnEscape()
	{
		if (!base.gameObject.activeSelf)
		{
			Init();
		}
	}
}
