/*
 * These tests play seed 2 headless and judge combat only from the unit and tile lists and the HUD
 * text the game prints. The wolf test sends the selected hero to the wolves' tile, and then checks
 * that the tile comes into sight, that both sides fight, and that kills pay Edra. The Edra tests
 * share one long run through an xUnit class fixture and compare the enemy units listed early with
 * those listed after 6600 more frames.
 */
using System.Text.RegularExpressions;
using Xunit;

// Jobs 14, 16, 17 and 19 as they run by themselves once the hero meets the wolves and Edra's army comes.
public class CombatTests
{
    const int Seed = 2;

    [Fact]
    public void HeroAndWolvesFightAndKillsPayMithril()
    {
        // wolves hold tile 29, two tiles away through tile 21: the camera pans up to bring it on screen
        string wolfTile = Game.ScreenOf(Game.Play(Seed, "run 5; hold w; run 15; release w; list Tiles"), "Tile 29 ");
        string output = Game.Play(Seed, "run 5; list NeutralFaction/Units; list Tiles; click " + Game.At("Warrior") + "; hold w; run 15; release w; rclick " + wolfTile
            + "; run 2400; list NeutralFaction/Units; list PlayerFaction/Units; list Tiles; show");
        Assert.DoesNotContain("Exception", output);
        // out of sight the wolves are hidden; the hero brings their tile into sight
        string before = output.Substring(0, output.IndexOf("> click"));
        // Six wolves are listed at full health and hidden before the hero is selected, so a count
        // of at most 5 afterwards means at least one was killed.
        Assert.Equal(6, Regex.Matches(before, @"\| Wolf HP 180/180 \w+ tile 29 hidden").Count);
        Assert.Matches(@"Tile 29 at [^\n]* vision 0", before);
        string after = output.Substring(output.IndexOf("> click"));
        Assert.Matches(@"Tile 29 at [^\n]* vision 2", after);
        Assert.DoesNotMatch(@"tile 29 hidden", after);
        Assert.Matches(@"\| Warrior HP \d+/600 fighting tile 29", output);
        Assert.InRange(Regex.Matches(after, @"\| Wolf HP \d+/180 \w+ tile 29").Count, 0, 5);
        Assert.Matches(@"\| Wolf HP \d+/180 fighting tile 29", output);
        Assert.True(Game.Last(output, @"Edra:(\d+)") >= 3);
    }

    public class EdraRun
    {
        /// <summary>
        /// xUnit builds one EdraRun and shares it across the tests in EdraTests, so the 7200-frame
        /// game plays only once for both.
        /// </summary>
        public readonly string output = Game.Play(Seed, "run 600; list EnemyFaction/Units; list PlayerFaction/Units; run 6600; list EnemyFaction/Units; list PlayerFaction/Units");
    }

    public class EdraTests : IClassFixture<EdraRun>
    {
        readonly string output;
        public EdraTests(EdraRun run) { output = run.output; }

        [Fact]
        public void EdraSummonsUnitsAndAttacksThePlayer()
        {
            Assert.DoesNotContain("Exception", output);
            string early = output.Substring(0, output.IndexOf("> run 6600"));
            string late = output.Substring(output.IndexOf("> run 6600"));
            // The tile number captured here is the tile where the hero stood early on, and the
            // enemies must later be found at that same tile.
            string playerTile = Regex.Match(early, @"\| Warrior HP \d+/600 \w+ tile (\d+)").Groups[1].Value;
            Assert.Matches(@"\| (Geomancer|Reaver|Graveler|Rubble Hound|Revenant) HP \d+/\d+ \w+ tile", early);
            Assert.True(Regex.Matches(late, @"^  \w[\w ]*\(Clone\)[^\n]*\| (Reaver|Graveler|Rubble Hound|Revenant) HP", RegexOptions.Multiline).Count
                > Regex.Matches(early, @"^  \w[\w ]*\(Clone\)[^\n]*\| (Reaver|Graveler|Rubble Hound|Revenant) HP", RegexOptions.Multiline).Count);
            // The \b keeps a playerTile such as 2 from also matching tile 28.
            Assert.Matches(@"\| (Reaver|Graveler|Rubble Hound|Revenant) HP \d+/\d+ \w+ tile " + playerTile + @"\b", late);
        }

        [Fact]
        public void PlayerLastStandEndsInDefeat()
        {
            Assert.Contains("DEFEAT", output);
            // Only the last player-unit list counts, so a Warrior listed earlier does not fail the
            // test.
            Assert.DoesNotContain("| Warrior HP", output.Substring(output.LastIndexOf("> list PlayerFaction/Units")));
        }
    }
}
