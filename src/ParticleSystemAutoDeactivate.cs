/*
 * Plays or stops this particle system together with every linked ParticleSystemAutoDeactivate, and
 * turns the object off once emission ends. Non-looping systems switch off after their duration;
 * stopped systems switch off after a delay equal to their current time. An object with no particle
 * system is turned off at once. OnDisable stops and clears a system that is still playing.
 */
using UnityEngine;

[AddComponentMenu("LANRITRO/Particle System Auto Deactivate")]
public class ParticleSystemAutoDeactivate : MonoBehaviour
{
    public ParticleSystemAutoDeactivate[] LinkedSystems;
    public bool bManualEmitOnly = false;

    void InvokeDeactivate(float deactivateTime = 0.0f)
    {
        CancelInvoke("Deactivate");
        Invoke("Deactivate", deactivateTime);
    }

    public void Play()
    {
        foreach (ParticleSystemAutoDeactivate u in LinkedSystems)
        {
            u.Play();
        }

        if (particleSystem)
        {
            CancelInvoke("Deactivate");
            gameObject.SetActive(true);
            if (!bManualEmitOnly)
            {
                particleSystem.Play();
            }
            else
            {
                // Manual-emit mode sends Emit to this object and its children, such as
                // ParticleSystemManualEmit, instead of playing the system.
                BroadcastMessage("Emit");
            }
            if (!particleSystem.loop)
            {
                // E.g. duration 2, time 0.5 and startDelay 0.25 schedule deactivation 2.75 seconds
                // from now.
                InvokeDeactivate(particleSystem.duration + particleSystem.time + particleSystem.startDelay);
            }
        }
        else
        {
            Deactivate();
        }
    }

    public void Stop()
    {
        foreach (ParticleSystemAutoDeactivate u in LinkedSystems)
        {
            u.Stop();
        }

        if (!gameObject.activeSelf) { return; }
        // A pending deactivation, from Play or from an earlier Stop, makes this Stop return, so
        // the timer is not pushed back; linked systems are still stopped first.
        if (IsInvoking("Deactivate")) { return; }


        if (particleSystem)
        {
            particleSystem.Stop();
            InvokeDeactivate(particleSystem.time);
        }
        else
        {
            Deactivate();
        }
    }

    void Deactivate()
    {
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        if (particleSystem && particleSystem.isPlaying)
        {
            particleSystem.Stop();
            particleSystem.Clear();
        }
    }
}
