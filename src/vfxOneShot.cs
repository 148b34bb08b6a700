using UnityEngine;

/// <summary>
/// A one-shot effect from the island pool: once its particles are over it hands its object back
/// through FxManager.Despawn.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class vfxOneShot : MonoBehaviour
{
    FxManager manager;

    public void Init(FxManager fx)
    {
        manager = fx;
        GetComponent<ParticleSystem>().Play();
    }

    void Update()
    {
        if (manager != null && !GetComponent<ParticleSystem>().isPlaying)
        {
            manager.Despawn(gameObject);
            manager = null;
        }
    }
}
