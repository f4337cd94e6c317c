/*
 * Jitters this object's position and rotation around the pose captured at Start while the shake
 * intensity is positive, lowering the intensity by the decay amount each frame; Shake sets both
 * values.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour 
{
	Vector3 vOriginPos = new Vector3();
	Quaternion qOriginRot = new Quaternion();
	float fShakeDecay;
    float fShakeIntensity;
		
	// Use this for initialization
	void Start () {
		vOriginPos = transform.position;
		qOriginRot = transform.rotation;
	}
	
	// Update is called once per frame
	void Update () {
		if(fShakeIntensity > 0)
		{
			transform.position = vOriginPos + Random.insideUnitSphere * fShakeIntensity;
			transform.rotation = new Quaternion(qOriginRot.x + Random.Range(-fShakeIntensity,fShakeIntensity) * .2f,
                                                qOriginRot.y + Random.Range(-fShakeIntensity,fShakeIntensity) * .2f,
                                                qOriginRot.z + Random.Range(-fShakeIntensity,fShakeIntensity) * .2f,
                                                qOriginRot.w + Random.Range(-fShakeIntensity,fShakeIntensity) * .2f);
			// Decay is subtracted per frame, not scaled by time, so intensity 1 with decay 0.25
			// shakes for four frames.
			fShakeIntensity -= fShakeDecay;
		}
	}
	
	void Shake(float intensity, float decay)
	{
		fShakeIntensity = intensity;
		fShakeDecay = decay;
	}
}
