/*
 * Checks island generation and play inside a level: seeded terrain and cell placement, feeding and
 * draining energy into plants, totem teleports, environment effects, mouse look, zoom, the aim
 * magnet and the colour tints at the end of a level. Level starts a new campaign and returns a
 * cell two steps east of the camera; PlayIslandWith goes from a level to the map, uses cheats to
 * unlock every island and plays one with a chosen environment. Tests aim at cells, hold Feed or
 * Drain Energy for set seconds, then read cell types, energy, the world dump, the screen text and
 * the playing audio clips.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class PlayTests
{
    // A new campaign's first level, with the cell two steps east of the player, which is empty land.
    static Play Level(out int x, out int z)
    {
        var play = new Play();
        play.Click("New Game", 2f);
        play.Click("Continue", 3f);
        // Truncating the camera position gives the cell under the player, so 2 is added to x to
        // reach the cell two steps east.
        Vector3 eye = play.scene.picker.transform.position;
        x = (int)eye.x + 2;
        z = (int)eye.z;
        return play;
    }

    /// <summary>
    /// Cells are looked up by integer grid coordinates.
    /// </summary>
    static Cell At(Play play, int x, int z) { return play.scene.isle.GetCellAtPosition(x, z); }

    static string Sounds()
    {
        // Collects the clip of every playing AudioSource under all scene roots into one
        // comma-separated string, so tests can check for substrings such as rumble or thunder.
        return string.Join(",", Engine.Roots().SelectMany(Engine.Hierarchy).Select(go => go.GetComponent<AudioSource>())
            .Where(a => a != null && a.isPlaying).Select(a => a.clip.name));
    }

    // From a level: Exit to the map, cheats on (A in the keys takes 5 energy there, D gives it back),
    // unlock every island, click islands until the map names the wanted environment, and Play it.
    static void PlayIslandWith(Play play, string environment)
    {
        play.Run("hold Pause 0.1", "wait 0.5");
        play.Click("Exit", 2f);
        // After the cheat combination and D, clicking a locked icon shows _unlock_all, which opens
        // every island.
        play.Run("key RightControl+A+W+N", "key D", "click [islandTextureEnemy]", "wait 0.5", "click _unlock_all", "wait 0.5");
        // The drawn list is copied first because each click redraws the screen and replaces its
        // items.
        foreach (GuiItem island in GUI.drawn.Where(d => d.text == "[islandTextureEnemy]").ToList())
        {
            // InvariantCulture keeps a point as the decimal mark, which the click command needs in
            // any current culture.
            play.Run(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", island.rect.center.x, island.rect.center.y), "wait 0.5");
            // The loop stops at the first island whose panel names the wanted environment; if none
            // does, the name check after Play fails.
            if (play.Screen().Contains("label \"" + environment + "\""))
                break;
        }
        play.Click("Play", 5f);
        Assert.Equal(MenuManager.eState.Gameplay, play.State);
        Assert.Equal(environment, play.scene.isle.GetEnvironmentData().name);
    }

    [Fact]
    public void OneSeedGivesTheSameSteppedIslandWithTheWatchmanOnTheHighestFlatCell()
    {
        // The world dump from the level must match the one taken on the map, so the same seed
        // rebuilds an identical island.
        var play = Level(out _, out _);
        string world = play.Run("world");
        play.Run("hold Pause 0.1", "wait 0.5");
        play.Click("Exit", 2f);
        Assert.Equal(MenuManager.eState.Map, play.State);
        Assert.Equal(world, play.Run("world"));

        IslandGenerator isle = play.scene.isle;
        var flat = isle.cells.Where(c => c.flat).ToList();
        // The watchman stands at the greatest ground height among flat cells, and at least three
        // distinct flat heights make the island stepped.
        Assert.Equal(flat.Max(c => c.GetGroundPos().y), isle.cells.Single(c => c.type == Cell.eType.Watchman).GetGroundPos().y);
        Assert.True(flat.Select(c => c.GetGroundPos().y).Distinct().Count() >= 3);
        Vector3 spawn = isle.cells.Single(c => c.type == Cell.eType.Player).GetGroundPos();
        Assert.Contains(isle.GetCellAtPosition(spawn), flat);
        // Difficulty 0: 20 saplings and 10 trees, grown at once to the top of their band.
        Assert.Equal(30, world.Split('\n').Count(l => l.StartsWith("  Plant(Clone)")));
        Assert.Contains("Environment Daytime", world);
        var tex = (Texture2D)isle.GetComponent<MeshRenderer>().material.mainTexture;
        // Cells are stored row by row, so index i is at x = i % size, z = i / size; with size 64,
        // index 130 is (2, 2).
        int rock = System.Array.FindIndex(isle.cells, c => !c.flat);
        // The ground texture colours flat land apart from rock, and even the spawn cell's east
        // neighbour has a different pixel.
        Assert.NotEqual(tex.GetPixel((int)spawn.x, (int)spawn.z), tex.GetPixel(rock % isle.size, rock / isle.size));
        Assert.NotEqual(tex.GetPixel((int)spawn.x, (int)spawn.z), tex.GetPixel((int)spawn.x + 1, (int)spawn.z));
        play.NoErrors();
    }

    [Fact]
    public void IslandsAreSteppedAtEveryDifficultyWithHuntersAboveTheThresholdAndAnObeliskWhereLoreWaits()
    {
        var play = Level(out _, out _);
        IslandGenerator isle = play.scene.isle;
        foreach (float d in new[] { 0f, 0.7f, 1f })
            for (int seed = 100; seed < 110; seed++)
            {
                // Ten seeds are regenerated at each difficulty on the same generator, which is
                // reused without a new scene.
                isle.Generate(-1, seed, d);
                var flat = isle.cells.Where(c => c.flat).ToList();
                Assert.True(flat.Count > 200);
                // Low difficulties need at least three flat heights; 0.7 and 1 need at least ten.
                Assert.True(flat.Select(c => c.GetGroundPos().y).Distinct().Count() >= (d < 0.5f ? 3 : 10));
                Assert.Equal(flat.Max(c => c.GetGroundPos().y), isle.cells.Single(c => c.type == Cell.eType.Watchman).GetGroundPos().y);
                // The plant budget is 40 minus difficulty times 20, and trees and totems together
                // make up three quarters of it: at 0 it is 20 + 10 = 30, and at 1 it is 10 + 5 =
                // 15.
                int plants = 40 - (int)(d * 20);
                Assert.Equal(plants / 2 + plants / 4, isle.cells.Count(c => c.type == Cell.eType.Tree || c.type == Cell.eType.Totem));
                // Difficulty plus a hundredth per last digit of the seed must pass 0.75.
                Assert.Equal(d == 1f || (d == 0.7f && seed % 10 >= 6), isle.cells.Any(c => c.type == Cell.eType.Hunter));
                if (d == 0f)
                    Assert.Equal("Daytime", isle.GetEnvironmentData().name);
            }

        // A lore island's obelisk goes opposite the spawn, also when that is near the rim.
        Island lore = play.scene.menu.campaign.islandList.First(i => i.obelisk >= 0);
        foreach (int seed in new[] { 3977, 54620, 101 })
        {
            isle.Generate(lore.idx, seed, 1f, lore.obelisk);
            // Each seed must place exactly one obelisk, including seeds where the opposite side
            // falls near the edge.
            Assert.Single(isle.cells, c => c.type == Cell.eType.Obelisk);
        }
        SaveGame save = play.Save;
        // A nonzero first fragment marks this island's lore as recorded; the value is the island
        // number plus one, negated for the second choice.
        save.storyfragments[save.storyid, 0] = -(lore.idx + 1);
        isle.Generate(lore);
        // Once the lore is recorded, generating the island again leaves out its obelisk.
        Assert.DoesNotContain(isle.cells, c => c.type == Cell.eType.Obelisk);
        play.NoErrors();
    }

    [Fact]
    public void FeedingTakesEnergyAndGrowsAPlantBandByBandButNotAtEnergyOne()
    {
        var play = Level(out int x, out int z);
        Cell cell = At(play, x, z);
        // About 0.7 s of feeding makes the empty cell a sapling and starts a threshold ripple at
        // the cell centre, x.5.
        play.Run("aim " + x + " " + z, "hold Feed Energy 0.7");
        Assert.Equal(Cell.eType.Sapling, cell.type);
        Assert.Contains("Threshold Ripple(Clone) (" + x + ".5", play.Run("world"));
        // Each further second of feeding moves the plant up one band: sapling, then tree, then
        // totem.
        play.Run("hold Feed Energy 1");
        Assert.Equal(Cell.eType.Tree, cell.type);
        play.Run("hold Feed Energy 1", "wait 1");
        Assert.Equal(Cell.eType.Totem, cell.type);
        // Three seconds of feeding put 3 energy into the cell, and the player's two remaining
        // energy show as two icons on the bar.
        Assert.Equal(3f, cell.energy);
        Assert.Contains("Plant(Clone) (" + x + ".5, 1.2, " + z + ".5) growth 1", play.Run("world"));
        Assert.Contains("texture energyTexture x2 at 24,1026", play.Screen());

        // Down to energy 1 on the next cell; then feeding is refused and the energy bar flashes.
        Cell next = At(play, x, z + 1);
        // Another 1.5 s of feeding on the next cell brings the player from 2 down to 1.
        play.Run("aim " + x + " " + (z + 1), "hold Feed Energy 1.5", "wait 0.5");
        Assert.Equal(1f, play.scene.picker.GetEnergy());
        float fed = next.energy;
        // At energy 1, feeding is refused: neither the player's energy nor the cell's changes, and
        // the bar jitters.
        play.Run("hold Feed Energy 0.5");
        Assert.Equal(1f, play.scene.picker.GetEnergy());
        Assert.Equal(fed, next.energy);
        Assert.True(play.scene.menu.GetEnergyJitter() > 0f);
        play.NoErrors();
    }

    [Fact]
    public void DrainingMovesACellsEnergyToThePlayerAndShrinksThePlant()
    {
        var play = Level(out int x, out int z);
        Cell cell = At(play, x, z);
        // Three seconds of feeding take the player from 5 to 2 and give the cell 3.
        play.Run("aim " + x + " " + z, "hold Feed Energy 3", "wait 1");
        Assert.Equal(2f, play.scene.picker.GetEnergy());
        play.Run("hold Drain Energy 1.5");
        // Draining moves about one unit per second, so 1.5 s brings the player to about 3.5 and
        // the cell to 1.5, which is a tree.
        Assert.InRange(play.scene.picker.GetEnergy(), 3.45f, 3.55f);
        Assert.Equal(Cell.eType.Tree, cell.type);
        play.Run("hold Drain Energy 1.2");
        Assert.Equal(Cell.eType.Sapling, cell.type);
        // A further 1.7 s in total empties the cell: it becomes Null, its plant object goes, and
        // all five units are back on the bar.
        play.Run("hold Drain Energy 0.5", "wait 1");
        Assert.Equal(Cell.eType.Null, cell.type);
        Assert.DoesNotContain("Plant(Clone) (" + x + ".5, 1.2, " + z + ".5)", play.Run("world"));
        Assert.Contains("texture energyTexture x5 at 24,1026", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void FeedingAndDrainingAreRefusedOnAWatchmanOrHoundAndDrainingIsDiscardedAtMaximum()
    {
        var play = Level(out int x, out int z);
        PlayerPicker picker = play.scene.picker;
        // A hound and a watchman are placed by hand on the two cells east of the player.
        play.scene.isle.SetCell(At(play, x, z), Cell.eType.Hound, true);
        play.scene.isle.SetCell(At(play, x, z + 1), Cell.eType.Watchman, true);
        for (int dz = 0; dz < 2; dz++)
        {
            // The wait lets an earlier flash fade.
            play.Run("aim " + x + " " + (z + dz), "wait 1");
            Cell c = At(play, x, z + dz);
            float energy = c.energy;
            play.Run("hold Feed Energy 0.5");
            // Feeding them is refused: the player keeps all 5 energy, the cell keeps its value,
            // and the bar jitters.
            Assert.Equal(5f, picker.GetEnergy());
            Assert.Equal(energy, c.energy);
            Assert.True(play.scene.menu.GetEnergyJitter() > 0f);
        }

        Cell tree = At(play, x, z - 1);
        play.Run("aim " + x + " " + (z - 1), "hold Feed Energy 2", "wait 2");
        // Lowering the maximum to 3 while the player holds 3 puts the player at full energy before
        // draining.
        play.Save.stats.maxEnergy = 3f;
        play.Run("hold Drain Energy 1");
        Assert.Equal(3f, picker.GetEnergy());
        // The tree still loses about one unit in 1 s of draining, but the player's energy stays at
        // 3, so the drained energy is discarded.
        Assert.InRange(tree.energy, 0.9f, 1.1f);
        Assert.True(play.scene.menu.GetEnergyJitter() > 0f);
        play.NoErrors();
    }

    [Fact]
    public void HoldingFeedOnATotemFocusesThenMovesThePlayerOntoItLookingBack()
    {
        var play = Level(out int x, out int z);
        PlayerPicker picker = play.scene.picker;
        Vector3 from = play.scene.player.transform.position;
        play.Run("aim " + x + " " + z, "hold Feed Energy 3", "wait 1");
        // Three seconds of feeding leave 2 energy, and taking 1.4 leaves 0.6.
        picker.AdjustEnergy(-1.4f);
        play.Run("aim " + x + " " + z + " 1.5", "hold Feed Energy 0.5");
        // Half a second of holding Feed on the totem narrows the view from its default 60 degrees
        // while the player stays put.
        Assert.InRange(picker.cam.fieldOfView, 40f, 58f);
        Assert.Equal(from, play.scene.player.transform.position);
        // After 1.1 s in total, the player moves to the totem's cell, which becomes the Player
        // cell, and the old spot becomes a totem.
        play.Run("hold Feed Energy 0.6");
        Assert.Equal(x + 0.5f, play.scene.player.transform.position.x);
        Assert.Equal(Cell.eType.Player, At(play, x, z).type);
        Assert.Equal(Cell.eType.Totem, play.scene.isle.GetCellAtPosition(from).type);
        // A dot product above 0.9 means the view faces back toward the old position.
        Assert.True(Vector3.Dot(picker.transform.forward, (from - play.scene.player.transform.position).normalized) > 0.9f);
        Assert.Equal(1f, picker.GetEnergy());
        play.NoErrors();
    }

    [Fact]
    public void AnEarthquakeShakesTheViewRumblesAndSinksTheIsland()
    {
        var play = Level(out _, out _);
        PlayIslandWith(play, "Earthquake");
        Transform world = play.scene.isle.transform, player = play.scene.player.transform;
        float ground = player.position.y;
        bool shook = false, rumbled = false;
        // The loop checks every half second, up to 75 s, until the island starts to sink,
        // recording any camera shake offset and any rumble clip along the way.
        for (int i = 0; i < 150 && world.position.y == 0f; i++)
        {
            play.Run("wait 0.5");
            shook |= play.scene.picker.cam.transform.localPosition != Vector3.zero;
            rumbled |= Sounds().Contains("rumble");
        }
        Assert.True(shook && rumbled);
        Assert.Contains("quake", Sounds());
        play.Run("wait 1");
        // One second later the island has sunk by about 1.2, and the player has dropped by the
        // same amount with it.
        Assert.InRange(world.position.y, -1.3f, -1.1f);
        Assert.InRange(ground - player.position.y, 1.1f, 1.3f);
        play.NoErrors();
    }

    [Fact]
    public void EnergyDrainIslandsTakeEnergyAndStormIslandsRainAndThunder()
    {
        var play = Level(out _, out _);
        PlayIslandWith(play, "Mire");
        // Forty seconds on a Mire island take the player from 5 to about 4, with wind playing.
        play.Run("wait 40");
        Assert.InRange(play.scene.picker.GetEnergy(), 3.9f, 4.1f);
        Assert.Contains("wind", Sounds());

        play = Level(out _, out _);
        PlayIslandWith(play, "Storm");
        Assert.Contains("rain", Sounds());
        // Rain plays at once, but thunder must not come before 38 s and must come within the next
        // ten.
        play.Run("wait 38");
        Assert.DoesNotContain("thunder", Sounds());
        for (int i = 0; i < 20 && !Sounds().Contains("thunder"); i++)
            play.Run("wait 0.5");
        Assert.Contains("thunder", Sounds());
        play.NoErrors();
    }

    [Fact]
    public void TheViewFollowsTheMouseWithTheOptionsAndZooms()
    {
        var play = Level(out int x, out int z);
        // Default: sensitivity 20%, accelerated; mouse up turns the aim up, so the plant grows further.
        play.Run("aim " + x + " " + z, "axis Mouse Y 0.5 0.1", "hold Feed Energy 1");
        Assert.NotEqual(Cell.eType.Null, At(play, x + 1, z).type);
        play.Run("hold Pause 0.1", "wait 0.5");
        play.Click("Options", 0.5f);
        // Each click steps one setting: invert on, acceleration off, sensitivity from 20% to 30%.
        play.Click("Invert Y ☐", 0.1f);
        play.Click("Mouse Acceleration ☑", 0.1f);
        play.Click("Look Sensitivity: 20%", 0.1f);
        play.Click("Back", 0.5f);
        play.Click("Resume", 0.5f);
        // The same upward movement now lowers the aim, so the plant lands on the west cell and not
        // on the aimed one.
        play.Run("aim " + x + " " + z, "axis Mouse Y 0.5 0.1", "hold Feed Energy 1");
        Assert.NotEqual(Cell.eType.Null, At(play, x - 1, z).type);
        Assert.Equal(Cell.eType.Null, At(play, x, z).type);

        Camera cam = play.scene.picker.cam;
        Assert.Equal(60f, cam.fieldOfView);
        // Half a second of the zoom axis narrows the field of view from 60 to about 30.
        play.Run("axis Zoom 1 0.5");
        Assert.InRange(cam.fieldOfView, 29f, 31f);
        float focus = cam.GetComponent<PostProcessingBehaviour>().profile.depthOfField.settings.focusDistance;
        // Depth-of-field focus follows the distance from the camera to the cursor, to three
        // decimals.
        Assert.Equal(Vector3.Distance(cam.transform.position, play.scene.picker.cursor.transform.position), focus, 3);
        play.NoErrors();
    }

    [Fact]
    public void TheMagnetPullsTheAimToTheFedTileAndTheEndsOfALevelTintTheView()
    {
        var play = Level(out int x, out int z);
        Transform eye = play.scene.picker.transform;
        Vector3 centre = new Vector3(x + 0.5f, 1.2f, z + 0.5f);
        // The aim starts 0.15 west of the target cell's centre.
        play.Run("aim " + (x + 0.35f).ToString(CultureInfo.InvariantCulture) + " " + z);
        float before = Vector3.Dot(eye.forward, (centre - eye.position).normalized);
        play.Run("hold Feed Energy 0.3");
        // The magnet must cut the angular error, 1 minus the dot product, to under a fifth of its
        // start; from 0.99 the dot must exceed 0.998.
        Assert.True(Vector3.Dot(eye.forward, (centre - eye.position).normalized) > 1f - (1f - before) / 5f);

        PostProcessingProfile profile = play.scene.picker.cam.GetComponent<PostProcessingBehaviour>().profile;
        // With all energy removed, the level is lost within 7.5 s, and colour grading warms to a
        // temperature between 20 and 30.
        play.scene.picker.AdjustEnergy(-5f);
        play.Run("wait 7.5");
        Assert.Equal(MenuManager.eState.GameOver, play.State);
        Assert.InRange(profile.colorGrading.settings.basic.temperature, 20f, 30f);

        play = Level(out _, out _);
        profile = play.scene.picker.cam.GetComponent<PostProcessingBehaviour>().profile;
        // After the cheat combination the level ends as complete within 7.5 s, and bloom intensity
        // rises to between 5 and 6.5.
        play.Run("key RightControl+A+W+N", "wait 7.5");
        Assert.Equal(MenuManager.eState.LevelComplete, play.State);
        Assert.InRange(profile.bloom.settings.bloom.intensity, 5f, 6.5f);
        play.NoErrors();
    }
}
