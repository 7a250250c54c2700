/*
 * Checks buying workers, training and reverting at the Armory and Workshop, and expedition levels,
 * by playing seed 2 as a separate process and reading its printed text. Screen points for clicks
 * come from Game.At, which lists the opening positions once and reuses them across tests. The
 * tests rely on the same seed placing things at the same screen points in every run.
 */
using System.Text.RegularExpressions;
using Xunit;

// Jobs 10-12 and 15: buying workers, training at the Armory, reverting to workers, expedition levels.
public class TrainingTests
{
    const int Seed = 2;

    [Fact]
    public void PortBuysAWorkerThatTheBoatLands()
    {
        string output = Game.Play(Seed, "run 300; click " + Game.At("Port") + "; show; button Button1; show; run 1200; list PlayerFaction/Units");
        // Splitting at the echoed "> show" puts the first show's text in shows[1] and the second's
        // in shows[2]. The test expects the button's counter to go from 0 to 1 and gold to fall by
        // 50 between them.
        string[] shows = output.Split("> show");
        Assert.Contains("Buy Worker\n(50g) (0)", shows[1]);
        Assert.Contains("Buy Worker\n(50g) (1)", shows[2]);
        int before = int.Parse(Regex.Match(shows[1], @"Gold:(\d+)").Groups[1].Value);
        int after = int.Parse(Regex.Match(shows[2], @"Gold:(\d+)").Groups[1].Value);
        Assert.Equal(50, before - after);
        Assert.Equal(4, Regex.Matches(output, @"\| Worker HP").Count);
    }

    [Fact]
    public void StartingPortLandsThreeWorkersAfterAMinute()
    {
        string output = Game.Play(Seed, "run 1500; list PlayerFaction/Units; run 900; list PlayerFaction/Units");
        // lists[1] holds the listing after 1500 frames, and lists[2] the listing after 2400
        // frames.
        string[] lists = output.Split("> list");
        Assert.Equal(3, Regex.Matches(lists[1], @"\| Worker HP").Count);
        Assert.Equal(6, Regex.Matches(lists[2], @"\| Worker HP").Count);
    }

    [Fact]
    public void ArmoryTurnsAWorkerIntoAGuardAndTheWorkshopTurnsItBack()
    {
        // the Workshop fills the spawn tile, 28, beside the Port; the Armory goes up on tile 15, which the hero brings into sight
        string training = "run 5; click " + Game.At("Warrior") + "; rclick " + Game.At("Tile 15 ") + "; run 295; button Workshop Button; click " + Game.At("Tile 28 ")
            + "; run 600; button Armory Button; click " + Game.At("Tile 15 ") + "; run 900; click " + Game.At("Tile 15 ") + "; button Button2; button Button1; run 600";
        string trained = Game.Play(Seed, training + "; list PlayerFaction/Units; list PlayerFaction/Buildings; show; hover Button6; show");
        int[] guard = System.Array.ConvertAll(Game.ScreenOf(trained, "Guard").Split(' '), int.Parse);
        // The box spans 40 pixels on each side of the Guard's screen point from the first run; for
        // example, a Guard at 400 300 gives "360 260 440 340".
        string box = (guard[0] - 40) + " " + (guard[1] - 40) + " " + (guard[0] + 40) + " " + (guard[1] + 40);
        // The second run replays the whole training script from a fresh start, then drag-selects
        // the Guard and right-clicks the Workshop at its screen point from the first run.
        string reverted = Game.Play(Seed, training + "; drag " + box + "; rclick " + Game.ScreenOf(trained, "Workshop") + "; run 900; list PlayerFaction/Units; show");
        // the Warrior needs a Blacksmith: only the Guard is trained
        Assert.Single(Regex.Matches(trained, @"\| Guard HP 200/200"));
        Assert.DoesNotMatch(@"\| Warrior HP \d+/300", trained);
        Assert.Contains("Armory Units:1/3", trained);
        // the Healer's button describes the Healer at its own cost
        string healerCost = Regex.Match(trained, @"Buy Healer\n\((\d+) steel\)").Groups[1].Value;
        Assert.Contains("DescriptionBox(Clone)/Cost: " + healerCost + "s", trained);
        Assert.DoesNotContain("| Guard HP", reverted);
        // Reverting must add exactly one Worker to those in the trained run.
        Assert.Equal(Regex.Matches(trained, @"\| Worker HP").Count + 1, Regex.Matches(reverted, @"\| Worker HP").Count);
        Assert.Contains("Armory Units:0/3", reverted);
    }

    [Fact]
    public void ExpeditionReachesLevelTwoAt250()
    {
        string output = Game.Play(Seed, "key o; run 3200; show");
        Assert.Contains("Expedition Lvl:2 (", output);
    }
}
