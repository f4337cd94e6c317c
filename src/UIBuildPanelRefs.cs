using UnityEngine;

/// <summary>
/// Holds Inspector references to the build panel's widgets for other scripts to use.
/// </summary>
public class UIBuildPanelRefs : MonoBehaviour
{
	public UIPanel PanelBuildUnit;

	public GameObject BuildUnitGrid;

	public UILabel LabelPrereq;

	public UILabel LabelBuildTime;

	public UISlider SliderBuildTime;

	public GameObject BuildQueueGrid;

	public UIButtonMessage CloseButton;
}
