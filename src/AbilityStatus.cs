/*
 * Fills one ability row with the name, the stat text and two sliders, then places the bar group
 * under the stat label. SetPositionFrom stacks a row below an earlier one using that row's bar
 * container and slider height.
 */
using UnityEngine;

public class AbilityStatus : MonoBehaviour {
	public UILabel NameLabel;
	public UILabel StatLabel;
	public UISlider CurrentSlider;
	public UISlider NextSlider;
	public GameObject BarContainer;

	public float height;

	public void SetAbility(SuperUnitAbilityInstance abilityInstance) {
		int iLevel = abilityInstance.Level;
		SuperUnitAbilitySpec spec = abilityInstance.Spec;

		NameLabel.text = spec.DisplayName;
		StatLabel.text = spec.StatString.Replace("%stat", spec.AbilityPrefab.GetStatDisplayValue(iLevel));

        // Both sliders are scaled against the level-9 stat. With 45 at level 9 and 30 at level 3,
        // the current slider reads 0.67.
        float maxStat = spec.AbilityPrefab.GetUIAbilityStat(9);
        CurrentSlider.sliderValue = spec.AbilityPrefab.GetUIAbilityStat(iLevel) / maxStat;
		if (iLevel < 9) {
			NextSlider.sliderValue = spec.AbilityPrefab.GetUIAbilityStat(iLevel + 1) / maxStat;
		}

		// The label's height in local units is relativeSize times scale, so the bars start just
		// under the stat text.
		float offset = StatLabel.relativeSize.y;
		offset *= StatLabel.transform.localScale.y;

		Vector3 pos = StatLabel.transform.localPosition;
		pos.y -= offset;

		BarContainer.transform.localPosition = pos;
  }

	public void SetPositionFrom(AbilityStatus previous)
	{
		Vector3 basePosition = previous.BarContainer.transform.position;
		transform.position = basePosition;
		transform.localPosition += new Vector3(0f, -previous.CurrentSlider.foreground.localScale.y, 0f);
	}
}
