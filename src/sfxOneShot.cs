using UnityEngine;

/// <summary>
/// A sound made from MenuManager.sfxTemplate. A one-shot removes its object when its sound ends; a
/// loop plays while PlayLoop is called each frame and is stopped and removed once the calls stop.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class sfxOneShot : MonoBehaviour
{
    AudioSource source;
    int loopTicker;

    void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    public AudioClip GetClip()
    {
        return source.clip;
    }

    public void PlayLoop(ref AudioClip clip, float volume, float pitch)
    {
        source.clip = clip;
        source.loop = true;
        source.volume = volume;
        source.pitch = pitch;
        if (!source.isPlaying)
            source.Play();

        // Like FxManager's ticker: one Update may pass without a call before the loop stops.
        loopTicker = 2;
    }

    void Update()
    {
        if (source.loop)
        {
            if (--loopTicker > 0)
                return;
            source.Stop();
        }

        if (!source.isPlaying)
            Destroy(gameObject);
    }
}
