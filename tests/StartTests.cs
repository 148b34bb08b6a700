/*
 * Drives the game through the Play harness: each test reads the rendered screen as text, clicks
 * buttons by label with a wait in seconds, or runs script commands. Tests then check menu state,
 * scene objects and frame settings, and NoErrors is called at the end of the first two tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheTitleShowsItsEntriesInEnglish()
    {
        var play = new Play();
        string screen = play.Screen();
        foreach (string entry in new[] { "New Game", "Options", "Language", "Credits", "Exit" })
            Assert.Contains("button \"" + entry + "\"", screen);
        // Continue appears only later, on the tutorial screen reached through New Game.
        Assert.DoesNotContain("Continue", screen);
        Assert.Contains("texture titleTexture", screen);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(0, QualitySettings.vSyncCount);
        play.NoErrors();
    }

    [Fact]
    public void NewGameShowsTheTutorialScreenAndContinueStartsALevelWhereFeedingGrowsAPlant()
    {
        var play = new Play();
        play.Click("New Game", 2f);
        Assert.Equal(MenuManager.eState.Tutorial, play.State);
        play.Click("Continue", 3f);
        Assert.Equal(MenuManager.eState.Gameplay, play.State);
        Assert.Contains("label \"You cannot move.", play.Screen());

        Vector3 eye = play.scene.picker.transform.position;
        // The target cell lies two units along x from the picker, truncated to whole cell
        // coordinates.
        int x = (int)eye.x + 2, z = (int)eye.z;
        Cell cell = play.scene.isle.GetCellAtPosition(x, z);
        Assert.Equal(Cell.eType.Null, cell.type);
        play.Run("aim " + x + " " + z, "hold Feed Energy 1.5", "wait 0.1");
        Assert.Equal(Cell.eType.Tree, cell.type);
        Assert.InRange(play.scene.picker.GetEnergy(), 3.4f, 3.6f);
        // The plant's listed position begins with x followed by .5, so it sits half a unit into
        // the cell.
        Assert.Contains("Plant(Clone) (" + x + ".5", play.Run("world"));
        play.NoErrors();
    }

    [Fact]
    public void ExitOnTheTitleEndsTheProgram()
    {
        var play = new Play();
        play.Click("Exit");
        Assert.True(Engine.quitRequested);
    }
}
