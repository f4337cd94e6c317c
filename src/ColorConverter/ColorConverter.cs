/*
 * Extension methods write a Color32's red, green and blue bytes as lowercase two-digit hex, bare
 * or inside square brackets; alpha is ignored.
 */
using UnityEngine;

namespace ColorConverter
{
	public static class ColorConverter
	{
        public static string ToStringRawRRGGBB( this Color32 col )
        {
            return col.r.ToString("x2") + col.g.ToString("x2") + col.b.ToString("x2");
        }
		
		public static string ToNGUITag( this Color32 col )
		{
			return "[" + col.r.ToString("x2") + col.g.ToString("x2") + col.b.ToString("x2") + "]";
		}
	}
}
