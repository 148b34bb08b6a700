/*
 * Builds a procedural campaign map of islands from a saved world seed and updates per-island lock
 * and completion flags in the save. Generate seeds Unity's random generator, scatters islands in
 * eight angular sectors around the origin, picks the start and boss islands by vertical position,
 * links islands through fixed-size connection arrays, then places lore obelisks. Connect,
 * Disconnect and AreConnected keep links two-way by writing both islands' slots. Restore
 * regenerates rather than reading a stored layout, and UnlockLinked reads islandList, so Generate
 * or Restore must run before it.
 */
using UnityEngine;
using Rewired;

public class CampaignManager : MonoBehaviour
{
    /// <summary>
    /// Islands per angular sector; with eight sectors the map holds eight times this many islands,
    /// and the value also sets the radial ring spacing in Generate.
    /// </summary>
    public static int 	islandsPerSector = 4;

    public GUIStyle 	iconStyle;

    public SkillLadder[]skillTree;

    public Island[] 	islandList;

    bool  inProgress = false;
    /// <summary>
    /// Index of the island with the largest y coordinate, chosen by Generate and given difficulty
    /// 0.
    /// </summary>
    int   startIsland;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void Complete(int isleIndex, SaveGame save)
    {
        save.levelState[isleIndex].completed = true;
    }

    public void Unlock(int isleIndex, SaveGame save)
    {
        save.levelState[isleIndex].locked = false;
    }

    public void UnlockLinked(int isleIndex, SaveGame save)
    {
        // Indexes islandList and save.levelState with the same index, so both must describe the
        // same generated map.
        Island island = islandList[isleIndex];

        save.levelState[isleIndex].locked = false;

        // Slots holding a negative value are free and skipped; every linked island is unlocked
        // along with this one.
        for (int i = 0; i < island.connections.Length; i++)
        {
            if (island.connections[i] >= 0)
            {
                save.levelState[island.connections[i]].locked = false;
            }
        }
    }

 ///////////////////////////////////////////////////////////

    bool Connect(int id1, int id2)
    {
        if (AreConnected(id1, id2))
        {
            return false;
        }

        // Takes the first free (-1) slot on id1 and the first free slot on id2 and writes each
        // index into the other, keeping links symmetric; returns false if the pair is already
        // linked or either island has no free slot.
        for (int i = 0; i < islandList[id1].connections.Length; i++)
        {
            if (islandList[id1].connections[i] == -1)
            {
                for (int j = 0; j < islandList[id2].connections.Length; j++)
                {
                    if (islandList[id2].connections[j] == -1)
                    {
                        islandList[id1].connections[i] = id2;
                        islandList[id2].connections[j] = id1;

                        return true;
                    }
                }
            }
        }

        return false;
    }

    bool Disconnect(int id1, int id2)
    {
        if (!AreConnected(id1, id2))
        {
            return false;
        }

        // Resets the matching slot on both sides to -1; returns false when the pair was not
        // linked.
        for (int i = 0; i < islandList[id1].connections.Length; i++)
        {
            if (islandList[id1].connections[i] == id2)
            {
                for (int j = 0; j < islandList[id2].connections.Length; j++)
                {
                    if (islandList[id2].connections[j] == id1)
                    {
                        islandList[id1].connections[i] = -1;
                        islandList[id2].connections[j] = -1;

                        return true;
                    }
                }
            }
        }

        return false;
    }

    bool AreConnected(int id1, int id2)
    {
        // Scans only id1's slots, which is enough because Connect and Disconnect always update
        // both sides together.
        for (int i = 0; i < islandList[id1].connections.Length; i++)
        {
            if (islandList[id1].connections[i] == id2)
            {
                return true;
            }
        }

        return false;
    }

    int FindNearestUnconnected(int start)
    {
        int nearest = -1;
        // Returns the closest island by squared distance that is neither start nor already linked
        // to it, or -1 if none qualifies; a squared distance must be below 99 to count.
        float distance = 99.0f;

        for (int i = 0; i < islandList.Length; i++)
        {
            if (i != start && !AreConnected(i, start))
            {
                Vector2 dif = (islandList[start].coords - islandList[i].coords);

                if (dif.sqrMagnitude < distance)
                {
                    distance = dif.sqrMagnitude;
                    nearest = i;
                }
            }
        }

        return nearest;
    }

    int FindNearestInward(int start)
    {
        int nearest = -1;
        float distance = 999999.0f;

        // Vector from this island to the origin; a positive dot with the offset to a candidate
        // means the candidate lies inward, e.g. from (0,0.8) to (0,0.4) the dot is 0.32.
        Vector2 toCenter = -islandList[start].coords;

        for (int i = 0; i < islandList.Length; i++)
        {
            if (i != start && !AreConnected(i, start))
            {
                Vector2 dif = (islandList[i].coords - islandList[start].coords);

                float dot = Vector2.Dot(toCenter, dif);

                if (dot > 0 && dif.sqrMagnitude < distance)
                {
                    distance = dif.sqrMagnitude;
                    nearest = i;
                }
            }
        }

        // With no unlinked island on the inward side, falls back to the nearest unlinked island in
        // any direction.
        if (nearest == -1)
        {
            nearest = FindNearestUnconnected(start);
        }

        return nearest;
    }

