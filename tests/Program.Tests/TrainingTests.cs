using System.Text.RegularExpressions;
using Xunit;

// Jobs 10-12 and 15: buying workers, training at the Armory, reverting to workers, expedition levels.
public class TrainingTests
{
    const int Seed = 2;

    [Fact]
    public void PortBuysAWorkerThatTheBoatLands()
    {
        string output = Game.Play(Seed, "run 300; click 712 845; show; button Button1; show; run 1200; list PlayerFaction/Units");
        string[] shows = output.Split("> show");
        Assert.Contains("Buy Worker\n(50g) (0)", shows[1]);
        Assert.Contains("Buy Worker\n(50g) (1)", shows[2]);
        int before = int.Parse(Regex.Match(shows[1], @"Gold:(\d+)").Groups[1].Value);
        int after = int.Parse(Regex.Match(shows[2], @"Gold:(\d+)").Groups[1].Value);
        Assert.Equal(50, before - after);
        Assert.Equal(4, Regex.Matches(output, @"\| Worker HP").Count);
    }

    [Fact]
    public void ArmoryTurnsAWorkerIntoAGuardAndTheWorkshopTurnsItBack()
    {
        string output = Game.Play(Seed, "run 5; click 965 737; rclick 1614 987; run 295; button Workshop Button; click 760 580; run 600; "
            + "button Armory Button; click 1500 880; run 900; click 1510 896; button Button2; button Button1; run 600; list PlayerFaction/Units; show; "
            + "drag 1490 950 1550 1000; rclick 756 593; run 900; list PlayerFaction/Units; show");
        string trained = output.Substring(0, output.IndexOf("> drag"));
        string reverted = output.Substring(output.IndexOf("> drag"));
        // the Warrior needs a Blacksmith: only the Guard is trained
        Assert.Single(Regex.Matches(trained, @"\| Guard HP 200/200"));
        Assert.DoesNotMatch(@"\| Warrior HP \d+/300", trained);
        Assert.Equal(2, Regex.Matches(trained, @"\| Worker HP").Count);
        Assert.Contains("Armory Units:1/3", trained);
        Assert.DoesNotContain("| Guard HP", reverted);
        Assert.Equal(3, Regex.Matches(reverted, @"\| Worker HP").Count);
        Assert.Contains("Armory Units:0/3", reverted);
    }

    [Fact]
    public void ExpeditionReachesLevelTwoAt250()
    {
        string output = Game.Play(Seed, "key o; run 3200; show");
        Assert.Contains("Expedition Lvl:2 (", output);
    }
}
