using UnityEngine;
using System;

public class BoneSpinner : MonoBehaviour {

	public GameObject BoneToSpin; //The bone to spin
	public float SpinSpeed; // The speed at which this bone Spins
	public bool RandomStartRotation = true; // whether this should start at a random position
	Quaternion initialRotation;
	float startTime;
	
	void Start () {
		if ( RandomStartRotation ) {
			BoneToSpin.transform.Rotate( Vector3.up, UnityEngine.Random.value * 360f, Space.Self );
		}
		startTime = Time.timeSinceLevelLoad;
		initialRotation = BoneToSpin.transform.localRotation;
	}

	void LateUpdate () {
		// Each frame starts again from the stored rotation and applies the total elapsed angle, so
		// the turns do not build up frame by frame. A SpinSpeed of 90 gives 180 degrees after 2
		// seconds.
		BoneToSpin.transform.localRotation = initialRotation;
		BoneToSpin.transform.Rotate( Vector3.up, (Time.timeSinceLevelLoad - startTime) * SpinSpeed, Space.Self );
	}
}
