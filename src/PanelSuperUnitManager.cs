/*
 * Management panel that shows one selected super unit at a time. It lets the player step through
 * the army, rename units, level abilities and feed cards for experience. UpdatePanelInfo is the
 * single refresh path: it rewrites the info, the experience text and the position counter, and
 * rebuilds the ability widgets. Each action calls it after changing the unit. A pending name edit
 * is saved before switching units or hiding the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelSuperUnitManager : MonoBehaviour, ICardUITarget {
	public SuperUnit SelectedUnit;
	public UILabel LabelExp;
	public UILabel LabelNumUnits;
	public UIGrid AbilityGrid;
	public GameObject AbilityPrefab;
	public GameObject AbilityUIContainer;
	public GameObject InfoUIContainer;
	
	private List<GameObject> AbilityList = new List<GameObject>();
	

	public void DisplaySuperUnitUI( SuperUnit unit )
	{
		GameObject.Find("Player").SendMessage("SetHandWorldMode", false);
		SelectedUnit = unit;
		gameObject.SetActive(true);
		UpdatePanelInfo();
	}
	
	void UpdatePanelInfo()
	{
		GetComponent<UIInfo>().SetInfo(SelectedUnit);
		
		// At or past the last threshold the unit is maxed. Otherwise the label pairs the total
		// with the threshold ExpToLevel[CurrentLevel].
		if( SelectedUnit.CurrentLevel >= SuperUnit.ExpToLevel.Length )
		{
			LabelExp.text = Localization.instance.Get("SuperUnitExpMax");
		}
		else
		{
			LabelExp.text = Localization.instance.Get("SuperUnitExp").Replace("%total", SelectedUnit.TotalExperience.ToString()).Replace("%next", ((int)SuperUnit.ExpToLevel[SelectedUnit.CurrentLevel]).ToString());
		}
		
		ArmyManager manArmy = GameObject.Find("Player").GetComponent<ArmyManager>();
		int index = manArmy.SuperUnits.FindIndex(s => s==SelectedUnit);
		// One-based position: the second of three units shows 2 / 3, and a unit missing from the
		// list shows 0 / 3.
		LabelNumUnits.text = ((index+1) + " / " + manArmy.SuperUnits.Count);
		
		//clear old abilities
		foreach(GameObject obj in AbilityList)
		{
			// Deactivated first so the widgets disappear at once, since the destroy is deferred.
			obj.SetActive(false);
			NGUITools.Destroy(obj);
		}
		AbilityList.Clear();
		
		//center abilities and fill in
		foreach(SuperUnitAbilityInstance inst in SelectedUnit.Abilities)
		{
			GameObject go = NGUITools.AddChild(AbilityGrid.gameObject, AbilityPrefab, false);
			AbilityList.Add(go);
			go.GetComponent<SuperUnitAbilityInfo>().SetAbility( inst );
		}
		AbilityGrid.Reposition();
		
		BroadcastMessage("SetCanLevel", SelectedUnit.CanLevelAbility, SendMessageOptions.DontRequireReceiver);
	}
	
	void HideSuperUnitUI( GameObject go )
	{
		GameObject.Find("Player").SendMessage("SetHandWorldMode", true);
		SaveChanges();
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Cards flagged bCannotEat are refused; any other card can be fed.
	/// </summary>
	public bool CanAcceptCard(CardBaseUsage usage)
	{
		return !usage.Info.bCannotEat;
	}
	
	public void UseCardOn( CardBaseUsage usage )
	{
		SelectedUnit.GiveExperience( usage.PrefabInfo.ExpValue );
		UpdatePanelInfo();

		usage.CompleteCardUIUsage( gameObject );
	}
	
	void NextSuperUnit()
	{
		SaveChanges();
		SelectedUnit = GameObject.Find("Player").GetComponent<ArmyManager>().GetNextSuperUnit(SelectedUnit.UnitId);
		UpdatePanelInfo();
	}
	
	void PrevSuperUnit()
	{
		SaveChanges();
		SelectedUnit = GameObject.Find("Player").GetComponent<ArmyManager>().GetPrevSuperUnit(SelectedUnit.UnitId);
		UpdatePanelInfo();
	}
	
	void SaveChanges()
	{
		// A blank or whitespace-only name keeps the previous name.
		string name = GetComponent<UIInfo>().LabelName.text.Trim();
		if(name.Length >= 1)
		{
			SelectedUnit.PlayerSpecifiedName = name;
		}
	}
	
	void ToggleMode(GameObject go)
	{
		if(AbilityUIContainer.activeSelf)
		{
			AbilityUIContainer.SetActive(false);
			InfoUIContainer.SetActive(true);
			
			go.GetComponentInChildren<UILabel>().text = Localization.instance.Get("SuperUnitManagerShowAbilities");
		}
		else
		{
			AbilityUIContainer.SetActive(true);
			InfoUIContainer.SetActive(false);
			go.GetComponentInChildren<UILabel>().text = Localization.instance.Get("SuperUnitManagerShowInfo");
			
			// BroadcastMessage skips inactive objects, so the level flag is sent again now that
			// the ability container is active.
			AbilityUIContainer.BroadcastMessage("SetCanLevel", SelectedUnit.CanLevelAbility, SendMessageOptions.DontRequireReceiver);
			AbilityGrid.Reposition();
		}
	}
	
	void AbilityLevelUp(SuperUnitAbilityInstance inst)
	{
		if( SelectedUnit.CanLevelAbility )
		{
			inst.IncrementLevel();
			GameObject.Find("Player").GetComponent<PlayerManager>().AutoSave();
		}
		
		// The panel is refreshed even when no level could be spent.
		UpdatePanelInfo();
	}
	
	public void ReportHoverOnUI(CardBaseUsage usage)
	{
		//NOP
	}
}
