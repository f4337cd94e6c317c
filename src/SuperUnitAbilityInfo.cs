using UnityEngine;

public class SuperUnitAbilityInfo : MonoBehaviour
{
	public UILabel NameLabel;

	public UISprite AbilitySprite;

	public UILabel DescLabel;

	public UILabel LevelLabel;

	public GameObject LevelUpButton;

	private SuperUnitAbilityInstance abilityInstance;

	public void SetAbility(SuperUnitAbilityInstance ability)
	{
		this.abilityInstance = ability;
		this.NameLabel.text = ability.Spec.DisplayName;
		this.DescLabel.text = ability.Spec.Description;
		this.AbilitySprite.spriteName = ability.Spec.IconSpriteName;
		this.AbilitySprite.color = ability.Spec.IconSpriteColor;
		// Level is zero-based, so the label shows one more.
		this.LevelLabel.text = (ability.Level + 1).ToString();
	}

	public void SetCanLevel(bool bCanLevel)
	{
		this.LevelUpButton.SetActive(bCanLevel);
	}

	private void LevelUpClick(GameObject go)
	{
		// The click is handled by a parent that receives AbilityLevelUp.
		base.SendMessageUpwards("AbilityLevelUp", this.abilityInstance);
	}
}
