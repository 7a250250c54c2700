/*
 * Starts the game as a separate process through Game.Play and checks the text it prints. One test
 * checks that a seeded boot brings up the three factions, their starting units and buildings, 30
 * tiles and starting gold. Another checks that two given seeds with unreachable beaches still
 * start without exceptions. A third checks that one seed gives the same tile list twice.
 */
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
    // seed 1 gave a map that the generator never finished while the Tile prefab's collider was too small
    [Fact]
    public void BootSpawnsTheThreeFactionsAndRuns()
    {
        string output = Game.Play(1, "run 300; list PlayerFaction/Units; list PlayerFaction/Buildings; list NeutralFaction/Units; list EnemyFaction/Units; list EnemyFaction/Buildings; list Tiles; show");
        Assert.Contains("Seed: ", output);
        Assert.Contains("Total Load time: ", output);
        Assert.DoesNotContain("Exception", output);
        // The Warrior's line must show a maximum of 600 HP.
        Assert.Matches(@"\| Warrior HP \d+/600 \w+ tile (\d+)", output);
        Assert.Equal(3, Regex.Matches(output, @"\| Worker HP").Count);
        Assert.Matches(@"\| Port ready HP 800/800", output);
        Assert.Matches(@"\| Shrine ready", output);
        Assert.Equal(3, Regex.Matches(output, @"\| Geomancer HP").Count);
        Assert.True(Regex.Matches(output, @"\| Reaver HP").Count >= 2);
        Assert.True(Regex.Matches(output, @"\| Wolf HP").Count >= 6);
        Assert.True(Regex.Matches(output, @"\| Bear HP").Count >= 5);
        // The tile lines are counted by their two-space indent, so exactly 30 tiles must be
        // listed.
        Assert.Equal(30, Regex.Matches(output, @"  Tile \d+ at").Count);
        // Gold must read 2, then a digit from 1 to 9, then any digit; for example 215 or 290
        // match, but 200 does not.
        Assert.Matches(@"UI/Resources: Expedition Lvl:1 .*Gold:2[1-9]\d", output);
    }

    // seed 43 walls the centre tile off from every beach, and seed 55 leaves a beach that the player's spawn cannot reach
    [Theory]
    [InlineData(43)]
    [InlineData(55)]
    public void MapsWithUnreachableBeachesStart(int seed)
    {
        string output = Game.Play(seed, "run 300; list PlayerFaction/Units; list EnemyFaction/Units");
        Assert.Contains("Total Load time: ", output);
        Assert.DoesNotContain("Exception", output);
        Assert.Matches(@"\| Warrior HP \d+/600 \w+ tile (\d+)", output);
        Assert.Matches(@"\| Geomancer HP", output);
    }

    [Fact]
    public void TheSameSeedGivesTheSameMap()
    {
        string first = Game.Play(2, "list Tiles");
        string second = Game.Play(2, "list Tiles");
        // Load time differs between runs, so everything from "Total Load time" to the end of that
        // line is cut before the two outputs are compared.
        Assert.Equal(Regex.Replace(first, "Total Load time.*", ""), Regex.Replace(second, "Total Load time.*", ""));
    }
}
