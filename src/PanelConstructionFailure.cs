/*
 * Lists localized construction failure reasons, one per label.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelConstructionFailure : MonoBehaviour
{
	public UILabel[] labels;

	/// <summary>
	/// Reasons beyond the label count are dropped and unused labels are hidden; 3 labels with 2
	/// reasons show labels 0 and 1 and hide label 2.
	/// </summary>
	public void Show(IList<string> reasons)
	{
		int i = 0;
		for (; i < labels.Length && i < reasons.Count; i++)
		{
			labels[i].text = Localization.instance.Get(reasons[i]);
			labels[i].gameObject.SetActive(value: true);
		}
		for (; i < labels.Length; i++)
		{
			labels[i].gameObject.SetActive(value: false);
		}
		base.gameObject.SetActive(value: true);
	}

	public void Hide()
	{
		base.gameObject.SetActive(value: false);
	}
}
