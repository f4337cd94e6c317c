/*
 * Carries no data and only tags a field for a drawer.
 */
using UnityEngine;

public class MultiResourceAttr : PropertyAttribute
{
}
