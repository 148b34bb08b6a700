using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Player data that is saved and loaded
/// </summary>
[System.Serializable]
public class SaveGame
{

    /// <summary>
    /// Basic Player Data
    /// </summary>
    public int worldSeed = 3;

    /// <summary>
    /// Restores defaults and drops stats, level state and best times, which Init then recreates.
    /// </summary>
    private void Flush()
    {
        worldSeed = 3;
        energy = 5.0f;
        difficulty = 1.0f;

        tutorialStage = 0;
        

        stats = null;
        levelState = null;

        loreCount = 0;
        culture = "en";

        bestTimes = null;
    }


    public void Init(int seed = -1)
    {
        Flush();

        stats = new Stats();
        stats.Init();
        versionMajor = MenuManager.versionMajor;
        versionMinor = MenuManager.versionMinor;

        bestTimes = new List<TimeEntry>();

        // One status per island over eight sectors, each starting locked and not completed.
        levelState = new LevelStatus[CampaignManager.islandsPerSector * 8];
        for (int i = 0; i < levelState.Length; i++)
        {
            levelState[i] = new LevelStatus();
            levelState[i].locked = true;
            levelState[i].completed = false;
        }

        string cult = "en";
        StringTable.LoadCulture(ref cult);

        // Setup lore & story
        InitStory();
        // Count the stories that have lore
        int numValid = 0;
        for (int i = 0; i < numStories; i++)
        {
            if (IsStoryValid(i))
                numValid++;
        }
        // Story is derived from the seed; for example, seed 7 with 3 valid stories gives storyid
        // 2.
        storyid = 1 + (seed % numValid);
        // Select new story (must not previously be completed)
        int escapeI = 0;
        // Steps past stories the player has already completed.
        while (IsStoryComplete(storyid))
        {
            storyid++;
            if (storyid > 2)
            {
                storyid = 1;
                escapeI++;
                if (escapeI > 1) // make sure we don't get into an infinite loop if the player has gone through all the stories
                {
                    storyid = 1 + (seed % numValid);
                }
            }
        }
        // Reset lore for the story, as this is a new story
        ResetStory(storyid);

        // Unlock total amount of lore
        for (int l = 0; l < maxLore; l++)
        {
            // A value of 99 marks a missing fragment, and the first one ends the story. For
            // example, fragments 0 to 4 present and 5 missing gives totalLoreCount 5.
            if (storyfragments[storyid, l] >= 99)
            {
                break;
            }
            totalLoreCount = l + 1;
        }

        //Generate a default world seed
        if (seed >= 0)
            worldSeed = seed;
        else
            worldSeed = (int)(Time.time * 1000.0f);

        energy = 5.0f;
    }

    /// <summary>
    /// Tries a save time, return true if it is a new personal best, false if it is not
    /// </summary>
    /// <param name="time"></param>
    /// <returns></returns>
    public bool LogBestTime(float time, float difficulty, int seed)
    {
        // The list is null after Flush, so it is created on first use.
        if (bestTimes == null)
        {
            bestTimes = new List<TimeEntry>();
        }

        // Entries are keyed by seed and difficulty. Only a faster time replaces the stored one and
        // writes the save.
        foreach (TimeEntry t in bestTimes)
        {
            if (t.seed == seed && t.difficulty == difficulty)
            {
                if (t.time > time)
                {
                    t.time = time;
                    SaveLoad.Save();
                    return true;
                }
                return false;
            }
            
        }

        TimeEntry entry = new TimeEntry();
        entry.time = time;
        entry.difficulty = difficulty;
        entry.seed = seed;

        // New records go to the front, and each one writes the save file.
        bestTimes.Insert(0, entry);
        SaveLoad.Save();
        return true;
    }

    /// <summary>
    /// Returns -1 when no entry matches the seed and difficulty.
    /// </summary>
    public float GetBestTime(float difficulty, int seed)
    {
        if (bestTimes != null)
        {
            foreach (TimeEntry t in bestTimes)
            {
                if (t.seed == seed && t.difficulty == difficulty)
                {
                    return t.time;
                }
            }
        }
        //No record was found
        return -1.0f;
    }

    public bool GetCompletionStatus(float difficulty, int seed)
    {
        // Any stored time above zero counts as completed; the -1 no-record value does not.
        return GetBestTime(difficulty, seed) > 0.0f;
    }

    public float volumeMusic = 0.8f;
    public float volumeSfx = 0.8f;

    public float sensitivity = 0.2f;
    public float magnetStrength = 1.0f;

    public float difficulty = 1.0f;               // The difficulty multiplier for the game-mode played
    public bool mouseAccel = true;

    public int framerateCap = 60;
    /// <summary>
    /// End of basic player data
    /// </summary>

    public int tutorialStage;                   //The index of the last completed tutorial room

    /// <summary>
    /// Island Spawner stuff
    /// </summary>
    public int storyid;                         // The pool of lore to unlock from
    public float energy;                        // Player's current energy level

    public Stats stats;                         // Player's total stats

    /// <summary>
    /// Options
    /// </summary>
    public bool invertY;

    public bool vsync;
    public bool energyBarTop;
    public string culture = "en";

