/*
 * Shows the range detector's renderer only while the building is selected.
 */
using UnityEngine;

public class BuildingSelection : MonoBehaviour {
	
	public GameObject RangeDetector;
			
	void OnSelect(bool bSel)
	{
		SetRangeDetector(bSel);
	}
	
	void SetRangeDetector(bool bSel)
	{
		if(RangeDetector == null)
			return;
		
		RangeDetector.renderer.enabled = bSel;
	}
		
}
