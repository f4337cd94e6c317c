using UnityEngine;

public class UICardTargetRedirect : MonoBehaviour, ICardUITarget
{
	public GameObject Target;

	public string Function;

	/// <summary>
	/// Accepts a card only while both this object and the target are active in the hierarchy.
	/// </summary>
	public bool CanAcceptCard(CardBaseUsage usage)
	{
		return base.enabled && base.gameObject.activeInHierarchy && this.Target != null && this.Target.activeInHierarchy;
	}

	public void UseCardOn(CardBaseUsage usage)
	{
		// Target must have a method named by Function taking the usage, because SendMessage
		// requires a receiver.
		this.Target.SendMessage(this.Function, usage);
	}

	public void ReportHoverOnUI(CardBaseUsage usage)
	{
	}
}
