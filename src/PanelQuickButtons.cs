/*
 * Hides all of this object's children during path edit mode and shows them again otherwise.
 */
using UnityEngine;


public class PanelQuickButtons : MonoBehaviour {

	void OnPathEditMode( bool bBuildMode )
	{
		for( int i = 0; i < transform.childCount; ++i )
			transform.GetChild( i ).gameObject.SetActive( bBuildMode == false );
	}
}
