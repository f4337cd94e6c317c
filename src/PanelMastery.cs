/*
 * Shows the mastery units of one building. Static helpers reach the single panel through
 * UIPanelReferences on the "Player" object and map mastery levels to badge sprites.
 */
using UnityEngine;

public class PanelMastery : MonoBehaviour
{
	public UILabel TitleLabel;
	public MasteryElement[] Elements;
	public string[] BadgeSpriteStrings;

	public GameObject[] ThemeObjects;

	BuildingMastery CurrentBuilding;

	private static PanelMastery Panel
	{
		// This looks up the "Player" object again on every access.
		get{ return GameObject.Find( "Player" ).GetComponent < UIPanelReferences >().MasteryPanel; }
	}

	public static void OpenStatic(BuildingMastery building)
	{
		Panel.Open (building);
	}

	public static string GetBadgeSprite( int level )
	{
		PanelMastery mastery = Panel;
		// Level 0 has no badge. Other levels are clamped into the array: with three sprites, level
		// 5 uses index 2, and a negative level uses index 0.
		if( level == 0 )
			return null;
		return mastery.BadgeSpriteStrings[ Mathf.Clamp( level - 1, 0, mastery.BadgeSpriteStrings.Length - 1 ) ];
	}

	public void Open(BuildingMastery building)
	{
		CurrentBuilding = building;
		TitleLabel.text = CurrentBuilding.GetComponent<BuildingInfo> ().LocalizedName;

		int Category = (int)CurrentBuilding.UnitCategory;
		// An out-of-range category falls back to the nearest theme, and exactly that one theme
		// object stays active.
		Category = Mathf.Clamp (Category, 0, ThemeObjects.Length - 1);
		for (int index = 0; index < ThemeObjects.Length; ++index)
			ThemeObjects[index].SetActive (index == Category);

		gameObject.SetActive (true);
		
		// Only as many units as there are elements get data, and spare elements are hidden.
		for (int i = 0; i < Elements.Length; ++i) {
			bool used = i < building.MasteryUnits.Count;
			Elements [i].gameObject.SetActive (used);
			if (used)
				Elements [i].SetData (CurrentBuilding.MasteryUnits [i]);
		}
    }
	
	void OnClose()
	{
		gameObject.SetActive(false);
	}

	void OnOpenSessionWait()
	{
		OnClose ();
	}
}
