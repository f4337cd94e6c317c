/*
 * On HealthDepleted, stops the listed systems and this object's own system, then activates and
 * plays the other listed systems; subclasses may override this.
 */
using UnityEngine;

[AddComponentMenu("LANRITRO/Particle System Disable On Death")]
public class ParticleSystemDisableOnDeath : MonoBehaviour
{
	public ParticleSystem[] SystemsToDisable;
	public ParticleSystem[] SystemsToEnable;

    virtual protected void HealthDepleted()
    {
		foreach (ParticleSystem u in SystemsToDisable)
		{
			u.Stop();
		}
		foreach (ParticleSystem u in SystemsToEnable)
		{
			u.transform.gameObject.SetActive(true);
			u.Play();
		}
		if (particleSystem != null)
		{
			particleSystem.Stop();
		}
    }
}
