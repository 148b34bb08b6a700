using UnityEngine;

// This script changes a particle system's velocity to be oriented
// towards or away from a target.
// This can be used for anything from a comet's tail to a magnet
// that attracts particles.
[RequireComponent(typeof(ParticleSystem))]
public class ParticleAttractor : MonoBehaviour
{
    public float speed = 5f;                        // Movement speed of the particle towards the target
    private int m_frameHistoryCount = 5;            // Number of frames to calculate the average delta time
    private ParticleSystem ps;                      // Attracted particle system
    private ParticleSystem.Particle[] m_Particles;  // Particle list of the particle system
    public Transform target;                        // The target that particles move towards (or away)    
    public Vector3 targetVec;
    private int numParticlesAlive;                  // currently alive particles
    private float[] m_frameHistory;                 // historical list of frames

    private void Start()
    {
        ps = GetComponent<ParticleSystem>();

        if (!GetComponent<Transform>())
        {
            GetComponent<Transform>();
        }
        m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
        m_frameHistory = new float[m_frameHistoryCount];
        for (int i = 0; i < m_frameHistoryCount; i++)
        {
            m_frameHistory[i] = 0.02f; // 50 fps in the beginning is used as reference
        }
    }

    /// <summary>
    /// Pulls every live particle towards targetVec each physics step, killing it once it gets
    /// close.
    /// </summary>
    private void FixedUpdate()
    {
        // calculate average frame rate from last few frames
        float averageDeltaTime = 0;
        // Shifts the history left and appends the current fixed delta; with a constant
        // fixedDeltaTime the average equals it.
        for (int i = 0; i < m_frameHistoryCount; i++)
        {
            if (i == m_frameHistoryCount - 1) // index of the last element
            {
                m_frameHistory[i] = Time.fixedDeltaTime; // the last element is the current deltaTime
            }
            else
            {
                m_frameHistory[i] = m_frameHistory[i + 1]; // shift each element to left to make space for the new deltaTime
            }
            averageDeltaTime += m_frameHistory[i]; // summarize deltaTime
        }
        averageDeltaTime /= m_frameHistoryCount; // calculate average deltaTime

        // set the target
        if (target != null)
        {
            targetVec = target.position;
        }

        // Particle positions are compared against this offset, so they are taken as relative to
        // this object.
        Vector3 offset = targetVec - transform.position;

        numParticlesAlive = ps.GetParticles(m_Particles);

        float frameSpeed = speed * averageDeltaTime;

        // change velocity of each particle
        for (int i = 0; i < numParticlesAlive; i++)
        {
            Vector3 always = (offset - m_Particles[i].position);
            float dist = always.magnitude;
            always = always.normalized * 10;
            // The blend factor is the frame's speed times 90: 0.02*5=0.1, times 90 clamps to 1.
            float blend = Mathf.Clamp(frameSpeed * 90, 0, 1);
            // With a factor of 1 the old velocity is dropped and each particle moves at 10 units/s
            // towards the target.
            m_Particles[i].velocity = always * blend + m_Particles[i].velocity * (1 - blend);
            if (dist < 0.3f)
            {
                // Near particles are left a tiny lifetime so the system removes them on its own.
                m_Particles[i].remainingLifetime = 0.01f;
            }
        }
        ps.SetParticles(m_Particles, numParticlesAlive);
    }
}
