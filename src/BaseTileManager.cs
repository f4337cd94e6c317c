using UnityEngine;

//manager for shifty tile components
[ExecuteInEditMode]
public class BaseTileManager : MonoBehaviour 
{
	/// <summary>
	/// Inspector fields for previewing tile unlocks at EditorPreviewLevel while in the editor.
	/// </summary>
	public bool RecalculateTiles = false;
	public BuildingData.eBuildData EditorPreviewLevel; 

}
