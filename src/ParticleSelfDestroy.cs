/*
 * Destroys its object one particle-system duration after Start or after each Play call; each call
 * replaces any pending destroy.
 */
using UnityEngine;
 
[AddComponentMenu("LANRITRO/Particle Self Destroy")]
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSelfDestroy : MonoBehaviour
{
	void DelayedDestroy()
	{
        Destroy(gameObject);
	}
	
	void InvokeDestroy()
	{
		CancelInvoke();
		Invoke("DelayedDestroy", particleSystem.duration);
	}
	
    void Start()
    {
		InvokeDestroy();
    }
	
	void Play()
	{
		InvokeDestroy();
		particleSystem.Play();
	}
}
