/*
 * Serializable settings for one island environment: scene objects, a hazard kind, a landscape
 * material, fog color and density, and ambient and event audio clips.
 */
using UnityEngine;

[System.Serializable]
public class IsleEnvironment
{
    public string name;
    public GameObject environment;
    public GameObject particles;
    public enum eHazard
    {
        None,
        Earthquake,
        Lightning,
        EnergyDrain,
    }
    public eHazard hazard;
    public Material landscapeMtl;
    public Color fogColor;
    public float fogDensity = 0.005f;
    public AudioClip sfxAmbientLoop;
    public AudioClip sfxEventPrimary;
    public AudioClip sfxEventSecondary;
}
