/*
 * A popup that bounces in with a scale tween on Init and shrinks out on close; StopAttack also
 * sends target an EndAttack message.
 */
using UnityEngine;

public class EndAttack : MonoBehaviour
{
	public GameObject target;
	public void Init()
	{
		gameObject.SetActive(true);
		TweenScale tween = GetComponent<TweenScale>();
		tween.method = UITweener.Method.BounceIn;
		tween.duration = 0.5f;
		tween.Play(true);

	}

	public void test()
	{
		Debug.Log("test called");
	}

	public void OnClose()
	{
		TweenScale tween = GetComponent<TweenScale>();
		tween.method = UITweener.Method.EaseOut;
		tween.duration = 0.25f;
		tween.Play(false);
		// The delay matches the tween duration, so the object is hidden only after it has shrunk.
		Invoke("ClosePanel", 0.25f);
	}
	private void ClosePanel()
	{
		gameObject.SetActive(false);
	}

	private void StopAttack()
	{
		OnClose();

		target.SendMessage("EndAttack", gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
