/*
 * Rewrites the positions and rotations of the live particles every frame, also in the editor, so
 * they swing along the diagonal y = -x. The swing follows a cosine wave whose amplitude grows with
 * particle age, and the rotation wobbles with a sine.
 */
using UnityEngine;

[AddComponentMenu("LANRITRO/Sine Wave Particles")]
[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class SineWaveParticles : MonoBehaviour {
    public float rotationTimeOffset = 0.0f;

    /// <summary>
    /// A fixed buffer, so at most 100 particles are read and written back each frame.
    /// </summary>
    private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[100];
    private float privateTime = 0;
    private float privateTimeRandom = 0;

    public float width = 2.0f;
    public float period = 6.28f;
    public float rotationRange = 30.0f;
    public float wiggleTimeScale = 1.0f;

    void Start() {
        // A random phase per instance keeps systems started together out of step.
        privateTimeRandom = Random.value;
    }
    void Update() {
        int aliveParticlesCount = particleSystem.GetParticles(particles);
        privateTime = Time.time * wiggleTimeScale + privateTimeRandom;

        for (int i = 0; i < aliveParticlesCount; i++) {
            // Age fraction is 0 at birth and 1 at death; e.g. 1 second left of a 4-second
            // startLifetime gives 0.75.
            float lifeFraction = 1.0f - (particles[i].lifetime / particles[i].startLifetime);
            Vector3 pos = particles[i].position;
            pos.x = Mathf.Cos(privateTime + lifeFraction * period) * width * lifeFraction;
            // y mirrors x, while z keeps whatever value the system simulated.
            pos.y = -pos.x;
            particles[i].position = pos;
            particles[i].rotation = Mathf.Sin(privateTime + rotationTimeOffset + (lifeFraction * period)) * rotationRange;
        }

        particleSystem.SetParticles(particles, aliveParticlesCount);
    }
}
