/*
 * Fills one mastery entry: the badge, a progress bar toward the next level, a spawned model that
 * can be turned by dragging and advanced by clicking, and the card and detail widgets for the next
 * free card. SetData can be called again; each call destroys the old model before spawning the new
 * one.
 */
using UnityEngine;

public class MasteryElement : MonoBehaviour
{
	public UISlider ProgressBar;
	public UILabel ProgressLabel;

	public GameObject UnitParent;
	public UISprite Badge;

	public GameObject MasteryCardObj;
	public GameObject MasteryDetailObj;


	private BuildingMastery.MasteryInfo masteryInfo;

	GameObject unitModel;
	Animator unitAnimator;

	public void SetData(BuildingMastery.MasteryInfo info)
	{
		masteryInfo = info;

		// CurrentLevel is used as an index into levels, so levels[CurrentLevel] is the next
		// target.
		int nextLevel = info.CurrentLevel;
		
		//get the new badge
		string newBadge = PanelMastery.GetBadgeSprite(nextLevel);
		
		if (newBadge == null)
		{
			Badge.gameObject.SetActive(false); //no badge for this one
		}
		else
		{
			Badge.spriteName = newBadge;
			Badge.gameObject.SetActive(true);
		}
		
		//set the current level for this mastery
		if (nextLevel >= masteryInfo.levels.Count)
		{
			//all done, clamp everything to 100%
			ProgressLabel.text = masteryInfo.StatValue.ToString();
			ProgressBar.sliderValue = 1.0f;
		}
		else
		{
			ProgressLabel.text = masteryInfo.StatValue.ToString() + " / " + masteryInfo.levels[nextLevel].RequiredStatVal.ToString();
			ProgressBar.sliderValue = (float)masteryInfo.StatValue / masteryInfo.levels[nextLevel].RequiredStatVal;
		}
		
		
		
		//show the model
		if(unitModel != null)
		{
			// Destroy takes effect later, so the model is hidden first to keep it from showing for
			// one more frame.
			unitModel.SetActive(false);
			Destroy(unitModel);
		}
		unitModel = NGUITools.AddChild(UnitParent, masteryInfo.ModelPrefab, false);
		unitAnimator = unitModel.GetComponent<Animator>();
		
		Renderer[] childRenderers = unitModel.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer curRenderer in childRenderers)
		{
			// Child renderers take the parent's layer so the model is drawn with its UI.
			curRenderer.gameObject.layer = UnitParent.layer;
		}
		
		//set the card
		CardInfo card = info.NextFreeCard;
		MasteryCardObj.BroadcastMessage("SetCardRevealed", card);
		
		MasteryDetailObj.SetActive(true);
		MasteryDetailObj.BroadcastMessage("UpdateDetails", MasteryCardObj);//will hide it again
		// The description key is built from the card name with "Mastered" removed.
		MasteryDetailObj.BroadcastMessage("OverrideDetailsString", Localization.instance.Get("CardInfo"+card.name.Replace("Mastered","")+ "Desc"));
	}
	
	private void OnClick()
	{
		if (unitAnimator != null)
		{
			unitAnimator.SetTrigger("GotoNext");
		}
	}
	
	private void OnDrag(Vector2 delta)
	{
		if (unitModel != null)
		{
			// Turns the model about its vertical axis by the horizontal drag.
			unitModel.transform.Rotate(new Vector3(0.0f, -delta.x));
		}
	}
}
