using System.Text.RegularExpressions;
using Xunit;

// Jobs 7-9, 20 and 21: placement through PlayerController, construction and income through the frame loop.
public class BuildingTests
{
    const int Seed = 2;
    // the hero goes to tile 13 so that a second tile is in sight; a Workshop goes up on the spawn tile
    const string Expedition = "run 5; click 965 737; rclick 1614 987; run 295; button Workshop Button; click 760 580";

    [Fact]
    public void PlacedWorkshopIsBuiltByTheWorkersAndMakesSteel()
    {
        string output = Game.Play(Seed, "run 300; show; button Workshop Button; show; list Tiles; click 760 580; show; run 10; list PlayerFaction/Buildings; run 600; list PlayerFaction/Buildings; list PlayerFaction/Units; show");
        Assert.Contains("UI/Warnings: highlighting building: Workshop", output);
        Assert.Matches(@"Tile 25 at [^\n]* \| buildings 1 / 2", output);
        Assert.Matches(@"Workshop\(Clone\)[^\n]*\| Workshop construction HP \d+/600 tile 25", output);
        MatchCollection gold = Regex.Matches(output, @"Gold:(\d+)");
        Assert.InRange(int.Parse(gold[0].Groups[1].Value) - int.Parse(gold[2].Groups[1].Value), 98, 100);
        Assert.Matches(@"\| Workshop ready HP 600/600 tile 25", output);
        Assert.Equal(3, Regex.Matches(output, @"\| Worker HP 100/100 work tile 25").Count);
        Assert.True(Game.Last(output, @"Steel:(\d+)") > 5);
    }

    [Fact]
    public void BadPlacementsPlaceNothing()
    {
        string output = Game.Play(Seed, "run 300; button Castle Button; show; button Workshop Button; click 712 845; click 1614 987; click 1820 405; rclick 760 580; click 760 580; run 5; list PlayerFaction/Buildings; show");
        Assert.Contains("UI/Warnings: NOT ENOUGH RESOURCES!", output);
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
        Assert.DoesNotContain("DescriptionBox", output.Substring(output.IndexOf("> unhover")));
    }

    [Fact]
    public void MineMakesMithrilAndItsButtonsSetItsWorkerSlots()
    {
        string output = Game.Play(Seed, Expedition + "; run 1200; button Mine Button; click 1740 900; run 1200; list PlayerFaction/Buildings; show; click 1680 910; button Button2; show; button Button1; show");
        Assert.Matches(@"\| Mine ready HP 600/600 tile 13", output);
        Assert.True(Game.Last(output.Substring(0, output.IndexOf("> click 1680")), @"Edra:(\d+)") > 0);
        string[] shows = output.Split("> show");
        Assert.Contains("Decrease workers\non Building\n(2)", shows[2]);
        Assert.Contains("Increase workers\non Building\n(3)", shows[3]);
    }
}
