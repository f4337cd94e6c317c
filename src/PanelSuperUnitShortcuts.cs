/*
 * Keeps a row of shortcut buttons, one per super unit, inside a child grid. CreateShortcutButtons
 * discards the old buttons and builds new ones, using the home army in normal and visiting modes
 * and the attacking army otherwise. SuperUnitChanged forwards a unit change to every button and
 * re-lays the grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelSuperUnitShortcuts : MonoBehaviour
{
	public GameObject ShortcutPrefab;
	private List<GameObject> currentShortcutBtns = new List<GameObject>();
	private UIGrid grid;
	
	void Awake()
	{
		grid = GetComponentInChildren<UIGrid>();
	}
	
	void CreateShortcutButtons()
	{
		foreach(GameObject go in currentShortcutBtns)
		{
			// Deactivated before the deferred destroy so the old buttons vanish immediately.
			go.SetActive(false);
			NGUITools.Destroy(go);
		}
		currentShortcutBtns.Clear();
		
		List<SuperUnit> units;
		if(PlayerManager.CurrentGameMode == PlayerManager.EGameMode.NORMAL || PlayerManager.CurrentGameMode == PlayerManager.EGameMode.VISITING)
		{
			units = GameObject.Find("Player").GetComponent<ArmyManager>().SuperUnits;
		}
		else
		{
			units = GameObject.Find("AttackingPlayer").GetComponent<AttackingArmyManager>().SuperUnits;
		}
		
		foreach(SuperUnit su in units)
		{
			GameObject go = NGUITools.AddChild(grid.gameObject, ShortcutPrefab, false);
			go.GetComponent<ButtonSuperUnitShortcut>().SetSuperUnit(su);
			
			currentShortcutBtns.Add(go);
		}
		
		grid.Reposition();
	}
	
	public void SuperUnitChanged(SuperUnit unit)
	{
		foreach(GameObject go in currentShortcutBtns)
		{
			go.GetComponent<ButtonSuperUnitShortcut>().SuperUnitChanged(unit);
		}
		
		if(grid != null)
			grid.Reposition();
	}
}
