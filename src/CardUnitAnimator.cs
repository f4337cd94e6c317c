using UnityEngine;

/// <summary>
/// Temporary Script to control a unit card's animation
/// </summary>
public class CardUnitAnimator : MonoBehaviour 
{
	private Animator anim;
	// Use this for initialization
	void Start () 
	{
		// Speed is zeroed so the unit's animation stays still on the card.
		anim = gameObject.GetComponentInChildren<Animator>();
		anim.SetFloat("Speed", 0);
	}
}
