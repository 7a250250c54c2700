/*
 * Each test scripts a seed-2 headless run and checks control results from the printed state: the
 * camera position in the PlayerController list, the HUD's Gold and expedition XP, the UI buttons,
 * and the tiles that units occupy. Pausing, fast-forward, selection, move orders and rally are
 * each driven by key, click or right-click commands and then judged by regexes over the output.
 */
using System.Text.RegularExpressions;
using Xunit;

// Jobs 2-6: camera, time, selection, move orders and rally, through PlayerController as the scene joins it.
public class ControlTests
{
    const int Seed = 2;

    [Fact]
    public void CameraPansOverSeenTilesAndTabSwitchesToTheHero()
    {
        string output = Game.Play(Seed, "run 5; list PlayerController; hold w; run 30; release w; list PlayerController; key tab; run 60; show; key tab; run 60; show");
        // Holding w for 30 frames must lower the camera's z by more than 10.
        float before = Game.Last(output.Substring(0, output.IndexOf("> hold w")), @"Player Camera at \([\d.]+, [\d.]+, ([\d.]+)\)");
        float after = Game.Last(output, @"Player Camera at \([\d.]+, [\d.]+, ([\d.]+)\)");
        Assert.True(after < before - 10, before + " -> " + after);
        // The text between the first show and the second tab belongs to the hero view, which lacks
        // the building buttons' costs; the second tab brings them back.
        string heroView = output.Substring(output.IndexOf("> show"), output.LastIndexOf("> key tab") - output.IndexOf("> show"));
        Assert.DoesNotContain("Port Button/Cost", heroView);
        Assert.Contains("Port Button/Cost", output.Substring(output.LastIndexOf("> show")));
    }

    [Fact]
    public void PauseStopsTimeAndFastForwardQuickensIt()
    {
        string output = Game.Play(Seed, "run 10; key p; show; run 90; show; key p; key o; run 90; show");
        MatchCollection gold = Regex.Matches(output, @"Gold:(\d+)");
        // While paused, 90 frames leave gold unchanged between the first two shows.
        Assert.Equal(gold[0].Value, gold[1].Value);
        // expedition XP grows 0.6 a second of game time: 90 frames at 4x are 12 s
        MatchCollection xp = Regex.Matches(output, @"Expedition Lvl:1 \((\d+)/250\)");
        // xp[1] is read while paused and xp[2] after fast-forward; 12 s at 0.6 a second gives
        // about 7, so at least 6 allows for rounding.
        Assert.True(int.Parse(xp[2].Groups[1].Value) - int.Parse(xp[1].Groups[1].Value) >= 6);
    }

    [Fact]
    public void ClickSelectsTheHeroAndRightClickSendsItToAnotherTile()
    {
        // tile 15 shares an open border with the spawn tile, 28
        string output = Game.Play(Seed, "run 5; click " + Game.At("Warrior") + "; show; rclick " + Game.At("Tile 15 ") + "; run 900; list PlayerFaction/Units");
        Assert.Contains("UI/Button1/Text: Rally", output);
        Assert.Matches(@"Warrior\(Clone\)[^\n]*\| Warrior HP \d+/600 \w+ tile 15", output);
    }

    [Fact]
    public void RightClickOnTheSeaChangesNothing()
    {
        string output = Game.Play(Seed, "run 5; click " + Game.At("Warrior") + "; rclick " + Game.At("Water Tile") + "; run 300; list PlayerFaction/Units");
        Assert.DoesNotContain("Exception", output);
        // An order to the sea leaves the hero on the spawn tile.
        Assert.Matches(@"\| Warrior HP \d+/600 \w+ tile 28", output);
    }

    [Fact]
    public void RallyTogglesOnTheSelectedUnits()
    {
        string output = Game.Play(Seed, "run 5; click " + Game.At("Worker") + "; key r; run 3; list PlayerFaction/Units; key r; run 3; list PlayerFaction/Units");
        // lists[1] and lists[2] hold the unit lists after the first and second r press.
        string[] lists = output.Split("> list");
        Assert.Single(Regex.Matches(lists[1], "rallied"));
        Assert.DoesNotContain("rallied", lists[2]);
    }
}
