using UnityEngine;

[ExecuteInEditMode, AddComponentMenu("Uber UI/Uber Grid")]
public class UIGridDepthSorted : UIGrid
{
	public int depthStepSize = 100;

	private int iCurrentDepth;

	/// <summary>
	/// The depth is added to every widget under this grid, and the go parameter is not used.
	/// </summary>
	private void SetDepthOfWidgets(int depth, GameObject go)
	{
		UIWidget[] widgets = base.gameObject.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; i++)
		{
			UIWidget widget = widgets[i];
			widget.depth += depth;
		}
	}
}
