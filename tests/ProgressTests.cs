/*
 * Follows campaign progress and sound: a new save's story and map, obelisk lore and the journal,
 * the tutorial tips, Save & Exit with Continue after a restart, music cross-fades and one-shot
 * effects, and SaveGame's lore rules on their own. The helpers turn screen text into click
 * commands on island icons and list the playing music and effect clips as plain strings for
 * comparison. All but the lore test drive a scene through Play; the lore test builds a SaveGame
 * directly and calls FindLore without one.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    // From a level to the campaign map through the pause menu.
    static void ExitToMap(Play play)
    {
        play.Run("hold Pause 0.1", "wait 1");
        play.Click("Exit", 2f);
        Assert.Equal(MenuManager.eState.Map, play.State);
    }

    static float F(Group g) { return float.Parse(g.Value, CultureInfo.InvariantCulture); }

    // A click on the centre of each island icon on the map, in the order they are drawn.
    static List<string> IslandIcons(string screen)
    {
        // Captures x, y and width of each island icon and clicks x plus half the width, y plus
        // half the width; an icon at 100,200 of width 40 is clicked at 120 220.
        return Regex.Matches(screen, "button \"\\[islandTexture\\w*\\]\" at ([\\d.-]+),([\\d.-]+) ([\\d.]+)x")
            .Select(m => string.Format(CultureInfo.InvariantCulture, "click {0} {1}", F(m.Groups[1]) + F(m.Groups[3]) / 2, F(m.Groups[2]) + F(m.Groups[3]) / 2))
            .ToList();
    }

    /// <summary>
    /// Gives a source as its clip name and volume to at most two decimals, or - when it is not
    /// playing.
    /// </summary>
    static string Track(AudioSource s) { return s.isPlaying ? s.clip.name + " " + s.volume.ToString("0.##", CultureInfo.InvariantCulture) : "-"; }

    // The effects playing now, as "parent clip".
    static List<string> Sounds()
    {
        // Only sfxOneShot objects are listed, named by their parent, and sorted so the comparison
        // does not depend on hierarchy order.
        return Engine.Roots().SelectMany(Engine.Hierarchy).Where(g => g.GetComponent<sfxOneShot>() != null)
            .Select(g => g.GetComponent<AudioSource>()).Where(a => a.isPlaying)
            .Select(a => a.transform.parent.name + " " + a.clip.name).OrderBy(s => s).ToList();
    }

    [Fact]
    public void NewGameMakesASaveWithAStoryAndAMapWhereOnlyTheBuiltStartIslandIsOpen()
    {
        var play = new Play();
        play.Click("New Game", 2f);
        Assert.Equal(MenuManager.eState.Tutorial, play.State);
        SaveGame save = play.Save;
        Assert.True(save.IsStoryValid(save.storyid));
        // The lore count equals the number of lore ids for this story, up to maxLore, that exist
        // in the string table, and none is recorded yet.
        Assert.Equal(Enumerable.Range(0, SaveGame.maxLore).Count(i => StringTable.Exists(SaveGame.GetLoreId(save.storyid, i))), save.totalLoreCount);
        Assert.All(Enumerable.Range(0, save.totalLoreCount), i => Assert.Equal(0, save.storyfragments[save.storyid, i]));
        CampaignManager campaign = play.scene.menu.campaign;
        int start = campaign.GetStartIsland();
        Assert.Equal(32, campaign.islandList.Length);
        // Of the 32 islands, only the start island is unlocked, and the tutorial level is built
        // from its seed.
        Assert.Equal(new[] { start }, Enumerable.Range(0, 32).Where(i => !save.levelState[i].locked));
        Assert.Equal(campaign.islandList[start].seed, play.scene.isle.GetLastSeed());

        play.Click("Continue", 3f);
        ExitToMap(play);
        string map = play.Screen();
        Assert.Single(IslandIcons(map));
        // The map shows one icon, with one link texture for each connection that is not negative.
        Assert.Equal(campaign.islandList[start].connections.Count(c => c >= 0), Regex.Matches(map, "texture islandLinkTexture").Count);
        play.NoErrors();
    }

    [Fact]
    public void AnObeliskShowsItsFragmentAndFeedingItRecordsTheRewardThatTheJournalLists()
    {
        var play = new Play();
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        ExitToMap(play);
        play.Click("Options");
        play.Run("key RightControl+A+W+N");
        play.Click("Back", 2f);
        // Clicking the only icon shows _unlock_all, after which the icon list follows island
        // numbers, so the obelisk island's index picks its icon.
        Assert.Equal("", play.Run(IslandIcons(play.Screen())[0], "wait 1"));
        play.Click("_unlock_all");
        CampaignManager campaign = play.scene.menu.campaign;
        int lore = campaign.islandList.First(i => i.obelisk >= 0).idx;
        Assert.Equal("", play.Run(IslandIcons(play.Screen())[lore], "wait 1"));
        Assert.Contains("\"A lost memory waits here\"", play.Screen());
        play.Click("Play", 5f);
        Assert.Equal(MenuManager.eState.Gameplay, play.State);

        // Teleport (as a totem does) onto a cell in sight of the obelisk, then look at it.
        IslandGenerator isle = play.scene.isle;
        // All cells are scanned row by row to find the single obelisk.
        Cell obelisk = Enumerable.Range(0, isle.size * isle.size).Select(i => isle.GetCellAtPosition(i % isle.size, i / isle.size)).Single(c => c.type == Cell.eType.Obelisk);
        Vector3 at = isle.GetGroundPosPure(obelisk);
        // The player is placed on an empty flat cell near the obelisk, as a totem teleport would,
        // so that it comes into view.
        isle.SetCell(isle.ScanForEmptyCellNearby(0f, 9999f, at, 256f, true), Cell.eType.Player);
        play.Run("aim " + (int)at.x + " " + (int)at.z, "wait 1");
        SaveGame save = play.Save;
        string id = SaveGame.GetLoreId(save.storyid, 0);
        string screen = play.Screen();
        // The fragment text and both choice variants are shown in 3D at full opacity.
        foreach (string text in new[] { id, id + "_P", id + "_N" })
            Assert.Contains("3d text \"" + StringTable.Get(text) + "\" alpha 1", screen);

        // Feeding the obelisk for 1.5 s removes it and records the island number plus one as a
        // positive first fragment.
        play.Run("hold Feed Energy 1.5", "wait 0.5");
        Assert.Equal(Cell.eType.Null, obelisk.type);
        Assert.Equal(lore + 1, save.storyfragments[save.storyid, 0]);
        Assert.Equal(1, save.loreCount);
        Assert.False(play.scene.menu.IsObeliskPresent(lore));
        Assert.Contains("3d text \"" + StringTable.Get(id + "_PP") + "\"", play.Screen());

        ExitToMap(play);
        play.Click("Journal", 2f);
        screen = play.Screen();
        Assert.Contains("button \"" + StringTable.Get(id) + "\"", screen);
        Assert.Contains("button \"" + StringTable.Get(id + "_PP") + "\"", screen);
        // The journal lists the recorded fragment and its follow-up, but not the next fragment of
        // the story.
        Assert.DoesNotContain(StringTable.Get(SaveGame.GetLoreId(save.storyid, 1)), screen);
        play.NoErrors();
    }

    [Fact]
    public void TipsPassInOrderTheirStageIsSavedAndOptionsReplayTheTutorialScreen()
    {
        var play = new Play();
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        string[] tips = play.scene.menu.tutorials.Select(t => t.str).ToArray();
        Assert.Contains("label \"" + tips[0] + "\"", play.Screen());
        play.Run("wait 5");
        Assert.Contains("label \"" + tips[1] + "\"", play.Screen());
        // Five timed tips pass; the sixth waits until the player feeds.
        play.Run("wait 40");
        Assert.Contains("label \"" + tips[5] + "\"", play.Screen());
        Vector3 eye = play.scene.picker.transform.position;
        play.Run("aim " + ((int)eye.x + 2) + " " + (int)eye.z, "hold Feed Energy 0.5", "wait 2");
        Assert.Contains("label \"" + tips[6] + "\"", play.Screen());

        ExitToMap(play);
        play.Click("Save & Exit", 2f);
        play.Restart();
        // After Save & Exit and a restart, the saved tutorial stage is 6.
        Assert.Equal(6, play.Save.tutorialStage);
        play.Click("Options");
        play.Click("Replay Tutorial", 2f);
        Assert.Equal(MenuManager.eState.Tutorial, play.State);
        // A replay started from Options returns to Options on Continue instead of entering a
        // level.
        play.Click("Continue", 2f);
        Assert.Equal(MenuManager.eState.Options, play.State);
        play.NoErrors();
    }

    [Fact]
    public void SaveAndExitOffersContinueWhichRebuildsTheSameMapAfterARestart()
    {
        var play = new Play();
        // A fresh title has no Continue button, so the click command returns its not-found
        // message.
        Assert.Equal("no button \"Continue\" on screen\n", play.Run("click Continue"));
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        ExitToMap(play);
        CampaignManager campaign = play.scene.menu.campaign;
        // Each island's seed, coordinates, boss, obelisk and connections are kept so they can be
        // compared after the restart.
        var map = campaign.islandList.Select(i => (i.seed, i.coords, i.boss, i.obelisk, string.Join(",", i.connections))).ToList();
        string icons = string.Join("|", IslandIcons(play.Screen()));
        play.Click("Save & Exit", 2f);
        Assert.Equal(MenuManager.eState.Title, play.State);

        play.Restart();
        play.Click("Continue", 2f);
        Assert.Equal(MenuManager.eState.Map, play.State);
        Assert.Equal(map, play.scene.menu.campaign.islandList.Select(i => (i.seed, i.coords, i.boss, i.obelisk, string.Join(",", i.connections))));
        Assert.Equal(icons, string.Join("|", IslandIcons(play.Screen())));
        play.NoErrors();
    }

    [Fact]
    public void MusicCrossFadesPerScreenAndEffectsEndWithTheirSoundOrTheirCalls()
    {
        var play = new Play();
        MusicManager music = play.scene.music;
        play.Run("wait 3");
        // The title theme plays on the second source while the first is idle.
        Assert.Equal(new[] { "-", "title theme 1" }, new[] { Track(music.src0), Track(music.src1) });
        play.Click("New Game", 2f);
        play.Click("Continue", 0.5f);
        Assert.StartsWith("gameplay", music.src0.clip.name);
        // Half a second into the level, the gameplay track is on the first source while the title
        // fades on the second; two seconds later the fade is done.
        Assert.InRange(music.src1.volume, 0.1f, 0.9f);
        play.Run("wait 2");
        Assert.Equal("-", Track(music.src1));
        Assert.Equal(1f, music.src0.volume);

        Vector3 eye = play.scene.picker.transform.position;
        play.Run("aim " + ((int)eye.x + 2) + " " + (int)eye.z, "hold Feed Energy 0.5");
        // Feeding starts one effect under the menu and a loop under the head, and both stop soon
        // after release.
        Assert.Equal(new[] { "Head sfxFeedLoop", "Menu sfxFeedStart" }, Sounds());
        play.Run("wait 1");
        Assert.Empty(Sounds());
        play.Run("hold Feed Energy 1.5", "wait 0.5");
        // Further feeding brings a heartbeat, which draining silences again.
        Assert.Equal(new[] { "Head sfxHeartbeat" }, Sounds());
        play.Run("hold Drain Energy 1", "wait 1");
        Assert.Empty(Sounds());

        play.Run("hold Pause 0.1", "wait 1");
        play.Click("Options");
        music.mixer.GetFloat("MusicVol", out float before);
        play.Click("Music Volume: 80%");
        music.mixer.GetFloat("MusicVol", out float after);
        // One step from 80% raises the mixer's music value from -10 to -5.
        Assert.Equal((-10f, -5f), ((float)System.Math.Round(before, 3), (float)System.Math.Round(after, 3)));
        play.Click("Back");
        play.Click("Exit", 3f);
        // Exiting the level plays the success track on the second source.
        Assert.Equal(new[] { "-", "success 1" }, new[] { Track(music.src0), Track(music.src1) });
        play.NoErrors();
    }

    [Fact]
    public void StoppedMusicFadesOutAndTheNextTrackFadesInOnTheSecondSource()
    {
        var play = new Play();
        MusicManager music = play.scene.music;
        music.StopMusic();
        play.Run("wait 1");
        Assert.Equal(new[] { "-", "-" }, new[] { Track(music.src0), Track(music.src1) });
        music.PlayMusic(MusicManager.eTrack.Failure, false);
        play.Run("wait 1");
        // After a stop, both sources fall silent, and the next track fades in on the second
        // source.
        Assert.Equal(new[] { "-", "failure 1" }, new[] { Track(music.src0), Track(music.src1) });
        // The failure track does not loop: it plays its 12 s once.
        play.Run("wait 12");
        Assert.Equal(new[] { "-", "-" }, new[] { Track(music.src0), Track(music.src1) });
    }

    [Fact]
    public void AFragmentIsRecordedOncePerIslandAndTheLastFollowsTheMajority()
    {
        // The last fragment's suffix follows the majority of choices: three zeros give _PPP, three
        // ones give _NNN, and a two-two tie gives _NN.
        foreach (var (choices, last) in new[] { (new[] { 0, 0, 1, 0 }, "_PPP"), (new[] { 1, 0, 1, 1 }, "_NNN"), (new[] { 0, 1, 0, 1 }, "_NN") })
        {
            var save = new SaveGame();
            save.Init(2);
            Assert.Equal(4, save.totalLoreCount);
            // Without a choice, FindLore returns the first fragment's id and records nothing.
            Assert.Equal(SaveGame.GetLoreId(1, 0), save.FindLore(10));
            Assert.Equal(0, save.loreCount);
            for (int i = 0; i < 4; i++)
            {
                string got = save.FindLore(10 + i, choices[i]);
                Assert.Equal(SaveGame.GetLoreId(1, i) + (i == 3 ? last : choices[i] == 0 ? "_PP" : "_NN"), got);
                Assert.True(StringTable.Exists(got));
                // Each fragment stores the island number plus one, negated for choice 1; island 12
                // with choice 1 stores -13.
                Assert.Equal((11 + i) * (choices[i] == 0 ? 1 : -1), save.storyfragments[1, i]);
            }
            // Found again, a choice names the same text that recording it gave.
            Assert.Equal(SaveGame.GetLoreId(1, 0) + "_NN", save.FindLore(10, 1));
            Assert.Equal(4, save.loreCount);
            // Finding island 10 again does not overwrite its first record, and with all four
            // recorded, island 20 finds nothing.
            Assert.Equal(choices[0] == 0 ? 11 : -11, save.storyfragments[1, 0]);
            Assert.Null(save.FindLore(20, 0));
        }
    }

    [Fact]
    public void AnEmptyCellIsFoundFromTargetsAtTheLowEdgesOfTheIsland()
    {
        var play = new Play();
        IslandGenerator isle = play.scene.isle;
        // The targets sit on the x and z edges of the island.
        foreach (Vector3 target in new[] { new Vector3(0.5f, 0f, 40.5f), new Vector3(40.5f, 0f, 0.5f) })
        {
            Cell c = isle.ScanForEmptyCellNearby(0f, 9999f, target, 256f, false);
            Assert.NotNull(c);
            // The scan must still return a flat cell with zero energy.
            Assert.True(c.flat && c.energy == 0f);
        }
    }
}
