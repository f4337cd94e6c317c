using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On death, deactivates listed objects and disables listed behaviours after Delay seconds.
/// </summary>
public class DeathDisableObjects : MonoBehaviour
{
	public List<GameObject> ObjsToDisable;
	
	public List<Behaviour> BehaviorsToDisable;
	
	public float Delay = 0.0f;
	
	//called by unity
	void HealthDepleted()
	{
		Invoke("DisableObjs", Delay);
	}
	
	//disable or destory the objects in our lists
	private void DisableObjs()
	{
		//disable our associated objects
		foreach(GameObject curObj in ObjsToDisable)
		{
			if(curObj == null)
			{
				Debug.LogError("DeathDisableObjects has a null GameObject entry in " + gameObject);
				// A null entry stops all remaining processing, including the behaviour list.
				return;
			}
			
			if(curObj.activeSelf == true)
			{
				curObj.SetActive(false);
			}
		}
		
		//disable our behaviors
		foreach(Behaviour curBehavior in BehaviorsToDisable)
		{
			if(curBehavior == null)
			{
				Debug.LogError("DeathDisableObjects has a null Behavior entry in " + gameObject);
				// A null entry stops the rest of the behaviour list.
				return;
			}
			
			if(curBehavior.enabled == true)
			{
				curBehavior.enabled = false;
			}
		}
	}
}
