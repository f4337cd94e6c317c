using UnityEngine;

public class UIHide : MonoBehaviour
{
	public Vector3 TargetPos;

	public bool StartHidden;

	public float MoveTime = 0.1f;

	private Vector3 initialPos;

	/// <summary>
	/// This is a counter, so nested hide requests need the same number of unhides before the panel
	/// shows again.
	/// </summary>
	private int hidden;

	private bool IsHidden
	{
		get
		{
			return this.hidden > 0;
		}
	}

	private void Start()
	{
		this.initialPos = base.transform.localPosition;
		if (this.StartHidden)
		{
			base.transform.localPosition = this.initialPos + this.TargetPos;
		}
		this.hidden = (this.StartHidden ? 1 : 0);
	}

	public void SetHidden(bool hid)
	{
		bool isHidden = this.IsHidden;
		this.hidden += ((!hid) ? -1 : 1);
		// The count is clamped at zero, so extra unhides cannot stop the next hide from working.
		if (this.hidden < 0)
		{
			this.hidden = 0;
		}
		Vector3 to = this.TargetPos;
		if (!isHidden && this.hidden > 0)
		{
			// When hidden, TargetPos is an offset from the starting position. For example, initial
			// (0,50) plus target (0,-300) gives (0,-250).
			to += this.initialPos;
		}
		else if (isHidden && this.hidden == 0)
		{
			to = this.initialPos;
		}
		// The tween runs only when the panel actually changes between shown and hidden.
		if (isHidden != this.IsHidden)
		{
			TweenPosition.Begin(base.gameObject, this.MoveTime, to);
		}
	}
}
