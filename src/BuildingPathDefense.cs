/*
 * Removes a path building: it hides the mod child, sets the Animator's "Dead" flag and deactivates
 * the object one second later. IsBeingDisabled is true from the call onward, including during that
 * delay. Recycling is always refused.
 */
using UnityEngine;

public class BuildingPathDefense : MonoBehaviour 
{

	public bool IsBeingDisabled
	{
		get; protected set;
	}

	void DelayedDisableGameObject()
	{
		gameObject.SetActive(false);
	}

	public void DisablePath()
	{
		IsBeingDisabled = true;

		//disable Mod script so tehre is no blue aura
		BuildingApplyModOnTouch mod = gameObject.GetComponentInChildren<BuildingApplyModOnTouch>();
		if(mod != null)
		{
			mod.transform.gameObject.SetActive(false);
		}

		Animator ani = gameObject.GetComponentInChildren<Animator>();
		if(ani != null)
		{
			ani.SetBool("Dead", true);
		}

		Invoke("DelayedDisableGameObject", 1.0f);
	}

	void CheckRecyclePermission(UberNet.BoolWrapper retVal)
	{
		//cannot recycle bridges
		retVal.val = false;
	}
}
