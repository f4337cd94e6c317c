using UnityEngine;

public class SuperUnitButton : MonoBehaviour
{
	/// <summary>
	/// Set from code and hidden from the Inspector.
	/// </summary>
	[HideInInspector]
	public SuperUnit Unit;
}
