using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as the README starts it, in its own save folder, driven by the typed commands.
/// </summary>
public class Play
{
    public readonly string dataPath;
    public Scene scene;
    public Commands commands;

    public Play(string dataPath = null)
    {
        this.dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Restart();
    }

    /// <summary>Starts the program again on the same save folder.</summary>
    public void Restart()
    {
        scene = Scene.Load(dataPath);
        commands = new Commands(scene);
        commands.Wait(1f);
    }

    public string Run(params string[] lines)
    {
        return string.Concat(lines.Select(commands.Run));
    }

    public string Screen() { return commands.Run("screen"); }

    public MenuManager.eState State { get { return scene.menu.GetState(); } }

    public SaveGame Save { get { return scene.menu.GetCurrentSave(); } }

    /// <summary>Clicks a button shown on screen and waits for the screen that it leads to.</summary>
    public void Click(string text, float wait = 1f)
    {
        Assert.Equal("", commands.Run("click " + text));
        commands.Wait(wait);
    }

    public void NoErrors() { Assert.Empty(Engine.errors); }
}
