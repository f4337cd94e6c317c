/*
 * Plays this object's particle system at once, or StartDelay seconds after Play is called, and
 * stops it when asked.
 */
using UnityEngine;
 
[AddComponentMenu("LANRITRO/Particle System Handle")]
public class ParticleSystemHandle : MonoBehaviour
{
	public float StartDelay;

    public void Play()
    {
		if (StartDelay > 0.0f)
		{
			Invoke("PlaySystem", StartDelay);
		}
		else
		{
			PlaySystem();
		}
    }
	
	void PlaySystem()
	{
		particleSystem.Play();
	}
	
	public void Stop()
	{
		particleSystem.Stop();
	}
}
