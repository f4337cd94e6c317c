/*
 * Holds an inspector-assigned list of panel objects and defines no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelSelector : MonoBehaviour {
	
	public List<GameObject> panels;
}
