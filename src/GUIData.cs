/*
 * Holds economy text styles and makes shadow copies: black text offset diagonally by the given
 * amount, leaving the source style unchanged.
 */
using UnityEngine;

public class GUIData : MonoBehaviour {
	public GUIStyle EconomyStyle;
	public GUIStyle EconomyMaxStyle;
	
	public GUIStyle GetShadowStyle(GUIStyle style, int offset) {
        GUIStyle normalStyle = new GUIStyle(style);
        normalStyle.contentOffset = new Vector2(offset, offset);
        normalStyle.normal.textColor = Color.black;
        return normalStyle;
    }
}
