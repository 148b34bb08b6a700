/*
 * Holds one tutorial tip's kind and text, plus a completion flag that callers set, query and
 * clear.
 */
using UnityEngine;

[System.Serializable]
public class TutorialMessage { public enum eTip { CannotMove, LookAround, LookForWatcher, DrainsEnergy, AimAtTiles, LMB, RMB, Upgrade123, StackRocks, AimAtSkull, AscendAndDefeat, HuntBegins, none };
    public eTip tip;
    public string str;
    /// <summary>
    /// Not public, so Unity leaves it out of serialization; Reset restores this false default.
    /// </summary>
    bool completed = false;
    public void SetComplete() { completed = true; }
    public bool IsComplete() { return completed; }
    public void Reset() { completed = false; }
}
