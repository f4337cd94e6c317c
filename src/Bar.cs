/*
 * Draws horizontal bars in Unity's immediate-mode GUI from a background and a fill texture. Init
 * must load the defaults before the two-argument overload is used.
 */
using UnityEngine;

public class Bar {
	public static Texture2D defaultBg;
	public static Texture2D defaultFill;
	
	public static void Init() {
		defaultBg = Resources.Load("barbg") as Texture2D;
		defaultFill = Resources.Load("barfill") as Texture2D;
	}

	public static void DrawHorizontalBar(Rect barRect, double fill) {
		DrawHorizontalBar(barRect, fill, defaultBg, defaultFill);
	}

	public static void DrawHorizontalBar(Rect barRect, double fill, Texture2D bgTex, Texture2D fillTex) {
		GUI.DrawTexture(barRect, bgTex);
		// fill is a fraction of the width, so 0.25 on a 200 px rect draws 50 px from the left
		// edge.
		GUI.DrawTexture (new Rect(barRect.xMin, barRect.yMin, (float)((double)barRect.width * fill), barRect.height), fillTex);
	}
}
