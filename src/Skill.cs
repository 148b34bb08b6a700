using UnityEngine;

/// <summary>
/// Serializable skill entry pairing a name and type with a cost and value.
/// </summary>
[System.Serializable]
public class Skill
{
    public string name;

    public int    cost;
    public float  value;

    public eSkill type;
}
