/*
 * Serializable save records: upgrade stats with defaults, per-level flags, timed runs, and lore
 * entries with sub-entries. Each lore item counts as unlocked once foundOnIsland holds anything
 * other than -1.
 */
using UnityEngine;

[System.Serializable]
public class Stats
{
    public float drainResistance = 1.0f;
    public float teleportCharge = 1.0f;
    public float drainSpeed = 1.0f;
    public float feedSpeed = 1.0f;
    public int darkResistance;
    public float maxEnergy = 25.0f;
    /// <summary>
    /// Restores the same values as the field initializers, so a reused instance matches a freshly
    /// created one.
    /// </summary>
    public void Init()
    {
        drainResistance = 1.0f;
        teleportCharge = 1.0f;
        drainSpeed = 1.0f;
        feedSpeed = 1.0f;
        darkResistance = 0;
        maxEnergy = 25.0f;
    }
}

[System.Serializable]
public class LevelStatus
{
    public bool locked;
    public bool completed;
    public bool lorePresent;
}

[System.Serializable]
public class TimeEntry
{
    public float time;
    public float difficulty;
    public int seed;
}

[System.Serializable]
public class Lore
{
    public string text;
    public int foundOnIsland;
    public bool expanded;
    public SubLore[] childLore;

    public bool IsUnlocked()
    {
        // -1 means the entry has not been found; island 0 counts as found.
        return (foundOnIsland != -1);
    }
}

[System.Serializable]
public class SubLore
{
    public string text;
    public int foundOnIsland;

    public bool IsUnlocked()
    {
        return (foundOnIsland != -1);
    }
}
