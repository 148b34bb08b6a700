using UnityEngine;

/// <summary>
/// One island of the campaign map. Init empties it: obelisk -1 means no lore, and connection slots
/// holding -1 are free for CampaignManager.Connect.
/// </summary>
public class Island
{
    public int     idx;
    public int     seed;
    public Vector2 coords;
    public float   difficulty;
    public bool    boss;
    public int     obelisk;
    public int[]   connections;

    public void Init()
    {
        boss = false;
        obelisk = -1;
        connections = new int[4];
        for (int i = 0; i < connections.Length; i++)
        {
            connections[i] = -1;
        }
    }
}
