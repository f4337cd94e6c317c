/*
 * Drives a resource counter whose text and slider count smoothly toward a new Amount over
 * DisplayCountUpTime seconds. A particle effect plays while the value drops, and the icon can be
 * pulsed with a tween.
 */
using UnityEngine;

public class PanelEconomy : MonoBehaviour
{
	public UILabel UICompMax;

	public UILabel UICompAmount;

	public GameObject IconObject;

	public UISlider UISliderScript;

	public ParticleSystemAutoDeactivate TicketLossEffect;

	private int internalAmount;

	[HideInInspector]
	public int Maximum;

	[HideInInspector]
	public int iDisplayAmount;

	[HideInInspector]
	private int iPrevAmount;

	private int PrevMax = -1;

	private float changeTime;

	public float DisplayCountUpTime = 1f;

	public int Amount
	{
		get
		{
			return internalAmount;
		}
		set
		{
			// Starting from the value currently on screen keeps a count already in progress from
			// jumping back.
			iPrevAmount = iDisplayAmount;
			changeTime = Time.timeSinceLevelLoad;
			internalAmount = value;
		}
	}

	protected void Awake()
	{
		// -1 differs from the starting Amount of zero, so the first LateUpdate draws the counter.
		iPrevAmount = -1;
		iDisplayAmount = -1;
	}

	protected void LateUpdate()
	{
		if (UICompMax != null && Maximum != PrevMax)
		{
			PrevMax = Maximum;
			UICompMax.text = Localization.instance.Get("MaxPrefix").Replace("%d", Maximum.ToString());
			if (UISliderScript != null)
			{
				UISliderScript.sliderValue = ((Maximum > 0) ? ((float)iDisplayAmount / (float)Maximum) : 0f);
			}
		}
		if (!(UICompAmount != null) || iPrevAmount == Amount)
		{
			return;
		}
		if (iDisplayAmount != Amount)
		{
			// Linear interpolation: counting from 100 toward 200 with a one second count-up shows
			// 150 after 0.5 s.
			iDisplayAmount = (int)((float)iPrevAmount + (float)(Amount - iPrevAmount) * (Time.timeSinceLevelLoad - changeTime) / DisplayCountUpTime);
			if (iPrevAmount > Amount)
			{
				PlayLossEffect(iPrevAmount - Amount);
			}
			// Once the count-up time has passed, the value snaps to Amount, and the early return
			// above then stops further updates.
			if (changeTime + DisplayCountUpTime < Time.timeSinceLevelLoad)
			{
				iDisplayAmount = Amount;
				iPrevAmount = Amount;
			}
		}
		UICompAmount.text = iDisplayAmount.ToString();
		if (UISliderScript != null)
		{
			UISliderScript.sliderValue = ((Maximum > 0) ? ((float)iDisplayAmount / (float)Maximum) : 0f);
		}
	}

	public void TweenEconIcon()
	{
		if (IconObject != null && IconObject.activeInHierarchy)
		{
			StartCoroutine(UntweenEconIcon(1f));
			TweenScale obj = TweenScale.Begin(IconObject, 0.25f, new Vector3(64f, 64f, 64f));
			obj.method = UITweener.Method.EaseInOut;
			obj.style = UITweener.Style.PingPong;
		}
	}

	protected System.Collections.IEnumerator UntweenEconIcon(float time)
	{
		yield return new WaitForSeconds(time);
		if (IconObject != null)
		{
			TweenScale.Begin(IconObject, 0.25f, new Vector3(48f, 48f, 48f)).method = UITweener.Method.EaseInOut;
		}
	}

	protected void PlayLossEffect(int amount)
	{
		if (!(TicketLossEffect == null))
		{
			if (!TicketLossEffect.particleSystem.isPlaying)
			{
				TicketLossEffect.Play();
			}
			// Each call pushes the stop back to 0.5 s later, so the effect runs until shortly
			// after the last frame in which the value dropped.
			CancelInvoke("StopLossEffect");
			Invoke("StopLossEffect", 0.5f);
		}
	}

	protected void StopLossEffect()
	{
		if (TicketLossEffect != null && TicketLossEffect.particleSystem.isPlaying)
		{
			TicketLossEffect.particleSystem.Stop();
		}
	}
}