    public void Generate(SaveGame save)
    {
        // Seeding from the save makes every Random call below repeat, so the same worldSeed and
        // islandsPerSector rebuild the same map.
        Random.InitState(save.worldSeed);
        islandList = new Island[islandsPerSector * 8];

        int   highestIsland = -1;
        float highestElevation = -100000000.0f;

        int   lowestIsland = -1;
        float lowestElevation = +100000000.0f;

        int islandCount = 0;

        // Eight sectors of 45 degrees; with four islands per sector, each radial ring is 0.2 units
        // wide.
        float division = 360 / 8;
        float spacing  = (0.8f / islandsPerSector);

        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < islandsPerSector; j++)
            {
                // Each island sits in the first 70% of its sector's angle and within ring j, e.g.
                // ring 2 of 4 spans 0.6 to 0.75 from the origin.
                float angle    = (division * i) +  Random.Range(0.0f, division * 0.7f);
                float distance =  0.2f + (spacing  *   j) + Random.Range(0.0f, spacing - 0.05f);

                float sin = Mathf.Sin(Mathf.Deg2Rad * angle);
                float cos = Mathf.Cos(Mathf.Deg2Rad * angle);

                Island island = new Island(); island.Init();

                island.idx  = islandCount;
                island.seed = (int) Random.Range(0.0f, 65535.0f);

                // Angle is measured from +y toward +x, so angle 0 points straight up.
                island.coords.x =  distance * sin;
                island.coords.y =  distance * cos;

                // Difficulty rises from 0 at the top (cos 1) to 1 at the bottom (cos -1); an
                // island at 90 degrees gets 0.5.
                island.difficulty = 1.0f - (cos + 1.0f) * 0.5f;
                if (MenuManager.IsDemo())
                {
                    // Scaling by eight and clamping makes any difficulty above 0.125 become 1.
                    island.difficulty = Mathf.Clamp(island.difficulty * 8, 0.0f, 1.0f);
                }

                if (island.coords.y > highestElevation)
                {
                    highestIsland    = islandCount;
                    highestElevation = island.coords.y;
                }

                if (island.coords.y < lowestElevation)
                {
                    lowestIsland    = islandCount;
                    lowestElevation = island.coords.y;
                }

                islandList[islandCount++] = island;
            }
        }

        // The lowest island becomes the boss at full difficulty and the highest becomes the start
        // at zero.
        islandList[lowestIsland].boss         = true;
        islandList[lowestIsland].difficulty   = 1.0f;

        islandList[highestIsland].difficulty  = 0.0f;
        startIsland = highestIsland;

        // Each island tries two inward links; because FindNearestInward skips islands already
        // linked, the second try targets a different island.
        for (int i = 0; i < islandList.Length; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                int nearestId = FindNearestInward(i);

                if (nearestId >= 0)
                {
                    bool possible = true;
                    
                    // Rejects a candidate that already links to one of this island's neighbours,
                    // so no triangle of links forms.
                    for (int k = 0; k < islandList[i].connections.Length; k++)
                    {
                        int hub = islandList[i].connections[k];

                        if (hub >= 0)
                        {
                            for (int l = 0; l < islandList[hub].connections.Length; l++)
                            {
                                if (islandList[hub].connections[l] == nearestId)
                                {
                                    possible = false;
                                }
                            }
                        }
                    }

                    if (possible)
                    {
                        // Connect can still refuse here when either island's slots are full.
                        Connect(i, nearestId);
                    }
                }
            }
        }
        
        int loreCount = 0;

        //Set obelisks on the outer most corners first
        for (int i = 0; i < islandList.Length; i++)
        {
            if (i != startIsland)
            {
                // Dead ends with exactly one link get obelisks first, numbered from 0 until
                // save.totalLoreCount is reached; the start island is skipped.
                int connectionCount = 0;

                for (int j = 0; j < islandList[i].connections.Length; j++)
                {
                    if (islandList[i].connections[j] >= 0)
                    {
                        connectionCount++;
                    }
                }

                if (connectionCount == 1 && loreCount < save.totalLoreCount)
                {
                    islandList[i].obelisk = loreCount++;
                }
            }
        }

        //Set random obelisks on the map
        if (loreCount < save.totalLoreCount)
        {
            // Leftover lore goes, in index order, to islands without an obelisk and with no linked
            // obelisk; obelisks placed here count for later islands, so none placed in this pass
            // end up adjacent.
            for (int i = 0; i < islandList.Length; i++)
            {
                if (i != startIsland && islandList[i].obelisk < 0)
                {
                    bool nextToObelisk = false;

                    for (int j = 0; j < islandList[i].connections.Length; j++)
                    {
                        int conn = islandList[i].connections[j];

                        if (conn >= 0)
                        {
                            if (islandList[conn].obelisk >= 0)
                            {
                                nextToObelisk = true;
                            }
                        }
                    }

                    if (!nextToObelisk)
                    {
                        islandList[i].obelisk = loreCount++;

                        //  Just lets us break out early if all lore is placed
                        if (loreCount >= save.totalLoreCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // Marks the campaign as running once the map is built.
        SetInProgress(true);
    }

    public void Restore(SaveGame save)
    {
        // The layout is not read from the save; it is rebuilt from save.worldSeed.
        Generate(save);
    }

    public int GetStartIsland()
    {
        return (startIsland);
    }

    public void SetInProgress(bool b)
    {
        inProgress = b;
    }

    public bool IsInProgress()
    {
        return (inProgress);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
