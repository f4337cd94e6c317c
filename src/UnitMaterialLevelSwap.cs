/*
 * Receives SetUnitLevel as a message and switches the renderer's shared material to the one for
 * that level; levels beyond the array keep the current material.
 */
using UnityEngine;

public class UnitMaterialLevelSwap : MonoBehaviour 
{
	public Material[] MaterialsForLevel;
	
	private void SetUnitLevel( int newLevel )
	{
		if( newLevel < MaterialsForLevel.Length )
		{
            renderer.sharedMaterial = MaterialsForLevel[ newLevel ];
		}
	}
	
}
