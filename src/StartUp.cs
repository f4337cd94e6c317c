/*
 * Keeps a static reference to the most recently constructed instance and returns it from
 * GetInstance; Start and Update do nothing.
 */
using UnityEngine;

public class StartUp : MonoBehaviour {
	private static StartUp thisInstance;
	
	public StartUp()
	{
		thisInstance = this;
	}
	
	
	// Use this for initialization
	public void Start () {
		//this object has nothing to do now that persistanceupdateoncoroutine is gone

	}
	
	public static StartUp GetInstance()
	{
		return thisInstance;
	}
	
	void Update () {	
	}

}
