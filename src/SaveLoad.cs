/*
 * Holds every SaveGame record in one static list and writes or reads the whole list as a single
 * BinaryFormatter file under Application.persistentDataPath. Load swaps in the list from disk and
 * runs PostLoad on each record, New appends a freshly initialised record, and the best-time calls
 * go to the first record.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saves and Load player information
/// </summary>
public class SaveLoad : MonoBehaviour
{
    private const string savedGamesPath = "savedGames.annwn";

    public static List<SaveGame> savedGames = new List<SaveGame>();

    public static bool AnyValidGames()
    {
        // Only the first record is consulted; an empty list gives false without indexing.
        if (savedGames.Count > 0 && savedGames[0].IsActive())
            return true;
        return false;
    }

    // Use this for initialization
    void Start()
    {

    }

    public static bool LogNewBestTime(float time, float difficulty, int seed)
    {
        // Needs at least one record in savedGames, as index 0 is read unchecked.
        return savedGames[0].LogBestTime(time, difficulty, seed);
    }

    public static float GetBestTime(float difficulty, int seed)
    {
        return savedGames[0].GetBestTime(difficulty, seed);
    }

    public static void Save()
    {
        BinaryFormatter bf = new BinaryFormatter();
        // File.Create replaces any existing file, so each save rewrites the entire list.
        FileStream file = File.Create(Path.Combine(Application.persistentDataPath, savedGamesPath));

        //Write data
        bf.Serialize(file, savedGames);

        file.Close();
    }

    public static void Load()
    {
        if (MenuManager.IsDemo())
        {
            return;
        }
        if (File.Exists(Application.persistentDataPath + "/" + savedGamesPath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using FileStream file = File.Open(Path.Combine(Application.persistentDataPath, savedGamesPath), FileMode.Open);

            //Read data
            savedGames = (List<SaveGame>)bf.Deserialize(file);

            // PostLoad rebuilds story fragment tables missing from older saves before any record
            // is used.
            foreach (SaveGame save in savedGames)
            {
                save.PostLoad();
            }
            file.Close();
        }
    }

    public static SaveGame New(int seed)
    {
        SaveGame newGame = new SaveGame();
        // Init runs before Add, so the record is complete when it joins the list; nothing is
        // written to disk here.
        newGame.Init(seed);
        savedGames.Add(newGame);

        return newGame;
    }

    public static void Log(string s)
    {
        if (MenuManager.IsShowDemo())
        {
            StreamWriter writer = new StreamWriter(Path.Combine(Application.persistentDataPath, "log.txt"), true);
            System.DateTime time = System.DateTime.Now;
            string timeS = time.ToString("O");
            writer.WriteLine(timeS + ": " + s);
            writer.Close();
        }
    }
}
