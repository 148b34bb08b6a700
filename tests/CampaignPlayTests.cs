/*
 * Plays the game end to end through a Play harness that takes text commands (clicks on a label or
 * at screen coordinates, keys, aim, hold, waits in seconds) and then checks the menu state, the
 * save and a text dump of the screen. Level starts a new game and continues onto the first island,
 * optionally pressing the cheat chord before Continue. Map then wins that island with key W and
 * waits for the map to open. At turns an island's map coordinates into a click, Isles reads the
 * generated island list, and the tests cover winning and losing an island, choosing and zooming
 * into islands, unlocking the boss, trading skills for energy and the ending.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignPlayTests
{
    // New Game seeds the map with the frame count, so every run starts on the same first island.
    static Play Level(bool cheats = false)
    {
        var play = new Play();
        play.Click("New Game", 2f);
        if (cheats)
            play.Run("key RightControl+A+W+N");
        play.Click("Continue", 3f);
        return play;
    }

    // The first island won with the cheat key, back on the map.
    static Play Map()
    {
        Play play = Level(true);
        // Sixteen seconds covers the island-complete screen; the first test shows the same 16 s
        // gap from LevelComplete to Map.
        play.Run("key W", "wait 16");
        Assert.Equal(MenuManager.eState.Map, play.State);
        return play;
    }

    // Where the open map draws an island: its coordinates scaled by 0.45 of the screen height about
    // the panel centre.
    static string At(Island i)
    {
        // Worked example: coords (0.5, -0.2) give click 1491 442.8, as 486 is 0.45 of a 1080-pixel
        // height; the invariant culture keeps a point as decimal separator whatever the machine's
        // culture.
        return string.Format(CultureInfo.InvariantCulture, "click {0} {1}", 1248 + 486 * i.coords.x, 540 + 486 * i.coords.y);
    }

    static Island[] Isles(Play play) { return play.scene.menu.campaign.islandList; }

    [Fact]
    public void DrainingTheWatchmanCompletesTheIslandOpensItsLinksAndKeepsTheEnergy()
    {
        Play play = Level();
        // The terrain name fixes which island this is, so the aim coordinates below belong to this
        // map.
        Assert.Equal("World (0, 0, 0) terrain Island_21573", play.Run("world").Split('\n')[0]);
        // Drain a totem and two trees, grow a tree near the watchman into a high totem, move onto
        // it and drain the watchman from there.
        play.Run("aim 33 47", "hold Drain Energy 4", "aim 20 37", "hold Drain Energy 3", "aim 25 44", "hold Drain Energy 3",
            "aim 28 39", "hold Feed Energy 5", "aim 28 39 1.5", "hold Feed Energy 1.5", "wait 0.5", "aim 32 38", "hold Drain Energy 6");
        Assert.Equal(MenuManager.eState.LevelComplete, play.State);
        Assert.Contains("label \"Island Complete\"", play.Screen());

        play.Run("wait 16");
        Assert.Equal(MenuManager.eState.Map, play.State);
        int start = play.scene.menu.campaign.GetStartIsland();
        // Negative entries in connections are empty link slots and are skipped.
        int[] links = Isles(play)[start].connections.Where(c => c >= 0).ToArray();
        Assert.True(play.Save.levelState[start].completed);
        // Of all 32 islands, only the start island and its linked islands are unlocked.
        Assert.Equal(links.Append(start).OrderBy(i => i), Enumerable.Range(0, 32).Where(i => !play.Save.levelState[i].locked));
        // The energy left at the end of the island is kept in the save, and the screen dump shows
        // the energy texture with a matching x9.
        Assert.Equal(9f, play.Save.energy);
        string screen = play.Screen();
        Assert.Contains("texture energyTexture x9 at 24,1026", screen);
        // The completed start island is the only one drawn with the plain island texture; each
        // open link uses the enemy texture.
        Assert.Equal(1, screen.Split('\n').Count(l => l.StartsWith("button \"[islandTexture]")));
        Assert.Equal(links.Length, screen.Split('\n').Count(l => l.StartsWith("button \"[islandTextureEnemy]")));
        play.NoErrors();
    }

    [Fact]
    public void AtNoEnergyTheGameIsOverTheCameraRisesToTheWatchmanAndTheIslandStaysOpen()
    {
        Play play = Level(true);
        // Five presses of A empty the energy and end the game.
        for (int i = 0; i < 5; i++)
            play.Run("key A", "wait 0.1");
        Assert.Equal(MenuManager.eState.GameOver, play.State);
        Assert.Contains("label \"Game Over\"", play.Screen());

        Cell watchman = play.scene.isle.cells.Single(c => c.type == Cell.eType.Watchman);
        Vector3 eye = watchman.occupier.GetComponent<Watchman>().eyeTransform.position;
        float before = Vector3.Distance(play.scene.player.transform.position, eye);
        play.Run("wait 10");
        // Within 10 s the player must have covered at least a quarter of its distance to the
        // watchman's eye.
        Assert.True(Vector3.Distance(play.scene.player.transform.position, eye) < before * 0.75f);

        play.Run("wait 6");
        // Sixteen seconds after game over the map returns, and the lost island is neither locked
        // nor completed, so it can be tried again.
        Assert.Equal(MenuManager.eState.Map, play.State);
        int start = play.scene.menu.campaign.GetStartIsland();
        Assert.False(play.Save.levelState[start].locked);
        Assert.False(play.Save.levelState[start].completed);
        Assert.Contains("button \"[islandTextureEnemy]\"", play.Screen());
        play.NoErrors();
    }

    [Fact]
    public void OnTheMapAnOpenIslandIsChosenItsBackdropShownAndPlayZoomsIntoIt()
    {
        Play play = Map();
        Island start = Isles(play)[play.scene.menu.campaign.GetStartIsland()];
        Island next = Isles(play)[start.connections.First(c => c >= 0)];

        // Clicking an open island makes it active and swaps the backdrop terrain to that island's
        // seed; an uncompleted island offers Play and a completed one Replay, both at x 1440.
        play.Run(At(next), "wait 1.5");
        Assert.Equal(next.idx, play.scene.menu.GetActiveIsland());
        Assert.Contains("terrain Island_" + next.seed + "\n", play.Run("world"));
        Assert.Contains("button \"Play\" at 1440", play.Screen());
        play.Run(At(start), "wait 1.5");
        Assert.Contains("button \"Replay\" at 1440", play.Screen());
        Assert.Contains("terrain Island_" + start.seed + "\n", play.Run("world"));

        play.Run(At(next), "wait 1", "click Play", "wait 1");
        // Play starts a zoom that moves the zoom camera forward along its local z; 3.5 s later
        // gameplay runs on the chosen island.
        Assert.Equal(MenuManager.eState.ZoomIntoLevel, play.State);
        Assert.True(play.scene.menu.zoomCam.transform.localPosition.z > 0f);
        play.Run("wait 3.5");
        Assert.Equal(MenuManager.eState.Gameplay, play.State);
        Assert.Contains("terrain Island_" + next.seed + "\n", play.Run("world"));
        play.NoErrors();
    }

    [Fact]
    public void TheBossOpensOnlyWithAllButOneFragmentAndIslandsNameWhatWaitsThere()
    {
        Play play = Map();
        Island start = Isles(play)[play.scene.menu.campaign.GetStartIsland()];
        Island boss = Isles(play).Single(i => i.boss);
        Island lore = Isles(play).First(i => i.obelisk >= 0 && !i.boss);
        // Locked islands are not drawn: the boss cannot be pointed at yet.
        play.Run(At(boss), "wait 1");
        Assert.DoesNotContain("The watchman waits here", play.Screen());

        // _unlock_all is clicked while the first linked island is active; afterwards the boss is
        // drawn and names itself, but it cannot become active (-1) while fragments are short.
        play.Run(At(Isles(play)[start.connections.First(c => c >= 0)]), "wait 1.5", "click _unlock_all", "wait 1.5");
        play.Run(At(boss), "wait 1");
        Assert.Contains("button \"The watchman waits here\"", play.Screen());
        Assert.Equal(-1, play.scene.menu.GetActiveIsland());

        // One fragment short of the total is already enough to select the boss.
        play.Save.loreCount = play.Save.totalLoreCount - 1;
        play.Run(At(boss), "wait 1");
        Assert.Equal(boss.idx, play.scene.menu.GetActiveIsland());
        Assert.Contains("button \"Play\" at 1440", play.Screen());

        // An island holding an obelisk that is not the boss is labelled as a lost memory.
        play.Run(At(lore), "wait 1");
        Assert.Contains("button \"A lost memory waits here\"", play.Screen());
        play.NoErrors();
    }

    // Pips of the drain ladder, tiers 1 to 3, on the open skill panel.
    const string Tier1 = "click 1248 695.5", Tier2 = "click 1273.3 766.2", Tier3 = "click 1322.8 828.1";

    [Fact]
    public void SkillsAreBoughtWithMapEnergyKeepingFiveAndSoldBack()
    {
        Play play = Map();
        play.Click("Skills", 1.5f);
        // At 5 energy the click buys nothing, since a purchase must leave at least five, and
        // drainSpeed stays 1.
        play.Run(Tier1, "wait 1");
        Assert.Equal(5f, play.Save.energy);
        Assert.Equal(1f, play.Save.stats.drainSpeed);

        // Traced from the asserted totals: D adds 5 and tier 1 costs 2, so 5 + 5 - 2 = 8, and the
        // pip then shows a two-dot refund.
        play.Run("key D", "wait 0.1", Tier1, "wait 1");
        Assert.Equal(8f, play.Save.energy);
        Assert.Equal(1.4f, play.Save.stats.drainSpeed, 3);
        Assert.Contains("button \"Reclaim: ●●\"", play.Screen());
        Assert.Contains("texture energyTexture x8 at 24,1026", play.Screen());

        // Tier 2 costs four, and 8 - 4 would fall under five, so nothing is bought; clicking tier
        // 1 again sells it back, 8 + 2 = 10.
        play.Run(Tier2, "wait 1");
        Assert.Equal(8f, play.Save.energy);
        Assert.Contains("button \"Cost: ●●●●\"", play.Screen());
        play.Run(Tier1, "wait 1");
        Assert.Equal(10f, play.Save.energy);
        Assert.Equal(1f, play.Save.stats.drainSpeed);
        play.NoErrors();
    }

    [Fact]
    public void OnlyTheFrontierTierTradesAndARefundMustFitUnderTheMaximum()
    {
        Play play = Map();
        play.Click("Skills", 1.5f);
        // 5 + 5 + 5 - 2 = 13; tier 3 is not the next tier up, so clicking it changes nothing.
        play.Run("key D", "wait 0.1", "key D", "wait 0.1", Tier1, "wait 1");
        Assert.Equal(13f, play.Save.energy);
        play.Run(Tier3, "wait 1");
        Assert.Equal(13f, play.Save.energy);
        Assert.Equal(1.4f, play.Save.stats.drainSpeed, 3);

        for (int i = 0; i < 3; i++)
            play.Run("key D", "wait 0.1");
        // Three more D presses would reach 28, but energy stops at the maximum of 25.
        Assert.Equal(25f, play.Save.energy);
        // A refund of 2 would give 27, above the maximum, so the sale is refused.
        play.Run(Tier1, "wait 1");
        Assert.Equal(25f, play.Save.energy);
        Assert.Equal(1.4f, play.Save.stats.drainSpeed, 3);
        // A takes 5, to 20, which leaves room for the refund: 20 + 2 = 22.
        play.Run("key A", "wait 0.1", Tier1, "wait 1");
        Assert.Equal(22f, play.Save.energy);
        Assert.Equal(1f, play.Save.stats.drainSpeed);
        play.NoErrors();
    }

    [Fact]
    public void BeatingTheBossShowsTheEndingThenTheCreditsThenTheTitle()
    {
        Play play = Map();
        Island boss = Isles(play).Single(i => i.boss);
        // The boss is unlocked and every fragment filled in directly in the save instead of being
        // earned by play.
        play.Save.levelState[boss.idx].locked = false;
        play.Save.loreCount = play.Save.totalLoreCount;
        play.Run(At(boss), "wait 1");
        play.Click("Play", 5f);
        Assert.Equal(MenuManager.eState.Gameplay, play.State);
        play.Run("key W", "wait 16");
        Assert.Equal(MenuManager.eState.CampaignComplete, play.State);
        play.Run("wait 5");
        Assert.Contains("every memory shines again", play.Screen());
        // The last fragment missing: the other ending.
        play.Save.loreCount--;
        play.Run("wait 0.1");
        // Lowering loreCount while the ending is shown switches its text within 0.1 s.
        Assert.Contains("the memories you took will never return", play.Screen());

        // Space skips the ending to the credits and the credits to the title.
        play.Run("key Space", "wait 1");
        Assert.Equal(MenuManager.eState.Credits, play.State);
        Assert.Contains("label \"Design & Code\"", play.Screen());
        play.Run("key Space", "wait 1");
        Assert.Equal(MenuManager.eState.Title, play.State);
        play.Click("Credits");
        Assert.Equal(MenuManager.eState.Credits, play.State);
        // Credits opened from the title return there by themselves within 45 s.
        play.Run("wait 45");
        Assert.Equal(MenuManager.eState.Title, play.State);
        play.NoErrors();
    }
}