    public LevelStatus[] levelState;
    public Lore[] loreState;

    public int[,] storyfragments;
    public int loreCount;                     // How much lore the player has unlocked
    public int totalLoreCount;                // How much lore the player can unlock in total

    public const int maxLore = 20;
    public const int numStories = 20;

    /// <summary>
    /// Best times for each game mode  and seed
    /// </summary>
    public List<TimeEntry> bestTimes;

    //If save was created on an older version assume something about the states:
    public int versionMajor;
    public int versionMinor;

    public int GetNumCompletedIslands()
    {
        int count = 0;
        for (int i = 0; i < levelState.Length; i++)
        {
            if (levelState[i].completed)
                count++;
        }
        return count;
    }

    public bool IsActive()
    {
        // A save is active only once its story has at least one unlockable fragment.
        return totalLoreCount > 0;
    }

    public void InitStory()
    {
        // Each cell becomes 0 if a lore string exists for that story and fragment, else 99.
        // Rebuilding discards any collected fragments.
        storyfragments = new int[numStories, maxLore];
        for (int i = 0; i < numStories; i++)
        {
            for (int j = 0; j < maxLore; j++)
            {
                if (StringTable.Exists(GetLoreId(i, j)))
                {
                    storyfragments[i, j] = 0;
                }
                else
                {
                    storyfragments[i, j] = 99;
                }
            }
        }
    }

    public int GetNumStoriesCompleted()
    {
        int ret = 0;
        for (int i = 0; i < numStories; i++)
        {
            if (IsStoryComplete(i))
            {
                ret++;
            }
        }
        return ret;
    }

    public void ResetStory(int id)
    {
        for (int j = 0; j < maxLore; j++)
        {
            // Missing fragments keep their 99 marker so they stay excluded.
            if (storyfragments[id, j] != 99)
            {
                storyfragments[id, j] = 0;
            }
        }
    }

    public bool IsStoryComplete(int id)
    {
        // Complete only if the story has at least one existing fragment and none still at 0.
        bool valid = false;
        for (int j = 0; j < maxLore; j++)
        {
            if (storyfragments[id, j] != 99)
            {
                valid = true;
            }
        }

        if (valid)
        {
            for (int j = 0; j < maxLore; j++)
            {
                if (storyfragments[id, j] == 0)
                {
                    valid = false;
                }
            }
        }

        return valid;
    }

    public bool IsStoryValid(int id)
    {
        // A story is valid when its first fragment string exists.
        return (storyfragments[id, 0] != 99);
    }

    public static string GetLoreId(int storyid, int fragment, int option = -1)
    {
        // For example, story 3, fragment 7 gives STORY03_07. Option 0 appends _PP, and any option
        // other than -1 appends _NN.
        string str = "STORY" + storyid.ToString("00") + "_" + fragment.ToString("00");

        if (option == -1)
            return str;
        else if (option == 0)
            return str + "_PP"; //Reward lore addition
        else
            return str + "_NN"; //Punish lore addition
    }

    public string AddLore(int island_id, int option = -1)
    {
        // Takes the first uncollected fragment of the current story and returns null when none
        // remain.
        for (int i = 0; i < maxLore; i++)
        {
            if (storyfragments[storyid, i] == 0)
            {
                float normalization = 0.5f;
                // The fragment is last when the table ends or the next one is missing.
                bool last = (i + 1 >= maxLore || storyfragments[storyid, i + 1] == 99);
                if (last)
                {
                    int loreTotal = 0;
                    for (int j = 0; j < i; j++)
                    {
                        // Counts rewarded earlier fragments. For example, 3 of 4 rewarded gives
                        // 0.75, so a reward choice ends with _PPP.
                        if (storyfragments[storyid, j] > 0)
                            loreTotal++;
                    }
                    normalization = (float)loreTotal / i;
                }

                // Option -1 only previews the next id and records nothing.
                if (option >= 0)
                {
                    // Stores island_id + 1 so that 0 still means uncollected. The sign records
                    // reward (positive) or punish (negative).
                    storyfragments[storyid, i] = (island_id + 1) * (option == 0 ? 1 : -1);
                    loreCount++;
                }

                string str = GetLoreId(storyid, i, -1);

                switch (option)
                {
                    case 0:
                        str += ((last && normalization > 0.5f) ? "_PPP" : "_PP");
                        break;
                    case 1:
                        str += ((last && normalization < 0.5f) ? "_NNN" : "_NN");
                        break;
                    default:
                        break;
                }

                if (option >= 0)
                    Debug.Log("Unlocked lore <" + str + "> on island " + island_id);

                return str;
            }
        }
        return null;
    }

    public string FindLore(int island_id, int option = -1)
    {
        for (int i = 0; i < maxLore; i++)
        {
            //Already has this piece of lore
            if (Mathf.Abs(storyfragments[storyid, i]) == (island_id + 1))
                return GetLoreId(storyid, i, option);
        }

        return AddLore(island_id, option);
    }

    // Fix possible issues with saves from older versions
    public void PostLoad()
    {
        // Saves serialized without storyfragments get the table rebuilt from the current strings.
        if (storyfragments == null)
            InitStory();
    }
}
