using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: loads the scene, then runs the frames with the commands typed or piped in, one a
/// line, until the input ends or the game quits. GAME_DATA_DIR names the save folder.
/// </summary>
public static class Program
{
    public static string DataPath()
    {
        string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        if (string.IsNullOrEmpty(dir))
            dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".island-game");
        return dir;
    }

    public static void Main()
    {
        var commands = new Commands(Scene.Load(DataPath()));
        Console.WriteLine("Type commands: " + Commands.Help);
        commands.Wait(1f);
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            Console.Write(commands.Run(line));
    }
}
