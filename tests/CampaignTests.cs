/*
 * Checks campaign pieces without driving the game loop: map generation from a world seed, saving
 * and reloading a campaign, string table cultures and fallback, and best-time bookkeeping. Tests
 * that build engine objects reset the engine first. The save tests point persistentDataPath at a
 * fresh temporary directory and clear the static savedGames list, so runs do not see each other's
 * files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests
{
    static CampaignManager Campaign()
    {
        Engine.Reset();
        return new GameObject("Menu").AddComponent<CampaignManager>();
    }

    [Fact]
    public void OneSeedGivesTheSameMapWithTheBossLowestAndLinksOnBothSides()
    {
        CampaignManager campaign = Campaign();
        var save = new SaveGame();
        save.Init(1234);
        campaign.Generate(save);
        // Generating twice from one save must give the same islands, compared as tuples of seed,
        // coords, difficulty, obelisk and joined connections.
        var first = campaign.islandList.Select(i => (i.seed, i.coords, i.difficulty, i.obelisk, string.Join(",", i.connections))).ToList();
        campaign.Generate(save);
        Assert.Equal(first, campaign.islandList.Select(i => (i.seed, i.coords, i.difficulty, i.obelisk, string.Join(",", i.connections))));

        Island[] isles = campaign.islandList;
        Assert.Equal(32, isles.Length);
        Island boss = isles.Single(i => i.boss);
        // The boss has the lowest y on the map with difficulty 1; the start island has the highest
        // y, difficulty 0 and no obelisk.
        Assert.Equal(isles.Min(i => i.coords.y), boss.coords.y);
        Assert.Equal(1f, boss.difficulty);
        Island start = isles[campaign.GetStartIsland()];
        Assert.Equal(isles.Max(i => i.coords.y), start.coords.y);
        Assert.Equal(0f, start.difficulty);
        Assert.Equal(-1, start.obelisk);
        // Links must be mutual: each non-negative connection of an island lists that island back.
        foreach (Island i in isles)
            foreach (int j in i.connections.Where(c => c >= 0))
                Assert.Contains(i.idx, isles[j].connections);
        // Obelisk numbers over all islands are exactly 0 to totalLoreCount - 1, each used once.
        Assert.Equal(Enumerable.Range(0, save.totalLoreCount), isles.Where(i => i.obelisk >= 0).Select(i => i.obelisk).OrderBy(o => o));
    }

    [Fact]
    public void ACampaignSavedIsReadBack()
    {
        Engine.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SaveLoad.savedGames = new List<SaveGame>();
        SaveGame save = SaveLoad.New(77);
        save.levelState[3].completed = true;
        save.storyfragments[save.storyid, 0] = 4;
        SaveLoad.Save();
        // Clearing the list before Load makes the checks read only what Save wrote to disk.
        SaveLoad.savedGames = new List<SaveGame>();
        SaveLoad.Load();
        SaveGame back = Assert.Single(SaveLoad.savedGames);
        Assert.Equal(77, back.worldSeed);
        Assert.True(back.levelState[3].completed);
        Assert.Equal(4, back.storyfragments[back.storyid, 0]);
        Assert.True(SaveLoad.AnyValidGames());
    }

    [Fact]
    public void TheTablesHoldBothLanguagesAndFallBackToEnglish()
    {
        string culture = "cy";
        StringTable.LoadCulture(ref culture);
        string welsh = StringTable.Get("MENU_NEWGAME");
        culture = "xx";
        StringTable.LoadCulture(ref culture);
        // An unknown culture code is rewritten through the ref argument to en, and lookups fall
        // back to English.
        Assert.Equal("en", culture);
        Assert.Equal("New Game", StringTable.Get("MENU_NEWGAME"));
        Assert.NotEqual(welsh, StringTable.Get("MENU_NEWGAME"));
        // A missing id comes back as the id itself, while Exists reports it as absent.
        Assert.Equal("NO_SUCH_ID", StringTable.Get("NO_SUCH_ID"));
        Assert.False(StringTable.Exists("NO_SUCH_ID"));
        Assert.True(StringTable.Exists(SaveGame.GetLoreId(2, 3)));
        Assert.Equal("Cymraeg", StringTable.GetCultureName(1));
    }

    [Fact]
    public void OnlyABetterTimeReplacesTheBestForItsSeedAndDifficulty()
    {
        Engine.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SaveLoad.savedGames = new List<SaveGame>();
        SaveGame save = SaveLoad.New(5);
        // A time is logged when no best exists yet for that difficulty and seed or when it beats
        // the stored best: 60 is kept, 70 refused, 50 replaces it, and difficulty 0.9 keeps its
        // own entry.
        Assert.True(save.LogBestTime(60f, 0.75f, 100));
        Assert.False(save.LogBestTime(70f, 0.75f, 100));
        Assert.True(save.LogBestTime(50f, 0.75f, 100));
        Assert.True(save.LogBestTime(90f, 0.9f, 100));
        Assert.Equal(50f, save.GetBestTime(0.75f, 100));
        Assert.Equal(90f, save.GetBestTime(0.9f, 100));
        // A difficulty and seed pair that was never logged reads -1.
        Assert.Equal(-1f, save.GetBestTime(0.75f, 101));
        Assert.False(save.GetCompletionStatus(1f, 100));
    }
}
