/*
 * Drives the title, pause, options, language, time-trial, cheat and attract screens through Play,
 * which loads the scene on its own temporary save folder and feeds it typed commands. Each test
 * clicks buttons by their caption or sends key, hold, axis and wait commands, then checks the menu
 * state, the text lines returned by the screen command, engine settings and saved values. Restart
 * loads a new scene on the same folder, so values written in one run are read back by the next.
 * Every test ends with NoErrors, which asserts that no engine error was recorded.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

public class MenuTests
{
    [Fact]
    public void AStartAppliesTheVsyncFrameCapAndLanguageOfTheSave()
    {
        var play = new Play();
        play.Save.vsync = true;
        play.Save.framerateCap = 30;
        play.Save.culture = "cy";
        // The edited save must be written to the folder before Restart, because Restart builds a
        // new scene that reads its settings from disk rather than from this object.
        SaveLoad.Save();

        play.Restart();
        // A vSyncCount of 1 means sync on every vertical blank and 0 means off, so this proves the
        // saved flag was applied at start-up.
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(30, Application.targetFrameRate);
        string screen = play.Screen();
        // Every title entry must already be in the saved language, which shows that the culture
        // was loaded before the first screen was drawn.
        foreach (string entry in new[] { "Gêm Newydd", "Treialon Amser", "Dewisiadau", "Iaith", "Gadael" })
            Assert.Contains("button \"" + entry + "\"", screen);
        play.NoErrors();
    }

    [Fact]
    public void PauseInPlayResumesOpensOptionsAndExitsToTheMap()
    {
        var play = new Play();
        // New Game opens the tutorial screen, and Continue enters the first level, with waits long
        // enough for each transition to finish.
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        // A 0.1 s hold of Pause is enough to open the pause menu, and game time stops there
        // because timeScale drops to 0.
        play.Run("hold Pause 0.1");
        Assert.Equal(MenuManager.eState.Paused, play.State);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("label \"Paused\"", play.Screen());
        // Resume must bring timeScale back to 1; otherwise the level would stay frozen behind a
        // closed menu.
        play.Click("Resume", 1f);
        Assert.Equal(MenuManager.eState.Gameplay, play.State);
        Assert.Equal(1f, Time.timeScale);

        play.Run("hold Pause 0.1");
        // Options opened from pause is a separate state, PausedOptions, so Back returns to Paused
        // and not to Title.
        play.Click("Options");
        Assert.Equal(MenuManager.eState.PausedOptions, play.State);
        play.Click("Back");
        Assert.Equal(MenuManager.eState.Paused, play.State);
        // Exit leaves the level for the campaign map, which is recognised by its Campaign label.
        play.Click("Exit", 2f);
        Assert.Equal(MenuManager.eState.Map, play.State);
        Assert.Contains("label \"Campaign\"", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void EveryOptionChangesItsSettingTheVolumesReachTheMixerAndBackSaves()
    {
        var play = new Play();
        play.Click("Options");
        // Each button is found by its current caption and clicked once, which steps that setting
        // one notch; the 0.1 s wait lets the caption update before the next click.
        foreach (string entry in new[] { "Invert Y ☐", "Mouse Acceleration ☑", "Look Sensitivity: 20%", "Aim Magnet: 100%",
            "Energy Bar: Bottom", "Music Volume: 80%", "Effects Volume: 80%", "V-Sync ☐", "Frame Rate Limit: 60" })
            play.Click(entry, 0.1f);
        string screen = play.Screen();
        // The magnet wraps from 100% to 0%; the others step once.
        foreach (string entry in new[] { "Invert Y ☑", "Mouse Acceleration ☐", "Look Sensitivity: 30%", "Aim Magnet: 0%",
            "Energy Bar: Top", "Music Volume: 90%", "Effects Volume: 90%", "V-Sync ☑", "Frame Rate Limit: 70" })
            Assert.Contains("button \"" + entry + "\"", screen);
        // Turning V-Sync on gives vSyncCount 1, and stepping the limit from 60 to 70 must reach
        // targetFrameRate at once.
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(70, Application.targetFrameRate);
        play.scene.music.mixer.GetFloat("MusicVol", out float music);
        play.scene.music.mixer.GetFloat("SfxVol", out float sfx);
        // At 80% the music parameter reads -10 and one step to 90% gives -5, so both mixer values
        // must be -5 to within three decimals.
        Assert.Equal(-5f, music, 3);
        Assert.Equal(-5f, sfx, 3);

        // Back from the title options returns to Title and writes the save.
        play.Click("Back");
        Assert.Equal(MenuManager.eState.Title, play.State);
        // Clearing the in-memory list before Load ensures that the values checked below come from
        // the file and not from memory.
        SaveLoad.savedGames.Clear();
        SaveLoad.Load();
        SaveGame saved = SaveLoad.savedGames[0];
        Assert.True(saved.invertY && !saved.mouseAccel && saved.energyBarTop && saved.vsync);
        // Settings are stored as fractions, so each one is scaled by 100 and rounded: 0.3 becomes
        // 30, matching the 30% caption.
        Assert.Equal(new[] { 30, 0, 90, 90 }, new[] { saved.sensitivity, saved.magnetStrength, saved.volumeMusic, saved.volumeSfx }.Select(v => Mathf.RoundToInt(v * 100)));
        Assert.Equal(70, saved.framerateCap);
        play.NoErrors();
    }

    [Fact]
    public void ChoosingWelshReloadsEveryStringAndSurvivesARestart()
    {
        var play = new Play();
        play.Click("Language");
        // The language list offers English alongside Cymraeg.
        Assert.Contains("button \"English\"", play.Screen());
        play.Click("Cymraeg");
        Assert.Equal(MenuManager.eState.Title, play.State);
        Assert.Contains("button \"Iaith\"", play.Screen());
        // The English caption is gone after the switch, so the click command returns its not-found
        // message instead of the empty string.
        Assert.Equal("no button \"Options\" on screen\n", play.Run("click Options"));
        play.Click("Dewisiadau");
        Assert.Contains("button \"Cyfaint Cerddoriaeth: 80%\"", play.Screen());

        // After a restart the culture is read back as cy, and a title entry that was not checked
        // before is also shown in that language.
        play.Restart();
        Assert.Equal("cy", play.Save.culture);
        Assert.Contains("button \"Cydnabyddiaethau\"", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void TimeTrialsFromTheTitleKeepTheBestTimeOfTheDailyAndMarkItOnTheCalendar()
    {
        var play = new Play();
        play.Click("Time Trials");
        Assert.Equal(MenuManager.eState.TimeTrialMain, play.State);
        // The cheat combination turns cheats on, so W can end each run at once.
        play.Run("key RightControl+A+W+N");
        DateTime now = DateTime.Now;
        // The monthly trial runs to the end of the month's last day.
        string[] lines = play.Screen().Split('\n');
        // The monthly trial ends at midnight starting the next month. With 2 days 5 hours left the
        // label reads 2 days; with under a day, say 5 h 30 min, it reads 05:30.
        TimeSpan left = new DateTime(now.Year, now.Month, 1).AddMonths(1) - DateTime.Now;
        // The expiry label is the line directly after the Monthly button in the screen text.
        Assert.StartsWith("label \"Expires in: " + (left.Days > 0 ? left.Days + " days" : left.ToString(@"hh\:mm")), lines[Array.FindIndex(lines, l => l.StartsWith("button \"Monthly\"")) + 1]);

        float best = 0f;
        // The second run waits 6 s against the first run's 4 s, so it must be slower.
        foreach (float wait in new[] { 4f, 6f })
        {
            play.Click("Daily", 1.5f);
            // The daily seed is the day of the year times the year, so day 40 gives 40 times the
            // year.
            Assert.Equal(now.DayOfYear * now.Year, play.scene.isle.GetLastSeed());
            Assert.Contains("label \"Expires in: ", play.Screen());
            play.Click("Play", wait);
            Assert.Equal(MenuManager.eState.Gameplay, play.State);
            // The level clock is shown on screen in the format that TimeToString produces.
            float time = play.scene.picker.timeInLevel;
            Assert.Contains("label \"" + play.scene.menu.TimeToString(time) + "\"", play.Screen());
            // With cheats on, W completes the level, and the completion screen follows within 0.5
            // s.
            play.Run("key W", "wait 0.5");
            Assert.Equal(MenuManager.eState.LevelComplete, play.State);
            // The second, slower run leaves the first time standing.
            Assert.True(best == 0f || time > best);
            // The best time is taken from the first run; on the slower second run it must stay
            // unchanged.
            best = best == 0f ? play.Save.bestTimes.Single().time : best;
            Assert.Equal(best, play.Save.bestTimes.Single().time);
            Assert.Contains("label \"Best time: " + play.scene.menu.TimeToString(best) + "\"", play.Screen());
            // Space on the completion screen returns to the time-trial menu rather than the
            // campaign map.
            play.Run("wait 1", "key Space", "wait 2");
            Assert.Equal(MenuManager.eState.TimeTrialMain, play.State);
        }

        play.Click("Calendar", 2f);
        var drawn = GUI.drawn.ToList();
        // Today's day mark is drawn just before the first halo: done now.
        Assert.Equal("energyTexture", drawn[drawn.FindIndex(d => d.text == "energyEmptyHaloTexture") - 1].text);
        Assert.Contains("label \"" + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(now.Month) + "\"", play.Screen());
        // The month icon moves the calendar back one month; AddMonths(-1) also covers January
        // turning to December.
        play.Run("click [energyIconTexture]", "wait 0.5");
        Assert.Contains("label \"" + CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(now.AddMonths(-1).Month) + "\"", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void CheatKeysChangeEnergyWinUnlockAndOpenTheDemoSplash()
    {
        var play = new Play();
        // Before the cheat combination, W at the title does nothing and the static cheat flag
        // stays false.
        play.Run("key W");
        Assert.False(MenuManager.cheats_enabled);
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        play.Run("hold Pause 0.1", "key RightControl+A+W+N");
        Assert.True(MenuManager.cheats_enabled);
        // With cheats on, a debug label lists the four open menus from Title to Paused, over a
        // large drawn black texture.
        Assert.Contains("label \"Menu depth: 4 - Title-> Map-> Gameplay-> Paused-> \"", play.Screen());
        Assert.Contains("texture blackTexture x200", play.Screen());
        play.Click("Resume", 0.1f);
        PlayerPicker picker = play.scene.picker;
        float energy = picker.GetEnergy();
        // In a level, E, D, A and Q change energy by +5, +1, -1 and -5. Each change is compared
        // with a 0.05 tolerance and then becomes the base for the next key.
        foreach (var (key, change) in new[] { ("E", 5f), ("D", 1f), ("A", -1f), ("Q", -5f) })
        {
            play.Run("key " + key);
            Assert.InRange(picker.GetEnergy() - energy, change - 0.05f, change + 0.05f);
            energy = picker.GetEnergy();
        }
        play.Run("key W");
        Assert.Equal(MenuManager.eState.LevelComplete, play.State);
        // After a campaign level, Space leads back to the map, where A removes energy and D adds
        // it.
        play.Run("wait 1.5", "key Space", "wait 2");
        Assert.Equal(MenuManager.eState.Map, play.State);

        // Map energy stays within 0 and the maximum.
        play.Run("key A", "key A");
        // Two presses of A from 5 would go below 0, but the map energy stops at 0, and D then
        // restores it to 5.
        Assert.Equal(0f, play.Save.energy);
        play.Run("key D");
        Assert.Equal(5f, play.Save.energy);
        play.Run("wait 1");
        // A locked island is found by its icon texture in the drawn items, then clicked at the
        // centre of its rectangle.
        Rect locked = GUI.drawn.First(d => d.text == "[islandTextureEnemy]").rect;
        play.Run("click " + locked.center.x + " " + locked.center.y, "wait 1");
        int completed = play.Save.GetNumCompletedIslands();
        // The _unlock button adds exactly one completed island.
        play.Click("_unlock");
        Assert.Equal(completed + 1, play.Save.GetNumCompletedIslands());
        play.Click("Skills", 1.5f);
        play.Run("key Space");
        Assert.Equal((2f, 3f, 50f), (play.Save.stats.feedSpeed, play.Save.stats.drainSpeed, play.Save.stats.maxEnergy));

        play.Click("Save & Exit", 2f);
        play.Run("key W", "wait 1.5");
        Assert.Equal(MenuManager.eState.DemoSplash, play.State);
        // Console output is captured because the chat button only prints the address it would
        // open; the finally block restores stdout even if Run throws.
        TextWriter stdout = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try { play.Run("click Join the Chat"); }
        finally { Console.SetOut(stdout); }
        Assert.Equal("Open URL: https://discord.gg/example\n", printed.ToString().Replace("\r", ""));
        // The same combination switches cheats off again, and the debug label disappears.
        play.Run("key RightControl+A+W+N", "wait 0.1");
        Assert.False(MenuManager.cheats_enabled);
        Assert.DoesNotContain("Menu depth", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void IdleOnTheTitlePlaysTheAttractVideoUntilAClickOr29Seconds()
    {
        var play = new Play();
        VideoPlayer video = play.scene.menu.AttractVideo.GetComponent<VideoPlayer>();
        // Thirty idle seconds are followed by a menu axis nudge, which resets the idle clock, so
        // the title still stands 20 s later.
        play.Run("wait 30", "axis Menu down button -1 0.1", "wait 20");
        Assert.Equal(MenuManager.eState.Title, play.State);
        play.Run("wait 16");
        Assert.Equal(MenuManager.eState.Attract, play.State);
        Assert.True(play.scene.menu.AttractVideo.activeSelf && video.isPlaying);
        // While the video plays, the screen command reports nothing drawn.
        Assert.Equal("", play.Screen());
        // A click anywhere stops the video and hides its object.
        play.Run("click 960 540", "wait 1");
        Assert.Equal(MenuManager.eState.Title, play.State);
        Assert.False(play.scene.menu.AttractVideo.activeSelf);

        // The video also ends on its own: 30 s after it starts, the title returns without any
        // input.
        play.Run("wait 36");
        Assert.Equal(MenuManager.eState.Attract, play.State);
        play.Run("wait 30");
        Assert.Equal(MenuManager.eState.Title, play.State);
        Assert.Contains("button \"New Game\"", play.Screen());
        play.NoErrors();
    }
}
