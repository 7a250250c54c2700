/*
 * Each test plays the headless game with seed 2 through Game.Play, feeding it a script of commands
 * (run frames, press buttons, click, right-click, hover, list, show), and then matches regexes
 * against the text that run prints. Screen points for clicks come from Game.At and Game.ScreenOf,
 * so each script clicks where a named object was printed. The Mine test plays MineRun twice: the
 * first output supplies the Mine's screen point for the click in the second script.
 */
using System.Text.RegularExpressions;
using Xunit;

// Jobs 7-9, 20 and 21: placement through PlayerController, construction and income through the frame loop.
public class BuildingTests
{
    /// <summary>
    /// The tile numbers and the fixed Mine click at 238 338 hold only for the map this seed
    /// produces.
    /// </summary>
    const int Seed = 2;
    // the spawn tile, 28, holds the Port: a Workshop goes up at its centre, and the hero brings tile 15 into sight for a second building
    static readonly string Expedition = "run 5; click " + Game.At("Warrior") + "; rclick " + Game.At("Tile 15 ") + "; run 295; button Workshop Button; click " + Game.At("Tile 28 ");

    [Fact]
    public void PlacedWorkshopIsBuiltByTheWorkersAndMakesSteel()
    {
        string output = Game.Play(Seed, "run 300; show; button Workshop Button; show; list Tiles; click " + Game.At("Tile 28 ") + "; show; run 10; list PlayerFaction/Buildings; run 600; list PlayerFaction/Buildings; list PlayerFaction/Units; show; run 300; show");
        Assert.Contains("UI/Warnings: highlighting building: Workshop", output);
        Assert.Matches(@"Tile 28 at [^\n]* \| buildings 1 / 2", output);
        Assert.Matches(@"Workshop\(Clone\)[^\n]*\| Workshop construction HP \d+/600 tile 28", output);
        MatchCollection gold = Regex.Matches(output, @"Gold:(\d+)");
        // gold[0] and gold[2] are the first and third Gold readings, taken before the Workshop
        // button and just after the click on tile 28, so the drop is the building's price within a
        // small margin.
        Assert.InRange(int.Parse(gold[0].Groups[1].Value) - int.Parse(gold[2].Groups[1].Value), 98, 100);
        Assert.Matches(@"\| Workshop ready HP 600/600 tile 28", output);
        Assert.Equal(3, Regex.Matches(output, @"\| Worker HP 100/100 work tile 28").Count);
        Assert.True(Game.Last(output, @"Steel:(\d+)") > 5);
        // the HUD's rates are what 10 s of play bring in
        string[] shows = output.Split("> show");
        foreach (string resource in new[] { "Gold", "Steel" })
        {
            // The capture takes the rate in brackets after the amount, with an optional plus and a
            // possible minus, so a rate of 0.5 predicts a gain of 5 across the run.
            float rate = Game.Last(shows[4], resource + @":\d+\(\+?(-?[\d.]+)\)");
            float gain = Game.Last(shows[5], resource + @":(\d+)") - Game.Last(shows[4], resource + @":(\d+)");
            Assert.InRange(gain, rate * 10 - 1.5f, rate * 10 + 1.5f);
        }
    }

    [Fact]
    public void BadPlacementsPlaceNothing()
    {
        string output = Game.Play(Seed, "run 300; button Castle Button; show; button Workshop Button; click " + Game.At("Port")
            + "; click " + Game.At("Tile 15 ") + "; click " + Game.At("Water Tile") + "; rclick " + Game.At("Tile 28 ") + "; click " + Game.At("Tile 28 ") + "; run 5; list PlayerFaction/Buildings; show");
        Assert.Contains("UI/Warnings: NOT ENOUGH RESOURCES!", output);
        // Even the last left click on tile 28 adds nothing after the right click, so only the
        // starting building remains.
        Assert.Contains("PlayerFaction/Buildings: 1 children", output);
        Assert.Matches(@"Gold:23\d", output.Substring(output.LastIndexOf("> show")));
    }

    [Fact]
    public void HoveringABuildingButtonShowsItsDescription()
    {
        string output = Game.Play(Seed, "run 5; hover Port Button; show; unhover Port Button; show");
        string hovered = output.Substring(0, output.IndexOf("> unhover"));
        Assert.Contains("DescriptionBox(Clone)/Title: Port", hovered);
        Assert.Contains("DescriptionBox(Clone)/Cost: 150g 0s", hovered);
        Assert.Contains("Provides Gold Income.", hovered);
        // After unhover, no DescriptionBox line may appear anywhere in the rest of the output.
        Assert.DoesNotContain("DescriptionBox", output.Substring(output.IndexOf("> unhover")));
    }

    // the Mine goes at tile 15's rock wall on the sea shore (seed 2's map)
    static readonly string MineRun = Expedition + "; run 1200; button Mine Button; click 238 338; run 1200";

    [Fact]
    public void MineMakesMithrilAndItsButtonsSetItsWorkerSlots()
    {
        string built = Game.Play(Seed, MineRun + "; list PlayerFaction/Buildings; show");
        Assert.Matches(@"\| Mine ready HP 600/600 tile 15", built);
        Assert.True(Game.Last(built, @"Edra:(\d+)") > 0);
        string output = Game.Play(Seed, MineRun + "; click " + Game.ScreenOf(built, "Mine") + "; button Button2; show; button Button1; show");
        string[] shows = output.Split("> show");
        // shows[1] follows Button2 and shows[2] follows Button1, so the slot count reads 2 after a
        // decrease and 3 after an increase.
        Assert.Contains("Decrease workers\non Building\n(2)", shows[1]);
        Assert.Contains("Increase workers\non Building\n(3)", shows[2]);
    }
}
