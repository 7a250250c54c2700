using System.Text.RegularExpressions;
using Xunit;

// Jobs 14, 16, 17 and 19 as they run by themselves once the hero meets the wolves and Edra's army comes.
public class CombatTests
{
    const int Seed = 2;

    [Fact]
    public void HeroAndWolvesFightAndKillsPayMithril()
    {
        string output = Game.Play(Seed, "run 5; list NeutralFaction/Units; list Tiles; click 965 737; rclick 1820 405; run 2400; list NeutralFaction/Units; list PlayerFaction/Units; list Tiles; show");
        Assert.DoesNotContain("Exception", output);
        // out of sight the wolves are hidden; the hero brings their tile into sight
        string before = output.Substring(0, output.IndexOf("> click"));
        Assert.Equal(6, Regex.Matches(before, @"\| Wolf HP 180/180 \w+ tile 15 hidden").Count);
        Assert.Matches(@"Tile 15 at [^\n]* vision 0", before);
        string after = output.Substring(output.IndexOf("> click"));
        Assert.Matches(@"Tile 15 at [^\n]* vision 2", after);
        Assert.DoesNotMatch(@"tile 15 hidden", after);
        Assert.Matches(@"\| Warrior HP \d+/600 fighting tile 15", output);
        Assert.InRange(Regex.Matches(after, @"\| Wolf HP \d+/180 \w+ tile 15").Count, 0, 5);
        Assert.Matches(@"\| Wolf HP \d+/180 fighting tile 15", output);
        Assert.True(Game.Last(output, @"Edra:(\d+)") >= 3);
    }

    public class EdraRun
    {
        public readonly string output = Game.Play(Seed, "run 600; list EnemyFaction/Units; run 4800; list EnemyFaction/Units; list PlayerFaction/Units");
    }

    public class EdraTests : IClassFixture<EdraRun>
    {
        readonly string output;
        public EdraTests(EdraRun run) { output = run.output; }

        [Fact]
        public void EdraSummonsUnitsAndAttacksThePlayer()
        {
            Assert.DoesNotContain("Exception", output);
            string early = output.Substring(0, output.IndexOf("> run 4800"));
            string late = output.Substring(output.IndexOf("> run 4800"));
            Assert.Matches(@"\| (Geomancer|Reaver|Graveler|Rubble Hound|Revenant) HP \d+/\d+ \w+ tile", early);
            Assert.True(Regex.Matches(late, @"^  \w[\w ]*\(Clone\)[^\n]*\| (Reaver|Graveler|Rubble Hound|Revenant) HP", RegexOptions.Multiline).Count
                > Regex.Matches(early, @"^  \w[\w ]*\(Clone\)[^\n]*\| (Reaver|Graveler|Rubble Hound|Revenant) HP", RegexOptions.Multiline).Count);
            Assert.Matches(@"\| (Reaver|Graveler|Rubble Hound|Revenant) HP \d+/\d+ \w+ tile 25", late);
        }

        [Fact]
        public void PlayerLastStandEndsInDefeat()
        {
            Assert.Contains("DEFEAT", output);
            Assert.DoesNotContain("| Warrior HP", output.Substring(output.LastIndexOf("> list PlayerFaction/Units")));
        }
    }
}
