using UnityEngine;

public class AudioProxyObject : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Destroys the proxy after a fixed 5 s, so any sound played through it longer than that is
		// cut off.
		Invoke ("Cleanup", 5.0f);
	}
	
	void Cleanup () {
		Destroy (gameObject);
	}
}
