using UnityEngine;

/// <summary>
/// Keeps the Animator from all starting the motion at the same time. Also cleans itself up after offsetting the first frame
/// </summary>
public class AnimatorRandomStartTime : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0); 
			int state = stateInfo.nameHash;
				
			// Restarts the current layer-0 state at a random normalized time between 0 and 1.
			animator.Play(state, -1, Random.value);
		}
		// All the work happens in Start, so the component switches itself off.
		this.enabled = false;
	}	
}
