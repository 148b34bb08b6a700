/*
 * Crossfades music between two audio sources. PlayMusic picks a clip for the requested track type,
 * starts it silent on whichever source is not active, and flips activeSource so that Update raises
 * the new source's volume and lowers the other. StopMusic sets activeSource to -1, which makes
 * Update fade both sources out. Update also stops silent sources, restarts finished looping ones,
 * and copies the current save's volume settings into the mixer every frame.
 */
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    public enum eTrack
    {
        Title, Failure, Success, Gameplay
    }
    public AudioClip trackTitle;
    public AudioClip trackFailure;
    public AudioClip trackSuccess;
    public AudioClip[] tracksMisc;
    /// <summary>
    /// 0 or 1 names the source being faded in, and -1 means both fade out. It starts at 0, which
    /// matches the title track that Start plays on src0.
    /// </summary>
    int activeSource;
    public AudioSource src0;
    public AudioSource src1;
    public AudioMixer mixer;
    MenuManager menu;

    void Start ()
    {
        src0.clip = trackTitle;
        src0.loop = true;
        src0.Play();
        // src1 is loaded but not started, so it stays silent while src0 is the active source.
        src1.clip = trackTitle;
        src1.loop = true;
        menu = GameObject.Find("Menu").GetComponent<MenuManager>();
    }
	
    public void PlayMusic(eTrack trackType, bool loop=true)
    {
        AudioClip track = null;
        switch(trackType)
        {
            case eTrack.Title: track = trackTitle; break;
            case eTrack.Failure: track = trackFailure; break;
            case eTrack.Success: track = trackSuccess; break;
            case eTrack.Gameplay:
                // The int overload of Random.Range excludes its upper bound, so any index of
                // tracksMisc can be chosen; tracksMisc needs at least one clip.
                int whichTrack = Random.Range(0, tracksMisc.Length);
                track = tracksMisc[whichTrack];
                break;
        }
        Debug.Log("Playing track: "+track.name);
        // Turns -1 from StopMusic into 0, so after a stop the next track starts on src1 and
        // activeSource then becomes 1.
        activeSource = Mathf.Clamp(activeSource, 0, 1);
        if (activeSource == 0)
        {
            src1.clip = track;
            src1.loop = loop;
            src1.volume = 0;
            src1.Play();
        }
        else
        {
            src0.clip = track;
            src0.loop = loop;
            src0.volume = 0;
            src0.Play();
        }
        activeSource = 1 - activeSource;
    }

    public void StopMusic()
    {
        activeSource = -1;
    }

    void Update()
    {
        if (activeSource == 0)
        {
            // The new track rises at 2 per second (silent to full in half a second) while the old
            // one falls at 0.5 per second (two seconds), so the two overlap.
            src0.volume = Mathf.MoveTowards(src0.volume, 1, Time.deltaTime * 2);
            src1.volume = Mathf.MoveTowards(src1.volume, 0, Time.deltaTime * 0.5f);
        }
        else if (activeSource == 1)
        {
            src0.volume = Mathf.MoveTowards(src0.volume, 0, Time.deltaTime * 0.5f);
            src1.volume = Mathf.MoveTowards(src1.volume, 1, Time.deltaTime * 2);
        }
        else
        {
            src0.volume = Mathf.MoveTowards(src0.volume, 0, Time.deltaTime * 2);
            src1.volume = Mathf.MoveTowards(src1.volume, 0, Time.deltaTime * 2);
        }

        // A source is stopped once faded to zero and restarted when its volume rises again; a
        // track that does not loop is left to end.
        if (src0.volume == 0)
            src0.Stop();
        else if(!src0.isPlaying && src0.loop)
            src0.Play();
        if (src1.volume == 0)
            src1.Stop();
        else if (!src1.isPlaying && src1.loop)
            src1.Play();

        if (menu.GetCurrentSave() != null)
        {
            // Maps the saved setting to mixer decibels as (v - 1) * 50: a setting of 1 gives 0 dB
            // and 0.5 gives -25 dB.
            mixer.SetFloat("SfxVol", (menu.GetCurrentSave().volumeSfx - 1) * 50);
            mixer.SetFloat("MusicVol", (menu.GetCurrentSave().volumeMusic - 1) * 50);
        }
    }
}
