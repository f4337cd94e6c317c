/*
 * Pop-up that lists a building's upgrade details next to a followed target. Show clears the grid
 * and picks a prefab for each entry by its info type. It also grows the grid offset and the
 * background elements by one cell height per entry, so the panel stretches to fit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PanelUpgradeInfo : MonoBehaviour {

	[EnumArrayAttr(typeof(BuildingUpgrade.UpgradeInfoTypes))]
	public GameObject[] UpgradeInfoPrefabs;
	public Transform[] ResizableBackgroundElements;
	private List<float> DefaultYScales;

	public UIGrid grid;
	public UIFollowTarget followtarget;

	public void Show( Transform target, IList<BuildingUpgrade.BuildingUpgradeInfo> infos )
	{
		//setup
		followtarget.target = target;
		gameObject.SetActive(true);
		
		//position
		Vector3 gridPos = grid.transform.localPosition;
		// For example, 3 entries with a cell height of 40 move the grid to y 120 and add 120 to
		// each background's default Y scale.
		float amount = infos.Count * AmountToResize;
		gridPos.y = amount;
		grid.transform.localPosition = gridPos;
		
		//clear grid
		for(int i = 0; i < grid.transform.childCount; ++i)
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed during this
			// loop.
			GameObject go = grid.transform.GetChild(i).gameObject;
			go.SetActive(false);	//needed because NGUITools only gets deactivated in LateUpdatE
			Destroy(go);
		}
		
		if(DefaultYScales == null)
		{
			DefaultYScales = new List<float>();
		}
		
		for(int i = 0; i < ResizableBackgroundElements.Length; ++i)
		{
			Transform trans = ResizableBackgroundElements[i];
			Vector3 scale = trans.localScale;

			// Default scales are recorded on the first Show only, so later calls resize from the
			// original size instead of compounding.
			if(DefaultYScales.Count < ResizableBackgroundElements.Length)
			{
				DefaultYScales.Add( scale.y );
			}
			
			scale.y = DefaultYScales[i] + amount;
			trans.localScale = scale;
		}
		
		int counter = 0;
		//fill grid
		foreach(BuildingUpgrade.BuildingUpgradeInfo info in infos)
		{
			GameObject prefab = UpgradeInfoPrefabs[(int)info.infoType];
			
			GameObject child = NGUITools.AddChild(grid.gameObject, prefab, false);
			UILabel label = child.GetComponentInChildren<UILabel>();
			
			child.name = (counter++).ToString();
			
			if(label != null)
			{
				label.text = info.infoText;
			}
		}		
		
		grid.Reposition();
	}
	
	private float AmountToResize {
		get {
			return grid.cellHeight;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
